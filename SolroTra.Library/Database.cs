namespace SolroTra.Library
{
    /// <summary>
    /// The connection string of the ledger database, as the Login dialog set it in LibTools.
    /// </summary>
    public static class Database
    {
        /// <summary>
        /// Read on each call, so it returns whatever LibTools.ConnStr holds at that moment.
        /// </summary>
        public static string GetConnStr()
        {
            return LibTools.ConnStr;
        }
    }
}
