using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace weldaVo.Work.Tools
{
    /// <summary>
    /// A value a form hands to its plug-ins.
    /// </summary>
    public abstract class WPropertyValue
    {
    }

    /// <summary>
    /// A text value.
    /// </summary>
    public class WStringProperty : WPropertyValue
    {
        public WStringProperty(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public override string ToString() => Value;
    }

    /// <summary>
    /// A JSON text (a profile, a selection), passed on as it is.
    /// </summary>
    public class WRawJsonProperty : WPropertyValue
    {
        public WRawJsonProperty(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public override string ToString() => Value;
    }

    /// <summary>
    /// A whole number.
    /// </summary>
    public class WIntegerProperty : WPropertyValue
    {
        public WIntegerProperty(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public override string ToString() => Value.ToString();
    }

    /// <summary>
    /// The names of the properties the forms hand to their plug-ins, each with the type of value it
    /// takes. A name is one object, so names compare by reference.
    /// </summary>
    public static class WPropertyName
    {
        public class PropertyNameBase
        {
            public PropertyNameBase(string name, Type valueType)
            {
                Name = name;
                ValueType = valueType;
            }

            public string Name { get; }

            /// <summary>
            /// The WPropertyValue class a value of this property has.
            /// </summary>
            public Type ValueType { get; }

            public override string ToString() => Name;
        }

        public static class OpenForm
        {
            public static readonly PropertyNameBase StartingLocation = new PropertyNameBase("OpenForm.StartingLocation", typeof(WStringProperty));
            public static readonly PropertyNameBase SelectedDocuments = new PropertyNameBase("OpenForm.SelectedDocuments", typeof(WRawJsonProperty));
            public static readonly PropertyNameBase SelectedDocumentsParentID = new PropertyNameBase("OpenForm.SelectedDocumentsParentID", typeof(WStringProperty));
            public static readonly PropertyNameBase SelectedAction = new PropertyNameBase("OpenForm.SelectedAction", typeof(WIntegerProperty));
        }

        public static class InsertAttachmentForm
        {
            public static readonly PropertyNameBase StartingLocation = new PropertyNameBase("InsertAttachmentForm.StartingLocation", typeof(WStringProperty));
            public static readonly PropertyNameBase SelectedDocuments = new PropertyNameBase("InsertAttachmentForm.SelectedDocuments", typeof(WRawJsonProperty));
            public static readonly PropertyNameBase SelectedDocumentsParentID = new PropertyNameBase("InsertAttachmentForm.SelectedDocumentsParentID", typeof(WStringProperty));
            public static readonly PropertyNameBase SelectedAction = new PropertyNameBase("InsertAttachmentForm.SelectedAction", typeof(WIntegerProperty));
        }

        public static class SaveForm
        {
            public static readonly PropertyNameBase FileName = new PropertyNameBase("SaveForm.FileName", typeof(WStringProperty));
            public static readonly PropertyNameBase OriginalDocumentID = new PropertyNameBase("SaveForm.OriginalDocumentID", typeof(WStringProperty));
            public static readonly PropertyNameBase StartingLocation = new PropertyNameBase("SaveForm.StartingLocation", typeof(WStringProperty));
            public static readonly PropertyNameBase StartingProfile = new PropertyNameBase("SaveForm.StartingProfile", typeof(WRawJsonProperty));
            public static readonly PropertyNameBase FolderType = new PropertyNameBase("SaveForm.FolderType", typeof(WStringProperty));
            public static readonly PropertyNameBase NewDocument = new PropertyNameBase("SaveForm.NewDocument", typeof(WRawJsonProperty));
            public static readonly PropertyNameBase SaveLocation = new PropertyNameBase("SaveForm.SaveLocation", typeof(WRawJsonProperty));
        }

        public static class NewVersionForm
        {
            public static readonly PropertyNameBase OriginalDocumentID = new PropertyNameBase("NewVersionForm.OriginalDocumentID", typeof(WStringProperty));
            public static readonly PropertyNameBase StartingProfile = new PropertyNameBase("NewVersionForm.StartingProfile", typeof(WRawJsonProperty));
            public static readonly PropertyNameBase NewVersionDocument = new PropertyNameBase("NewVersionForm.NewVersionDocument", typeof(WRawJsonProperty));
        }
    }

    /// <summary>
    /// The property names a set of one form event may hold; a set without a contract takes any.
    /// </summary>
    public abstract class WPropertySetContract
    {
        private readonly WPropertyName.PropertyNameBase[] _names;

        protected WPropertySetContract(params WPropertyName.PropertyNameBase[] names)
        {
            _names = names;
        }

        public bool IsAllowed(WPropertyName.PropertyNameBase name) => _names.Contains(name);

        public class OpenFormOnInitialize : WPropertySetContract
        {
            public OpenFormOnInitialize() : base(WPropertyName.OpenForm.StartingLocation)
            {
            }
        }

        public class OpenFormOnOK : WPropertySetContract
        {
            public OpenFormOnOK() : base(WPropertyName.OpenForm.SelectedDocuments,
                WPropertyName.OpenForm.SelectedDocumentsParentID, WPropertyName.OpenForm.SelectedAction)
            {
            }
        }

        public class InsertAttachmentFormOnInitialize : WPropertySetContract
        {
            public InsertAttachmentFormOnInitialize() : base(WPropertyName.InsertAttachmentForm.StartingLocation)
            {
            }
        }

        public class InsertAttachmentFormOnOK : WPropertySetContract
        {
            public InsertAttachmentFormOnOK() : base(WPropertyName.InsertAttachmentForm.SelectedDocuments,
                WPropertyName.InsertAttachmentForm.SelectedDocumentsParentID, WPropertyName.InsertAttachmentForm.SelectedAction)
            {
            }
        }

        public class SaveFormOnInitialize : WPropertySetContract
        {
            public SaveFormOnInitialize() : base(WPropertyName.SaveForm.FileName, WPropertyName.SaveForm.OriginalDocumentID,
                WPropertyName.SaveForm.StartingLocation, WPropertyName.SaveForm.StartingProfile, WPropertyName.SaveForm.FolderType)
            {
            }
        }

        public class SaveFormOnOK : WPropertySetContract
        {
            public SaveFormOnOK() : base(WPropertyName.SaveForm.FileName, WPropertyName.SaveForm.NewDocument,
                WPropertyName.SaveForm.SaveLocation)
            {
            }
        }
    }

    /// <summary>
    /// Named property values of a form event. A locked set refuses changes; the contract, when
    /// set, names the properties the set may hold.
    /// </summary>
    public class WPropertySet : IEnumerable<KeyValuePair<WPropertyName.PropertyNameBase, WPropertyValue>>
    {
        private readonly List<KeyValuePair<WPropertyName.PropertyNameBase, WPropertyValue>> _items =
            new List<KeyValuePair<WPropertyName.PropertyNameBase, WPropertyValue>>();

        private bool _locked;

        public WPropertySetContract Contract { get; set; }

        /// <summary>
        /// Sets the value of a property, replacing an earlier one. Throws when the set is locked,
        /// the contract does not name the property, or the value is not of the property's type.
        /// </summary>
        public void Add(WPropertyName.PropertyNameBase name, WPropertyValue value)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            if (_locked)
            {
                throw new InvalidOperationException($"the property set is locked, {name} cannot be set");
            }
            if (Contract != null && !Contract.IsAllowed(name))
            {
                throw new ArgumentException($"{name} is not a property of {Contract.GetType().Name}", nameof(name));
            }
            if (value != null && value.GetType() != name.ValueType)
            {
                throw new ArgumentException($"{name} takes a {name.ValueType.Name}, not a {value.GetType().Name}", nameof(value));
            }
            _items.RemoveAll(i => i.Key == name);
            _items.Add(new KeyValuePair<WPropertyName.PropertyNameBase, WPropertyValue>(name, value));
        }

        public void Lock(bool locked = true)
        {
            _locked = locked;
        }

        public IEnumerator<KeyValuePair<WPropertyName.PropertyNameBase, WPropertyValue>> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A form event for plug-ins: the form's values, locked, and the changes a plug-in asks for.
    /// A plug-in sets Cancel to stop the form or its OK.
    /// </summary>
    public class WFormEventArgs : CancelEventArgs
    {
        public WFormEventArgs(WPropertySet originalPropertySet, WPropertySet propertyChangeSet)
        {
            OriginalPropertySet = originalPropertySet ?? throw new ArgumentNullException(nameof(originalPropertySet));
            PropertyChangeSet = propertyChangeSet ?? throw new ArgumentNullException(nameof(propertyChangeSet));
        }

        public WPropertySet OriginalPropertySet { get; }

        public WPropertySet PropertyChangeSet { get; }

        /// <summary>
        /// The display name of the server the form works with.
        /// </summary>
        public string ServerName { get; set; }
    }
}
