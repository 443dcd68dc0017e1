/*
 * Wraps one nullable decimal amount, read from a query row, in a CSLA editable business object.
 * Static factories build it empty or from a SafeDataReader row, optionally marked as a child so it
 * is saved through its parent. Insert and update run a text command on the inherited conn, then
 * the detail-table and extra-procedure hooks, then MarkOld. Delete rebuilds a Criteria from the
 * current amount and routes it back through the data portal.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace SolroTra.Library
{
	[Serializable()]
	public class ExcelGetBudBO : ExcelGetBudBaseBO<ExcelGetBudBO>
	{
		/// <summary>
		/// New Guid per instance, returned by GetIdValue, so two objects holding the same amount
		/// still count as different objects.
		/// </summary>
		private System.Guid _guid = Guid.NewGuid();

		#region Factory Methods
		private ExcelGetBudBO() { /* require use of factory methods */ }

		#region Csla Factory Methods

		protected override void AddAuthorizationRules()
		{
		}

		/// <summary>
		/// This and the three checks below always return true, so no caller is refused.
		/// </summary>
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


		internal static ExcelGetBudBO New()
		{
			return new ExcelGetBudBO();
		}

		internal static ExcelGetBudBO NewChild()
		{
			ExcelGetBudBO obj = new ExcelGetBudBO();
			// A child object is saved through its parent collection, and CSLA refuses a direct
			// Save call on it.
			obj.MarkAsChild();
			return obj;
		}

		internal static ExcelGetBudBO Get(SafeDataReader dr)
		{
			ExcelGetBudBO obj = new ExcelGetBudBO();
			obj.Fetch(dr);
			return obj;
		}

		internal static ExcelGetBudBO GetChild(SafeDataReader dr)
		{
			ExcelGetBudBO obj = new ExcelGetBudBO();
			obj.Fetch(dr);
			obj.MarkAsChild();
			return obj;
		}



		protected override object GetIdValue()
		{
			return _guid;
		}

		#endregion
		#endregion

		#region BusinessRules

		protected override void AddBusinessRules()
		{
			base.AddBusinessRules();
		}
		#endregion

		#region Data Access
		#region Data Access Portal
		[Serializable()]
		protected class Criteria
		{
			public bool IsChild;
			public Decimal? amount;
			public Criteria(bool isChild, Decimal? amount)
			{
				this.IsChild = isChild;
				this.amount = amount;
			}
		}

		protected override object GetDeleteCriteria()
		{
			return new Criteria(this.IsChild, this.amount);
		}

		protected void Fetch(SafeDataReader dr)
		{
			// value properties
			int i = 0;
			// Reads by column position, so the amount must be the first column of the row. MarkOld
			// then clears the new and dirty flags, so the next save takes the update path.
			this._amount = dr.GetNullableDecimal(i++);
			this.MarkOld();
		}

		/// <summary>
		/// Called by DataPortal.Update when the object is new.
		/// </summary>
		[TransactionalAttribute(TransactionalTypes.TransactionScope)]
		protected override void DataPortal_Insert()
		{
			bool didWeCreateTheConnection = false;

			// A connection the caller already put in conn is used as is and left open. Only a
			// connection created here is closed and disposed in the finally block.
			if (conn == null)
			{
				conn = new SqlConnection(Database.GetConnStr());
				didWeCreateTheConnection = true;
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
				if (didWeCreateTheConnection)
				{
					conn.Close();
					conn.Dispose();
				}
			}

			// Reached only when every step above succeeded. After this the object is no longer
			// new, so a later save goes to DataPortal_Update.
			MarkOld();
		}

		/// <summary>
		/// Called by DataPortal.Update when the object already exists.
		/// </summary>
		[TransactionalAttribute(TransactionalTypes.TransactionScope)]
		protected override void DataPortal_Update()
		{
			// An unchanged object returns at once without opening a connection.
			if (IsDirty)
			{
				int ra;
				bool didWeCreateTheConnection = false;

				if (conn == null)
				{
					conn = new SqlConnection(Database.GetConnStr());
					didWeCreateTheConnection = true;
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

						ra = DoInsertUpdate(cm);

						// Zero affected rows counts as a concurrency conflict. The exception skips
						// the detail tables and MarkOld, so the object stays dirty, and it aborts
						// the transaction scope.
						if (ra == 0)
						{
							throw new DBConcurrencyException("Another user has changed this record since you pulled it up.  You will not be able to save your changes.");
						}

						// ExecuteNonQuery returns -1 when no row count is reported, so a negative
						// result neither throws nor reselects.
						if (ra > 0)
						{
							ReselectRecord(cm);
						}

						UpdateDetailTables();
						RunExtraProcedureOnSave();
					}
				}
				finally
				{
					if (didWeCreateTheConnection)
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
			// The data portal passes this criteria on to DataPortal_Delete below.
			DataPortal.Delete(GetDeleteCriteria());
		}

		[TransactionalAttribute(TransactionalTypes.TransactionScope)]
		protected override void DataPortal_Delete(object criteria)
		{

			bool didWeCreateTheConnection = false;

			if (conn == null)
			{
				conn = new SqlConnection(Database.GetConnStr());
				didWeCreateTheConnection = true;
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
				if (didWeCreateTheConnection)
				{
					conn.Close();
					conn.Dispose();
				}
			}
		}
		#endregion
		#region Data Access Methods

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

		private void ReselectRecord(SqlCommand cm)
		{
		}

		/// <summary>
		/// Build the SQL statement used to delete the current object.
		/// </summary>
		private string GetDeleteStatement(object criteria)
		{
			return "";
		}

		private int DoDelete(SqlCommand cm)
		{
			return cm.ExecuteNonQuery();
		}
		#endregion
		#endregion
	}
}
