/*
 * Abstract base for lists of ExcelGetPLDetailBO items that lets data binding add, edit and remove
 * rows and fills a new item's foreign key from the list's ForeignKeyValue.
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
  public abstract class ExcelGetPLDetailBaseBOC<T, C> : BusinessListBase<T, C>
    where T : ExcelGetPLDetailBaseBOC<T, C>
    where C : IEditableBusinessObject
  {
    protected ExcelGetPLDetailBaseBOC()
    {
      AllowNew = true;
      AllowEdit = true;
      AllowRemove = true;
    }
    
    protected int _autoinc = -1;
        
    #region SetDefaults

    /// <summary>
    /// Returns the same instance so a factory call can be wrapped inline, as
    /// ExcelGetBalBOC.AddRecord does.
    /// </summary>
    protected ExcelGetPLDetailBO SetDefaults(ExcelGetPLDetailBO obj)
    {
      SetDefaultValues(obj);
      return obj;
    }

    protected virtual void SetDefaultValues(ExcelGetPLDetailBO obj)
    {
            // With no ForeignKeyValue nothing is set; with one, the item must name its
            // ForeignKeyField or this throws.
            if (ForeignKeyValue != null)
            {
                if (obj.ForeignKeyField.IsEmpty())
                {
                    throw new Exception("The ForeignKeyField has not been defined in the ExcelGetPLDetailBO class.");
                }
                obj.SetFieldValue(obj.ForeignKeyField, ForeignKeyValue);
            }

    }

    #endregion
  }
}
