// Replacement for the Blend SDK's InvokeCommandAction (System.Windows.Interactivity is not served
// by any registry here): executes Command with CommandParameter when its trigger fires.
using System.Windows.Input;

namespace System.Windows.Interactivity
{
    public sealed class InvokeCommandAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata());

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(InvokeCommandAction), new PropertyMetadata());

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// As in the Blend SDK, the trigger's event args are ignored. Unlike the SDK, this stub
        /// runs the command even when there is no associated element, and it has no CommandName.
        /// </summary>
        protected override void Invoke(object parameter)
        {
            ICommand command = Command;
            if (command != null && command.CanExecute(CommandParameter))
            {
                command.Execute(CommandParameter);
            }
        }
    }
}
