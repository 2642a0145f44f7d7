using System.Threading;

namespace Elrenex.Core.Jobs
{
    /// <summary>
    /// 单任务统计信息
    /// </summary>
    public class JobStatistics
    {
        /// <summary>
        /// Fields are volatile so plain reads in the getters see the latest value; all writes still
        /// go through Interlocked, because volatile alone does not make increments atomic.
        /// </summary>
        private volatile int _totalJobs = 0;
        private volatile int _completedJobs = 0;
        private volatile int _succeededJobs = 0;
        private volatile int _failedJobs = 0;
        private volatile int _runningJobs = 0;
        /// <summary>
        /// Not volatile because volatile is not allowed on long; reads use Interlocked.Read so a
        /// 64-bit value is never seen half-written on 32-bit platforms.
        /// </summary>
        private long _totalExecutionTimeMs = 0;

        /// <summary>
        /// 增加总任务数
        /// </summary>
        public void IncrementTotalJobs()
        {
            Interlocked.Increment(ref _totalJobs);
        }

        /// <summary>
        /// 增加完成任务数
        /// </summary>
        public void IncrementCompletedJobs()
        {
            Interlocked.Increment(ref _completedJobs);
        }

        /// <summary>
        /// 增加成功任务数
        /// </summary>
        public void IncrementSucceededJobs()
        {
            Interlocked.Increment(ref _succeededJobs);
        }

        /// <summary>
        /// 增加失败任务数
        /// </summary>
        public void IncrementFailedJobs()
        {
            Interlocked.Increment(ref _failedJobs);
        }

        /// <summary>
        /// 增加运行中任务数
        /// </summary>
        public void IncrementRunningJobs()
        {
            Interlocked.Increment(ref _runningJobs);
        }

        /// <summary>
        /// 减少运行中任务数
        /// </summary>
        public void DecrementRunningJobs()
        {
            Interlocked.Decrement(ref _runningJobs);
        }

        /// <summary>
        /// 添加执行时间
        /// </summary>
        public void AddExecutionTime(long executionTimeMs)
        {
            // A negative value is added as given and lowers the total; nothing here rejects it.
            Interlocked.Add(ref _totalExecutionTimeMs, executionTimeMs);
        }

        /// <summary>
        /// 总任务数
        /// </summary>
        public int TotalJobs => _totalJobs;

        /// <summary>
        /// 完成任务数
        /// </summary>
        public int CompletedJobs => _completedJobs;

        /// <summary>
        /// 成功任务数
        /// </summary>
        public int SucceededJobs => _succeededJobs;

        /// <summary>
        /// 失败任务数
        /// </summary>
        public int FailedJobs => _failedJobs;

        /// <summary>
        /// 运行中任务数
        /// </summary>
        public int RunningJobs => _runningJobs;

        /// <summary>
        /// 总执行时间（毫秒）
        /// </summary>
        public long TotalExecutionTimeMs => Interlocked.Read(ref _totalExecutionTimeMs);

        /// <summary>
        /// 平均执行时间（毫秒）
        /// </summary>
        public double AverageExecutionTimeMs
        {
            get
            {
                int completed = _completedJobs;
                // The completed count is read once into a local so the zero check and the division
                // use the same value; for example 1500 ms over 3 completed jobs gives 500. The
                // total is read with Interlocked.Read, as in TotalExecutionTimeMs.
                return completed != 0 ? (double)Interlocked.Read(ref _totalExecutionTimeMs) / completed : 0;
            }
        }

        /// <summary>
        /// 待执行任务数
        /// </summary>
        public int PendingJobs => _totalJobs - _completedJobs - _runningJobs;

        /// <summary>
        /// 成功率
        /// </summary>
        public double SuccessRate
        {
            get
            {
                int completed = _completedJobs;
                // Percent on a 0 to 100 scale, based on completed jobs rather than total jobs; 3
                // succeeded of 4 completed gives 75. Returns 0 before any job completes.
                return completed != 0 ? _succeededJobs * 100d / completed : 0;
            }
        }

        /// <summary>
        /// 失败率
        /// </summary>
        public double FailureRate
        {
            get
            {
                int completed = _completedJobs;
                return completed != 0 ? _failedJobs * 100d / completed : 0;
            }
        }

        /// <summary>
        /// 重置统计信息
        /// </summary>
        public void Reset()
        {
            // Each counter is reset on its own, so a reader running at the same time can see some
            // fields cleared and others not yet cleared.
            Interlocked.Exchange(ref _totalJobs, 0);
            Interlocked.Exchange(ref _completedJobs, 0);
            Interlocked.Exchange(ref _succeededJobs, 0);
            Interlocked.Exchange(ref _failedJobs, 0);
            Interlocked.Exchange(ref _runningJobs, 0);
            Interlocked.Exchange(ref _totalExecutionTimeMs, 0);
        }

        /// <summary>
        /// 获取统计信息快照
        /// </summary>
        public JobStatisticsSnapshot GetSnapshot()
        {
            // Fields are read one by one with no lock, so a snapshot taken during updates may not
            // be consistent; for example PendingJobs can differ from the separately read totals or
            // even go negative.
            return new JobStatisticsSnapshot
            {
                TotalJobs = _totalJobs,
                CompletedJobs = _completedJobs,
                SucceededJobs = _succeededJobs,
                FailedJobs = _failedJobs,
                RunningJobs = _runningJobs,
                PendingJobs = _totalJobs - _completedJobs - _runningJobs,
                SuccessRate = SuccessRate,
                FailureRate = FailureRate,
                TotalExecutionTimeMs = Interlocked.Read(ref _totalExecutionTimeMs),
                AverageExecutionTimeMs = AverageExecutionTimeMs
            };
        }
    }

    /// <summary>
    /// 单任务统计信息快照
    /// </summary>
    public class JobStatisticsSnapshot
    {
        /// <summary>
        /// 总任务数
        /// </summary>
        public int TotalJobs { get; set; }

        /// <summary>
        /// 完成任务数
        /// </summary>
        public int CompletedJobs { get; set; }

        /// <summary>
        /// 成功任务数
        /// </summary>
        public int SucceededJobs { get; set; }

        /// <summary>
        /// 失败任务数
        /// </summary>
        public int FailedJobs { get; set; }

        /// <summary>
        /// 运行中任务数
        /// </summary>
        public int RunningJobs { get; set; }

        /// <summary>
        /// 待执行任务数
        /// </summary>
        public int PendingJobs { get; set; }

        /// <summary>
        /// 成功率
        /// </summary>
        public double SuccessRate { get; set; }

        /// <summary>
        /// 失败率
        /// </summary>
        public double FailureRate { get; set; }

        /// <summary>
        /// 总执行时间（毫秒）
        /// </summary>
        public long TotalExecutionTimeMs { get; set; }

        /// <summary>
        /// 平均执行时间（毫秒）
        /// </summary>
        public double AverageExecutionTimeMs { get; set; }
    }
}
