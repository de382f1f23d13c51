// Stand-in for the Unity engine (UnityEngine): objects and their hierarchy, coroutines, textures,
// sound and JSON, only as far as the game's scripts, the example and the tests call them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using StbImageSharp;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        private static readonly List<GameObject> destroyed = new List<GameObject>();

        // Copies the object, its children and their components; references into the original point into the copy.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, copies);
            foreach (Component component in copies.Values.OfType<Component>())
            {
                foreach (FieldInfo field in component.GetType().GetFields())
                {
                    if (field.GetValue(component) is Object value && copies.TryGetValue(value, out Object copied))
                        field.SetValue(component, copied);
                }
            }
            copy.transform.SetParent(parent);
            return copy;
        }

        private static GameObject Copy(GameObject original, Dictionary<Object, Object> copies)
        {
            GameObject copy = (GameObject)original.MemberwiseClone();
            copies[original] = copy;
            copy.components = original.components.Select(c =>
            {
                Component component = (Component)c.MemberwiseClone();
                component.gameObject = copy;
                return (Component)(copies[c] = component);
            }).ToList();
            copy.transform.children = original.transform.children.Select(c =>
            {
                Transform child = Copy(c.gameObject, copies).transform;
                child.parent = copy.transform;
                return child;
            }).ToList();
            return copy;
        }

        // As in Unity, the object goes at the end of the frame.
        public static void Destroy(Object obj)
        {
            // Only a GameObject can be passed in this stub, unlike Unity, whose Destroy also
            // removes components.
            destroyed.Add((GameObject)obj);
        }

        internal static void DestroyPending()
        {
            // Destroying here only detaches the object from its parent, whereas in Unity it is
            // removed and then compares equal to null.
            foreach (GameObject gameObject in destroyed) gameObject.transform.SetParent(null);
            destroyed.Clear();
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            // New objects get a RectTransform in this stub, whereas Unity gives a plain Transform.
            AddComponent<RectTransform>();
        }

        public Transform transform => (Transform)components[0];

        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // No Awake or OnEnable runs here, unlike Unity's AddComponent on an active object.
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (t.GetComponent<T>() is T found) return found;
            }
            return default;
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; internal set; }
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public int GetSiblingIndex() => parent.children.IndexOf(this);

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Coroutines here belong to no object and go on after it is deactivated or destroyed,
        /// which stops them in Unity.
        /// </summary>
        private static readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) coroutines.Add(routine);
        }

        // The stand-in's frame: every coroutine moves on once, then the pending destroys take effect.
        // Returns whether there was a coroutine to run.
        public static bool Frame()
        {
            bool any = coroutines.Count > 0;
            foreach (IEnumerator routine in coroutines.ToList())
            {
                if (!(routine.Current is CustomYieldInstruction wait && wait.keepWaiting) && !routine.MoveNext())
                    coroutines.Remove(routine);
            }
            DestroyPending();
            return any;
        }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => predicate();
    }

    public class WaitForSeconds : CustomYieldInstruction
    {
        private readonly DateTime end;
        /// <summary>
        /// Counts real time in this stub, while Unity's WaitForSeconds counts scaled game time.
        /// </summary>
        public WaitForSeconds(float seconds) => end = DateTime.UtcNow.AddSeconds(seconds);
        public override bool keepWaiting => DateTime.UtcNow < end;
    }

    public class SerializeField : Attribute { }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public record struct Vector2(float x, float y);

    public record struct Color(float r, float g, float b, float a = 1f)
    {
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color red => new Color(1, 0, 0);
    }

    public static class Application
    {
        /// <summary>
        /// A settable field here, whereas in Unity it is a read-only property.
        /// </summary>
        public static string persistentDataPath;
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
        public static object FromJson(string json, Type type) => JsonSerializer.Deserialize(json, type, options);
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Decodes PNG or JPEG bytes; false for bytes that are no image.
        public bool LoadImage(byte[] data)
        {
            try
            {
                // LoadImage here only reads the size and keeps no pixels, unlike Unity, which
                // replaces the texture's contents.
                ImageResult image = ImageResult.FromMemory(data);
                width = image.Width;
                height = image.Height;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class AudioClip : Object
    {
        private float[] data;
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)data.Length / channels / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, data = new float[lengthSamples * channels], channels = channels, frequency = frequency };

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, this.data, offsetSamples * channels, data.Length);
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(this.data, offsetSamples * channels, data, 0, data.Length);
            return true;
        }
    }

    // Stand-in for the sound device: writes a line when a clip starts and when a playing clip stops.
    public class AudioSource : Component
    {
        private DateTime playingUntil;

        public void PlayOneShot(AudioClip clip)
        {
            playingUntil = DateTime.UtcNow.AddSeconds(clip.length);
            Console.WriteLine(Owner + " plays " + clip.name + " (" + clip.length + " s)");
        }

        public void Stop()
        {
            if (DateTime.UtcNow < playingUntil) Console.WriteLine(Owner + " stops");
            playingUntil = DateTime.MinValue;
        }

        private string Owner
        {
            get
            {
                Transform root = transform;
                while (root.parent != null) root = root.parent;
                return root.gameObject.name + "'s " + gameObject.name;
            }
        }
    }
}
