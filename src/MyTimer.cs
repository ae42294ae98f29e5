/*
 * MyTimer is a DispatcherTimer that records when it was last started through Start, and MyTimerSys
 * uses it to run callbacks at absolute times. Add queues a TimerData, and UpTimerList gives
 * running timers to queued entries due within LIST_RANGE (24 hours by default). On its first call,
 * UpTimerList also starts a system timer that repeats the pass every LIST_UPSPAN (2 hours by
 * default). After the machine resumes from sleep every timer is rebuilt, and DelTimer removes an
 * entry together with its timer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace BlueStickyNote
{
    public class MyTimer : DispatcherTimer
    {
        public DateTime starttime;
        public MyTimer(TimeSpan interval,EventHandler e)
        {
            Interval = interval;
            Tick += e;
        }
        /// <summary>
        /// Start hides the non-virtual DispatcherTimer.Start, so starttime is recorded only when it
        /// is called through a MyTimer reference.
        /// </summary>
        public void Start()
        {
            starttime = DateTime.Now;
            base.Start();
        }
    }

    public class MyTimerSys
    {
        #region タイマー
        public class TimerData
        {
            public DateTime endTime;
            public EventHandler tick;
            public bool addedTimer;//リストにタイマーが積まれたか
            public MyTimer timer;
            public bool makeTimerWhenPast;

            public TimerData(DateTime d, EventHandler e)
            {
                endTime = d;
                tick = e;
            }
        }
        /// <summary>
        /// Static, so the two-argument constructor changes the range and refresh interval for every
        /// MyTimerSys instance.
        /// </summary>
        private static TimeSpan LIST_RANGE = new TimeSpan(24, 0, 0);//リストに積む範囲
        private static TimeSpan LIST_UPSPAN = new TimeSpan(2, 0, 0);//リストを更新する間隔
        private MyTimer systemtimer;
        private List<TimerData> l_timerData = new List<TimerData>();
        private List<MyTimer> l_timer = new List<MyTimer>();

        public MyTimerSys()
        {
            Init();
        }
        public MyTimerSys(TimeSpan listRange, TimeSpan listUpSpan)
        {
            LIST_RANGE = listRange;
            LIST_UPSPAN = listUpSpan;

            Init();
        }

        private void Init()
        {
            SetResume();
        }

        #region タイマーリスト
        /// <summary>
        /// Only queues the entry; no timer runs until the next UpTimerList pass picks it up.
        /// </summary>
        public TimerData Add(DateTime endtime,EventHandler e)
        {
            TimerData td = new TimerData(endtime, e);

            l_timerData.Add(td);

            return td;
        }

        public void UpTimerList()
        {
            UpTimerList(LIST_RANGE, false);
        }

        /// <summary>
        /// With now at 10:00 and a 24-hour range, an entry due at 15:00 today gets a 5-hour timer,
        /// one due at 12:00 tomorrow waits for a later pass, and a past one kept by
        /// makeTimerWhenPast gets a zero interval. Entries that already have a timer are skipped
        /// unless newAllTimer rebuilds everything.
        /// </summary>
        private void UpTimerList(TimeSpan listRange,bool newAllTimer)
        {
            if (newAllTimer)
            {
                for (int i = 0; i < l_timer.Count; i++)
                {
                    if (l_timer[i] != null)
                    {
                        l_timer[i].Stop();
                        l_timer[i].IsEnabled = false;
                        l_timer[i] = null;
                    }
                }
                l_timer.Clear();
            }
            DateTime now = DateTime.Now;
            DateTime nextrange = now + listRange;
            for (int i = 0; i < l_timerData.Count; i++)
            {
                TimerData d = l_timerData[i];
                if (!newAllTimer)
                {
                    if (d.addedTimer)
                    {
                        continue;
                    }
                }
                // Past entries are dropped unless makeTimerWhenPast is set; kept past entries fire
                // at once.
                if (!d.makeTimerWhenPast)
                {
                    if (d.endTime.CompareTo(now) < 0)
                    {
                        l_timerData.RemoveAt(i);
                        i--;
                        continue;
                    }
                }
                if (d.endTime.CompareTo(nextrange) < 0)
                {
                    d.addedTimer = true;
                    MyTimer m = new MyTimer(d.endTime.CompareTo(now) < 0 ? TimeSpan.Zero : d.endTime - now, d.tick);
                    m.Start();
                    d.timer = m;
                    l_timer.Add(m);
                }
            }
            MyWork.CleanList<MyTimer>(l_timer);
            // Only the first pass creates the system timer; its tick repeats this pass every
            // LIST_UPSPAN with the range captured when it was made.
            if (systemtimer == null)
            {
                MakeSystemTimer(LIST_UPSPAN, listRange);
            }
        }
        private void MakeSystemTimer(TimeSpan upspan,TimeSpan listrange)
        {
            if (systemtimer != null)
            {
                MyWork.DelTimer(ref systemtimer);
            }
            systemtimer = new MyTimer(upspan,(o,e)=>{
                UpTimerList(listrange,false);
            });
            systemtimer.Start();
        }

        /// <summary>
        /// メモリ復帰したらリストを取り直す
        /// </summary>
        private void SetResume()
        {
            // SystemEvents is static, so this handler keeps the instance reachable while it stays
            // subscribed.
            Microsoft.Win32.SystemEvents.PowerModeChanged += (o, e) =>
            {
                if (e.Mode == Microsoft.Win32.PowerModes.Resume)
                {
                    Resume();
                }
            };
        }
        /// <summary>
        /// Stops and drops every running timer, rebuilds the timers from all entries against the
        /// current time, and then restarts the system timer so its period counts from the resume.
        /// </summary>
        private void Resume()
        {
            UpTimerList(LIST_RANGE, true);
            MakeSystemTimer(LIST_UPSPAN, LIST_RANGE);
        }
        /// <summary>
        /// Null is ignored; the entry leaves the queue, and its timer, if one was made, is removed
        /// from l_timer and deleted.
        /// </summary>
        public void DelTimer(TimerData targetData)
        {
            if (targetData == null) { return; }
            l_timerData.Remove(targetData);
            if (targetData.timer != null)
            {
                l_timer.Remove(targetData.timer);
                MyWork.DelTimer(ref targetData.timer);
            }
        }
        #endregion

        #endregion
    }
}
