/*
 * Runs at most one shared task per key. Concurrent callers with the same key await one
 * Lazy-wrapped task stored in a concurrent dictionary. RunAsync and TryRunAsync add entries; with
 * auto cleanup on, finished entries are removed by key and value together, so a newer entry under
 * that key survives. Other methods inspect, await or drop entries, and dropping one leaves its
 * task running. After Dispose clears the dictionary, each operation method throws
 * ObjectDisposedException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Elrenex.Core.Jobs;

public class UniqueTaskRunner<TKey> : IDisposable
{
    private readonly Func<TKey, Task> _taskFactory;
    /// <summary>
    /// GetOrAdd may run its value factory more than once under contention, but only the stored Lazy
    /// is returned, and its Value starts the task factory once, so racing callers share one task.
    /// </summary>
    private readonly ConcurrentDictionary<TKey, Lazy<Task>> _tasks = new();
    private bool _disposed;

    /// <summary>
    /// Builds a fresh snapshot list on each read, so later adds or removals do not change a list
    /// already returned.
    /// </summary>
    public IReadOnlyList<Task> RunningTasks =>
        _tasks.Values.Select(v => v.Value).ToList().AsReadOnly();

    /// <summary>
    /// Counts stored entries without checking completion, so with auto cleanup off finished tasks
    /// stay counted.
    /// </summary>
    public int RunningTaskCount => _tasks.Count;

    public UniqueTaskRunner(Func<TKey, Task> taskFactory) : this(taskFactory, UniqueTaskRunnerConfig.Default)
    {
    }

    public UniqueTaskRunner(Func<TKey, Task> taskFactory, UniqueTaskRunnerConfig config)
    {
        _taskFactory = taskFactory ?? throw new ArgumentNullException(nameof(taskFactory));
        Config = config ?? throw new ArgumentNullException(nameof(config));
    }

    public UniqueTaskRunnerConfig Config { get; }

    /// <summary>
    /// 执行任务（重复key则等待已有任务）
    /// </summary>
    public async Task RunAsync(TKey key)
    {
        ThrowIfDisposed();

        if (key == null) throw new ArgumentNullException(nameof(key));

        // 线程安全的任务创建
        var taskEntry = _tasks.GetOrAdd(
            key: key,
            // The async wrapper turns a factory that throws at once into a faulted task, which
            // Lazy does not cache as an exception.
            valueFactory: _ => new Lazy<Task>(async () => await _taskFactory(key))
        );

        try
        {
            // 等待任务完成（可能是刚创建也可能是已存在的）
            await taskEntry.Value;
        }
        finally
        {
            // 自动清理已完成任务
            // Only this entry is removed; a newer run stored under the key stays.
            if (Config.AutoCleanupCompletedTasks && taskEntry.Value.IsCompleted)
            {
                _tasks.TryRemove(new KeyValuePair<TKey, Lazy<Task>>(key, taskEntry));
            }
        }
    }

    /// <summary>
    /// 异步尝试执行任务（立即返回）
    /// </summary>
    public bool TryRunAsync(TKey key, out Task task)
    {
        ThrowIfDisposed();

        if (key == null) throw new ArgumentNullException(nameof(key));

        // An existing key yields false and a null task rather than the running one; callers that
        // want to join it use RunAsync or WaitForTaskAsync.
        if (_tasks.ContainsKey(key))
        {
            task = null;
            return false;
        }

        var taskEntry = _tasks.GetOrAdd(key, _ => new Lazy<Task>(async () => await _taskFactory(key)));
        task = taskEntry.Value;
        // With auto cleanup on, the entry goes once the task ends, as in RunAsync.
        if (Config.AutoCleanupCompletedTasks)
            task.ContinueWith(_ => _tasks.TryRemove(new KeyValuePair<TKey, Lazy<Task>>(key, taskEntry)), TaskContinuationOptions.ExecuteSynchronously);
        return true;
    }

    /// <summary>
    /// 检查任务是否正在运行
    /// </summary>
    public bool IsTaskRunning(TKey key)
    {
        ThrowIfDisposed();
        return _tasks.ContainsKey(key);
    }

    /// <summary>
    /// 等待指定任务完成（非阻塞方式）
    /// </summary>
    public async Task WaitForTaskAsync(TKey key)
    {
        ThrowIfDisposed();

        if (key == null) throw new ArgumentNullException(nameof(key));
        // A key that was never added, was cleaned up or was cancelled returns at once without
        // waiting.
        if (_tasks.TryGetValue(key, out var taskEntry))
        {
            await taskEntry.Value;
        }
    }

    /// <summary>
    /// 取消指定key的任务（如果任务支持取消）
    /// </summary>
    public bool CancelTask(TKey key)
    {
        ThrowIfDisposed();

        if (key == null) throw new ArgumentNullException(nameof(key));

        // 移除后任务仍继续运行，需要配合传入的取消令牌
        if (_tasks.TryRemove(key, out _)) return true;

        return false;
    }

    /// <summary>
    /// 等待所有正在运行的任务完成
    /// </summary>
    public async Task WaitForAllTasksAsync()
    {
        ThrowIfDisposed();

        // Tasks added after this snapshot are not awaited, and WhenAll faults if any awaited task
        // faulted.
        var tasks = _tasks.Values.Select(v => v.Value).ToList();
        if (tasks.Count > 0)
        {
            await Task.WhenAll(tasks);
        }
    }

    private void ThrowIfDisposed()
    {
        if (_disposed) throw new ObjectDisposedException(nameof(UniqueTaskRunner<TKey>));
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The finalizer passes false and leaves the managed dictionary alone.
        if (_disposed || !disposing)
            return;

        try
        {
            _tasks.Clear();
        }
        finally
        {
            // Set in finally so the instance counts as disposed even if Clear throws.
            _disposed = true;
        }
    }

    ~UniqueTaskRunner()
    {
        Dispose(false);
    }
}
