/*
 * Runs a small settings window for an image note. Its topmost checkbox keeps the owner window, the
 * note's save data and this window itself in step. Closing the window saves the image window. The
 * two buttons open the general ConfigWindow or exit the application.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;


namespace BlueStickyNote
{
    public partial class ImageSelfConfigWindow : Window
    {
        Window owner;//オーナー
        Config config;//コンフィグ
        SaveDataOfNote save;
        ImageWindow imgw;
        public ImageSelfConfigWindow(Window owner,Config config,SaveDataOfNote save,ImageWindow imgw)
        {
            InitializeComponent();
            this.owner = owner;
            this.config = config;
            this.save = save;
            this.imgw = imgw;
            Topmost = owner.Topmost;
            this.Closing += (o, e) => { End(); };
            
            Init();
            // Init must run first: setting IsChecked to true fires Checked, which calls SetTopmost
            // with the saved value.
            InitValue();
        }
        void Init() {
            //チェック初期化
            this.checkBox_topmost.Checked += (o,e)=>{ SetTopmost(true); };
            this.checkBox_topmost.Unchecked += (o, e) => { SetTopmost(false); };

            MainWindow.SetToolTipStyleEnableHideFlag(this.Resources, this);
        }
        void InitValue()
        {
            this.checkBox_topmost.IsChecked = save.topmost; 


        }
        //最前面
        void SetTopmost(bool on) {
            
            // The owner, the saved flag and this window change together, so the settings window
            // stays above the note it belongs to.
            owner.Topmost = on;
            save.topmost = on;
            Topmost = on;
        }
        void End() { 
            
            if(imgw != null)
            {
                imgw.Save();
            }
        
        }



        private void button_Click(object sender, RoutedEventArgs e)
        {
            ConfigWindow w = new ConfigWindow(config);
            w.Owner = owner;
            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            w.Topmost = owner.Topmost;
            // Closing first runs End, which saves the image window, before the modal ConfigWindow
            // blocks.
            Close();//閉じる

            w.ShowDialog();

        }

        private void button_Copy_Click(object sender, RoutedEventArgs e)
        {
            // Closing first saves the image window; only then does the application exit.
            Close();
            config.ApplicationExit();
        }
    }
}
