/*
 * Date dialog. The constructor preselects the given date or today. One button records the
 * calendar's selection and closes, and the other closes with nothing selected. Callers read the
 * outcome through IsOK and GetSelected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BlueStickyNote {
    /// <summary>
    /// Interaction logic for CalendarPicker.xaml
    /// </summary>
    public partial class CalendarPicker : Window {
        /// <summary>
        /// Static, so the result is shared by all instances and reset by each new one.
        /// </summary>
        static bool selected;
        static DateTime? selectDate;

        public CalendarPicker(DateTime? selectedDate) {
            InitializeComponent();

            selected = false;
            selectDate = null;

            calendar.SelectionMode = CalendarSelectionMode.SingleDate;

            if (selectedDate == null) {
                calendar.SelectedDate = DateTime.Now;
            }else {
                calendar.SelectedDate = selectedDate;
            }

            // Releasing mouse capture after a pick lets the next click reach the buttons directly.
            calendar.SelectedDatesChanged += (o, e) => Mouse.Capture(null);
        }

        public bool IsOK() {
            return selected;
        }

        public DateTime? GetSelected() {
            if (!selected) {
                return null;
            }
            return selectDate;
        }

        private void button_Copy1_Click(object sender, RoutedEventArgs e) {
            // selected is set before MakeReturnData, so with no date picked IsOK is true while
            // GetSelected returns null.
            selected = true;
            MakeReturnData();
            this.Close();
        }

        private void MakeReturnData() {
            selectDate = calendar.SelectedDate;
            if (selectDate != null) {
                selected = true;
            }
        }

        private void button_Copy2_Click(object sender, RoutedEventArgs e) {
            Cancel();
            this.Close();
        }

        private void Cancel() {
            selected = false;
        }
    }
}
