/*
 * Abstract CSLA business object base for a description result, with the concrete type passing
 * itself as T. It has no fields of its own, no business rules and no primary key.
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
  public abstract class ExcelGetGlDescBaseBO<T> : BusinessBase<T>
    where T : ExcelGetGlDescBaseBO<T>
  {
    protected ExcelGetGlDescBaseBO()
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

    protected override void AddBusinessRules()
    {
    }

  }
}
