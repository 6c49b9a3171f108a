using UnityEngine;

namespace Assets.Plugins
{
    /// <summary>
    /// The iOS SDK bridge. Its log goes to the engine's log.
    /// </summary>
    public class IOSSdk
    {
        public static void Log(string message)
        {
            Debug.Log(message);
        }
    }
}
