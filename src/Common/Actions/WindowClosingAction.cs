/*
 * Handles a window's Closing event by asking the user to confirm. When closing is disabled it
 * shows a notice and cancels. If the user confirms, it disposes the window's DataContext when that
 * is IDisposable. Title and Message supply the message-box caption and text. The action must be
 * attached to an EventTrigger for Closing, since it cancels through the event's CancelEventArgs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interactivity;

namespace DAction360D.Common.Actions
{
    class WindowClosingAction : TriggerAction<Window>
    {
        /// <summary>
        /// Defaults to true. When false, Invoke does nothing and the window closes with no prompt
        /// and no disposal.
        /// </summary>
        public static readonly DependencyProperty IsInquiryProperty =
            DependencyProperty.Register("IsInquiry", typeof(bool), typeof(WindowClosingAction), new UIPropertyMetadata { DefaultValue = true });

        /// <summary>
        /// When true, every close attempt is blocked after an informational message box, so the
        /// user cannot close the window while it is set.
        /// </summary>
        public static readonly DependencyProperty IsClosingDisabledProperty =
            DependencyProperty.Register("IsClosingDisabled", typeof(bool), typeof(WindowClosingAction), new UIPropertyMetadata { DefaultValue = false });

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(WindowClosingAction), new UIPropertyMetadata { DefaultValue = string.Empty });

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(WindowClosingAction), new UIPropertyMetadata { DefaultValue = string.Empty });

        public bool IsInquiry
        {
            get { return (bool)GetValue(IsInquiryProperty); }
            set { SetValue(IsInquiryProperty, value); }
        }

        public bool IsClosingDisabled
        {
            get { return (bool)GetValue(IsClosingDisabledProperty); }
            set { SetValue(IsClosingDisabledProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            var window = Window.GetWindow(this.AssociatedObject);
            if (this.IsInquiry)
            {
                // Cancel can only be set through CancelEventArgs, so any other event's parameter
                // is rejected with an exception.
                var args = parameter as CancelEventArgs;
                if (args == null)
                    throw new InvalidOperationException("WindowClosingAction can be used only when the Closing event is specified in EventTrigger.");

                if (this.IsClosingDisabled)
                {
                    // The same Title and Message texts are reused for the blocked-close notice and
                    // for the OK/Cancel confirmation.
                    MessageBox.Show(this.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    args.Cancel = true;
                    return;
                }

                // Only an explicit Cancel keeps the window open. Pressing OK, or closing the box
                // in any other way, lets the close go ahead.
                if (MessageBox.Show(this.Message, this.Title, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    args.Cancel = true;
                    return;
                }

                // The DataContext is disposed here, while the Closing event is still running, once
                // the user has confirmed.
                IDisposable disposable = window.DataContext as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }
    }
}
