// A stand-in for the Unity engine: only the members that the scripts in src/ call, and the
// engine's part that they rely on (messages, Invoke, a frame step, a body under gravity over the
// floor y = 0). No renderer, no scene files; collisions are not detected, the host sends them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class SerializeFieldAttribute : Attribute { }

    public enum KeyCode { Space }

    public enum ForceMode2D { Impulse }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0, 0);
        public float magnitude => MathF.Sqrt(x * x + y * y);

        public void Normalize()
        {
            float length = magnitude;
            this = length > 1e-5f ? new Vector2(x / length, y / length) : zero;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => a * d;
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        // A critically damped spring towards target, angular frequency 2 / smoothTime, stepped
        // exactly over one frame.
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
        {
            float omega = 2f / smoothTime;
            float decay = MathF.Exp(-omega * Time.deltaTime);
            return new Vector3(Damp(current.x, target.x, ref currentVelocity.x, omega, decay),
                Damp(current.y, target.y, ref currentVelocity.y, omega, decay),
                Damp(current.z, target.z, ref currentVelocity.z, omega, decay));
        }

        private static float Damp(float current, float target, ref float velocity, float omega, float decay)
        {
            float offset = current - target;
            float step = (velocity + omega * offset) * Time.deltaTime;
            velocity = (velocity - omega * step) * decay;
            return target + (offset + step) * decay;
        }
    }

    public static class Time
    {
        /// <summary>
        /// A writable field fixed at 0.02 s per frame; Unity's Time.deltaTime is read-only and
        /// measures each real frame.
        /// </summary>
        public static float deltaTime = 0.02f;
        public static float time;
    }

    // The keyboard: the host sets these; no device is read.
    public static class Input
    {
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;
        public static bool GetKey(KeyCode key) => keysHeld.Contains(key);
    }

    public class GameObject
    {
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when the tag is not defined
        /// in the project.
        /// </summary>
        public string tag = "Untagged";
        public readonly Transform transform;
        internal bool started;
        private readonly List<Component> components = new List<Component>();

        public GameObject() { transform = AddComponent<Transform>(); }

        public T AddComponent<T>() where T : Component, new()
        {
            // No Awake or OnEnable is sent on adding, unlike Unity; Start waits for the object's
            // first Scene.Step.
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.Find(c => c is T) as T;

        // Calls the named method, private or public, on each component that has one.
        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component component in components.ToArray())
                Call(component, methodName, value);
        }

        internal static void Call(Component component, string methodName, object value)
        {
            MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // A component without the method is skipped silently; Unity's SendMessage by default
            // logs an error when no component receives the message.
            method?.Invoke(component, method.GetParameters().Length == 0 ? null : new[] { value });
        }

        internal IEnumerable<Component> Components => components;
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position;
        /// <summary>
        /// Always world up here, since there is no rotation; Unity derives up from the transform's
        /// rotation.
        /// </summary>
        public Vector3 up => new Vector3(0, 1, 0);
    }

    public class MonoBehaviour : Component
    {
        internal readonly List<(float time, string methodName)> invokes = new List<(float, string)>();

        public void Invoke(string methodName, float time) => invokes.Add((Time.time + time, methodName));
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1f;

        // A body of mass 1: an impulse adds to the velocity.
        public void AddForce(Vector2 force, ForceMode2D mode) => velocity += force;
    }

    public class Collider2D : Component { }

    public class Collision2D
    {
        public GameObject gameObject;
    }

    public static class Scene
    {
        private static int frameCount;

        // One frame: Start on an object's first frame, due Invoke calls, FixedUpdate, physics, Update.
        public static void Step(params GameObject[] objects)
        {
            foreach (GameObject obj in objects)
                if (!obj.started)
                {
                    obj.started = true;
                    obj.SendMessage("Start");
                }
            Time.time = ++frameCount * Time.deltaTime;
            foreach (GameObject obj in objects)
                foreach (Component component in obj.Components)
                    if (component is MonoBehaviour behaviour)
                        foreach (var due in behaviour.invokes.FindAll(i => i.time <= Time.time))
                        {
                            behaviour.invokes.Remove(due);
                            GameObject.Call(behaviour, due.methodName, null);
                        }
            // FixedUpdate runs exactly once per Step here, with the same deltaTime as Update;
            // Unity runs it on its own fixed timestep, zero or more times a frame.
            foreach (GameObject obj in objects)
                obj.SendMessage("FixedUpdate");
            foreach (GameObject obj in objects)
            {
                Rigidbody2D body = obj.GetComponent<Rigidbody2D>();
                if (body == null)
                    continue;
                body.velocity.y -= 9.81f * body.gravityScale * Time.deltaTime;
                Vector3 position = obj.transform.position + (Vector3)body.velocity * Time.deltaTime;
                if (position.y < 0)
                {
                    position.y = 0;
                    body.velocity.y = 0;
                }
                obj.transform.position = position;
            }
            foreach (GameObject obj in objects)
                obj.SendMessage("Update");
        }
    }
}
