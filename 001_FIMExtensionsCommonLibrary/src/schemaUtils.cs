/*
<Configuration version="1.0.0.0">
<References>
<Reference type="MSPrivate">Microsoft.MetadirectoryServicesEx.dll</Reference>
</References>
</Configuration>
*/
namespace FIM.Extensions.Common.Library
{
    using System;

    using Microsoft.MetadirectoryServices;

    /// <summary>
    /// Builds one MetadirectoryServices schema type from a hashtable description.
    /// </summary>
    public class schemaUtils
    {
        /// <summary>
        /// Expects the key "objtype" holding the type name and the key "attributes" holding an
        /// object array of strings such as "name=mail,type=string,multivalue=true"; it builds one
        /// SchemaType from them and appends it to the schema passed in.
        /// </summary>
        public void AddToSchemaFromHashTable(System.Collections.Hashtable hashtable, ref Schema schema)
        {
            string ObjType = null;
            object[] values = null;

            // Top-level keys are matched case-insensitively and other keys are ignored; if two
            // keys differ only by case, the one enumerated last wins.
            foreach (string key in hashtable.Keys)
            {

                switch (key.ToLower())
                {
                    case "objtype":
                        ObjType = hashtable[key].ToString();
                        break;
                    case "attributes":
                        // The value must be an object array, otherwise the cast throws
                        // InvalidCastException; if the key is absent, values stays null and the
                        // foreach below throws.
                        values = (System.Object[])hashtable[key];
                        break;
                    default:
                        break;
                }
            }


            // ObjType is null here when no "objtype" key was present.
            SchemaType newType = SchemaType.Create(ObjType, false); // add new schema type
            foreach (object o in values)
            {
                string attributeName = null;
                string dataType = null;
                bool isAnchor = false;
                bool isMultiValue = false;
                // Worked example: "name=mail,type=string,multivalue=true" gives attributeName
                // "mail", dataType "string", isAnchor false and isMultiValue true, which yields a
                // multivalued string attribute.
                string[] splitted = o.ToString().Split(',');
                foreach (string temp in splitted)
                {
                    // Sub-keys are case-sensitive and not trimmed, so "Name=x" or " type=x" fall
                    // to default and are ignored; a piece that is exactly "name" with no '='
                    // throws IndexOutOfRangeException on [1].
                    switch (temp.Split('=')[0])
                    {
                        case "name":
                            attributeName = temp.Split('=')[1];
                            break;
                        case "type":
                            dataType = temp.Split('=')[1];
                            break;
                        case "anchor":
                            // Convert.ToBoolean accepts "true" or "false" in any case and throws
                            // FormatException for other text.
                            isAnchor = Convert.ToBoolean(temp.Split('=')[1]);
                            break;
                        case "multivalue":
                            isMultiValue = Convert.ToBoolean(temp.Split('=')[1]);
                            break;
                        default:
                            break;
                    }
                }
                // An entry without "type" throws here.
                switch (dataType.ToLower())
                {
                    case "string":
                        // An anchor is always created single-valued, so multivalue is ignored when
                        // anchor is true.
                        if (isAnchor)
                        {
                            newType.Attributes.Add(SchemaAttribute.CreateAnchorAttribute(attributeName, Microsoft.MetadirectoryServices.AttributeType.String));
                        }
                        else
                            newType.Attributes.Add(isMultiValue ? SchemaAttribute.CreateMultiValuedAttribute(attributeName, Microsoft.MetadirectoryServices.AttributeType.String) : SchemaAttribute.CreateSingleValuedAttribute(attributeName, Microsoft.MetadirectoryServices.AttributeType.String));
                        break;
                    case "integer":
                        if (isAnchor)
                        {
                            newType.Attributes.Add(SchemaAttribute.CreateAnchorAttribute(attributeName, Microsoft.MetadirectoryServices.AttributeType.Integer));
                        }
                        else
                            newType.Attributes.Add(isMultiValue ? SchemaAttribute.CreateMultiValuedAttribute(attributeName, Microsoft.MetadirectoryServices.AttributeType.Integer) : SchemaAttribute.CreateSingleValuedAttribute(attributeName, Microsoft.MetadirectoryServices.AttributeType.Integer));
                        break;
                    // The anchor flag is not read for references.
                    case "reference":
                        // reference attributes cannot be anchors
                        newType.Attributes.Add(isMultiValue ? SchemaAttribute.CreateMultiValuedAttribute(attributeName, Microsoft.MetadirectoryServices.AttributeType.Reference) : SchemaAttribute.CreateSingleValuedAttribute(attributeName, Microsoft.MetadirectoryServices.AttributeType.Reference));
                        break;
                    case "binary":
                        if (isAnchor)
                        {
                            newType.Attributes.Add(SchemaAttribute.CreateAnchorAttribute(attributeName, Microsoft.MetadirectoryServices.AttributeType.Binary));
                        }
                        else
                            newType.Attributes.Add(isMultiValue ? SchemaAttribute.CreateMultiValuedAttribute(attributeName, Microsoft.MetadirectoryServices.AttributeType.Binary) : SchemaAttribute.CreateSingleValuedAttribute(attributeName, Microsoft.MetadirectoryServices.AttributeType.Binary));
                        break;
                    case "boolean":
                        if (isAnchor)
                        {
                            newType.Attributes.Add(SchemaAttribute.CreateAnchorAttribute(attributeName, Microsoft.MetadirectoryServices.AttributeType.Boolean));
                        }
                        else
                            newType.Attributes.Add(isMultiValue ? SchemaAttribute.CreateMultiValuedAttribute(attributeName, Microsoft.MetadirectoryServices.AttributeType.Boolean) : SchemaAttribute.CreateSingleValuedAttribute(attributeName, Microsoft.MetadirectoryServices.AttributeType.Boolean));
                        break;
                    // An unrecognised type name skips the attribute silently, so it is missing
                    // from the schema without an error.
                    default:
                        break;
                }
            }

            // The type is added only after all attributes are built, so an exception earlier
            // leaves the schema unchanged.
            schema.Types.Add(newType);
        }
    }
}
