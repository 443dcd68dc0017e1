/*
 * Checks the Library's query objects against the ledger database, combined with the SharedTools
 * fragment builders that turn list texts into SQL conditions. The expected numbers come from the
 * ledger's rows and show the filters: only the user's stores, open or closed stores, posted or
 * unposted sources, and date ranges. Each test starts connected as user 1, because the constructor
 * calls Ledger.Connect.
 */
using System.Data.SqlClient;
using System.Linq;
using SolroTra.Library;
using SolroTra.Shared;
using Xunit;

namespace SolroTra.Tests
{
    public class LibraryTests
    {
        private static readonly System.DateTime February28 = new System.DateTime(2026, 2, 28);

        /// <summary>
        /// xUnit builds this class per test, so changes to LibTools made by one test (such as
        /// UserID = 99) are undone before the next.
        /// </summary>
        public LibraryTests()
        {
            Ledger.Connect();
        }

        [Fact]
        public void UserAndTheUsersStores()
        {
            // A user name with different letter case still finds user 1.
            ExcelGetUserBO user = ExcelGetUserBOC.GetBOC("JSmith").Single();
            Assert.Equal(1, user.userid);
            Assert.Equal("Jane Smith", user.fullname);
            Assert.Empty(ExcelGetUserBOC.GetBOC("nobody"));
            // An empty store fragment lists all of the user's stores, 1 and 3.
            Assert.Equal(new int?[] { 1, 3 }, ExcelGetUserStoresBOC.GetBOC(1, "").Select(x => x.storenum));
            // Asking for 2..3 keeps only store 3, because store 2 is not one of the user's.
            Assert.Equal(new int?[] { 3 }, ExcelGetUserStoresBOC.GetBOC(1, SharedTools.StoreNumStr("2..3")).Select(x => x.storenum));
        }

        [Fact]
        public void TestConnectionRefusesAWrongPassword()
        {
            // Returns without throwing when the password is right.
            ExcelGetUserBOC.TestConnection(Ledger.ConnStr(Ledger.User, Ledger.Password));
            var ex = Assert.Throws<SqlException>(() => ExcelGetUserBOC.TestConnection(Ledger.ConnStr(Ledger.User, "wrong")));
            // The error number is checked so that a refused login is told apart from other
            // database errors.
            Assert.Equal(18456, ex.Number);
        }

        [Fact]
        public void GlDescNeedsAKnownAccountAndAUserWithStores()
        {
            Assert.Equal("Sales", ExcelGetGlDescBO.Execute("4000", string.Empty).crit.description);
            // An unknown account gives an empty description, not an exception.
            Assert.Equal(string.Empty, ExcelGetGlDescBO.Execute("9999", string.Empty).crit.description);
            // A user with no stores gets an empty description even for a known account.
            LibTools.UserID = 99;
            Assert.Equal(string.Empty, ExcelGetGlDescBO.Execute("4000", string.Empty).crit.description);
        }

        [Fact]
        public void BalanceCountsPostedLinesOfTheUsersOpenStoresUpToTheDate()
        {
            // Open stores and posted lines only give a single row of 600.
            var balances = ExcelGetBalBOC.GetBOC(SharedTools.StoreNumStr("1..3"), SharedTools.AcctQueryStr("1*"), Ledger.January31,
                true, false, false, false, false, false);
            Assert.Equal(new decimal?[] { 600m }, balances.Select(x => x.balance));
            // Adding closed stores and unposted DSRs raises the total to 950, summed because more
            // than one row can come back.
            var withClosedAndUnposted = ExcelGetBalBOC.GetBOC(SharedTools.StoreNumStr("1..3"), SharedTools.AcctQueryStr("1000"), Ledger.January31,
                true, true, true, false, false, false);
            Assert.Equal(950m, withClosedAndUnposted.Sum(x => x.balance));
        }

        [Fact]
        public void PlSplitsCurrentHistoricalAndEachUnpostedSource()
        {
            ExcelGetPlBO pl = ExcelGetPlBOC.GetBOC(SharedTools.StoreNumStr("1"), SharedTools.GlAcctQueryStr("4*,5000"), string.Empty,
                Ledger.January1, Ledger.January31, true, false, true, true, true, true).Single();
            // Closed stores are excluded, so historicalamount is null, while each unposted source
            // has its own column.
            Assert.Equal(new decimal?[] { -600m, null, -50m, 30m, 7m, -11m },
                new[] { pl.currentamount, pl.historicalamount, pl.unposteddsramount, pl.unpostedapamount, pl.unpostedinvjeamount, pl.unpostedgenjrnamount });
            // Only closed stores give the reverse: a historical amount and no current amount.
            ExcelGetPlBO closed = ExcelGetPlBOC.GetBOC(SharedTools.StoreNumStr("2..3"), SharedTools.GlAcctQueryStr("4000"), string.Empty,
                Ledger.January1, Ledger.January31, false, true, false, false, false, false).Single();
            Assert.Equal(-300m, closed.historicalamount);
            Assert.Null(closed.currentamount);
        }

        [Fact]
        public void PlDetailListsTheLinesInDateOrder()
        {
            var lines = ExcelGetPLDetailBOC.GetBOC(SharedTools.StoreNumStr("1"), SharedTools.GlAcctQueryStr("4000..4999"), string.Empty,
                Ledger.January1, Ledger.January31, true, false, true, false, false, true);
            // The lines come back in date order; with these flags the AP and InvJE sources are
            // left out.
            Assert.Equal(new[] { "J1", "J3", "J6" }, lines.Select(x => x.JournalNo));
            ExcelGetPLDetailBO first = lines.First();
            Assert.Equal(new object[] { 1, "B1", new System.DateTime(2026, 1, 5), "day sales", "4000", 0m, 1000m, "Posted" },
                new object[] { first.Store, first.Batch, first.Date, first.Ref, first.Account, first.DR, first.CR, first.RecType });
            Assert.Equal("Unposted GENJRN", lines.Last().RecType);
        }

        [Fact]
        public void BudgetSumsTheCodesOverTheDatesInTheUsersStores()
        {
            var budgets = ExcelGetBudBOC.GetBOC(SharedTools.StoreNumStr("1,2,3"), SharedTools.GlAcctQueryStr("4000"), SharedTools.CodeQueryStr("B,F"),
                Ledger.January1, February28);
            // The budget codes B and F are summed over both months for stores 1 to 3.
            Assert.Equal(-4000m, budgets.Sum(x => x.amount));
        }

        [Fact]
        public void ProviderSumsEveryAmountAndMapsTheDetail()
        {
            var provider = new ExcellentFunctionDataProvider();
            string stores = SharedTools.StoreNumStr("1");
            // The provider folds current, historical and every unposted column into one decimal.
            Assert.Equal(-624m, provider.GetPl(stores, SharedTools.GlAcctQueryStr("4000..5000"), string.Empty, Ledger.January1, Ledger.January31,
                true, true, true, true, true, true));
            Assert.Equal(650m, provider.GetBal(stores, SharedTools.AcctQueryStr("1000"), Ledger.January31, true, true, true, true, true, true));
            Assert.Equal(-3600m, provider.GetBud(stores, SharedTools.GlAcctQueryStr("4000"), SharedTools.CodeQueryStr("*"), Ledger.January1, February28));
            Assert.Equal("Cash", provider.GetGlDesc("1000"));
            ExcelGetPLDetailRecord record = provider.GetPLDetail(stores, SharedTools.GlAcctQueryStr("5000"), string.Empty, Ledger.January1, Ledger.January31,
                true, false, false, false, false, false).Single();
            // Detail rows are mapped into provider records, with the reference carried over from
            // the row's Ref.
            Assert.Equal(new object[] { 1, "B2", "J2", "invoice 77", 400m, 0m }, new object[] { record.Store, record.Batch, record.JournalNo, record.Reference, record.DR, record.CR });
        }

        [Fact]
        public void ABadFragmentRaisesTheDatabaseError()
        {
            // The fragment built from "x" is rejected by the database, and the error reaches the
            // caller.
            Assert.Throws<SqlException>(() => ExcelGetBalBOC.GetBOC(SharedTools.StoreNumStr("x"), string.Empty, Ledger.January31,
                true, false, false, false, false, false));
        }
    }
}
