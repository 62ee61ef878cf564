/*
 * Stand-in for the Unity engine: objects with names and instance IDs, game objects holding
 * components, transforms with children, events, and scene loading. Nothing is rendered.
 */
using System.Collections;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        private static int _lastId;
        private readonly int _id = Interlocked.Increment(ref _lastId);

        public string name { get; set; } = "";

        public int GetInstanceID() => _id;
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public Transform transform { get; }

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType)!;
            component.gameObject = this;
            _components.Add(component);
            return component;
        }

        public T? GetComponent<T>() where T : Component => _components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; } = null!;
        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component
    {
    }

    /// <summary>Enumerates its direct children, as Unity's does.</summary>
    public sealed class Transform : Component, IEnumerable
    {
        private readonly List<Transform> _children = new();

        public Vector3 localPosition { get; set; }

        /// <summary>Searches direct children only.</summary>
        public Transform? Find(string n) => _children.Find(child => child.gameObject.name == n);

        /// <remarks>There are no world positions here, so worldPositionStays changes nothing.</remarks>
        public void SetParent(Transform parent, bool worldPositionStays) => parent._children.Add(this);

        public IEnumerator GetEnumerator() => _children.GetEnumerator();
    }

    /// <summary>
    /// Equality here is exact, component by component; Unity's == on Vector3 allows a small
    /// tolerance.
    /// </summary>
    public record struct Vector3(float x, float y, float z);
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private UnityAction? _listeners;

        public void AddListener(UnityAction call) => _listeners += call;
        public void Invoke() => _listeners?.Invoke();
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public readonly record struct Scene(string name);

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode>? sceneLoaded;

        /// <summary>
        /// Unlike Unity, where LoadScene finishes in a later frame, this raises sceneLoaded at once
        /// inside the call, always with Single.
        /// </summary>
        public static void LoadScene(string sceneName) =>
            sceneLoaded?.Invoke(new Scene(sceneName), LoadSceneMode.Single);
    }
}
