/*
 * Window whose only code tells its view model to cancel when the window closes.
 */
using DAction360D.Common;
using System.Windows;
using System.Windows.Controls;

namespace DAction360D.Views
{
    /// <summary>
    /// VersionupWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class VersionupWindow : Window
    {
        public VersionupWindow()
        {
            InitializeComponent();
        }

        //ウィンドウが閉じられた時
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Any close, by the user or by code, calls Cancel when the DataContext is a
            // VersionupWindowViewModel; the close itself is never blocked.
            var viewModel = DataContext as ViewModels.VersionupWindowViewModel;
            viewModel?.Cancel();
        }
    }
}
