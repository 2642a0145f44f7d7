/*
 * Holds settings for a task runner: cleanup of completed tasks, a cap on tasks kept in memory,
 * timeouts, cancellation and progress tracking. Default, HighPerformance and MemoryOptimized each
 * build a new instance on every read. The With methods change and return the instance they are
 * called on, so presets can be adjusted in a chain. Validate must be called explicitly to enforce
 * ranges, and Clone yields an independent copy.
 */
using System;

namespace Elrenex.Core.Jobs
{
    /// <summary>
    /// 单任务运行器配置
    /// </summary>
    public class UniqueTaskRunnerConfig
    {
        /// <summary>
        /// 默认配置
        /// </summary>
        public static UniqueTaskRunnerConfig Default => new UniqueTaskRunnerConfig();

        /// <summary>
        /// 高性能配置
        /// </summary>
        public static UniqueTaskRunnerConfig HighPerformance => new UniqueTaskRunnerConfig
        {
            AutoCleanupCompletedTasks = true,
            MaxTasksInMemory = 500,
            EnableTaskTimeout = true,
            DefaultTaskTimeout = TimeSpan.FromMinutes(2),
            EnableTaskCancellation = true,
            EnableProgressTracking = false
        };

        /// <summary>
        /// 内存优化配置
        /// </summary>
        public static UniqueTaskRunnerConfig MemoryOptimized => new UniqueTaskRunnerConfig
        {
            AutoCleanupCompletedTasks = true,
            MaxTasksInMemory = 100,
            EnableTaskTimeout = true,
            DefaultTaskTimeout = TimeSpan.FromMinutes(1),
            EnableTaskCancellation = true,
            EnableProgressTracking = false
        };

        /// <summary>
        /// 是否自动清理已完成的任务
        /// </summary>
        public bool AutoCleanupCompletedTasks { get; set; } = true;

        /// <summary>
        /// 最大任务数量（内存中保留的任务数量）
        /// </summary>
        public int MaxTasksInMemory { get; set; } = 1000;

        /// <summary>
        /// 任务超时时间
        /// </summary>
        public TimeSpan DefaultTaskTimeout { get; set; } = TimeSpan.FromMinutes(5);

        /// <summary>
        /// 链式调用：设置是否自动清理已完成的任务
        /// </summary>
        public UniqueTaskRunnerConfig WithAutoCleanup(bool autoCleanup)
        {
            AutoCleanupCompletedTasks = autoCleanup;
            return this;
        }

        /// <summary>
        /// 链式调用：设置最大任务数量
        /// </summary>
        public UniqueTaskRunnerConfig WithMaxTasksInMemory(int maxTasks)
        {
            // No check happens here; 0, a negative value or anything above 100000 is only rejected
            // by Validate.
            MaxTasksInMemory = maxTasks;
            return this;
        }

        /// <summary>
        /// 链式调用：设置是否启用任务超时
        /// </summary>
        public UniqueTaskRunnerConfig WithTaskTimeout(bool enableTimeout)
        {
            // EnableTaskTimeout has no initializer, so Default leaves it false; only the two named
            // presets and this method turn it on.
            EnableTaskTimeout = enableTimeout;
            return this;
        }

        /// <summary>
        /// 链式调用：设置默认任务超时时间
        /// </summary>
        public UniqueTaskRunnerConfig WithDefaultTaskTimeout(TimeSpan timeout)
        {
            // Stored independently of EnableTaskTimeout, and Validate checks it whether or not
            // timeouts are enabled.
            DefaultTaskTimeout = timeout;
            return this;
        }

        /// <summary>
        /// 链式调用：设置是否启用任务取消
        /// </summary>
        public UniqueTaskRunnerConfig WithTaskCancellation(bool enableCancellation)
        {
            EnableTaskCancellation = enableCancellation;
            return this;
        }

        /// <summary>
        /// 链式调用：设置是否启用进度跟踪
        /// </summary>
        public UniqueTaskRunnerConfig WithProgressTracking(bool enableProgress)
        {
            // Default leaves progress tracking off and both presets also set it false, so it is on
            // only after this method or the property setter supplies true.
            EnableProgressTracking = enableProgress;
            return this;
        }

        /// <summary>
        /// 验证配置有效性
        /// </summary>
        public void Validate()
        {
            // Only the count and the timeout are checked, since the other four settings are
            // booleans, and the first failing check throws. 1 and 100000 pass, while 0 and 100001
            // throw.
            if (MaxTasksInMemory <= 0 || MaxTasksInMemory > 100000)
                throw new ArgumentException("MaxTasksInMemory must be between 1 and 100000", nameof(MaxTasksInMemory));
            
            // The range is strictly positive up to and including one day: TimeSpan.Zero throws and
            // TimeSpan.FromDays(1) passes.
            if (DefaultTaskTimeout <= TimeSpan.Zero || DefaultTaskTimeout > TimeSpan.FromDays(1))
                throw new ArgumentException("DefaultTaskTimeout must be between 0 and 1 day", nameof(DefaultTaskTimeout));
        }

        /// <summary>
        /// 克隆配置
        /// </summary>
        public UniqueTaskRunnerConfig Clone()
        {
            // Copies all six properties, all of them value types, so the clone shares no state
            // with the source; a newly added property must be listed here too.
            return new UniqueTaskRunnerConfig
            {
                AutoCleanupCompletedTasks = AutoCleanupCompletedTasks,
                MaxTasksInMemory = MaxTasksInMemory,
                EnableTaskTimeout = EnableTaskTimeout,
                DefaultTaskTimeout = DefaultTaskTimeout,
                EnableTaskCancellation = EnableTaskCancellation,
                EnableProgressTracking = EnableProgressTracking
            };
        }

        /// <summary>
        /// 是否启用任务超时
        /// </summary>
        public bool EnableTaskTimeout { get; set; }

        /// <summary>
        /// 是否启用任务取消
        /// </summary>
        public bool EnableTaskCancellation { get; set; } = true;

        /// <summary>
        /// 是否启用进度跟踪
        /// </summary>
        public bool EnableProgressTracking { get; set; } = false;
    }
}
