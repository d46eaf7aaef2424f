using System;
using System.IO;
using UnityEngine;

// Base of the tests: each test starts on an empty scene with time, input, log and settings reset,
// Application.dataPath and persistentDataPath pointed at fresh temporary folders.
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

    // Runs n frames of the player loop.
    protected static void Run(int n = 1)
    {
        Engine.RunFrames(n);
    }

    // Runs frames until done() holds, sleeping a little between frames, for at most timeoutMs.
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

    // A new GameObject holding a T.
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
