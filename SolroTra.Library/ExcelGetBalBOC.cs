#region Using

using System;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Linq;

using Csla;
using Csla.Serialization;
using Csla.Core;
using Csla.Data;

using SolroTra.Shared;

#endregion

namespace SolroTra.Library
{
  [Serializable()]
  public class ExcelGetBalBOC : ExcelGetBalBaseBOC<ExcelGetBalBOC, ExcelGetBalBO>
  {
    private ExcelGetBalBOC()
    { }

    #region SetDefaults

    protected override void SetDefaultValues(ExcelGetBalBO obj)
    {
      base.SetDefaultValues(obj);
    }

    #endregion

    #region Can* Methods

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

    #endregion

    #region AddRecord

    public ExcelGetBalBO AddRecord()
    {
      ExcelGetBalBO obj;

      if (ObjectsAreChildren)
      {
        obj = SetDefaults(ExcelGetBalBO.NewChild());
      }
      else
      {
        obj = SetDefaults(ExcelGetBalBO.New());
      }

      Add(obj);
      return obj;
    }

    protected override object AddNewCore()
    {
      return AddRecord();
    }

    #endregion

    #region Factory Methods

    public static ExcelGetBalBOC NewCollection(bool isChild, bool objectsAreChildren)
    {
      ExcelGetBalBOC obj = new ExcelGetBalBOC();

      if (isChild)
      {
        obj.MarkAsChild();
      }

      if (objectsAreChildren)
      {
        obj.MarkObjectsAsChildren();
      }

      return obj;
    }

    public static ExcelGetBalBOC NewCollection()
    {
      return NewCollection(true, true);
    }

    #region Silverlight

    #if !PocketPC

    #if !SILVERLIGHT
    #if (WINFORMS)
    [DataObjectMethod(DataObjectMethodType.Select, false)]
    #endif
    #endif

    #endif

    #endregion
    public static ExcelGetBalBOC GetBOC(string storenumsql, string glacctnumsql, DateTime asofdate, bool includeopen, bool includeclosed, bool includeunposteddsrs, bool includeunpostedap, 
      bool includeunpostedinvje, bool includeunpostedgenjrn)
    {
      return GetBOC(storenumsql, glacctnumsql, asofdate, includeopen, includeclosed, includeunposteddsrs, includeunpostedap, includeunpostedinvje, includeunpostedgenjrn, false, false, null);
    }

    #if !PocketPC
    #if !SILVERLIGHT
    #if (WINFORMS)
    [DataObjectMethod(DataObjectMethodType.Select, false)]
    #endif
    #endif
    #endif
    public static ExcelGetBalBOC GetBOC(string storenumsql, string glacctnumsql, DateTime asofdate, bool includeopen, bool includeclosed, bool includeunposteddsrs, bool includeunpostedap, 
      bool includeunpostedinvje, bool includeunpostedgenjrn, SqlConnection conn)
    {
      return GetBOC(storenumsql, glacctnumsql, asofdate, includeopen, includeclosed, includeunposteddsrs, includeunpostedap, includeunpostedinvje, includeunpostedgenjrn, false, false, conn);
    }

    #if !PocketPC
    #if !SILVERLIGHT
    #if (WINFORMS)
    [DataObjectMethod(DataObjectMethodType.Select, false)]
    #endif
    #endif
    #endif
    public static ExcelGetBalBOC GetBOC(string storenumsql, string glacctnumsql, DateTime asofdate, bool includeopen, bool includeclosed, bool includeunposteddsrs, bool includeunpostedap, 
      bool includeunpostedinvje, bool includeunpostedgenjrn, bool isChild, bool objectsAreChildren)
    {
      return GetBOC(storenumsql, glacctnumsql, asofdate, includeopen, includeclosed, includeunposteddsrs, includeunpostedap, includeunpostedinvje, includeunpostedgenjrn, isChild, objectsAreChildren, null);
    }

    #if !PocketPC
    #if !SILVERLIGHT
    #if (WINFORMS)
    [DataObjectMethod(DataObjectMethodType.Select, false)]
    #endif
    #endif
    #endif
    public static ExcelGetBalBOC GetBOC(string storenumsql, string glacctnumsql, DateTime asofdate, bool includeopen, bool includeclosed, bool includeunposteddsrs, bool includeunpostedap, 
      bool includeunpostedinvje, bool includeunpostedgenjrn, bool isChild, bool objectsAreChildren, SqlConnection conn)
    {
      return DataPortal.Fetch<ExcelGetBalBOC>(new Criteria(storenumsql, glacctnumsql, asofdate, includeopen, includeclosed, includeunposteddsrs, includeunpostedap, includeunpostedinvje, includeunpostedgenjrn, isChild, objectsAreChildren, conn));
    }

    #endregion

    #region Data Access

    [Serializable()]
    protected class Criteria
    {
      public string storenumsql;
      public string glacctnumsql;
      public DateTime asofdate;
      public bool includeopen;
      public bool includeclosed;
      public bool includeunposteddsrs;
      public bool includeunpostedap;
      public bool includeunpostedinvje;
      public bool includeunpostedgenjrn;
      public bool IsChild;
      public bool ObjectsAreChildren;
      public SqlConnection conn;
      public Criteria(string storenumsql, string glacctnumsql, DateTime asofdate, bool includeopen, bool includeclosed, bool includeunposteddsrs, bool includeunpostedap, bool includeunpostedinvje, bool includeunpostedgenjrn, 
        bool isChild, bool objectsAreChildren, SqlConnection conn)
      {
        this.storenumsql = storenumsql;
        this.glacctnumsql = glacctnumsql;
        this.asofdate = asofdate;
        this.includeopen = includeopen;
        this.includeclosed = includeclosed;
        this.includeunposteddsrs = includeunposteddsrs;
        this.includeunpostedap = includeunpostedap;
        this.includeunpostedinvje = includeunpostedinvje;
        this.includeunpostedgenjrn = includeunpostedgenjrn;
        IsChild = isChild;
        ObjectsAreChildren = objectsAreChildren;
        this.conn = conn;
      }
    }

    public static void DeleteCollection()
    {
    }

    #if !PocketPC
    #if (!SILVERLIGHT) && (!ANDROID) && (!IOS)
    [Transactional(TransactionalTypes.TransactionScope)]
    #endif
    #endif
    protected override void DataPortal_Fetch(object criteria)
    {
      RaiseListChangedEvents = false;
      
      try
      {
        Criteria obj = (Criteria)criteria;
 
        bool weStartedConnection = false;
        if (obj.IsChild)
        {
          MarkAsChild();
        }
        if (obj.ObjectsAreChildren)
        {
          MarkObjectsAsChildren();
        }

        if (obj.conn == null)
        {
          obj.conn = new SqlConnection(Database.GetConnStr());
          weStartedConnection = true;
        }
        
        try
        {
          if (obj.conn.State == ConnectionState.Closed)
          {
            obj.conn.Open();
          }

          using (SqlCommand cm = obj.conn.CreateCommand())
          {
            cm.CommandType = CommandType.StoredProcedure;
            cm.CommandTimeout = 300;
            cm.CommandText = "ExcelGetBal";

            cm.Parameters.Add("@storenumsql", SqlDbType.VarChar, 3800).Value = obj.storenumsql;
            cm.Parameters.Add("@glacctnumsql", SqlDbType.VarChar, 3800).Value = obj.glacctnumsql;
            cm.Parameters.Add("@asofdate", SqlDbType.DateTime, 8).Value = obj.asofdate;
            cm.Parameters.Add("@includeopen", SqlDbType.Bit, 1).Value = obj.includeopen;
            cm.Parameters.Add("@includeclosed", SqlDbType.Bit, 1).Value = obj.includeclosed;
            cm.Parameters.Add("@includeunposteddsrs", SqlDbType.Bit, 1).Value = obj.includeunposteddsrs;
            cm.Parameters.Add("@includeunpostedap", SqlDbType.Bit, 1).Value = obj.includeunpostedap;
            cm.Parameters.Add("@includeunpostedinvje", SqlDbType.Bit, 1).Value = obj.includeunpostedinvje;
            cm.Parameters.Add("@includeunpostedgenjrn", SqlDbType.Bit, 1).Value = obj.includeunpostedgenjrn;
            cm.Parameters.Add("@userid", SqlDbType.Int, 4).Value = LibTools.UserID;

            using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
            {
              while (dr.Read())
              {
                if (obj.ObjectsAreChildren)
                {
                  Add(ExcelGetBalBO.GetChild(dr));
                }
                else
                {
                  Add(ExcelGetBalBO.Get(dr));
                }
              }
              dr.Close();
            }
          }

        }
        finally
        {
          if (weStartedConnection)
          {
            obj.conn.Close();
            obj.conn.Dispose();
          }
        }
      }
      finally
      {
        RaiseListChangedEvents = true;
      }
    }
    #endregion
  }
}
