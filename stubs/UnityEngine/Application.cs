// Stand-in for Unity's application services used at start-up: Application (platform, quit with wantsToQuit and quitting, OpenURL, frame-rate settings), RuntimeInitializeOnLoadMethod, SystemInfo, PlayerPrefs, Screen settings, Canvas, RectTransformUtility (with Transform.InverseTransformPoint) and the Android Java bridge.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsEditor,
        LinuxPlayer,
        Android,
        IPhonePlayer
    }

    public enum ThreadPriority
    {
        Normal,
        High
    }

    public enum DeviceType
    {
        Unknown,
        Desktop
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
    }

    public static partial class Application
    {
        /// <summary>
        /// Always reports LinuxPlayer in this stub, whatever machine it runs on; Unity reports the
        /// platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static ThreadPriority backgroundLoadingPriority { get; set; }

        public static bool runInBackground { get; set; }

        public static int targetFrameRate { get; set; }

        public static event Func<bool> wantsToQuit;

        public static event Action quitting;

        public static void Quit()
        {
            foreach (Func<bool> handler in wantsToQuit?.GetInvocationList() ?? new Delegate[0])
            {
                if (!handler())
                {
                    return;
                }
            }
            foreach (MonoBehaviour b in Engine.behaviours.ToArray())
            {
                Engine.Call(b, "OnApplicationQuit");
            }
            quitting?.Invoke();
            Engine.QuitRequested = true;
        }

        /// <summary>
        /// In this stub the URL is only written to the log; Unity opens it in the system browser or
        /// handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL " + url);
        }

        internal static void PlayStart()
        {
            wantsToQuit = null;
            quitting = null;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == typeof(Application).Assembly.GetName().Name)))
            {
                foreach (MethodInfo m in assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
                {
                    if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)))
                    {
                        Engine.Guard(() => m.Invoke(null, null));
                    }
                }
            }
        }
    }

    public static partial class Screen
    {
        public static int sleepTimeout { get; set; }

        public static bool fullScreen { get; set; }
    }

    public static class SystemInfo
    {
        public static DeviceType deviceType
        {
            get { return DeviceType.Desktop; }
        }

        public static string deviceName
        {
            get { return Environment.MachineName; }
        }

        public static string deviceModel
        {
            get { return RuntimeInformation.OSDescription + " " + RuntimeInformation.OSArchitecture; }
        }

        /// <summary>
        /// Built by hashing the machine and user names, so it changes with the user account; Unity
        /// derives the identifier from the device.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant(); }
        }

        public static int systemMemorySize
        {
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }

        public static string graphicsDeviceName
        {
            get { return "Null Device"; }
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Reads "key=value" lines from PlayerPrefs.txt under persistentDataPath on every call;
        /// Unity keeps PlayerPrefs in its own per-platform store.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0)
        {
            string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    if (line.StartsWith(key + "=") && int.TryParse(line.Substring(key.Length + 1), out int value))
                    {
                        return value;
                    }
                }
            }
            return defaultValue;
        }
    }

    public partial class Canvas : Behaviour
    {
    }

    public partial class Transform
    {
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            return worldToLocalMatrix.MultiplyPoint3x4(position);
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            if (cam != null)
            {
                Ray ray = cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0));
                Vector3 normal = rect.forward;
                float along = Vector3.Dot(normal, ray.direction);
                if (Mathf.Abs(along) < 1e-6f)
                {
                    localPoint = Vector2.zero;
                    return false;
                }
                world = ray.origin + ray.direction * (Vector3.Dot(normal, rect.position - ray.origin) / along);
            }
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject()
        {
            throw new PlatformNotSupportedException("no Java VM");
        }

        public T GetStatic<T>(string fieldName)
        {
            throw new PlatformNotSupportedException("no Java VM");
        }

        public void Call(string methodName, params object[] args)
        {
            throw new PlatformNotSupportedException("no Java VM");
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
        }
    }
}
