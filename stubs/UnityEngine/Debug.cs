// Stand-in for UnityEngine.Debug, GUI and Gizmos: the log, lines, GUI labels and buttons, and gizmos are kept as plain records for the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static partial class Debug
    {
        public static readonly List<string> Lines = new List<string>();

        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
            // Unity draws this line in the Scene view; this stub draws nothing and only appends
            // text to Lines.
            Lines.Add(start + " -> " + end + " " + color);
        }

        static void Write(LogType type, object message, string stackTrace = "")
        {
            string text = message == null ? "Null" : message.ToString();
            string line = type + ": " + text;
            Engine.Log.Add(line);
            Engine.LogWriter?.Invoke(line);
            Application.RaiseLog(text, stackTrace ?? "", type);
        }
    }

    public static partial class GUI
    {
        public static readonly List<string> Drawn = new List<string>();

        public static Color color { get; set; } = Color.white;

        public static void Label(Rect position, string text)
        {
            Drawn.Add("Label " + position + ": " + text);
        }

        /// <summary>
        /// Unity draws the button and needs the press to begin on it; here nothing is drawn, and
        /// any left release this frame inside the rect counts, with y flipped to GUI space.
        /// </summary>
        public static bool Button(Rect position, string text)
        {
            Drawn.Add("Button " + position + ": " + text);
            var guiPoint = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            return Input.GetMouseButtonUp(0) && position.Contains(guiPoint);
        }

        internal static void Reset()
        {
            Drawn.Clear();
            color = Color.white;
        }
    }

    public static partial class Gizmos
    {
        public static readonly List<string> Drawn = new List<string>();

        public static Color color { get; set; } = Color.white;

        public static void DrawSphere(Vector3 center, float radius)
        {
            Drawn.Add("Sphere " + center + " r " + radius + " " + color);
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
            Drawn.Add("WireSphere " + center + " r " + radius + " " + color);
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
            Drawn.Add("Cube " + center + " size " + size + " " + color);
        }
    }
}
