/*
 * Loads the rows of the ExcelGetUser stored procedure for one user name into a bindable CSLA list
 * of ExcelGetUserBO items. The GetBOC overloads fill in default child flags and a connection, then
 * pass a Criteria to DataPortal.Fetch, which lands in DataPortal_Fetch(object). TestConnection
 * instead sends a ConnTestCriteria, which is handled by the overload declared for that type and
 * only opens and closes a connection. NewCollection and AddRecord build an empty list and blank
 * items with defaults. They choose root or child items from the list's ObjectsAreChildren flag.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace SolroTra.Library
{
  [Serializable()]
  public class ExcelGetUserBOC : ExcelGetUserBaseBOC<ExcelGetUserBOC, ExcelGetUserBO>
  {

    protected override void SetDefaultValues(ExcelGetUserBO obj)
    {
      base.SetDefaultValues(obj);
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

    /// <summary>
    /// Matches the new item's root or child state to the list's flag and applies SetDefaults before
    /// adding it, so every new row starts from the same defaults.
    /// </summary>
    public ExcelGetUserBO AddRecord()
    {
      ExcelGetUserBO obj;
      if (this.ObjectsAreChildren)
      {
        obj = SetDefaults(ExcelGetUserBO.NewChild());
      }
      else
      {
        obj = SetDefaults(ExcelGetUserBO.New());
      }

      this.Add(obj);
      return obj;

    }

    protected override object AddNewCore()
    {
      return AddRecord();
    }

    // called to create a new collection
    public static ExcelGetUserBOC NewCollection()
    {
      // Defaults to a child list that holds child items.
      return NewCollection(true, true);
    }

    public static ExcelGetUserBOC NewCollection(bool isChild, bool objectsAreChildren)
    {
      ExcelGetUserBOC col = new ExcelGetUserBOC();
      if (isChild)
      {
        col.MarkAsChild();
      }
      if (objectsAreChildren)
      {
        col.MarkObjectsAsChildren();
      }
      return col;
    }

    public static string RemotingTest()
    {
      return "hw";
    }


    // called to get existing data from the ExcelGetUser procedure
    public static ExcelGetUserBOC GetBOC(string username)
    { 
      RemotingTest();
      // Defaults to a root list of root items, read on a connection opened only for this call.
      return GetBOC(username, false, false, null);
    }

    public static ExcelGetUserBOC GetBOC(string username, SqlConnection conn) //use this one to pass a connection when you want to have control over the transaction
    {
      return GetBOC(username, false, false, conn);
    }

    public static ExcelGetUserBOC GetBOC(string username, bool isChild, bool objectsAreChildren)
    { 
      return GetBOC(username, isChild, objectsAreChildren, null);
    }

    public static ExcelGetUserBOC GetBOC(string username, bool isChild, bool objectsAreChildren, SqlConnection conn) //use this one to pass a connection when you want to have control over the transaction
    {
      // A supplied connection rides inside the Criteria and is not closed or disposed by the
      // fetch.
      return DataPortal.Fetch<ExcelGetUserBOC>(new Criteria(username, isChild, objectsAreChildren, conn));
    }

    // called when a new ExcelGetUserBOC object is being deleted
    public static void DeleteCollection()
    {
    }

    // don't allow calling constructor directly, only through factory method
    private ExcelGetUserBOC()
    { /* require use of factory methods */ }

    /// <summary>
    /// A connection string that cannot be opened surfaces as an exception from this call. No rows
    /// are loaded either way.
    /// </summary>
    public static void TestConnection(string ConnStr)
    {
      DataPortal.Fetch<ExcelGetUserBOC>(new ConnTestCriteria(ConnStr));
    }

    /// <summary>
    /// The using block closes the connection as soon as it has opened; no query runs.
    /// </summary>
    protected void DataPortal_Fetch(ConnTestCriteria crit)
    {
      using (SqlConnection cn = new SqlConnection(crit.ConnStr))
      {
        cn.Open();
      }
    }


    [Transactional(TransactionalTypes.TransactionScope)]
    protected override void DataPortal_Fetch(object criteria)
    {

      // Events stay off while rows load and are restored in the finally block even if the query
      // fails.
      this.RaiseListChangedEvents = false;
      try
      {
        Criteria crit = (Criteria)criteria;
        bool closeConnection = false;
        if (crit.IsChild)
        {
          MarkAsChild();
        }
        if (crit.ObjectsAreChildren)
        {
          MarkObjectsAsChildren();
        }
        // Only a connection created here is closed and disposed at the end. A caller's connection
        // is left open.
        if (crit.conn == null)
        {
          crit.conn = new SqlConnection(Database.GetConnStr());
          closeConnection = true;
        }
        try
        {
          if (crit.conn.State == ConnectionState.Closed)
          {
            crit.conn.Open();
          }
          using (SqlCommand cm = crit.conn.CreateCommand())
          {
            cm.CommandType = CommandType.StoredProcedure;
            cm.CommandTimeout = 300;
            cm.CommandText = "ExcelGetUser";
            // The name is sent as varchar(20), and ADO.NET truncates a longer value to its first
            // 20 characters.
            cm.Parameters.Add("@username", SqlDbType.VarChar, 20).Value = crit.username;

            using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
            {
              // Each result row becomes one item, built as a child or root to match
              // ObjectsAreChildren. No rows gives an empty list.
              while (dr.Read())
              {
                  if (crit.ObjectsAreChildren)
                  {
                    this.Add(ExcelGetUserBO.GetChild(dr));
                  }
                  else
                  {
                    this.Add(ExcelGetUserBO.Get(dr));
                  }
              }
              dr.Close();
            }
          }
        }
        finally
        {
          if (closeConnection)
          {
            crit.conn.Close();
            crit.conn.Dispose();
          }
        }
      }
      finally
      {
        this.RaiseListChangedEvents = true;
      }
    }

    [Serializable()]
    protected class Criteria
    {
      public string username;
      public bool IsChild;
      public bool ObjectsAreChildren;
      //needed for connection persistence
      public SqlConnection conn;

      public Criteria(string username, bool isChild, bool objectsAreChildren, SqlConnection conn)
      {
        this.username = username;
        this.IsChild = isChild;
        this.ObjectsAreChildren = objectsAreChildren;
        this.conn = conn;
      }

    }
    /// <summary>
    /// Carries only a connection string, so TestConnection's fetch reaches the overload declared
    /// for this type instead of the user query.
    /// </summary>
    [Serializable()]
    protected class ConnTestCriteria
    {
      public string ConnStr;

      public ConnTestCriteria(string ConnStr)
      {
        this.ConnStr = ConnStr;
      }

    }
  }
}
