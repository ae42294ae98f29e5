using System;
using System.Windows;

namespace BlueStickyNote
{
    public partial class ToDoMemoPop : Window
    {
        /// <summary>
        /// Static, so every popup shares it: each call to Show replaces the callback that any popup
        /// still open will run when clicked.
        /// </summary>
        private static Action showTodoInputWindow;

        public static void Show(string memo, Point mousePos, Action showTodoInputWindow)
        {
            ToDoMemoPop.showTodoInputWindow = showTodoInputWindow;

            var term = new ToDoMemoPop(memo);
            // Places the top-left corner 20 units left of and above the given point, e.g. (300,
            // 200) gives Left 280, Top 180.
            term.Left = mousePos.X - 20.0;
            term.Top = mousePos.Y - 20.0;
            term.Show();
        }

        public ToDoMemoPop(string memo)
        {
            InitializeComponent();
            MainWindow.SetToolTipStyleEnableHideFlag(Resources, this);

            this.textBox.Text = memo;
        }

        private void Grid_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void textBox_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A click on the text runs the callback first and then closes the popup.
            showTodoInputWindow();
            End();
        }

        private void Grid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Moving the pointer off the grid closes the popup without running the callback.
            End();
        }

        private void End()
        {
            Close();
        }
    }
}
