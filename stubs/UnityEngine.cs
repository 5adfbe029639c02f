// Stand-in for the Unity engine, a host that no registry serves: only the members that the plug-in,
// the example and the tests call. AddComponent runs Awake and then Start, as the engine does before
// the first frame; Object.Destroy runs OnDestroy; Time.time is set by the host.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x; this.y = y; this.z = z;
        }

        public static float Distance(Vector3 a, Vector3 b) =>
            (float)System.Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public static class Time
    {
        public static float time;
    }

    public class Transform
    {
        public Vector3 position;
    }

    public class Object
    {
        /// <summary>
        /// Runs the object's OnDestroy, as the engine does when it destroys a component.
        /// </summary>
        public static void Destroy(Object obj) => obj.Send("OnDestroy");

        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public sealed class GameObject : Object
    {
        public readonly Transform transform = new Transform();
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T {gameObject = this};
            components.Add(component);
            component.Send("Awake");
            component.Send("Start");
            return component;
        }

        public T GetComponent<T>() where T : Component => (T)components.Find(c => c is T);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component
    {
    }
}
