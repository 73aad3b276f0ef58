using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace DAction360D.ViewModels
{
    /// <summary>
    /// Base of the view models: change notification, the window that shows the model, and message
    /// boxes over it.
    /// </summary>
    class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The model sees its own change first, then the bindings do.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            var e = new PropertyChangedEventArgs(propertyName);
            OnPropertyChanged(this, e);
            PropertyChanged?.Invoke(this, e);
        }

        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The open window of type T whose DataContext is this model, or null.
        /// </summary>
        public T GetWindow<T>() where T : Window
        {
            return Application.Current?.Windows.OfType<T>().FirstOrDefault(w => w.DataContext == this);
        }

        protected void ShowInformationDialog(string title, string message, MessageBoxImage image)
        {
            Window owner = GetWindow<Window>();
            if (owner != null)
            {
                MessageBox.Show(owner, message, title, MessageBoxButton.OK, image);
            }
            else
            {
                MessageBox.Show(message, title, MessageBoxButton.OK, image);
            }
        }

        public virtual void Dispose()
        {
        }
    }
}
