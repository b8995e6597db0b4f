// A stand-in for the parts of Unity that the banner system uses: prefs kept in memory, the cache
// folder and URL opening of Application, textures decoded with StbImageSharp, sprites, and the
// prefabs under Resources/. There is no sound device or animation player: AudioSource and
// Animator only keep what they were asked to do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using StbImageSharp;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) => s_values.GetValueOrDefault(key) is int value ? value : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => s_values.GetValueOrDefault(key) is float value ? value : defaultValue;
        public static string GetString(string key, string defaultValue = "") => s_values.GetValueOrDefault(key) is string value ? value : defaultValue;
        public static void SetInt(string key, int value) => s_values[key] = value;
        public static void SetFloat(string key, float value) => s_values[key] = value;
        public static void SetString(string key, string value) => s_values[key] = value;
        public static void DeleteAll() => s_values.Clear();
    }

    public static class Application
    {
        /// <summary>
        /// Set by the host.
        /// </summary>
        public static string temporaryCachePath { get; set; } = Path.GetTempPath();

        /// <summary>
        /// There is no browser: the URL is printed.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine($"OpenURL: {url}");
        }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }
        public int height { get; private set; }

        /// <summary>
        /// Decodes PNG or JPG bytes and takes the image's size; false when they are no image.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                var image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                (width, height) = (image.Width, image.Height);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }
    }

    public class Animator : Behaviour
    {
        private readonly HashSet<string> m_triggers = new HashSet<string>();

        public void SetTrigger(string name)
        {
            m_triggers.Add(name);
        }

        public bool GetBool(string name) => m_triggers.Contains(name);
    }

    public static class Resources
    {
        /// <summary>
        /// Reads Resources/&lt;path&gt;.prefab beside the program: one object a line, indented one
        /// tab a level, as "Name: Component Component"; a line "field = Child/Path" sets that
        /// field of the object above to the object at the path from the root ("." is the root),
        /// or to its component of the field's type. Returns an asset outside the scene, or null.
        /// </summary>
        public static Object Load(string path)
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".prefab");
            if (!File.Exists(file))
            {
                return null;
            }

            var parents = new List<GameObject>();
            var links = new List<(GameObject owner, string field, string target)>();
            foreach (var line in File.ReadLines(file).Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith('#')))
            {
                var parts = line.Split(new[] { '=', ':' }, 2);
                if (line.Contains('='))
                {
                    links.Add((parents.Last(), parts[0].Trim(), parts[1].Trim()));
                    continue;
                }

                var depth = line.Length - line.TrimStart('\t').Length;
                var go = new GameObject(parts[0].Trim(), false);
                foreach (var typeName in parts[1].Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    go.AddComponent(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetExportedTypes())
                        .First(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t)));
                }
                parents.RemoveRange(depth, parents.Count - depth);
                if (depth > 0)
                {
                    go.transform.SetParent(parents[depth - 1].transform);
                }
                parents.Add(go);
            }

            var root = parents[0];
            foreach (var (owner, fieldName, target) in links)
            {
                var targetObject = target == "." ? root : root.transform.Find(target).gameObject;
                foreach (var component in owner.m_components)
                {
                    var field = component.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    field?.SetValue(component, field.FieldType == typeof(GameObject) ? targetObject : targetObject.GetComponent(field.FieldType));
                }
            }

            return root;
        }
    }
}
