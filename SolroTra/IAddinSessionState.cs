/*
 * COM-visible contract for add-in session state: connection progress counters and flags that
 * callers can update, read-only connection and data-portal settings, and the function handler.
 */
using System;
using SolroTra.Shared;

namespace SolroTra
{
    /// <summary>
    /// Provides access to add-in session state
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("101FDFE4-B775-40D0-8E8D-FBCE96371802")]
    public interface IAddinSessionState
    {
        #region Member Data Access

        /// <summary>
        /// These four members are read-write, so callers can record connection progress and the
        /// bundle size on the session.
        /// </summary>
        int BundleSize
        { get; set; }

        bool ConnectionWasMade
        { get; set; }

        bool ConnectionWasCancelled
        { get; set; }

        int ConnectionAttempts
        { get; set; }

        /// <summary>
        /// From here on the members are read-only, so this interface gives no way to change the
        /// connection and portal settings.
        /// </summary>
        string ConnStr
        { get; }

        string Database
        { get; }

        Uri DataPortalUrl
        { get; }

        string DataPortalProxy
        { get; }

        string ServerName
        { get; }

        string ExecutionLocation
        { get; }

        bool CompressionEnabled
        { get; }

        /// <summary>
        /// The Excellent Function Handler
        /// </summary>
        IExcellentFunctionHandler FunctionHandler
        { get; } 

        #endregion Member Data Access

        /// <summary>
        /// Reports whether the session currently counts as connected to its data source.
        /// </summary>
        bool ConnectedToDataSource();
    }
}
