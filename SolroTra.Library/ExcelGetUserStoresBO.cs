/*
 * Represents one row returned by the ExcelGetUserStores stored procedure as a CSLA business object
 * that holds a nullable store number. Factory methods build new or fetched instances, either as
 * roots or as children, and Fetch fills the store number from the reader and marks the object old.
 * Insert, update and delete share one connection pattern. They reuse the inherited conn when it is
 * set, or else open a local connection for the call and close, dispose and clear it in finally.
 * The save paths run the statement, ReselectRecord, UpdateDetailTables and the extra procedures in
 * that order before marking the object old.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace SolroTra.Library
{
    /// <summary>
    /// Stored Procedure: ExcelGetUserStores
    /// </summary>
    [System.Serializable()] 
    public class ExcelGetUserStoresBO : ExcelGetUserStoresBaseBO<ExcelGetUserStoresBO> 
    {
        #region DataFields

        /// <summary>
        /// Returned by GetIdValue as the object's identity; every instance gets its own Guid, so
        /// identity does not depend on the store number.
        /// </summary>
        private System.Guid _guid = System.Guid.NewGuid();
		
        #endregion

        #region Constructor

        /// <summary>
        /// Private, so instances come only from the factory methods below, which decide child
        /// status and whether values are loaded from a reader.
        /// </summary>
        private ExcelGetUserStoresBO()
        {
            /* Require use of factory methods */
        }

        #endregion

        #region Business Rules
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
        }
        #endregion

        #region Authorization Rules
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
        #endregion

        #region Factory Methods
        internal static ExcelGetUserStoresBO New()
        {
            return new ExcelGetUserStoresBO();
        }

        internal static ExcelGetUserStoresBO NewChild()
        {
            ExcelGetUserStoresBO child = new ExcelGetUserStoresBO();
            // Child objects are saved through their parent collection, not by calling Save on the
            // object itself.
            child.MarkAsChild();
            return child;
        }

        internal static ExcelGetUserStoresBO Get(SafeDataReader dr)
        {
            ExcelGetUserStoresBO obj = new ExcelGetUserStoresBO();
            // Fetch also calls MarkOld, so a fetched object is treated as existing data rather
            // than a new insert when saved.
            obj.Fetch(dr);
            return obj;
        }

        internal static ExcelGetUserStoresBO GetChild(SafeDataReader dr)
        {
            ExcelGetUserStoresBO child = new ExcelGetUserStoresBO();
            child.Fetch(dr);
            child.MarkAsChild();
            return child;
        }
        #endregion

        #region GetIdValue, GetDeleteCriteria
        protected override object GetIdValue()
        {
            return _guid;
        }

        protected override object GetDeleteCriteria()
        {
            // The delete criteria capture the child flag and the current storenum at the time of
            // deletion.
            return new Criteria(this.IsChild, this.storenum);
        }
        #endregion

        #region Criteria
        [System.Serializable()] protected class Criteria
        {
            public bool IsChild;
            public int? storenum;

            public Criteria(bool isChild, int? storenum)
            {
                this.IsChild = isChild;
                this.storenum = storenum;
            }
        }
		#endregion

        #region Other DataAccess

        /// <summary>
        /// Columns are read by position starting at 0, and only the first column is used; a
        /// database NULL becomes a null storenum, and MarkOld leaves the object not new and not
        /// dirty.
        /// </summary>
        protected void Fetch(SafeDataReader dr)
        {
            // Value properties
            int i = 0;
            this._storenum = dr.GetNullableInt32(i++);
            MarkOld();
        }

        private string GetInsertStatement()
        {
            return ""; 

		}

        private string GetUpdateStatement()
        {
            return "";
        }

        /// <summary>
        /// Returns the affected row count, which DataPortal_Update uses for its concurrency check.
        /// </summary>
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


        /// <summary>
        /// The TransactionScope attribute makes the statement, reselect, detail-table updates and
        /// extra procedures commit or roll back together.
        /// </summary>
        [Transactional(TransactionalTypes.TransactionScope)]
        protected override void DataPortal_Insert()
        {
            // Check for local connection
            bool LocalConn = false;
            // A connection already set, for example one shared by a parent, is reused and left
            // open; otherwise a local one is created and flagged for cleanup.
            if (this.conn == null)
            {
                this.conn = new SqlConnection(Database.GetConnStr());
                LocalConn = true;
            }
            try
            {
                // Opens only a closed connection, so a shared connection that is already open is
                // used as it is.
                if (this.conn.State == System.Data.ConnectionState.Closed)
                    this.conn.Open();

                using (SqlCommand cm = this.conn.CreateCommand())
                {
                    cm.CommandText = GetInsertStatement();
                    DoInsertUpdate(cm);
                    // Runs on the same command and connection as the insert, so the follow-up work
                    // joins the same transaction.
                    ReselectRecord(cm);
                    this.UpdateDetailTables();
                    RunExtraProcedureOnInsert();
                    RunExtraProcedureOnSave();
                }
            }
            finally
            {
                // Only a locally created connection is torn down; a shared one stays open for its
                // owner.
                if (LocalConn)
                    {
                    this.conn.Close();
                    this.conn.Dispose();
                    this.conn = null;
                }
            }
            // Reached only when no exception was thrown, so a failed insert leaves the object
            // marked new.
            MarkOld();
        }

        [Transactional(TransactionalTypes.TransactionScope)]
        protected override void DataPortal_Update()
        {
            // An object that is not dirty skips the whole update, and no connection is opened.
            if (IsDirty)
            {
                int numRows;
                // Check for local connection
                bool LocalConn = false;
                if (this.conn == null)
                {
                    this.conn = new SqlConnection(Database.GetConnStr());
                    LocalConn = true;
                }
                try
                {
                    if (this.conn.State == System.Data.ConnectionState.Closed)
                        this.conn.Open();

                    using (SqlCommand cm = this.conn.CreateCommand())
                    {
                        cm.CommandText = GetUpdateStatement();
                        numRows = DoInsertUpdate(cm);
                        // Zero affected rows is treated as a concurrency conflict, and the
                        // exception rolls back the transaction before reselect or detail updates
                        // run.
                        if (numRows == 0)
                            throw new DBConcurrencyException("Another user has changed this record since you " +
                                                             "pulled it up.  You will not be able to save your " +
                                                             "changes.");
                        // ExecuteNonQuery returns -1 when no row count is reported, so in that
                        // case reselect is skipped but detail tables and the save procedure still
                        // run.
                        if(numRows > 0)
                         ReselectRecord(cm);
                        this.UpdateDetailTables();
                        RunExtraProcedureOnSave();
                    }
                }
                finally
                {
                    if (LocalConn)
                    {
                        this.conn.Close();
                        this.conn.Dispose();
                        this.conn = null;
                    }
                }
                MarkOld();
            }
        }

        protected override void DataPortal_DeleteSelf()
        {
            // Routes self-deletion through DataPortal.Delete with GetDeleteCriteria, so it ends in
            // DataPortal_Delete below.
            Csla.DataPortal.Delete(GetDeleteCriteria());
        }

        [Transactional(TransactionalTypes.TransactionScope)]
        protected override void DataPortal_Delete(object criteria)
        {

            // Check for local connection
            bool LocalConn = false;
            if (this.conn == null)
            {
                this.conn = new SqlConnection(Database.GetConnStr());
                LocalConn = true;
            }
            try
            {
                if (this.conn.State == System.Data.ConnectionState.Closed)
                    this.conn.Open();

                using (SqlCommand cm = this.conn.CreateCommand())
                {
                    // Sets the command type to plain text explicitly before running the generated
                    // delete statement.
                    cm.CommandType = CommandType.Text;
                    cm.CommandText = GetDeleteStatement(criteria);
                    DoDelete(cm);
                }
            }
            finally
            {
                if (LocalConn)
                {
                    this.conn.Close();
                    this.conn.Dispose();
                    this.conn = null;
                }
            }
        }
        #endregion

    }
}
