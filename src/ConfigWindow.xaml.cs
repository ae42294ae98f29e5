/*
 * Global settings window. Init fills every control from the shared system save data. Each control
 * handler then pushes its change through Config and writes the system file with SaveTool.SaveSys.
 * The first flag becomes true only after all controls are filled, so handlers that check it return
 * early while Init assigns the saved values. Grid text boxes are clamped to 0–200 by GetGridSize.
 * A static MediaPlayer is shared by every combo box passed to SetTestListeningToComboBox, so a
 * right click there starts or stops a preview of the selected sound.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;


namespace BlueStickyNote
{
    /// <summary>
    /// ConfigWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ConfigWindow : Window
    {
        /// <summary>
        /// save and savetool are both taken from this Config in the constructor, and Init reads
        /// save before any handler can run.
        /// </summary>
        private Config config;
        private SaveDataOfSystem save;
        private SaveTool savetool;
        /// <summary>
        /// False until Init has assigned every control. Handlers that check it skip Config calls
        /// and saving while the loaded values are being set.
        /// </summary>
        private bool first;

        private bool combobox_first=false;
        private bool check_topmost_first =false;
        private bool check_tooltip_first = false;
        private bool check_taskbar_first = false;

        /// <summary>
        /// Used when no Config is passed; it falls back to the application-wide App.config.
        /// </summary>
        public ConfigWindow() : this(App.config)
        {
        }
        public ConfigWindow(Config c)
        {
            config = c;
            save = c.save;
            savetool = c.savetool;

            // Must run after the fields are set, because Init reads save and the handlers it
            // triggers use config and savetool.
            Init();
        }

        private void Init()
        {

            //XAMLの初期化
            InitializeComponent();

            //共通のツールチップStyleを設定
            MainWindow.SetStaticTooltipStyle(Resources);


            //レジストリから状態を読み込み
            comboBox.SelectedIndex = Convert.ToInt32(save.startup);
            // The window itself follows the saved topmost flag at once, not only the checkbox.
            checkBox_topmost.IsChecked = save.topmost;
            this.Topmost = save.topmost;
            checkBox_tooltip.IsChecked = save.tooltip;
            checkBox_taskbar.IsChecked = save.taskbar;

            gridmoveon.IsChecked = save.grid_move_on;
            // Concatenation with an empty string turns the saved integers into text, e.g. 16
            // becomes "16".
            textBox_gridmove.Text = "" + save.grid_move;
            gridsizeon.IsChecked = save.grid_size_on;
            textBox_gridsize.Text = "" + save.grid_size;
            textBox_gridpadding.Text = "" + save.grid_padding;

            // Setting this raises textBox_data_TextChanged, which has no first check, so the
            // current root path is handed to App.SavePathData again here.
            textBox_data.Text = App.GetRootPath();
            first = true;

            // Runs once the window has loaded, hiding its tooltips when the saved tooltip flag is
            // off.
            this.Loaded += (o, e) =>
            {
                //ツールチップの表示を設定
                MainWindow.ToolTipHide(!save.tooltip, this);
            };
        }



        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!first) { return; }

            // Index 0 removes the startup registration; any other index registers it.
            if (comboBox.SelectedIndex == 0)
            {
                config.RemoveStartup();
            }
            else
            {
                config.RegisterStartup();
            }
            savetool.SaveSys();
        }
        private void checkBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!first) { return; }

            // Config changes topmost for the notes, and this window is set separately so it
            // follows the same value.
            config.ChangeWindowTopmost(checkBox_topmost.IsChecked.Value);
            this.Topmost = checkBox_topmost.IsChecked.Value;
            savetool.SaveSys();
        }
        private void checkBox_tooltip_Checked(object sender, RoutedEventArgs e)
        {
            if (!first) { return; }
            bool tooltip_on = checkBox_tooltip.IsChecked.Value;
            config.TooltipOn(tooltip_on);

            // This dialog's own tooltips are hidden or shown at once to match the new setting.
            MainWindow.ToolTipHide(!tooltip_on, this);

            savetool.SaveSys();
        }
        private void checkBox_taskbar_Checked(object sender, RoutedEventArgs e)
        {
            if (!first) { return; }
            config.TaskbarOn(checkBox_taskbar.IsChecked.Value);
            savetool.SaveSys();
        }

        private void button_exit_Click(object sender, RoutedEventArgs e)
        {
            // The window is closed before Config ends the application.
            Close();
            config.ApplicationExit();
        }

        private void gridmoveon_Checked(object sender, RoutedEventArgs e)
        {
            if (!first) { return; }
            // The nullable IsChecked is passed as is, together with the clamped distance from the
            // text box.
            config.SetGridMove(gridmoveon.IsChecked, GetGridSize(textBox_gridmove, save.grid_move));
            savetool.SaveSys();
        }
        private void textBox_gridmove_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each text change reruns the checkbox handler; its sender and args are unused, so
            // null is passed.
            gridmoveon_Checked(null, null);
        }

        /// <summary>
        /// Parses the box and clamps the value to 0–200, writing the clamped value back to the box.
        /// For example "-5" becomes 0 and "350" becomes 200. On text that does not parse, the box
        /// is reset to savenum, and savenum is returned.
        /// </summary>
        private int GetGridSize(TextBox t,int savenum)
        {
            int n = savenum;
            try
            {
                n = int.Parse(t.Text);

                // Rewriting Text raises TextChanged again, but the second pass parses an in-range
                // value, so it does not repeat.
                if (n < 0) { n = 0; t.Text = "" + n; }
                if (n > 200) { n = 200; t.Text = "" + n; }

            }
            catch (Exception)
            {
                // Restoring the saved number also re-raises TextChanged, which then parses
                // cleanly.
                t.Text = "" + savenum;            
            }
            return n;
        }

        private void textBox_gridsize_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            gridsizeon_Checked_1(null, null);
        }

        private void gridsizeon_Checked_1(object sender, RoutedEventArgs e)
        {
            if (!first) { return; }
            config.SetGridSize(gridsizeon.IsChecked, GetGridSize(textBox_gridsize, save.grid_size));
            savetool.SaveSys();
        }

        private void textBox_gridpadding_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Padding has no on/off checkbox, so it is applied directly whenever the text changes.
            if (!first) { return; }
            config.SetGridPadding(GetGridSize(textBox_gridpadding,save.grid_padding));
            savetool.SaveSys();
        }

        private void comboBox_sound_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox c = (ComboBox)sender;
            // Fills the list and selects the saved alarm file. The selection handler is passed in
            // rather than wired before, so it can be attached when the list is built.
            Config.MakeComboBoxOfAlarm(c, save.alarmFileName, comboBox_sound_SelectionChanged);
            SetTestListeningToComboBox(c);
        }

        private void comboBox_sound_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox c = (ComboBox)sender;
            
            // No first check here: every selection change is applied through Config.
            config.SetAlarm((String)c.SelectedItem);            
        }
        private void comboBox_sound_todo_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox c = (ComboBox)sender;
            Config.MakeComboBoxOfAlarm(c, save.alarmFileNameOfToDo, comboBox_sound_todo_SelectionChanged);
            SetTestListeningToComboBox(c);
        }

        private void comboBox_sound_todo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox c = (ComboBox)sender;
            config.SetAlarmOfToDo((String)c.SelectedItem);
        }

        private void textBox_data_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every edit of the path box, typed or set in code, is passed to App.SavePathData.
            App.SavePathData(((TextBox)sender).Text);
        }

        private void button_data_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog f = new FolderBrowserDialog();
            if (f.ShowDialog() != System.Windows.Forms.DialogResult.OK) { return; }

            var path = f.SelectedPath;
            // A chosen folder is accepted only if it exists and holds both Save and Data
            // subfolders. Otherwise nothing changes and no message is shown.
            if (!SaveTool.CheckDataFolder(path)) { return; }

            // Assigning Text already saves through textBox_data_TextChanged, and the next line
            // saves the same path again.
            textBox_data.Text = path;
            App.SavePathData(path);
        }





        /// <summary>
        /// One player is shared by all windows, so only one preview plays at a time. Null means
        /// nothing is playing.
        /// </summary>
        private static MediaPlayer testlistening_player;
        public static void SetTestListeningToComboBox(ComboBox c)
        {
            // A right click toggles: it starts the selected sound when idle and stops it when a
            // preview is playing.
            c.MouseRightButtonUp += (o, e) =>
            {
                if (testlistening_player == null)
                {
                    TestListening((String)c.SelectedItem);
                }
                else
                {
                    TestListeningStop();
                }
            };
        }

        private static void TestListening(String name)
        {
            // A null or empty selection plays nothing.
            if (name == null || name.Length == 0) { return; }
            // Any running preview is stopped before the new player is built, so two sounds never
            // overlap.
            if (testlistening_player != null)
            {
                testlistening_player.Stop();
                testlistening_player = null;
            }
            // The file is looked up by name in the Data/Sound/ folder under the root path.
            testlistening_player =
                MyWork.BGM(SaveTool.GetPathOfDataSound() + name);

            testlistening_player.Play();
        }

        private static void TestListeningStop()
        {
            if (testlistening_player != null)
            {
                testlistening_player.Stop();
                testlistening_player = null;
            }
        }
    }
}
