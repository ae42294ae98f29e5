/*
 * Keeps a work time as separate hour, minute, second and millisecond fields. It turns that time
 * into a TimeSpan or into whole minutes. AddMinute works through the minute total, so seconds and
 * milliseconds stay as they are.
 */
using System;

namespace BlueStickyNote
{
    /// <summary>
    /// A to-do's planned work time.
    /// </summary>
    [Serializable]
    public class Alarm
    {
        public int hour;
        public int minute;
        public int second;
        public int ms;

        public Alarm() { }
        public Alarm(int hour, int minute, int second, int ms)
        {
            this.hour = hour;
            this.minute = minute;
            this.second = second;
            this.ms = ms;
        }

        public bool IsZero()
        {
            return hour == 0 && minute == 0 && second == 0 && ms == 0;
        }

        public TimeSpan ToTimeSpan()
        {
            return new TimeSpan(0, hour, minute, second, ms);
        }

        /// <summary>
        /// Seconds and milliseconds are ignored, so 1:30:45 gives 90.
        /// </summary>
        public int GetTotalMinutes()
        {
            return hour * 60 + minute;
        }

        /// <summary>
        /// Minutes past 59 carry into hours: 0:50 plus 40 gives 1:30.
        /// </summary>
        public void AddMinute(int m)
        {
            int total = GetTotalMinutes() + m;
            hour = total / 60;
            minute = total % 60;
        }
    }
}
