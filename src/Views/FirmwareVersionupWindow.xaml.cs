/*
 * Shows the firmware update dialog; on closing it calls Cancel on its data context if that is a
 * FirmwareVersionupWindowViewModel, and otherwise does nothing.
 */
using System.Windows;

namespace DAction360D.Views {
    /// <summary>
    /// ファームウェアアップデートダイアログ
    /// </summary>
    public partial class FirmwareVersionupWindow : Window {
        public FirmwareVersionupWindow() {
            // Builds the controls declared in this window's XAML.
            InitializeComponent();
        }

        /// <summary>
        /// ウィンドウ終了イベント
        /// </summary>
        /// <param name="sender">イベント発火元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            (this.DataContext as ViewModels.FirmwareVersionupWindowViewModel)?.Cancel();
        }
    }
}
