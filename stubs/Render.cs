// Part of the plain stand-in for Unity used to build and run the project without Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int texWidth;
        internal int texHeight;

        public virtual int width
        {
            get { return texWidth; }
        }

        public virtual int height
        {
            get { return texHeight; }
        }
    }

    // A code-made texture keeps its pixels; a loaded one keeps only its size.
    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height)
        {
            texWidth = width;
            texHeight = height;
            pixels = new Color[width * height];
        }

        internal Texture2D(string name, int width, int height)
        {
            this.name = name;
            texWidth = width;
            texHeight = height;
        }

        public void SetPixel(int x, int y, Color color)
        {
            CheckReadable();
            if (x >= 0 && y >= 0 && x < texWidth && y < texHeight)
            {
                pixels[y * texWidth + x] = color;
            }
        }

        // Reads the size of the PNG; the pixels are not decoded.
        public bool LoadImage(byte[] data)
        {
            bool ok = data.Length >= 24 && System.Text.Encoding.ASCII.GetString(data, 12, 4) == "IHDR";
            if (ok)
            {
                texWidth = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                texHeight = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                // Unity's LoadImage also decodes JPG data and leaves the texture readable; here
                // SetPixel on a loaded texture throws.
                pixels = null;
            }
            return ok;
        }

        // Nothing to upload here.
        public void Apply()
        {
        }

        // True for a code-made texture whose pixels are all fully transparent.
        internal bool IsBlank
        {
            get
            {
                if (pixels == null)
                {
                    return false;
                }
                foreach (Color c in pixels)
                {
                    if (c.a != 0f)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        private void CheckReadable()
        {
            if (pixels == null)
            {
                throw new InvalidOperationException("texture '" + name + "' was loaded and has no readable pixels");
            }
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// depth is ignored here; in Unity it sets the depth buffer bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            texWidth = width;
            texHeight = height;
        }
    }

    // One shared Shader per name; Find never returns null.
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        public static Shader Find(string name)
        {
            // Unlike Unity, where Find gives null for an unknown shader, any name makes a shader
            // here, and a null name is kept as empty.
            name = name ?? "";
            Shader shader;
            if (!shaders.TryGetValue(name, out shader))
            {
                shader = new Shader();
                shader.name = name;
                shaders[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        internal readonly PropertyList<Texture> textures = new PropertyList<Texture>();
        internal readonly PropertyList<float> floats = new PropertyList<float>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        // Changing the shader keeps the properties.
        public Shader shader { get; set; }

        public void SetTexture(string name, Texture value)
        {
            textures.Set(name, value);
        }

        public Texture GetTexture(string name)
        {
            return textures.Get(name);
        }

        public void SetFloat(string name, float value)
        {
            floats.Set(name, value);
        }

        public float GetFloat(string name)
        {
            return floats.Get(name);
        }
    }

    // Named values in the order they were first set, so printing is stable.
    internal class PropertyList<T>
    {
        internal readonly List<string> names = new List<string>();
        private readonly Dictionary<string, T> values = new Dictionary<string, T>();

        internal void Set(string name, T value)
        {
            if (!values.ContainsKey(name))
            {
                names.Add(name);
            }
            values[name] = value;
        }

        internal T Get(string name)
        {
            T value;
            values.TryGetValue(name, out value);
            return value;
        }
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public RenderTexture targetTexture { get; set; }
    }

    public class SpriteRenderer : Component
    {
        public Material material { get; set; }

        /// <summary>
        /// Defaults to false here, whereas a new renderer in Unity is enabled.
        /// </summary>
        public bool enabled { get; set; }
    }
}
