/*
 * Checks the SQL filter fragments that SharedTools builds from comma-separated user lists, and the
 * Include flag test; tests in this assembly run one at a time.
 */
using SolroTra.Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolroTra.Tests
{
    public class SharedToolsTests
    {
        [Fact]
        public void NumericListsAndRangesBecomeOneFragment()
        {
            // Entries are trimmed and joined with OR inside " AND ( ... ) ", and "a..b" becomes
            // BETWEEN a AND b.
            Assert.Equal(" AND ( storenum = 1 OR storenum BETWEEN 3 AND 5) ", SharedTools.StoreNumStr("1, 3..5"));
        }

        [Fact]
        public void TextGetsQuotedLikeForWildcardsAndBetweenForRanges()
        {
            Assert.Equal(" AND ( acctnum LIKE '40%' OR acctnum = '5000') ", SharedTools.AcctQueryStr("40*,5000"));
            Assert.Equal(" AND ( glacctnum BETWEEN '4000' AND '4999') ", SharedTools.GlAcctQueryStr("4000..4999"));
            Assert.Equal(" AND ( code = 'O''Brien') ", SharedTools.CodeQueryStr("O'Brien"));
        }

        [Fact]
        public void NonNumbersInNumericListsAreQuotedAndEscaped()
        {
            // The quoting is decided per value, so a range can mix a bare number with a quoted
            // text bound.
            Assert.Equal(" AND ( storenum = 'x''1' OR storenum BETWEEN 2 AND 'z') ", SharedTools.StoreNumStr("x'1,2..z"));
        }

        [Fact]
        public void EmptyEntriesAndEmptyListsFilterNothing()
        {
            // Blank entries are dropped, and input with no entries yields an empty string rather
            // than an empty AND clause.
            Assert.Equal(" AND ( storenum = 1 OR storenum = 2) ", SharedTools.StoreNumStr("1,,2,"));
            Assert.Equal(string.Empty, SharedTools.StoreNumStr(""));
            Assert.Equal(string.Empty, SharedTools.StoreNumStr(" , "));
            Assert.Equal(string.Empty, SharedTools.GlAcctQueryStr(null));
        }

        [Fact]
        public void IncludeTakesIOrOne()
        {
            Assert.True(SharedTools.Include("i"));
            Assert.True(SharedTools.Include("1"));
            Assert.False(SharedTools.Include("X"));
            Assert.False(SharedTools.Include(null));
        }
    }
}
