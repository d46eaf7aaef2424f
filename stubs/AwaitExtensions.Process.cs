// Stands in for the async-await helpers' AwaitExtensions: GetAwaiter of a Process, so awaiting a process waits for it to exit.
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

public static partial class AwaitExtensions
{
    public static TaskAwaiter<int> GetAwaiter(this Process process)
    {
        TaskCompletionSource<int> exited = new TaskCompletionSource<int>();
        process.EnableRaisingEvents = true;
        process.Exited += (sender, e) => exited.TrySetResult(process.ExitCode);
        if (process.HasExited)
            exited.TrySetResult(process.ExitCode);
        return exited.Task.GetAwaiter();
    }
}
