// Stand-in for the Unity engine and its Addressables: only what the plug-in and the start use.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Only null counts as false here, unlike Unity, which also treats a destroyed object as
        /// false.
        /// </summary>
        public static implicit operator bool(Object exists) => exists != null;

        // Runs the object's Awake or Start, as Unity does.
        internal void SendMessage(string methodName) =>
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            // Awake and Start both run at once here, while Unity runs Start later, before the
            // component's first frame update.
            component.SendMessage("Awake");
            component.SendMessage("Start");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// The transform joins the new parent's list but is never taken off an earlier parent's,
        /// unlike Unity, which moves it.
        /// </summary>
        public void SetParent(Transform parent) => parent.children.Add(this);
    }

    public class MonoBehaviour : Component { }
    public class Renderer : Component { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            var instance = new T();
            instance.SendMessage("Awake");
            return instance;
        }
    }

    public class Material : Object { public Shader shader; }

    public class Shader : Object { }
    public class Sprite : Object { }
    public class Mesh : Object { }

    // Reads the placeholder bundle: an asset path a line.
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            foreach (var path in new StreamReader(stream).ReadToEnd().Split('\n'))
                bundle.assets[path] = null;
            return bundle;
        }

        // The same object on every call; null for a path the bundle doesn't hold.
        public T LoadAsset<T>(string name) where T : Object, new() =>
            assets.TryGetValue(name, out var asset) ? (assets[name] = asset ?? new T { name = Path.GetFileNameWithoutExtension(name.Replace('\\', '/')) }) as T : null;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off }
}

namespace UnityEngine.AddressableAssets
{
    // Gives the game's asset: here an object named by the key.
    public static class Addressables
    {
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object, new() => new AsyncOperationHandle<T> { key = key };
    }

    public struct AsyncOperationHandle<T> where T : Object, new()
    {
        internal object key;

        public T WaitForCompletion() => new T { name = key.ToString() };
    }
}
