/*
 * Holds the settings for a job manager: concurrency, retry count, history sizes, timeout, progress
 * reporting and periodic cleanup. The four static presets each build a fresh instance on every
 * read, so changing one preset's result never affects the next read. The With methods change the
 * instance they are called on and return it, so a preset can be adjusted in a chain. For example,
 * HighPerformance.WithJobTimeout(TimeSpan.FromMinutes(1)) keeps the high-performance values but
 * uses a one-minute timeout. Values are not checked as they are set; Validate must be called to
 * reject out-of-range settings, and Clone gives an independent copy.
 */
using System;

namespace Elrenex.Core.Jobs
{
    /// <summary>
    /// 单任务管理器配置
    /// </summary>
    public class JobManagerConfig
    {
        /// <summary>
        /// 默认配置
        /// </summary>
        public static JobManagerConfig Default => new JobManagerConfig();

        /// <summary>
        /// 高性能配置
        /// </summary>
        public static JobManagerConfig HighPerformance => new JobManagerConfig
        {
            MaxConcurrentJobs = 10,
            MaxRetryAttempts = 2,
            MaxCompletedJobsHistory = 500,
            MaxFailedJobsHistory = 50,
            EnableAutoCleanup = true,
            CleanupInterval = TimeSpan.FromMinutes(2)
        };

        /// <summary>
        /// 内存优化配置
        /// </summary>
        public static JobManagerConfig MemoryOptimized => new JobManagerConfig
        {
            MaxConcurrentJobs = 2,
            MaxRetryAttempts = 1,
            MaxCompletedJobsHistory = 100,
            MaxFailedJobsHistory = 20,
            EnableAutoCleanup = true,
            CleanupInterval = TimeSpan.FromMinutes(1)
        };

        /// <summary>
        /// 可靠性优化配置
        /// </summary>
        public static JobManagerConfig ReliabilityOptimized => new JobManagerConfig
        {
            MaxConcurrentJobs = 3,
            MaxRetryAttempts = 5,
            MaxCompletedJobsHistory = 2000,
            MaxFailedJobsHistory = 500,
            EnableAutoCleanup = false,
            JobTimeout = TimeSpan.FromMinutes(10)
        };

        /// <summary>
        /// 最大并发任务数
        /// </summary>
        public int MaxConcurrentJobs { get; set; } = 1;

        /// <summary>
        /// 最大重试次数
        /// </summary>
        public int MaxRetryAttempts { get; set; } = 3;

        /// <summary>
        /// 最大完成任务历史记录数
        /// </summary>
        public int MaxCompletedJobsHistory { get; set; } = 1000;

        /// <summary>
        /// 最大失败任务历史记录数
        /// </summary>
        public int MaxFailedJobsHistory { get; set; } = 100;

        /// <summary>
        /// 任务执行超时时间
        /// </summary>
        public TimeSpan JobTimeout { get; set; } = TimeSpan.FromMinutes(5);

        /// <summary>
        /// 是否启用任务进度报告
        /// </summary>
        public bool EnableProgressReporting { get; set; } = true;

        /// <summary>
        /// 是否启用自动清理
        /// </summary>
        public bool EnableAutoCleanup { get; set; } = true;

        /// <summary>
        /// 自动清理间隔
        /// </summary>
        public TimeSpan CleanupInterval { get; set; } = TimeSpan.FromMinutes(5);

        /// <summary>
        /// 链式调用：设置最大并发任务数
        /// </summary>
        public JobManagerConfig WithMaxConcurrentJobs(int maxConcurrentJobs)
        {
            // Stores the value without any range check; 0 or a negative count is accepted here and
            // is only rejected by Validate.
            MaxConcurrentJobs = maxConcurrentJobs;
            // Returning this instance rather than a copy is what makes chaining work, and every
            // other holder of this reference sees the change.
            return this;
        }

        /// <summary>
        /// 链式调用：设置最大重试次数
        /// </summary>
        public JobManagerConfig WithMaxRetryAttempts(int maxRetryAttempts)
        {
            MaxRetryAttempts = maxRetryAttempts;
            return this;
        }

        /// <summary>
        /// 链式调用：设置最大完成任务历史记录数
        /// </summary>
        public JobManagerConfig WithMaxCompletedJobsHistory(int maxCompletedJobsHistory)
        {
            MaxCompletedJobsHistory = maxCompletedJobsHistory;
            return this;
        }

        /// <summary>
        /// 链式调用：设置最大失败任务历史记录数
        /// </summary>
        public JobManagerConfig WithMaxFailedJobsHistory(int maxFailedJobsHistory)
        {
            MaxFailedJobsHistory = maxFailedJobsHistory;
            return this;
        }

        /// <summary>
        /// 链式调用：设置任务执行超时时间
        /// </summary>
        public JobManagerConfig WithJobTimeout(TimeSpan jobTimeout)
        {
            // Any TimeSpan is accepted here, including zero or negative ones; Validate requires a
            // value above zero and at most one day.
            JobTimeout = jobTimeout;
            return this;
        }

        /// <summary>
        /// 链式调用：设置是否启用任务进度报告
        /// </summary>
        public JobManagerConfig WithProgressReporting(bool enableProgressReporting)
        {
            EnableProgressReporting = enableProgressReporting;
            return this;
        }

        /// <summary>
        /// 链式调用：设置是否启用自动清理
        /// </summary>
        public JobManagerConfig WithAutoCleanup(bool enableAutoCleanup)
        {
            // Only turns cleanup on or off; the period stays in CleanupInterval, which Validate
            // still checks when cleanup is off.
            EnableAutoCleanup = enableAutoCleanup;
            return this;
        }

        /// <summary>
        /// 链式调用：设置自动清理间隔
        /// </summary>
        public JobManagerConfig WithCleanupInterval(TimeSpan cleanupInterval)
        {
            CleanupInterval = cleanupInterval;
            return this;
        }

        /// <summary>
        /// 验证配置有效性
        /// </summary>
        public void Validate()
        {
            // The upper bound is inclusive, so 1000 passes while 0 and 1001 throw. Each check
            // throws an ArgumentException naming the property, and the first failing check ends
            // the call, so one call reports one problem.
            if (MaxConcurrentJobs <= 0 || MaxConcurrentJobs > 1000)
                throw new ArgumentException("MaxConcurrentJobs must be between 1 and 1000", nameof(MaxConcurrentJobs));
            
            // Zero is allowed here, unlike the other counts, so a config with no retries is valid;
            // 101 throws.
            if (MaxRetryAttempts < 0 || MaxRetryAttempts > 100)
                throw new ArgumentException("MaxRetryAttempts must be between 0 and 100", nameof(MaxRetryAttempts));
            
            if (MaxCompletedJobsHistory <= 0 || MaxCompletedJobsHistory > 100000)
                throw new ArgumentException("MaxCompletedJobsHistory must be between 1 and 100000", nameof(MaxCompletedJobsHistory));
            
            if (MaxFailedJobsHistory <= 0 || MaxFailedJobsHistory > 10000)
                throw new ArgumentException("MaxFailedJobsHistory must be between 1 and 10000", nameof(MaxFailedJobsHistory));
            
            // The accepted range is strictly positive up to and including one day: TimeSpan.Zero
            // throws, TimeSpan.FromDays(1) passes, and one tick more throws.
            if (JobTimeout <= TimeSpan.Zero || JobTimeout > TimeSpan.FromDays(1))
                throw new ArgumentException("JobTimeout must be between 0 and 1 day", nameof(JobTimeout));
            
            // This is checked even when EnableAutoCleanup is false, so ReliabilityOptimized, which
            // never sets it, is validated against the five-minute default.
            if (CleanupInterval <= TimeSpan.Zero || CleanupInterval > TimeSpan.FromHours(24))
                throw new ArgumentException("CleanupInterval must be between 0 and 24 hours", nameof(CleanupInterval));
        }

        /// <summary>
        /// 克隆配置
        /// </summary>
        public JobManagerConfig Clone()
        {
            // All eight properties are value types, so assigning them one by one yields a copy
            // that shares nothing with the source. A property added to the class must also be
            // listed here, or the clone gets that property's default.
            return new JobManagerConfig
            {
                MaxConcurrentJobs = MaxConcurrentJobs,
                MaxRetryAttempts = MaxRetryAttempts,
                MaxCompletedJobsHistory = MaxCompletedJobsHistory,
                MaxFailedJobsHistory = MaxFailedJobsHistory,
                JobTimeout = JobTimeout,
                EnableProgressReporting = EnableProgressReporting,
                EnableAutoCleanup = EnableAutoCleanup,
                CleanupInterval = CleanupInterval
            };
        }

        /// <summary>
        /// 字符串表示
        /// </summary>
        public override string ToString()
        {
            // TimeSpan values print in their default format, so a five-minute timeout appears as
            // 00:05:00.
            return $"JobManagerConfig(MaxConcurrentJobs={MaxConcurrentJobs}, MaxRetryAttempts={MaxRetryAttempts}, " +
                   $"MaxCompletedJobsHistory={MaxCompletedJobsHistory}, MaxFailedJobsHistory={MaxFailedJobsHistory}, " +
                   $"JobTimeout={JobTimeout}, EnableProgressReporting={EnableProgressReporting}, " +
                   $"EnableAutoCleanup={EnableAutoCleanup}, CleanupInterval={CleanupInterval})";
        }
    }
}
