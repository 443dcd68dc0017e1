/*
 * Runs the ExcelGetGlDesc stored procedure for an account number and hands back the description it
 * produces. The static Execute overloads pack their arguments into a Criteria and wrap it in an
 * ExecuteCommand. They then pass it to DataPortal.Execute, which runs DataPortal_Execute inside a
 * transaction scope. The description travels as an input/output parameter, and the returned value
 * is written back into crit.description. Callers read the result from the crit field of the
 * command that Execute returns.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace SolroTra.Library
{
    [Serializable()]
    public class ExcelGetGlDescBO : ExcelGetGlDescBaseBO<ExcelGetGlDescBO>
    {
        #region Factory Methods
        private ExcelGetGlDescBO() { /* require use of factory methods */ }

        #region Data Access
        #region Data Access Portal
        // called after the procedure has run
        // connection is already open when this is called, no need to close it
        public static void RunExtraProcedureOnExecute(object criteria)
        {
            ExcelGetGlDescBO.Criteria crit = (ExcelGetGlDescBO.Criteria)criteria;
        }

        [Serializable()]
        public class Criteria
        {
            public String acctnum;
            public String description;
            /// <summary>
            /// Optional connection to run on. When it is null, DataPortal_Execute opens its own and
            /// disposes it afterwards, while a supplied connection is left open.
            /// </summary>
            public SqlConnection conn;
            public Criteria(String acctnum, String description, SqlConnection conn)
            {
                this.acctnum = acctnum;
                this.description = description;
                this.conn = conn;
            }
        }

        public static ExcelGetGlDescBO.ExecuteCommand Execute(String acctnum, String description)
        {
            // Passes a null connection, so the command creates and closes its own.
            return DataPortal.Execute<ExecuteCommand>(new ExecuteCommand(new Criteria(acctnum, description, null)));
        }

        public static ExcelGetGlDescBO.ExecuteCommand Execute(String acctnum, String description, SqlConnection conn)
        {
            return DataPortal.Execute<ExecuteCommand>(new ExecuteCommand(new Criteria(acctnum, description, conn)));
        }

        [Serializable()]
        public class ExecuteCommand : CommandBase
        {
            public Criteria crit;
            public ExecuteCommand(Criteria crit)
            {
                this.crit = crit;
            }

            [TransactionalAttribute(TransactionalTypes.TransactionScope)]
            protected override void DataPortal_Execute()
            {
                bool didWeCreateTheConnection = false;
                if (crit.conn == null)
                {
                    crit.conn = new SqlConnection(Database.GetConnStr());
                    didWeCreateTheConnection = true;
                }
                try
                {
                    if (crit.conn.State == ConnectionState.Closed) { crit.conn.Open(); }
                    using (SqlCommand cm = crit.conn.CreateCommand())
                    {
                        cm.CommandType = CommandType.StoredProcedure;
				// Gives the procedure up to 300 seconds before the call times out.
				cm.CommandTimeout = 300;
                        cm.CommandText = "ExcelGetGlDesc";
                        cm.Parameters.Add("@acctnum", SqlDbType.VarChar, 8).Value = crit.acctnum;
                        cm.Parameters.Add("@description", SqlDbType.VarChar, 35).Value = crit.description;
				// InputOutput lets the procedure read the given description and send a new one
				// back in the same parameter.
				cm.Parameters["@description"].Direction = ParameterDirection.InputOutput;
                        cm.Parameters.Add("@userid", SqlDbType.Int).Value = LibTools.UserID;
                        cm.ExecuteNonQuery();
                        // A database NULL arrives as DBNull.Value, which passes this check and
                        // becomes an empty string through ToString.
                        if (cm.Parameters["@description"].Value != null)
                        {
                            crit.description = cm.Parameters["@description"].Value.ToString();
                        }
                    }
                    RunExtraProcedureOnExecute(crit);
                }
                finally
                {
                    if (didWeCreateTheConnection)
                    {
                        crit.conn.Close();
                        crit.conn.Dispose();
                    }
                }
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
