// Stand-in for Windows Workflow Foundation 3's System.Workflow.ComponentModel: activities, their
// dependency properties and bindings. Only the members this project calls, plus Execute, by which
// the stand-in runs a workflow synchronously.
namespace System.Workflow.ComponentModel
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public sealed class DependencyProperty
    {
        private DependencyProperty(string name, Type propertyType)
        {
            Name = name;
            PropertyType = propertyType;
        }

        public string Name { get; private set; }

        public Type PropertyType { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType)
        {
            return new DependencyProperty(name, propertyType);
        }
    }

    /// <summary>Binds a property to the property named Path of the ancestor activity named Name.</summary>
    public class ActivityBind
    {
        public string Name { get; set; }

        public string Path { get; set; }

        internal object GetValue(Activity activity)
        {
            object source = Source(activity);
            return source.GetType().GetProperty(Path).GetValue(source, null);
        }

        internal void SetValue(Activity activity, object value)
        {
            object source = Source(activity);
            source.GetType().GetProperty(Path).SetValue(source, value, null);
        }

        private Activity Source(Activity activity)
        {
            while (activity != null && activity.Name != Name)
            {
                activity = activity.Parent;
            }
            if (activity == null)
            {
                throw new InvalidOperationException("No activity named " + Name + " holds the bound activity.");
            }
            return activity;
        }
    }

    public class Activity
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        private readonly Dictionary<DependencyProperty, ActivityBind> bindings = new Dictionary<DependencyProperty, ActivityBind>();

        public string Name { get; set; }

        public CompositeActivity Parent { get; internal set; }

        public object GetValue(DependencyProperty dependencyProperty)
        {
            ActivityBind bind;
            if (bindings.TryGetValue(dependencyProperty, out bind))
            {
                return bind.GetValue(this);
            }
            object value;
            if (values.TryGetValue(dependencyProperty, out value))
            {
                return value;
            }
            return dependencyProperty.PropertyType.IsValueType ? Activator.CreateInstance(dependencyProperty.PropertyType) : null;
        }

        public void SetValue(DependencyProperty dependencyProperty, object value)
        {
            ActivityBind bind;
            if (bindings.TryGetValue(dependencyProperty, out bind))
            {
                bind.SetValue(this, value);
            }
            else
            {
                values[dependencyProperty] = value;
            }
        }

        public void SetBinding(DependencyProperty dependencyProperty, ActivityBind bind)
        {
            bindings[dependencyProperty] = bind;
        }

        /// <summary>Runs the activity to its end; an exception ends the run and reaches the caller.</summary>
        protected internal virtual void Execute()
        {
        }
    }

    public class ActivityCollection : Collection<Activity>
    {
        private readonly CompositeActivity owner;

        internal ActivityCollection(CompositeActivity owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, Activity item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }
    }

    public class CompositeActivity : Activity
    {
        public CompositeActivity()
        {
            Activities = new ActivityCollection(this);
        }

        public ActivityCollection Activities { get; private set; }

        protected bool CanModifyActivities { get; set; }
    }

    /// <summary>Not run as a step: it holds what runs when a fault is handled.</summary>
    public sealed class FaultHandlersActivity : CompositeActivity
    {
    }

    /// <summary>Not run as a step: it holds what runs when the workflow is cancelled.</summary>
    public sealed class CancellationHandlerActivity : CompositeActivity
    {
    }
}
