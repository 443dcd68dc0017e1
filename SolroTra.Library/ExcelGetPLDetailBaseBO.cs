/*
 * Holds one row of Store, Batch, JournalNo, Date, Ref, Account, DR, CR, RecType and sortorder as
 * an abstract editable business object that a concrete subclass closes over itself. Each setter
 * compares the new value with its backing field, and only on a real change stores it, calls
 * MarkDirty with the property name and runs that property's validation rules. The matching virtual
 * *Set hook then runs whether or not the value changed, so subclasses add behaviour by overriding
 * the hooks, AddBusinessRules and PrimaryKeyValue.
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
  /// <summary>
  /// The self-referencing constraint types BusinessBase&lt;T&gt; to the concrete subclass, the same
  /// pattern ExcelGetBalBO follows with its own base.
  /// </summary>
  [Serializable()]
  public abstract class ExcelGetPLDetailBaseBO<T> : BusinessBase<T>
    where T : ExcelGetPLDetailBaseBO<T>
  {
    /// <summary>
    /// Gives each new instance an empty, non-null DetailTables list.
    /// </summary>
    protected ExcelGetPLDetailBaseBO()
    {
      DetailTables = new List<IEditableCollection>();
    }

    /// <summary>
    /// This base supplies no key; a subclass that needs one overrides it, as ExcelGetBalBO returns
    /// a Guid.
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
    /// Nullable fields start as null, while the string fields start as "", so Batch, JournalNo,
    /// Ref, Account and RecType never read null on a fresh object.
    /// </summary>
    protected int? _Store = null;
    protected string _Batch = "";
    protected string _JournalNo = "";
    protected DateTime? _Date = null;
    protected string _Ref = "";
    protected string _Account = "";
    protected decimal? _DR = null;
    protected decimal? _CR = null;
    protected string _RecType = "";
    protected int? _sortorder = null;
    #endregion

    #region Properties

    public virtual int? Store
    {
      get
      {
        return _Store;
      }
      set
      {
        // Lifted nullable comparison: assigning 5 when _Store is 5, or null when it is null, skips
        // the dirty mark and rule check, while 5 over null counts as a change.
        if (_Store != value)
        {
          _Store = value;
          MarkDirty("Store");
          ValidationRules.CheckRules("Store");
        }
        // Runs on every assignment, including an unchanged value, so an override must tolerate
        // repeated calls with the same value.
        StoreSet();
      }
    }

    public virtual string Batch
    {
      get
      {
        return _Batch;
      }
      set
      {
        // String inequality compares content, so an equal string is not a change, but "a" replaced
        // by "A" is.
        if (_Batch != value)
        {
          _Batch = value;
          MarkDirty("Batch");
          ValidationRules.CheckRules("Batch");
        }
        BatchSet();
      }
    }

    public virtual string JournalNo
    {
      get
      {
        return _JournalNo;
      }
      set
      {
        if (_JournalNo != value)
        {
          _JournalNo = value;
          MarkDirty("JournalNo");
          ValidationRules.CheckRules("JournalNo");
        }
        JournalNoSet();
      }
    }

    public virtual DateTime? Date
    {
      get
      {
        return _Date;
      }
      set
      {
        if (_Date != value)
        {
          _Date = value;
          MarkDirty("Date");
          ValidationRules.CheckRules("Date");
        }
        DateSet();
      }
    }

    public virtual string Ref
    {
      get
      {
        return _Ref;
      }
      set
      {
        if (_Ref != value)
        {
          _Ref = value;
          MarkDirty("Ref");
          ValidationRules.CheckRules("Ref");
        }
        RefSet();
      }
    }

    public virtual string Account
    {
      get
      {
        return _Account;
      }
      set
      {
        if (_Account != value)
        {
          _Account = value;
          MarkDirty("Account");
          ValidationRules.CheckRules("Account");
        }
        AccountSet();
      }
    }

    public virtual decimal? DR
    {
      get
      {
        return _DR;
      }
      set
      {
        if (_DR != value)
        {
          _DR = value;
          MarkDirty("DR");
          ValidationRules.CheckRules("DR");
        }
        DRSet();
      }
    }

    public virtual decimal? CR
    {
      get
      {
        return _CR;
      }
      set
      {
        if (_CR != value)
        {
          _CR = value;
          MarkDirty("CR");
          ValidationRules.CheckRules("CR");
        }
        CRSet();
      }
    }

    public virtual string RecType
    {
      get
      {
        return _RecType;
      }
      set
      {
        if (_RecType != value)
        {
          _RecType = value;
          MarkDirty("RecType");
          ValidationRules.CheckRules("RecType");
        }
        RecTypeSet();
      }
    }

    public virtual int? sortorder
    {
      get
      {
        return _sortorder;
      }
      set
      {
        if (_sortorder != value)
        {
          _sortorder = value;
          MarkDirty("sortorder");
          ValidationRules.CheckRules("sortorder");
        }
        sortorderSet();
      }
    }


    #endregion

    #region Setters


    /// <summary>
    /// Empty hook; by the time it runs the field already holds the assigned value.
    /// </summary>
    public virtual void StoreSet()
    {
    }


    public virtual void BatchSet()
    {
    }


    public virtual void JournalNoSet()
    {
    }


    public virtual void DateSet()
    {
    }


    public virtual void RefSet()
    {
    }


    public virtual void AccountSet()
    {
    }


    public virtual void DRSet()
    {
    }


    public virtual void CRSet()
    {
    }


    public virtual void RecTypeSet()
    {
    }


    public virtual void sortorderSet()
    {
    }

    #endregion

    /// <summary>
    /// Registers no rules of its own, leaving rule definitions to subclasses.
    /// </summary>
    protected override void AddBusinessRules()
    {
    }

  }
}
