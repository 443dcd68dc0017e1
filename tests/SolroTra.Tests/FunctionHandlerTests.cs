/*
 * Tests how ExcellentFunctionHandler turns worksheet-style arguments into provider calls, cache
 * items and cached answers, using a RecordingProvider that logs each call as text and returns
 * fixed values. In the default mode the handler asks the provider at once, passing SQL fragments
 * built from list texts such as "1,3..5". In caching mode it only records each distinct call into
 * bundles and returns zero or an empty string. In loading mode it answers from those bundles'
 * Result values. xUnit builds a new instance per test, so every test starts with a fresh handler
 * and an empty call log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolroTra.Shared;
using Xunit;

namespace SolroTra.Tests
{
    public class FunctionHandlerTests
    {
        /// <summary>
        /// Logs a short text per call so tests can compare the exact fragments the handler
        /// produced; the fixed returns 7, 5, 3 and "Sales" show which method answered.
        /// </summary>
        private class RecordingProvider : IExcellentFunctionDataProvider
        {
            public readonly List<string> Calls = new List<string>();

            public decimal GetBal(string storeNumSql, string glAcctNumSql, DateTime asOfDate, bool includeOpen, bool includeClosed, bool includeUnpostedDsrs, bool includeUnpostedAp, bool includeUnpostedInvJe, bool includeUnpostedGenJrn)
            {
                // The include flags are appended as bool text, so "X" then "I" shows up as
                // "FalseTrue".
                Calls.Add("BAL" + storeNumSql + "|" + glAcctNumSql + "|" + includeOpen + includeClosed);
                return 7m;
            }

            public decimal GetPl(string storeNumSql, string glAcctNumSql, string cogsGlAcctNumSql, DateTime startDate, DateTime endDate, bool includeOpen, bool includeClosed, bool includeUnpostedDsrs, bool includeUnpostedAp, bool includeUnpostedInvJe, bool includeUnpostedGenJrn)
            {
                Calls.Add("PL" + storeNumSql + "|" + glAcctNumSql);
                return 5m;
            }

            public decimal GetBud(string storeNumSql, string glAcctNumSql, string codeSql, DateTime startDate, DateTime endDate)
            {
                Calls.Add("BUD" + codeSql);
                return 3m;
            }

            public string GetGlDesc(string accountNumber)
            {
                Calls.Add("GLDESC" + accountNumber);
                return "Sales";
            }

            public ExcelGetPLDetailRecord[] GetPLDetail(string storeNumSql, string glAcctNumSql, string cogsGlAcctNumSql, DateTime startDate, DateTime endDate, bool includeOpen, bool includeClosed, bool includeUnpostedDsrs, bool includeUnpostedAp, bool includeUnpostedInvJe, bool includeUnpostedGenJrn)
            {
                // Throws so the tests can check that a failing detail query reaches the caller as
                // an empty result instead of an exception.
                throw new InvalidOperationException("no detail");
            }
        }

        private static readonly DateTime Start = new DateTime(2026, 1, 1);
        private static readonly DateTime End = new DateTime(2026, 1, 31);
        private readonly RecordingProvider _provider = new RecordingProvider();
        private readonly ExcellentFunctionHandler _handler;

        /// <summary>
        /// Every test gets a handler bound to its own recording provider.
        /// </summary>
        public FunctionHandlerTests()
        {
            _handler = new ExcellentFunctionHandler(_provider);
        }

        /// <summary>
        /// FunctionBundles holds plain objects, so each bundle is cast before its dictionaries are
        /// read.
        /// </summary>
        private ExcellentFunctionBundle Bundle(int index)
        {
            return (ExcellentFunctionBundle)_handler.FunctionBundles[index];
        }

        [Fact]
        public void InactiveModeAsksTheProviderWithSqlFragments()
        {
            // No mode is set, so the provider is asked directly: "1,3..5" becomes storenum = 1 OR
            // BETWEEN 3 AND 5, and "40*" becomes LIKE '40%'.
            Assert.Equal(5m, _handler.MivirixPL("1,3..5", "40*", Start, End, "I", "X", "X", "X", "X", "X"));
            // The open flag "X" gives includeOpen false and "I" gives includeClosed true; the
            // account fragment for a balance uses acctnum, not glacctnum.
            Assert.Equal(7m, _handler.MivirixBAL("2", "1000", End, "X", "I", null, null, null, null));
            Assert.Equal("Sales", _handler.MivirixGLDesc("4000"));
            Assert.Equal(new[] { "PL AND ( storenum = 1 OR storenum BETWEEN 3 AND 5) | AND ( glacctnum LIKE '40%') ",
                                 "BAL AND ( storenum = 2) | AND ( acctnum = '1000') |FalseTrue", "GLDESC4000" }, _provider.Calls);
        }

        [Fact]
        public void EmptyListsAndFailingDetailGiveNothingWithoutAsking()
        {
            // An empty store list gives 0 without reaching the provider.
            Assert.Equal(0m, _handler.MivirixPL("", "4000", Start, End, "I"));
            // A null budget code likewise gives 0 without asking.
            Assert.Equal(0m, _handler.MivirixBUD("1", "4000", Start, End, null));
            Assert.Empty(_provider.Calls);
            // Valid dates reach the throwing GetPLDetail, and the handler hands back an empty
            // result.
            Assert.Empty(_handler.MivirixPLDetail(new[] { "1", "4000", "2026-01-01", "2026-01-31" }));
            // A date text that does not parse also gives an empty result.
            Assert.Empty(_handler.MivirixPLDetail(new[] { "1", "4000", "not a date", "2026-01-31" }));
        }

        [Fact]
        public void CachingRecordsEachDistinctCallOnceWithoutAsking()
        {
            // In caching mode calls are only recorded, never sent to the provider.
            _handler.FastRecalcMode = SharedEnums.FastRecalcModes.CachingCalculations;
            _handler.MivirixPL("1", "4000", Start, End, "I");
            // Repeating the same PL call adds no item, which leaves 4 items: PL, BAL, BUD and GL
            // description.
            _handler.MivirixPL("1", "4000", Start, End, "I");
            _handler.MivirixBAL("1", "1000", End, "I");
            _handler.MivirixBUD("1", "4000", Start, End, "B");
            // While caching, a GL description is returned as an empty string because nothing has
            // been fetched yet.
            Assert.Equal(string.Empty, _handler.MivirixGLDesc("4000"));
            Assert.Single(_handler.FunctionBundles);
            Assert.Equal(4, Bundle(0).DictionaryCount());
            Assert.Empty(_provider.Calls);
        }

        [Fact]
        public void CachingRollsToANewBundleAtTheBundleSize()
        {
            // BundleSize is shared static state; it is saved here and restored in finally so other
            // tests keep the normal size.
            int bundleSize = SharedTools.BundleSize;
            try
            {
                // With a size of 2, the three accounts fill bundle 0 with 4000 and 4100 and start
                // bundle 1 for 4200.
                SharedTools.BundleSize = 2;
                _handler.FastRecalcMode = SharedEnums.FastRecalcModes.CachingCalculations;
                foreach (string account in new[] { "4000", "4100", "4200" })
                {
                    _handler.MivirixGLDesc(account);
                }
                Assert.Equal(2, _handler.FunctionBundles.Count);
                Assert.Equal(new[] { "4200" }, Bundle(1).GlDescDictionary.Keys);
                // Clearing removes the whole list, not only the items.
                _handler.ClearFunctionBundles();
                Assert.Empty(_handler.FunctionBundles);
            }
            finally
            {
                SharedTools.BundleSize = bundleSize;
            }
        }

        [Fact]
        public void LoadingAnswersFromTheBundlesAndZeroForUnknownCalls()
        {
            int bundleSize = SharedTools.BundleSize;
            try
            {
                // A size of 1 puts each recorded call in its own bundle: the PL in 0, the BUD in 1
                // and the GL description in 2.
                SharedTools.BundleSize = 1;
                _handler.FastRecalcMode = SharedEnums.FastRecalcModes.CachingCalculations;
                _handler.MivirixPL("1", "4000", Start, End, "I");
                _handler.MivirixBUD("1", "4000", Start, End, "B");
                _handler.MivirixGLDesc("4000");
            }
            finally
            {
                SharedTools.BundleSize = bundleSize;
            }
            // These results are set by hand, the way FastCalcDialog fills them after fetching.
            Bundle(0).PlDictionary.Values.Single().Result = 12.5m;
            Bundle(1).BudDictionary.Values.Single().Result = 9m;
            Bundle(2).GlDescDictionary.Values.Single().Result = "Sales";

            // In loading mode each call is looked up across all bundles, so results stored in
            // different bundles are all found.
            _handler.FastRecalcMode = SharedEnums.FastRecalcModes.LoadingCalculations;
            Assert.Equal("Sales", _handler.MivirixGLDesc("4000"));
            Assert.Equal(12.5m, _handler.MivirixPL("1", "4000", Start, End, "I"));
            Assert.Equal(9m, _handler.MivirixBUD("1", "4000", Start, End, "B"));
            // Store 2 was never recorded, so no key matches and the answer is 0.
            Assert.Equal(0m, _handler.MivirixPL("2", "4000", Start, End, "I"));
            // No BAL was recorded at all, which also gives 0, and nothing falls back to the
            // provider.
            Assert.Equal(0m, _handler.MivirixBAL("1", "1000", End, "I"));
            Assert.Empty(_provider.Calls);
        }

        [Fact]
        public void IncludeFlagsReachTheKeys()
        {
            _handler.FastRecalcMode = SharedEnums.FastRecalcModes.CachingCalculations;
            // Flags are, in order: open, closed, unposted DSR, AP, InvJE and GenJrn.
            _handler.MivirixPL("1", "4000", Start, End, "*", "X", "X", "X", "X", "X");
            // "1" for InvJE counts as included, like "I".
            _handler.MivirixPL("2", "4000", Start, End, "X", "X", "I", "X", "1", "X");
            _handler.MivirixPL("3", "4000", Start, End, "X", "I", "X", "I", "X", "I");
            // Omitted balance flags leave open stores included and closed ones excluded.
            _handler.MivirixBAL("4", "1000", End, null);
            var items = Bundle(0).PlDictionary.Values.ToArray();
            // '*' includes everything
            Assert.True(items[0].IncludeOpen && items[0].IncludeClosed && items[0].IncludeUnpostedDSRs && items[0].IncludeUnpostedAP && items[0].IncludeUnpostedInvJE && items[0].IncludeUnpostedGenJrn);
            // open stores count whenever closed ones do not
            Assert.True(items[1].IncludeOpen && !items[1].IncludeClosed && items[1].IncludeUnpostedDSRs && !items[1].IncludeUnpostedAP && items[1].IncludeUnpostedInvJE);
            Assert.True(!items[2].IncludeOpen && items[2].IncludeClosed && items[2].IncludeUnpostedAP && items[2].IncludeUnpostedGenJrn);
            var balance = Bundle(0).BalDictionary.Values.Single();
            Assert.True(balance.IncludeOpen && !balance.IncludeClosed);
            // The key is built from the resolved flags, so calls that differ only in their flags
            // stay separate items.
            Assert.Equal(ExcellentFunctionBundle.PLKey("3", "4000", Start, End, false, true, false, true, false, true), items[2].Key);
        }
    }
}
