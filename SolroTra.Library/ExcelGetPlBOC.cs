/*
 * Loads the rows returned by the ExcelGetPl stored procedure into a CSLA business list of
 * ExcelGetPlBO items, and lets bound controls add rows to it. The GetBOC overloads fill in
 * defaults and all funnel into one overload, which builds a Criteria and calls DataPortal.Fetch.
 * DataPortal.Fetch runs DataPortal_Fetch inside a transaction scope. That method applies the child
 * flags, passes every filter as a procedure parameter, and turns each returned row into one item.
 * AddRecord and NewCollection create rows and empty lists without touching the database.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla.Data;
using Csla;

namespace SolroTra.Library
{
	[Serializable]
	public class ExcelGetPlBOC : ExcelGetPlBaseBOC<ExcelGetPlBOC,ExcelGetPlBO>
	{

		#region DefaultValues
		protected override void SetDefaultValues(ExcelGetPlBO obj)
		{
			base.SetDefaultValues(obj);
		}
		#endregion

		#region Factory Methods
		private ExcelGetPlBOC() { /* require use of factory methods */ }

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

		/// <summary>
		/// This adds a new ExcelGetPl object to the collection.
		/// </summary>
		public ExcelGetPlBO AddRecord()
		{
			ExcelGetPlBO obj;
			// New items follow the list's ObjectsAreChildren flag, so rows added here are the same
			// kind that DataPortal_Fetch adds.
			if (this.ObjectsAreChildren == true)
			{
				obj = SetDefaults(ExcelGetPlBO.NewChild());
			}
			else
			{
				obj = SetDefaults(ExcelGetPlBO.New());
			}
			Add(obj);
			return obj;
		}
		
		/// <summary>
		/// BindingList hook called when a bound grid asks for a new row. It goes through AddRecord,
		/// so the row gets the same child marking and defaults.
		/// </summary>
		protected override object AddNewCore()
		{
			return AddRecord();
		}


		public static ExcelGetPlBOC NewCollection()
		{
			// Defaults to a child list holding child items. The GetBOC overloads instead default
			// both flags to false.
			return NewCollection(true, true);
		}

		public static ExcelGetPlBOC NewCollection(bool isChild, bool objectsAreChildren)
		{
			ExcelGetPlBOC col = new ExcelGetPlBOC();
			// A child list is saved through its owning parent, not on its own.
			if (isChild == true) { col.MarkAsChild(); }
			if (objectsAreChildren == true) { col.MarkObjectsAsChildren(); }
			return col;
		}

		public static ExcelGetPlBOC GetBOC(string storenumsql, string glacctnumsql, string cogsglacctnumsql, DateTime startdate, DateTime enddate, Boolean includeopen, Boolean includeclosed, Boolean includeunposteddsrs, Boolean includeunpostedap, Boolean includeunpostedinvje, Boolean includeunpostedgenjrn)
		{
			// Defaults isChild and objectsAreChildren to false and the connection to null, so the
			// fetch opens and closes its own connection.
			return ExcelGetPlBOC.GetBOC(storenumsql, glacctnumsql, cogsglacctnumsql, startdate, enddate, includeopen, includeclosed, includeunposteddsrs, includeunpostedap, includeunpostedinvje, includeunpostedgenjrn, false, false, null);
		}

		public static ExcelGetPlBOC GetBOC(string storenumsql, string glacctnumsql, string cogsglacctnumsql, DateTime startdate, DateTime enddate, Boolean includeopen, Boolean includeclosed, Boolean includeunposteddsrs, Boolean includeunpostedap, Boolean includeunpostedinvje, Boolean includeunpostedgenjrn, SqlConnection conn)
		{
			return ExcelGetPlBOC.GetBOC(storenumsql, glacctnumsql, cogsglacctnumsql, startdate, enddate, includeopen, includeclosed, includeunposteddsrs, includeunpostedap, includeunpostedinvje, includeunpostedgenjrn, false, false, conn);
		}

		public static ExcelGetPlBOC GetBOC(string storenumsql, string glacctnumsql, string cogsglacctnumsql, DateTime startdate, DateTime enddate, Boolean includeopen, Boolean includeclosed, Boolean includeunposteddsrs, Boolean includeunpostedap, Boolean includeunpostedinvje, Boolean includeunpostedgenjrn, Boolean isChild, Boolean objectsAreChildren)
		{
			return ExcelGetPlBOC.GetBOC(storenumsql, glacctnumsql, cogsglacctnumsql, startdate, enddate, includeopen, includeclosed, includeunposteddsrs, includeunpostedap, includeunpostedinvje, includeunpostedgenjrn, isChild, objectsAreChildren, null);
		}

		/// <summary>
		/// Every other GetBOC overload ends here. The arguments reach DataPortal_Fetch unchanged
		/// inside the Criteria.
		/// </summary>
		public static ExcelGetPlBOC GetBOC(string storenumsql, string glacctnumsql, string cogsglacctnumsql, DateTime startdate, DateTime enddate, Boolean includeopen, Boolean includeclosed, Boolean includeunposteddsrs, Boolean includeunpostedap, Boolean includeunpostedinvje, Boolean includeunpostedgenjrn, Boolean isChild, Boolean objectsAreChildren, SqlConnection conn)
		{
			return DataPortal.Fetch<ExcelGetPlBOC>(new Criteria(storenumsql, glacctnumsql, cogsglacctnumsql, startdate, enddate, includeopen, includeclosed, includeunposteddsrs, includeunpostedap, includeunpostedinvje, includeunpostedgenjrn, isChild, objectsAreChildren, conn));
		}

		public static void DeleteCollection()
		{
		}
		#endregion


		#region DataPortal
		#region Data Access Portal
		[Serializable()]
		protected class Criteria
		{
			public string storenumsql;
			public string glacctnumsql;
			public string cogsglacctnumsql;
			public DateTime startdate;
			public DateTime enddate;
			public Boolean includeopen;
			public Boolean includeclosed;
			public Boolean includeunposteddsrs;
			public Boolean includeunpostedap;
			public Boolean includeunpostedinvje;
			public Boolean includeunpostedgenjrn;
			public bool IsChild;
			public bool ObjectsAreChildren;
			/// <summary>
			/// Optional caller connection. When it is null, DataPortal_Fetch opens its own and
			/// disposes it after reading, while a supplied one is left open.
			/// </summary>
			public SqlConnection conn;
			public Criteria(string storenumsql, string glacctnumsql, string cogsglacctnumsql, DateTime startdate, DateTime enddate, Boolean includeopen, Boolean includeclosed, Boolean includeunposteddsrs, Boolean includeunpostedap, Boolean includeunpostedinvje, Boolean includeunpostedgenjrn, bool isChild, bool objectsAreChildren, SqlConnection conn)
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

		[TransactionalAttribute(TransactionalTypes.TransactionScope)]
		protected override void DataPortal_Fetch(object criteria)
		{
			// List-changed events are off while rows are added, so bound controls are not notified
			// once per row. The outer finally turns them back on even when the fetch throws.
			this.RaiseListChangedEvents = false;
			try
			{
				Criteria crit = (Criteria)criteria;
				bool didWeCreateTheConnection = false;
				// The flags are set from the criteria before any row is added, so every loaded
				// item matches ObjectsAreChildren.
				if (crit.IsChild == true) { MarkAsChild(); }
				if (crit.ObjectsAreChildren == true) { MarkObjectsAsChildren(); }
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
						cm.CommandText = "ExcelGetPl";
					// The three text filters go as varchar(3800) parameters and the include flags
					// as bit parameters, together with the current LibTools.UserID.
					cm.Parameters.Add("@storenumsql", SqlDbType.VarChar, 3800).Value = crit.storenumsql;
					cm.Parameters.Add("@glacctnumsql", SqlDbType.VarChar, 3800).Value = crit.glacctnumsql;
					cm.Parameters.Add("@cogsglacctnumsql", SqlDbType.VarChar, 3800).Value = crit.cogsglacctnumsql;
					cm.Parameters.Add("@startdate", SqlDbType.DateTime).Value = crit.startdate;
					cm.Parameters.Add("@enddate", SqlDbType.DateTime).Value = crit.enddate;
					cm.Parameters.Add("@includeopen", SqlDbType.Bit).Value = crit.includeopen;
					cm.Parameters.Add("@includeclosed", SqlDbType.Bit).Value = crit.includeclosed;
					cm.Parameters.Add("@includeunposteddsrs", SqlDbType.Bit).Value = crit.includeunposteddsrs;
					cm.Parameters.Add("@includeunpostedap", SqlDbType.Bit).Value = crit.includeunpostedap;
					cm.Parameters.Add("@includeunpostedinvje", SqlDbType.Bit).Value = crit.includeunpostedinvje;
					cm.Parameters.Add("@includeunpostedgenjrn", SqlDbType.Bit).Value = crit.includeunpostedgenjrn;
					cm.Parameters.Add("@userid", SqlDbType.Int).Value = LibTools.UserID;
						using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
						{
							// Adds one item per returned row, and an empty result leaves the list
							// empty. Each item reads its six amounts by column position from the
							// current row.
							while (dr.Read())
							{
								if (crit.ObjectsAreChildren == true)
								{
									this.Add(ExcelGetPlBO.GetChild(dr));
								}
								else
								{
									this.Add(ExcelGetPlBO.Get(dr));
								}
							}
							dr.Close();
						}
					}
				}
				finally
				{
					// Only a connection created in this method is closed; one passed in through
					// the criteria stays open for the caller.
					if (didWeCreateTheConnection)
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
		#endregion
		#endregion

	}
}
