// The stand-in hot-fix module's entry: GameApplication's hot-fix runs GameMain.Start after loading it, and Dispose on quitting.
using System.Json;
using UnityEngine;

namespace GameModel
{
    public static class GameMain
    {
        /// <summary>
        /// Connects to the main server only when the remote config names one (MainServerIP, MainServerPort).
        /// </summary>
        public static void Start()
        {
            Debug.Log("GameMain Start");
            JsonObject config = GameApplication.Instance.RemoteConfig;
            if (config != null && config.ContainsKey("MainServerIP"))
            {
                GameApplication.Instance.TryConnect(config["MainServerIP"].ToString(), (int)config["MainServerPort"]);
            }
        }

        public static void Dispose()
        {
            Debug.Log("GameMain Dispose");
        }
    }
}
