/*
 * Wraps UnityEngine.Debug; the Func overloads call their delegate only when the level passes, so a
 * filtered message is never formatted.
 */
using System;
using UnityEngine;

namespace GameUtility
{
    // Leveled log: a message is built and logged only when its level is at most debugLevel.
    public static class Debugger
    {
        /// <summary>
        /// With the default 0, only messages of level 0 or lower appear; raise it to see more
        /// detailed levels.
        /// </summary>
        public static int debugLevel = 0;

        /// <summary>
        /// Logs unconditionally, with no level.
        /// </summary>
        public static void Log(string message)
        {
            Debug.Log(message);
        }

        public static void Log(Func<string> message, int level)
        {
            if (level <= debugLevel)
            {
                Debug.Log(message());
            }
        }

        public static void LogWarning(Func<string> message, int level)
        {
            if (level <= debugLevel)
            {
                Debug.LogWarning(message());
            }
        }

        public static void LogError(Func<string> message, int level)
        {
            if (level <= debugLevel)
            {
                Debug.LogError(message());
            }
        }
    }
}
