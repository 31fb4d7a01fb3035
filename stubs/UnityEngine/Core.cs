// A stand-in for the Unity engine: the core objects, components, coroutines and saved preferences,
// written from how the scripts in src/ call them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Takes the object out of play; a GameObject is deactivated.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Loading a scene here unloads no objects, so every object already outlives it.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public void SetActive(bool value)
        {
            active = value;
        }

        /// <summary>
        /// Runs the new component's Awake, as the engine does.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// This object first, then its children depth-first in child order, active or not.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>(components.OfType<T>());
            foreach (Transform child in transform)
            {
                found.AddRange(child.gameObject.GetComponentsInChildren<T>());
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        /// <summary>
        /// Calls the named method on every component of this object that has one.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (Component component in components.ToArray())
            {
                Call(component, methodName);
            }
        }

        private static void Call(Component component, string methodName)
        {
            MethodInfo method = component.GetType().GetMethod(methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (method != null)
            {
                method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public IEnumerator GetEnumerator()
        {
            return children.GetEnumerator();
        }
    }

    public class Coroutine
    {
    }

    public class AsyncOperation
    {
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Runs the coroutine to its end at once. Coroutines and web requests that it yields have
        /// already finished when they are yielded, since both run to their end when started.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
            }
            return new Coroutine();
        }
    }

    public record struct Color(float r, float g, float b, float a = 1f)
    {
        public static Color gray
        {
            get { return new Color(0.5f, 0.5f, 0.5f); }
        }

        public static Color white
        {
            get { return new Color(1f, 1f, 1f); }
        }
    }

    /// <summary>
    /// Keys are kept in memory; Save writes them to a file in the working directory, which the
    /// first use reads back.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FilePath = "PlayerPrefs.json";
        private static Dictionary<string, string> prefs;

        private static Dictionary<string, string> Prefs
        {
            get
            {
                if (prefs == null)
                {
                    prefs = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return prefs;
            }
        }

        public static string GetString(string key, string defaultValue)
        {
            return Prefs.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Prefs[key] = value;
        }

        public static void DeleteAll()
        {
            Prefs.Clear();
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        /// <summary>
        /// The object's public fields as JSON.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint)
        {
            JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = prettyPrint };
            return JsonSerializer.Serialize(obj, obj.GetType(), options);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        private static Scene activeScene;

        public static Scene GetActiveScene()
        {
            return activeScene;
        }

        public static void LoadScene(string sceneName)
        {
            activeScene = new Scene { name = sceneName };
            Debug.Log("Scene loaded: " + sceneName);
        }
    }
}
