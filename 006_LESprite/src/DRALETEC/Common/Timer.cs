using System;

namespace DRALETEC.Common
{
    /// <summary>
    /// Encapsulates the .NET Timer class to be a bit simpler
    /// </summary>
    public class Timer
    {
        private DateTime LastHit;

        /// <summary>
        /// Starts the timer
        /// </summary>
        public Timer()
        {
            // Starting the clock here means the first Check measures from construction.
            HitClock();
        }

        /// <summary>
        /// Checks to see if a specified amount of time has passed
        /// </summary>
        /// <param name="_timeMilsec">Time passed since timer started</param>
        /// <returns>True if the timer has passed</returns>
        public bool Check(int _timeMilsec)
        {
            // Check to see if the right amount of time has passed
            if (GetElapsedTime() > _timeMilsec)
            {
                // Move time markes to current
                HitClock();
                // The wait must be strictly greater than the limit, and the clock restarts when
                // Check notices, so any overshoot is dropped rather than carried into the next
                // interval.
                return true;
            }

            // Nope
            return false;
        }

        /// <summary>
        /// Moves the time markers to the current position
        /// </summary>
        public void HitClock()
        {
            LastHit = DateTime.Now;
        }

        /// <summary>
        /// Gets the elapsed time since the time was last set.
        /// </summary>
        /// <returns>Time elapsed</returns>
        public double GetElapsedTime()
        {
            return DateTime.Now.Subtract(LastHit).TotalMilliseconds;
        }
    }
}
