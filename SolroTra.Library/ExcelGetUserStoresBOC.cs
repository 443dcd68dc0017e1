/*
 * Loads the rows of the ExcelGetUserStores stored procedure, called with a user id and a
 * store-number SQL string, into a CSLA collection of ExcelGetUserStoresBO objects. The GetBOC
 * overloads fill in defaults (not a child, items not children, no connection) and funnel into one
 * that sends a Criteria through DataPortal.Fetch, which ends in DataPortal_Fetch. That fetch
 * applies the child flags, reuses a supplied connection or opens a local one, and adds one
 * business object per result row. AddRecord and AddNewCore use the same ObjectsAreChildren flag,
 * so items added later match the fetched ones.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
namespace SolroTra.Library
{
    [Serializable]
    public class ExcelGetUserStoresBOC :
        ExcelGetUserStoresBaseBOC<ExcelGetUserStoresBOC, ExcelGetUserStoresBO> 
    {
        #region Overrides
        protected override void SetDefaultValues(ExcelGetUserStoresBO obj) 
        {
            base.SetDefaultValues(obj);
        }
        #endregion

        #region Authorization Rules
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

        #region  AddRecord
        /// <summary>
        /// Creates a child or root item to match ObjectsAreChildren, passes it through SetDefaults
        /// before adding it, and returns it so the caller can fill it in.
        /// </summary>
        public ExcelGetUserStoresBO AddRecord()
        {
            ExcelGetUserStoresBO child;

            // Decide if this object will be added as a child or non child object
            if (this.ObjectsAreChildren)
                child = SetDefaults(ExcelGetUserStoresBO.NewChild());
            else
                child = SetDefaults(ExcelGetUserStoresBO.New());

            this.Add(child);
            // Return the newly added child object
            return child;
        }
        #endregion

        #region AddNewCore

        /// <summary>
        /// Data binding's add-new request is routed here, so bound new rows get the same defaults
        /// and child flag as AddRecord.
        /// </summary>
        protected override object  AddNewCore()
        {
            return AddRecord();
        }
        #endregion

        #region  NewCollection
        public static ExcelGetUserStoresBOC NewCollection()
        {
            // The parameterless form makes both the collection and its items children, unlike
            // GetBOC, whose defaults are both false.
            return NewCollection(true, true);
        }
    
        public static ExcelGetUserStoresBOC NewCollection(bool isChild, bool objectsAreChildren)
        {
            ExcelGetUserStoresBOC collection = new ExcelGetUserStoresBOC();

            if (isChild) 
                collection.MarkAsChild();
            if (objectsAreChildren)
                collection.MarkObjectsAsChildren();

            return collection;
          
        }
        #endregion

        #region  BOCs

        public static ExcelGetUserStoresBOC GetBOC(int userid, string storenumsql) 
        {
            return GetBOC(userid, storenumsql, false, false, null);
        
        }

        public static ExcelGetUserStoresBOC GetBOC(
         int userid, string storenumsql, SqlConnection conn)
        {
            return GetBOC(userid, storenumsql, false, false, conn);
        
        }

        public static ExcelGetUserStoresBOC GetBOC(
          int userid, string storenumsql, bool isChild, bool objectsAreChildren)

        {
            return GetBOC(userid, storenumsql, isChild, objectsAreChildren, null);
        
        }
     
        public static ExcelGetUserStoresBOC GetBOC(
          int userid, string storenumsql, bool isChild, 
          bool objectsAreChildren, SqlConnection conn)
        {
            // The connection travels inside Criteria; DataPortal_Fetch uses it if it is set.
            return DataPortal.Fetch<ExcelGetUserStoresBOC>(new Criteria(userid,
                 storenumsql, isChild, objectsAreChildren, conn));
        }
        #endregion

        #region Deletes
        public static void DeleteCollection()
        {
        }
        #endregion

        #region  Constructor

        private ExcelGetUserStoresBOC()
        { }

        #endregion

        #region DataPortal_Fetch
        [Transactional(TransactionalTypes.TransactionScope)]
        protected override void DataPortal_Fetch(object criteria) 
        {
            // List-change events are off while rows load, so bound controls are not notified once
            // per row; the outer finally turns them back on even if the fetch throws.
            this.RaiseListChangedEvents = false;
            try 
            {
                Criteria crit = (Criteria)criteria;
                bool isLocal = false;
                // Child flags are applied before any rows are added, so the flags and the items
                // added below agree.
                if (crit.IsChild)
                    MarkAsChild();
                if (crit.ObjectsAreChildren)
                    MarkObjectsAsChildren();
                // Without a supplied connection, a local one is created and later closed, disposed
                // and cleared; a supplied one is left open.
                if (crit.conn == null)
                {
                    crit.conn = new SqlConnection(Database.GetConnStr());
                    isLocal = true;
                }
                try
                {
                    if(crit.conn.State == System.Data.ConnectionState.Closed)
                        crit.conn.Open();
                    using (SqlCommand command = crit.conn.CreateCommand())
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // Allows the procedure up to 300 seconds before the command times out.
                        command.CommandTimeout = 300;
                        command.CommandText = "ExcelGetUserStores";
                        command.Parameters.Add("@userid", SqlDbType.Int, 4).Value=crit.userid;
                        // storenumsql is sent as VarChar sized 3800, so longer text is cut to that
                        // length by the parameter.
                        command.Parameters.Add("@storenumsql", SqlDbType.VarChar, 3800).Value=crit.storenumsql;
                        using (SafeDataReader dr = new SafeDataReader(command.ExecuteReader()))
                        {
                            while (dr.Read())
                            {
                                // Each row becomes a child or root object according to the same
                                // flag used by AddRecord.
                                if(crit.ObjectsAreChildren)
                                    this.Add(ExcelGetUserStoresBO.GetChild(dr));
                                else
                                    this.Add(ExcelGetUserStoresBO.Get(dr));
                            }
                            dr.Close();
                        }
                    }
                }
                finally
                {
                    if (isLocal) 
                    {
                        crit.conn.Close();
                        crit.conn.Dispose();
                        // Clearing crit.conn leaves no reference to a disposed connection in the
                        // criteria.
                        crit.conn = null;
                    }
                }
            }
            finally 
            {
                this.RaiseListChangedEvents = true;
            }
        }
        #endregion

  
        /// <summary>
        /// Carries the GetBOC arguments through DataPortal.Fetch to DataPortal_Fetch.
        /// </summary>
        [Serializable]
        protected class Criteria
        {
            public int userid;
            public string storenumsql;
            public bool IsChild;
            public bool ObjectsAreChildren;
            public SqlConnection conn;

            public Criteria(int userid, string storenumsql, bool isChild, bool objectsAreChildren,
                SqlConnection conn)
            {
                this.userid = userid;
                this.storenumsql = storenumsql;
                this.IsChild = isChild;
                this.ObjectsAreChildren = objectsAreChildren;
                this.conn = conn;

            }
       
        }
    }
}
