/*
 * Abstract editable business object with one nullable storenum property, using the same
 * change-check-then-hook setter, plus an empty virtual ReselectRecord hook for subclasses.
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
  public abstract class ExcelGetUserStoresBaseBO<T> : BusinessBase<T>
    where T : ExcelGetUserStoresBaseBO<T>
  {
    protected ExcelGetUserStoresBaseBO()
    {
      DetailTables = new List<IEditableCollection>();
    }

    public override object PrimaryKeyValue
    {
      get
      {
        return null;
      }
    }
    #region Fields

    protected int? _storenum = null;
    #endregion

    #region Properties

    public virtual int? storenum
    {
      get
      {
        return _storenum;
      }
      set
      {
        if (_storenum != value)
        {
          _storenum = value;
          MarkDirty("storenum");
          ValidationRules.CheckRules("storenum");
        }
        // Runs on every assignment, changed or not.
        storenumSet();
      }
    }

    #endregion

    #region Setters


    public virtual void storenumSet()
    {
    }

    #endregion

    protected override void AddBusinessRules()
    {
    }

    /// <summary>
    /// Empty by default; a subclass may override it to act on the given command, much as
    /// ExcelGetBalBO calls its own ReselectRecord with the insert or update command.
    /// </summary>
    protected virtual void ReselectRecord(SqlCommand cm)
    {
    }

  }
}
