// Replacement for the Blend SDK's EventTrigger (System.Windows.Interactivity is not served by any
// registry here): fires its actions when the named event of the element, or of SourceObject when
// one is set (a view model, for instance), is raised. The event's args are the actions' parameter.
using System.Reflection;

namespace System.Windows.Interactivity
{
    public class EventTrigger : TriggerBase
    {
        public static readonly DependencyProperty EventNameProperty =
            DependencyProperty.Register("EventName", typeof(string), typeof(EventTrigger), new PropertyMetadata("Loaded", OnSourceChanged));

        public static readonly DependencyProperty SourceObjectProperty =
            DependencyProperty.Register("SourceObject", typeof(object), typeof(EventTrigger), new PropertyMetadata(null, OnSourceChanged));

        private object _source;
        private EventInfo _event;
        private Delegate _handler;

        public EventTrigger() { }

        public EventTrigger(string eventName)
        {
            EventName = eventName;
        }

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public object SourceObject
        {
            get { return GetValue(SourceObjectProperty); }
            set { SetValue(SourceObjectProperty, value); }
        }

        protected override void OnAttached()
        {
            Subscribe();
        }

        protected override void OnDetaching()
        {
            Unsubscribe();
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var trigger = (EventTrigger)d;
            if (trigger.AssociatedObject == null) { return; }
            trigger.Unsubscribe();
            trigger.Subscribe();
        }

        private void Subscribe()
        {
            // A SourceObject bound to a DataContext that is not set yet means no source for now.
            object source = ReadLocalValue(SourceObjectProperty) == DependencyProperty.UnsetValue ? AssociatedObject : SourceObject;
            if (source == null || string.IsNullOrEmpty(EventName)) { return; }

            EventInfo eventInfo = source.GetType().GetEvent(EventName);
            if (eventInfo == null)
            {
                throw new ArgumentException(string.Format("EventTrigger: {0} has no event {1}.", source.GetType().Name, EventName));
            }
            MethodInfo method = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            _handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, method);
            eventInfo.AddEventHandler(source, _handler);
            _source = source;
            _event = eventInfo;
        }

        private void Unsubscribe()
        {
            if (_source != null)
            {
                _event.RemoveEventHandler(_source, _handler);
            }
            _source = null;
            _event = null;
            _handler = null;
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            InvokeActions(eventArgs);
        }
    }
}
