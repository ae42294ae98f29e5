/*
 * Per-note settings dialog for the owner MainWindow. The topmost checkbox changes the owner at
 * once as a preview. OK copies the preview into save_sys and saves the note, while cancel copies
 * save_sys back onto the window. The Closing handler repeats that rollback when the close type is
 * CANCEL. Every button path ends in End, which lets ThemeBox finish before the dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BlueStickyNote
{
    /// <summary>
    /// SelfConfig.xaml の相互作用ロジック
    /// </summary>
    public partial class SelfConfig : Window
    {
        private Config config;
        private MainWindow owner;
        private ThemeBox themebox;
        private MyWork.WindowCloseType windowCloseType;

        /// <summary>
        /// The system flag wins; the note's own flag is used only when the system flag is off. For
        /// example, system false and note true gives topmost true.
        /// </summary>
        public static void SetTopmost(Window configWindow,SaveDataOfNote save,SaveDataOfSystem sys)
        {
            configWindow.Topmost = sys.topmost;
            if (!configWindow.Topmost) { configWindow.Topmost = save.topmost; }
        }

        public SelfConfig(Config config,MainWindow owner)
        {
            InitializeComponent();

            this.config = config;
            this.owner = owner;

            // ThemeBox drives the theme list and button; End calls its OK on every button path,
            // including cancel.
            themebox = new ThemeBox(listBox, button,config,owner);
            this.Closing += (o, e) =>
            {
                if (windowCloseType == MyWork.WindowCloseType.CANCEL) { ReturnSetting(); }
            };

            Init();
        }

        private void Init()
        {
            this.checkBox_topmost.IsChecked = owner.save_sys.topmost;
            MainWindow.SetToolTipStyleEnableHideFlag(Resources, this);
        }

        private void button_Copy3_Click(object sender, RoutedEventArgs e)
        {
            End();
            config.ApplicationExit();
        }

        private void button_Copy2_Click(object sender, RoutedEventArgs e)
        {
            windowCloseType = MyWork.WindowCloseType.CANCEL;
            // Restores owner.Topmost from the saved value, undoing the checkbox preview.
            ReturnSetting();
            End();
        }

        private void button_Copy1_Click(object sender, RoutedEventArgs e)
        {
            windowCloseType = MyWork.WindowCloseType.OK;
            EnableSetting();
            End();
        }

        private void EnableSetting()
        {
            // The previewed value is read back from the window, and then sys data and text are
            // saved through SaveNote.
            owner.save_sys.topmost = owner.Topmost;
            config.savetool.SaveNote(owner.makedate, owner);
        }

        private void ReturnSetting()
        {
            owner.Topmost = owner.save_sys.topmost;
        }

        private void End()
        {
            themebox.OK();
            Close();
        }

        private void button_Copy_Click(object sender, RoutedEventArgs e)
        {
            // The global window takes this note as owner and keeps the current topmost state. This
            // note's settings are applied and the dialog closed before ShowDialog blocks.
            ConfigWindow c = new ConfigWindow(config);
            c.Owner = this.owner;
            c.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            c.Topmost = this.Topmost;
            EnableSetting();
            End();
            c.ShowDialog();
        }

        private void checkBox_topmost_Checked(object sender, RoutedEventArgs e)
        {
            // Applied to the owner at once; it is saved only when EnableSetting runs.
            owner.Topmost = checkBox_topmost.IsChecked.Value;
            Topmost = owner.Topmost;
        }




        private void comboBox_sound_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox c = (ComboBox)sender;
            Config.MakeComboBoxOfAlarm(c, owner.save_sys.alarmFileName, comboBox_sound_SelectionChanged);
            ConfigWindow.SetTestListeningToComboBox(c);
        }

        private void comboBox_sound_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox c = (ComboBox)sender;

            // Only save_sys changes here; it reaches disk when EnableSetting saves the note.
            owner.save_sys.alarmFileName = (String)c.SelectedItem;
        }
    }
}
