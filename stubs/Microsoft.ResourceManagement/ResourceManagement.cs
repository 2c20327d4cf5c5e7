// Stand-in for the FIM Service (Microsoft.ResourceManagement.dll): an in-memory store of resources,
// their object types' attribute schemas and requests, and the workflow activities that read them.
// Only the members the activity library calls, plus the store, through which a host or a test
// plays the FIM Service.
namespace Microsoft.ResourceManagement.WebServices.WSResourceManagement
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public enum OperationType { Create, Modify, Delete }

    public enum UpdateMode { Modify, Insert, Remove }

    public class ResourcePropertyInfo
    {
        public ResourcePropertyInfo(string name, string type, int minOccurs, int maxOccurs)
        {
            Name = name;
            Type = type;
            MinOccurs = minOccurs;
            MaxOccurs = maxOccurs;
        }

        public string Name { get; private set; }

        public string Type { get; private set; }

        public int MinOccurs { get; private set; }

        /// <summary>1 for a single-valued attribute; a multi-valued attribute's values are an array.</summary>
        public int MaxOccurs { get; private set; }
    }

    /// <summary>The FIM Service's data: resources and requests by ObjectID, schemas by object type.</summary>
    public static class ResourceStore
    {
        public static readonly Dictionary<string, Dictionary<string, ResourcePropertyInfo>> Schemas = new Dictionary<string, Dictionary<string, ResourcePropertyInfo>>();
        public static readonly Dictionary<Guid, ResourceType> Resources = new Dictionary<Guid, ResourceType>();
        public static readonly Dictionary<Guid, RequestType> Requests = new Dictionary<Guid, RequestType>();
    }

    public class ResourceType
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public ResourceType(string objectType)
        {
            ObjectType = objectType;
            ObjectID = Guid.NewGuid();
        }

        public Guid ObjectID { get; set; }

        public string ObjectType { get; private set; }

        /// <summary>The attribute schema of the resource's object type.</summary>
        public Dictionary<string, ResourcePropertyInfo> ResourceProperties
        {
            get
            {
                Dictionary<string, ResourcePropertyInfo> schema;
                return ResourceStore.Schemas.TryGetValue(ObjectType, out schema) ? schema : new Dictionary<string, ResourcePropertyInfo>();
            }
        }

        /// <summary>An attribute's value, null when it has none.</summary>
        public object this[string attributeName]
        {
            get
            {
                object value;
                return values.TryGetValue(attributeName, out value) ? value : null;
            }
            set
            {
                values[attributeName] = value;
            }
        }
    }

    public class CreateRequestParameter
    {
        public CreateRequestParameter(string propertyName, object value)
        {
            PropertyName = propertyName;
            Value = value;
        }

        public string PropertyName { get; private set; }

        public object Value { get; private set; }
    }

    public class UpdateRequestParameter : CreateRequestParameter
    {
        public UpdateRequestParameter(string propertyName, UpdateMode mode, object value) : base(propertyName, value)
        {
            Mode = mode;
        }

        public UpdateMode Mode { get; private set; }
    }

    public class RequestType
    {
        public RequestType()
        {
            ObjectID = Guid.NewGuid();
            CreatedTime = DateTime.Now;
            RequestParameters = new List<CreateRequestParameter>();
        }

        public Guid ObjectID { get; set; }

        public OperationType Operation { get; set; }

        public Guid Creator { get; set; }

        public Guid Target { get; set; }

        public string TargetObjectType { get; set; }

        public DateTime CreatedTime { get; set; }

        public List<CreateRequestParameter> RequestParameters { get; private set; }

        public ReadOnlyCollection<T> ParseParameters<T>() where T : CreateRequestParameter
        {
            return RequestParameters.OfType<T>().ToList().AsReadOnly();
        }
    }
}

namespace Microsoft.ResourceManagement.Workflow.Activities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Workflow.Activities;
    using System.Workflow.ComponentModel;
    using Microsoft.ResourceManagement.WebServices.WSResourceManagement;

    public class SequentialWorkflow : SequentialWorkflowActivity
    {
        public SequentialWorkflow()
        {
            WorkflowDictionary = new Dictionary<string, object>();
        }

        public Guid ActorId { get; set; }

        public Guid TargetId { get; set; }

        public Guid RequestId { get; set; }

        public Dictionary<string, object> WorkflowDictionary { get; private set; }

        public static bool TryGetContainingWorkflow(Activity activity, out SequentialWorkflow workflow)
        {
            while (activity != null && !(activity is SequentialWorkflow))
            {
                activity = activity.Parent;
            }
            workflow = (SequentialWorkflow)activity;
            return workflow != null;
        }
    }

    /// <summary>Loads the request that started the containing workflow.</summary>
    public class CurrentRequestActivity : Activity
    {
        public static DependencyProperty CurrentRequestProperty = DependencyProperty.Register("CurrentRequest", typeof(RequestType), typeof(CurrentRequestActivity));

        public RequestType CurrentRequest
        {
            get { return (RequestType)GetValue(CurrentRequestProperty); }
            set { SetValue(CurrentRequestProperty, value); }
        }

        protected override void Execute()
        {
            SequentialWorkflow workflow;
            SequentialWorkflow.TryGetContainingWorkflow(this, out workflow);
            CurrentRequest = ResourceStore.Requests[workflow.RequestId];
        }
    }

    /// <summary>Reads the selected attributes of a stored resource.</summary>
    public class ReadResourceActivity : Activity
    {
        public static DependencyProperty ActorIdProperty = DependencyProperty.Register("ActorId", typeof(Guid), typeof(ReadResourceActivity));
        public static DependencyProperty ResourceProperty = DependencyProperty.Register("Resource", typeof(ResourceType), typeof(ReadResourceActivity));
        public static DependencyProperty ResourceIdProperty = DependencyProperty.Register("ResourceId", typeof(Guid), typeof(ReadResourceActivity));
        public static DependencyProperty SelectionAttributesProperty = DependencyProperty.Register("SelectionAttributes", typeof(string[]), typeof(ReadResourceActivity));

        public ResourceType Resource
        {
            get { return (ResourceType)GetValue(ResourceProperty); }
            set { SetValue(ResourceProperty, value); }
        }

        protected override void Execute()
        {
            // The actor is never checked: the resource is copied straight from the store with only
            // the selected attributes, whereas the FIM Service reads on the actor's behalf and
            // under the actor's permissions.
            ResourceType stored = ResourceStore.Resources[(Guid)GetValue(ResourceIdProperty)];
            var resource = new ResourceType(stored.ObjectType) { ObjectID = stored.ObjectID };
            foreach (string attributeName in (string[])GetValue(SelectionAttributesProperty))
            {
                resource[attributeName] = stored[attributeName];
            }
            Resource = resource;
        }
    }

    /// <summary>Applies Modify, Insert and Remove parameters to a stored resource.</summary>
    public class UpdateResourceActivity : Activity
    {
        public static DependencyProperty ActorIdProperty = DependencyProperty.Register("ActorId", typeof(Guid), typeof(UpdateResourceActivity));
        public static DependencyProperty ResourceIdProperty = DependencyProperty.Register("ResourceId", typeof(Guid), typeof(UpdateResourceActivity));
        public static DependencyProperty UpdateParametersProperty = DependencyProperty.Register("UpdateParameters", typeof(UpdateRequestParameter[]), typeof(UpdateResourceActivity));

        /// <summary>
        /// ApplyAuthorizationPolicy is never read and Execute writes the changes into the store
        /// directly; in the FIM Service, setting it makes the update a request that management
        /// policy rules evaluate.
        /// </summary>
        public bool ApplyAuthorizationPolicy { get; set; }

        protected override void Execute()
        {
            ResourceType stored = ResourceStore.Resources[(Guid)GetValue(ResourceIdProperty)];
            foreach (UpdateRequestParameter parameter in (UpdateRequestParameter[])GetValue(UpdateParametersProperty))
            {
                string name = parameter.PropertyName;
                List<object> values = stored[name] is Array ? ((Array)stored[name]).Cast<object>().ToList() : new List<object>();
                switch (parameter.Mode)
                {
                    case UpdateMode.Modify:
                        stored[name] = parameter.Value;
                        break;
                    case UpdateMode.Insert:
                        values.Add(parameter.Value);
                        stored[name] = values.ToArray();
                        break;
                    case UpdateMode.Remove:
                        values.Remove(parameter.Value);
                        stored[name] = values.ToArray();
                        break;
                }
            }
        }
    }
}
