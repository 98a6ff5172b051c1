// Stand-in for the Unity engine: the MonoBehaviour messages and the clock that the plug-in uses.
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        /// <summary>
        /// Calls this component's method of that name, private ones included, as the engine
        /// delivers Awake, Update and OnDestroy.
        /// </summary>
        public void SendMessage(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null) method.Invoke(this, null);
        }
    }

    public static class Time
    {
        /// <summary>Seconds of game time that pausing does not stop; whoever runs the frames sets it.</summary>
        public static float unscaledTime { get; set; }
    }
}
