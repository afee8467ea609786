// Stand-in for Unity's object model (UnityEngine): GameObjects, components, transforms, messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u && this == u;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static void Destroy(Object obj, float t = 0f) => Host.Destroy(obj, t);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            GameObject copy = Host.Clone(source, null, new Dictionary<Object, Object>());
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            Host.Register(copy);
            return original is Component ? (T)(Object)copy.GetComponent(original.GetType()) : (T)(Object)copy;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Host.Scene().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;
        public bool activeSelf { get; private set; } = true;
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; internal set; }
        public GameObject gameObject => this;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            AddComponent<Transform>();
            Host.Register(this);
        }

        internal GameObject(string name, bool active) { this.name = name; activeSelf = active; }

        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value)
                return;
            var before = Host.Behaviours(this).Where(b => b.isActiveAndEnabled).ToList();
            activeSelf = value;
            if (!value)
                foreach (var b in before)
                    b.Disable();
            Host.Activate(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            Attach(c);
            Host.Activate(this);
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            c.name = name;
            if (c is Transform t)
            {
                if (transform != null)
                {
                    components.Remove(transform);
                    t.CopyFrom(transform);
                }
                transform = t;
            }
            components.Add(c);
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public static GameObject Find(string name) => Host.Scene().FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        /// <summary>Calls the named method on every MonoBehaviour of this object, private and inherited ones too.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var b in components.OfType<MonoBehaviour>().ToList())
                Host.Call(b, methodName, value);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        internal virtual void OnCloned() { }
        internal Component Copy()
        {
            var c = (Component)MemberwiseClone();
            c.OnCloned();
            return c;
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        internal bool awoken, enableSent, started;

        internal override void OnCloned() => awoken = enableSent = started = false;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value)
                    return;
                if (!value && isActiveAndEnabled)
                    Disable();
                enabledValue = value;
                Host.Activate(gameObject);
            }
        }
        public bool isActiveAndEnabled => enabledValue && gameObject.inScene && gameObject.activeInHierarchy;

        internal void Disable()
        {
            if (!enableSent)
                return;
            enableSent = false;
            Host.Call(this, "OnDisable");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> routines = new List<Coroutine>();

        /// <summary>
        /// No check is made for an inactive object here. Unity refuses to start a coroutine on an
        /// inactive GameObject and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this };
            c.stack.Push(routine);
            routines.Add(c);
            c.Advance();
            return c;
        }

        internal override void OnCloned() => routines.Clear();
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeAt;

        /// <summary>Runs the routine up to its next yield; a yielded IEnumerator runs to its end first.</summary>
        internal void Advance()
        {
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                wait = top.Current;
                if (wait is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (wait is WaitForSeconds w)
                    resumeAt = Time.time + w.seconds;
                return;
            }
            owner.routines.Remove(this);
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Waits while the predicate is false; checked when yielded and then once a frame.</summary>
    public sealed class WaitUntil : IEnumerator
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public object Current => null;
        public bool MoveNext() => !predicate();
        public void Reset() { }
    }

    public enum Space { World, Self }

    /// <summary>Position, z rotation and scale relative to the parent.</summary>
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        internal float localAngle;
        Transform parentValue;
        internal List<Transform> children = new List<Transform>();

        internal override void OnCloned()
        {
            children = new List<Transform>();
            parentValue = null;
        }

        internal void Adopt(Transform child)
        {
            child.parentValue = this;
            children.Add(child);
        }

        internal void CopyFrom(Transform t)
        {
            localPosition = t.localPosition;
            localScale = t.localScale;
            localAngle = t.localAngle;
        }

        public Transform parent
        {
            get => parentValue;
            set
            {
                Vector3 world = position;
                float angle = worldAngle;
                parentValue?.children.Remove(this);
                parentValue = value;
                value?.children.Add(this);
                position = world;
                worldAngle = angle;
            }
        }

        float worldAngle
        {
            get => localAngle + (parent ? parent.worldAngle : 0);
            set => localAngle = value - (parent ? parent.worldAngle : 0);
        }

        static Vector3 Turn(Vector3 v, float degrees)
        {
            float r = degrees * Mathf.Deg2Rad, c = Mathf.Cos(r), s = Mathf.Sin(r);
            return new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            p = Turn(Vector3.Scale(p, localScale), localAngle) + localPosition;
            return parent ? parent.TransformPoint(p) : p;
        }

        Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parent)
                p = parent.InverseTransformPoint(p);
            p = Turn(p - localPosition, -localAngle);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }

        public Vector3 position
        {
            get => parent ? parent.TransformPoint(localPosition) : localPosition;
            set => localPosition = parent ? parent.InverseTransformPoint(value) : value;
        }

        internal Vector3 lossyScale => parent ? Vector3.Scale(parent.lossyScale, localScale) : localScale;

        public Quaternion rotation
        {
            get => Quaternion.Euler(0, 0, worldAngle);
            set => worldAngle = value.zAngle;
        }

        public Vector3 eulerAngles
        {
            get => new Vector3(0, 0, worldAngle);
            set => worldAngle = value.z;
        }

        public Vector3 right => Turn(Vector3.right, worldAngle);
        public Vector3 up => Turn(Vector3.up, worldAngle);

        /// <summary>
        /// Only z is added to the local angle. x, y and relativeTo are ignored, where Unity rotates
        /// about all three axes, and about world axes for Space.World.
        /// </summary>
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => localAngle += z;
        public void Translate(Vector3 v) => position += Turn(v, worldAngle);
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        /// <summary>
        /// Only direct children are matched, by exact name. Unity's Find also accepts a path with
        /// slashes to reach deeper children.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.gameObject.name == n);
    }

    public static class Time
    {
        internal static float frameTime, fixedTime;
        internal static bool inFixedStep;
        public static float time => inFixedStep ? fixedTime : frameTime;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : Host.frameDelta;
        /// <summary>
        /// Always 0.02, which is Unity's default, but unlike Unity it has no setter.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// Both draw nothing in this stub, where Unity draws the line or ray in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
    }
}
