using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using AddinExpress.MSO;
using SolroTra.Shared;
using SolroTra.Library;

namespace SolroTra
{
    /// <summary>
    /// Excel finds this add-in through its GUID and ProgId. Changing either makes it a different
    /// COM class that must be registered again.
    /// </summary>
    [GuidAttribute("0A3DF182-05F8-423A-B51D-B1F15B3C1219")]
    [ProgId("SolroTra.FinancialFunctions")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class FinancialFunctions : ADXExcelAddinModule
    {
        private IAddinSessionState _sessionState;
        /// <summary>
        /// Lets ConnectedToDataSource write the running variables only on the first successful
        /// connection of this instance.
        /// </summary>
        private bool _firstTimeConnected = true;

        #region constructor

        public FinancialFunctions()
        {
            //
            // Required for Designer support
            //
            InitializeComponent();
        }
        #endregion

        #region required designer

        private void InitializeComponent()
        {
        }
        
        /// <summary>
        /// COM registration calls this when the assembly is registered; the Add-in Express base
        /// does the Excel-side registration.
        /// </summary>
        [ComRegisterFunction]
        public static void AddinRegister(System.Type t)
        {
            ADXExcelAddinModule.ADXExcelAddinRegister(t);
        }

        [ComUnregisterFunction]
        public static void AddinUnregister(System.Type t)
        {
            ADXExcelAddinModule.ADXExcelAddinUnregister(t);
        }
        #endregion

        #region public methods

        /// <summary>
        /// Return Balance as specified by the Xcel BAL function arguments.
        /// </summary>
        /// <param name="storeList"></param>
        /// <param name="accountList"></param>
        /// <param name="asOfDate"></param>
        /// <param name="includeOpen"></param>
        /// <param name="includeClosed"></param>
        /// <param name="includeUnpostedDSRs"></param>
        /// <param name="includeUnpostedAP"></param>
        /// <param name="includeUnpostedInvJE"></param>
        /// <param name="includeUnpostedGenJrn"></param>
        /// <returns></returns>
        public decimal BAL(string storeList, string accountList, DateTime asOfDate,
                                                string includeOpen = "I",
                                                string includeClosed = "X", string includeUnpostedDSRs = "X",
                                                string includeUnpostedAP = "X",
                                                string includeUnpostedInvJE = "X",
                                                string includeUnpostedGenJrn = "X")
        {
            // Worksheet functions never let an exception reach Excel. A failure shows a message
            // and the cell gets 0, the same as when there is no connection.
            try
            {
                if (ConnectedToDataSource())
                {
                    return SessionState.FunctionHandler.MivirixBAL(storeList, accountList,
                                                                   asOfDate,
                                                                   includeOpen,
                                                                   includeClosed,
                                                                   includeUnpostedDSRs,
                                                                   includeUnpostedAP,
                                                                   includeUnpostedInvJE,
                                                                   includeUnpostedGenJrn);
                }
            }
            catch (Exception ex)
            {
                SharedTools.ShowInnermostExceptionMessage(ex);
            }
            return decimal.Zero;
        }
        /// <summary>
        /// Return budget amount as specified by the Xcel BUD function arguments.
        /// </summary>
        /// <param name="storeList"></param>
        /// <param name="budgetCodeList"></param>
        /// <param name="accountList"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public decimal BUD(string storeList, string budgetCodeList, string accountList, DateTime startDate, DateTime endDate)
        {
            try
            {
                if (ConnectedToDataSource())
                {
                    // budgetCodeList comes second in the worksheet BUD call but is passed last to
                    // MivirixBUD.
                    return SessionState.FunctionHandler.MivirixBUD(storeList, accountList, startDate, endDate,
                                                                   budgetCodeList);
                }
            }
            catch (Exception ex)
            {
                SharedTools.ShowInnermostExceptionMessage(ex);
            }
            return decimal.Zero;
        }
        /// <summary>
        /// Return P&amp;L as specified by the Xcel PL function arguments.
        /// </summary>
        /// <param name="storeList"></param>
        /// <param name="accountList"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="includeOpen"></param>
        /// <param name="includeClosed"></param>
        /// <param name="includeUnpostedDSRs"></param>
        /// <param name="includeUnpostedAP"></param>
        /// <param name="includeUnpostedInvJE"></param>
        /// <param name="includeUnpostedGenJrn"></param>
        /// <returns></returns>
        public decimal PL(string storeList, string accountList, DateTime startDate, DateTime endDate,
                                               string includeOpen = "I",
                                               string includeClosed = "X", string includeUnpostedDSRs = "X",
                                               string includeUnpostedAP = "X",
                                               string includeUnpostedInvJE = "X",
                                               string includeUnpostedGenJrn = "X")
        {
            try
            {
                if (ConnectedToDataSource())
                {
                    return SessionState.FunctionHandler.MivirixPL(storeList, accountList, startDate, endDate,
                                                                  includeOpen, includeClosed,
                                                                  includeUnpostedDSRs,
                                                                  includeUnpostedAP, includeUnpostedInvJE,
                                                                  includeUnpostedGenJrn);
                }
            }
            catch (Exception ex)
            {
                SharedTools.ShowInnermostExceptionMessage(ex);
            }

            return decimal.Zero;
        }
        /// <summary>
        /// Return G/L acccount description for a given account.
        /// </summary>
        /// <param name="accountNumber"></param>
        /// <returns></returns>
        public string GLDesc(string accountNumber)
        {
            try
            {
                if (ConnectedToDataSource())
                {
                    return SessionState.FunctionHandler.MivirixGLDesc(accountNumber);
                }
            }
            catch(Exception ex)
            {
                SharedTools.ShowInnermostExceptionMessage(ex);
            }

            // Unlike the numeric functions, a failure or a missing connection gives the cell error
            // text that includes the account number.
            return string.Format(Resources.Excel_GlDescError, accountNumber);
        }
        #endregion

        #region private members

        /// <summary>
        /// Retrieve the shared-state of the COM add-in from Excel.
        /// </summary>
        private IAddinSessionState SessionState
        {
            get
            {
                // Once the state is found it is cached. While it is null, every call tries the
                // lookup again, so calls made before the connection add-in is loaded keep retrying
                // instead of failing for good.
                if (_sessionState == null && ExcelApp != null)
                {
                    // The session state is held by the COM add-in loaded in Excel, so that
                    // common resources are shared and connections are not reopened.
                    try
                    {
                        Microsoft.Office.Core.COMAddIns addIns = ExcelApp.COMAddIns;
                        // Must match the ProgId of the COM add-in that holds the session state;
                        // Item looks the add-in up by it.
                        object objectRef = "SolroTra.AddinModule";
                        object connectionAddIn = addIns.Item(ref objectRef).Object;
                        if (connectionAddIn != null)
                        {
                            // The add-in object arrives as a plain COM object, so its public
                            // SessionState property is read late-bound. If the returned value is
                            // not an IAddinSessionState, the as-cast leaves the field null and the
                            // lookup is tried again on the next call.
                            _sessionState =
                                connectionAddIn.GetType().InvokeMember("SessionState",
                                    BindingFlags.Public | BindingFlags.Instance |
                                    BindingFlags.GetProperty,
                                    null, connectionAddIn, new object[] { }) as IAddinSessionState;
                        }
                    }
                    catch
                    {
                        // NOTE: We want to "chew" this exception because when Excel fires the
                        // AddinModuleOnLoad event prior to the AddinModuleOnStartupComplete event
                        // the COMAddIns MEMBER call above WILL THROW AN ERROR THAT WIPES THE
                        // EXCEL APPLICATION AND CAUSES A NEVERENDING CRASH. This appears to be
                        // independent of Marshalling settings (NONE=2 or HANDLES=3). Depending
                        // on those settings Excel crashes immediately with an array index or null
                        // ref exception.
                        // NOTE: Marshalling REQUIRED to avoid bad wrap value execption on external
                        // XLL dll calls to XLADDIN.DLL methods.
                    }
                }
                return _sessionState;
            }
        }

        public bool ConnectedToDataSource()
        {
            var connectedToDataSource = SessionState != null && SessionState.ConnectedToDataSource();
            // The running variables are written only once per instance. A later connection with
            // other settings does not rewrite them.
            if (connectedToDataSource && _firstTimeConnected)
            {
                _firstTimeConnected = false;
                LibTools.WriteRunningVars(SessionState.ConnStr, SessionState.Database, SessionState.DataPortalUrl,
                    SessionState.DataPortalProxy, SessionState.ServerName, SessionState.ExecutionLocation, SessionState.CompressionEnabled, SessionState.BundleSize);
            }
            return connectedToDataSource;
        }

        public _Application ExcelApp
        {
            // Null when the host is not an Excel _Application. SessionState then stays null and
            // every function returns its fallback value.
            get { return HostApplication as _Application; }
        }
        #endregion
    }
}
