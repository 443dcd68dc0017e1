/*
 * Tests for the Login and FastCalcDialog forms, driven by Dialogs.Run, which answers each dialog
 * that appears from a timer and records what showed. LogIn wraps Login.Run so that its two outcome
 * flags land in fields the tests then assert on, alongside the connection state left in LibTools.
 * The FastCalcDialog tests first put a handler in caching mode and record one call of each kind
 * through RecordedCalls. They then open the dialog, which fills those recorded items from a
 * provider. CancelingProvider presses the dialog's Cancel button from inside the first fetch, to
 * show that later items stay unfilled.
 */
using System.Linq;
using System.Windows.Forms;
using SolroTra.Library;
using SolroTra.Shared;
using Xunit;

namespace SolroTra.Tests
{
    public class DialogTests
    {
        /// <summary>
        /// Passed by ref to Login.Run, which sets this flag and _canceled to report how the dialog
        /// ended.
        /// </summary>
        private bool _made;
        private bool _canceled;

        /// <summary>
        /// Both flags are cleared before each run so a result from an earlier run in the same test
        /// cannot satisfy the next assertion. Answers are used in order, one per dialog that takes
        /// them.
        /// </summary>
        private Dialogs LogIn(params System.Func<Form, System.Action>[] answers)
        {
            _made = _canceled = false;
            return Dialogs.Run(() => Login.Run(ref _made, ref _canceled), answers);
        }

        [Fact]
        public void LoginConnectsAndRemembersWhatWasTyped()
        {
            // UserID starts at 0 so that the later check for 1 proves this login set it.
            LibTools.UserID = 0;
            // Only "Login" in Shown means no message box appeared between entering the credentials
            // and closing.
            Assert.Equal(new[] { "Login" }, LogIn(Dialogs.LogIn(Ledger.User, Ledger.Password)).Shown);
            Assert.True(_made);
            Assert.False(_canceled);
            Assert.Equal(1, LibTools.UserID);
            Assert.Equal(Ledger.ConnStr(Ledger.User, Ledger.Password), LibTools.ConnStr);
            Assert.Equal(Ledger.Server, LibTools.ServerName);

            string offered = null;
            // The second run cancels after reading what the dialog offers; server, database and
            // user name come back as typed in the successful run, while the password is not read.
            LogIn(Dialogs.Cancel<Login>(form => offered = Dialogs.Field(form, "serverTextBox").Text + "|" +
                Dialogs.Field(form, "databaseTextBox").Text + "|" + Dialogs.Field(form, "userNameTextBox").Text));
            Assert.Equal(Ledger.Server + "|" + Ledger.Database + "|" + Ledger.User, offered);
            Assert.True(_canceled);
            Assert.False(_made);

            // where nothing was remembered yet, reading it creates no key
            string baseSubKey = MivirixRegistry.BaseSubKey;
            // A fresh, uniquely named subkey guarantees nothing was stored there before this run;
            // the trailing backslash is trimmed again when the key is checked.
            MivirixRegistry.BaseSubKey = baseSubKey + System.Guid.NewGuid().ToString("N") + @"\";
            try
            {
                LogIn(Dialogs.Cancel<Login>());
                // IsValidKey returning false shows that opening the dialog and reading its
                // defaults did not create the key.
                Assert.False(MivirixRegistry.IsValidKey(MivirixRegistry.Key.HKEY_CURRENT_USER, MivirixRegistry.BaseSubKey.TrimEnd('\\')));
            }
            finally
            {
                // Restored in finally so later tests use the real subkey even when an assertion
                // here fails.
                MivirixRegistry.BaseSubKey = baseSubKey;
            }
        }

        [Fact]
        public void LoginRefusesSaWrongPasswordsUnknownUsersAndUnreachableServers()
        {
            LibTools.UserID = 0;
            // The message box after "sa" is not a Login, so Cancel<Login> skips it and Dialogs.Run
            // closes it with OK. The Login dialog is then on top again and takes the Cancel
            // answer, which sets _canceled.
            Assert.Equal(new[] { "Login", Resources.Login_SAUser }, LogIn(Dialogs.LogIn("sa", "x"), Dialogs.Cancel<Login>()).Shown);
            Assert.True(_canceled);
            // With a single answer, the Login dialog that reappears after the message box goes
            // unanswered until Dialogs.Run's time limit closes it.
            Assert.Equal(new[] { "Login", Resources.Login_InvalidPassword }, LogIn(Dialogs.LogIn(Ledger.User, "wrong")).Shown);
            // Closing the dialog that way sets neither flag.
            Assert.False(_made || _canceled);
            Assert.Equal(new[] { "Login", string.Format(Resources.Login_InvalidUser, "nobody") }, LogIn(Dialogs.LogIn("nobody", "nobody-pw")).Shown);
            // The server is written as host,port, pointing at a port where the connection fails;
            // the message is formatted with that exact text.
            Assert.Equal(new[] { "Login", string.Format(Resources.Login_ConnectionFailed, "127.0.0.1,1") },
                LogIn(Dialogs.LogIn(Ledger.User, Ledger.Password, "127.0.0.1,1")).Shown);
            Assert.False(_made || _canceled);
            // None of the refused attempts changed UserID from the 0 it started at.
            Assert.Equal(0, LibTools.UserID);
        }

        /// <summary>
        /// Connects through Ledger so that LibTools holds working settings, then records one PL,
        /// BAL, BUD and GL description call. Caching mode is set first, otherwise each call would
        /// go straight to the provider.
        /// </summary>
        private static ExcellentFunctionHandler RecordedCalls(IExcellentFunctionDataProvider provider)
        {
            Ledger.Connect();
            var handler = new ExcellentFunctionHandler(provider);
            handler.FastRecalcMode = SharedEnums.FastRecalcModes.CachingCalculations;
            handler.MivirixPL("1", "4000", Ledger.January1, Ledger.January31, "I");
            handler.MivirixBAL("1,3", "1000", Ledger.January31, "I", "I", "I", "X", "X", "X");
            handler.MivirixBUD("1", "4000", Ledger.January1, Ledger.January31, "B");
            handler.MivirixGLDesc("4000");
            return handler;
        }

        [Fact]
        public void FastCalcDialogFetchesEveryRecordedItem()
        {
            // Uses the real ledger provider, so the dialog fills every item from the database.
            ExcellentFunctionHandler handler = RecordedCalls(new ExcellentFunctionDataProvider());
            // No answers are given; the dialog is expected to fetch and close on its own.
            Dialogs.Run(() => new FastCalcDialog(handler).ShowDialog());
            var bundle = (ExcellentFunctionBundle)handler.FunctionBundles[0];
            // Ledger values for the three recorded calls: -1000 for the PL, 950 for the balance
            // over stores 1 and 3, and -1200 for the budget.
            Assert.Equal(new[] { -1000m, 950m, -1200m }, new[] { Single(bundle.PlDictionary).Result, Single(bundle.BalDictionary).Result, Single(bundle.BudDictionary).Result });
            Assert.Equal("Sales", Single(bundle.GlDescDictionary).Result);
            // The dialog leaves the handler in the caching mode it found it in.
            Assert.Equal(SharedEnums.FastRecalcModes.CachingCalculations, handler.FastRecalcMode);
        }

        /// <summary>The ledger, with the user pressing Cancel while the first P&amp;L is fetched.</summary>
        private class CancelingProvider : IExcellentFunctionDataProvider
        {
            /// <summary>
            /// Every call is delegated to the real ledger provider, so only the timing of Cancel
            /// differs from FastCalcDialogFetchesEveryRecordedItem.
            /// </summary>
            private readonly ExcellentFunctionDataProvider _ledger = new ExcellentFunctionDataProvider();
            /// <summary>
            /// Label text read right after Cancel is clicked, checked by
            /// FastCalcDialogStopsOnCancel.
            /// </summary>
            public string Status;

            public decimal GetPl(string storeNumSql, string glAcctNumSql, string cogsGlAcctNumSql, System.DateTime startDate, System.DateTime endDate, bool includeOpen, bool includeClosed, bool includeUnpostedDsrs, bool includeUnpostedAp, bool includeUnpostedInvJe, bool includeUnpostedGenJrn)
            {
                // Runs while the dialog is fetching, so exactly one FastCalcDialog is open.
                Form dialog = Application.OpenForms.OfType<FastCalcDialog>().Single();
                ((Button)Dialogs.Field(dialog, "cancelButton")).PerformClick();
                Status = Dialogs.Field(dialog, "statusLabel").Text;
                // The PL that was in progress still returns its real value, so the first item gets
                // -1000 even though Cancel was pressed.
                return _ledger.GetPl(storeNumSql, glAcctNumSql, cogsGlAcctNumSql, startDate, endDate, includeOpen, includeClosed, includeUnpostedDsrs, includeUnpostedAp, includeUnpostedInvJe, includeUnpostedGenJrn);
            }

            public decimal GetBal(string storeNumSql, string glAcctNumSql, System.DateTime asOfDate, bool includeOpen, bool includeClosed, bool includeUnpostedDsrs, bool includeUnpostedAp, bool includeUnpostedInvJe, bool includeUnpostedGenJrn)
            {
                return _ledger.GetBal(storeNumSql, glAcctNumSql, asOfDate, includeOpen, includeClosed, includeUnpostedDsrs, includeUnpostedAp, includeUnpostedInvJe, includeUnpostedGenJrn);
            }

            public decimal GetBud(string storeNumSql, string glAcctNumSql, string codeSql, System.DateTime startDate, System.DateTime endDate)
            {
                return _ledger.GetBud(storeNumSql, glAcctNumSql, codeSql, startDate, endDate);
            }

            public string GetGlDesc(string accountNumber)
            {
                return _ledger.GetGlDesc(accountNumber);
            }

            public ExcelGetPLDetailRecord[] GetPLDetail(string storeNumSql, string glAcctNumSql, string cogsGlAcctNumSql, System.DateTime startDate, System.DateTime endDate, bool includeOpen, bool includeClosed, bool includeUnpostedDsrs, bool includeUnpostedAp, bool includeUnpostedInvJe, bool includeUnpostedGenJrn)
            {
                return _ledger.GetPLDetail(storeNumSql, glAcctNumSql, cogsGlAcctNumSql, startDate, endDate, includeOpen, includeClosed, includeUnpostedDsrs, includeUnpostedAp, includeUnpostedInvJe, includeUnpostedGenJrn);
            }
        }

        [Fact]
        public void FastCalcDialogStopsOnCancel()
        {
            var provider = new CancelingProvider();
            ExcellentFunctionHandler handler = RecordedCalls(provider);
            Dialogs.Run(() => new FastCalcDialog(handler).ShowDialog());
            var bundle = (ExcellentFunctionBundle)handler.FunctionBundles[0];
            // Only the PL fetched before the cancel took effect has a value; the balance and
            // budget keep 0.
            Assert.Equal(new[] { -1000m, 0m, 0m }, new[] { Single(bundle.PlDictionary).Result, Single(bundle.BalDictionary).Result, Single(bundle.BudDictionary).Result });
            // The GL description keeps an empty string instead of the ledger's description.
            Assert.Equal(string.Empty, Single(bundle.GlDescDictionary).Result);
            Assert.Equal(Resources.FastCalcDialog_Canceling, provider.Status);
        }

        /// <summary>
        /// Single throws unless exactly one item was recorded, so each call also checks that one
        /// entry exists per kind.
        /// </summary>
        private static T Single<T>(System.Collections.Generic.Dictionary<string, T> items)
        {
            return items.Values.Single();
        }
    }
}
