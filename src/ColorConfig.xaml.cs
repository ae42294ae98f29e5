/*
 * Window whose content comes entirely from its XAML; the code only initializes it.
 */
using System.Windows;

namespace BlueStickyNote {
    /// <summary>
    /// ColorConfig.xaml の相互作用ロジック
    /// </summary>
    public partial class ColorConfig : Window {
        public ColorConfig() {
            InitializeComponent();
        }
    }
}
