/*
 * Shows a file or folder picker when its trigger fires, driven by an OpenFileDialogMessage. The
 * message carries the settings in and the chosen path back out. The message set on the action wins
 * over the trigger's parameter. After the dialog closes, the path goes into ResultPath and the
 * message's callback runs.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Markup;
using DAction360D.Common.Dialog;
using DAction360D.Common.Messages;
using Microsoft.Win32;

namespace DAction360D.Common.Actions
{
    /// <summary>
    /// Child content in XAML is assigned to Message, so the message can be declared inline inside
    /// the action.
    /// </summary>
    [ContentProperty("Message")]
    class OpenFileDialogAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(OpenFileDialogMessage), typeof(OpenFileDialogAction), new PropertyMetadata());

        public OpenFileDialogMessage Message
        {
            get { return (OpenFileDialogMessage)this.GetValue(MessageProperty); }
            set { this.SetValue(MessageProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            var message = parameter as OpenFileDialogMessage;
            // A bound or inline Message replaces whatever the trigger passed, so the parameter
            // only matters when Message is null.
            if (this.Message != null) { message = this.Message; }
            if (message != null)
            {
                string initialDirectory = message.InitialDirectory;
                // A null or empty InitialDirectory falls back to the user's Personal (Documents)
                // folder.
                if (string.IsNullOrEmpty(initialDirectory)) { initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal); }

                if (message.IsFolder)
                {
                    var dialog = new OpenFolderDialog
                    {
                        Description = message.Description,
                        ShowNewFolderButton = false
                    };
                    // ShowDialog returns a nullable bool, so both Cancel (false) and null leave
                    // ResultPath null.
                    message.ResultPath = (dialog.ShowDialog() == true) ? dialog.SelectedPath : null;
                }
                else
                {
                    var dialog = new OpenFileDialog
                    {
                        InitialDirectory = initialDirectory,
                        Filter = message.Filter,
                        Title = message.Title
                    };
                    message.ResultPath = (dialog.ShowDialog() == true) ? dialog.FileName : null;
                }
                // The callback runs whether or not a path was chosen, so it has to treat a null
                // ResultPath as a cancelled pick.
                message.InvokeCallback();
            }
        }
    }
}
