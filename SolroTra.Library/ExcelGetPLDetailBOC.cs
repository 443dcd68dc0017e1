/*
 * Loads the rows of the ExcelGetPLDetail stored procedure into a bindable CSLA list of
 * ExcelGetPLDetailBO items. The GetBOC overloads fill in defaults for the child flags and the
 * connection, then hand one Criteria object to DataPortal.Fetch, which calls DataPortal_Fetch.
 * That method marks the list, opens or reuses a connection, and sends every criteria value plus
 * the current user ID as procedure parameters. It turns each result row into one item.
 * NewCollection and AddRecord cover the empty case, where items are created blank and given
 * defaults, with root or child items chosen by the list's ObjectsAreChildren flag.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace SolroTra.Library
{
  [Serializable()]
  public class ExcelGetPLDetailBOC : ExcelGetPLDetailBaseBOC<ExcelGetPLDetailBOC, ExcelGetPLDetailBO>
  {

    protected override void SetDefaultValues(ExcelGetPLDetailBO obj)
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
    /// Picks the child or root factory to match the list's ObjectsAreChildren flag and lets
    /// SetDefaults fill initial values. It then adds the item and returns it so the caller can edit
    /// it in place.
    /// </summary>
    public ExcelGetPLDetailBO AddRecord()
    {
      ExcelGetPLDetailBO obj;
      if (this.ObjectsAreChildren)
      {
        obj = SetDefaults(ExcelGetPLDetailBO.NewChild());
      }
      else
      {
        obj = SetDefaults(ExcelGetPLDetailBO.New());
      }

      this.Add(obj);
      return obj;

    }

    /// <summary>
    /// AddNew calls from data binding arrive here, so rows added from a grid get the same defaults
    /// as AddRecord.
    /// </summary>
    protected override object AddNewCore()
    {
      return AddRecord();
    }

    // called to create a new collection
    public static ExcelGetPLDetailBOC NewCollection()
    {
      // With no arguments both flags default to true: the list is a child and so are its items.
      return NewCollection(true, true);
    }

    public static ExcelGetPLDetailBOC NewCollection(bool isChild, bool objectsAreChildren)
    {
      ExcelGetPLDetailBOC col = new ExcelGetPLDetailBOC();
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

    // called to get existing data from the ExcelGetPLDetail procedure
    public static ExcelGetPLDetailBOC GetBOC(string storenumsql, string glacctnumsql, string cogsglacctnumsql, DateTime startdate, DateTime enddate, bool includeopen, bool includeclosed, bool includeunposteddsrs, bool includeunpostedap, bool includeunpostedinvje, bool includeunpostedgenjrn)
    { 
      // These shorter overloads set both child flags to false and the connection to null. The
      // fetched list and its items are therefore roots, read on a connection opened just for this
      // call.
      return GetBOC(storenumsql, glacctnumsql, cogsglacctnumsql, startdate, enddate, includeopen, includeclosed, includeunposteddsrs, includeunpostedap, includeunpostedinvje, includeunpostedgenjrn, false, false);
    }

    public static ExcelGetPLDetailBOC GetBOC(string storenumsql, string glacctnumsql, string cogsglacctnumsql, DateTime startdate, DateTime enddate, bool includeopen, bool includeclosed, bool includeunposteddsrs, bool includeunpostedap, bool includeunpostedinvje, bool includeunpostedgenjrn, SqlConnection conn) //use this one to pass a connection when you want to have control over the transaction
    {
      return GetBOC(storenumsql, glacctnumsql, cogsglacctnumsql, startdate, enddate, includeopen, includeclosed, includeunposteddsrs, includeunpostedap, includeunpostedinvje, includeunpostedgenjrn, false, false, conn);
    }

    public static ExcelGetPLDetailBOC GetBOC(string storenumsql, string glacctnumsql, string cogsglacctnumsql, DateTime startdate, DateTime enddate, bool includeopen, bool includeclosed, bool includeunposteddsrs, bool includeunpostedap, bool includeunpostedinvje, bool includeunpostedgenjrn, bool isChild, bool objectsAreChildren)
    { 
      return GetBOC(storenumsql, glacctnumsql, cogsglacctnumsql, startdate, enddate, includeopen, includeclosed, includeunposteddsrs, includeunpostedap, includeunpostedinvje, includeunpostedgenjrn, isChild, objectsAreChildren, null);
    }

    public static ExcelGetPLDetailBOC GetBOC(string storenumsql, string glacctnumsql, string cogsglacctnumsql, DateTime startdate, DateTime enddate, bool includeopen, bool includeclosed, bool includeunposteddsrs, bool includeunpostedap, bool includeunpostedinvje, bool includeunpostedgenjrn, bool isChild, bool objectsAreChildren, SqlConnection conn) //use this one to pass a connection when you want to have control over the transaction
    {
      // A supplied connection travels inside the Criteria and is neither closed nor disposed
      // afterwards.
      return DataPortal.Fetch<ExcelGetPLDetailBOC>(new Criteria(storenumsql, glacctnumsql, cogsglacctnumsql, startdate, enddate, includeopen, includeclosed, includeunposteddsrs, includeunpostedap, includeunpostedinvje, includeunpostedgenjrn, isChild, objectsAreChildren, conn));
    }

    // called when a new ExcelGetPLDetailBOC object is being deleted
    public static void DeleteCollection()
    {
    }

    // don't allow calling constructor directly, only through factory method
    private ExcelGetPLDetailBOC()
    { /* require use of factory methods */ }

    /// <summary>
    /// CSLA wraps the read in a System.Transactions scope because of this attribute.
    /// </summary>
    [Transactional(TransactionalTypes.TransactionScope)]
    protected override void DataPortal_Fetch(object criteria)
    {

      // List-changed events are off while rows are added, so bound controls get no notice per row.
      // The outer finally turns them back on even when the query throws.
      this.RaiseListChangedEvents = false;
      try
      {
        Criteria crit = (Criteria)criteria;
        bool closeConnection = false;
        // The child flags are applied here because the data portal creates this instance itself,
        // without going through NewCollection.
        if (crit.IsChild)
        {
          MarkAsChild();
        }
        if (crit.ObjectsAreChildren)
        {
          MarkObjectsAsChildren();
        }
        // Only a connection created here is closed and released afterwards. One passed in by the
        // caller is used as is.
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
            // Gives the procedure up to 300 seconds before the command times out, instead of the
            // ADO.NET default of 30.
            cm.CommandTimeout = 300;
            cm.CommandText = "ExcelGetPLDetail";
            // The three text parameters are sized at 3800 characters, and ADO.NET truncates a
            // longer value to that size. A 4000-character string therefore arrives as its first
            // 3800 characters.
            cm.Parameters.Add("@storenumsql", SqlDbType.VarChar, 3800).Value = crit.storenumsql;
            cm.Parameters.Add("@glacctnumsql", SqlDbType.VarChar, 3800).Value = crit.glacctnumsql;
            cm.Parameters.Add("@cogsglacctnumsql", SqlDbType.VarChar, 3800).Value = crit.cogsglacctnumsql;
            cm.Parameters.Add("@startdate", SqlDbType.DateTime).Value = crit.startdate;
            cm.Parameters.Add("@enddate", SqlDbType.DateTime).Value = crit.enddate;
            // The six flags are sent as bit values, true as 1 and false as 0.
            cm.Parameters.Add("@includeopen", SqlDbType.Bit).Value = crit.includeopen;
            cm.Parameters.Add("@includeclosed", SqlDbType.Bit).Value = crit.includeclosed;
            cm.Parameters.Add("@includeunposteddsrs", SqlDbType.Bit).Value = crit.includeunposteddsrs;
            cm.Parameters.Add("@includeunpostedap", SqlDbType.Bit).Value = crit.includeunpostedap;
            cm.Parameters.Add("@includeunpostedinvje", SqlDbType.Bit).Value = crit.includeunpostedinvje;
            cm.Parameters.Add("@includeunpostedgenjrn", SqlDbType.Bit).Value = crit.includeunpostedgenjrn;
            // The current user ID from LibTools is always sent alongside the caller's filters.
            cm.Parameters.Add("@userid", SqlDbType.Int).Value = LibTools.UserID;
            using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
            {
              // Each row yields one item, built as a child or root to match AddRecord. An empty
              // result leaves the list empty without error.
              while (dr.Read())
              {
                  if (crit.ObjectsAreChildren)
                  {
                    this.Add(ExcelGetPLDetailBO.GetChild(dr));
                  }
                  else
                  {
                    this.Add(ExcelGetPLDetailBO.Get(dr));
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
            crit.conn = null;
          }
        }
      }
      finally
      {
        this.RaiseListChangedEvents = true;
      }
    }

    /// <summary>
    /// Bundles all procedure inputs, the two child flags and an optional connection so they reach
    /// DataPortal_Fetch as a single object.
    /// </summary>
    [Serializable()]
    protected class Criteria
    {
      public string storenumsql;
      public string glacctnumsql;
      public string cogsglacctnumsql;
      public DateTime startdate;
      public DateTime enddate;
      public bool includeopen;
      public bool includeclosed;
      public bool includeunposteddsrs;
      public bool includeunpostedap;
      public bool includeunpostedinvje;
      public bool includeunpostedgenjrn;
      public bool IsChild;
      public bool ObjectsAreChildren;
      //needed for connection persistence
      public SqlConnection conn;

      public Criteria(string storenumsql, string glacctnumsql, string cogsglacctnumsql, DateTime startdate, DateTime enddate, bool includeopen, bool includeclosed, bool includeunposteddsrs, bool includeunpostedap, bool includeunpostedinvje, bool includeunpostedgenjrn, bool isChild, bool objectsAreChildren, SqlConnection conn)
      {
        this.storenumsql = storenumsql;
        this.glacctnumsql = glacctnumsql;
        this.cogsglacctnumsql = cogsglacctnumsql;
        this.startdate = startdate;
        this.enddate = enddate;
        this.includeopen = includeopen;
        this.includeclosed = includeclosed;
        this.includeunposteddsrs = includeunposteddsrs;
        this.includeunpostedap = includeunpostedap;
        this.includeunpostedinvje = includeunpostedinvje;
        this.includeunpostedgenjrn = includeunpostedgenjrn;
        this.IsChild = isChild;
        this.ObjectsAreChildren = objectsAreChildren;
        this.conn = conn;
      }

    }
  }
}
