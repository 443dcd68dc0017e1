/*
 * Abstract CSLA business object base that holds six nullable decimal amounts: current, historical
 * and four unposted ones. Every setter follows the same pattern. On a real change it stores the
 * value, marks that property dirty and reruns that property's validation rules. Then, changed or
 * not, it calls a matching virtual hook that a subclass can override to react to the assignment.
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
  public abstract class ExcelGetPlBaseBO<T> : BusinessBase<T>
    where T : ExcelGetPlBaseBO<T>
  {
    protected ExcelGetPlBaseBO()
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

    /// <summary>
    /// All six amounts start as null, not zero, so a value that was never set can be told apart
    /// from a real 0.
    /// </summary>
    protected decimal? _currentamount = null;
    protected decimal? _historicalamount = null;
    protected decimal? _unposteddsramount = null;
    protected decimal? _unpostedapamount = null;
    protected decimal? _unpostedinvjeamount = null;
    protected decimal? _unpostedgenjrnamount = null;
    #endregion

    #region Properties

    /// <summary>
    /// Nullable comparison: null differs from 0, so assigning 0 to a null field counts as a change
    /// and marks the object dirty.
    /// </summary>
    public virtual decimal? currentamount
    {
      get
      {
        return _currentamount;
      }
      set
      {
        if (_currentamount != value)
        {
          _currentamount = value;
          MarkDirty("currentamount");
          ValidationRules.CheckRules("currentamount");
        }
        // The hook runs even when the value is unchanged, so an override must cope with repeated
        // calls carrying the same value.
        currentamountSet();
      }
    }

    public virtual decimal? historicalamount
    {
      get
      {
        return _historicalamount;
      }
      set
      {
        if (_historicalamount != value)
        {
          _historicalamount = value;
          MarkDirty("historicalamount");
          ValidationRules.CheckRules("historicalamount");
        }
        // This follows the same rule as the other setters: the hook runs after every assignment,
        // including one that changes nothing.
        historicalamountSet();
      }
    }

    public virtual decimal? unposteddsramount
    {
      get
      {
        return _unposteddsramount;
      }
      set
      {
        if (_unposteddsramount != value)
        {
          _unposteddsramount = value;
          MarkDirty("unposteddsramount");
          ValidationRules.CheckRules("unposteddsramount");
        }
        unposteddsramountSet();
      }
    }

    public virtual decimal? unpostedapamount
    {
      get
      {
        return _unpostedapamount;
      }
      set
      {
        if (_unpostedapamount != value)
        {
          _unpostedapamount = value;
          MarkDirty("unpostedapamount");
          ValidationRules.CheckRules("unpostedapamount");
        }
        unpostedapamountSet();
      }
    }

    public virtual decimal? unpostedinvjeamount
    {
      get
      {
        return _unpostedinvjeamount;
      }
      set
      {
        if (_unpostedinvjeamount != value)
        {
          _unpostedinvjeamount = value;
          MarkDirty("unpostedinvjeamount");
          ValidationRules.CheckRules("unpostedinvjeamount");
        }
        unpostedinvjeamountSet();
      }
    }

    public virtual decimal? unpostedgenjrnamount
    {
      get
      {
        return _unpostedgenjrnamount;
      }
      set
      {
        if (_unpostedgenjrnamount != value)
        {
          _unpostedgenjrnamount = value;
          MarkDirty("unpostedgenjrnamount");
          ValidationRules.CheckRules("unpostedgenjrnamount");
        }
        unpostedgenjrnamountSet();
      }
    }

    #endregion

    #region Setters


    /// <summary>
    /// The hooks are empty here; overriding one lets a subclass derive other values whenever the
    /// matching property is assigned.
    /// </summary>
    public virtual void currentamountSet()
    {
    }


    public virtual void historicalamountSet()
    {
    }


    public virtual void unposteddsramountSet()
    {
    }


    public virtual void unpostedapamountSet()
    {
    }


    public virtual void unpostedinvjeamountSet()
    {
    }


    public virtual void unpostedgenjrnamountSet()
    {
    }

    #endregion

    /// <summary>
    /// This class registers no rules, so the setters' CheckRules calls find nothing from this class
    /// unless a subclass adds rules.
    /// </summary>
    protected override void AddBusinessRules()
    {
    }

  }
}
