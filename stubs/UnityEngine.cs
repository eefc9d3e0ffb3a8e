// Stand-in for the Unity engine, with a frame loop for the host.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Unlike Unity, which destroys the object at the end of the current frame, this removes it
        /// from the live list at once.
        /// </summary>
        public static void Destroy(Object obj) => GameObject.Live.Remove(obj as GameObject);
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        public readonly Transform transform;
        public string name;
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Live.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Components.Add(component);
            return component;
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string name => gameObject.name;

        public T GetComponent<T>() => gameObject.Components.OfType<T>().FirstOrDefault();
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();
        public Vector3 position;

        /// <summary>
        /// Unlike Unity, this never removes the transform from an earlier parent.
        /// </summary>
        public void SetParent(Transform parent) => parent._children.Add(this);

        /// <summary>
        /// includeInactive is ignored here, since this stub has no inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.Components.OfType<T>()
            .Concat(_children.SelectMany(c => c.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }

    public class MonoBehaviour : Component { }

    public class BoxCollider : Component
    {
        public Vector3 center, size;
    }

    public class Camera : Component
    {
        public static Camera main;
    }

    public static class Time
    {
        public static float unscaledTime { get; private set; }

        // Behaviours added during a frame wait for the next.
        public static void RunFrame(float seconds)
        {
            unscaledTime += seconds;
            foreach (var behaviour in GameObject.Live.SelectMany(go => go.Components.OfType<MonoBehaviour>()).ToList())
                behaviour.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic)
                    ?.Invoke(behaviour, null);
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

        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public override string ToString() => System.FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }
}
