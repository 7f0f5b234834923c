/*
 * Builds the main window from its markup and lets a button click show or collapse a slide panel.
 */
using System.Windows;

namespace NanoZoomer.NZLib.Example
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// SlideRL のパネルの表示・非表示を切り替える
        /// </summary>
        private void SlideButton_Click(object sender, RoutedEventArgs e)
        {
            // Collapsed frees the panel's layout space, and a Hidden panel also becomes Visible.
            slidePanel.Visibility = slidePanel.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
