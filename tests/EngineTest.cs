using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Base of the tests: each test starts on an empty scene with time, input, log and settings reset,
/// Application.dataPath and persistentDataPath pointed at fresh temporary folders.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string TempFolder = Path.Combine(Path.GetTempPath(), "gameclient-tests", Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        Engine.Reset();
        Engine.DataPath = Path.Combine(TempFolder, "data");
        Engine.PersistentDataPath = Path.Combine(TempFolder, "persistent");
        Directory.CreateDirectory(Engine.DataPath);
        Directory.CreateDirectory(Engine.PersistentDataPath);
    }

    /// <summary>Runs n frames of the player loop.</summary>
    protected static void Run(int n = 1)
    {
        Engine.RunFrames(n);
    }

    /// <summary>Runs frames until done() holds, sleeping a little between frames, for at most timeoutMs.</summary>
    protected static bool RunUntil(Func<bool> done, int timeoutMs = 5000)
    {
        DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
        while (!done())
        {
            if (DateTime.Now > end)
            {
                return false;
            }
            Engine.Frame();
            System.Threading.Thread.Sleep(1);
        }
        return true;
    }

    /// <summary>A new GameObject holding a T.</summary>
    protected static T Add<T>(string name = null) where T : Component
    {
        return new GameObject(name ?? typeof(T).Name).AddComponent<T>();
    }

    public virtual void Dispose()
    {
        Engine.Reset();
        try
        {
            Directory.Delete(TempFolder, true);
        }
        catch (IOException)
        {
        }
    }
}
