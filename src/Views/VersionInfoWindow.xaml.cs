/*
 * Code-behind for a window that only loads its XAML and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace DAction360D.Views
{
    /// <summary>
    /// VersionInfoWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class VersionInfoWindow : Window
    {
        public VersionInfoWindow()
        {
            InitializeComponent();
        }
    }
}
