// Part of the plain stand-in for Unity used to build and run the project without Unity.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset(byte[] bytes)
        {
            data = bytes ?? new byte[0];
        }

        public byte[] bytes
        {
            get { return data; }
        }

        public string text
        {
            get { return Decode(data); }
        }

        // UTF-8 with any byte order mark left out.
        internal static string Decode(byte[] data)
        {
            int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
            return new UTF8Encoding(false).GetString(data, skip, data.Length - skip);
        }
    }

    // Reads assets from Application.dataPath + "/Resources" on every call (nothing is cached).
    public static class Resources
    {
        public static Object Load(string path)
        {
            string root = Application.dataPath;
            if (string.IsNullOrEmpty(root) || string.IsNullOrEmpty(path))
            {
                return null;
            }
            int slash = path.LastIndexOf('/');
            string dir = root + "/Resources" + (slash < 0 ? "" : "/" + path.Substring(0, slash));
            string key = path.Substring(slash + 1);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            string[] files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                string fileName = Path.GetFileName(file);
                // The key is the file name with its last extension removed.
                if (!fileName.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)
                    && Path.GetFileNameWithoutExtension(fileName) == key)
                {
                    return LoadFile(file, key);
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing here, whereas Unity unloads assets that are no longer referenced and
        /// returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }

        private static Object LoadFile(string file, string key)
        {
            byte[] data = File.ReadAllBytes(file);
            string extension = Path.GetExtension(file).ToLowerInvariant();
            if (extension == ".png")
            {
                return ReadPng(key, data);
            }
            if (extension == ".wav")
            {
                return ReadWav(key, data);
            }
            // Any other extension, image and sound formats included, becomes a TextAsset here,
            // while Unity imports those files by their kind.
            TextAsset asset = new TextAsset(data);
            asset.name = key;
            return asset;
        }

        // Width and height come from the IHDR chunk right after the signature.
        private static Texture2D ReadPng(string key, byte[] data)
        {
            // Only the size is read here and the pixels are never decoded, unlike Unity, whose
            // loaded texture holds the image.
            bool ok = data.Length >= 24 && Encoding.ASCII.GetString(data, 12, 4) == "IHDR";
            int width = ok ? BigEndian32(data, 16) : 0;
            int height = ok ? BigEndian32(data, 20) : 0;
            return new Texture2D(key, width, height);
        }

        // Frequency and channels come from the "fmt " chunk, the sample count from the "data" chunk.
        private static AudioClip ReadWav(string key, byte[] data)
        {
            int channels = 0;
            int frequency = 0;
            int blockAlign = 0;
            int dataSize = 0;
            bool ok = data.Length >= 12 && Encoding.ASCII.GetString(data, 0, 4) == "RIFF"
                && Encoding.ASCII.GetString(data, 8, 4) == "WAVE";
            int pos = 12;
            while (ok && pos + 8 <= data.Length)
            {
                string id = Encoding.ASCII.GetString(data, pos, 4);
                int size = LittleEndian(data, pos + 4, 4);
                int body = pos + 8;
                if (size < 0 || size > data.Length - body)
                {
                    size = data.Length - body;
                }
                if (id == "fmt " && size >= 16)
                {
                    channels = LittleEndian(data, body + 2, 2);
                    frequency = LittleEndian(data, body + 4, 4);
                    blockAlign = LittleEndian(data, body + 12, 2);
                }
                else if (id == "data")
                {
                    dataSize = size;
                }
                pos = body + size + (size & 1);
            }
            // Only the length and format are kept; the samples themselves are not decoded as they
            // are in Unity.
            int samples = blockAlign > 0 ? dataSize / blockAlign : 0;
            return new AudioClip(key, samples, channels, frequency);
        }

        private static int BigEndian32(byte[] data, int at)
        {
            return (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
        }

        private static int LittleEndian(byte[] data, int at, int count)
        {
            int value = 0;
            for (int i = count - 1; i >= 0; i--)
            {
                value = (value << 8) | data[at + i];
            }
            return value;
        }
    }

    // Reads local files at once; yielding it resumes the coroutine at the next frame.
    public class WWW
    {
        private readonly byte[] data = new byte[0];

        public WWW(string url)
        {
            string path = url ?? "";
            // Web addresses are not fetched here and fail with an error at once, unlike Unity,
            // which downloads them.
            if (path.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                error = "unsupported url: " + url;
                return;
            }
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring("file://".Length);
            }
            if (!File.Exists(path))
            {
                error = "not found: " + url;
                return;
            }
            try
            {
                data = File.ReadAllBytes(path);
            }
            catch (IOException e)
            {
                error = e.Message;
            }
            catch (UnauthorizedAccessException e)
            {
                error = e.Message;
            }
        }

        // null on success.
        public string error { get; private set; }

        public byte[] bytes
        {
            get { return data; }
        }

        public int size
        {
            get { return data.Length; }
        }
    }
}
