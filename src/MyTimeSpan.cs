/*
 * Serializable copy of a TimeSpan kept as five public int fields; ToTimeSpan converts it back so
 * it can be added to a DateTime or TimeSpan.
 */
using System;

namespace BlueStickyNote
{
    [Serializable]
    public class MyTimeSpan
    {
        public int Days;
        public int Hours;
        public int Minutes;
        public int Seconds;
        public int Milliseconds;

        public MyTimeSpan()
        {
        }
        /// <summary>
        /// Only the components are copied, so ticks under a millisecond are lost: 1.5 ms is stored
        /// as Milliseconds 1.
        /// </summary>
        public MyTimeSpan(TimeSpan t)
        {
            Days = t.Days;
            Hours = t.Hours;
            Minutes = t.Minutes;
            Seconds = t.Seconds;
            Milliseconds = t.Milliseconds;
        }

        public static DateTime operator +(DateTime d, MyTimeSpan t)
        {
            return d + t.ToTimeSpan();
        }
        public static TimeSpan operator +(TimeSpan ts, MyTimeSpan t)
        {
            return ts + t.ToTimeSpan();
        }

        public TimeSpan ToTimeSpan()
        {
            return new TimeSpan(Days, Hours, Minutes, Seconds, Milliseconds);
        }
    }
}
