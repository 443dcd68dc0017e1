/*
 * Holds one row returned by the ExcelGetUser procedure, a user ID and a full name, as a CSLA
 * business object that ExcelGetUserBOC creates and fills. Its factories produce a root or child
 * object, either blank or loaded from a reader by column position. Insert, update and delete each
 * reuse the inherited conn when it is set, or else open their own connection and close it later.
 * Each runs the text from the matching Get...Statement helper and the inherited hooks, then marks
 * the object old. A per-instance Guid serves as its identity.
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
  public class ExcelGetUserBO : ExcelGetUserBaseBO<ExcelGetUserBO>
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
    /// Created new for each instance, so two users with the same values stay separate items for
    /// GetIdValue.
    /// </summary>
    private Guid _guid = Guid.NewGuid();

    // don't allow calling constructor directly, only through factory methods
    private ExcelGetUserBO()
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

    // called to create a new ExcelGetUserBO
    internal static ExcelGetUserBO New()
    {
      return new ExcelGetUserBO();
    }

    // called to create a new ExcelGetUserBO child
    internal static ExcelGetUserBO NewChild()
    {
      ExcelGetUserBO child = new ExcelGetUserBO();
      child.MarkAsChild();
      return child;
    }

    // called to get an existing ExcelGetUserBO
    internal static ExcelGetUserBO Get(SafeDataReader dr)
    {
      ExcelGetUserBO child = new ExcelGetUserBO();
      child.Fetch(dr);
      return child;
    }

    // called to get an existing ExcelGetUserBO child
    internal static ExcelGetUserBO GetChild(SafeDataReader dr)
    {
      // MarkAsChild comes after Fetch, so the loaded object can only be saved through its parent
      // list.
      ExcelGetUserBO child = new ExcelGetUserBO();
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
      // Both column values plus IsChild form the delete criteria that DataPortal_DeleteSelf hands
      // on to DataPortal_Delete.
      return new Criteria(IsChild, this.userid, this.fullname);
    }

    /// <summary>
    /// Columns are read by position: userid must be column 0 and fullname column 1 of the procedure
    /// result.
    /// </summary>
    protected void Fetch(SafeDataReader dr)
    {
      // Value properties
      int i = 0;
      _userid = dr.GetNullableInt32(i++);
      _fullname = dr.GetString(i++);

      // MarkOld clears the new and dirty flags, so the next save goes through DataPortal_Update.
      MarkOld();
    }

    /// <summary>
    /// CSLA runs the method in one TransactionScope, so the write and the hooks commit or roll back
    /// together.
    /// </summary>
    [Transactional(TransactionalTypes.TransactionScope)]
    protected override void DataPortal_Insert()
    {
      bool closeConnection = false;
      // A connection already held in conn is reused and left open for its owner. Only one opened
      // here is closed and disposed in the finally block.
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
        }
      }
      MarkOld();
    }

    [Transactional(TransactionalTypes.TransactionScope)]
    protected override void DataPortal_Update()
    {
      // Nothing is written when the object has no changes.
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

            // A zero row count is raised as a concurrency conflict. A -1 from ExecuteNonQuery
            // passes both checks and skips only the reselect.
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
          }
        }
        MarkOld();
      }
    }

    protected override void DataPortal_DeleteSelf()
    {
      // Goes through the data portal, so the delete runs in DataPortal_Delete with its transaction
      // handling.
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
        }
      }
    }

    private void ReselectRecord(SqlCommand cm)
    {
    }

    /// <summary>
    /// Serializable so the delete criteria can cross the data portal.
    /// </summary>
    [Serializable()]
     protected class Criteria
     {
       public bool IsChild;
       
      public int? userid;
      public string fullname;

      public Criteria(bool isChild, int? userid, string fullname)
       {
         IsChild = isChild;
         this.userid = userid;
         this.fullname = fullname;

       }

     }

  }
}
