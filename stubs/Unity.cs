// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems and
// Addressables), which no registry serves. Objects live until destroyed, GameObjects hold their components and a
// Transform tree, behaviours get Awake, OnEnable, OnDisable, Update and LateUpdate as Unity calls them. Layout and
// drawing are not computed: there is no renderer, rects stay as they are set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    // Anything the engine keeps: alive until destroyed, false as a bool once it is.
    public class Object
    {
        private string objectName;

        // A component's name is its GameObject's.
        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        [NonSerialized] internal bool destroyed;

        private static bool Alive(Object o) => !(o is null) && !o.destroyed;

        public static implicit operator bool(Object o) => Alive(o);

        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && !Alive(this);

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Destruction happens at once here, unlike Unity's Destroy, which waits until the end of
        /// the current frame, so the object still counts as alive for the rest of that frame.
        /// </summary>
        public static void Destroy(Object o) => DestroyImmediate(o);

        // Takes a GameObject out of its parent with its children, or a component off its GameObject.
        public static void DestroyImmediate(Object o)
        {
            if (!o)
            {
                return;
            }
            if (o is GameObject gameObject)
            {
                gameObject.transform.Detach();
                gameObject.DestroyTree();
            }
            else if (o is Component component)
            {
                component.gameObject.components.Remove(component);
                component.Destroyed();
            }
            else
            {
                o.destroyed = true;
            }
        }

        // A deep copy of a GameObject (its components with their field values, and its children) under a parent.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a GameObject can be copied here: a component passed in gives a null source and
            // Clone throws. Unity copies the component's GameObject and returns the matching
            // component of the copy.
            GameObject source = original as GameObject;
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = GameObject.Clone(source, copies);
            foreach (KeyValuePair<Object, Object> pair in copies.ToList())
            {
                if (pair.Key is Component from)
                {
                    CopyFields(from, (Component)pair.Value, copies);
                }
            }
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            return copy as T;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> copies)
        {
            for (Type type = from.GetType(); type != typeof(Object); type = type.BaseType)
            {
                // Private fields are copied here even without SerializeField, unlike Unity, which
                // copies only the fields it serializes.
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsNotSerialized || field.IsInitOnly)
                    {
                        continue;
                    }
                    field.SetValue(to, CopyValue(field.GetValue(from), copies));
                }
            }
        }

        // Objects inside the copied tree are replaced by their copies, events start without listeners.
        private static object CopyValue(object value, Dictionary<Object, Object> copies)
        {
            switch (value)
            {
                case Object o when copies.TryGetValue(o, out Object copy):
                    return copy;
                case Events.UnityEventBase e:
                    return Activator.CreateInstance(e.GetType());
                case Array array when typeof(Object).IsAssignableFrom(array.GetType().GetElementType()):
                    Array copied = (Array)array.Clone();
                    for (int i = 0; i < copied.Length; i++)
                    {
                        copied.SetValue(CopyValue(copied.GetValue(i), copies), i);
                    }
                    return copied;
                default:
                    // Lists and other reference values are shared between original and copy, and
                    // objects inside a list are not swapped for their copies. Unity serializes
                    // such fields and so gives the copy its own list.
                    return value;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public Transform transform { get; private set; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type type in components.Where(type => !typeof(Transform).IsAssignableFrom(type)))
            {
                AddComponent(type);
            }
        }

        private GameObject(string name, bool active, Transform transform)
        {
            this.name = name;
            this.active = active;
            this.transform = (Transform)Attach(transform);
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active != value)
            {
                active = value;
                Refresh(this);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Adds what the type requires first, then the component, which wakes up if the object is active.
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (GetComponent(required.m_Type0) == null)
                {
                    AddComponent(required.m_Type0);
                }
            }
            Component component = Attach((Component)Activator.CreateInstance(type, true));
            Refresh(this);
            return component;
        }

        private Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is Behaviour behaviour)
            {
                Behaviour.everyBehaviour.Add(behaviour);
            }
            return component;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Tree().Where(o => includeInactive || o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default;
        }

        // This object and all below it, parents first.
        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (Transform child in transform.children.ToList())
            {
                foreach (GameObject o in child.gameObject.Tree())
                {
                    yield return o;
                }
            }
        }

        internal void DestroyTree()
        {
            foreach (GameObject o in Tree().Reverse().ToList())
            {
                foreach (Component component in o.components)
                {
                    component.Destroyed();
                }
                o.destroyed = true;
            }
        }

        // Wakes, enables and disables the behaviours below an object whose state changed.
        internal static void Refresh(GameObject root)
        {
            foreach (Behaviour behaviour in root.Tree().SelectMany(o => o.components.OfType<Behaviour>()).ToList())
            {
                behaviour.UpdateState();
            }
        }

        internal static GameObject Clone(GameObject source, Dictionary<Object, Object> copies)
        {
            Transform transform = (Transform)Activator.CreateInstance(source.transform.GetType(), true);
            GameObject copy = new GameObject(source.name, source.active, transform);
            copies[source] = copy;
            copies[source.transform] = transform;
            foreach (Component component in source.components.Where(c => !(c is Transform)))
            {
                copies[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType(), true));
            }
            foreach (Transform child in source.transform.children)
            {
                Clone(child.gameObject, copies).transform.Place(transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        [NonSerialized] private GameObject owner;

        public GameObject gameObject
        {
            get => owner;
            internal set => owner = value;
        }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);

        internal virtual void Destroyed()
        {
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal static readonly List<Behaviour> everyBehaviour = new List<Behaviour>();
        [NonSerialized] private bool awake;
        [NonSerialized] private bool running;
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                UpdateState();
            }
        }

        public bool isActiveAndEnabled => this && isEnabled && gameObject.activeInHierarchy;

        internal void UpdateState()
        {
            if (!this)
            {
                return;
            }
            if (!awake && gameObject.activeInHierarchy)
            {
                awake = true;
                Call("Awake");
            }
            if (this && running != isActiveAndEnabled)
            {
                running = !running;
                Call(running ? "OnEnable" : "OnDisable");
            }
        }

        /// <summary>
        /// No OnDestroy message is sent here, unlike Unity, which calls OnDestroy on an awakened
        /// behaviour after OnDisable when it is destroyed.
        /// </summary>
        internal override void Destroyed()
        {
            if (running)
            {
                running = false;
                Call("OnDisable");
            }
            everyBehaviour.Remove(this);
            base.Destroyed();
        }

        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        // Calls a message such as Update the way Unity does: by name, on any access level.
        internal void Call(string message)
        {
            Type type = GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            method?.Invoke(this, null);
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    // One frame of the engine, run by the host: Update then LateUpdate of every active, enabled behaviour.
    public static class PlayerLoop
    {
        /// <summary>
        /// Start is never called here, unlike Unity, which calls it once on an enabled behaviour
        /// before that behaviour's first Update.
        /// </summary>
        public static void RunFrame()
        {
            foreach (string message in new[] { "Update", "LateUpdate" })
            {
                foreach (Behaviour behaviour in Behaviour.everyBehaviour.ToList())
                {
                    if (behaviour.isActiveAndEnabled)
                    {
                        behaviour.Call(message);
                    }
                }
            }
            Time.frameCount++;
            Time.unscaledTime += Time.unscaledDeltaTime;
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }

        public static float unscaledTime { get; internal set; }

        // A frame of the host is a tenth of a second.
        public static float unscaledDeltaTime => 0.1f;
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] private Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Transform parent => parentTransform;

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public int childCount => children.Count;

        /// <summary>
        /// worldPositionStays is ignored here. In Unity, true adjusts the local position, rotation
        /// and scale so the world placement is kept.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Place(parent);
            GameObject.Refresh(gameObject);
        }

        internal void Place(Transform parent)
        {
            Detach();
            parentTransform = parent;
            parent?.children.Add(this);
        }

        internal void Detach()
        {
            parentTransform?.children.Remove(this);
            parentTransform = null;
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetSiblingIndex(int index)
        {
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
                parentTransform.children.Insert(Math.Min(index, parentTransform.children.Count), this);
            }
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parentTransform)
            {
                if (t == parent)
                {
                    return true;
                }
            }
            return false;
        }

        // Walks a copy, so children can be destroyed on the way.
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 max = offsetMax;
                sizeDelta = max - value;
                anchoredPosition = value + Vector2.Scale(sizeDelta, pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => offsetMin + sizeDelta;
            set
            {
                Vector2 min = offsetMin;
                sizeDelta = value - min;
                anchoredPosition = min + Vector2.Scale(sizeDelta, pivot);
            }
        }

        // Without layout the rect is the size set on it, around its pivot.
        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
    }

    public class Canvas : Behaviour
    {
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    root = t.GetComponent<Canvas>() ?? root;
                }
                return root;
            }
        }

        // Layout is not computed here, so there is nothing to bring up to date.
        public static void ForceUpdateCanvases()
        {
        }
    }

    public class Camera : Behaviour
    {
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera is ignored and the answer is always true. Unity casts the point through the
        /// camera onto the rect's plane and returns false when it misses that plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera camera, out Vector2 localPoint)
        {
            localPoint = screenPoint - Position(rect);
            return true;
        }

        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            RectTransform rect = (RectTransform)child;
            // Only the child's own rect is measured, unlike Unity, which encloses the child and
            // every RectTransform below it.
            Vector2 min = Position(rect) - Position((RectTransform)root) + rect.rect.min;
            return new Bounds { min = min, max = min + rect.sizeDelta };
        }

        // Where a rect's pivot sits, adding up the positions up to the root.
        private static Vector2 Position(RectTransform rect)
        {
            // Anchors, parent sizes, rotation and scale play no part here. In Unity,
            // anchoredPosition is measured from the anchors within the parent's rect.
            Vector2 position = Vector2.zero;
            for (Transform t = rect; t is RectTransform r; t = t.parent)
            {
                position += r.anchoredPosition;
            }
            return position;
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);

        public static Vector2 one => new Vector2(1, 1);

        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);

        public static Vector2 operator *(Vector2 a, float f) => new Vector2(a.x * f, a.y * f);

        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;

        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        public override bool Equals(object other) => other is Vector2 v && this == v;

        public override int GetHashCode() => (x, y).GetHashCode();

        public override string ToString() => $"({x}, {y})";
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Vector2 min => new Vector2(x, y);

        public float yMin => y;

        public float yMax => y + height;
    }

    public struct Bounds
    {
        public Vector2 min;
        public Vector2 max;
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1);

        public static Color clear => new Color(0, 0, 0, 0);
    }

    public class Texture2D : Object
    {
        public int width;
        public int height;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;

        /// <summary>
        /// The rect and pivot are dropped here, unlike Unity, where they pick the part of the
        /// texture used and the sprite's origin.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public static class ImageConversion
    {
        private static readonly byte[] PNG = { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A };

        // Takes the size of a PNG; anything else isn't an image that can be loaded.
        public static bool LoadImage(Texture2D texture, byte[] data)
        {
            // Only PNG data loads here, and no pixels are kept. Unity's LoadImage also reads JPG
            // and replaces the texture's pixels.
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(PNG))
            {
                return false;
            }
            texture.width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            texture.height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public static class Application
    {
        // The host's data folder.
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-data");
    }

    public static class Input
    {
        // The mouse buttons the host holds down.
        public static readonly HashSet<int> heldMouseButtons = new HashSet<int>();

        public static bool GetMouseButton(int button) => heldMouseButtons.Contains(button);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToList())
            {
                listener();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> listener in listeners.ToList())
            {
                listener(arg0);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IDropHandler : IEventSystemHandler
    {
        void OnDrop(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public Vector2 position;
        public Camera pressEventCamera;
    }

    public class UIBehaviour : MonoBehaviour
    {
    }

    // The selection: selecting a Selectable tells it so.
    public class EventSystem : UIBehaviour
    {
        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            // The previously selected object is not told it lost the selection, unlike Unity,
            // which sends it a deselect event first.
            currentSelectedGameObject = selected;
            selected?.GetComponent<UI.Selectable>()?.OnSelect();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public class RectMask2D : UIBehaviour
    {
    }

    public struct Navigation
    {
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Navigation navigation;
        public Graphic targetGraphic;

        public virtual void OnSelect()
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        // A click on an active, interactable button.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer click counts here. Unity's Button reacts only to the left button, and
            // its interactable check also looks at enclosing CanvasGroups.
            if (isActiveAndEnabled && interactable)
            {
                onClick.Invoke();
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        public RectTransform viewport;
        public RectTransform content;
        public bool horizontal = true;
        public MovementType movementType;
        public float scrollSensitivity = 1f;
    }

    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    public class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset(0, 0, 0, 0);
    }

    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childControlWidth;
        public bool childControlHeight;
        public bool childForceExpandWidth;
        public bool childForceExpandHeight;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        public FitMode verticalFit;
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredHeight = -1;
    }
}

namespace UnityEngine.AddressableAssets
{
    public class AssetReference
    {
        public string AssetGUID;

        public AssetReference(string guid)
        {
            AssetGUID = guid;
        }

        /// <summary>
        /// Any non-empty string passes here, unlike Unity's Addressables, which accept only a key
        /// that parses as a GUID.
        /// </summary>
        public bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(AssetGUID);
    }

    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid)
        {
        }
    }

    // The assets the host has under each key.
    public static class Addressables
    {
        public static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
    }
}
