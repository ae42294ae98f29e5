/*
 * A popup opened at the mouse for picking a sort key, kept in static state read through Selected.
 * The callback given to Show runs once a key is picked; losing focus without a pick sets the
 * selection to null and closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BlueStickyNote {
	/// <summary>
	/// TodoSortSubWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class TodoSortSubWindow : Window {
		public enum SortType {
			START,
			END,
			PRIORITY,
			WORKTIME,
			TYPE,
			STATE,
		}
		
		private static Action runWhenEnd;
		private static SortType? selectedType;
		
		public static TodoSortSubWindow Show( Window owner, Action runWhenEnd ) {
			TodoSortSubWindow.runWhenEnd = runWhenEnd;
			System.Windows.Point p = System.Windows.Input.Mouse.GetPosition( owner );
			// The 5-pixel offset puts the cursor just inside the popup's top-left corner.
			TodoSortSubWindow ownd = new TodoSortSubWindow() { Top = owner.Top + p.Y - 5, Left = owner.Left + p.X - 5 };
			ownd.Show();
			return ownd;
		}
		
		public TodoSortSubWindow() {
			InitializeComponent();
			button.Click += ( o,e ) => Click( 0 );
			button_Copy.Click += ( o,e ) => Click( 1 );
			button_Copy1.Click += ( o,e ) => Click( 2 );
			button_Copy2.Click += ( o,e ) => Click( 3 );
			button_Copy3.Click += ( o,e ) => Click( 4 );
			button_Copy4.Click += ( o,e ) => Click( 5 );
			this.Deactivated += (o,e) => {
				if( !closenow ) {
					selectedType = null;
					Close();
				}
			};
		}

		private bool closenow = false;
		
		public static SortType? Selected() {
			return selectedType;
		}
		
		private void Click( int i ) {
			Click( ( SortType ) i );
		}
		
		private void Click( SortType t ) {
			// Set before Close so a Deactivated raised while closing does not wipe the pick; the
			// callback runs before Close, so Selected already returns t inside it.
			closenow = true;
			selectedType = t;
			runWhenEnd();
			Close();
		}
	}
}
