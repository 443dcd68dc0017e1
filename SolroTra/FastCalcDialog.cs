/*
 * Modal progress form that, once shown, runs every calculation recorded in the function handler's
 * bundles and stores each result on its item. The Shown handler switches the handler's fast-recalc
 * mode to Inactive for the run and counts all items to size the progress. It then processes the
 * bundles in order, handling P&L, balance, budget and then description items within each bundle.
 * Progress runs before each item and pumps the message loop so a Cancel click takes effect at the
 * next item. The saved mode is restored and the form closes whether the run finishes, is canceled
 * or throws.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SolroTra.Shared;

namespace SolroTra
{
    /// <summary>
    /// Fetches the result of every calculation that the function handler recorded in its bundles,
    /// showing the progress, until done, canceled or a fetch fails; then it closes itself.
    /// </summary>
    public class FastCalcDialog : Form
    {
        #region Fields
        private readonly IExcellentFunctionHandler _functionHandler;
        private readonly Label _statusLabel = new Label();
        private readonly Button _cancelButton = new Button();
        /// <summary>
        /// Set by the Cancel button and checked between items, so a call that is already running
        /// finishes first.
        /// </summary>
        private bool _canceled;
        /// <summary>
        /// _done counts items started and _total counts items across all bundles; together they
        /// produce status text such as 3 of 120.
        /// </summary>
        private int _done;
        private int _total;
        #endregion

        #region Constructor
        public FastCalcDialog(IExcellentFunctionHandler functionHandler)
        {
            _functionHandler = functionHandler;
            Text = SharedTools.AppName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            // With no close box in the title bar, the dialog is left through Cancel or by
            // finishing the run.
            ControlBox = false;
            ClientSize = new Size(340, 90);
            _statusLabel.Name = "statusLabel";
            _statusLabel.Text = Resources.FastCalcDialog_StatusBarLbl;
            _statusLabel.Location = new Point(12, 12);
            _statusLabel.Size = new Size(316, 40);
            _cancelButton.Name = "cancelButton";
            _cancelButton.Text = "Cancel";
            _cancelButton.Location = new Point(253, 58);
            _cancelButton.Click += CancelButton_Click;
            Controls.Add(_statusLabel);
            Controls.Add(_cancelButton);
            Shown += FastCalcDialog_Shown;
        }
        #endregion

        #region Private Methods
        private void CancelButton_Click(object sender, EventArgs e)
        {
            _canceled = true;
            _statusLabel.Text = Resources.FastCalcDialog_Canceling;
        }

        private void FastCalcDialog_Shown(object sender, EventArgs e)
        {
            // the handler answers each recorded call from the database when inactive
            SharedEnums.FastRecalcModes mode = _functionHandler.FastRecalcMode;
            // The saved mode is put back in finally, so an exception cannot leave the handler in
            // Inactive mode.
            _functionHandler.FastRecalcMode = SharedEnums.FastRecalcModes.Inactive;
            try
            {
                foreach (ExcellentFunctionBundle bundle in _functionHandler.FunctionBundles)
                {
                    // All items are counted before any work starts, so the status shows a fixed
                    // total from the first item on.
                    _total += bundle.DictionaryCount();
                }
                // Count is read again on each pass, and the loop also stops as soon as _canceled
                // is set.
                for (int i = 0; i < _functionHandler.FunctionBundles.Count && !_canceled; i++)
                {
                    CalculateBundle((ExcellentFunctionBundle)_functionHandler.FunctionBundles[i], i + 1);
                }
            }
            catch (Exception ex)
            {
                // The first failure ends the whole run: its message is shown, the rest is skipped
                // and results already stored are kept.
                SharedTools.ShowInnermostExceptionMessage(ex);
            }
            finally
            {
                _functionHandler.FastRecalcMode = mode;
                // Close sits inside finally, so the form never stays open after the run, whatever
                // the outcome.
                Close();
            }
        }

        private void CalculateBundle(ExcellentFunctionBundle bundle, int bundleNumber)
        {
            // bundleNumber is 1-based, giving text such as bundle 2 of 5.
            string processing = string.Format(Resources.Excel_ProcessingBundle, bundleNumber, _functionHandler.FunctionBundles.Count);
            foreach (ExcellentFunctionBundle.PLItem item in bundle.PlDictionary.Values)
            {
                // Returning stops this bundle only; the caller's loop then sees _canceled and
                // skips the remaining bundles.
                if (!Progress(processing)) return;
                item.Result = _functionHandler.MivirixPL(item.StoreList, item.AccountList, item.StartDate, item.EndDate,
                    Flag(item.IncludeOpen), Flag(item.IncludeClosed), Flag(item.IncludeUnpostedDSRs), Flag(item.IncludeUnpostedAP),
                    Flag(item.IncludeUnpostedInvJE), Flag(item.IncludeUnpostedGenJrn));
            }
            foreach (ExcellentFunctionBundle.BALItem item in bundle.BalDictionary.Values)
            {
                if (!Progress(processing)) return;
                item.Result = _functionHandler.MivirixBAL(item.StoreList, item.AccountList, item.AsOfDate,
                    Flag(item.IncludeOpen), Flag(item.IncludeClosed), Flag(item.IncludeUnpostedDSRs), Flag(item.IncludeUnpostedAP),
                    Flag(item.IncludeUnpostedInvJE), Flag(item.IncludeUnpostedGenJrn));
            }
            foreach (ExcellentFunctionBundle.BUDItem item in bundle.BudDictionary.Values)
            {
                if (!Progress(processing)) return;
                item.Result = _functionHandler.MivirixBUD(item.StoreList, item.AccountList, item.StartDate, item.EndDate, item.BudgetCodeList);
            }
            foreach (ExcellentFunctionBundle.GLDescItem item in bundle.GlDescDictionary.Values)
            {
                if (!Progress(processing)) return;
                item.Result = _functionHandler.MivirixGLDesc(item.AccountNumber);
            }
        }

        /// <summary>
        /// Shows the next item's number and lets the dialog answer its Cancel button.
        /// </summary>
        /// <returns>false once canceled</returns>
        private bool Progress(string processing)
        {
            // After a cancel the counter and label stop changing, so the Canceling text set by the
            // button stays visible.
            if (!_canceled)
            {
                _done++;
                _statusLabel.Text = processing + Environment.NewLine + string.Format(Resources.FastCalcDialog_StatusBarLblCalculating, _done, _total);
            }
            // DoEvents handles pending clicks and repaints; this is how a Cancel click reaches
            // CancelButton_Click while the loop runs.
            Application.DoEvents();
            return !_canceled;
        }

        /// <summary>
        /// The include flag that gives the recorded value back.
        /// </summary>
        private static string Flag(bool include)
        {
            return include ? "I" : "X";
        }
        #endregion
    }
}
