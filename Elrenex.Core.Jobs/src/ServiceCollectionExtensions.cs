/*
 * Registers IJobManager as a singleton in a dependency-injection container. The settings can be
 * supplied in four ways: none, a ready config object, loose numbers, or an options-pattern action.
 * Every overload registers a factory lambda, so no JobManager is built until IJobManager is first
 * resolved, and that one instance is then reused for the provider.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Elrenex.Core.Jobs
{
    /// <summary>
    /// 服务集合扩展方法
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// 添加单任务管理器服务
        /// </summary>
        /// <param name="services">服务集合</param>
        /// <returns>服务集合</returns>
        public static IServiceCollection AddJobManager(this IServiceCollection services)
        {
            services.AddSingleton<IJobManager>(provider =>
            {
                // Uses JobManager's parameterless constructor, so no config from this file is
                // passed.
                return new JobManager();
            });
            return services;
        }

        /// <summary>
        /// 添加单任务管理器服务（带配置）
        /// </summary>
        /// <param name="services">服务集合</param>
        /// <param name="config">任务管理器配置</param>
        /// <returns>服务集合</returns>
        public static IServiceCollection AddJobManager(this IServiceCollection services, JobManagerConfig config)
        {
            // The check runs at registration rather than inside the factory, so a missing config
            // fails at startup instead of at first resolution.
            if (config == null)
                throw new ArgumentNullException(nameof(config));
            
            services.AddSingleton<IJobManager>(provider =>
            {
                // The lambda captures the caller's object, not a copy, so changes made to it
                // before the first resolution are seen by the factory.
                return new JobManager(config);
            });
            return services;
        }

        /// <summary>
        /// 添加单任务管理器服务（带配置，已弃用）
        /// </summary>
        /// <param name="services">服务集合</param>
        /// <param name="maxConcurrentJobs">最大并发任务数</param>
        /// <param name="maxRetryAttempts">最大重试次数</param>
        /// <param name="maxCompletedJobsHistory">最大完成任务历史记录数</param>
        /// <param name="maxFailedJobsHistory">最大失败任务历史记录数</param>
        /// <returns>服务集合</returns>
        [Obsolete("Use AddJobManager(JobManagerConfig) instead. This method will be removed in future versions.")]
        public static IServiceCollection AddJobManager(this IServiceCollection services, 
            int maxConcurrentJobs = 1, int maxRetryAttempts = 3, 
            int maxCompletedJobsHistory = 1000, int maxFailedJobsHistory = 100)
        {
            // Only the four counts come from the arguments; timeout, progress reporting and
            // cleanup keep the JobManagerConfig defaults. A call with no extra arguments binds to
            // the parameterless overload, not to this one.
            var config = new JobManagerConfig
            {
                MaxConcurrentJobs = maxConcurrentJobs,
                MaxRetryAttempts = maxRetryAttempts,
                MaxCompletedJobsHistory = maxCompletedJobsHistory,
                MaxFailedJobsHistory = maxFailedJobsHistory
            };
            
            services.AddSingleton<IJobManager>(provider =>
            {
                return new JobManager(config);
            });
            return services;
        }

        /// <summary>
        /// 添加单任务管理器服务（使用选项模式）
        /// </summary>
        /// <param name="services">服务集合</param>
        /// <param name="configureOptions">配置选项</param>
        /// <returns>服务集合</returns>
        public static IServiceCollection AddJobManager(this IServiceCollection services, 
            Action<JobManagerConfig> configureOptions)
        {
            services.Configure(configureOptions);
            services.AddSingleton<IJobManager>(provider =>
            {
                // IOptions<JobManagerConfig>.Value builds the config with its parameterless
                // constructor, applies the action registered by Configure, and caches the result.
                var options = provider.GetRequiredService<IOptions<JobManagerConfig>>();
                return new JobManager(options.Value);
            });
            return services;
        }
    }
}
