// Stand-in for Unity's engine (UnityEngine) as Il2CppInterop exposes it, and for Il2CppSystem.Object,
// which its proxies inherit. Only what FireballMod, the start and the tests call; the renderer is not rebuilt.
using System.Collections.Generic;
using System.Linq;
using N = System.Numerics;

namespace Il2CppSystem
{
    public class Object
    {
        public System.Type GetIl2CppType() => GetType();
    }
}

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661
    public class Object : Il2CppSystem.Object
    {
        internal bool destroyed;
        internal virtual bool Dead => destroyed;

        public static bool operator ==(Object a, Object b) => a is null || a.Dead ? b is null || b.Dead : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// This stub destroys objects at once, while Unity delays the actual destruction until
        /// after the current frame's update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is Component c) c.gameObject.components.Remove(c);
            else foreach (var g in GameObject.all.Where(g => g.transform.IsChildOf(((GameObject)obj).transform)).ToList())
            {
                g.destroyed = true;
                GameObject.all.Remove(g);
            }
            obj.destroyed = true;
        }

        public static T[] FindObjectsOfType<T>() => GameObject.all.SelectMany(g => g.GetComponents<T>()).ToArray();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        internal readonly List<Component> components = new();
        public string name;

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)components[0];
        public static GameObject Find(string name) => all.Find(g => g.name == name);

        /// <summary>
        /// Unity's sphere primitive carries a MeshFilter and a MeshRenderer. This stub gives it
        /// only a SphereCollider and a plain Renderer with no material.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<SphereCollider>();
            go.AddComponent<Renderer>();
            return go;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => all.Where(g => g.transform.IsChildOf(transform)).SelectMany(g => g.GetComponents<T>()).FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        internal override bool Dead => destroyed || gameObject.destroyed;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        public Transform parent { get; private set; }

        public Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;
        public Vector3 forward => rotation * new Vector3(0, 0, 1);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : new Quaternion { q = N.Quaternion.Inverse(parent.rotation.q) } * (value - parent.position);
        }

        public void SetParent(Transform p)
        {
            Vector3 world = position;
            parent = p;
            position = world;
        }

        /// <summary>
        /// Unity's Transform.Find also follows paths split by '/', while this stub matches only a
        /// direct child's exact name.
        /// </summary>
        public Transform Find(string name) => GameObject.all.Find(g => g.transform.parent == this && g.name == name)?.transform;

        public bool IsChildOf(Transform t)
        {
            for (Transform p = this; p != null; p = p.parent) if (p == t) return true;
            return false;
        }
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class Shader
    {
        public string name;
        /// <summary>
        /// Unity returns null for a shader it can't find, while this stub always returns a new
        /// Shader.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material
    {
        public Shader shader;
        public Color color;
        readonly Dictionary<string, Color> colors = new();
        readonly HashSet<string> keywords = new();

        public Material(Shader shader) => this.shader = shader;
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors[name];
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class Light : Component
    {
        public LightType type;
        public Color color;
        public float intensity, range;
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool useGravity;
        public CollisionDetectionMode collisionDetectionMode;

        /// <summary>
        /// This stub ignores upwardsModifier and the force mode. Unity also gives the full force at
        /// any distance when the radius is 0, while here that case gives none.
        /// </summary>
        public void AddExplosionForce(float force, Vector3 position, float radius, float upwardsModifier, ForceMode mode)
        {
            Vector3 d = transform.position - position;
            if (d.magnitude < radius) velocity += d.normalized * (force * (1f - d.magnitude / radius) / mass);
        }
    }

    public static class Physics
    {
        /// <summary>
        /// The radius is scaled by localScale.x alone, while Unity uses the collider's world scale.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius) => Object.FindObjectsOfType<SphereCollider>()
            .Where(c => Vector3.Distance(c.transform.position, position) <= radius + c.radius * c.transform.localScale.x).ToArray();

        /// <summary>
        /// The step moves bodies by their velocity alone, with no gravity, even when useGravity is
        /// true, and no collisions, unlike Unity's simulation.
        /// </summary>
        public static void Simulate(float step)
        {
            foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>()) rb.transform.position += rb.velocity * step;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public float magnitude => System.MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => this * (1f / magnitude);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1f;
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        internal N.Quaternion q;
        public static Quaternion identity => new Quaternion { q = N.Quaternion.Identity };
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion { q = a.q * b.q };

        public static Vector3 operator *(Quaternion a, Vector3 v)
        {
            N.Vector3 r = N.Vector3.Transform(new N.Vector3(v.x, v.y, v.z), a.q);
            return new Vector3(r.X, r.Y, r.Z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);
        public static Color Lerp(Color x, Color y, float t) { t = Mathf.Clamp01(t); return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t); }
    }

    public enum PrimitiveType { Sphere }
    public enum LightType { Point }
    public enum ForceMode { Impulse }
    public enum CollisionDetectionMode { ContinuousDynamic }
}
