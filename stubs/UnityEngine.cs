// Stand-in for the Unity engine: a plain replacement with only the members that GameManager.cs calls,
// and the few that the example needs to play the engine's part. Physics, rendering and sound are not
// rebuilt; where a player would see or hear something, one short line is printed instead.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of the engine's objects. One that is null or destroyed converts to false.
    /// </summary>
    public class Object
    {
        bool destroyed;

        public virtual string name { get; set; }

        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        /// <summary>
        /// Copies the object with its components and its whole hierarchy below it.
        /// </summary>
        public static GameObject Instantiate(GameObject original) => original.Copy(null);

        public static void Destroy(GameObject obj)
        {
            obj.destroyed = true;
            obj.transform.parent = null;
        }
    }

    public class HideInInspector : Attribute
    {
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();

        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public bool activeSelf { get; private set; } = true;

        public Transform transform => GetComponent<Transform>();

        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>()
        {
            return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // As in Unity, a RectTransform takes the place of the plain Transform (add it before parenting).
            if (typeof(Transform).IsAssignableFrom(typeof(T)))
            {
                components.Remove(transform);
            }

            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// Calls the method of that name, public or private, on every MonoBehaviour of this object.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.Call(methodName);
            }
        }

        internal GameObject Copy(Transform parent)
        {
            GameObject copy = new GameObject(name) { tag = tag, activeSelf = activeSelf };
            copy.components.Clear();

            foreach (Component component in components)
            {
                copy.components.Add(component.CopyTo(copy));
            }

            copy.transform.parent = parent;

            foreach (Transform child in transform.children)
            {
                child.gameObject.Copy(copy.transform);
            }

            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool CompareTag(string tag) => gameObject.tag == tag;

        internal virtual Component CopyTo(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class MonoBehaviour : Component
    {
        readonly List<KeyValuePair<float, string>> invokes = new List<KeyValuePair<float, string>>();

        /// <summary>
        /// Calls the method of that name after the given seconds of scaled time.
        /// </summary>
        public void Invoke(string methodName, float time)
        {
            float due = Time.time + time;
            int i = invokes.FindIndex(p => p.Key > due);
            invokes.Insert(i < 0 ? invokes.Count : i, new KeyValuePair<float, string>(due, methodName));
        }

        /// <summary>
        /// Stand-in: the engine's part, once a frame, calls the invokes that are due.
        /// </summary>
        public void RunDueInvokes()
        {
            while (invokes.Count > 0 && invokes[0].Key <= Time.time)
            {
                string methodName = invokes[0].Value;
                invokes.RemoveAt(0);
                Call(methodName);
            }
        }

        internal void Call(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();

        Transform parentTransform;

        public Vector3 position;

        public Quaternion rotation = Quaternion.identity;

        public Vector3 up => rotation * Vector3.up;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        /// <summary>
        /// The direct child of that name, or null.
        /// </summary>
        public Transform FindChild(string n) => children.Find(c => c.name == n);

        internal override Component CopyTo(GameObject owner)
        {
            Transform copy = (Transform)base.CopyTo(owner);
            copy.children = new List<Transform>();
            copy.parentTransform = null;
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis
        {
            Vertical
        }

        public Vector3 anchoredPosition3D;

        public Vector2 sizeDelta;

        /// <summary>
        /// Only the vertical axis is in use: it sets the height.
        /// </summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size) => sizeDelta = new Vector2(sizeDelta.x, size);
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    public enum ForceMode
    {
        Force,
        VelocityChange
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;

        public Vector3 angularVelocity;

        public float maxAngularVelocity;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => velocity += Change(force, mode);

        public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity += Change(torque, mode);

        /// <summary>
        /// VelocityChange adds directly; Force acts on a mass of 1 for one physics step of 0.02 s.
        /// </summary>
        static Vector3 Change(Vector3 amount, ForceMode mode) => mode == ForceMode.VelocityChange ? amount : amount * 0.02f;
    }

    public class Camera : Component
    {
        static readonly List<Camera> cameras = new List<Camera>();

        public Camera()
        {
            cameras.Add(this);
        }

        /// <summary>
        /// Stand-in: the newest camera tagged MainCamera, so that a scene built later takes over.
        /// </summary>
        public static Camera main => cameras.FindLast(c => c.CompareTag("MainCamera"));
    }

    public class AnimationState
    {
        public float speed = 1;

        public int layer;
    }

    public class Animation : Component
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        /// <summary>
        /// Stand-in: told of each clip played, so that the example can fire the clip's events.
        /// </summary>
        public Action<string> played;

        public AnimationState this[string clipName]
        {
            get
            {
                if (!states.ContainsKey(clipName))
                {
                    states[clipName] = new AnimationState();
                }

                return states[clipName];
            }
        }

        /// <summary>
        /// Plays the default clip.
        /// </summary>
        public void Play() => Console.WriteLine(name + " plays");

        public void Play(string animation)
        {
            Console.WriteLine(name + " plays " + animation);
            played?.Invoke(animation);
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public AudioClip clip;

        public void Play()
        {
            if (clip)
            {
                Console.WriteLine("sound: " + clip.name);
            }
        }

        public void PlayDelayed(float delay) => Console.WriteLine("sound: " + clip.name + " after " + delay + " s");
    }

    public class Texture : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1, 1);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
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
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 back => new Vector3(0, 0, -1);

        public float magnitude => MathF.Sqrt(Dot(this, this));

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        /// <summary>
        /// t is clamped to 0..1.
        /// </summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        /// <summary>
        /// Rotates the vector: v + 2w (q x v) + 2 q x (q x v), q being the vector part.
        /// </summary>
        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            Vector3 q = new Vector3(rotation.x, rotation.y, rotation.z);
            Vector3 t = Vector3.Cross(q, point) * 2;
            return point + t * rotation.w + Vector3.Cross(q, t);
        }

        /// <summary>
        /// The rotation that looks along forward with the world's up kept up: a yaw, then a pitch.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            float yaw = MathF.Atan2(forward.x, forward.z) / 2;
            float pitch = MathF.Atan2(-forward.y, MathF.Sqrt(forward.x * forward.x + forward.z * forward.z)) / 2;
            return new Quaternion(MathF.Cos(yaw) * MathF.Sin(pitch), MathF.Sin(yaw) * MathF.Cos(pitch), -MathF.Sin(yaw) * MathF.Sin(pitch), MathF.Cos(yaw) * MathF.Cos(pitch));
        }

        /// <summary>
        /// Spherical interpolation the shorter way round; t is clamped to 0..1 and the result normalized.
        /// </summary>
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            float sign = dot < 0 ? -1 : 1;
            float angle = MathF.Acos(Math.Min(dot * sign, 1));
            float sin = MathF.Sin(angle);
            float wa = sin < 0.001f ? 1 - t : MathF.Sin((1 - t) * angle) / sin;
            float wb = (sin < 0.001f ? t : MathF.Sin(t * angle) / sin) * sign;
            Quaternion q = new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
            float length = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return length < 1e-6f ? identity : new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => Clamp(value, 0, 1);

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        public static int Min(int a, int b) => a < b ? a : b;

        public static float Abs(float f) => Math.Abs(f);

        /// <summary>
        /// As in Unity, zero counts as positive.
        /// </summary>
        public static float Sign(float f) => f >= 0 ? 1 : -1;
    }

    public static class Time
    {
        public static float time, deltaTime, realtimeSinceStartup;

        public static float timeScale = 1;

        /// <summary>
        /// Stand-in: the engine's clock moves on by one frame of the given real seconds.
        /// </summary>
        public static void Advance(float seconds)
        {
            realtimeSinceStartup += seconds;
            deltaTime = seconds * timeScale;
            time += deltaTime;
        }
    }

    public class Gyroscope
    {
        public float updateInterval;

        public bool enabled;
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId;

        public Vector2 position;

        public TouchPhase phase;
    }

    public static class Input
    {
        public static readonly Gyroscope gyro = new Gyroscope();

        /// <summary>
        /// Stand-in: the phone's tilt and this frame's touches, set by the example.
        /// </summary>
        public static Vector3 acceleration;

        public static Touch[] touches = new Touch[0];

        public static int touchCount => touches.Length;

        public static Touch GetTouch(int index) => touches[index];
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int sleepTimeout;

        public static int width = 1080, height = 1920;
    }

    public static class Application
    {
        public static int targetFrameRate;

        public static void OpenURL(string url) => Console.WriteLine("open " + url);
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Stand-in: the small file that keeps the settings, one key=value a line.
        /// </summary>
        public static string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");

        static Dictionary<string, int> Load()
        {
            return File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1])) : new Dictionary<string, int>();
        }

        public static int GetInt(string key, int defaultValue) => Load().TryGetValue(key, out int value) ? value : defaultValue;

        public static void SetInt(string key, int value)
        {
            Dictionary<string, int> prefs = Load();
            prefs[key] = value;
            File.WriteAllLines(path, prefs.Select(p => p.Key + "=" + p.Value));
        }
    }
}
