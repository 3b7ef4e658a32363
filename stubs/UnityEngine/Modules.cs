// A stand-in for the Unity engine's UI, scene, audio and TextMesh Pro modules, not the engine: the
// members that the game's scripts, the host in example/ and the tests call.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        private float fill = 1;

        public float fillAmount { get => fill; set => fill = Mathf.Clamp(value, 0, 1); }
    }

    public class Text : Behaviour
    {
        public string text;
    }

    public class Slider : Behaviour
    {
        private float current;

        public float minValue;
        public float maxValue = 1;
        // Host: what a change of value calls.
        public Action<float> onValueChanged;

        public float value
        {
            get => current;
            set
            {
                float clamped = Mathf.Clamp(value, minValue, maxValue);
                if (clamped == current)
                    return;
                current = clamped;
                onValueChanged?.Invoke(clamped);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
        public string name;
    }

    public static class SceneManager
    {
        private static Scene active;
        private static int? pending;

        // Host: the scenes in build order, each with the code that builds its objects.
        public static (string name, Action build)[] buildList;

        public static Scene GetActiveScene() => active;
        public static void LoadScene(int buildIndex) => pending = buildIndex;
        public static void LoadScene(string sceneName) => LoadScene(Array.FindIndex(buildList, s => s.name == sceneName));

        // At the end of a frame: the old scene's objects go, the new one is built, then it wakes.
        internal static void LoadPending()
        {
            if (pending is not int index)
                return;
            pending = null;
            GameObject.all.ForEach(o => o.destroyed = true);
            GameObject.all.Clear();
            active = new Scene { buildIndex = index, name = buildList[index].name };
            GameObject.building = true;
            buildList[index].build();
            GameObject.building = false;
            foreach (GameObject obj in GameObject.all.ToArray())
                if (obj.activeInHierarchy)
                    obj.Wake();
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text;
    }
}
