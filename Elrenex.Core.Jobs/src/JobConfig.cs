using System;

namespace Elrenex.Core.Jobs
{
    /// <summary>
    /// Configuration for job execution behavior and constraints
    /// </summary>
    public class JobConfig
    {
        /// <summary>
        /// Identifier for this job
        /// </summary>
        public string JobKey { get; set; }

        /// <summary>
        /// Friendly name for this job (optional)
        /// </summary>
        public string JobName { get; set; }

        /// <summary>
        /// Gets the execution priority of the job (higher numbers = higher priority)
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// Gets the execution timeout (null = no timeout)
        /// </summary>
        public TimeSpan? Timeout { get; set; }

        /// <summary>
        /// Gets whether to enable progress reporting for this job
        /// </summary>
        public bool EnableProgressReporting { get; set; } = true;

        /// <summary>
        /// Gets whether this job can be retried on failure
        /// </summary>
        public bool EnableRetry { get; set; } = true;

        /// <summary>
        /// Gets the maximum number of retry attempts for this job
        /// </summary>
        public int MaxRetryAttempts { get; set; } = 3;

        /// <summary>
        /// Gets the retry delay for this specific job
        /// </summary>
        public TimeSpan RetryDelay { get; set; } = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Default job configuration with standard settings
        /// </summary>
        public static JobConfig Default => new JobConfig();

        /// <summary>
        /// High priority job configuration for critical operations
        /// </summary>
        public static JobConfig HighPriority => new JobConfig
        {
            Priority = 100,
            EnableRetry = true,
            MaxRetryAttempts = 5,
            RetryDelay = TimeSpan.FromMilliseconds(500)
        };

        /// <summary>
        /// Long-running job configuration with extended timeouts
        /// </summary>
        public static JobConfig LongRunning => new JobConfig
        {
            Timeout = TimeSpan.FromHours(1),
            EnableRetry = false,
            EnableProgressReporting = true
        };

        /// <summary>
        /// Quick job configuration for short operations
        /// </summary>
        public static JobConfig Quick => new JobConfig
        {
            Priority = 50,
            Timeout = TimeSpan.FromMinutes(5),
            EnableRetry = false,
            EnableProgressReporting = false
        };

        /// <summary>
        /// The With setters modify and return this instance rather than a copy, so chaining on a
        /// shared config changes it for every holder; call Clone first if that matters.
        /// </summary>
        public JobConfig WithJobKey(string jobKey)
        {
            JobKey = jobKey;
            return this;
        }

        public JobConfig WithJobName(string jobName)
        {
            JobName = jobName;
            return this;
        }

        public JobConfig WithPriority(int priority)
        {
            Priority = priority;
            return this;
        }

        /// <summary>
        /// Passing null clears any timeout, including one set by a preset such as Quick.
        /// </summary>
        public JobConfig WithTimeout(TimeSpan? timeout)
        {
            Timeout = timeout;
            return this;
        }

        public JobConfig WithProgressReporting(bool enableProgressReporting)
        {
            EnableProgressReporting = enableProgressReporting;
            return this;
        }

        public JobConfig WithRetry(bool enableRetry)
        {
            EnableRetry = enableRetry;
            return this;
        }

        /// <summary>
        /// No range check happens here; values outside 0 to 100 are only caught when Validate runs.
        /// </summary>
        public JobConfig WithMaxRetryAttempts(int maxRetryAttempts)
        {
            MaxRetryAttempts = maxRetryAttempts;
            return this;
        }

        public JobConfig WithRetryDelay(TimeSpan retryDelay)
        {
            RetryDelay = retryDelay;
            return this;
        }

        /// <summary>
        /// Validates the configuration for correctness
        /// </summary>
        public void Validate()
        {
            // The range is inclusive, so -1000 and 1000 pass; the HighPriority preset's 100 sits
            // well inside it.
            if (Priority < -1000 || Priority > 1000)
                throw new ArgumentException("Priority must be between -1000 and 1000", nameof(Priority));
            
            // Zero is allowed, so retries can be turned off this way even when EnableRetry is
            // true; 100 is the inclusive upper bound.
            if (MaxRetryAttempts < 0 || MaxRetryAttempts > 100)
                throw new ArgumentException("MaxRetryAttempts must be between 0 and 100", nameof(MaxRetryAttempts));
            
            // Both ends are inclusive: TimeSpan.Zero (retry immediately) and exactly one hour
            // pass, while a negative delay throws.
            if (RetryDelay < TimeSpan.Zero || RetryDelay > TimeSpan.FromHours(1))
                throw new ArgumentException("RetryDelay must be between 0 and 1 hour", nameof(RetryDelay));
            
            // Unlike RetryDelay, a Timeout of exactly zero is rejected, so the lower bound is
            // exclusive; null skips the check and means no timeout.
            if (Timeout.HasValue && (Timeout.Value <= TimeSpan.Zero || Timeout.Value > TimeSpan.FromDays(1)))
                throw new ArgumentException("Timeout must be between 0 and 1 day", nameof(Timeout));
        }

        /// <summary>
        /// Creates a copy of this configuration
        /// </summary>
        public JobConfig Clone()
        {
            // Every field is a string, value type or nullable struct, so this member-by-member
            // copy shares no mutable state with the source.
            return new JobConfig
            {
                JobKey = JobKey,
                JobName = JobName,
                Priority = Priority,
                Timeout = Timeout,
                EnableProgressReporting = EnableProgressReporting,
                EnableRetry = EnableRetry,
                MaxRetryAttempts = MaxRetryAttempts,
                RetryDelay = RetryDelay
            };
        }
    }
}
