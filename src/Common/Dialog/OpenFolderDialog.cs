using System;
using System.Windows.Forms;

namespace DAction360D.Common.Dialog
{
    /// <summary>
    /// Folder picker. WPF has none, so this wraps the Windows Forms one, rooted at the Desktop or
    /// My Computer as the Display menu sets it.
    /// </summary>
    class OpenFolderDialog
    {
        public string Description { get; set; }

        public bool ShowNewFolderButton { get; set; }

        public string SelectedPath { get; private set; }

        public bool? ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = Description;
                dialog.ShowNewFolderButton = ShowNewFolderButton;
                dialog.RootFolder = UserSettings.GetRootFolderShowFlg() == (int)DisplayRootFolder.MYCOMPUTER ?
                    Environment.SpecialFolder.MyComputer : Environment.SpecialFolder.Desktop;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
