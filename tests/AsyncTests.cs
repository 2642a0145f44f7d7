/*
 * Checks AsyncState<T>, which wraps an async operation with a current value, readiness and loading
 * flags, and change and error events. Success stores the value. Failure keeps the last good value,
 * clears ready and loading, and stores the exception message. An immediate state starts on
 * construction, ignores ExecuteAsync while running, and with resetOnExecute goes back to its
 * initial value when a new run begins.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Async;
using Xunit;

namespace Tests;

public class AsyncTests
{
    [Fact]
    public async Task AsyncStateReportsSuccessThenFailureAndKeepsTheLastState()
    {
        var events = new List<string>();
        var fail = false;
        // The operation reads the captured fail flag, so one state can be run once to succeed and
        // once to fail.
        var state = new AsyncState<int>(0, new AsyncState<int>.Config
        {
            asyncOperation = async () => { await Task.Delay(10); if (fail) throw new InvalidOperationException("bad"); return 5; },
        });
        state.OnStart += () => events.Add("start");
        state.OnStateChanged += v => events.Add("state " + v);
        state.OnReadyChanged += r => events.Add("ready " + r);
        state.OnError += e => events.Add("error " + e);

        await state.ExecuteAsync();
        Assert.Equal(5, state.State);
        Assert.True(state.IsReady);
        Assert.Contains("state 5", events);

        fail = true;
        await state.ExecuteAsync();
        Assert.Equal(5, state.State);
        Assert.False(state.IsReady);
        Assert.False(state.IsLoading);
        Assert.Equal("bad", state.Error);
        // OnError fires last in the failed run.
        Assert.Equal("error bad", events[^1]);
    }

    [Fact]
    public async Task ImmediateStartResetsAndIgnoresACallWhileRunning()
    {
        var runs = 0;
        var gate = new TaskCompletionSource<int>();
        var state = new AsyncState<int>(1, new AsyncState<int>.Config
        {
            asyncOperation = () => { runs++; return gate.Task; },
            immediate = true,
            resetOnExecute = true,
        });
        // With immediate set, the constructor has already started a run.
        Assert.True(state.IsLoading);
        // This call comes while the first run is pending, so it starts nothing: runs stays 1.
        await state.ExecuteAsync();
        Assert.Equal(1, runs);
        gate.SetResult(9);
        await Task.Delay(50);
        Assert.Equal(9, state.State);
        Assert.False(state.IsLoading);

        gate = new TaskCompletionSource<int>();
        var again = state.ExecuteAsync();
        // resetOnExecute puts the value back to the initial 1 as soon as the new run starts,
        // before it finishes.
        Assert.Equal(1, state.State);
        gate.SetResult(4);
        await again;
        Assert.Equal(2, runs);
        Assert.Equal(4, state.State);
    }
}
