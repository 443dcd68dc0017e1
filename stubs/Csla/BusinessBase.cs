// Stand-in for CSLA .NET (Csla.dll), which no package registry here serves.
// Only the members that SolroTra.Library calls, written from how it calls them:
// the editable business object base with its new/dirty/child state, and the
// members of the generated code that the Library's objects use.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using Csla.Core;

namespace Csla
{
    [Serializable]
    public abstract class BusinessBase<T> : IEditableBusinessObject where T : BusinessBase<T>
    {
        private bool _isNew = true;
        private bool _isDirty = true;
        private bool _isChild;
        private readonly ValidationRules _validationRules = new ValidationRules();

        [NonSerialized]
        protected SqlConnection conn;

        protected BusinessBase()
        {
            AddBusinessRules();
            AddAuthorizationRules();
        }

        public bool IsNew { get { return _isNew; } }
        public bool IsDirty { get { return _isDirty; } }
        public bool IsChild { get { return _isChild; } }
        protected ValidationRules ValidationRules { get { return _validationRules; } }
        protected List<IEditableCollection> DetailTables { get; set; }
        public virtual object PrimaryKeyValue { get { return GetIdValue(); } }

        /// <summary>Name of the field that holds the parent's key; none unless a child class names it.</summary>
        public virtual string ForeignKeyField { get { return string.Empty; } }

        protected void MarkDirty(string propertyName)
        {
            _isDirty = true;
        }

        protected void MarkOld()
        {
            _isNew = false;
            _isDirty = false;
        }

        protected void MarkAsChild()
        {
            _isChild = true;
        }

        /// <summary>Sets the field or property of that name (the field is the name with a leading underscore).</summary>
        public void SetFieldValue(string fieldName, object value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField("_" + fieldName, flags) ?? type.GetField(fieldName, flags);
                if (field != null)
                {
                    field.SetValue(this, value);
                    MarkDirty(fieldName);
                    return;
                }
            }
            PropertyInfo property = GetType().GetProperty(fieldName, flags);
            if (property == null)
            {
                throw new ArgumentException("No field " + fieldName + " in " + GetType().Name);
            }
            property.SetValue(this, value, null);
        }

        protected virtual object GetIdValue()
        {
            return null;
        }

        protected virtual object GetDeleteCriteria()
        {
            throw new NotSupportedException(GetType().Name + " has no delete criteria");
        }

        protected virtual void AddBusinessRules()
        {
        }

        protected virtual void AddAuthorizationRules()
        {
        }

        // hooks of the generated code: a detail table is saved after its parent, and an
        // object may name a procedure to run after it is saved; the Library's objects have neither
        protected virtual void UpdateDetailTables()
        {
        }

        protected virtual void RunExtraProcedureOnInsert()
        {
        }

        protected virtual void RunExtraProcedureOnSave()
        {
        }

        protected virtual void DataPortal_Insert()
        {
            throw new NotSupportedException("Insert is not supported by " + GetType().Name);
        }

        protected virtual void DataPortal_Update()
        {
            throw new NotSupportedException("Update is not supported by " + GetType().Name);
        }

        protected virtual void DataPortal_DeleteSelf()
        {
            throw new NotSupportedException("Delete is not supported by " + GetType().Name);
        }

        protected virtual void DataPortal_Delete(object criteria)
        {
            throw new NotSupportedException("Delete is not supported by " + GetType().Name);
        }
    }

    /// <summary>
    /// CSLA checks the rules that AddBusinessRules registered for a property; the Library's
    /// AddBusinessRules register none, so a check finds no rule to run.
    /// </summary>
    [Serializable]
    public class ValidationRules
    {
        public void CheckRules(string propertyName)
        {
        }
    }
}
