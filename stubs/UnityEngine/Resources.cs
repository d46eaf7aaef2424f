// Stand-in for UnityEngine.Resources and TextAsset: assets are files under the Resources folder; a view (prefab) file is built into GameObjects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static partial class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = path + ":" + systemTypeInstance.Name;
            if (loaded.TryGetValue(key, out Object o) && o)
            {
                return o;
            }
            string full = Path.Combine(Engine.ResourcesPath, path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            string file = Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f).FirstOrDefault();
            if (file == null)
            {
                return null;
            }
            // Any file whose extension is not .prefab loads as a TextAsset when the requested type
            // allows it. Other requests give null. Unity instead loads textures, materials and
            // other assets as their own types.
            if (file.EndsWith(".prefab") && systemTypeInstance.IsAssignableFrom(typeof(GameObject)))
            {
                o = View.Build(File.ReadAllText(file), Path.GetFileName(path));
            }
            else if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                o = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            loaded[key] = o;
            return o;
        }

        /// <summary>
        /// Nothing is unloaded, and the returned operation is already complete, unlike Unity, which
        /// frees unreferenced assets over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        internal static void Reset()
        {
            loaded.Clear();
        }
    }

    public partial class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset(byte[] bytes)
        {
            data = bytes;
        }

        public byte[] bytes
        {
            get { return data; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(data); }
        }
    }

    public static partial class View
    {
        public static GameObject Build(string text, string name)
        {
            GameObject root = GameObject.CreateAsset(name);
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                int colon = line.IndexOf(':');
                string path = (colon < 0 ? line : line.Substring(0, colon)).Trim();
                Transform t = root.transform;
                if (path != ".")
                {
                    foreach (string part in path.Split('/'))
                    {
                        Transform child = t.Find(part);
                        if (child == null)
                        {
                            child = GameObject.CreateAsset(part).transform;
                            child.SetParent(t, false);
                        }
                        t = child;
                    }
                }
                if (colon >= 0)
                {
                    foreach (string typeName in line.Substring(colon + 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        Type type = FindType(typeName.Trim());
                        if (type == null)
                        {
                            throw new FormatException("View " + name + ": no component type " + typeName.Trim());
                        }
                        t.gameObject.AddComponent(type);
                    }
                }
            }
            return root;
        }

        public static Type FindType(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type t in asm.GetTypes())
                {
                    if ((t.FullName == name || t.Name == name) && typeof(Component).IsAssignableFrom(t))
                    {
                        return t;
                    }
                }
            }
            return null;
        }
    }
}
