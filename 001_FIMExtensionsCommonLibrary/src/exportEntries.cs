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
	using System.Collections;

	using Microsoft.MetadirectoryServices;

    /// <summary>
    /// Holds one method that copies a CSEntryChange into the ref strings and hashtables its caller
    /// supplies.
    /// </summary>
    public class exportEntries
    {

        /// <summary>
        /// All three hashtables must be non-null and must not already hold the attribute names
        /// involved, because Hashtable.Add throws ArgumentException on a duplicate key, so reusing
        /// the same tables for a second entry fails.
        /// </summary>
        public void UpdateExportHashTables(CSEntryChange cs, ref String ModificationType, ref string dn, ref System.Collections.Hashtable ChangedAttributes, ref System.Collections.Hashtable AddAttributeValues, ref System.Collections.Hashtable RemovedAttributeValues)
        {
            // set ModificationType and DN         
            ModificationType = cs.ObjectModificationType.ToString();
            dn = cs.DN;

            // fill up list of changed attributes
            foreach (String attribute in cs.ChangedAttributeNames)
            {
                // Every changed attribute maps to the object-level modification type string, so
                // all attributes of one entry get the same value.
                ChangedAttributes.Add(attribute, ModificationType);
            }

            // fill up AddAttributeValues and RemovedAttributeValues
            foreach (AttributeChange attrChange in cs.AttributeChanges)
            {
                // A fresh pair of lists per attribute keeps one attribute's values from appearing
                // under another.
                ArrayList addAttrValues = new ArrayList();
                ArrayList removedAttrValues = new ArrayList();
                addAttrValues.Clear();
                removedAttrValues.Clear();

                foreach (ValueChange valChange in attrChange.ValueChanges)
                {
                    switch (valChange.ModificationType)
                    {
                        case ValueModificationType.Add: // Add operation
                            // Values are stored as ToString text, whatever their attribute type.
                            addAttrValues.Add(valChange.Value.ToString());
                            break;
                        case ValueModificationType.Delete: // Delete operation
                            removedAttrValues.Add(valChange.Value.ToString());
                            break;
                        default: // Unexpected
                            // This aborts the whole call and leaves the hashtables partly filled
                            // with the attributes handled so far.
                            throw new Microsoft.MetadirectoryServices.UnexpectedDataException();
                    }
                }
                // An attribute is listed only in the tables where it has values; for example, Add
                // "a" and Delete "b" give AddAttributeValues [a] and RemovedAttributeValues [b].
                if (addAttrValues.Count > 0)
                {
                    AddAttributeValues.Add(attrChange.Name, addAttrValues);
                }
                if (removedAttrValues.Count > 0)
                {
                    RemovedAttributeValues.Add(attrChange.Name, removedAttrValues);
                }
            }
        }
    }
}
