/*
 * Abstract editable business object holding userid and fullname, built like the other bases here:
 * each setter stores and flags a value only when it differs, then always calls the matching
 * virtual hook.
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
  public abstract class ExcelGetUserBaseBO<T> : BusinessBase<T>
    where T : ExcelGetUserBaseBO<T>
  {
    protected ExcelGetUserBaseBO()
    {
      DetailTables = new List<IEditableCollection>();
    }

    /// <summary>
    /// No key from this base; PrimaryKeyValue stays null unless a subclass overrides it.
    /// </summary>
    public override object PrimaryKeyValue
    {
      get
      {
        return null;
      }
    }
    #region Fields

    /// <summary>
    /// userid starts null and fullname starts as an empty string.
    /// </summary>
    protected int? _userid = null;
    protected string _fullname = "";
    #endregion

    #region Properties

    public virtual int? userid
    {
      get
      {
        return _userid;
      }
      set
      {
        if (_userid != value)
        {
          _userid = value;
          MarkDirty("userid");
          ValidationRules.CheckRules("userid");
        }
        // Called even when the assigned value equals the current one.
        useridSet();
      }
    }

    public virtual string fullname
    {
      get
      {
        return _fullname;
      }
      set
      {
        if (_fullname != value)
        {
          _fullname = value;
          MarkDirty("fullname");
          ValidationRules.CheckRules("fullname");
        }
        fullnameSet();
      }
    }

    #endregion

    #region Setters


    public virtual void useridSet()
    {
    }


    public virtual void fullnameSet()
    {
    }

    #endregion

    protected override void AddBusinessRules()
    {
    }

  }
}
