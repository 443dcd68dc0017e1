/*
 * Abstract CSLA editable list base whose constructor allows new, edited and removed items.
 * SetDefaults runs a new ExcelGetBalBO through the overridable SetDefaultValues and returns that
 * same object. When the list has a ForeignKeyValue, that value is copied into the child's
 * ForeignKeyField. If the child has not defined that field, an exception is thrown instead.
 */
#region Using

using System;
using System.Data.SqlClient;

using Csla;
using Csla.Serialization;
using Csla.Core;
using Csla.Data;

using SolroTra.Shared;

#endregion

namespace SolroTra.Library
{
  [Serializable()]
  public abstract class ExcelGetBalBaseBOC<T, C> : BusinessListBase<T, C>
    where T : ExcelGetBalBaseBOC<T, C>
    where C : IEditableBusinessObject
  {
    protected ExcelGetBalBaseBOC()
    {
      AllowNew = true;
      AllowEdit = true;
      AllowRemove = true;
    }
    
    protected int _autoinc = -1;
        
    #region SetDefaults

    protected ExcelGetBalBO SetDefaults(ExcelGetBalBO obj)
    {
      SetDefaultValues(obj);
      return obj;
    }

    protected virtual void SetDefaultValues(ExcelGetBalBO obj)
    {
            if (ForeignKeyValue != null)
            {
                if (obj.ForeignKeyField.IsEmpty())
                {
                    throw new Exception("The ForeignKeyField has not been defined in the ExcelGetBalBO class.");
                }
                obj.SetFieldValue(obj.ForeignKeyField, ForeignKeyValue);
            }

    }

    #endregion
  }
}
