/*
 * Abstract CSLA business object base that holds one nullable decimal balance, with the concrete
 * type passing itself as T. Its setter marks the object dirty and reruns validation only when the
 * value really changes. After that, whether or not the value changed, it calls the overridable
 * balanceSet hook.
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
  public abstract class ExcelGetBalBaseBO<T> : BusinessBase<T>
    where T : ExcelGetBalBaseBO<T>
  {
    protected ExcelGetBalBaseBO()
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

    protected decimal? _balance = null;
    #endregion

    #region Properties

    public virtual decimal? balance
    {
      get
      {
        return _balance;
      }
      set
      {
        // Nullable comparison: null differs from 0, so assigning 0 to a null balance counts as a
        // change.
        if (_balance != value)
        {
          _balance = value;
          MarkDirty("balance");
          ValidationRules.CheckRules("balance");
        }
        balanceSet();
      }
    }

    #endregion

    #region Setters


    public virtual void balanceSet()
    {
    }

    #endregion

    protected override void AddBusinessRules()
    {
    }

  }
}
