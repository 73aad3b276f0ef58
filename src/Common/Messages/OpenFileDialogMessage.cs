using System.Windows;
using System.Windows.Input;

namespace DAction360D.Common.Messages
{
    /// <summary>
    /// Describes a file or folder picker for OpenFileDialogAction and carries the chosen path back
    /// to the callback. A Freezable, so that the callback can be bound in XAML.
    /// </summary>
    class OpenFileDialogMessage : Freezable
    {
        public static readonly DependencyProperty CallbackCommandProperty =
            DependencyProperty.Register("CallbackCommand", typeof(ICommand), typeof(OpenFileDialogMessage), new PropertyMetadata());

        public ICommand CallbackCommand
        {
            get { return (ICommand)GetValue(CallbackCommandProperty); }
            set { SetValue(CallbackCommandProperty, value); }
        }

        public string InitialDirectory { get; set; }

        public bool IsFolder { get; set; }

        public string Description { get; set; }

        public string Filter { get; set; }

        public string Title { get; set; }

        public string ResultPath { get; set; }

        /// <summary>
        /// Runs the callback with this message, so that it can read ResultPath.
        /// </summary>
        public void InvokeCallback()
        {
            CallbackCommand?.Execute(this);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new OpenFileDialogMessage();
        }
    }
}
