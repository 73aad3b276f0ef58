// Replacement for the Blend SDK's System.Windows.Interactivity, which no registry here serves:
// only the members this program uses. An action is a Freezable, so that bindings inside it (and
// inside the messages it holds) resolve the DataContext of the element it is attached to.
using System.Collections.Specialized;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Something a trigger does when it fires.
    /// </summary>
    public abstract class TriggerAction : Freezable
    {
        /// <summary>The element the trigger holding this action is attached to.</summary>
        protected DependencyObject AssociatedObjectCore { get; private set; }

        protected abstract void Invoke(object parameter);

        internal void CallInvoke(DependencyObject associatedObject, object parameter)
        {
            AssociatedObjectCore = associatedObject;
            Invoke(parameter);
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>
    /// An action that works on an element of type T.
    /// </summary>
    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected T AssociatedObject => AssociatedObjectCore as T;
    }

    public class TriggerActionCollection : FreezableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }
    }

    /// <summary>
    /// Fires its actions; what makes it fire is up to the subclass.
    /// </summary>
    [ContentProperty("Actions")]
    public abstract class TriggerBase : Freezable
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey =
            DependencyProperty.RegisterReadOnly("Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata());

        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        protected TriggerBase()
        {
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

        public DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = associatedObject;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in Actions)
            {
                action.CallInvoke(AssociatedObject, parameter);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public class TriggerCollection : FreezableCollection<TriggerBase>
    {
        private DependencyObject _associatedObject;

        internal TriggerCollection(DependencyObject associatedObject)
        {
            _associatedObject = associatedObject;
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (TriggerBase trigger in e.OldItems) trigger.Detach();
            }
            if (e.NewItems != null)
            {
                foreach (TriggerBase trigger in e.NewItems) trigger.Attach(_associatedObject);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection(null);
        }
    }

    /// <summary>
    /// Holds the triggers of an element: &lt;i:Interaction.Triggers&gt; in XAML.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata());

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }
}
