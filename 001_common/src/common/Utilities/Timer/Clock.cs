using System;

namespace common.Utilities {

    /// <summary>
    /// Can be used to time stuff... For instance. 
    /// how long did it take for a thread to finish...
    /// When the clock object count "down" it returns its self that can be used
    /// to get the eleapsed time...
    /// </summary>
    public class Clock {
        /// <summary>
        /// Based on DateTime.Now, so elapsed values jump when the system clock or daylight saving
        /// time changes.
        /// </summary>
        DateTime _time;
        
        public Clock() {
            //Default to start
            Start();
        }
        private void Start() {
            _time = DateTime.Now;
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public bool Restart() {
            Start();
            return true;
        }

        public double GetElapsedTime() {
            return (DateTime.Now - _time).TotalSeconds;
        }

        public double GetElapsedTimeMinutes() {
            return (DateTime.Now - _time).TotalMinutes;
        }

        public int GetElapsedTimeInt() {
            // Convert.ToInt32 rounds to the nearest whole number with ties to even, so 2.5 s gives
            // 2 and 3.5 s gives 4.
            return Convert.ToInt32((DateTime.Now - _time).TotalSeconds);
        }

        public TimeSpan GetElapsedTimeSpan() {
            return DateTime.Now - _time;
        }
    }
}
