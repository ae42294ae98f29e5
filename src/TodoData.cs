/*
 * Holds one to-do item's state as a serializable set of public fields: its title and memo, planned
 * start and end times, repeat settings, completion status and stop data. SetToDo fills an existing
 * instance from another item by passing both to MyWork.DeepCopy.
 */
using System;

namespace BlueStickyNote
{
    /// <summary>
    /// Runtime serialization of this class also needs every field type it holds, such as Alarm and
    /// MyTimeSpan, to be serializable.
    /// </summary>
    [Serializable]
    public class TodoData
    {
        public int row = -1;
        public string title = "";
        public string memo = "";
        public Alarm worktime = new Alarm(0, 0, 0, 0);

        public bool time_start_sound = true;
        public bool time_end_sound = true;
        public bool timeBarVisible = true;

        public System.DateTime maketime;
        public int repeatNumMax = 1;

        //--------順序--------//
        public int order;

        //--------計画--------//
        public Nullable<DateTime> time_start;
        public Nullable<DateTime> time_end;

        public bool repeat;
        public bool repeatInfinity;
        public RepeatType repeatTypes;
        public MyTimeSpan repeatSpan;
        /// <summary>
        /// As an array, this stays null until assigned, unlike the fields given initializers above.
        /// </summary>
        public System.DayOfWeek[] repeatWeeks;
        public bool infook_start;
        public bool infook_end;
        public int repeatNum;
        public DateTime repeatForEveryTime_originalStartTime;
        public DateTime repeatForEveryTime_originalEndTime;

        //---------完了-------//
        public TodoMenu.MenuStatus status = TodoMenu.MenuStatus.WAIT;

        //---------その他-------//
        //繰り返し日を指定して、未完了のまま停止させるとき。
        public bool completed;
        public DateTime? StopDate;

        //---未完了のまま停止させるとき----//
        //期限を過ぎてから、未完了のままStopさせたとき。
        public MyTimeSpan StopSpan = new MyTimeSpan();

        //---完了まで----------//
        public MyTimeSpan completeSpan;

        public TodoData() { }

        /// <summary>
        /// Keeps this object's identity and takes t's values through MyWork.DeepCopy, with t passed
        /// first and this second.
        /// </summary>
        public void SetToDo(TodoData t)
        {
            MyWork.DeepCopy(t, this);
        }

        public enum RepeatType
        {
            NONE,
            DAY,
            WEEK,
            MONTH,
            TIME
        }
    }
}
