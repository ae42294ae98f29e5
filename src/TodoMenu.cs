using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using LitJson;
using System.Windows.Media.Effects;
using static BlueStickyNote.MyTimerSys;
using System.Windows.Media.Animation;

namespace BlueStickyNote
{
    /// <summary>
    /// Only the image caches are static and shared between rows; every other field, timers
    /// included, belongs to one row.
    /// </summary>
    public class TodoMenu
    {
        public Thumb root;//全体
        public Rectangle back;//背景
        public TextBox text;//テキストボックス
        public Image check1;//チェックマーク１
        public Image check2;//チェックマーク２
        public Rectangle timebar;//時間バー
        public Rectangle timebarHit;//時間バーのHitRect
        public TextBox text_time;//テキストボックス２
        public Image img_icon;//時間アイコン
        public Image img_iconHidden;
        public Image img_pause;//一時停止アイコン
        public Image img_complete;//完了アイコン
        public Image img_failure;//不履行アイコン
        public Image img_info;//開始時間終了時間を知らせるアイコン

        public TodoData todo;

        /// <summary>
        /// NONE has no case in GetTimeString, which returns null for it.
        /// </summary>
        public enum MenuStatus { NONE, WAIT, RUN, STOP, END }
        public MenuStatus status = MenuStatus.WAIT;

        /// <summary>
        /// The row's resting background; OffEfJustTime and ReturnWait put it back on back.Fill.
        /// </summary>
        SolidColorBrush default_brush;
        SolidColorBrush working_brush;

        int just_dir = 1;//開始時間終了時間を知らせるときのアニメーション方向
        float just_speed = 0.1f;//開始時間終了時間を知らせるときのアニメーションスピード

        /// <summary>
        /// img_check[0] is whatever check1 showed in the first row that ran Init;
        /// EffectOnWorking(false) restores it.
        /// </summary>
        static ImageSource[] img_check = null;//check1のアイコン画像　0:待機 1:実行・完了 2:不履行
        static ImageSource[] img_working = null;//実行中のアイコン画像
        /// <summary>
        /// Indexed by (int)TimeType - 1, so START uses 0 and END uses 1.
        /// </summary>
        static ImageSource[] img_time = null;//時間バーの隣
        static ImageSource img_icon_timer = null;//時間バーの隣につけるアイコン
        static ImageSource img_icon_repeat = null;

        double check_alpha = 1d;//一時停止したときに薄くするので戻すときのアルファ
        double back_alpha = 1d;//一時停止したときに薄くするので戻すときのアルファ

        SaveDataOfNote save;
        /// <summary>
        /// Only stores the Thumb; every element field stays null until Init runs.
        /// </summary>
        public TodoMenu(Thumb thumb)
        {
            this.root = thumb;
        }
        public void Init(SaveDataOfNote save)
        {
            this.save = save;
            //back
            back = MyWork.GetChildByName<Rectangle>(root, "menu_back");
            //text
            text = MyWork.GetChildByName<TextBox>(root, "textBox");
            //check
            check1 = MyWork.GetChildByName<Image>(root, "checkmark1");
            check2 = MyWork.GetChildByName<Image>(root, "checkmark2");
            //時間バー
            timebar = MyWork.GetChildByName<Rectangle>(root, "rect_timebar");
            //時間バーHit
            timebarHit = MyWork.GetChildByName<Rectangle>(root, "rect_timebarHit");
            //text_time
            text_time = MyWork.GetChildByName<TextBox>(root, "textBox_time");
            //時間バーのアイコン
            img_icon = MyWork.GetChildByName<Image>(root, "image_icon");
            img_iconHidden = MyWork.GetChildByName<Image>(root, "image_iconHidden");
            //一時停止のアイコン
            img_pause = MyWork.GetChildByName<Image>(root, "image_pause");
            //完了のアイコン
            img_complete = MyWork.GetChildByName<Image>(root, "image_complete");
            //失敗のアイコン
            img_failure = MyWork.GetChildByName<Image>(root, "image_failure");
            //開始時間終了時間お知らせアイコン
            img_info = MyWork.GetChildByName<Image>(root, "image_info");

            //default_brushの指定
            default_brush = back.Fill.Clone() as SolidColorBrush;
            // default_brush above is a clone, so it keeps the starting colour while back.Fill is
            // swapped for working, flashing and result brushes.
            working_brush = new SolidColorBrush(MyWork.HexToColor("#CC70AAD3"));
            //アイコン画像取得
            if (img_check == null)
            {
                // The static cache is filled once by whichever row first runs Init and reused by
                // all later rows.
                img_check = new ImageSource[3];
                img_check[0] = check1.Source;
                img_check[1] = MyWork.LoadImageByResource("Data/Sys/check2.png");
                img_check[2] = MyWork.LoadImageByResource("Data/Sys/systemicon_failure.png");
            }
            //クリックイベント
            check1.IsHitTestVisible = true;
            // Both handlers set mousedown so IsMouseDown can tell the caller the click was taken
            // here. Left click completes and right click fails in any status, since Complete and
            // Failure do not check status.
            check1.PreviewMouseLeftButtonDown += (o, e) => { mousedown = true; Complete(); };
            check1.PreviewMouseRightButtonDown += (o, e) => { mousedown = true; Failure(); };
            //時間バーのアイコン
            if (img_icon_timer == null)
            {
                    img_icon_timer = MyWork.LoadImageByResource("/Data/Sys/systemicon_timer_1.png");
                    img_icon_repeat = MyWork.LoadImageByResource("/Data/Sys/systemicon_repeat_1.png");
            }
            //開始終了お知らせアイコン
            if (img_time == null)
            {
                // Index 0 reuses the image img_info shows in the first row to run Init.
                img_time = new ImageSource[2];
                img_time[0] = img_info.Source;
                    img_time[1] = MyWork.LoadImageByResource("/Data/Sys/system_endtime.png");
            }

            //開始終了時間タイマ作動
            MakeAllInfoTimer();

            SetBarEfWhenInvoke();//invoke時のメニューバーの見た目

        }
        /// <summary>
        /// Only an ended task does anything here: InvokeRepeat schedules its next repeat.
        /// </summary>
        public void Invoke()
        {
            InvokeRepeat();
        }
        public void Delete()
        {
            // Both scheduler entries go first, so neither a repeat nor a start or end notice can
            // fire for the removed task.
            CancelRepeatTimer();
            CancelAllInfoTimer();
            // The running, flashing, completion and refresh timers stop with the task.
            StopUpTimeTimer();
            OffEfJustTime();
            EffectOnWorking(false);
            MyWork.DelTimer(ref comp_timer);
        }
        /// <summary>
        /// このメソッド使うと初期化されます
        /// MainWindowクラスで処理ブロックしないために使います。
        /// </summary>
        /// <returns></returns>
        public bool IsMouseDown()
        {
            bool b = mousedown;
            mousedown = false;
            return b;
        }
        /// <summary>
        /// Set by the check-mark click handlers and cleared by IsMouseDown, so each click is
        /// reported once.
        /// </summary>
        bool mousedown = false;

        public void EnableTodo()
        {

            text.Text = todo.title;
            status = todo.status;
            //基本設定
            if (todo.repeat)
                img_icon.Source = img_icon_repeat;
            else
                img_icon.Source = img_icon_timer;

            // false keeps each status's current label mode instead of advancing it.
            EnableTime(false);

            //開始時間終了時間まつわる設定
            CancelRepeatTimer();
            CancelAllInfoTimer();
            MakeAllInfoTimer();

            //表示
            VisibleTimeBar(todo.timeBarVisible, this);
        }

        public void VisibleTimeBar(bool visible, TodoMenu m)
        {
            Visibility visibility = Visibility.Visible;

            if (!visible)
                visibility = Visibility.Hidden;
            else
                visibility = Visibility.Visible;

            m.text_time.Visibility = visibility;
            m.img_icon.Visibility = visibility;
            m.timebar.Visibility = visibility;
            // The hidden-bar icon is always shown opposite to the bar.
            m.img_iconHidden.Visibility = visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            
            m.todo.timeBarVisible = visible;
        }

        public void MenuToTodo()
        {
            todo.status = status;
        }

        public void EnableTime()
        {
            EnableTime(false);
        }
        /// <summary>
        /// change true advances the label to the next mode for the current status; false redraws
        /// the current one.
        /// </summary>
        public void EnableTime(bool change)
        {
            //もしタイマーがあったら解除
            if (time_timer != null)
            {
                // Any earlier refresh timer is dropped first, so whether a new one runs depends
                // only on the string built next.
                time_timer.Stop();
                time_timer = null;
            }
            {
                // Duration strings leave time_timer created with a matching interval; absolute
                // dates and times leave it null.
                text_time.Text = GetTimeString(status, change);

                if (status == TodoMenu.MenuStatus.END)//ENDだったらいらんやん
                    return;
                //毎分とか更新する必要があるときはそれ用のタイマー
                {
                    if (time_timer != null)
                    {
                        // Any timer here was just created by the formatter and has no handler yet,
                        // so subscribing once gives it exactly one.
                        time_timer.Tick += UpTimeForTimer;

                        time_timer.Start();
                    }
                }
            }
        }
        /// <summary>
        /// Discards the refresh timer; PauseUpTimeTimer below keeps it so ResumeUpTimeTimer can
        /// restart it with the same interval.
        /// </summary>
        public void StopUpTimeTimer()
        {
            if (time_timer == null)
                return;
            time_timer.Stop();
            time_timer = null;
        }
        void PauseUpTimeTimer()
        {
            if (time_timer == null)
                return;
            time_timer.Stop();
        }
        void ResumeUpTimeTimer()
        {
            if (time_timer == null)
                return;

            time_timer.Start();
        }
        /// <summary>
        /// Each tick rebuilds the label in the current mode; the formatter may change the interval
        /// or null the timer, for example when the span drops under a second.
        /// </summary>
        void UpTimeForTimer(object o, EventArgs e)
        {
            text_time.Text = GetTimeString(status);

            if (time_timer != null)
            {
                // Removing before adding keeps a single subscription however many ticks pass.
                time_timer.Tick -= UpTimeForTimer;
                time_timer.Tick += UpTimeForTimer;

                time_timer.Start();
            }
        }
        #region for invoke effect

        /// <summary>
        /// Rebuilds the row's look for a task loaded in a running, paused or ended state; a waiting
        /// task needs nothing.
        /// </summary>
        void SetBarEfWhenInvoke()
        {
            if (todo.status == MenuStatus.RUN)
            {
                EffectOnWorking(true);
            }
            else if (todo.status == MenuStatus.STOP)
            {
                EffectOnWorking(true);
                // A paused task shows the working look with the pause dimming over it.
                EffectOnStopWork(true);
            }
            else if (todo.status == MenuStatus.END)
            {
                if (todo.completed)
                {
                    EfComplete();
                }
                else
                {
                    EfFailure();
                }
            }
        }

        #endregion
        #region 開始時間アニメーション

        /// <summary>
        /// EditWindowの時にH_infoEfがonのときにクリックしたらタスク実行に移行する。
        /// true OnclickよりIsMouseDonwを優先して実行するのも手
        /// </summary>
        /// <returns></returns>
        public bool ClickWhenInfoEf()
        {
            // After the end-time flash has switched itself off, with autoOff keeping the icon
            // visible, a click still completes a task that has not ended yet, below. Every other
            // click outside the flash is left for the caller to handle.
            if (!IsInfoEfNow())
            {
                if (just_now_type != TimeType.END || status == MenuStatus.END)
                {
                    return false;
                }
            }
            OffEfJustTime();
            // A start notice begins the work; an end notice completes it.
            if (just_now_type == TimeType.START)
            {
                StartWork();
            }
            else
            {
                Complete();
            }
            return true;
        }

        /// <summary>
        /// Kept so CancelInfoTimer can remove the scheduled notices; the fields are not cleared
        /// after removal.
        /// </summary>
        TimerData info_start_timerdata;
        TimerData info_end_timerdata;
        void MakeAllInfoTimer()
        {
            MakeInfoTimer(TimeType.START);
            MakeInfoTimer(TimeType.END);
        }
        /// <summary>
        /// Schedules one notice on timerSys for the task's start or end time. Nothing is scheduled
        /// when the matching infook flag is true, the time is unset, or the time is not later than
        /// now.
        /// </summary>
        void MakeInfoTimer(TimeType t)
        {
            DateTime? time = null;
            DateTime now = DateTime.Now;
            // When it fires, the notice starts its flash and then removes its own scheduler entry.
            EventHandler action = (o, ee) =>
            {
                EfJustTime(t);

                CancelInfoTimer(t);
            };
            if(t == TimeType.START)
            {
                if (todo.infook_start)
                    return;
                time = todo.time_start;

                if (!time.HasValue)
                    return;
                if (time.Value.CompareTo(now) <= 0)
                    return;
                info_start_timerdata = TodoWindow.timerSys.Add(time.Value, action);
            }
            else if(t == TimeType.END)
            {
                if (todo.infook_end)
                    return;
                time = todo.time_end;
                if (!time.HasValue)
                    return;
                if (time.Value.CompareTo(now) <= 0)
                    return;
                info_end_timerdata = TodoWindow.timerSys.Add(time.Value, action);
            }
            TodoWindow.timerSys.UpTimerList();
        }
        void CancelAllInfoTimer()
        {
            CancelInfoTimer(TimeType.START);
            CancelInfoTimer(TimeType.END);
        }
        void CancelInfoTimer(TimeType t)
        {
            if (t == TimeType.START)
                TodoWindow.timerSys.DelTimer(info_start_timerdata);
            else
                TodoWindow.timerSys.DelTimer(info_end_timerdata);
        }

        public void EfStartTime()
        {
            EfJustTime(TimeType.START);
        }
        public void EfEndTime()
        {
            EfJustTime(TimeType.END);
        }
        /// <summary>
        /// True only while the flash animation runs; the automatic end-time stop clears it while
        /// the icon stays shown.
        /// </summary>
        public bool IsInfoEfNow()
        {
            return just_now;
        }

        /// <summary>
        /// 時間になったぞ～と知らせる
        /// </summary>
        void EfJustTime(TimeType t)
        {
            // Starts the flash for a start or end notice: sets the flags, shows the matching icon,
            // pulses the background every 16 ms and, when the task asks for it, plays the alarm.
            just_now = true;
            just_now_type = t;
            // Countdown in frames: 1800 ticks of at least 16 ms each give roughly half a minute or
            // more before the notice times out.
            just_wait = 1800;
            just_dir = 1;

            img_info.Source = img_time[(int)t - 1];

            img_info.RenderTransform = new TranslateTransform(0d, 0d);

            img_info.Visibility = Visibility.Visible;
            // The pulse edits a copy, so default_brush keeps its colour.
            just_brush = new SolidColorBrush( MyWork.Copy(default_brush.Color));
            back.Fill = just_brush;

            // A start notice pulses between the resting colour and white; an end notice between a
            // fixed reddish colour and white.
            if (t == TimeType.START)
                just_end = (default_brush as SolidColorBrush).Color;
            else
                just_end = MyWork.HexToColor("#ffcc4970");

            // The target takes the background's alpha so only the colour channels pulse.
            just_end.A = just_brush.Color.A;

            // A notice arriving while another flashes replaces its timer instead of running two.
            if (just_timer != null)
            {
                just_timer.Stop();
                just_timer.IsEnabled = false;
                just_timer = null;
            }
            just_timer = new DispatcherTimer();
            just_timer.Interval = new TimeSpan(0, 0, 0, 0, 16);
            just_timer.Tick += (o, e) => { EfJustTimeLoop(); };
            just_timer.Start();

            if (t == TimeType.START && !todo.time_start_sound)
                return;
            if(t == TimeType.END && !todo.time_end_sound)
                return;

            // The previous player is stopped and closed before a new one is made.
            if (just_sound != null)
            {
                just_sound.Stop();
                just_sound.Close();
                just_sound = null;
            }
            just_sound = MyWork.BGM(save.GetToDoAlarmFilePath());
            just_sound.Play();
        }
        void OffEfJustTime()
        {
            OffEfJustTime(false);
        }
        /// <summary>
        /// autoOffWhenEndtime keeps the info icon visible after an end notice times out, so
        /// ClickWhenInfoEf can still complete the task.
        /// </summary>
        void OffEfJustTime(bool autoOffWhenEndtime)
        {
            just_now = false;
            if (!autoOffWhenEndtime)
            {
                img_info.Visibility = Visibility.Hidden;
            }
            back.Fill = default_brush;
            if (just_timer != null)
            {
                just_timer.Stop();
                just_timer.IsEnabled = false;
                just_timer = null;
            }
            if (just_sound != null)
            {
                // The sound is only stopped here; it is closed when the next notice replaces the
                // player.
                just_sound.Stop();
            }
        }
        /// <summary>
        /// One 16 ms frame of the notice flash: steps the colour, shakes the icon and counts down
        /// the timeout.
        /// </summary>
        void EfJustTimeLoop()
        {
            Color c = just_brush.Color;
            Color c_end = just_end;

            // Each channel moves 0.1 per frame in scRGB, so from an end value of 0.3 it reaches
            // white in about 7 frames; the clamps below keep values between the end colour and 1.
            c.ScR += just_speed * just_dir;
            c.ScG += just_speed * just_dir;
            c.ScB += just_speed * just_dir;

            if (c.ScR < c_end.ScR)
                c.ScR = c_end.ScR;
            if (c.ScG < c_end.ScG)
                c.ScG = c_end.ScG;
            if (c.ScB < c_end.ScB)
                c.ScB = c_end.ScB;
            if (c.ScR > 1f)
                c.ScR = 1f;
            if (c.ScG > 1f)
                c.ScG = 1f;
            if (c.ScB > 1f)
                c.ScB = 1f;
            // The direction flips only when all three channels sit at the end colour or all three
            // at 1, so the pulse swings fully between the two.
            if (c.ScR == c_end.ScR && c.ScG == c_end.ScG && c.ScB == c_end.ScB || c.ScR == 1f && c.ScG == 1f && c.ScB == 1f)
                just_dir *= -1;

            just_brush.Color = c;

            // Each frame replaces the offset with plus or minus 0.5 px on each axis, giving a
            // slight shake.
            img_info.RenderTransform = new TranslateTransform(0d, 0d);
            //↓が手ぶれっぽいやつ
            img_info.RenderTransform = new TranslateTransform(MyWork.Per(50) ? 0.5 : -0.5, MyWork.Per(50) ? 0.5 : -0.5);


            // Once this goes below zero the flash times out.
            just_wait--;

            if (just_wait < 0)
            {
                // A start notice nobody answered begins the work automatically; an end notice just
                // stops flashing and leaves its icon.
                if (just_now_type == TimeType.START)
                {
                    OffEfJustTime();
                    StartWork();
                }
                else
                {
                    OffEfJustTime(true);
                }
            }
        }

        bool just_now = false;
        /// <summary>
        /// Keeps the last notice type after the flash ends; ReturnWait resets it to NONE.
        /// </summary>
        TimeType just_now_type;
        int just_wait = 0;
        DispatcherTimer just_timer = null;
        SolidColorBrush just_brush;
        Color just_end;
        MediaPlayer just_sound;
        #endregion

        #region リピートする

        void InvokeRepeat()
        {
            if (status == MenuStatus.END)
                MakeRepeatTimer(todo);
        }

        TimerData repeatTimerData;

        /// <summary>
        /// Removes the pending repeat but leaves repeatTimerData set.
        /// </summary>
        public void CancelRepeatTimer()
        {
            if (repeatTimerData == null)
                return;
            TodoWindow.timerSys.DelTimer(repeatTimerData);
        }

        public void Repeat()
        {
            MakeRepeatTimer(todo);
        }
        void MakeRepeatTimer(TodoData t)
        {
            if (!t.repeat)
                return;
            if (!t.repeatInfinity)
            {
                // With repeatNumMax 3, the third completion raises repeatNum to 3 and no further
                // repeat is scheduled.
                if (t.repeatNum >= t.repeatNumMax)
                    return;
            }
            

            DateTime now = DateTime.Now;

            #region リピートタイミングの計算

            DateTime start_o = t.time_start.Value;
            // Without an end time the end is taken equal to the start.
            DateTime end_o = !t.time_end.HasValue ? start_o : t.time_end.Value;

            DateTime now_o = DateTime.Now;
            //もう生成してもいいかどうか
            //遅い時間は+に多くなる
            

            if (t.repeatTypes == TodoData.RepeatType.TIME)
            {
                //ぴったりのやつチェックする
                DateTime temp = todo.repeatForEveryTime_originalStartTime;
                // Counts how far the start moves so the end can be moved by the same amount.
                TimeSpan deltaTime = new TimeSpan();

                do
                {
                    // Steps from the original start by whole periods until past now. Example:
                    // original 9:00, span 2 h, now 12:30 gives 11:00 then 13:00, so the start
                    // becomes 13:00 and the end moves 4 h.
                    temp   += todo.repeatSpan;     //周期ループ
                    deltaTime += todo.repeatSpan;
                }
                while (temp.CompareTo(now_o) <= 0);


                todo.time_start = temp;
                if (todo.time_end.HasValue)
                    todo.time_end += deltaTime;
                // RepeatTask runs half a span before the new start's time of day on today's date:
                // 13:00 with a 2 h span gives 12:00.
                now = MakeHalfTime(todo.time_start.Value, todo.time_end ?? todo.time_start.Value, todo.repeatSpan.ToTimeSpan(), true);
            }
            else if (t.repeatTypes == TodoData.RepeatType.DAY)
            {
                //もう生成してもいいかどうか
                //遅い時間は+に多くなる
                if (    start_o.Year != end_o.Year
                    ||  start_o.Month != end_o.Month
                    ||  start_o.Day != end_o.Day)
                {
                    // A task spanning more than one calendar day fires 12 hours before today's
                    // start time: 20:00 yesterday for a start at 08:00, 09:00 today for one at
                    // 21:00.
                    now = MakeHalfTime(start_o, end_o, TimeSpan.FromHours(24));
                }
                else
                {
                    // A same-day task fires at the last minute of today: midnight tomorrow minus
                    // one minute, 23:59.
                    DateTime temp = new DateTime(
                        now_o.Year, now_o.Month, now_o.Day, 0, 0, 0);
                    temp = temp.AddDays(1);

                    now = temp.AddMinutes(-1);
                }
            }
            else if (t.repeatTypes == TodoData.RepeatType.WEEK)
            {
                //もう生成してもいいかどうか
                //遅い時間は+に多くなる
                if (start_o.Year != end_o.Year
                    || start_o.Month != end_o.Month
                    || start_o.Day != end_o.Day)
                {
                    // A multi-day weekly task fires at midnight three and a half days before this
                    // month's start day, rounded down by MakeHalfTime: a start on the 10th fires
                    // at 00:00 on the 6th.
                    now = MakeHalfTime(start_o, end_o, TimeSpan.FromHours(24 * 7));
                }
                else
                {
                    // A same-day weekly task also fires at 23:59 today.
                    DateTime temp = new DateTime(
                        now_o.Year, now_o.Month, now_o.Day, 0, 0, 0);
                    temp = temp.AddDays(1);

                    now = temp.AddMinutes(-1);
                }
            }
            else if (t.repeatTypes == TodoData.RepeatType.MONTH)
            {
                if (start_o.Year != end_o.Year
                    || start_o.Month != end_o.Month)
                {
                    // A task spanning months fires 15 days before this month's start day at
                    // midnight; a start on the 20th fires on the 5th.
                    now = MakeHalfTime(start_o, end_o, TimeSpan.FromDays(30));
                }
                else {
                    // Otherwise it fires at 23:59 on the month's last day: the first of next month
                    // minus one minute.
                    DateTime temp = new DateTime(
                        now_o.Year, now_o.Month, 1, 0, 0, 0);
                    temp = temp.AddMonths(1);

                    now = temp.AddMinutes(-1);
                }
            }

            #endregion

            // A repeat already pending is replaced, so it cannot fire a second time.
            CancelRepeatTimer();
            // The callback runs RepeatTask, which resets an ended task and advances its times.
            repeatTimerData = TodoWindow.timerSys.Add(now, (o, e) => { RepeatTask(); });
            TodoWindow.timerSys.UpTimerList();
        }
        DateTime MakeHalfTime(DateTime start, DateTime end, TimeSpan repeatSpan)
        {
            return MakeHalfTime(start, end, repeatSpan, false);
        }
        /// <summary>
        /// freetime or spans of 24 h or less use today's date with the start's hour and minute,
        /// then go back half a span. Longer spans use this month with the start's day at midnight,
        /// then go back half a span in days. Seconds are always cleared. A start day that this
        /// month does not have is taken as its last day.
        /// </summary>
        DateTime MakeHalfTime(DateTime start, DateTime end, TimeSpan repeatSpan, bool freetime)
        {
            DateTime now = DateTime.Now;

            DateTime o;
            if (freetime)
            {
                // Example: a start at 13:00 with a 2 h span gives 12:00 today.
                o = new DateTime(now.Year, now.Month, now.Day, start.Hour, start.Minute, 0);
                o = o.AddHours(-repeatSpan.TotalHours / 2d);
            }
            else {
                if (repeatSpan.TotalHours <= 24)
                {
                    o = new DateTime(now.Year, now.Month, now.Day, start.Hour, start.Minute, 0);
                    o = o.AddHours(-repeatSpan.TotalHours / 2d);
                }
                else
                {
                    // The day is clamped, so a start on the 31st uses the 30th in a 30-day month.
                    o = new DateTime(now.Year, now.Month, Math.Min(start.Day, DateTime.DaysInMonth(now.Year, now.Month)), 0, 0, 0);
                    o = o.AddDays(  -repeatSpan.TotalDays / 2d);

                    // Clears the hour and minute left by a half-day offset: the 6th at 12:00
                    // becomes the 6th at 00:00.
                    o = o.AddHours(  -o.Hour);
                    o = o.AddMinutes(-o.Minute);
                }
            }
            o = o.AddSeconds(-o.Second);

            return o;
        }
        /// <summary>
        /// Runs when a repeat comes due: resets an ended task, advances its times and either starts
        /// it or arms its notices.
        /// </summary>
        void RepeatTask()
        {
            if (status == MenuStatus.END)
                ReturnWait();

            // Daily, weekly and monthly repeats move start and end on by whole periods until the
            // end (or, without one, the start) lies ahead.
            while (todo.repeatTypes != TodoData.RepeatType.TIME
                && (todo.time_end ?? todo.time_start.Value).CompareTo(DateTime.Now) <= 0)
            {
                // Example: a daily task from 09:00 to 10:00 yesterday, now 09:30 today. One step
                // gives 09:00 to 10:00 today, whose end is ahead, so the loop stops and the task
                // starts below.
                DateTime next = todo.repeatTypes == TodoData.RepeatType.MONTH ? todo.time_start.Value.AddMonths(1)
                    : todo.time_start.Value.AddDays(todo.repeatTypes == TodoData.RepeatType.WEEK ? 7 : 1);
                if (todo.time_end.HasValue)
                    todo.time_end += next - todo.time_start.Value;
                todo.time_start = next;
            }

            //もし開始と終了の間にあったら実行
            if (DateTime.Now.CompareTo(todo.time_start) >= 0 &&
                DateTime.Now.CompareTo(todo.time_end) < 0)
            {
                // Reached only when now lies in [start, end). With no end time,
                // DateTime.CompareTo(null) is positive, so such a task is never started here and
                // only gets its notices.
                StartWork();
                return;
            }
            //そうでなければ開始時間と終了時間をセット
            MakeAllInfoTimer();
        }

        /// <summary>
        /// Puts an ended task back to waiting for its next run.
        /// </summary>
        void ReturnWait()
        {
            status = MenuStatus.WAIT;
            just_now_type = TimeType.NONE;
            // The last run's paused and taken times are cleared for the next run.
            todo.StopSpan = new MyTimeSpan();
            todo.completeSpan = null;
            // This also puts the plain check image back over the completed or failed one.
            EffectOnWorking(false);
            back.Fill = default_brush;
        }
        #endregion

        #region クリックしたときの挙動

            /// <summary>
            /// An ended task ignores the click; only Complete, Failure or a repeat change it.
            /// </summary>
            public void ClickWork()
            {
                if (status == MenuStatus.WAIT)
                {
                    StartWork();
                }
                else if (status == MenuStatus.RUN)
                {
                    StopWork();
                }
                else if (status == MenuStatus.STOP)
                {
                    ResumeWork();
                }
            }

            void StartWork()
            {
                status = MenuStatus.RUN;
                // The pending repeat and the start notice are dropped; the end notice stays
                // scheduled.
                CancelRepeatTimer();
                CancelInfoTimer(TimeType.START);
                EffectOnWorking(true);

                // time_start is reset to the moment the task actually starts. Every elapsed or
                // remaining calculation measures from this point, the display below included.
                todo.time_start = DateTime.Now;

                //これは消さないでください
                todo.repeatForEveryTime_originalStartTime = todo.time_start.Value;
                // Redraws the label and sets up its refresh timer for the running status.
                EnableTime();
            }
            /// <summary>
            /// Pauses the task: StopDate marks when, and ResumeWork adds the gap to StopSpan.
            /// </summary>
            void StopWork()
            {
                status = MenuStatus.STOP;
                EffectOnStopWork(true);
                todo.StopDate = DateTime.Now;
                PauseUpTimeTimer();
            }

            /// <summary>
            /// on saves the current opacities and lowers them by 0.6, so 1.0 becomes 0.4; off
            /// restores the saved values. Calls must alternate, or a second on would save already
            /// dimmed values.
            /// </summary>
            void EffectOnStopWork(bool on)
            {
                if (on)
                {
                    check_alpha = check1.Opacity;
                    back_alpha = back.Opacity;
                    check1.Opacity -= 0.6d;
                    back.Opacity -= 0.6d;
                    img_pause.Visibility = Visibility.Visible;
                }
                else
                {
                    check1.Opacity = check_alpha;
                    back.Opacity   = back_alpha;
                    img_pause.Visibility = Visibility.Hidden;
                }
            }

            void ResumeWork()
            {

                status = MenuStatus.RUN;
                EffectOnStopWork(false);
                // Example: StopSpan 2 min, paused at 10:00, resumed at 10:05 gives 7 min, which
                // the run and end labels subtract from elapsed time.
                todo.StopSpan = new MyTimeSpan(todo.StopSpan.ToTimeSpan() + (DateTime.Now - todo.StopDate.Value));
                ResumeUpTimeTimer();

            }

            //完了
            public void Complete()
            {
                // Marks the task done, stops its label timer and notices, plays the completion
                // animation, then counts and schedules the next repeat.
                todo.completed = true;
                StopUpTimeTimer();
                OffEfJustTime();
                EfComplete();
                status = MenuStatus.END;
                CancelAllInfoTimer();

                if(todo.repeat)
                    todo.repeatNum++;
                //これは最後の方で書くと安全
                Repeat();

            }
            /// <summary>
            /// Clears the paused and working looks and restarts the completion animation from stage
            /// 0 on a 16 ms timer.
            /// </summary>
            void EfComplete()
            {
                EffectOnStopWork(false);
                EffectOnWorking(false);
                complete_comp_s = 0;
                if (comp_timer != null)
                {
                    comp_timer.Stop();
                    comp_timer = null;
                }
                
                comp_timer = new DispatcherTimer();
                comp_timer.Interval = new TimeSpan(0, 0, 0, 0, 16);
                comp_timer.Tick += (o, e) => { EfCompleteLoop(); };
                comp_timer.Start();
            }

            DispatcherTimer comp_timer = null;
            int complete_comp_s;//０で初期化　１で完了アイコンを縮小　２で完了アイコンを震わせて待機　３で完了アイコンを縦に縮めて非表示
            double complete_mark_scale;
            int complete_back_dir;
            double complete_comp_scale;
            Color complete_back_color;
            int complete_comp_wait;
            float complete_back_speed = 0.03f;
            float complete_back_speed2 = 0.1f;
            SolidColorBrush complete_back_brush;
            /// <summary>
            /// One frame of the completion animation: the check mark shrinks in, the background
            /// flashes, and the completion icon moves through the stages held in complete_comp_s.
            /// </summary>
            void EfCompleteLoop()
            {
                if (complete_comp_s == 0)
                {
                    //初期化
                    complete_mark_scale = 1.5d;
                    complete_back_dir = 1;
                    complete_comp_scale = 1.5;
                    complete_back_color = MyWork.HexToColor("#ffe7d89a");
                    // The flash colour keeps the current background's alpha.
                    complete_back_color.ScA = ((back.Fill as SolidColorBrush).Color.ScA);
                    complete_back_brush = new SolidColorBrush(MyWork.Copy(complete_back_color));
                    back.Fill = complete_back_brush;
                    complete_comp_wait = 0;
                    img_complete.RenderTransform = new ScaleTransform(1d, 1d);
                    img_complete.Visibility = Visibility.Visible;

                    // Clearing first makes the assignment a change even if check1 already shows
                    // this image.
                    check1.Source = null;
                    check1.Source = img_check[1];

                    //おわり
                    complete_comp_s++;
                }

                check1.RenderTransform = new ScaleTransform(complete_mark_scale, complete_mark_scale, check1.Width / 2d, check1.Height / 2d);
                // The mark scale falls by 0.1 per frame, from 1.5 to 1 in about 5 frames, then
                // stays at 1.
                complete_mark_scale -= 0.1d;
                if (complete_mark_scale <= 1d)
                {
                    complete_mark_scale = 1d;
                }

                Color complete_back_color_temp = complete_back_brush.Color;

                // The background brightens by 0.03 per frame to white, then darkens by 0.1 per
                // frame back to the flash colour; direction 0 then holds it.
                if (complete_back_dir == 1)
                {
                    complete_back_color_temp.ScR += complete_back_speed;
                    complete_back_color_temp.ScG += complete_back_speed;
                    complete_back_color_temp.ScB += complete_back_speed;

                    if (complete_back_color_temp.ScR > 1f)
                        complete_back_color_temp.ScR = 1f;
                    if (complete_back_color_temp.ScG > 1f)
                        complete_back_color_temp.ScG = 1f;
                    if (complete_back_color_temp.ScB > 1f)
                        complete_back_color_temp.ScB = 1f;
                    if (complete_back_color_temp.ScR == 1f && complete_back_color_temp.ScG == 1f && complete_back_color_temp.ScB == 1f)
                        complete_back_dir = -1;
                }
                else if (complete_back_dir == -1)
                {
                    complete_back_color_temp.ScR -= complete_back_speed2;
                    complete_back_color_temp.ScG -= complete_back_speed2;
                    complete_back_color_temp.ScB -= complete_back_speed2;

                    if (complete_back_color_temp.ScR < complete_back_color.ScR)
                        complete_back_color_temp.ScR = complete_back_color.ScR;
                    if (complete_back_color_temp.ScG < complete_back_color.ScG)
                        complete_back_color_temp.ScG = complete_back_color.ScG;
                    if (complete_back_color_temp.ScB < complete_back_color.ScB)
                        complete_back_color_temp.ScB = complete_back_color.ScB;
                    if (    complete_back_color_temp.ScR == complete_back_color.ScR 
                        &&  complete_back_color_temp.ScG == complete_back_color.ScG
                        &&  complete_back_color_temp.ScB == complete_back_color.ScB)
                        complete_back_dir = 0;
                }
                complete_back_brush.Color = complete_back_color_temp;

                if (complete_comp_s == 1)
                {
                    // Stage 1 shrinks the completion icon from 1.5 to 1 around its centre.
                    img_complete.RenderTransform = new ScaleTransform(complete_comp_scale, complete_comp_scale, img_complete.Width / 2d, img_complete.Height / 2d);
                    complete_comp_scale-= 0.1d;
                    if (complete_comp_scale <= 1d)
                    {
                        img_complete.RenderTransform = new ScaleTransform(1d, 1d);
                        complete_comp_s++;
                    }
                }
                else if (complete_comp_s == 2)
                {
                    img_complete.RenderTransform = new TranslateTransform(0d, 0d);
                    img_complete.RenderTransform = new TranslateTransform(MyWork.Per(50) ? 0.5 : -0.5, MyWork.Per(50) ? 0.5 : -0.5);

                    complete_comp_wait++;

                    // Stage 2 shakes the icon for 20 frames, about 320 ms.
                    if (complete_comp_wait >= 20) {
                        img_complete.RenderTransform = new TranslateTransform(0, 0);
                        complete_comp_scale	= 1d;
                        complete_comp_s++;
                    }
                }
                else if (complete_comp_s == 3)
                {
                    // Stage 3 squashes the icon vertically by 0.2 per frame: 1, 0.8, 0.6, 0.4,
                    // 0.2, then it is hidden and the timer stops, which also ends the background
                    // flash.
                    img_complete.RenderTransform = new ScaleTransform(1d, complete_comp_scale, img_complete.Width / 2d, img_complete.Height / 2d);
                    complete_comp_scale -= 0.2d;
                    if (complete_comp_scale <= 0.01d)
                    {
                        img_complete.Visibility = Visibility.Hidden;
                        comp_timer.Stop();
                        comp_timer.IsEnabled = false;
                        comp_timer = null;
                    }
                }
            }

            //失敗
            public void Failure()
            {
                // Same flow as Complete, with completed false and the failure look in place of the
                // animation.
                todo.completed = false;
                StopUpTimeTimer();
                OffEfJustTime();
                EfFailure();
                status = MenuStatus.END;
                CancelAllInfoTimer();//invokeの時は要らない

                if(todo.repeat)
                    todo.repeatNum++;
                //無理やり後に記述してるから一番安全かも
                Repeat();
            }
            /// <summary>
            /// A static look with no timer: clears the paused and working looks, shows the failure
            /// mark and a dim reddish background with the current alpha.
            /// </summary>
            void EfFailure()
            {
                EffectOnStopWork(false);
            
                EffectOnWorking(false);
                check1.Source = img_check[2];//失敗
                //背景
                var temp = new SolidColorBrush(MyWork.HexToColor("#FF84646b"));
                Color temp_c = temp.Color;
                temp_c.A = (back.Fill as SolidColorBrush).Color.A;

                temp.Color = temp_c;
                back.Fill = temp;
            }

        #endregion

        #region 実行中のエフェクト関係

            DispatcherTimer CheckMarkEffect_working_timer = null;
            double CheckMarkEffect_working_rotate = 0d;
            double CheckMarkEffect_working_alpha = 0d;//0→1で1追い抜きで-1になってふりだし　0になったら再び-1になって終了
            int CheckMarkEffect_working_alpha_dir = -1;//1 or -1
            /// <summary>
            /// Starts the running look: two stacked images, the working background and a 100 ms
            /// timer that spins check1 and pulses check2.
            /// </summary>
            void CheckMarkEffect_working()
            {
                    check2.Visibility = Visibility.Visible;

                    // Shared cache, loaded by the first row to start working.
                    if (img_working == null)
                    {
                        img_working = new ImageSource[2];
                            img_working[0] = MyWork.LoadImageByResource("Data/Sys/systemicon_working1.png");
                            img_working[1] = MyWork.LoadImageByResource("Data/Sys/systemicon_working2.png");
                    }

                    check1.Source = img_working[0];
                    check2.Source = img_working[1];
                    back.Fill = working_brush;

                    // The rotation centre is the image's middle, so the loop only has to change
                    // the angle.
                    check1.RenderTransform = new RotateTransform( 0d,
                                                                    check1.Width / 2d, check1.Height / 2d);
                    //中心になる点を指定するよい方法がないだよなあ　アニメーションするだけなら最初に設定できるんだけど

                    CheckMarkEffect_working_timer = new DispatcherTimer();
                    CheckMarkEffect_working_timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    CheckMarkEffect_working_timer.Tick += (o, e) => { CheckMarkEffect_working_loop();  };
            
                    CheckMarkEffect_working_timer.Start();
            }

            /// <summary>
            /// on starts the running look; off hides check2, restores the plain check image and
            /// stops the timer.
            /// </summary>
            public void EffectOnWorking(bool on)
            {
                if (on)
                    CheckMarkEffect_working();
                else
                {
                    check2.Visibility = Visibility.Hidden;
                    check1.Source = img_check[0];

                    check1.RenderTransform = new RotateTransform(0d, check1.Width, check1.Height);

                    if (CheckMarkEffect_working_timer != null)
                    {
                        CheckMarkEffect_working_timer.Stop();
                        CheckMarkEffect_working_timer.IsEnabled = false;
                        CheckMarkEffect_working_timer = null;
                    }
                }
            }

            void CheckMarkEffect_working_loop()
            {
                // While paused the timer keeps ticking but the look freezes.
                if (status != MenuStatus.RUN)
                    return;

                //回転
                check1.RenderTransform.SetValue(RotateTransform.AngleProperty, CheckMarkEffect_working_rotate);
                // 10 degrees per 100 ms tick, so a full turn takes 3.6 s.
                CheckMarkEffect_working_rotate += 10d;
                if (CheckMarkEffect_working_rotate >= 360d)
                    CheckMarkEffect_working_rotate -= 360d;

                if (CheckMarkEffect_working_alpha <= 1)
                    check2.Opacity = CheckMarkEffect_working_alpha;
                else
                    check2.Opacity = 1d;

                // check2's opacity rises by 0.15 per tick, stays at 1 while the value is above 1
                // (it turns back after passing 1.5), then falls to 0, where the direction turns
                // again.
                CheckMarkEffect_working_alpha += CheckMarkEffect_working_alpha_dir * 0.15d;
                if (CheckMarkEffect_working_alpha > 1)//1追い抜きで再逆転
                {
                    if (CheckMarkEffect_working_alpha > 1.5)//1.5追い抜きで折り返し
                        CheckMarkEffect_working_alpha_dir *= -1;
                }
                else if (CheckMarkEffect_working_alpha < 0)
                {
                    CheckMarkEffect_working_alpha = 0;
                    CheckMarkEffect_working_alpha_dir *= -1;
                }
            }

        #endregion
            #region　経過時間を文字列にするところ

            /// <summary>
            /// START and END are 1 and 2, which EfJustTime uses as img_time indices after
            /// subtracting 1.
            /// </summary>
            enum TimeType { NONE, START, END }

            public string GetTimeString(MenuStatus status)
            {
                return GetTimeString(status, false);
            }

            /// <summary>
            /// One remembered label mode per MenuStatus, indexed by its value, so each status keeps
            /// its own choice.
            /// </summary>
            int[] timeStringType = new int[Enum.GetNames(typeof(MenuStatus)).Length];//それぞれのモード最後に持ってたやつ

            /// <summary>
            /// RUN and STOP share the run modes; NONE yields null.
            /// </summary>
            public string GetTimeString(MenuStatus status, bool add)
            {
                switch (status)
                {
                    case MenuStatus.WAIT:
                        return GetWaitString(add);
                    case MenuStatus.RUN:
                    case MenuStatus.STOP:
                        return GetRunString(add);
                    case MenuStatus.END:
                        return GetEndString(add);
                }
                return null;
            }

            /// <summary>
            /// Modes: 0 required work time, 1 start date or time, 2 "---" when neither exists.
            /// Starting from the stored mode, plus one when advancing, unavailable modes are
            /// skipped and the search wraps to 0, at most twice. Example: stored 1, advancing to 2
            /// with a work time set skips 2, wraps and shows the work time, storing 0.
            /// </summary>
            string GetWaitString(bool add)
            {
                bool there;
                int count = 0;
                int type = timeStringType[(int)MenuStatus.WAIT] + (add ? 1 : 0);

                do
                {
                    there = false;
                    if (type == 0)
                    {
                        string t = GetStringOfNeedTime(todo.worktime);
                        if (t != null)
                        {
                            timeStringType[(int)MenuStatus.WAIT] = type;
                            return t;
                        }
                        type++;
                    }
                    if (type == 1)
                    {
                        if (todo.time_start.HasValue)
                        {
                            timeStringType[(int)MenuStatus.WAIT] = type;
                            return GetDayAndTimeString(todo.time_start.Value) ?? "";
                        }
                        type++;
                    }
                    if (type == 2)
                    {
                        // "---" appears only when neither a work time nor a start time exists;
                        // otherwise mode 0 or 1 succeeds after the wrap.
                        if ((todo.worktime == null || todo.worktime.IsZero()) && !todo.time_start.HasValue)
                        {
                            timeStringType[(int)MenuStatus.WAIT] = type;

                            return "---";
                        }
                        type = 0;
                        there = true;
                        count++;
                    }
                    if (type >= 3)
                    {
                        there = true;
                        count++;
                        type = 0;
                    }
                }
                while (there && count < 2);

                return null;
            }

            string GetStringOfNeedTime(Alarm a)
            {
                if (todo.worktime == null || todo.worktime.IsZero())
                    return null;
                return GetTotalTimeString(a.ToTimeSpan()) ?? "";
            }

            /// <summary>
            /// Modes: 0 remaining time, 1 elapsed time, 2 end time, 3 required work time; the
            /// stored mode is advanced and unavailable ones skipped with wrapping as in
            /// GetWaitString.
            /// </summary>
            string GetRunString(bool add)
            {
                bool there;
                int count = 0;
                int type = timeStringType[(int)MenuStatus.RUN] + (add ? 1 : 0);

                do
                {
                    there = false;
                    if (type == 0)
                    {
                        if (todo.worktime != null && !todo.worktime.IsZero() && todo.time_start.HasValue)
                        {
                            timeStringType[(int)MenuStatus.RUN] = type;

                            string s = "残";
                            TimeSpan work = todo.worktime.ToTimeSpan();
                            //（実行ボタンを連打すると表示時間がたまにくるうので式をちゃんと書いた）
                            TimeSpan? t = DateTime.Now - todo.time_start;
                            TimeSpan stop = todo.StopSpan.ToTimeSpan();
                            TimeSpan? worked = t - stop;

                            // Example: 60 min of work, started 10:00, 5 min paused, now 10:35
                            // gives 30 min worked and "残30分". Once the work time is exceeded the
                            // span is negative and shows "0秒".
                            return s + GetTotalTimeString(work - worked.Value);
                        }
                        type++;
                    }
                    if (type == 1)
                    {
                        if (todo.time_start.HasValue)
                        {
                            timeStringType[(int)MenuStatus.RUN] = type;

                            string s = "経過";
                            // Elapsed time leaves out the paused time stored in StopSpan.
                            TimeSpan? t = DateTime.Now - todo.time_start;
                            TimeSpan stop = todo.StopSpan.ToTimeSpan();
                            TimeSpan? worked = t - stop;
                            return s + GetTotalTimeString(worked.Value);
                        }
                        type++;
                    }
                    if (type == 2)
                    {
                        string s = null;
                        if (todo.time_end.HasValue)
                        {
                            s = GetStringOfEndTime(todo.time_end.Value);
                        }
                        if (s != null)
                        {
                            timeStringType[(int)MenuStatus.RUN] = type;

                            return s;
                        }
                        type++;
                    }

                    if (type == 3)
                    {
                        string s = GetStringOfNeedTime(todo.worktime);
                        if (s != null)
                        {
                            timeStringType[(int)MenuStatus.RUN] = type;
                            return s;
                        }
                        type = 0;
                        there = true;
                        count++;
                    }
                    if (type >= 4)
                    {
                        type = 0;
                        there = true;
                        count++;
                    }
                }
                while (there && count < 2);

                return null;
            }

            /// <summary>
            /// The date formatter nulls time_timer, so an end-time label is not refreshed.
            /// </summary>
            string GetStringOfEndTime(DateTime date)
            {
                if (todo.time_end.HasValue)
                    return "終" + GetDayAndTimeString(date);
                return null;
            }

            string GetStopString(bool add)
            {
                bool there;
                int count = 0;
                int type = timeStringType[(int)MenuStatus.STOP] + (add ? 1 : 0);

                do
                {
                    there = false;
                }
                while (there && count < 2);

                return null;
            }

            /// <summary>
            /// Modes: 0 time taken, 1 required work time, 2 end time; skipping and wrapping work as
            /// in GetWaitString.
            /// </summary>
            string GetEndString(bool add)
            {
                bool there;
                int count = 0;
                int type = timeStringType[(int)MenuStatus.END] + (add ? 1 : 0);

                do
                {
                    there = false;

                    if (type == 0)
                    {
                        if (todo.time_start.HasValue)
                        {
                            timeStringType[(int)MenuStatus.END] = type;

                            if (todo.completeSpan == null)
                            {//(完了とか失敗で終わったときに1回だけ実行)
                                // Time taken is stored once, so later refreshes keep it;
                                // ReturnWait clears it for the next run. Example: start 10:00, 5
                                // min paused, ended 10:50 gives 45 min.
                                todo.completeSpan = new MyTimeSpan(DateTime.Now - todo.time_start.Value - todo.StopSpan.ToTimeSpan());
                            }

                            return "済" + GetTotalTimeString(todo.completeSpan.ToTimeSpan());
                        }
                        type++;
                    }
                    if (type == 1)
                    {
                        string s = GetStringOfNeedTime(todo.worktime);
                        if (s != null)
                        {
                            timeStringType[(int)MenuStatus.END] = type;
                            return s;
                        }
                        type++;
                    }
                    if (type == 2)
                    {
                        string s = null;
                        if (todo.time_end.HasValue)
                        {
                            s = GetStringOfEndTime(todo.time_end.Value);
                        }
                        if (s != null)
                        {
                            timeStringType[(int)MenuStatus.END] = type;
                            return s;
                        }
                        type = 0;
                        there = true;
                        count++;
                    }
                    if (type >= 3)
                    {
                        type = 0;
                        there = true;
                        count++;
                    }
                }
                while (there && count < 2);

                return null;
            }

            /// <summary>
            /// Created by GetTotalTimeString and discarded by GetDayAndTimeString or a span under
            /// one second; EnableTime starts it only if it exists after the label is built.
            /// </summary>
            DispatcherTimer time_timer = null;
            /// <summary>
            /// Formats a span in its largest unit and sets the refresh interval to match: hourly
            /// for days, every minute for hours and minutes, every second for seconds.
            /// </summary>
            string GetTotalTimeString(TimeSpan span)
            {
                if (time_timer == null)
                    time_timer = new DispatcherTimer();

                if (span.Days > 0)
                {
                    time_timer.Interval = new TimeSpan(1, 0, 0);
                    // Tenths of a day from the hours, floored: 2 days 13 hours gives 5.4, floored
                    // to 5, so "2.5日"; 0 tenths drops the decimal.
                    string s = Math.Floor(span.Hours / 24f * 10f) + "";
                    if (int.Parse(s) == 0)
                        s = "";
                    else
                        s = "." + s;
                    return span.Days + s + "日";
                }
                if (span.Hours > 0)
                {
                    time_timer.Interval = new TimeSpan(0, 1, 0);

                    // Tenths of an hour from the minutes: 3 h 20 min gives "3.3時間", 3 h 5 min
                    // gives "3時間".
                    string s = Math.Floor(span.Minutes / 60f * 10f) + "";
                    if (int.Parse(s) == 0)
                        s = "";
                    else
                        s = "." + s;
                    return span.Hours + s + "時間";
                }
                if (span.Minutes > 0)
                {
                    time_timer.Interval = new TimeSpan(0, 1, 0);
                    return span.Minutes + "分";
                }
                if (span.Seconds > 0)
                {
                    time_timer.Interval = new TimeSpan(0, 0, 1);
                    return span.Seconds + "秒";
                }

                //更新の必要がないという判定
                time_timer.Stop();
                // Spans under one second, zero or negative ones included, land here; nulling the
                // timer stops further refresh.
                time_timer = null;

                return "0秒";

            }
            /// <summary>
            /// Absolute times are not refreshed, so any refresh timer is discarded.
            /// </summary>
            string GetDayAndTimeString(DateTime date)
            {
                if (time_timer != null)
                {
                    time_timer.Stop();
                    time_timer = null;
                }

                DateTime now = DateTime.Now;
            
                // Less detail the closer the date is: a different year shows year/month/day,
                // another month month/day, another day the day and hour, and today hour:minute.
                if (date.Year != now.Year)
                    return date.Year + "/" + MyWork.Zero(date.Month, 2) + "/" + MyWork.Zero(date.Day, 2);
                else if(date.Month != now.Month)
                    return MyWork.Zero(date.Month, 2) + "/" + MyWork.Zero(date.Day, 2);
                else if(date.Day != now.Day)
                    return date.Day + "日" + date.Hour + "時";
                else
                    return date.Hour + ":" + MyWork.Zero(date.Minute, 2);
            }
            #endregion
    }
}
