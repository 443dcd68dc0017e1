/*
 * Adds an Excel add-in, built on Add-in Express, whose commands recalculate formulas, fetch PL
 * detail records and log in, offered from a ribbon group, a classic menu popup and the cell
 * context menu. Each click handler forwards to one private method. Those methods clear the
 * connection-cancelled flag and require ConnectedToDataSource() on the shared session state before
 * they touch the workbook. Fast recalculation runs Excel's calculation twice around a modal
 * dialog, switching the FunctionHandler from caching to loading mode and resetting it to inactive
 * at the end. PL detail reads the arguments of the active cell's PL( formula, resolves them to
 * cell values, fetches matching records and writes them, with headings and debit/credit totals, to
 * a dedicated sheet.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;
using Csla;
using SolroTra.Shared;
using static SolroTra.Shared.SharedEnums;
using Microsoft.Office.Interop.Excel;
using _Application = Microsoft.Office.Interop.Excel._Application;

namespace SolroTra
{
	#region Add-in Express Automation Object

    /// <summary>
    /// COM identity under which Office loads the module; AddinRegister and AddinUnregister register
    /// and remove the add-in under this GUID and ProgId.
    /// </summary>
    [GuidAttribute("8511B09F-495C-4C86-9ABC-682E2604F779"), ProgIdAttribute("SolroTra.AddinModule")]
	public class AddinModule : ADXAddinModule
	{
        /// <summary>
        /// Command controls built in InitializeComponent; the same commands appear as context-menu,
        /// classic-menu and ribbon items, each with its own field and handler.
        /// </summary>
        private ADXMainMenu adxMainMenu;
        private ADXCommandBarPopup adxMenuMivirixPopup;
        private ADXCommandBarButton adxMenuRecalcSheetFast;
        private ADXCommandBarButton adxMenuGetPLDetail;
        private ADXCommandBarButton adxMenuRecalcAllFast;
        private ADXCommandBarButton adxMenuRecalcSheet;
        private ADXCommandBarButton adxMenuRecalcAll;
        private ADXCommandBarButton adxMenuLogIn;
        private ADXContextMenu adxContextMenu;
        private ADXCommandBarButton adxContextRecalcSheetFast;
        private ADXCommandBarButton adxContextRecalcAllFast;
        private ADXCommandBarButton adxContextGetPLDetail;
        private ADXRibbonTab adxRibbonTab;
        private ADXRibbonGroup adxRibbonGroup;
        private ADXRibbonButton adxRibbonGetPLDetail;
        private ADXRibbonButton adxRibbonRecalcSheetFast;
        private ADXRibbonButton adxRibbonRecalcAllFast;
        private ADXRibbonButton adxRibbonRecalcSheet;
        private ADXRibbonButton adxRibbonRecalcAll;
        private ADXRibbonButton adxRibbonLogIn;
        private ADXRibbonSeparator adxRibbonSeparator1;
        private ADXRibbonSeparator adxRibbonSeparator2;
        private ADXRibbonSeparator adxRibbonSeparator3;
        private ADXExcelAppEvents adxExcelEvents;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Shared by every command: it holds the connection flags and the FunctionHandler used for
        /// fast recalculation and PL detail lookups; it is set to null at shutdown.
        /// </summary>
        private IAddinSessionState _sessionState = new AddinSessionState();
        public IAddinSessionState SessionState { get { return _sessionState; } }

        /// <summary>
        /// Matched against the upper-cased formula text, so detection and parameter extraction
        /// ignore the case the user typed.
        /// </summary>
        private const string PL_FUNCTION = "PL(";
        /// <summary>
        /// Row limit of an Excel sheet in the older workbook format; GetPlDetail keeps three of
        /// these rows for headings, a blank spacer and totals.
        /// </summary>
        private const int MAX_EXCEL_RECORDS_PER_SHEET 
            = 65536;

		/// <summary>
		/// Event handlers are attached in AddinInitialize rather than here, once the host has
		/// created the controls.
		/// </summary>
		public AddinModule()
		{
            // Called before InitializeComponent so any forms the add-in shows use themed Windows
            // controls.
            System.Windows.Forms.Application.EnableVisualStyles();

			InitializeComponent();                      

			AddinInitialize += AddinModule_AddinInitialize;
            AddinBeginShutdown += AddinModule_AddinBeginShutdown;
		}


		/// <summary>
		/// Builds the three command surfaces: three temporary buttons on the "Cell" context bar,
		/// six buttons under a popup on the worksheet menu bar, and a ribbon group with the same
		/// six buttons split by three separators. BeginGroup on the menu items and the ribbon
		/// separators divide each surface into the same groups: detail, fast recalculation, plain
		/// recalculation and log in.
		/// </summary>
		private void InitializeComponent()
		{
            components = new System.ComponentModel.Container();
            this.adxContextMenu = new AddinExpress.MSO.ADXContextMenu(this.components);
            this.adxContextRecalcSheetFast = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxContextRecalcAllFast = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxContextGetPLDetail = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxMainMenu = new AddinExpress.MSO.ADXMainMenu(this.components);
            this.adxMenuMivirixPopup = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.adxMenuGetPLDetail = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxMenuRecalcSheetFast = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxMenuRecalcAllFast = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxMenuRecalcSheet = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxMenuRecalcAll = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxMenuLogIn = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonGetPLDetail = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonSeparator1 = new AddinExpress.MSO.ADXRibbonSeparator(this.components);
            this.adxRibbonRecalcSheetFast = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonRecalcAllFast = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonSeparator2 = new AddinExpress.MSO.ADXRibbonSeparator(this.components);
            this.adxRibbonRecalcSheet = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonRecalcAll = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonSeparator3 = new AddinExpress.MSO.ADXRibbonSeparator(this.components);
            this.adxRibbonLogIn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxExcelEvents = new AddinExpress.MSO.ADXExcelAppEvents(this.components);
            // 
            // adxContextMenu
            // 
            this.adxContextMenu.CommandBarName = "Cell";
            this.adxContextMenu.CommandBarTag = "85356cc7-8e3e-4e4f-b99b-21d78c64a125";
            this.adxContextMenu.Controls.Add(this.adxContextRecalcSheetFast);
            this.adxContextMenu.Controls.Add(this.adxContextRecalcAllFast);
            this.adxContextMenu.Controls.Add(this.adxContextGetPLDetail);
            this.adxContextMenu.SupportedApp = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.adxContextMenu.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.adxContextMenu.Temporary = true;
            this.adxContextMenu.UpdateCounter = 24;
            // 
            // adxContextRecalcSheetFast
            // 
            this.adxContextRecalcSheetFast.Caption = "Fast Recalculation - Sheet";
            this.adxContextRecalcSheetFast.ControlTag = "4de3263d-a716-40e0-a993-97f260c6f150";
            this.adxContextRecalcSheetFast.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxContextRecalcSheetFast.Temporary = true;
            this.adxContextRecalcSheetFast.UpdateCounter = 2;
            // 
            // adxContextRecalcAllFast
            // 
            this.adxContextRecalcAllFast.Caption = "Fast Recalculation - All";
            this.adxContextRecalcAllFast.ControlTag = "2f970f55-3c89-42a0-925a-44d58083c13a";
            this.adxContextRecalcAllFast.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxContextRecalcAllFast.Temporary = true;
            this.adxContextRecalcAllFast.UpdateCounter = 1;
            // 
            // adxContextGetPLDetail
            // 
            this.adxContextGetPLDetail.Caption = "Get PL Detail";
            this.adxContextGetPLDetail.ControlTag = "7af082d2-fd5e-4a33-b927-bc0db9440e44";
            this.adxContextGetPLDetail.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxContextGetPLDetail.Temporary = true;
            this.adxContextGetPLDetail.UpdateCounter = 1;
            // 
            // adxMainMenu
            // 
            this.adxMainMenu.CommandBarName = "Worksheet Menu Bar";
            this.adxMainMenu.CommandBarTag = "0d3bcd87-3c1b-43ef-b5d4-28bc60d9225c";
            this.adxMainMenu.Controls.Add(this.adxMenuMivirixPopup);
            this.adxMainMenu.SupportedApp = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.adxMainMenu.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.adxMainMenu.UpdateCounter = 14;
            // 
            // adxMenuMivirixPopup
            // 
            this.adxMenuMivirixPopup.BeforeID = 30010;
            this.adxMenuMivirixPopup.Caption = "eXcellent";
            this.adxMenuMivirixPopup.Controls.Add(this.adxMenuGetPLDetail);
            this.adxMenuMivirixPopup.Controls.Add(this.adxMenuRecalcSheetFast);
            this.adxMenuMivirixPopup.Controls.Add(this.adxMenuRecalcAllFast);
            this.adxMenuMivirixPopup.Controls.Add(this.adxMenuRecalcSheet);
            this.adxMenuMivirixPopup.Controls.Add(this.adxMenuRecalcAll);
            this.adxMenuMivirixPopup.Controls.Add(this.adxMenuLogIn);
            this.adxMenuMivirixPopup.ControlTag = "8fe3df77-8e0b-4936-ae8f-5628bcb8a52b";
            this.adxMenuMivirixPopup.DescriptionText = "eXcellent";
            this.adxMenuMivirixPopup.UpdateCounter = 15;
            // 
            // adxMenuGetPLDetail
            // 
            this.adxMenuGetPLDetail.Caption = "Get PL Detail";
            this.adxMenuGetPLDetail.ControlTag = "bdfe20f1-777e-49cf-af14-48db97496e08";
            this.adxMenuGetPLDetail.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxMenuGetPLDetail.UpdateCounter = 3;
            // 
            // adxMenuRecalcSheetFast
            // 
            this.adxMenuRecalcSheetFast.BeginGroup = true;
            this.adxMenuRecalcSheetFast.Caption = "Fast Recalculation - Sheet";
            this.adxMenuRecalcSheetFast.ControlTag = "b7a0b73c-ce1a-4184-a328-489560846a36";
            this.adxMenuRecalcSheetFast.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxMenuRecalcSheetFast.UpdateCounter = 4;
            // 
            // adxMenuRecalcAllFast
            // 
            this.adxMenuRecalcAllFast.Caption = "Fast Recalculation - All";
            this.adxMenuRecalcAllFast.ControlTag = "7738648d-bb24-408e-9f70-aa12fde6cfbf";
            this.adxMenuRecalcAllFast.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxMenuRecalcAllFast.UpdateCounter = 3;
            // 
            // adxMenuRecalcSheet
            // 
            this.adxMenuRecalcSheet.BeginGroup = true;
            this.adxMenuRecalcSheet.Caption = "Recalculate Sheet";
            this.adxMenuRecalcSheet.ControlTag = "5f066a08-f0cd-4f0b-a869-c871a5b07abc";
            this.adxMenuRecalcSheet.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxMenuRecalcSheet.UpdateCounter = 4;
            // 
            // adxMenuRecalcAll
            // 
            this.adxMenuRecalcAll.Caption = "Recalculate All";
            this.adxMenuRecalcAll.ControlTag = "632f8c52-a25d-4cc5-a869-c60ed5bd6700";
            this.adxMenuRecalcAll.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxMenuRecalcAll.UpdateCounter = 3;
            // 
            // adxMenuLogIn
            // 
            this.adxMenuLogIn.BeginGroup = true;
            this.adxMenuLogIn.Caption = "Log In";
            this.adxMenuLogIn.ControlTag = "537bf404-9d15-4ec0-94bf-0d0f94587785";
            this.adxMenuLogIn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxMenuLogIn.UpdateCounter = 4;
            // 
            // adxRibbonTab
            // 
            this.adxRibbonTab.Caption = "eXcellent";
            this.adxRibbonTab.Controls.Add(this.adxRibbonGroup);
            this.adxRibbonTab.Id = "adxRibbonTab_c7511618b7dc4922845047239597b373";
            this.adxRibbonTab.Ribbons = ((AddinExpress.MSO.ADXRibbons)(AddinExpress.MSO.ADXRibbons.ribbonExcelWorkbook));
            // 
            // adxRibbonGroup
            // 
            this.adxRibbonGroup.Caption = "eXcellent";
            this.adxRibbonGroup.Controls.Add(this.adxRibbonGetPLDetail);
            this.adxRibbonGroup.Controls.Add(this.adxRibbonSeparator1);
            this.adxRibbonGroup.Controls.Add(this.adxRibbonRecalcSheetFast);
            this.adxRibbonGroup.Controls.Add(this.adxRibbonRecalcAllFast);
            this.adxRibbonGroup.Controls.Add(this.adxRibbonSeparator2);
            this.adxRibbonGroup.Controls.Add(this.adxRibbonRecalcSheet);
            this.adxRibbonGroup.Controls.Add(this.adxRibbonRecalcAll);
            this.adxRibbonGroup.Controls.Add(this.adxRibbonSeparator3);
            this.adxRibbonGroup.Controls.Add(this.adxRibbonLogIn);
            this.adxRibbonGroup.Id = "adxRibbonGroup_8e09eaf040024c5db2856873d9160d80";
            this.adxRibbonGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup.Ribbons = ((AddinExpress.MSO.ADXRibbons)(AddinExpress.MSO.ADXRibbons.ribbonExcelWorkbook));
            // 
            // adxRibbonGetPLDetail
            // 
            this.adxRibbonGetPLDetail.Caption = "Get PL Detail";
            this.adxRibbonGetPLDetail.Id = "adxRibbonButton_704af6848d2943e3a2a9354e9e01d2b5";
            this.adxRibbonGetPLDetail.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGetPLDetail.Ribbons = ((AddinExpress.MSO.ADXRibbons)(AddinExpress.MSO.ADXRibbons.ribbonExcelWorkbook));
            // 
            // adxRibbonSeparator1
            // 
            this.adxRibbonSeparator1.Id = "adxRibbonSeparator_b144bf625ddc4ed991c637d42d348003";
            this.adxRibbonSeparator1.Ribbons = ((AddinExpress.MSO.ADXRibbons)(AddinExpress.MSO.ADXRibbons.ribbonExcelWorkbook));
            // 
            // adxRibbonRecalcSheetFast
            // 
            this.adxRibbonRecalcSheetFast.Caption = "Fast Recalculation - Sheet";
            this.adxRibbonRecalcSheetFast.Id = "adxRibbonButton_257bda232b06421e82643eb128591000";
            this.adxRibbonRecalcSheetFast.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonRecalcSheetFast.Ribbons = ((AddinExpress.MSO.ADXRibbons)(AddinExpress.MSO.ADXRibbons.ribbonExcelWorkbook));
            // 
            // adxRibbonRecalcAllFast
            // 
            this.adxRibbonRecalcAllFast.Caption = "Fast Recalculation - All";
            this.adxRibbonRecalcAllFast.Id = "adxRibbonButton_ce4db4ba75994f289463ea942186929b";
            this.adxRibbonRecalcAllFast.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonRecalcAllFast.Ribbons = ((AddinExpress.MSO.ADXRibbons)(AddinExpress.MSO.ADXRibbons.ribbonExcelWorkbook));
            // 
            // adxRibbonSeparator2
            // 
            this.adxRibbonSeparator2.Id = "adxRibbonSeparator_0190305ba18542e195b60c1a3ae1b5a8";
            this.adxRibbonSeparator2.Ribbons = ((AddinExpress.MSO.ADXRibbons)(AddinExpress.MSO.ADXRibbons.ribbonExcelWorkbook));
            // 
            // adxRibbonRecalcSheet
            // 
            this.adxRibbonRecalcSheet.Caption = "Recalculate Sheet";
            this.adxRibbonRecalcSheet.Id = "adxRibbonButton_52b7ddcd5b3b4c398b80be4604a0094e";
            this.adxRibbonRecalcSheet.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonRecalcSheet.Ribbons = ((AddinExpress.MSO.ADXRibbons)(AddinExpress.MSO.ADXRibbons.ribbonExcelWorkbook));
            // 
            // adxRibbonRecalcAll
            // 
            this.adxRibbonRecalcAll.Caption = "Recalculate All";
            this.adxRibbonRecalcAll.Id = "adxRibbonButton_ecbc41b47f2f47b4b1a3bf61abc20462";
            this.adxRibbonRecalcAll.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonRecalcAll.Ribbons = ((AddinExpress.MSO.ADXRibbons)(AddinExpress.MSO.ADXRibbons.ribbonExcelWorkbook));
            // 
            // adxRibbonSeparator3
            // 
            this.adxRibbonSeparator3.Id = "adxRibbonSeparator_511c32da2e094689b5b42a6ee66c0c64";
            this.adxRibbonSeparator3.Ribbons = ((AddinExpress.MSO.ADXRibbons)(AddinExpress.MSO.ADXRibbons.ribbonExcelWorkbook));
            // 
            // adxRibbonLogIn
            // 
            this.adxRibbonLogIn.Caption = "Log In";
            this.adxRibbonLogIn.Id = "adxRibbonButton_d86c5a4770f646e3beee945794c4e88f";
            this.adxRibbonLogIn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonLogIn.Ribbons = ((AddinExpress.MSO.ADXRibbons)(AddinExpress.MSO.ADXRibbons.ribbonExcelWorkbook));
            // 
            // AddinName
            // 
            this.AddinName = "SolroTra";
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
        }

	    /// <summary>
	    /// Creates the container on demand, so callers get a usable container even if
	    /// InitializeComponent has not run yet.
	    /// </summary>
	    public override System.ComponentModel.IContainer GetContainer()
		{
			if (components == null)
				components = new System.ComponentModel.Container();
			return components;
		}

		#region Add-in Express automatic code

		// Required by Add-in Express - do not modify
		// the methods within this region

		[ComRegisterFunction()]
		public static void AddinRegister(Type t)
		{
			// Delegates COM registration to Add-in Express, which records the add-in for the host
			// applications in SupportedApps.
			ADXAddinModule.ADXRegister(t);
		}

		[ComUnregisterFunction()]
		public static void AddinUnregister(Type t)
		{
			ADXAddinModule.ADXUnregister(t);
		}

		public override void UninstallControls()
		{
			base.UninstallControls();
		}
		#endregion
        
        /************************************************************************/
        
        public static AddinModule CurrentInstance
		{
			// Yields null when the running module instance is not of this type, because of the
			// as-cast.
			get
			{
				return ADXAddinModule.CurrentInstance as AddinModule;
			}
		}

        public _Application ExcelApp
        {
            // Null when the host is not an Excel application object; every command checks for this
            // before it does any work.
            get { return this.HostApplication as _Application; }
        }

        #region Private Methods

        /// <summary>
        /// Two-pass recalculation of the active sheet: the first pass runs with the FunctionHandler
        /// in caching mode, the modal dialog works with that handler, and the second pass runs in
        /// loading mode.
        /// </summary>
        private void FastRecalcSheet()
        {
            try
            {
                if (ExcelApp != null && ExcelApp.ActiveSheet != null)
                {
                    _Worksheet ActiveSheet = ExcelApp.ActiveSheet as _Worksheet;
                    // Cleared so a cancellation recorded by an earlier attempt does not stop this
                    // connection attempt.
                    _sessionState.ConnectionWasCancelled = false;
                    
                    if(_sessionState.ConnectedToDataSource())    { 
                        // Starts the caching pass from an empty set of bundles, so nothing
                        // gathered by a previous run is reused.
                        _sessionState.FunctionHandler.ClearFunctionBundles();
                        _sessionState.FunctionHandler.FastRecalcMode = FastRecalcModes.CachingCalculations;
                        // Turning calculation off and back on makes Excel treat the sheet's
                        // formulas as needing recalculation, so Calculate reruns them all rather
                        // than only dirty cells.
                        ActiveSheet.EnableCalculation = false;          // disable 
                        ActiveSheet.EnableCalculation = true;           // enable
                        ActiveSheet.Calculate();
                        
						using (var fastCalcDialog = new FastCalcDialog(_sessionState.FunctionHandler))
                        {
                            // Modal, so the loading pass below starts only after the user closes
                            // the dialog.
                            fastCalcDialog.ShowDialog();
                        }
                        
						_sessionState.FunctionHandler.FastRecalcMode = FastRecalcModes.LoadingCalculations;
                        ActiveSheet.EnableCalculation = false;          // disable 
                        ActiveSheet.EnableCalculation = true;           // enable
                        ActiveSheet.Calculate();
                    }
                }
            }
            catch (Exception ex)
            {
                SharedTools.ShowInnermostExceptionMessage(ex);
            }
            finally
            {
                // Runs on success, on failure and when the connection check fails, so the handler
                // never stays in caching or loading mode after the command.
                _sessionState.FunctionHandler.FastRecalcMode = FastRecalcModes.Inactive;
            }
        }

        /// <summary>
        /// Same two-pass scheme as FastRecalcSheet, but each pass is a full calculation of all open
        /// workbooks instead of the active sheet.
        /// </summary>
        private void FastRecalcAll()
        {
            try
            {
                if (ExcelApp != null)
                {
                    _sessionState.ConnectionWasCancelled = false;
                    
                    if(_sessionState.ConnectedToDataSource())    { 
                        _sessionState.FunctionHandler.ClearFunctionBundles();
                        _sessionState.FunctionHandler.FastRecalcMode = FastRecalcModes.CachingCalculations;
                        // CalculateFull forces every formula in every open workbook to
                        // recalculate, so no sheet toggling is needed here.
                        ExcelApp.CalculateFull();
                        
						using (var fastCalcDialog = new FastCalcDialog(_sessionState.FunctionHandler))
                        {
                            fastCalcDialog.ShowDialog();
                        }
                        
						_sessionState.FunctionHandler.FastRecalcMode = FastRecalcModes.LoadingCalculations;
                        ExcelApp.CalculateFull();
                    }
                }
            }
            catch (Exception ex)
            {
                SharedTools.ShowInnermostExceptionMessage(ex);
            }
            finally
            {
                _sessionState.FunctionHandler.FastRecalcMode = FastRecalcModes.Inactive;
            }

        }
        
        /// <summary>
        /// Plain recalculation of the active sheet with no caching mode; it only needs a successful
        /// data source connection.
        /// </summary>
        private void RecalcSheet()
        {
            try
            {
                if (ExcelApp != null && ExcelApp.ActiveSheet != null)
                {
                    _Worksheet ActiveSheet = ExcelApp.ActiveSheet as _Worksheet;
                    _sessionState.ConnectionWasCancelled = false;
                    if(_sessionState.ConnectedToDataSource())    { 
                        ActiveSheet.EnableCalculation = false;          // disable 
                        ActiveSheet.EnableCalculation = true;           // enable
                        ActiveSheet.Calculate();
                    }
                }
            }
            catch (Exception ex)
            {
                SharedTools.ShowInnermostExceptionMessage(ex);
            }
        }
        
        /// <summary>
        /// Plain full recalculation of all open workbooks, run only after a successful connection
        /// check.
        /// </summary>
        private void RecalcAll()
        {
            try
            {
                if (ExcelApp != null)
                {
                    _sessionState.ConnectionWasCancelled = false;
                    if(_sessionState.ConnectedToDataSource())    { 
                        ExcelApp.CalculateFull();   // full-calc
                    }
                }
            }
            catch (Exception ex)
            {
                SharedTools.ShowInnermostExceptionMessage(ex);
            }
        }

        /// <summary>
        /// Writes the records behind the active cell's PL formula to a dedicated sheet: headings at
        /// rowOffset, data from the next row, then one blank row and a bold totals row. If the host
        /// is missing or the connection fails, it shows an error and changes nothing.
        /// </summary>
        private void GetPlDetail()
        {
            _sessionState.ConnectionWasCancelled = false;
            if(ExcelApp != null && _sessionState.ConnectedToDataSource()) {
                
                // are you standing in the right place?
                if (!ActiveCellContainsPlFunction()) { 
                    SharedTools.ShowMsg(Resources.Excel_PlDetailFormulaError);
                    return;
                }           
                
                // get the journal numbers from the PL(...) function
                string formula = ExcelApp.ActiveCell.Formula.ToString();
                // For "=PL(A1, B2)" this yields "A1,B2", which Split turns into the references A1
                // and B2; GetCellValues then reads the values held in those cells.
                string parameters = GetPlFunctionParameters(formula);
                string[] cellReferences = SharedTools.Split(parameters, ',');
                string[] journalRefs = ExcelTools.GetCellValues(ExcelApp, cellReferences);

                ExcelGetPLDetailRecord[] details 
                    = _sessionState.FunctionHandler.MivirixPLDetail(journalRefs);

                // An empty result shows a no-data message and leaves every sheet untouched.
                if (details.Length > 0)
                {
                    // Excel can only write so many rows to a sheet
                    int maxRows = details.Length; // PerSheet = 65536
                    // For example, 70000 records are capped at 65533 rows, and the user is told
                    // the cap; totals then cover only the rows written.
                    if (details.Length > (MAX_EXCEL_RECORDS_PER_SHEET-3))
                    {
                        maxRows = (MAX_EXCEL_RECORDS_PER_SHEET-3); //pad for totals + column headings
                        SharedTools.ShowMsg(string.Format(Resources.Excel_DataOverflowError,
                            (MAX_EXCEL_RECORDS_PER_SHEET-3)));
                    }
                    Worksheet activeSheet = null;
                    // Headings go on this row; 1 means the top of a cleared or new sheet.
                    int rowOffset = 1;
                    try {
                        activeSheet 
                            = ExcelTools.GetSheet(ExcelApp,
                                Resources.Excel_PlDetailSheetName);
                        if (activeSheet != null)
                        {
                            var msg = string.Format(Resources.Excel_ClearSheetNameFirst,
                                Resources.Excel_PlDetailSheetName);
                            // Yes clears the whole sheet so output starts at row 1; No keeps its
                            // content and starts output at the row of that sheet's selected cell.
                            if (SharedTools.ShowMsg(msg, MessageBoxButtons.YesNo)
                                == DialogResult.Yes)
                            {
                                activeSheet.Cells.Clear();
                            }
                            else {
                                activeSheet.Activate();
                                if (ExcelApp.ActiveCell != null)                            
                                    rowOffset = ExcelApp.ActiveCell.Row;
                            }
                        }
                        else
                        {
                            activeSheet = ExcelTools.CreateSheet(ExcelApp, Resources.Excel_PlDetailSheetName);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here is reported, and then caught again by the null check
                        // below, which shows the creation error and stops.
                        SharedTools.ShowInnermostExceptionMessage(ex);
                    }

                    if (activeSheet == null)
                    {
                        SharedTools.ShowMsg(string.Format(Resources.Excel_SheetNameCreationError,
                            Resources.Excel_PlDetailSheetName));
                        return;
                    }

                    activeSheet.Activate();

                    string col;
                    string row;
                    decimal totalDR = 0;
                    decimal totalCR = 0;
                    string costFormat = "##,###,###,###,###,##0.00";

                    for (int i = 0; i < maxRows; i++)
                    {
                        // With rowOffset 1, record 0 goes to row 2 and record 9 to row 11, just
                        // below the headings.
                        row = (i + rowOffset + 1).ToString();

                        // Store Code
                        ExcelTools.SetCellValue(activeSheet, "A" + row, details[i].Store,
                            XlHAlign.xlHAlignCenter);

                        // Batch
                        ExcelTools.SetCellValue(activeSheet, "B" + row, details[i].Batch,
                            XlHAlign.xlHAlignLeft);

                        // Journal Number
                        ExcelTools.SetCellValue(activeSheet, "C" + row, details[i].JournalNo,
                            XlHAlign.xlHAlignLeft);

                        // Date
                        ExcelTools.SetCellValue(activeSheet, "D" + row, details[i].Date,
                            XlHAlign.xlHAlignRight);
                        
                        // Reference
                        ExcelTools.SetCellValue(activeSheet, "E" + row, details[i].Reference,
                            XlHAlign.xlHAlignLeft);

                        // Account
                        ExcelTools.SetCellValue(activeSheet, "F" + row, details[i].Account,
                            XlHAlign.xlHAlignLeft);

                        // Debits
                        ExcelTools.SetCellValue(activeSheet, "G" + row, details[i].DR,
                            XlHAlign.xlHAlignCenter);
                        ExcelTools.SetCellNumberFormat(activeSheet, "G" + row, costFormat);
                        
                        // Credits
                        ExcelTools.SetCellValue(activeSheet, "H" + row, details[i].CR,
                            XlHAlign.xlHAlignCenter);
                        ExcelTools.SetCellNumberFormat(activeSheet, "H" + row, costFormat);

                        // Activity Type
                        ExcelTools.SetCellValue(activeSheet, "I" + row, details[i].RecType,
                            XlHAlign.xlHAlignLeft);

                        // Null debit or credit amounts count as zero in the totals while their
                        // cells receive the null value.
                        totalDR += details[i].DR.GetValueOrDefault(0);
                        totalCR += details[i].CR.GetValueOrDefault(0);
                    }
					
					// display DR/CR Totals at bottom
					int totalRow = maxRows + rowOffset + 2;
                    // totalRow is maxRows + rowOffset + 2, leaving one blank row: 10 records at
                    // rowOffset 1 fill rows 2 to 11, leave row 12 empty and put the totals on row
                    // 13.
                    ExcelTools.SetCellValue(activeSheet, "G" + totalRow, totalDR,
                        XlHAlign.xlHAlignCenter);
					ExcelTools.SetCellNumberFormat(activeSheet, "G" + totalRow, costFormat);
                    ExcelTools.SetCellBorderForTotals(activeSheet, "G" + totalRow);
                    ExcelTools.SetCellValue(activeSheet, "H" + totalRow, totalCR,
                        XlHAlign.xlHAlignCenter);
                    ExcelTools.SetCellNumberFormat(activeSheet, "H" + totalRow, costFormat);
                    ExcelTools.SetCellBorderForTotals(activeSheet, "H" + totalRow);
                    
                    activeSheet.Cells.get_Range("G" + totalRow, System.Type.Missing).EntireRow.Font.Bold = true;
                        
                    // Column headings
                    for (int i = 0; i < ExcelGetPLDetailRecord.ColumnNames.Length; i++)
                    {
                        // Column letter from the index: 0 gives A and 8 gives I, matching the nine
                        // data columns written above.
                        col = ((char)('A' + i)).ToString();
                        ExcelTools.SetCellValue(activeSheet, col + rowOffset, 
                            ExcelGetPLDetailRecord.ColumnNames[i],
                            XlHAlign.xlHAlignRight);
                    }
                    activeSheet.Cells.get_Range("A" + rowOffset, System.Type.Missing).EntireRow.Font.Bold = true;
                    // Bolds the whole heading row, including any columns beyond the headings.
                    activeSheet.PageSetup.Orientation = XlPageOrientation.xlLandscape;
                    
                    // Autofit
                    activeSheet.Columns.AutoFit();
                }
                else
                {
                    SharedTools.ShowMsg(Resources.Excel_NoData);
                }
            } 
            else
            {
                SharedTools.ShowMsg(Resources.Excel_PlDetailError);
            }
        }
        
        /// <summary>
        /// True only for a non-empty cell with a formula whose text contains "PL(" in any case,
        /// anywhere in the formula, for example "=PL(A1)*2".
        /// </summary>
        private bool ActiveCellContainsPlFunction() 
        {
            // HasFormula comes back as an object, so it is converted through its string form
            // before use.
            if (ExcelApp != null && ExcelApp.ActiveCell != null 
                && ExcelApp.ActiveCell.Value != null 
                && bool.Parse(ExcelApp.ActiveCell.HasFormula.ToString()))
            {
                string formula = ExcelApp.ActiveCell.Formula.ToString();
                if (!String.IsNullOrEmpty(formula))
                {
                    return formula.Trim().ToUpper().Contains(PL_FUNCTION);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the text between PL( and its matching closing parenthesis, with every space
        /// removed first.
        /// </summary>
        private string GetPlFunctionParameters(string function)
        {
            function = function.Replace(" ", String.Empty);
            
            int iStart = function.ToUpper().IndexOf(PL_FUNCTION) + PL_FUNCTION.Length;
            // PL's own closing parenthesis, not the last one of the formula
            int iEnd = iStart;
            // Depth counting skips nested calls: in "=PL(A1,SUM(B1,B2))+1" the ")" after B2 brings
            // depth to 1 and only the next one ends PL's arguments.
            for (int depth = 1; iEnd < function.Length; iEnd++)
            {
                if (function[iEnd] == '(') depth++;
                else if (function[iEnd] == ')' && --depth == 0) break;
            }
            // The loop stops on PL's closing parenthesis, so stepping back one keeps it out of the
            // result; with no closing parenthesis, the rest of the formula is returned.
            iEnd--;

            // A formula that ends right after "PL(" leaves iEnd one below iStart, which gives an
            // empty string.
            if (iStart > function.Length || iEnd < iStart)
            {
                return string.Empty;
            }

            // For "=PL(A1,B2)": iStart is 4, the loop stops at index 9, iEnd becomes 8, count is 5
            // and the result is "A1,B2".
            int count = iEnd - iStart + 1;

            return function.Substring(iStart, count).Trim();
        }

        /// <summary>
        /// Resets every connection flag and the attempt counter so ConnectedToDataSource() starts a
        /// fresh connection; its boolean result is not used here.
        /// </summary>
        private void Login() {
            try {
                _sessionState.ConnectionWasCancelled = false;
                _sessionState.ConnectionWasMade = false;
                _sessionState.ConnectionAttempts = 0;
                _sessionState.ConnectedToDataSource();
            }
            catch (Exception ex)
            {
                SharedTools.ShowInnermostExceptionMessage(ex);
            }
        }        
        #endregion
        
       /// <summary>
       /// Wires every control to its handler and subscribes to right clicks, which drive the
       /// visibility of the context-menu detail item.
       /// </summary>
       private void AddinModule_AddinInitialize(object sender, EventArgs e)
        {
            HookCmdBtnClick(adxContextGetPLDetail, adxContextGetPLDetail_Click);
            HookCmdBtnClick(adxContextRecalcSheetFast, adxContextRecalcSheetFast_Click);
            HookCmdBtnClick(adxContextRecalcAllFast, adxContextRecalcAllFast_Click);

            HookCmdBtnClick(adxMenuGetPLDetail, adxMenuGetPLDetail_Click);
            HookCmdBtnClick(adxMenuRecalcSheetFast, adxMenuRecalcSheetFast_Click);
            HookCmdBtnClick(adxMenuRecalcAllFast, adxMenuRecalcAllFast_Click);
            HookCmdBtnClick(adxMenuRecalcSheet, adxMenuRecalcSheet_Click);
            HookCmdBtnClick(adxMenuRecalcAll, adxMenuRecalcAll_Click);
            HookCmdBtnClick(adxMenuLogIn, adxMenuLogIn_Click);

            HookRibbonClick(adxRibbonGetPLDetail, adxRibbonGetPLDetail_OnClick);
            HookRibbonClick(adxRibbonRecalcSheetFast, adxRibbonRecalcSheetFast_OnClick);
            HookRibbonClick(adxRibbonRecalcAllFast, adxRibbonRecalcAllFast_OnClick);
            HookRibbonClick(adxRibbonRecalcSheet, adxRibbonRecalcSheet_OnClick);
            HookRibbonClick(adxRibbonRecalcAll, adxRibbonRecalcAll_OnClick);
            HookRibbonClick(adxRibbonLogIn, adxRibbonLogIn_OnClick);

            this.adxExcelEvents.SheetBeforeRightClick += adxExcelEvents_SheetBeforeRightClick;          
        }
		
		private void AddinModule_AddinBeginShutdown(object sender, EventArgs e)
        {
            // After this, any command that reaches the session state would find null.
            _sessionState = null;
        }

		private void HookRibbonClick(ADXRibbonButton btn, ADXRibbonOnAction_EventHandler eh) {
            // Removing before adding keeps a single subscription if initialization runs more than
            // once; removing a handler that was never added does nothing.
            btn.OnClick -= eh;
            btn.OnClick += eh;
        }
       
        private void HookCmdBtnClick(ADXCommandBarButton btn, ADXClick_EventHandler eh) {
            btn.Click -= eh;
            btn.Click += eh;
        }

        
        /*----------------------------------------------------
         * Context Menu Handlers
         *---------------------------------------------------*/
        private void adxContextRecalcSheetFast_Click(object sender)
        {
            FastRecalcSheet();
        }

        private void adxMenuRecalcSheetFast_Click(object sender)
        {
            FastRecalcSheet();
        }

        private void adxRibbonRecalcSheetFast_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            FastRecalcSheet();
        }

        private void adxRibbonRecalcAllFast_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            FastRecalcAll();
        }

        private void adxContextRecalcAllFast_Click(object sender)
        {
            FastRecalcAll();
        }

        private void adxMenuRecalcAllFast_Click(object sender)
        {
            FastRecalcAll();
        }

        private void adxContextGetPLDetail_Click(object sender)
        {
           GetPlDetail();
        }

        private void adxRibbonGetPLDetail_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            GetPlDetail();
        }

        private void adxMenuGetPLDetail_Click(object sender)
        {
            GetPlDetail();
        }
        
        private void adxRibbonRecalcSheet_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            RecalcSheet();
        }

        private void adxMenuRecalcSheet_Click(object sender)
        {
            RecalcSheet();
        }

        private void adxRibbonRecalcAll_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            RecalcAll();
        }
        
        private void adxMenuRecalcAll_Click(object sender)
        {
            RecalcAll();
        }
        
        private void adxRibbonLogIn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Login();
        }
        
        private void adxMenuLogIn_Click(object sender)
        {
            Login();
        }
        
		private void adxExcelEvents_SheetBeforeRightClick(object sender, ADXExcelSheetBeforeEventArgs e)
        {
            // Checked on every right click, so "Get PL Detail" shows only over a PL formula, while
            // the two fast-recalculation items stay visible.
            if (ExcelApp != null && ExcelApp.ActiveCell != null && ActiveCellContainsPlFunction())
            {
                adxContextGetPLDetail.Visible = true;
            }
            else
            {
                adxContextGetPLDetail.Visible = false;
            }
        }   
    }

	#endregion
}
