using System;
using DAction360D.Models.DataBase;

namespace DAction360D.ViewModels
{
    /// <summary>
    /// The file of the list row or group header that was selected.
    /// </summary>
    class ListBoxItemChangeEventArgs : EventArgs
    {
        public FileData data;
    }
}
