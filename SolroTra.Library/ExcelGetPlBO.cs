/*
 * Wraps one row of six nullable decimal amounts in a CSLA editable business object. It is the item
 * type that ExcelGetPlBOC loads. Factories create an empty object or fill one from a
 * SafeDataReader row, optionally marked as a child so it is saved through its parent. Fetch copies
 * the six columns by position into the backing fields and marks the object old. Insert, update and
 * delete each use the inherited conn when set, or else open and dispose their own connection. A
 * successful insert or update ends with MarkOld.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace SolroTra.Library
{
	[Serializable()]
	public class ExcelGetPlBO : ExcelGetPlBaseBO<ExcelGetPlBO>
	{
		/// <summary>
		/// New Guid per instance, returned by GetIdValue, so rows with identical amounts are still
		/// separate objects.
		/// </summary>
		private System.Guid _guid = Guid.NewGuid();

		#region Factory Methods
		private ExcelGetPlBO() { /* require use of factory methods */ }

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


		internal static ExcelGetPlBO New()
		{
			return new ExcelGetPlBO();
		}

		internal static ExcelGetPlBO NewChild()
		{
			ExcelGetPlBO obj = new ExcelGetPlBO();
			// Child objects are saved through their parent collection; CSLA refuses a direct Save
			// on them.
			obj.MarkAsChild();
			return obj;
		}

		internal static ExcelGetPlBO Get(SafeDataReader dr)
		{
			ExcelGetPlBO obj = new ExcelGetPlBO();
			obj.Fetch(dr);
			return obj;
		}

		internal static ExcelGetPlBO GetChild(SafeDataReader dr)
		{
			ExcelGetPlBO obj = new ExcelGetPlBO();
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
			public Decimal? currentamount;
			public Decimal? historicalamount;
			public Decimal? unposteddsramount;
			public Decimal? unpostedapamount;
			public Decimal? unpostedinvjeamount;
			public Decimal? unpostedgenjrnamount;
			public Criteria(bool isChild, Decimal? currentamount, Decimal? historicalamount, Decimal? unposteddsramount, Decimal? unpostedapamount, Decimal? unpostedinvjeamount, Decimal? unpostedgenjrnamount)
			{
				this.IsChild = isChild;
				this.currentamount = currentamount;
				this.historicalamount = historicalamount;
				this.unposteddsramount = unposteddsramount;
				this.unpostedapamount = unpostedapamount;
				this.unpostedinvjeamount = unpostedinvjeamount;
				this.unpostedgenjrnamount = unpostedgenjrnamount;
			}
		}

		/// <summary>
		/// Copies the six current property values, in the order the Criteria constructor expects
		/// them.
		/// </summary>
		protected override object GetDeleteCriteria()
		{
			return new Criteria(this.IsChild, this.currentamount, this.historicalamount, this.unposteddsramount, this.unpostedapamount, this.unpostedinvjeamount, this.unpostedgenjrnamount);
		}

		protected void Fetch(SafeDataReader dr)
		{
			// value properties
			int i = 0;
			// Ordinals 0 to 5 are read in this order, so the procedure's result set must return
			// the amounts in exactly this column order. MarkOld afterwards leaves the loaded
			// object old and not dirty.
			this._currentamount = dr.GetNullableDecimal(i++);
			this._historicalamount = dr.GetNullableDecimal(i++);
			this._unposteddsramount = dr.GetNullableDecimal(i++);
			this._unpostedapamount = dr.GetNullableDecimal(i++);
			this._unpostedinvjeamount = dr.GetNullableDecimal(i++);
			this._unpostedgenjrnamount = dr.GetNullableDecimal(i++);
			this.MarkOld();
		}

		/// <summary>
		/// Called by DataPortal.Update when the object is new.
		/// </summary>
		[TransactionalAttribute(TransactionalTypes.TransactionScope)]
		protected override void DataPortal_Insert()
		{
			bool didWeCreateTheConnection = false;

			// A connection already in conn is reused and left open. Only one created here is
			// closed and disposed in the finally block.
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

			// Reached only after every step succeeded, so a later save on this object goes to
			// DataPortal_Update.
			MarkOld();
		}

		/// <summary>
		/// Called by DataPortal.Update when the object already exists.
		/// </summary>
		[TransactionalAttribute(TransactionalTypes.TransactionScope)]
		protected override void DataPortal_Update()
		{
			// An unchanged object returns at once without touching the database.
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

						// Zero affected rows is treated as a concurrency conflict. The exception
						// skips the remaining steps and MarkOld and aborts the transaction scope,
						// leaving the object dirty.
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
