// A stand-in for the Unity engine, not the engine: the members that the game's scripts, the host in
// example/ and the tests call, and a simple frame loop (Engine.Frame). Rotation, drawing and sound are
// not modelled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) => (this.x, this.y) = (x, y);

        public static Vector2 left => new Vector2(-1, 0);
        public static Vector2 up => new Vector2(0, 1);
        public static Vector2 down => new Vector2(0, -1);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float f) => new Vector2(a.x * f, a.y * f);
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
        public static Quaternion Euler(float x, float y, float z) => default;
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
        public static float Log10(float f) => MathF.Log10(f);
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        // Both ends included.
        public static float Range(float min, float max) => min + (max - min) * random.Next(16777217) / 16777216f;
        // The upper end excluded.
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Time
    {
        internal static int frames;

        public static float fixedDeltaTime => 0.02f;
        // One frame is one physics step.
        public static float deltaTime => fixedDeltaTime;
        public static float time => frames * fixedDeltaTime;
    }

    public enum KeyCode { Space, W, Mouse0 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pressed = new();

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        // Host: the key reads as pressed during the next frame.
        public static void Press(KeyCode key) => pressed.Add(key);
    }

    public class HideInInspector : Attribute { }
    public class SerializeField : Attribute { }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class Object
    {
        // Clones the object, its components and its children, places it and activates it.
        public static GameObject Instantiate(GameObject original, Vector2 position, Quaternion rotation)
        {
            GameObject clone = original.Clone(null);
            clone.transform.position = position;
            clone.SetActive(true);
            return clone;
        }

        // Gone at the end of the frame; its coroutines stop.
        public static void Destroy(GameObject obj) => obj.destroyed = true;

        // Active objects only, in the order they were made.
        public static T[] FindObjectsOfType<T>() where T : Component =>
            GameObject.all.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).ToArray();

        public static T FindObjectOfType<T>() where T : Component => FindObjectsOfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        // The loaded scene's objects.
        internal static readonly List<GameObject> all = new();
        // Set while the host builds a scene: its behaviours wake once the whole scene stands.
        internal static bool building;

        private readonly List<Component> components = new();
        internal bool destroyed;

        public string name;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            all.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        // Only the object's own flag: no object that the scripts read sits under an inactive parent.
        public bool activeInHierarchy => activeSelf && !destroyed;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            if (!building && !wasActive && activeInHierarchy)
                Wake();
        }

        internal void Wake()
        {
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
                behaviour.Wake();
        }

        // The root of a clone starts inactive, so that Instantiate wakes it.
        internal GameObject Clone(Transform parent)
        {
            GameObject clone = new GameObject(name) { tag = tag, activeSelf = parent != null && activeSelf };
            clone.transform.position = transform.position;
            clone.transform.SetParent(parent);
            clone.components.AddRange(components.Select(c => c.CopyTo(clone)));
            foreach (Transform child in transform.children)
                child.gameObject.Clone(clone.transform);
            return clone;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        // Field values are copied.
        internal Component CopyTo(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    // Position only, in world space.
    public class Transform : Component
    {
        internal readonly List<Transform> children = new();

        public Vector2 position;
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];
        // Host: only for an object that has no parent yet.
        public void SetParent(Transform parent) => parent?.children.Add(this);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal bool awoke, started;

        // The engine's messages are called by name, private methods included.
        internal object Send(string message, params object[] args) =>
            GetType().GetMethod(message, Members)?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);

        // Awake once, then OnEnable each time the object becomes active.
        internal void Wake()
        {
            if (!awoke)
            {
                awoke = true;
                Send("Awake");
            }
            if (enabled)
                Send("OnEnable");
        }

        public void StartCoroutine(IEnumerator routine) => Engine.Step(this, routine);
        public void StartCoroutine(string methodName) => StartCoroutine((IEnumerator)Send(methodName));
    }

    public enum ForceMode2D { Force, Impulse }

    [Flags]
    public enum RigidbodyConstraints2D { FreezePosition = 3, FreezeRotation = 4 }

    // No gravity of its own; each physics step moves it by its velocity unless its position is frozen.
    public class Rigidbody2D : Component
    {
        private Vector2? next;

        public float mass = 1;
        public Vector2 velocity;
        public float angularVelocity;
        public RigidbodyConstraints2D constraints;

        public Vector2 position => transform.position;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) => velocity += force * PerUnit(mode);
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force) => angularVelocity += torque * PerUnit(mode);
        // Moves it at the next physics step.
        public void MovePosition(Vector2 position) => next = position;

        // An impulse changes velocity at once; a force acts over one physics step.
        private float PerUnit(ForceMode2D mode) => (mode == ForceMode2D.Impulse ? 1 : Time.fixedDeltaTime) / mass;

        internal void Step()
        {
            if (!constraints.HasFlag(RigidbodyConstraints2D.FreezePosition))
                transform.position = next ?? position + velocity * Time.fixedDeltaTime;
            next = null;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal bool Overlaps(BoxCollider2D other) => enabled && other.enabled
            && Math.Abs(transform.position.x - other.transform.position.x) * 2 < size.x + other.size.x
            && Math.Abs(transform.position.y - other.transform.position.y) * 2 < size.y + other.size.y;
    }

    public class Collision2D
    {
        // The other collider.
        public Collider2D collider;
    }

    // A sound or an effect: it plays from Play until Stop.
    public class Playable : Behaviour
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class AudioSource : Playable { }
    public class ParticleSystem : Playable { }

    public class Material
    {
        public Vector2 mainTextureOffset;
    }

    public class Renderer : Component
    {
        public Material material = new Material();
    }

    public struct AnimatorStateInfo
    {
        internal string name;

        public float normalizedTime { get; internal set; }

        public bool IsName(string name) => this.name == name;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new();
        private AnimatorStateInfo current;

        // Host: a bool parameter, the state it leads to while true and that state's length in
        // seconds; with none true the animator is in a nameless default state.
        public Dictionary<string, (string state, float length)> states = new();

        public void SetBool(string name, bool value) => bools[name] = value;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => current;

        internal void Step()
        {
            (string state, float length) = states.Where(s => bools.GetValueOrDefault(s.Key)).Select(s => s.Value).FirstOrDefault((null, 1f));
            if (current.name != state)
                current = new AnimatorStateInfo { name = state };
            else
                current.normalizedTime += Time.deltaTime / length;
        }
    }

    public static class Application
    {
        private static string dataPath;

        // Host: set when Quit is called, to stop its loop.
        public static bool quitRequested;

        // A folder under the user's config folder, made on first use; the tests point it elsewhere.
        public static string persistentDataPath
        {
            get => Directory.CreateDirectory(dataPath ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "SpaceGame")).FullName;
            set => dataPath = value;
        }

        public static void Quit() => quitRequested = true;
    }

    public static class Screen
    {
        public static bool fullScreen;
    }

    // Kept in PlayerPrefs.json in persistentDataPath and written at once, so Save has nothing left to do.
    public static class PlayerPrefs
    {
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, float> Values() =>
            File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, float>>(File.ReadAllText(FilePath)) : new Dictionary<string, float>();

        public static bool HasKey(string key) => Values().ContainsKey(key);
        public static float GetFloat(string key) => Values().GetValueOrDefault(key);

        public static void SetFloat(string key, float value)
        {
            Dictionary<string, float> values = Values();
            values[key] = value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        public static void Save() { }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);

        public static T FromJson<T>(string json)
        {
            try
            {
                return JsonSerializer.Deserialize<T>(json, options);
            }
            catch (JsonException e)
            {
                throw new ArgumentException(e.Message, e);
            }
        }
    }

    // The host's side of the loop: each call to Frame runs one frame of 0.02 seconds.
    public static class Engine
    {
        private static readonly List<(MonoBehaviour owner, IEnumerator body, float until)> routines = new();
        private static readonly HashSet<(BoxCollider2D, BoxCollider2D)> contacts = new();

        // Runs a coroutine to its next yield: null waits for the next frame, WaitForSeconds that long.
        internal static void Step(MonoBehaviour owner, IEnumerator body)
        {
            if (body.MoveNext())
                routines.Add((owner, body, Time.time + (body.Current is WaitForSeconds wait ? wait.seconds : Time.deltaTime)));
        }

        public static void Frame()
        {
            Time.frames++;
            Broadcast("Start");
            Broadcast("FixedUpdate");
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
                body.Step();
            Contacts();
            Broadcast("Update");
            foreach (var routine in routines.ToArray())
            {
                bool alive = routine.owner.gameObject.activeInHierarchy;
                if (alive && Time.time < routine.until - 0.001f)
                    continue;
                routines.Remove(routine);
                if (alive)
                    Step(routine.owner, routine.body);
            }
            foreach (Animator animator in Object.FindObjectsOfType<Animator>())
                if (animator.enabled)
                    animator.Step();
            GameObject.all.RemoveAll(o => o.destroyed);
            contacts.RemoveWhere(c => c.Item1.gameObject.destroyed || c.Item2.gameObject.destroyed);
            Input.pressed.Clear();
            SceneManagement.SceneManager.LoadPending();
        }

        // Start goes once to each behaviour not yet started; the other messages only to started ones.
        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (!behaviour.enabled || !behaviour.gameObject.activeInHierarchy || behaviour.started == (message == "Start"))
                    continue;
                behaviour.started = true;
                behaviour.Send(message);
            }
        }

        // Boxes that begin to overlap send the message once per contact, to both sides.
        private static void Contacts()
        {
            BoxCollider2D[] boxes = Object.FindObjectsOfType<BoxCollider2D>();
            for (int i = 0; i < boxes.Length; i++)
            {
                for (int j = i + 1; j < boxes.Length; j++)
                {
                    if (!boxes[i].Overlaps(boxes[j]))
                        contacts.Remove((boxes[i], boxes[j]));
                    else if (contacts.Add((boxes[i], boxes[j])))
                    {
                        Touch(boxes[i], boxes[j]);
                        Touch(boxes[j], boxes[i]);
                    }
                }
            }
        }

        private static void Touch(Collider2D self, Collider2D other)
        {
            bool trigger = self.isTrigger || other.isTrigger;
            foreach (MonoBehaviour behaviour in self.GetComponents<MonoBehaviour>())
            {
                if (trigger)
                    behaviour.Send("OnTriggerEnter2D", other);
                else
                    behaviour.Send("OnCollisionEnter2D", new Collision2D { collider = other });
            }
        }
    }
}
