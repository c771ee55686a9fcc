// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.AddressableAssets, TMPro):
// an in-memory object model of game objects, components and their hierarchy. Nothing is rendered
// and no layout is computed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        // Public fields are copied; those that point inside the original, at the copies.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copies = new Dictionary<Object, Object>();
            var clone = Copy(original, copies);
            clone.name = original.name + "(Clone)";
            foreach (var pair in copies)
                foreach (var field in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    var value = field.GetValue(pair.Key);
                    // Only value types, strings and engine objects carry over; other references,
                    // such as a Slider's onValueChanged or a list, stay as the new component made
                    // them, where Unity copies serialized fields of those kinds too.
                    if (field.FieldType.IsValueType || value is string)
                        field.SetValue(pair.Value, value);
                    else if (value is Object o)
                        field.SetValue(pair.Value, copies.TryGetValue(o, out var copy) ? copy : o);
                }
            clone.transform.parent = parent;
            if (clone.activeInHierarchy) Wake(clone);
            return clone;
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> copies)
        {
            var clone = new GameObject(original.name);
            clone.SetActive(original.activeSelf);
            copies[original] = clone;
            copies[original.transform] = clone.transform;
            foreach (var component in original.components.Skip(1))
                copies[component] = clone.Add((Component)Activator.CreateInstance(component.GetType()));
            foreach (var child in original.transform.children)
                Copy(child.gameObject, copies).transform.parent = clone.transform;
            return clone;
        }

        // Awake (once), then OnEnable, on each active MonoBehaviour under the object.
        internal static void Wake(GameObject gameObject)
        {
            foreach (var behaviour in gameObject.transform.All.OfType<MonoBehaviour>().ToList())
            {
                if (!behaviour || !behaviour.gameObject.activeInHierarchy) continue;
                if (!behaviour.awoken) { behaviour.awoken = true; behaviour.Call("Awake"); }
                behaviour.Call("OnEnable");
            }
        }

        /// <summary>
        /// Destruction takes effect at once and calls no OnDisable or OnDestroy, where Unity defers
        /// it to the end of the frame and calls both.
        /// </summary>
        public static void Destroy(Object o)
        {
            o.destroyed = true;
            if (o is Component component) component.gameObject.components.Remove(component);
            if (o is not GameObject gameObject) return;
            foreach (var c in gameObject.transform.All) c.destroyed = c.gameObject.destroyed = true;
            gameObject.transform.parent = null;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new();
        internal readonly List<Component> components = new();
        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = null)
        {
            this.name = name;
            Add(new Transform());
            scene.Add(this);
        }

        internal T Add<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// Appends without waking the component, where Unity runs Awake and OnEnable at once on an
        /// active object; a RectTransform added here stands beside the Transform instead of
        /// replacing it.
        /// </summary>
        public T AddComponent<T>() where T : Component, new() => Add(new T());
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Inactive children are searched too, unlike Unity's default, which skips them.
        /// </summary>
        public T GetComponentInChildren<T>() => transform.All.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            var wasActive = activeInHierarchy;
            activeSelf = value;
            // Deactivating calls no OnDisable here, unlike Unity.
            if (!wasActive && activeInHierarchy) Wake(this);
        }

        public static GameObject Find(string name) => scene.FirstOrDefault(o => o && o.name == name && o.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set { parentTransform?.children.Remove(this); parentTransform = value; value?.children.Add(this); }
        }

        public int childCount => children.Count;
        /// <summary>
        /// Matches a direct child's name only; Unity also takes a slash-separated path.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.name == name);

        // The components of this object and all under it, depth first.
        internal IEnumerable<Component> All => gameObject.components.Concat(children.SelectMany(c => c.All));

        internal Transform AddChild(string name)
        {
            var child = new GameObject(name).transform;
            child.parent = this;
            return child;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin;
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;

        internal void Call(string message) => GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);

        // There are no frames to wait for: the routine runs through at once.
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext()) { }
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : MonoBehaviour
    {
        public Material[] materials = new Material[0];
    }

    public class SkinnedMeshRenderer : Renderer { }
    public class MeshRenderer : Renderer { }

    public class Light : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class WaitForEndOfFrame { }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1f, 1f, 1f);
        public float grayscale => 0.299f * r + 0.587f * g + 0.114f * b;
        public static Color operator *(Color c, float f) => new(c.r * f, c.g * f, c.b * f, c.a * f);
        public static Color operator /(Color c, float f) => new(c.r / f, c.g / f, c.b / f, c.a / f);
        public override string ToString() => $"RGBA({r:0.000}, {g:0.000}, {b:0.000}, {a:0.000})";
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public class RectOffset
    {
        public RectOffset(int left, int right, int top, int bottom) { }
    }

    public static class Mathf
    {
        public static float Round(float f) => (float)Math.Round(f);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
    }
}

namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        public float minValue, maxValue = 1f;
        float current;
        public SliderEvent onValueChanged = new();

        public float value
        {
            get => current;
            set
            {
                value = Math.Min(Math.Max(value, minValue), maxValue);
                if (value == current) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }

        public class SliderEvent
        {
            readonly List<Action<float>> listeners = new();
            public void AddListener(Action<float> listener) => listeners.Add(listener);
            public void RemoveAllListeners() => listeners.Clear();
            internal void Invoke(float value) => listeners.ToList().ForEach(l => l(value));
        }
    }

    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public bool childForceExpandHeight;
    }

    public class HorizontalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding;
        public bool childForceExpandWidth;
    }

    public static class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        internal static readonly Dictionary<object, object> assets = new();
        /// <summary>
        /// An unknown key throws KeyNotFoundException at once, where Addressables reports a failed
        /// operation through the handle.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) => new((T)assets[key]);
    }

    public readonly struct AsyncOperationHandle<T>
    {
        readonly T result;
        public AsyncOperationHandle(T result) => this.result = result;
        public T WaitForCompletion() => result;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text;
    }
}
