using System;
using System.Windows;
using System.Windows.Input;

namespace DAction360D.Common.Messages
{
    /// <summary>
    /// Names the window TransitionAsDialogAction opens and the command run after it closes. A
    /// Freezable, so that the command can be bound in XAML.
    /// </summary>
    class TransitionAsDialogMessage : Freezable
    {
        public static readonly DependencyProperty CallbackCommandProperty =
            DependencyProperty.Register("CallbackCommand", typeof(ICommand), typeof(TransitionAsDialogMessage), new PropertyMetadata());

        public ICommand CallbackCommand
        {
            get { return (ICommand)GetValue(CallbackCommandProperty); }
            set { SetValue(CallbackCommandProperty, value); }
        }

        public Type WindowType { get; set; }

        protected override Freezable CreateInstanceCore()
        {
            return new TransitionAsDialogMessage();
        }
    }
}
