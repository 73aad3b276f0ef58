/*
 * Closes the window that contains the associated element when triggered.
 */
using System.Windows.Interactivity;

namespace DAction360D.Common.Actions
{
    internal class WindowCloseAction : TriggerAction<System.Windows.FrameworkElement>
    {
        protected override void Invoke(object parameter)
        {
            System.Windows.Window.GetWindow(this.AssociatedObject).Close();
        }
    }
}
