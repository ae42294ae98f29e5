/*
 * Edits the alarm of one note. On load it shows the saved date, hour, minute and weekday flags,
 * and clicking a weekday rectangle flips that flag in save at once. Closing the window, by a
 * button or by losing focus, runs End, which writes the date and time back, rebuilds the alarm
 * timer and saves the notes, but only after the OK button has set ok. The other button switches
 * the alarm off and deletes its timer instead.
 */
using static BlueStickyNote.MyTimerSys;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BlueStickyNote {
    public partial class AlarmTipWindow : Window {
        SaveDataOfNote save;
        MainWindow w;

        Rectangle[] rect_week;
        SolidColorBrush default_week_brush;
        SolidColorBrush selected_week_brush;
        SolidColorBrush default_back;
        SolidColorBrush enabled_back;
        /// <summary>
        /// Set only by the OK button; End does nothing unless it is true, so closing by
        /// deactivation drops the edited date and time, while weekday toggles are already in save.
        /// </summary>
        bool ok;
        /// <summary>
        /// Guards Close so a second call, from a button or from Deactivated, returns at once.
        /// </summary>
        bool close;

        public AlarmTipWindow(SaveDataOfNote save,MainWindow w) {
            InitializeComponent();
            this.save = save;
            this.w = w;
            MainWindow.SetToolTipStyleEnableHideFlag(this.Resources, this);
            default_back = (SolidColorBrush)this.Background;
            enabled_back = new SolidColorBrush(Colors.Aqua);
            rect_week = new Rectangle[] {
                week_back1, week_back2, week_back3, week_back4, week_back5, week_back6, week_back7,
            };
            default_week_brush = (SolidColorBrush)week_back1.Fill;
            selected_week_brush = new SolidColorBrush(Colors.Aqua);

            datepicker.DisplayDateStart = DateTime.Today;

            week_back1.MouseLeftButtonUp += (o, e) => ClickWeek(0);
            week_back2.MouseLeftButtonUp += (o, e) => ClickWeek(1);
            week_back3.MouseLeftButtonUp += (o, e) => ClickWeek(2);
            week_back4.MouseLeftButtonUp += (o, e) => ClickWeek(3);
            week_back5.MouseLeftButtonUp += (o, e) => ClickWeek(4);
            week_back6.MouseLeftButtonUp += (o, e) => ClickWeek(5);
            week_back7.MouseLeftButtonUp += (o, e) => ClickWeek(6);

            this.Closing += (o, e) => End();
            this.Deactivated += (o, e) => Close();

            Loaded += (o, e) => SetFirstValue();
        }

        private void SetFirstValue() {
            if(save.alarm_on && save.IsAlarmEnable()) {
                this.Background = enabled_back;
            } else {
                this.Background = default_back;
            }

            // An unset alarm date starts from the current time, and this is written into save even
            // if the dialog is later dismissed.
            if (save.alarm_date == DateTime.MinValue) {
                save.alarm_date = DateTime.Now;
            }
            datepicker.SelectedDate = save.alarm_date;
            // Hour and minute are shown without padding, e.g. 7 and 5 for 07:05.
            textBox_hour.Text = "" + save.alarm_date.Hour;
            textBox_minute.Text = "" + save.alarm_date.Minute;

            for(int a = 0; a < 7; a++) {
                SetWeek(a);
            }
        }

        private void SetWeek(int x) {
            ClickWeek(x,true);
        }

        private void ClickWeek(int x) {
            ClickWeek(x, false);
        }

        /// <summary>
        /// Index x runs 0 to 6 and addresses both save.alarm_week and rect_week, so the rectangle
        /// order must match the weekday order of alarm_week. With setOnly the flag is only painted,
        /// not flipped.
        /// </summary>
        private void ClickWeek(int x,bool setOnly) {
            if(!setOnly) save.alarm_week[x] = !save.alarm_week[x];
            if (save.alarm_week[x]) {
                rect_week[x].Fill = selected_week_brush;
            }else {
                rect_week[x].Fill = default_week_brush;
            }
        }

        private void Close() {
            if (close) return;
            close = true;
            base.Close();
        }

        private void End() {
            if (!ok) return;
            save.alarm_on = true;
            DateTime n;
            if(datepicker.SelectedDate == null) {
                n = DateTime.Now;
            }else {
                n = datepicker.SelectedDate.Value;
            }
            // Clears the time of day so only the picked day remains, then adds the typed hour and
            // minute. Text that fails to parse counts as 0, and no range is checked: hour 25 and
            // minute 90 give 02:30 on the following day.
            n = n.AddHours(-n.Hour);
            n = n.AddMinutes(-n.Minute);
            n = n.AddSeconds(-n.Second);
            n = n.AddMilliseconds(-n.Millisecond);
            int hour = 0;
            int minute = 0;
            int.TryParse(textBox_hour.Text, out hour);
            int.TryParse(textBox_minute.Text, out minute);
            n = n.AddHours(hour);
            n = n.AddMinutes(minute);
            save.alarm_date = n;
            w.MakeAlarmTimer();
            w.savetool.SaveNoteSys(w.makedate, w);
        }


        private void button_Click(object sender, RoutedEventArgs e) {
            ok = true;
            Close();
        }

        private void button_Copy_Click(object sender, RoutedEventArgs e) {
            save.alarm_on = false;
            // ok stays false here, so the End run by Closing leaves the date untouched.
            App.timerSys.DelTimer(w.alarm_timerdata);
            w.SetAlarmIconDefault();
            Close();
        }

        public static TimerData MakeTimer(DateTime date, EventHandler ee) {
            // Adds the date and handler to the shared timer system, then refreshes its list before
            // returning the entry.
            TimerData td = App.timerSys.Add(date, ee);

            App.timerSys.UpTimerList();
            return td;
        }
    }
}
