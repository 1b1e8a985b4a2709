/*
 * Looks up named settings by trying three sources in order: on a developer machine, a per-user
 * config file; then the process environment; then a caller default. If none applies, it throws an
 * exception listing every variable name present. It also asks the build server whether the current
 * build was started by a timer. The static _hasLogged flag is shared by all calls, so the
 * config-file message is logged once per process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace common.Utilities {
    public static class EnvironmentHelper {
        private static readonly Logger Logger = new Logger("EnvironmentHelper");
        
        /// <summary>
        /// The message states that the key is missing and appends caller detail, such as the list
        /// of variable names.
        /// </summary>
        public class EnvironmentException : Exception {
            public EnvironmentException(string environmentKey, string message) :
                base($"Environment key '{environmentKey}' does not exist! " + message) {
                EnvironmentKey = environmentKey;
            }

            public string EnvironmentKey { get; }
        }

        private static readonly string[] _developers = {"developer1", "developer2", "developer3"};
        private static bool _hasLogged = false;

        public static string GetEnvironmentVariable(string environmentKey, string defaultValue = null) {
            // Only machines recognised as developer machines consult the config file. A key found
            // there wins over the process environment.
            if (IsRunningOnDeveloperMachine) {
                var developerValue = GetDeveloperDefinedEnvironmentVariable(environmentKey);
                if (developerValue != null) {
                    return developerValue;
                }
            }

            var value = Environment.GetEnvironmentVariable(environmentKey);

            // An empty variable counts as missing. A default of "" still counts as supplied, so ""
            // is returned instead of throwing.
            if (string.IsNullOrEmpty(value)) {
                if (defaultValue != null) {
                    return defaultValue;
                }

                var environmentVariables = new List<string>();
                var allVariables = Environment.GetEnvironmentVariables();
                foreach (var key in allVariables.Keys) {
                    environmentVariables.Add($"{key}");
                }
                throw new EnvironmentException(environmentKey, $"Environment variables are \n\t{string.Join("\n\t", environmentVariables)}");
            }

            return value;
        }

        private static string GetDeveloperDefinedEnvironmentVariable(string environmentKey) {
            var environmentConfigFile =
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    "gs01_environment.config");

            if (File.Exists(environmentConfigFile)) {
                if (!_hasLogged) {
                    _hasLogged = true;
                    Logger.LogDebug($"Running on developer machine, and found {environmentConfigFile}");
                }
                foreach (var line in File.ReadAllLines(environmentConfigFile)) {
                    // The key is inserted into the pattern unescaped and unanchored, so it may
                    // appear anywhere in the line. The value runs until the first character
                    // outside the allowed set. For example, MY_KEY = a,b captures " a,b", leading
                    // space included.
                    var m = Regex.Match(line, $@"{environmentKey}\W*=([A-Za-z0-9_ ,;.]+)");
                    if (m.Success) {
                        return m.Groups[1].Value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A machine counts as a developer machine if its name has the GS-WS prefix or the current
        /// user name is in the list.
        /// </summary>
        public static bool IsRunningOnDeveloperMachine => Environment.MachineName.StartsWith("GS-WS") || _developers.Contains(Environment.UserName);
        public static bool IsDeveloperFirmware(Version firmwareInfoVersionNumber) => IsRunningOnDeveloperMachine && firmwareInfoVersionNumber == new Version(0, 0, 1, 0);

        /// <summary>
        ///     Used to check if the test was triggered by the timer or by hand.
        /// </summary>
        public static async Task<bool> IsTriggeredByJenkinsTimerAsync() {
            try {
                // The "" default stops a missing BUILD_URL from throwing, so a run outside Jenkins
                // returns false.
                var buildUrl = GetEnvironmentVariable("BUILD_URL", "");
                if (string.IsNullOrEmpty(buildUrl)) {
                    // not on Jenkins
                    return false;
                }
                var client = new HttpClient();
                var result = await client.GetStringAsync(new Uri(buildUrl + "/api/json?tree=actions[causes]"));
                // The response's raw text is searched for the cause name, not parsed. Any failure
                // on the way is logged and reported as false.
                return result.Contains("TimerTrigger");
            }
            catch (Exception e) {
                Logger.LogWarning($"Failed to check if we were triggered by a Jenkins timer!: {e}");
                return false;
            }
        }
    }
}
