/*
 * Stand-in for the Unity engine (UnityEngine, UnityEngine.Events, UnityEngine.UI), which can't be had
 * here. Only the members that the mod calls, plus what a host needs to drive them: the keys and the
 * frame time, scene loads, the screen as text and clicks on its buttons. Objects live in one list;
 * a destroyed object, and every component of a destroyed GameObject, compares equal to null. No
 * rendering and no layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> live = new List<Object>();
        public string name;
        internal bool destroyed;

        public Object()
        {
            live.Add(this);
        }

        internal virtual bool Alive => !destroyed;

        static bool IsNull(Object o) => o is null || !o.Alive;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        /// <summary>
        /// Unity's Equals goes through the same null check as ==, so a destroyed object equals null
        /// there; here Equals is plain reference equality, so a destroyed object's Equals(null) is
        /// false.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj)
        {
            // The object counts as destroyed at once and compares equal to null in the same frame,
            // while Unity waits until after the current Update loop to destroy it.
            obj.destroyed = true;
            (obj as GameObject)?.transform.SetParent(null);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            (target as GameObject ?? ((Component)target).gameObject).persistent = true;
        }

        /// <summary>
        /// Unlike Unity, which returns only active loaded objects, this stub returns the first live
        /// object of the type, even one on an inactive GameObject.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object => Resources.FindObjectsOfTypeAll<T>().FirstOrDefault();

        /// <summary>A scene load destroys every root object that was not kept with DontDestroyOnLoad.</summary>
        internal static void UnloadScene()
        {
            live.RemoveAll(o => !o.Alive);
            foreach (GameObject go in live.OfType<GameObject>().ToList())
            {
                if (go.transform.parent == null && !go.persistent)
                {
                    Destroy(go);
                }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type type)
        {
            this.type = type;
        }
    }

    public sealed class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        bool active = true;
        internal bool persistent;

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
        }

        public Transform transform { get; private set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal override bool Alive => !destroyed && (transform.parent == null || transform.parent.gameObject.Alive);

        public void SetActive(bool value)
        {
            active = value;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Adds the components that the type requires first. A Transform type takes the place of the
        /// current Transform, as a RectTransform does in the engine.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (GetComponent(required.type) == null)
                {
                    AddComponent(required.type);
                }
            }
            if (transform != null && typeof(Transform).IsAssignableFrom(type) && type.IsInstanceOfType(transform))
            {
                return transform;
            }
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (component is Transform replacement && transform != null)
            {
                replacement.TakePlaceOf(transform);
                components.Remove(transform);
                transform.destroyed = true;
                transform = replacement;
            }
            return component;
        }

        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        /// <summary>Finds an active object by its hierarchy path, such as "root/child/grandchild".</summary>
        public static GameObject Find(string path)
        {
            string[] names = path.Split('/');
            foreach (GameObject root in live.OfType<GameObject>().Where(g => g.Alive && g.transform.parent == null && g.name == names[0]))
            {
                Transform found = root.transform;
                foreach (string name in names.Skip(1))
                {
                    found = found?.Find(name);
                }
                if (found != null && found.gameObject.activeInHierarchy)
                {
                    return found.gameObject;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal override bool Alive => !destroyed && gameObject.Alive;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        internal Transform parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;
        public Quaternion localRotation = Quaternion.identity;

        /// <summary>
        /// Local position, rotation and scale stay as they were, whereas Unity's SetParent keeps
        /// the world position by default and changes the local values to match.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// Only a direct child's name matches here, while Unity's Transform.Find also takes a path
        /// such as "a/b" through the descendants.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);

        public Transform GetChild(int index) => children[index];

        internal void TakePlaceOf(Transform old)
        {
            foreach (Transform child in old.children.ToList())
            {
                child.SetParent(this);
            }
            SetParent(old.parent);
            old.SetParent(null);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
        public Vector2 anchorMin;
        public Vector2 anchorMax;
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        WorldSpace
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
    }

    public class Sprite : Object
    {
    }

    public class Font : Object
    {
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class SkinnedMeshRenderer : Component
    {
        public Material sharedMaterial;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black => new Color(0, 0, 0);
        public static Color white => new Color(1, 1, 1);
        public override string ToString() => FormattableString.Invariant($"RGBA({r:0.000}, {g:0.000}, {b:0.000}, {a:0.000})");
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator *(Vector2 v, float d) => new Vector2(v.x * d, v.y * d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 operator *(Vector3 v, float d) => new Vector3(v.x * d, v.y * d, v.z * d);
        public override string ToString() => FormattableString.Invariant($"({x:0.00}, {y:0.00}, {z:0.00})");
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity => new Quaternion { w = 1 };
    }

    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    public enum TextAnchor
    {
        MiddleLeft,
        MiddleCenter
    }

    public enum KeyCode
    {
        B,
        Z,
        Insert,
        F2,
        LeftControl
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>The maximum is excluded.</summary>
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);

        /// <summary>The maximum is included.</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)(random.Next(int.MaxValue) / (double)(int.MaxValue - 1)) * (maxInclusive - minInclusive);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    }

    public static class Time
    {
        /// <summary>Set by the host for each frame.</summary>
        public static float deltaTime { get; set; }
    }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        /// <summary>The host's part: the keys held in the coming frame. Those not held in the frame before went down in it.</summary>
        public static void SetKeys(IEnumerable<KeyCode> keys)
        {
            var now = new HashSet<KeyCode>(keys);
            down = new HashSet<KeyCode>(now.Except(held));
            held = now;
        }
    }

    public static class Resources
    {
        /// <summary>The host's part: the assets of the Resources folders, under their paths.</summary>
        public static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        static Resources()
        {
            new Font { name = "Arial" }; // the engine's built-in font
        }

        public static Object[] FindObjectsOfTypeAll(Type type) => Object.live.Where(o => o.Alive && type.IsInstanceOfType(o)).ToArray();

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();

        /// <summary>Everything in the folder at the path and below it, or the asset at the path itself.</summary>
        public static Object[] LoadAll(string path)
        {
            var found = new List<Object>();
            foreach (KeyValuePair<string, Object> asset in assets)
            {
                if (asset.Key.StartsWith(path, StringComparison.Ordinal) && (asset.Key.Length == path.Length || path.Length == 0 || asset.Key[path.Length] == '/'))
                {
                    found.Add(asset.Value);
                }
            }
            return found.ToArray();
        }
    }

    /// <summary>The host's part: the active canvases as text, and clicks on their buttons.</summary>
    public static class Screen
    {
        public static string Dump()
        {
            var text = new StringBuilder();
            foreach (Canvas canvas in Resources.FindObjectsOfTypeAll<Canvas>().Where(c => c.gameObject.activeInHierarchy))
            {
                Transform owner = canvas.transform.parent;
                text.Append(owner == null ? "" : owner.gameObject.name + "/");
                Write(text, canvas.transform, 0);
            }
            return text.ToString();
        }

        static void Write(StringBuilder text, Transform node, int depth)
        {
            if (!node.gameObject.activeSelf)
            {
                return;
            }
            text.Append(' ', depth * 2).Append(node.gameObject.name);
            if (node is RectTransform rect)
            {
                text.Append(FormattableString.Invariant($" [{rect.sizeDelta.x:0}x{rect.sizeDelta.y:0}]"));
            }
            Text label = node.GetComponent<Text>();
            text.AppendLine(label == null ? "" : $" \"{label.text}\"");
            foreach (Transform child in node.children)
            {
                Write(text, child, depth + 1);
            }
        }

        /// <summary>Clicks the newest active button whose label starts with the given text; false when there is none.</summary>
        public static bool Click(string label)
        {
            Button button = Resources.FindObjectsOfTypeAll<Button>().LastOrDefault(b => b.gameObject.activeInHierarchy
                && b.transform.children.Any(c => c.GetComponent<Text>()?.text.StartsWith(label, StringComparison.OrdinalIgnoreCase) == true));
            button?.onClick.Invoke();
            return button != null;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in calls.ToList())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand }
        public ScaleMode uiScaleMode;
        public ScreenMatchMode screenMatchMode;
    }

    public class GraphicRaycaster : Behaviour
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced }
        public enum FillMethod { Horizontal, Vertical }
        public Sprite sprite;
        public Type type;
        public FillMethod fillMethod;
        public float fillAmount = 1;
    }

    public class Text : Graphic
    {
        public string text;
        public Font font;
        public TextAnchor alignment;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    [RequireComponent(typeof(RectTransform))]
    public class VerticalLayoutGroup : Behaviour
    {
        public bool childForceExpandHeight;
        public bool childForceExpandWidth;
        public bool childControlWidth;
        public bool childControlHeight;
        public float spacing;
        public RectOffset padding;
    }
}
