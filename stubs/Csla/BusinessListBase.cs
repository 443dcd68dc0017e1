// Stand-in for CSLA .NET: the editable collection base (a BindingList of child objects).
using System;
using System.ComponentModel;
using Csla.Core;

namespace Csla
{
    [Serializable]
    public abstract class BusinessListBase<T, C> : BindingList<C>, IEditableCollection
        where T : BusinessListBase<T, C>
        where C : IEditableBusinessObject
    {
        private bool _isChild;
        private bool _objectsAreChildren;

        public bool IsChild { get { return _isChild; } }
        public bool ObjectsAreChildren { get { return _objectsAreChildren; } }

        /// <summary>The parent's key, set on each new child through its ForeignKeyField.</summary>
        public object ForeignKeyValue { get; set; }

        protected void MarkAsChild()
        {
            _isChild = true;
        }

        protected void MarkObjectsAsChildren()
        {
            _objectsAreChildren = true;
        }

        protected virtual void DataPortal_Fetch(object criteria)
        {
            throw new NotSupportedException("Fetch is not supported by " + GetType().Name);
        }
    }

    [Serializable]
    public abstract class CommandBase
    {
        protected virtual void DataPortal_Execute()
        {
            throw new NotSupportedException("Execute is not supported by " + GetType().Name);
        }
    }
}

namespace Csla.Core
{
    public interface IEditableBusinessObject
    {
    }

    public interface IEditableCollection
    {
    }
}

namespace Csla.Serialization
{
    // The Library imports this namespace (CSLA's serializer for Silverlight); on .NET the
    // framework's SerializableAttribute serves, so nothing here is called.
    internal static class SerializationNamespace
    {
    }
}
