#region Using

using System;
using System.Data;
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
  public class ExcelGetBalBO : ExcelGetBalBaseBO<ExcelGetBalBO>
  {
    #region Collection Properties

    #endregion

    #region Check Rules

    #endregion

    #region Child Properties

    #endregion

    #region Child Setters

    #endregion

    #region NotUndoable Child Setters

    #endregion

    #region Object ToString()

    #endregion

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

    #region Validation Rules

    protected override void AddBusinessRules()
    {
      base.AddBusinessRules();
    }

    #endregion

    public override object PrimaryKeyValue
    {
      get
      {
        return _guid;
      }
    }

    #region Fields

    private Guid _guid = Guid.NewGuid();
    #endregion

    private ExcelGetBalBO()
    {
      /* require use of factory methods */
    }

    #region Authorization Rules

    protected override void AddAuthorizationRules()
    {
    }

  #if !PocketPC 
    #if !SILVERLIGHT
      #if (WINFORMS)
      [ObjectAuthorizationRules()]
      #endif
    #endif
  #endif
    public static bool CanAddObject()
    {
      return true;
    }

  #if !PocketPC 
    #if !SILVERLIGHT
      #if (WINFORMS)
      [ObjectAuthorizationRules()]
      #endif
    #endif
  #endif
    public static bool CanGetObject()
    {
      return true;
    }

  #if !PocketPC 
    #if !SILVERLIGHT
      #if (WINFORMS)
      [ObjectAuthorizationRules()]
      #endif
    #endif
  #endif
    public static bool CanEditObject()
    {
      return true;
    }

  #if !PocketPC 
    #if !SILVERLIGHT
      #if (WINFORMS)
      [ObjectAuthorizationRules()]
      #endif
    #endif
  #endif
    public static bool CanDeleteObject()
    {
      return true;
    }

    #endregion

    #region Factory Methods

    internal static ExcelGetBalBO New()
    {
      return new ExcelGetBalBO();
    }

    internal static ExcelGetBalBO NewChild()
    {
      ExcelGetBalBO obj = new ExcelGetBalBO();
      obj.MarkAsChild();
      return obj;
    }

    internal static ExcelGetBalBO Get(SafeDataReader dr)
    {
      ExcelGetBalBO obj = new ExcelGetBalBO();
      obj.Fetch(dr);
      return obj;
    }

    internal static ExcelGetBalBO GetChild(SafeDataReader dr)
    {
      ExcelGetBalBO obj = new ExcelGetBalBO();
      obj.Fetch(dr);
      obj.MarkAsChild();
      return obj;
    }

    protected override object GetIdValue()
    {
      return _guid;
    }

    protected override object GetDeleteCriteria()
    {
      return new Criteria(IsChild, balance);
    }

    #region Data Access

    [Serializable()]
    protected class Criteria
    {
      public bool IsChild;
      public decimal? balance;
      public Criteria(bool isChild, decimal? balance)
      {
       IsChild = isChild;
       this.balance = balance;
      }
    }

    protected void Fetch(SafeDataReader dr)
    {
      // value properties
      int i = 0;
      _balance = dr.GetNullableDecimal(i++);
      MarkOld();
    }

    #if !PocketPC 
    #if (!SILVERLIGHT) && (!ANDROID) && (!IOS)
    [Transactional(TransactionalTypes.TransactionScope)]
    #endif
    #endif
    protected override void DataPortal_Insert()
    {
      bool weStartedConnection = false;
      if (conn == null)
      {
        conn = new SqlConnection(Database.GetConnStr());
        weStartedConnection = true;
      }

      try
      {
        if (conn.State == ConnectionState.Closed)
        {
          conn.Open();
        }
        using(SqlCommand cm = conn.CreateCommand())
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
        if (weStartedConnection)
        {
          conn.Close();
          conn.Dispose();
        }
      }

      MarkOld();
    }


    #if !PocketPC 
    #if (!SILVERLIGHT) && (!ANDROID) && (!IOS)
    [Transactional(TransactionalTypes.TransactionScope)]
    #endif
    #endif
    protected override void DataPortal_Update()
    {
      if (IsDirty)
      {
        int rowsAffected;

        bool weStartedConnection = false;
        if (conn == null)
        {
          conn = new SqlConnection(Database.GetConnStr());
          weStartedConnection = true;
        }

        try
        {
          if (conn.State == ConnectionState.Closed)
          {
            conn.Open();
          }
          using(SqlCommand cm = conn.CreateCommand())
          {
            cm.CommandText = GetUpdateStatement();

            rowsAffected = DoInsertUpdate(cm);
            if (rowsAffected == 0)
            {
              throw new DBConcurrencyException("Another user has changed this record since you pulled it up.  You will not be able to save your changes.");
            }
            if (rowsAffected > 0)
            {
              ReselectRecord(cm);
            }
            UpdateDetailTables();
            RunExtraProcedureOnSave();
          }
        }
        finally
        {
          if (weStartedConnection)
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
      DataPortal.Delete(GetDeleteCriteria());
    }

    #if !PocketPC 
    #if (!SILVERLIGHT) && (!ANDROID) && (!IOS)
    [Transactional(TransactionalTypes.TransactionScope)]
    #endif
    #endif
    protected override void DataPortal_Delete(object criteria)
    {
      bool weStartedConnection = false;
      if (conn == null)
      {
        conn = new SqlConnection(Database.GetConnStr());
        weStartedConnection = true;
      }

      try
      {
        if (conn.State == ConnectionState.Closed)
        {
          conn.Open();
        }
        using(SqlCommand cm = conn.CreateCommand())
        {
          cm.CommandType = CommandType.Text;
          cm.CommandText = GetDeleteStatement(criteria);
          DoDelete(cm);
        }
      }
      finally
      {
        if (weStartedConnection)
        {
          conn.Close();
          conn.Dispose();
        }
      }
    }

    private void ReselectRecord(SqlCommand cm)
    {

    }

    #endregion

    #endregion
  }
}
