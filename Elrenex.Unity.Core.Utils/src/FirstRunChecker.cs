using UnityEngine;

namespace Elrenex.Unity.Core.Utils
{
    /// <summary>
    /// Utility to check if the application is being run for the first time
    /// </summary>
    public static class FirstRunChecker
    {
        /// <summary>
        /// Changing this key makes every existing install look like a first run again.
        /// </summary>
        private const string FirstRunKey = "HasRunBefore";
        private static bool? _isFirstRun;

        /// <summary>
        /// Returns true if this is the first time the application is run
        /// </summary>
        public static bool IsFirstRun
        {
            get
            {
                // The result is cached for the process lifetime, so every read after the first
                // returns the same answer even though the key is now set.
                if (_isFirstRun.HasValue)
                {
                    return _isFirstRun.Value;
                }

                // Check if key exists in PlayerPrefs
                bool hasRunBefore = PlayerPrefs.HasKey(FirstRunKey);

                // First run is when we DON'T have the key
                _isFirstRun = !hasRunBefore;

                // Mark as run for future checks
                PlayerPrefs.SetInt(FirstRunKey, 1);
                // Saved at once so a crash before a normal exit does not repeat the first-run
                // state next launch.
                PlayerPrefs.Save();

                return _isFirstRun.Value;
            }
        }
    }
}
