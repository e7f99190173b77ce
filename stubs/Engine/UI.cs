// Stand-in for the Unity engine's UI components (UnityEngine.UI), UnityEvent and SceneManager. The
// engine is not rebuilt: these hold the values that the scripts read and the calls that the host's
// taps make. A persistent listener names its target and method, as a scene wires a button.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Image : Behaviour
    {
        public Color color = Color.white;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : Behaviour
    {
        public bool isOn;
        public UnityEvent onValueChanged = new UnityEvent();
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<(Object target, string method, object argument)> calls = new List<(Object, string, object)>();

        public void AddPersistentListener(Object target, string method, object argument = null) => calls.Add((target, method, argument));

        public void Invoke()
        {
            foreach (var (target, method, argument) in calls.ToList())
            {
                if (!target) continue;
                var info = Engine.Receiver(target.GetType(), method, argument);
                if (info == null) { Debug.LogError("no method " + method + " on " + target.GetType().Name); continue; }
                Engine.Invoke(target, info, info.GetParameters().Length == 0 ? null : new[] { argument });
            }
        }

        internal UnityEvent Remapped(Dictionary<object, object> map)
        {
            var copy = new UnityEvent();
            foreach (var (target, method, argument) in calls) copy.calls.Add(((Object)Object.Remap(target, map), method, argument));
            return copy;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Switches at the end of the frame, to the scene that the host registered.</summary>
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
    }
}

namespace UnityEngine.Networking
{
    /// <summary>The scripts import this namespace and use nothing of it.</summary>
    public static class NetworkingNamespace { }
}
