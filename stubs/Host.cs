// Part of the plain stand-in for Unity used to build and run the project without Unity.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
    // Not Unity API: what the host program and the tests use to play Unity's part.
    public static class Host
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> pending = new List<Object>();

        public static int frameRate { get; set; } = 60;

        // Runs one frame.
        public static void Frame()
        {
            Time.deltaTime = 1f / frameRate;
            Time.frameCount++;
            Input.BeginFrame();

            foreach (MonoBehaviour b in Behaviours())
            {
                if (!b.started && Runs(b))
                {
                    b.started = true;
                    b.RunMessage(MonoBehaviour.StartMessage);
                }
            }
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.started && Runs(b))
                {
                    b.RunMessage(MonoBehaviour.UpdateMessage);
                }
            }
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.finished || c.stopped)
                {
                    continue;
                }
                // A coroutine here stops only when its owner is destroyed and keeps stepping while
                // the GameObject is inactive. Unity also stops coroutines when the GameObject is
                // deactivated.
                if (c.owner.destroyed)
                {
                    c.stopped = true;
                }
                else if (c.Ready)
                {
                    c.Step();
                }
            }
            coroutines.RemoveAll(c => c.finished || c.stopped);
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.started && Runs(b))
                {
                    b.RunMessage(MonoBehaviour.LateUpdateMessage);
                }
            }
            foreach (AudioSource source in components.OfType<AudioSource>().ToArray())
            {
                if (!source.destroyed && source.enabled)
                {
                    source.Advance(Time.deltaTime);
                }
            }
            while (pending.Count > 0)
            {
                Object o = pending[0];
                pending.RemoveAt(0);
                o.DestroyNow();
            }
            Input.EndFrame();
        }

        // Destroys every object at once and clears all state but the settings.
        public static void Reset()
        {
            foreach (GameObject go in roots)
            {
                MarkDestroyed(go);
            }
            foreach (Object o in pending)
            {
                o.destroyed = true;
            }
            roots.Clear();
            components.Clear();
            coroutines.Clear();
            pending.Clear();
            Input.Clear();
            Time.deltaTime = 1f / frameRate;
            Time.frameCount = 0;
        }

        // Input for the next frame.
        public static void MouseDown(int button)
        {
            Input.FeedMouseDown(button);
        }

        public static void KeyDown(KeyCode key)
        {
            Input.FeedKeyDown(key);
        }

        public static void KeyHold(KeyCode key, bool held)
        {
            Input.FeedKeyHold(key, held);
        }

        public static void Wheel(float delta)
        {
            Input.FeedWheel(delta);
        }

        public static void Touches(params Touch[] touches)
        {
            Input.FeedTouches(touches);
        }

        // The text picture of what the screen and the speakers hold.
        public static string Picture()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("screen\n");
            foreach (GameObject go in roots)
            {
                DrawObject(sb, go, null);
            }
            sb.Append("audio\n");
            foreach (AudioSource source in components.OfType<AudioSource>())
            {
                AudioClip clip = source.clip;
                if (clip == null)
                {
                    continue;
                }
                int index = System.Array.IndexOf(source.gameObject.GetComponents<AudioSource>(), source);
                string state = source.isPlaying ? "playing" : source.isPaused ? "paused" : "stopped";
                sb.Append("  ").Append(source.gameObject.name).Append('[').Append(index).Append(']')
                    .Append(" clip=").Append(clip.name)
                    .Append(" pos=").Append(source.timeSamples).Append('/').Append(clip.samples)
                    .Append(" volume=").Append(Num(source.volume, "0.##"))
                    .Append(source.loop ? " loop " : " once ").Append(state).Append('\n');
            }
            return sb.ToString();
        }

        internal static void Destroy(Object obj)
        {
            // Unity refuses to destroy a Transform on its own.
            if (!Object.IsAlive(obj) || obj.pendingDestroy || obj is Transform)
            {
                return;
            }
            obj.pendingDestroy = true;
            pending.Add(obj);
        }

        private static MonoBehaviour[] Behaviours()
        {
            return components.OfType<MonoBehaviour>().ToArray();
        }

        private static bool Runs(MonoBehaviour b)
        {
            return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
            }
            foreach (GameObject child in go.children)
            {
                MarkDestroyed(child);
            }
        }

        // One line per drawn object, depth first; inactive subtrees are skipped.
        private static void DrawObject(StringBuilder sb, GameObject go, string parentPath)
        {
            if (!go.activeSelf)
            {
                return;
            }
            string path = parentPath == null ? go.name : parentPath + "/" + go.name;
            Graphic image = null;
            Text label = null;
            foreach (Component c in go.components)
            {
                Graphic g = c as Graphic;
                if (g == null || !g.enabled)
                {
                    continue;
                }
                if (g is Text)
                {
                    label = label ?? (Text)g;
                }
                else
                {
                    image = image ?? g;
                }
            }
            bool hasText = label != null && label.text.Length > 0;
            if (image != null || hasText)
            {
                sb.Append("  ").Append(path).Append(Describe(go, image ?? label)).Append('\n');
            }
            if (hasText)
            {
                foreach (string line in label.text.Replace("\r\n", "\n").Split('\n'))
                {
                    sb.Append("    | ").Append(line).Append('\n');
                }
            }
            foreach (GameObject child in go.children)
            {
                DrawObject(sb, child, path);
            }
        }

        private static string Describe(GameObject go, Graphic graphic)
        {
            List<string> textures = new List<string>();
            RawImage raw = graphic as RawImage;
            if (raw != null)
            {
                AddTexture(textures, "tex", raw.texture);
            }
            Material material = graphic.material;
            if (material != null)
            {
                foreach (string name in material.textures.names)
                {
                    AddTexture(textures, Bare(name), material.textures.Get(name));
                }
            }
            RectTransform rt = go.transform as RectTransform;
            // The position on screen: the anchored positions of the object and its parents added up.
            Vector2 pos = Vector2.zero;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                RectTransform r = t as RectTransform;
                if (r != null)
                {
                    pos += r.anchoredPosition;
                }
            }
            Vector2 size = rt != null ? rt.sizeDelta : Vector2.zero;
            StringBuilder sb = new StringBuilder();
            sb.Append(" tex=").Append(textures.Count == 0 ? "-" : string.Join(",", textures))
                .Append(" pos=(").Append(Num(pos.x, "0.#")).Append(',').Append(Num(pos.y, "0.#")).Append(')')
                .Append(" size=(").Append(Num(size.x, "0.#")).Append(',').Append(Num(size.y, "0.#")).Append(')')
                .Append(" rot=").Append(Num(go.transform.localEulerAngles.z, "0.#"))
                .Append(" opacity=").Append(Num(graphic.color.a * 255f, "0"));
            if (material != null)
            {
                foreach (string name in material.floats.names)
                {
                    sb.Append(' ').Append(Bare(name)).Append('=').Append(Num(material.floats.Get(name), "0.##"));
                }
            }
            return sb.ToString();
        }

        // Null and blank (all transparent, code-made) textures draw nothing.
        private static void AddTexture(List<string> textures, string key, Texture texture)
        {
            if (texture == null)
            {
                return;
            }
            Texture2D t2 = texture as Texture2D;
            if (t2 != null && t2.IsBlank)
            {
                return;
            }
            string label = string.IsNullOrEmpty(texture.name) ? "<" + texture.width + "x" + texture.height + ">" : texture.name;
            textures.Add(key + ":" + label);
        }

        private static string Bare(string propertyName)
        {
            return propertyName.StartsWith("_") ? propertyName.Substring(1) : propertyName;
        }

        private static string Num(float value, string format)
        {
            string s = value.ToString(format, CultureInfo.InvariantCulture);
            return s == "-0" ? "0" : s;
        }
    }
}
