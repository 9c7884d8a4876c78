// Stand-in for the scripting platform's script runner (Calvalor.Scripting.SDKCore): runs a script as an async function on the
// calling thread and resumes the host's async continuations there, inside a script call, so ScriptEngine.Current is set for them.
using System.Collections.Concurrent;
using Microsoft.ClearScript;
using Microsoft.ClearScript.JavaScript;

namespace Calvalor.Scripting.SDKCore.Hosting
{
    public static class ScriptRunner
    {
        private sealed class QueueContext : SynchronizationContext
        {
            public readonly ConcurrentQueue<(SendOrPostCallback, object)> Queue = new();
            public readonly SemaphoreSlim Signal = new(0);
            public override void Post(SendOrPostCallback d, object state) { Queue.Enqueue((d, state)); Signal.Release(); }
        }

        /// <summary>Runs action as a host call made by script code, so ScriptEngine.Current is engine while it runs.</summary>
        public static void HostInvoke(ScriptEngine engine, Action action)
        {
            ((ScriptObject)engine.Evaluate("f => f()")).InvokeAsFunction(action);
        }

        /// <summary>Runs code (top-level await allowed) and returns the script's return value; $info(text) writes a line to the console.</summary>
        public static object Run(ScriptEngine engine, string code)
        {
            var previous = SynchronizationContext.Current;
            var context = new QueueContext();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                engine.AddHostObject("$info", new Action<object>(Console.WriteLine));
                // With task-promise conversion the engine already hands the promise over as a Task.
                var promise = engine.Evaluate("(async () => {\n" + code + "\n})()");
                var task = promise as Task<object> ?? promise.ToTask();
                task.ContinueWith(_ => context.Signal.Release());
                while (!task.IsCompleted)
                {
                    if (context.Signal.Wait(100) && !context.Queue.IsEmpty)
                        HostInvoke(engine, () =>
                        {
                            while (context.Queue.TryDequeue(out var item))
                                item.Item1(item.Item2);
                        });
                }
                return task.GetAwaiter().GetResult();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }
}
