/*
 * Holds one row returned by the ExcelGetPLDetail procedure as a CSLA business object that the list
 * in ExcelGetPLDetailBOC creates and fills. The factory methods build it as a root or a child,
 * either blank or loaded from a reader by column position. Insert, update and delete follow one
 * pattern. Each reuses the inherited conn when it is set, and otherwise opens its own connection
 * and closes it afterwards. Each then runs the text from the matching Get...Statement helper,
 * calls the inherited hooks and marks the object old. Identity comes from a per-instance Guid, not
 * from any column.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace SolroTra.Library
{
  [Serializable()]
  public class ExcelGetPLDetailBO : ExcelGetPLDetailBaseBO<ExcelGetPLDetailBO>
  {
    private string GetInsertStatement()
    {
      return "";
    }

    private string GetUpdateStatement()
    {
      return "";
    }

    private int DoInsertUpdate(SqlCommand cm)
    {
      return cm.ExecuteNonQuery();
    }

    private string GetDeleteStatement(object criteria)
    {
      return "";
    }


    private int DoDelete(SqlCommand cm)
    {
      return cm.ExecuteNonQuery();
    }


    protected override void AddBusinessRules()
    {
      base.AddBusinessRules();
    }

    /// <summary>
    /// Generated once per instance, so two objects with identical column values still count as
    /// different items when GetIdValue is used.
    /// </summary>
    private Guid _guid = Guid.NewGuid();

    // don't allow calling constructor directly, only through factory methods
    private ExcelGetPLDetailBO()
    { /* Require use of factory methods */ }

    protected override void AddAuthorizationRules()
    {
    }

    public static bool CanAddObject()
    {
      return true;
    }

    public static bool CanGetObject()
    {
      return true;
    }

    public static bool CanEditObject()
    {
      return true;
    }

    public static bool CanDeleteObject()
    {
      return true;
    }

    // called to create a new ExcelGetPLDetailBO
    internal static ExcelGetPLDetailBO New()
    {
      return new ExcelGetPLDetailBO();
    }

    // called to create a new ExcelGetPLDetailBO child
    internal static ExcelGetPLDetailBO NewChild()
    {
      ExcelGetPLDetailBO child = new ExcelGetPLDetailBO();
      child.MarkAsChild();
      return child;
    }

    // called to get an existing ExcelGetPLDetailBO
    internal static ExcelGetPLDetailBO Get(SafeDataReader dr)
    {
      ExcelGetPLDetailBO child = new ExcelGetPLDetailBO();
      child.Fetch(dr);
      return child;
    }

    // called to get an existing ExcelGetPLDetailBO child
    internal static ExcelGetPLDetailBO GetChild(SafeDataReader dr)
    {
      // MarkAsChild comes after Fetch. A child can only be saved through its parent list, because
      // CSLA refuses a direct Save on a child.
      ExcelGetPLDetailBO child = new ExcelGetPLDetailBO();
      child.Fetch(dr);
      child.MarkAsChild();
      return child;
    }

    protected override object GetIdValue()
    {
      return _guid;
    }

    protected override object GetDeleteCriteria()
    {
      // The row has no key column, so every value field plus IsChild goes into the criteria that
      // DataPortal_DeleteSelf passes on to DataPortal_Delete.
      return new Criteria(IsChild, this.Store, this.Batch, this.JournalNo, this.Date, this.Ref, this.Account, this.DR, this.CR, this.RecType, this.sortorder);
    }

    /// <summary>
    /// Reads by position, not by name. The ten columns must arrive in exactly this order, with
    /// Store at column 0. A reordered procedure result would put values in the wrong fields or fail
    /// on a type mismatch.
    /// </summary>
    protected void Fetch(SafeDataReader dr)
    {
      // Value properties
      int i = 0;
      // SafeDataReader's GetString returns an empty string in place of a database null, while the
      // nullable getters keep null.
      _Store = dr.GetNullableInt32(i++);
      _Batch = dr.GetString(i++);
      _JournalNo = dr.GetString(i++);
      _Date = dr.GetNullableDateTime(i++);
      _Ref = dr.GetString(i++);
      _Account = dr.GetString(i++);
      _DR = dr.GetNullableDecimal(i++);
      _CR = dr.GetNullableDecimal(i++);
      _RecType = dr.GetString(i++);
      _sortorder = dr.GetNullableInt32(i++);

      // MarkOld clears the new and dirty flags, so a later save goes to DataPortal_Update rather
      // than DataPortal_Insert.
      MarkOld();
    }

    /// <summary>
    /// The attribute makes CSLA run the whole method in one TransactionScope, so the write, the
    /// detail-table update and the extra procedures commit or roll back together.
    /// </summary>
    [Transactional(TransactionalTypes.TransactionScope)]
    protected override void DataPortal_Insert()
    {
      bool closeConnection = false;
      // A connection already held in the inherited conn field is reused and left open for its
      // owner. Only a connection opened here is closed and released in the finally block.
      if (conn == null)
      {
        conn = new SqlConnection(Database.GetConnStr());
        closeConnection = true;
      }
      try
      {
        if (conn.State == ConnectionState.Closed)
        {
          conn.Open();
        }
        using (SqlCommand cm = conn.CreateCommand())
        {
          cm.CommandText = GetInsertStatement();
          DoInsertUpdate(cm);
          ReselectRecord(cm);
          UpdateDetailTables();
          RunExtraProcedureOnInsert();
          RunExtraProcedureOnSave();
        }
      }
      finally
      {
        if (closeConnection)
        {
          conn.Close();
          conn.Dispose();
          // Clearing the field makes the next portal call open a fresh connection instead of
          // reusing a disposed one.
          conn = null;
        }
      }
      MarkOld();
    }

    [Transactional(TransactionalTypes.TransactionScope)]
    protected override void DataPortal_Update()
    {
      // An unchanged object skips all database work and keeps its current state flags.
      if (IsDirty)
      {
        int retResID;
        bool closeConnection = false;
        if (conn == null)
        {
          conn = new SqlConnection(Database.GetConnStr());
          closeConnection = true;
        }
        try
        {
          if (conn.State == ConnectionState.Closed)
          {
            conn.Open();
          }
          using (SqlCommand cm = conn.CreateCommand())
          {
            cm.CommandText = GetUpdateStatement();
            retResID = DoInsertUpdate(cm);

            // Zero rows affected is reported as another user having changed the row first.
            // ExecuteNonQuery returns -1 when no row count comes back; that passes both checks,
            // skips the reselect and still runs the hooks.
            if (retResID == 0)
            {
              throw new System.Data.DBConcurrencyException("Another user has changed this record since you pulled it up.  You will not be able to save your changes.");
            }
            if (retResID > 0)
            {
              ReselectRecord(cm);
            }
            UpdateDetailTables();
            RunExtraProcedureOnSave();
          }
        }
        finally
        {
          if (closeConnection)
          {
            conn.Close();
            conn.Dispose();
            conn = null;
          }
        }
        MarkOld();
      }
    }

    protected override void DataPortal_DeleteSelf()
    {
      // Goes through the data portal, so the delete runs in DataPortal_Delete with its transaction
      // and connection handling.
      DataPortal.Delete(GetDeleteCriteria());
    }

    [Transactional(TransactionalTypes.TransactionScope)]
    protected override void DataPortal_Delete(object criteria)
    {
      bool closeConnection = false;
      if (conn == null)
      {
        conn = new SqlConnection(Database.GetConnStr());
        closeConnection = true;
      }
      try
      {
        if (conn.State == ConnectionState.Closed)
        {
          conn.Open();
        }
        using (SqlCommand cm = conn.CreateCommand())
        {
          cm.CommandType = CommandType.Text;
          cm.CommandText = GetDeleteStatement(criteria);
          DoDelete(cm);
        }
      }
      finally
      {
        if (closeConnection)
        {
          conn.Close();
          conn.Dispose();
          conn = null;
        }
      }
    }

    private void ReselectRecord(SqlCommand cm)
    {
    }

    /// <summary>
    /// Serializable so the row snapshot built by GetDeleteCriteria can cross the data portal as the
    /// delete criteria.
    /// </summary>
    [Serializable()]
     protected class Criteria
     {
       public bool IsChild;
       
      public int? Store;
      public string Batch;
      public string JournalNo;
      public DateTime? Date;
      public string Ref;
      public string Account;
      public decimal? DR;
      public decimal? CR;
      public string RecType;
      public int? sortorder;

      public Criteria(bool isChild, int? Store, string Batch, string JournalNo, DateTime? Date, string Ref, string Account, decimal? DR, decimal? CR, string RecType, int? sortorder)
       {
         IsChild = isChild;
         this.Store = Store;
         this.Batch = Batch;
         this.JournalNo = JournalNo;
         this.Date = Date;
         this.Ref = Ref;
         this.Account = Account;
         this.DR = DR;
         this.CR = CR;
         this.RecType = RecType;
         this.sortorder = sortorder;

       }

     }

  }
}
