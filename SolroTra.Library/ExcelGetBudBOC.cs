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
  public class ExcelGetBudBOC : ExcelGetBudBaseBOC<ExcelGetBudBOC, ExcelGetBudBO>
  {
    private ExcelGetBudBOC()
    { }

    #region SetDefaults

    protected override void SetDefaultValues(ExcelGetBudBO obj)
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

    public ExcelGetBudBO AddRecord()
    {
      ExcelGetBudBO obj;

      if (ObjectsAreChildren)
      {
        obj = SetDefaults(ExcelGetBudBO.NewChild());
      }
      else
      {
        obj = SetDefaults(ExcelGetBudBO.New());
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

    public static ExcelGetBudBOC NewCollection(bool isChild, bool objectsAreChildren)
    {
      ExcelGetBudBOC obj = new ExcelGetBudBOC();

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

    public static ExcelGetBudBOC NewCollection()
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
    public static ExcelGetBudBOC GetBOC(string storenumsql, string glacctnumsql, string codesql, DateTime startdate, DateTime enddate)
    {
      return GetBOC(storenumsql, glacctnumsql, codesql, startdate, enddate, false, false, null);
    }

    #if !PocketPC
    #if !SILVERLIGHT
    #if (WINFORMS)
    [DataObjectMethod(DataObjectMethodType.Select, false)]
    #endif
    #endif
    #endif
    public static ExcelGetBudBOC GetBOC(string storenumsql, string glacctnumsql, string codesql, DateTime startdate, DateTime enddate, SqlConnection conn)
    {
      return GetBOC(storenumsql, glacctnumsql, codesql, startdate, enddate, false, false, conn);
    }

    #if !PocketPC
    #if !SILVERLIGHT
    #if (WINFORMS)
    [DataObjectMethod(DataObjectMethodType.Select, false)]
    #endif
    #endif
    #endif
    public static ExcelGetBudBOC GetBOC(string storenumsql, string glacctnumsql, string codesql, DateTime startdate, DateTime enddate, bool isChild, bool objectsAreChildren)
    {
      return GetBOC(storenumsql, glacctnumsql, codesql, startdate, enddate, isChild, objectsAreChildren, null);
    }

    #if !PocketPC
    #if !SILVERLIGHT
    #if (WINFORMS)
    [DataObjectMethod(DataObjectMethodType.Select, false)]
    #endif
    #endif
    #endif
    public static ExcelGetBudBOC GetBOC(string storenumsql, string glacctnumsql, string codesql, DateTime startdate, DateTime enddate, bool isChild, bool objectsAreChildren, SqlConnection conn)
    {
      return DataPortal.Fetch<ExcelGetBudBOC>(new Criteria(storenumsql, glacctnumsql, codesql, startdate, enddate, isChild, objectsAreChildren, conn));
    }

    #endregion

    #region Data Access

    [Serializable()]
    protected class Criteria
    {
      public string storenumsql;
      public string glacctnumsql;
      public string codesql;
      public DateTime startdate;
      public DateTime enddate;
      public bool IsChild;
      public bool ObjectsAreChildren;
      public SqlConnection conn;
      public Criteria(string storenumsql, string glacctnumsql, string codesql, DateTime startdate, DateTime enddate, bool isChild, bool objectsAreChildren, SqlConnection conn)
      {
        this.storenumsql = storenumsql;
        this.glacctnumsql = glacctnumsql;
        this.codesql = codesql;
        this.startdate = startdate;
        this.enddate = enddate;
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
            cm.CommandText = "ExcelGetBud";

            cm.Parameters.Add("@storenumsql", SqlDbType.VarChar, 3800).Value = obj.storenumsql;
            cm.Parameters.Add("@glacctnumsql", SqlDbType.VarChar, 3800).Value = obj.glacctnumsql;
            cm.Parameters.Add("@codesql", SqlDbType.VarChar, 3800).Value = obj.codesql;
            cm.Parameters.Add("@startdate", SqlDbType.DateTime, 8).Value = obj.startdate;
            cm.Parameters.Add("@enddate", SqlDbType.DateTime, 8).Value = obj.enddate;
            cm.Parameters.Add("@userid", SqlDbType.Int, 4).Value = LibTools.UserID;

            using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
            {
              while (dr.Read())
              {
                if (obj.ObjectsAreChildren)
                {
                  Add(ExcelGetBudBO.GetChild(dr));
                }
                else
                {
                  Add(ExcelGetBudBO.Get(dr));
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
