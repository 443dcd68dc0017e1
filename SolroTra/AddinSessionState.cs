/*
 * Tracks one Excel session's connection to the data source, so the login dialog is not shown again
 * after it succeeds or is cancelled. ConnectedToDataSource returns a cached result when it can.
 * Otherwise it calls ConnectDataSource, which counts attempts and runs the login dialog. After the
 * dialog, it copies the resulting connection settings into this object's fields by reference. The
 * read-only properties expose those settings, and FinancialFunctions reads them once per module
 * after its first successful connection.
 */
using System;
using System.Runtime.InteropServices;
using SolroTra.Shared;

namespace SolroTra
{
    [ComVisible(true), Guid("3D51DEC3-3B8D-4F2D-8A4B-1B2D3C4FC4F0")]
    public class AddinSessionState : IAddinSessionState
    {
        #region instance fields

            /// <summary>
            /// Starts from the shared default and is overwritten by CopyRunningVars after any login
            /// dialog that returns without throwing.
            /// </summary>
            private int _bundleSize = SharedTools.BundleSize; 
            private int _connectionAttempts;
            /// <summary>
            /// Nothing resets this flag, so the too-many-attempts message appears at most once for
            /// the life of this instance.
            /// </summary>
            private bool _maxConnectionAttemptsMessageHasNotBeenShown = true;
            /// <summary>
            /// With a limit of 3, calls one to three open the login dialog; the fourth and later
            /// calls skip the dialog and leave both connection flags unchanged.
            /// </summary>
            private const int _maxConnectionAttempts = 3;
            private bool _connectionWasMade;
            private bool _connectionWasCanceled;
            private string _connStr = string.Empty;
            private string _database = string.Empty;
            private Uri _dataPortalUrl;
            private string _dataPortalProxy = string.Empty;
            private string _serverName = string.Empty;
            private string _executionLocation = string.Empty;
            private bool _compressionEnabled = true;

            private IExcellentFunctionHandler _functionHandler =
            new ExcellentFunctionHandler(new Library.ExcellentFunctionDataProvider());
        #endregion

        #region properties

        public int BundleSize
        {
            get { return _bundleSize; }
            set { _bundleSize = value; }
        }
        public int ConnectionAttempts
        {
            get { return _connectionAttempts; }
            // Setting this back to 3 or less lets the login dialog open again.
            set { _connectionAttempts = value; }
        }
        public bool ConnectionWasMade 
        {
            get { return _connectionWasMade; }
            set { _connectionWasMade = value; }
        }
        public bool ConnectionWasCancelled
        {
            get { return _connectionWasCanceled; }
            set { _connectionWasCanceled = value; }
        }
        public string ConnStr
        {
            get { return _connStr; }
        }
        public string Database
        {
            get { return _database; }
        }
        public Uri DataPortalUrl
        {
            get { return _dataPortalUrl; }
        }
        public string DataPortalProxy
        {
            get { return _dataPortalProxy; }
        }
        public string ServerName
        {
            get { return _serverName; }
        }
        public string ExecutionLocation
        {
            get { return _executionLocation; }
        }
        public bool CompressionEnabled
        {
            get { return _compressionEnabled; }
        }
        #endregion

        #region public methods

        /// <summary>
        /// A success is remembered and a cancellation is final; only while neither flag is set does
        /// a call try to connect.
        /// </summary>
        public bool ConnectedToDataSource()
        {
            // use for operations that can be perfomed once; prevent user from
            // repeatedly entering connection info and authentication

            if (ConnectionWasMade)
            {
                return true;
            }
            if (ConnectionWasCancelled)
            {
                return false;
            }

            // The result is whatever Login.Run wrote into _connectionWasMade; it stays false when
            // the attempt limit is passed or the dialog throws.
            ConnectDataSource();
            return ConnectionWasMade;
        }
        #endregion

        #region private methods

        private void ConnectDataSource()
        {
            // Incremented before the check, so the count includes the current call.
            _connectionAttempts++;

            //The user is trying too often. Show the message only once.
            if (_connectionAttempts > _maxConnectionAttempts)
            {
                if (_maxConnectionAttemptsMessageHasNotBeenShown)
                {
                    SharedTools.ShowMsg(Resources.Excel_ConnectionError);
                    _maxConnectionAttemptsMessageHasNotBeenShown = false;
                }
            }
            else
            {
                try
                {
                    // this opens the Windows GUI
                    Login.Run(ref _connectionWasMade, ref _connectionWasCanceled);
                                        
                    // Runs whether the dialog connected or was cancelled, as long as Login.Run did
                    // not throw.
                    Library.LibTools.CopyRunningVars(ref _connStr, ref _database, ref _dataPortalUrl, ref _dataPortalProxy, ref _serverName, ref _executionLocation, ref _compressionEnabled, ref _bundleSize);
                }
                catch (Exception ex)
                {
                    // The exception is shown and swallowed, so the caller reads whatever the
                    // connection flags hold at that point.
                    SharedTools.ShowInnermostExceptionMessage(ex);
                }
            }
        }
        #endregion

        #region properties

        /// <summary>
        /// Return the Financial Functions that provides data to the Excellent Functions built into Excel.
        /// </summary>
        /// <returns></returns>
        public IExcellentFunctionHandler FunctionHandler
        {
            get { return _functionHandler; }
            set { _functionHandler = value; }
        }
        #endregion
    }
}
