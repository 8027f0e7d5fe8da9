/*
 * Loads the latest rulebase once on a background task and lets callers share, await, check and
 * restart that load. AsyncLazy wraps a Lazy of a task, so the load starts on the first
 * GetValueAsync call and every later call gets the same task. ConcurrentRulebaseLoader holds one
 * such wrapper around the rulebase service's GetLatestRulebaseSync. Reset cancels that wrapper and
 * swaps in a fresh one. Each status message is written both to the logger and to the persisted
 * error log.
 */
using Common.Core.IoC;
using Common.Core.Logging;
using JalleTro.Core;
using JalleTro.Domain;
using JalleTro.Engine.Interface;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace JalleTro.Engine.Wrapper
{
    public sealed class AsyncLazy<T>
    {
        private readonly Lazy<Task<T>> lazy;
        private readonly CancellationTokenSource cts = new CancellationTokenSource();

        public AsyncLazy(Func<CancellationTokenSource, T> valueFactory)
        {
            lazy = new Lazy<Task<T>>(() =>
            {
                var t = Task.Factory.StartNew(() => valueFactory(cts), cts.Token);
                
                // This check runs after the task is started. If the source was canceled before the
                // first access, the Lazy factory throws here instead of returning, and Lazy keeps
                // rethrowing that exception on later accesses.
                cts.Token.ThrowIfCancellationRequested();
                
                return t;
            });
        }

        public Task<T> GetValueAsync()
        {
            return lazy.Value;
        }

        public void Cancel() { cts.Cancel(); }
    }

    public class ConcurrentRulebaseLoader : IConcurrentRulebaseLoader
    {
        protected static readonly ILogger Logger = LogManager.GetLogger<ConcurrentRulebaseLoader>();
        private readonly IRulebasePersistedService rulebaseService;
        private AsyncLazy<IRulebaseSyncResult> rbLoadingLazyTask;

        public ConcurrentRulebaseLoader(IRulebasePersistedService rulebaseService)
        {
            this.rulebaseService = rulebaseService;

            rbLoadingLazyTask = GetLatestRulebaseVersionTask();
        }

        public Task<IRulebaseSyncResult> GetLatestRulebaseTask() { return rbLoadingLazyTask.GetValueAsync(); }

        public async Task InitLatestRulebaseLoading()
        {
            LogDebug($"Started loading rulebase...");
            try
            {
                await GetLatestRulebaseTask();
                LogDebug($"Rulebase loaded");
            }
            catch (OperationCanceledException)
            {
                LogDebug($"Canceled rulebase loading");
            }
        }

        public bool IsLoading()
        {
            // Reading the task starts the lazy load if nothing has asked for it yet.
            var task = GetLatestRulebaseTask();

            // True only while the task has been picked up and has not finished. A task still
            // queued as WaitingToRun counts as not loading, and so does a task that has completed
            // in any way.
            return task.Status != TaskStatus.WaitingToRun && !task.IsCompleted;
        }

        public void Reset()
        {
            rbLoadingLazyTask.Cancel();
            // Callers that already hold the old task keep it. Only later calls get the new load,
            // which does not start until its first access.
            rbLoadingLazyTask = GetLatestRulebaseVersionTask();
        }

        private void LogDebug(string text)
        {
            Logger.Debug(text);
            // Every message is also saved as a log entity with a fixed error code and message, and
            // the text goes into its StackTrace field.
            LocatorService.Instance<ILoggingPersistedService>().LogMagnumError(
                new LogErrorLogEntity
                {
                    TimeStamp = DateTime.UtcNow,
                    ErrorCode = "L0001",
                    ErrorMessage = $"InitLatestRulebaseLoading",
                    StackTrace = text
                });
        }

        private AsyncLazy<IRulebaseSyncResult> GetLatestRulebaseVersionTask()
        {
            return new AsyncLazy<IRulebaseSyncResult>((c) =>
            {
                return rulebaseService.GetLatestRulebaseSync();
            });
        }
    }
}
