// Stand-in for the FIM Synchronization Service's Microsoft.MetadirectoryServices API
// (Microsoft.MetadirectoryServicesEx.dll): only the members FIM.Extensions.Common.Library calls,
// plus the constructors a caller needs to play the Synchronization Service.
namespace Microsoft.MetadirectoryServices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public enum ObjectModificationType { Unconfigured, None, Add, Replace, Update, Delete }

    public enum ValueModificationType { Unconfigured, Add, Delete }

    public enum AttributeType { Undefined, String, Integer, Reference, Binary, Boolean }

    public class ValueChange
    {
        public ValueChange(object value, ValueModificationType modificationType)
        {
            Value = value;
            ModificationType = modificationType;
        }

        public object Value { get; private set; }

        public ValueModificationType ModificationType { get; private set; }
    }

    public class AttributeChange
    {
        public AttributeChange(string name, IList<ValueChange> valueChanges)
        {
            Name = name;
            ValueChanges = valueChanges;
        }

        public string Name { get; private set; }

        public IList<ValueChange> ValueChanges { get; private set; }
    }

    public class CSEntryChange
    {
        public CSEntryChange()
        {
            AttributeChanges = new List<AttributeChange>();
        }

        public string DN { get; set; }

        public ObjectModificationType ObjectModificationType { get; set; }

        public IList<AttributeChange> AttributeChanges { get; private set; }

        /// <summary>The names of the attributes that AttributeChanges holds.</summary>
        public IList<string> ChangedAttributeNames
        {
            get { return AttributeChanges.Select(change => change.Name).ToList(); }
        }
    }

    public class UnexpectedDataException : Exception
    {
        public UnexpectedDataException() : base("Unexpected data.") { }
    }

    public class SchemaAttribute
    {
        private SchemaAttribute(string name, AttributeType dataType, bool isMultiValued, bool isAnchor)
        {
            Name = name;
            DataType = dataType;
            IsMultiValued = isMultiValued;
            IsAnchor = isAnchor;
        }

        public string Name { get; private set; }

        public AttributeType DataType { get; private set; }

        public bool IsMultiValued { get; private set; }

        public bool IsAnchor { get; private set; }

        public static SchemaAttribute CreateAnchorAttribute(string name, AttributeType dataType) { return new SchemaAttribute(name, dataType, false, true); }

        public static SchemaAttribute CreateSingleValuedAttribute(string name, AttributeType dataType) { return new SchemaAttribute(name, dataType, false, false); }

        public static SchemaAttribute CreateMultiValuedAttribute(string name, AttributeType dataType) { return new SchemaAttribute(name, dataType, true, false); }
    }

    public class SchemaType
    {
        private SchemaType(string name)
        {
            Name = name;
            Attributes = new List<SchemaAttribute>();
        }

        public string Name { get; private set; }

        public IList<SchemaAttribute> Attributes { get; private set; }

        /// <summary>
        /// The locked argument is ignored and the type keeps no such flag; the real
        /// SchemaType.Create records it as whether the type's attribute list may be changed.
        /// </summary>
        public static SchemaType Create(string name, bool locked) { return new SchemaType(name); }
    }

    public class Schema
    {
        public Schema()
        {
            Types = new List<SchemaType>();
        }

        public IList<SchemaType> Types { get; private set; }
    }

    public static class Utils
    {
        /// <summary>
        /// The Synchronization Service's Extensions folder: the FIM_EXTENSIONS_DIRECTORY environment
        /// variable, else the current directory.
        /// </summary>
        public static string ExtensionsDirectory
        {
            get { return Environment.GetEnvironmentVariable("FIM_EXTENSIONS_DIRECTORY") ?? Environment.CurrentDirectory; }
        }
    }
}
