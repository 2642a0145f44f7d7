/*
 * Wraps a caller-supplied asynchronous operation and exposes its result, a ready flag, a loading
 * flag and the last error message. Each of these raises an event when set. The constructor can
 * start a run at once, and later runs go through ExecuteAsync. A run updates the flags, can
 * restore the initial value, awaits the operation, and records either the result or the exception
 * message. A flag stops runs from overlapping, and Cleanup detaches all subscribers.
 */
using System;
using System.Threading.Tasks;

namespace Async
{
    public class AsyncState<T>
    {
        private T state;
        private bool isReady;
        private bool isLoading;
        private string error;

        public T State
        {
            get => state;
            // Private setters raise the matching event on every assignment, even when the new
            // value equals the old one.
            private set
            {
                state = value;
                OnStateChanged?.Invoke(state);
            }
        }

        public bool IsReady
        {
            get => isReady;
            private set
            {
                isReady = value;
                OnReadyChanged?.Invoke(isReady);
            }
        }

        public bool IsLoading
        {
            get => isLoading;
            private set
            {
                isLoading = value;
                OnLoadingChanged?.Invoke(isLoading);
            }
        }

        public string Error
        {
            get => error;
            private set
            {
                error = value;
                OnError?.Invoke(error);
            }
        }

        private readonly T initialState;
        private readonly Config config;
        private bool isRequestInProgress;

        public event Action<T> OnStateChanged;
        public event Action OnStart;
        public event Action<bool> OnLoadingChanged;
        public event Action<bool> OnReadyChanged;
        public event Action<string> OnError;

        /// <summary>
        /// The constructor writes the backing fields directly, so no events fire for the starting
        /// values.
        /// </summary>
        public AsyncState(T initialState, Config config)
        {
            this.initialState = initialState;
            this.state = initialState;
            this.config = config;
            this.isReady = false;
            this.isLoading = false;
            this.error = null;
            this.isRequestInProgress = false;

            if (config.immediate)
            {
                // The run is started without being awaited; with delay 500, for example, the
                // operation begins after about half a second.
                ExecuteAsync(config.delay).Forget();
            }
        }

        public async Task ExecuteAsync(int delayMs = 0)
        {
            // A call made while a run is still pending returns at once and does not start a second
            // operation.
            if (isRequestInProgress)
            {
                return;
            }

            isRequestInProgress = true;
            IsLoading = true;
            IsReady = false;
            // Clearing Error here fires OnError with null at the start of every run.
            Error = null;
            OnStart?.Invoke();

            if (config.resetOnExecute)
            {
                State = initialState;
            }

            try
            {
                if (delayMs > 0)
                {
                    await Task.Delay(delayMs);
                }

                // If the operation throws, State keeps its previous value and IsReady stays false.
                State = await config.asyncOperation();
                IsReady = true;
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
            finally
            {
                // This runs on both success and failure, so a later ExecuteAsync call is accepted
                // again.
                IsLoading = false;
                isRequestInProgress = false;
            }
        }

        public struct Config
        {
            public Func<Task<T>> asyncOperation;
            public bool immediate;
            public int delay;
            public bool resetOnExecute;
        }

        public void Cleanup()
        {
            OnStateChanged = null;
            OnStart = null;
            OnLoadingChanged = null;
            OnReadyChanged = null;
            OnError = null;
        }
    }
}
