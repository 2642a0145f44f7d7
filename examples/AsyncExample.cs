/*
 * Runs AsyncState<int> over one operation that returns 42 and one that throws, each after a short
 * delay. It prints every event raised and the final State, IsReady and Error. It then calls Forget
 * on a task that has already faulted.
 */
using System;
using System.Threading.Tasks;
using Async;

namespace Examples;

public static class AsyncExample
{
    public static async Task Run()
    {
        await RunState("succeeding", async () => { await Task.Delay(50); return 42; });
        await RunState("failing", async () => { await Task.Delay(50); throw new InvalidOperationException("operation failed"); });

        Console.WriteLine("Forget on a faulted task:");
        Task.FromException(new InvalidOperationException("fire-and-forget fault")).Forget();
        // Leaves time for whatever Forget does with the fault to show before Run returns.
        await Task.Delay(100);
    }

    private static async Task RunState(string name, Func<Task<int>> operation)
    {
        Console.WriteLine($"AsyncState over a {name} operation:");
        var state = new AsyncState<int>(-1, new AsyncState<int>.Config { asyncOperation = operation });
        // All handlers are attached before ExecuteAsync is called, so no event raised during the
        // run goes unseen.
        state.OnStart += () => Console.WriteLine("  OnStart");
        state.OnLoadingChanged += loading => Console.WriteLine($"  OnLoadingChanged: {loading}");
        state.OnReadyChanged += ready => Console.WriteLine($"  OnReadyChanged: {ready}");
        state.OnStateChanged += value => Console.WriteLine($"  OnStateChanged: {value}");
        // The ?? prints "(cleared)" when OnError passes null.
        state.OnError += error => Console.WriteLine($"  OnError: {error ?? "(cleared)"}");
        await state.ExecuteAsync();
        Console.WriteLine($"  State={state.State} IsReady={state.IsReady} Error={state.Error ?? "none"}");
    }
}
