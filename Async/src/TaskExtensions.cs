/*
 * Lets a task run unawaited and writes its exception to the console if it faults.
 */
using System;
using System.Threading.Tasks;

namespace Async
{
    public static class TaskExtensions
    {
        public static void Forget(this Task task)
        {
            task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                    Console.WriteLine(t.Exception);
            });
        }
    }
}
