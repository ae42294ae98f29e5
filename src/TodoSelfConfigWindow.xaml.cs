using System.Windows;
using System.Windows.Controls;

namespace BlueStickyNote {
	/// <summary>
	/// TodoSelfConfigWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class TodoSelfConfigWindow : Window {
		private readonly Window owner;
		private readonly Config config;
		private readonly SaveDataOfNote save;
		private readonly TodoWindow todow;
		private readonly ImageWindow imgw;

		public TodoSelfConfigWindow( Window owner, Config config, SaveDataOfNote save, TodoWindow todow, ImageWindow imgw ) {
			InitializeComponent();
			this.owner = owner;
			this.config = config;
			this.save = save;
			this.todow = todow;
			this.imgw = imgw;
			this.Topmost = owner.Topmost;
			this.Closing += (o,e)=>End();
			Init();
			InitValue();
		}
		
		private void Init() {
			checkBox_topmost.Checked += (o,e)=>SetTopmost( true );
			checkBox_topmost.Unchecked += (o,e)=>SetTopmost( false );
			MainWindow.SetToolTipStyleEnableHideFlag( this.Resources, this );
		}
		
		private void InitValue() {
			// Runs after Init, so when the saved flag is true the Checked handler fires and also
			// applies topmost to the owner and this window.
			checkBox_topmost.IsChecked = save.topmost;
		}
		
		private void SetTopmost( bool on ) {
			owner.Topmost = on;
			save.topmost = on;
			this.Topmost = on;
		}
		
		private void End() {
			if( todow != null ) {
				todow.Save();
			}
			else if( imgw != null ) {
				imgw.Save();
			}
		}
		
		private void button_Click( object sender, RoutedEventArgs e ) {
			ConfigWindow w = new ConfigWindow( config );
			w.Owner = owner;
			w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			w.Topmost = owner.Topmost;
			Close();
			w.ShowDialog();
		}
		
		private void button_Copy_Click( object sender, RoutedEventArgs e ) {
			Close();
			config.ApplicationExit();
		}

		private void comboBox_sound_Loaded( object sender, RoutedEventArgs e ) {
			ComboBox cb = ( ComboBox ) sender;
			Config.MakeComboBoxOfAlarm( cb, save.todo_alarmFileName, comboBox_sound_SelectionChanged );
			ConfigWindow.SetTestListeningToComboBox( cb );
		}

		private void comboBox_sound_SelectionChanged( object sender, SelectionChangedEventArgs e ) {
			ComboBox cb = ( ComboBox ) sender;
			save.todo_alarmFileName = ( string ) cb.SelectedItem;
		}
	}
}
