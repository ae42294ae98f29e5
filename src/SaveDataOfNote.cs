using System;
using System.Collections.Generic;
using System.Windows;

namespace BlueStickyNote
{
    /// <summary>
    /// One note's state, saved as Save/&lt;makedate&gt;.notes. Text, to-do and image notes share it;
    /// noteType tells them apart.
    /// </summary>
    [Serializable]
    public class SaveDataOfNote
    {
        public string makedate;
        public MainWindow.NoteType noteType = MainWindow.NoteType.NOTE;
        public string theme = "default.btheme";
        public bool topmost;
        public bool small;

        //ウィンドウ（height は小さくする前の高さ）
        public double left;
        public double top;
        public double width;
        public double height;

        //テキスト付箋のアラーム
        public bool alarm_on;
        /// <summary>
        /// MinValue until an alarm is set.
        /// </summary>
        public DateTime alarm_date = DateTime.MinValue;
        /// <summary>
        /// Indexed by (int)DayOfWeek, Sunday = 0.
        /// </summary>
        public bool[] alarm_week = new bool[7];
        /// <summary>
        /// The note's own sound; null uses the global one.
        /// </summary>
        public string alarmFileName;

        //ToDo付箋
        public string todo_title;
        public TodoData[] todo;
        public string todo_alarmFileName;

        //画像付箋
        public bool img_first;
        public string img_path;
        public bool img_nearest;
        public bool img_gifanime_play;
        public int img_mag_index;
        public double img_size;
        public double img_w;
        public double img_h;

        public SaveDataOfNote() { }

        public void SetMakeDate(DateTime d)
        {
            makedate = d.DateToString();
        }
        public DateTime GetMakeDate()
        {
            return makedate.StringToDate();
        }

        #region ウィンドウ
        public void SetWindowData(Window w, int padding)
        {
            SetWindowDataWhenSmall(w, padding);
            height = w.Height;
        }
        /// <summary>
        /// A collapsed note keeps its full height.
        /// </summary>
        public void SetWindowDataWhenSmall(Window w, int padding)
        {
            left = w.Left;
            top = w.Top;
            width = w.Width;
        }
        /// <summary>
        /// Puts the stored place and size back on w; what was never stored stays as it is.
        /// </summary>
        public void GetWindowData(Window w, int padding)
        {
            if (width <= 0) { return; }
            w.Left = left;
            w.Top = top;
            w.Width = width;
            if (height > 0) { w.Height = height; }
        }
        public double GetWindowHeight(int padding)
        {
            return height;
        }
        #endregion

        #region アラーム
        /// <summary>
        /// Some day of the week is on.
        /// </summary>
        public bool IsRepeat()
        {
            foreach (bool day in alarm_week)
            {
                if (day) { return true; }
            }
            return false;
        }
        /// <summary>
        /// A one-shot alarm that has rung is no longer enabled.
        /// </summary>
        public bool IsAlarmEnable()
        {
            return IsRepeat() || alarm_date.CompareTo(DateTime.Now) > 0;
        }
        public string GetAlarmFilePath()
        {
            return SaveTool.GetPathOfDataSound() + (alarmFileName ?? App.save.sys.alarmFileName);
        }
        public string GetToDoAlarmFilePath()
        {
            return SaveTool.GetPathOfDataSound() + (todo_alarmFileName ?? App.save.sys.alarmFileNameOfToDo);
        }
        #endregion

        #region ToDo
        public void AddTodo(TodoData t)
        {
            List<TodoData> list = todo == null ? new List<TodoData>() : new List<TodoData>(todo);
            list.Add(t);
            todo = list.ToArray();
        }
        public void RemoveTodo(TodoData t)
        {
            if (todo == null) { return; }
            List<TodoData> list = new List<TodoData>(todo);
            list.Remove(t);
            todo = list.ToArray();
        }
        #endregion
    }
}
