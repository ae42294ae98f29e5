using System;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Shapes;

namespace BlueStickyNote
{
    /// <summary>
    /// TodoInputWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class TodoInputWindow : Window
    {
        public bool IsOK()
        {
            return TodoInputWindow.windowCloseType == MyWork.WindowCloseType.OK;
        }
        /// <summary>
        /// The static close result is set to CANCEL in the constructor and to OK only in
        /// button_Copy1_Click, so closing by the cancel button or the window frame leaves CANCEL.
        /// </summary>
        private static MyWork.WindowCloseType windowCloseType;

        private SaveDataOfNote save;
        private TodoData todo_original;
        private TodoData todo;

        /// <summary>
        /// A new picker is created on each ShowCalendar call and replaces the previous one.
        /// </summary>
        private CalendarPicker calendar;
        /// <summary>
        /// The bell states live in fields because the bell is only an image on a rectangle.
        /// ChangeSound flips them, and Confirm copies them into the clone.
        /// </summary>
        private bool sound_start;
        private bool sound_end;

        /// <summary>
        /// The pending Enter timer from the title box, or null when none is pending.
        /// </summary>
        private DispatcherTimer timer_title;

        public TodoInputWindow(TodoData todo, SaveDataOfNote save)
        {
            InitializeComponent();

            TodoInputWindow.windowCloseType = MyWork.WindowCloseType.CANCEL;
            this.save = save;
            this.todo_original = todo ?? new TodoData();
            // The dialog edits a serialized clone, so cancelling leaves the caller's to-do
            // untouched. The edited values are copied back only in Confirm, through SetToDo.
            if (todo == null) this.todo = new TodoData();
            else this.todo = MyWork.CloneBySerial(todo);


            //初期化イベント
            this.Loaded += new RoutedEventHandler((o, e) =>
            {
                // Init runs before SetStartValue so that the IsChecked values set there raise the
                // Checked and Unchecked handlers that show or hide the dependent panels.
                Init();
                SetStartValue();
                textBox_title.Focus();
            });
        }
        private void Init()
        {
            //予定のタイトル
            //Enterに反応して約30ミリ秒後に保存するように
            textBox_title.KeyUp += new KeyEventHandler((o, e) =>
            {
                if (o == null) return;
                if (e.Key == Key.Return)
                {
                    // A second Enter within the delay stops and replaces the pending timer, so
                    // only the last press leads to a confirm check.
                    if (this.timer_title != null)
                    {
                        this.timer_title.Stop();
                        this.timer_title.IsEnabled = false;
                        this.timer_title = null;
                    }
                    this.timer_title = new DispatcherTimer();
                    this.timer_title.Interval = new TimeSpan(0, 0, 0, 0, 30);
                    this.timer_title.Tick += new EventHandler((oo, ee) =>
                    {
                        TextBox t = this.textBox_title;
                        if (t.Text.EndsWith('\n'))
                            this.button_Copy1_Click(null, null);
                        // This runs after button_Copy1_Click has already confirmed and closed the
                        // window.
                        timer_title.Stop();
                        timer_title.IsEnabled = false;
                        timer_title = null;
                    });
                    this.timer_title.Start();
                }
            });

            //開始日時
            this.checkBox_starttime.Checked += new RoutedEventHandler((o, e) =>
            {
                this.set_starttime.Visibility = Visibility.Visible;
                // The repeat block (repeatAll) is shown only while a start time is enabled, and it
                // hides again together with the start-time inputs.
                this.repeatAll.Visibility = Visibility.Visible;
            });
            this.checkBox_starttime.Unchecked += new RoutedEventHandler((o, e) =>
            {
                this.set_starttime.Visibility = Visibility.Hidden;
                this.repeatAll.Visibility = Visibility.Hidden;
            });

            //終了日時
            this.checkBox_endtime.Checked += new RoutedEventHandler((o, e) =>
            {
                this.set_endtime.Visibility = Visibility.Visible;
            });
            this.checkBox_endtime.Unchecked += new RoutedEventHandler((o, e) =>
            {
                this.set_endtime.Visibility = Visibility.Hidden;
            });

            //リピート
            this.checkBox_repeat_on.Checked += new RoutedEventHandler((o, e) =>
            {
                this.repeatSet_base.Visibility = Visibility.Visible;
                // Turning repeat on shows the sub-panel for the repeat type already selected in
                // the combo. Turning it off hides the base panel and both sub-panels.
                this.Repeat_comboboxchange();
            });
            this.checkBox_repeat_on.Unchecked += new RoutedEventHandler((o, e) =>
            {
                this.repeatSet_base.Visibility = Visibility.Hidden;
                repeatSet_time.Visibility = Visibility.Hidden;
                repeatSet_week.Visibility = Visibility.Hidden;
            });
            this.checkBox_repeat_infinity.Checked += new RoutedEventHandler((o, e) =>
            {
                // This only disables the count box; Confirm still parses the box and stores its
                // number in repeatNumMax.
                textBox_repeat_num.IsEnabled = false;
            });
            this.checkBox_repeat_infinity.Unchecked += new RoutedEventHandler((o, e) =>
            {
                textBox_repeat_num.IsEnabled = true;
            });
            this.comboBox_repeat_type.SelectionChanged += new SelectionChangedEventHandler((o, e) =>
            {
                this.Repeat_comboboxchange();
            });
        }
        private void SetStartValue()
        {
            //予定のタイトル
            this.textBox_title.Text = todo.title;
            //メモ
            this.textBox_memo.Text = todo.memo;
            //作業時間
            this.textBox_worktime_hour.Text = "" + todo.worktime.hour;
            this.textBox_worktime_minute.Text = "" + todo.worktime.minute;
            //作業順序
            this.textBox_order.Text = "" + todo.order;

            //TodoData -> UI
            TodoToUIOfstarttime();
            TodoToUIOfendtime();

            //リピート
            this.checkBox_repeat_on.IsChecked = this.todo.repeat;
            // Repeat fields are loaded only for a repeating to-do. Otherwise those controls keep
            // the values they had before loading.
            if (todo.repeat)
            {
                this.textBox_repeat_num.Text = "" + todo.repeatNumMax;
                this.checkBox_repeat_infinity.IsChecked = todo.repeatInfinity;

                // The combo items must stay in the same order as RepeatType, whose values start at
                // 1. Index 0 (every day, DAY) maps to 1, and Confirm adds the 1 back.
                this.comboBox_repeat_type.SelectedIndex = (int)todo.repeatTypes - 1;

                //時間リピート
                if (todo.repeatSpan != null)
                {
                    this.textBox_repeatSpan_hour.Text = "" + todo.repeatSpan.Hours;
                    this.textBox_repeatSpan_minute.Text = "" + todo.repeatSpan.Minutes;
                }
                else
                {
                    this.textBox_repeatSpan_hour.Text = "0";
                    this.textBox_repeatSpan_minute.Text = "0";
                }

                //毎週
                if (todo.repeatWeeks != null)
                {
                    // Each weekday check box is found by a name built from the enum name, e.g.
                    // "checkBox_Monday", which is the same pattern Confirm uses. Only listed days
                    // are set to true; others are left as they are.
                    foreach (DayOfWeek day in todo.repeatWeeks)
                        ((CheckBox)MyWork.GetInstance<CheckBox>(this, "checkBox_" + day)).IsChecked = true;
                }
            }
        }

        //TodoData -> UI
        private void TodoToUIOfstarttime()
        {
            // The date picker's calendar starts at today, so earlier dates are not shown for
            // picking.
            this.datepicker_start.DisplayDateStart = DateTime.Now;

            if (todo.time_start != null)
            {
                checkBox_starttime.IsChecked = true;

                datepicker_start.SelectedDate = todo.time_start;
                // Only the hour and minute are shown. The seconds of the stored time are dropped
                // when Confirm rebuilds it.
                textBox_starttime_hour.Text = "" + todo.time_start.Value.Hour;
                textBox_starttime_minute.Text = "" + todo.time_start.Value.Minute;
                sound_start = todo.time_start_sound;
            }
            else
            {
                checkBox_starttime.IsChecked = false;

                // With no stored start, the section defaults to today at 0:00 with the bell off.
                // Ticking the box later therefore starts from midnight today.
                datepicker_start.SelectedDate = DateTime.Now;
                textBox_starttime_hour.Text = "0";
                textBox_starttime_minute.Text = "0";
                sound_start = false;
            }
            // The bell is drawn here as on or off only. The disabled image comes from
            // EnableStartTime.
            this.ChangeSoundRect(rect_starttime_alarm, sound_start, false);
        }
        private void TodoToUIOfendtime()
        {
            datepicker_end.DisplayDateStart = DateTime.Now;

            if (todo.time_end != null)
            {
                checkBox_endtime.IsChecked = true;

                datepicker_end.SelectedDate = todo.time_end;
                textBox_endtime_hour.Text = "" + todo.time_end.Value.Hour;
                textBox_endtime_minute.Text = "" + todo.time_end.Value.Minute;
                sound_end = todo.time_end_sound;
            }
            else
            {
                checkBox_endtime.IsChecked = false;

                datepicker_end.SelectedDate = DateTime.Now;
                textBox_endtime_hour.Text = "0";
                textBox_endtime_minute.Text = "0";
                sound_end = false;
            }
            this.ChangeSoundRect(rect_endtime_alarm, sound_end, false);
        }

        //ベルの切り替えボタン
        private void ChangeSound(Rectangle r, ref bool on) { ChangeSound(r, ref on, false); }
        private void ChangeSound(Rectangle r, ref bool on, bool disable)
        {
            // Flips the caller's field through ref (sound_start or sound_end) and then redraws the
            // bell.
            on = !on;
            ChangeSoundRect(r, on, disable);
        }
        private void ChangeSoundRect(Rectangle r, bool on, bool disable)
        {
            if (r == null) return;
            // Disable overrides on and off. For example, on=true with disable=true loads
            // systemicon_alarm_disable.png. The cast needs the rectangle's Fill to be an
            // ImageBrush.
            string onoff = "on";
            if (on == false) onoff = "off";
            if (disable == true) onoff = "disable";

            ((ImageBrush)r.Fill).ImageSource = null;
            ((ImageBrush)r.Fill).ImageSource = MyWork.LoadImageByResource("/Data/Sys/systemicon_alarm_" + onoff + ".png");
        }

        //決定
        private void button_Copy1_Click(object sender, RoutedEventArgs e)
        {
            // The OK result is set before Confirm and Close, so IsOK is already true when the
            // window closes.
            TodoInputWindow.windowCloseType = MyWork.WindowCloseType.OK;
            this.Confirm();
            Close();
        }

        //最終的な決定
        private void Confirm()
        {
            //予定のタイトル
            todo.title = textBox_title.Text; //原形で残しておく。
            //メモ
            todo.memo = textBox_memo.Text;
            //作業時間
            bool timeBarVisible = false;
            // Work time boxes are parsed without a range, and unparsable text becomes 0. For
            // example, "x" and "90" give h=0 and m=90.
            int h = TextBoxToInt(this.textBox_worktime_hour);
            int m = TextBoxToInt(this.textBox_worktime_minute);
            todo.worktime = new Alarm(h, m, 0, 0);
            if (h != 0 || m != 0) timeBarVisible = true;
            //作業順序
            todo.order = TextBoxToInt(textBox_order);

            //開始時間
            if ((bool)checkBox_starttime.IsChecked)
            {
                timeBarVisible = true;

                // The date comes from the picker, falling back to now, and the hour and minute
                // come from the boxes, clamped to 0–23 and 0–59.
                todo.time_start = TextBoxToDateTime(datepicker_start.SelectedDate ?? DateTime.Now,
                    textBox_starttime_hour, textBox_starttime_minute);
                todo.time_start_sound = this.sound_start;
            }
            else
            {
                todo.time_start = null;
                todo.time_start_sound = false;
            }
            //終了日時
            if ((bool)checkBox_endtime.IsChecked)
            {
                timeBarVisible = true;

                todo.time_end = TextBoxToDateTime(datepicker_end.SelectedDate ?? DateTime.Now,
                    textBox_endtime_hour, textBox_endtime_minute);
                todo.time_end_sound = this.sound_end;

                //もし開始時刻があり、開始時間が終了時間以上の場合、翌日の同時刻に設定
                if ((bool)checkBox_starttime.IsChecked)
                {
                    // If the start is at or after the end, the end becomes the start plus one day,
                    // at the start's time of day. For example, start 10:00 and end 09:00 on the
                    // same date gives an end of 10:00 the next day.
                    if (todo.time_start.Value.CompareTo(todo.time_end.Value) >= 0)
                        todo.time_end = todo.time_start.Value.AddDays(1);
                }
            }
            else
            {
                todo.time_end = null;
                todo.time_end_sound = false;
            }
            //作業時間が0分で、開始日時と終了日時が有る場合は、作業時間を終了日時-開始時間から計算する
            if ((bool)checkBox_starttime.IsChecked && (bool)checkBox_endtime.IsChecked)
            {
                // Only a zero work time is derived, and it uses the final end after the adjustment
                // above. For example, start 9:00 and end 10:30 adds 90 minutes.
                if (todo.worktime.GetTotalMinutes() == 0)
                    todo.worktime.AddMinute((int)(todo.time_end - todo.time_start).Value.TotalMinutes);
            }

            //リピート
            todo.repeat = (bool)checkBox_repeat_on.IsChecked;
            if (todo.repeat)
            {
                timeBarVisible = true;
                todo.repeatInfinity = (bool)checkBox_repeat_infinity.IsChecked;
                int num = 1;
                // Unparsable text falls back to 1; parsed values such as 0 or negative numbers are
                // kept as they are.
                todo.repeatNumMax = int.TryParse(this.textBox_repeat_num.Text, out num) ? num : 1;
                todo.repeatTypes = (TodoData.RepeatType)(this.comboBox_repeat_type.SelectedIndex + 1);
                if (todo.repeatTypes == TodoData.RepeatType.TIME)
                {
                    // Hours and minutes are not clamped here; TimeSpan normalises them. For
                    // example, 0 hours and 90 minutes give a span of 1:30.
                    int hour = 0;
                    int min = 0;
                    if (!int.TryParse(this.textBox_repeatSpan_hour.Text, out hour)) hour = 0;
                    if (!int.TryParse(this.textBox_repeatSpan_minute.Text, out min)) min = 0;
                    todo.repeatSpan = new MyTimeSpan(new TimeSpan(hour, min, 0));
                    //時間の作成
                    if (todo.time_start != null)
                        todo.repeatForEveryTime_originalStartTime = (DateTime)todo.time_start;
                    else todo.repeatForEveryTime_originalStartTime = DateTime.Now;
                    // The original end is time_end if set, else the start plus the work time, else
                    // the start plus one minute. For example, a start of 9:00 with no end and 45
                    // minutes of work gives 9:45.
                    if (todo.time_end != null)
                        todo.repeatForEveryTime_originalEndTime = (DateTime)todo.time_end;
                    else if (todo.worktime.GetTotalMinutes() > 0)
                        todo.repeatForEveryTime_originalEndTime = todo.repeatForEveryTime_originalStartTime.AddMinutes(todo.worktime.GetTotalMinutes());
                    else
                        todo.repeatForEveryTime_originalEndTime = todo.repeatForEveryTime_originalStartTime.AddMinutes(1);
                }
                else if (todo.repeatTypes == TodoData.RepeatType.WEEK)
                {
                    List<DayOfWeek> list = new List<DayOfWeek>();
                    // DayOfWeek values run 0 (Sunday) to 6 (Saturday) with no gaps, so index i
                    // cast to DayOfWeek covers every day once.
                    for (int i = 0; i < System.Enum.GetNames(typeof(DayOfWeek)).Length; i++)
                    {
                        DayOfWeek day = (DayOfWeek)i;
                        if ((bool)((CheckBox)MyWork.GetInstance<CheckBox>(this, "checkBox_" + day)).IsChecked)
                            list.Add(day);
                    }
                    todo.repeatWeeks = list.ToArray();
                }
            }

            //バーが必要ない場合はすべてオフ
            if (!timeBarVisible) todo.timeBarVisible = false;

            // Copies the edited clone into the caller's object. This is the only point where the
            // caller's data changes.
            todo_original.SetToDo(todo);
        }
        private int TextBoxToIntForTime(TextBox t)
        {
            return this.TextBoxToInt(t, 0, 59);
        }
        private int TextBoxToInt(TextBox t)
        {
            return TextBoxToInt(t, int.MinValue, int.MaxValue);
        }
        private int TextBoxToInt(TextBox t, int min, int max)
        {
            // Parse failure, including overflow, returns 0 rather than min. Parsed values are
            // clamped, so with min 0 and max 59, "75" gives 59 and "x" gives 0.
            int int_num = 0;
            try
            {
                int_num = int.Parse(t.Text);
                if (int_num < min) int_num = min;
                else if (int_num > max) int_num = max;
            }
            catch (Exception) { }
            return int_num;
        }

        private DateTime? TextBoxToDateTime(DateTime date, TextBox hour, TextBox min)
        {
            // Strips the hours, minutes, seconds and milliseconds down to midnight, then adds the
            // clamped box values. For example, hour "25" and minute "7" give midnight plus 23 h 7
            // min. The result is never null.
            DateTime tmp = date;
            tmp = tmp.AddHours(-tmp.Hour);
            tmp = tmp.AddMinutes(-tmp.Minute);
            tmp = tmp.AddSeconds(-tmp.Second);
            tmp = tmp.AddMilliseconds(-tmp.Millisecond);
            tmp = tmp.AddHours(TextBoxToInt(hour, 0, 23));
            tmp = tmp.AddMinutes(TextBoxToInt(min, 0, 59));
            return tmp;
        }

        //キャンセル
        private void button_Copy2_Click(object sender, RoutedEventArgs e)
        {
            // Closes without Confirm, so neither the caller's object nor the CANCEL result
            // changes.
            this.Close();
        }

        private void textBox_starttime_day_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The calendar opens on the clone's stored start, not on the date currently shown in
            // the picker.
            ShowCalendar(this.todo.time_start, true);
        }

        private void textBox_endtime_day_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ShowCalendar(this.todo.time_end, false);
        }

        private void ShowCalendar(DateTime? selectedDate, bool starttime)
        {
            //カレンダー表示
            if (this.calendar != null) this.calendar = null;
            this.calendar = new CalendarPicker(selectedDate);
            this.calendar.Left = this.Left + 10;
            this.calendar.Top = this.Top + 10;
            // ShowDialog blocks until the picker closes.
            this.calendar.ShowDialog();

            // On OK, the picked value is written into the clone and the section is redrawn. The
            // redraw overwrites the hour and minute boxes, the check box and the bell state from
            // the clone.
            if (this.calendar.IsOK())
            {
                if (starttime)
                {
                    todo.time_start = this.calendar.GetSelected();
                    this.TodoToUIOfstarttime();
                }
                else
                {
                    todo.time_end = this.calendar.GetSelected();
                    this.TodoToUIOfendtime();
                }
            }
        }

        //通知音変更
        private void rect_starttime_alarm_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ChangeSound(rect_starttime_alarm, ref sound_start);
        }
        private void rect_endtime_alarm_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ChangeSound(rect_endtime_alarm, ref sound_end);
        }

        //初回開始時間
        private void checkBox_starttime_Checked(object sender, RoutedEventArgs e)
        {
            EnableStartTime(true);
        }
        private void checkBox_starttime_Unchecked(object sender, RoutedEventArgs e)
        {
            EnableStartTime(false);
        }
        /// <summary>
        /// Each control is null-checked, so the call does nothing for controls whose fields are not
        /// yet assigned. Disabling draws the bell with the disabled image but keeps sound_start, so
        /// enabling again shows its on or off state.
        /// </summary>
        private void EnableStartTime(bool on)
        {
            if(this.datepicker_start != null)
            this.datepicker_start.IsEnabled = on;

            if (this.textBox_starttime_hour != null)
                this.textBox_starttime_hour.IsEnabled = on;
            
            if (this.textBox_starttime_minute != null)
                this.textBox_starttime_minute.IsEnabled = on;

            if (this.rect_starttime_alarm != null)
            {
                this.rect_starttime_alarm.IsEnabled = on;

                if (!on)
                    ChangeSoundRect(rect_starttime_alarm, sound_start, true);
                else ChangeSoundRect(rect_starttime_alarm, sound_start, false);
            }
        }

        //終了時間
        private void checkBox_endtime_Checked(object sender, RoutedEventArgs e)
        {
            EnableEndTime(true);
        }
        private void checkBox_endtime_Unchecked(object sender, RoutedEventArgs e)
        {
            EnableEndTime(false);
        }
        private void EnableEndTime(bool on)
        {
            // This mirrors EnableStartTime for the end section. sound_end is preserved while the
            // section is disabled.
            this.datepicker_end.IsEnabled = on;
            this.textBox_endtime_hour.IsEnabled = on;
            this.textBox_endtime_minute.IsEnabled = on;
            this.rect_endtime_alarm.IsEnabled = on;
            if (!on) ChangeSoundRect(rect_endtime_alarm, sound_end, true);
            else ChangeSoundRect(rect_endtime_alarm, sound_end, false);
        }
        private void Repeat_comboboxchange()
        {
            // This uses the same index-plus-one mapping as Confirm. Daily and monthly repeats have
            // no sub-panel, so both are hidden.
            TodoData.RepeatType type = (TodoData.RepeatType)(this.comboBox_repeat_type.SelectedIndex + 1);
            if (type == TodoData.RepeatType.WEEK)
            {
                repeatSet_week.Visibility = Visibility.Visible;
                repeatSet_time.Visibility = Visibility.Hidden;
            }
            else if (type == TodoData.RepeatType.TIME)
            {
                repeatSet_week.Visibility = Visibility.Hidden;
                repeatSet_time.Visibility = Visibility.Visible;
            }
            else
            {
                repeatSet_week.Visibility = Visibility.Hidden;
                repeatSet_time.Visibility = Visibility.Hidden;
            }
        }

        private void Repeat_AllOn(bool on)
        {
            // Hiding hides the check box, base panel and both sub-panels. Showing reveals only the
            // check box and base panel, leaving the sub-panels to Repeat_comboboxchange.
            Visibility v = on ? Visibility.Visible : Visibility.Hidden;
            this.checkBox_repeat_on.Visibility = v;
            this.repeatSet_base.Visibility = v;
            if (on == false)
            {
                this.repeatSet_time.Visibility = v;
                this.repeatSet_week.Visibility = v;
            }
        }
    }
}
