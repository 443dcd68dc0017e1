/*
 * Holds the session's connection settings as static properties shared by the whole process. The
 * strings start empty, and BundleSize starts from SharedTools' value when this class is first
 * used. CopyRunningVars hands out every value except UserID through ref parameters.
 * WriteRunningVars sets those same values back and also pushes ServerName and BundleSize into
 * SharedTools, so both classes agree.
 */
using System;
using SolroTra.Shared;

namespace SolroTra.Library
{
    /// <summary>
    /// The running values of the session: what the Login dialog connected to, and who.
    /// The add-in's session state copies them out, and the worksheet functions write them back.
    /// </summary>
    public static class LibTools
    {
        #region Properties
        /// <summary>
        /// Stays 0 until a successful login sets it.
        /// </summary>
        public static int UserID { get; set; }
        public static string ConnStr { get; set; } = string.Empty;
        public static string Database { get; set; } = string.Empty;
        public static Uri DataPortalUrl { get; set; }
        public static string DataPortalProxy { get; set; } = string.Empty;
        public static string ServerName { get; set; } = string.Empty;
        public static string ExecutionLocation { get; set; } = string.Empty;
        public static bool CompressionEnabled { get; set; } = true;
        /// <summary>
        /// Read once from SharedTools when the class is first used. Later changes to
        /// SharedTools.BundleSize are not seen here unless WriteRunningVars passes them in.
        /// </summary>
        public static int BundleSize { get; set; } = SharedTools.BundleSize;
        #endregion

        #region Methods
        public static void CopyRunningVars(ref string connStr, ref string database, ref Uri dataPortalUrl, ref string dataPortalProxy,
            ref string serverName, ref string executionLocation, ref bool compressionEnabled, ref int bundleSize)
        {
            connStr = ConnStr;
            database = Database;
            dataPortalUrl = DataPortalUrl;
            dataPortalProxy = DataPortalProxy;
            serverName = ServerName;
            executionLocation = ExecutionLocation;
            compressionEnabled = CompressionEnabled;
            bundleSize = BundleSize;
        }

        /// <summary>
        /// UserID is not among the parameters, so a write leaves the logged-in user unchanged.
        /// </summary>
        public static void WriteRunningVars(string connStr, string database, Uri dataPortalUrl, string dataPortalProxy,
            string serverName, string executionLocation, bool compressionEnabled, int bundleSize)
        {
            ConnStr = connStr;
            Database = database;
            DataPortalUrl = dataPortalUrl;
            DataPortalProxy = dataPortalProxy;
            ServerName = serverName;
            ExecutionLocation = executionLocation;
            CompressionEnabled = compressionEnabled;
            BundleSize = bundleSize;
            // Keeps SharedTools in step with the two values it also holds.
            SharedTools.ServerName = serverName;
            SharedTools.BundleSize = bundleSize;
        }
        #endregion
    }
}
