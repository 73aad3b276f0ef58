/*
 * Opens a window of the type named in a TransitionAsDialogMessage as a modal dialog, then runs the
 * message's callback command. The window is owned by the window that holds the associated element.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Markup;
using DAction360D.Common.Messages;

namespace DAction360D.Common.Actions
{
    [ContentProperty("Message")]
    internal class TransitionAsDialogAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(TransitionAsDialogMessage), typeof(TransitionAsDialogAction), new PropertyMetadata());

        public TransitionAsDialogMessage Message
        {
            get { return (TransitionAsDialogMessage)this.GetValue(MessageProperty); }
            set { this.SetValue(MessageProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            var message = parameter as TransitionAsDialogMessage;
            if (this.Message != null) { message = this.Message; }
            if (message != null)
            {
                // The type must derive from Window, otherwise the action silently does nothing.
                if (message.WindowType == null || !message.WindowType.IsSubclassOf(typeof(Window)))
                { return; }

                // GetConstructor with Type.EmptyTypes finds only a public parameterless
                // constructor, and a window type without one is ignored.
                System.Reflection.ConstructorInfo info = message.WindowType.GetConstructor(Type.EmptyTypes);
                if (info == null)
                { return; }

                Window dialog = (Window)info.Invoke(null);
                dialog.Owner = Window.GetWindow(this.AssociatedObject);
                // ShowDialog blocks until the dialog closes, so the callback below sees the
                // dialog's finished work.
                dialog.ShowDialog();
                if (message.CallbackCommand != null)
                {
                    // The command receives the trigger's original parameter, not the message,
                    // which may be null when Message was set on the action.
                    message.CallbackCommand.Execute(parameter);
                }
            }
        }
    }
}
