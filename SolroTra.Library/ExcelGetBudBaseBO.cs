/*
 * Abstract CSLA business object base that holds one nullable decimal amount, with the concrete
 * type passing itself as T. Its setter marks the object dirty and reruns validation only when the
 * value really changes. After that, whether or not the value changed, it calls the overridable
 * amountSet hook.
 */
#region Using

using System;
using System.Data.SqlClient;
using System.Collections.Generic;

using Csla;
using Csla.Serialization;
using Csla.Core;
using Csla.Data;

using SolroTra.Shared;

#endregion

namespace SolroTra.Library
{
  [Serializable()]
  public abstract class ExcelGetBudBaseBO<T> : BusinessBase<T>
    where T : ExcelGetBudBaseBO<T>
  {
    protected ExcelGetBudBaseBO()
    {
      DetailTables = new List<IEditableCollection>();
    }

    public override object PrimaryKeyValue
    {
      get
      {
        // These result rows expose no primary key.
        return null;
      }
    }
    #region Fields

    protected decimal? _amount = null;
    #endregion

    #region Properties

    public virtual decimal? amount
    {
      get
      {
        return _amount;
      }
      set
      {
        // Nullable comparison: null differs from 0, so assigning 0 to a null amount counts as a
        // change.
        if (_amount != value)
        {
          _amount = value;
          MarkDirty("amount");
          ValidationRules.CheckRules("amount");
        }
        amountSet();
      }
    }

    #endregion

    #region Setters


    public virtual void amountSet()
    {
    }

    #endregion

    protected override void AddBusinessRules()
    {
    }

  }
}
