/*
 * Implements the shared data-provider interface by fetching a CSLA collection or command for each
 * kind of worksheet function and reducing it to one returned value. The balance, P&L and budget
 * calls pass their filter strings, dates and flags straight to the matching GetBOC factory, then
 * add up the rows, counting a null amount as zero. The description call reads a single field. The
 * P&L detail call copies each row into a shared record.
 */
using System;
using System.Linq;
using SolroTra.Shared;

namespace SolroTra.Library
{
    /// <summary>
    /// Answers the function handler from the ledger through the business objects.
    /// </summary>
    public class ExcellentFunctionDataProvider : IExcellentFunctionDataProvider
    {
        public decimal GetBal(string storeNumSql, string glAcctNumSql, DateTime asOfDate,
                bool includeOpen, bool includeClosed, bool includeUnpostedDsrs,
                bool includeUnpostedAp, bool includeUnpostedInvJe, bool includeUnpostedGenJrn)
        {
            // Sum over an empty collection gives 0, so filters that match no rows return zero
            // rather than failing.
            return ExcelGetBalBOC.GetBOC(storeNumSql, glAcctNumSql, asOfDate, includeOpen, includeClosed, includeUnpostedDsrs,
                includeUnpostedAp, includeUnpostedInvJe, includeUnpostedGenJrn).Sum(x => x.balance.GetValueOrDefault());
        }

        public decimal GetPl(string storeNumSql, string glAcctNumSql, string cogsGlAcctNumSql, DateTime startDate,
                        DateTime endDate, bool includeOpen, bool includeClosed, bool includeUnpostedDsrs,
                        bool includeUnpostedAp, bool includeUnpostedInvJe, bool includeUnpostedGenJrn)
        {
            // A row's total adds all six parts, with null counted as 0. For example, current 100,
            // historical null and unposted AP -20 give 80.
            return ExcelGetPlBOC.GetBOC(storeNumSql, glAcctNumSql, cogsGlAcctNumSql, startDate, endDate, includeOpen, includeClosed,
                includeUnpostedDsrs, includeUnpostedAp, includeUnpostedInvJe, includeUnpostedGenJrn)
                .Sum(x => x.currentamount.GetValueOrDefault() + x.historicalamount.GetValueOrDefault() +
                          x.unposteddsramount.GetValueOrDefault() + x.unpostedapamount.GetValueOrDefault() +
                          x.unpostedinvjeamount.GetValueOrDefault() + x.unpostedgenjrnamount.GetValueOrDefault());
        }

        public decimal GetBud(string storeNumSql, string glAcctNumSql, string codeSql, DateTime startDate,
                        DateTime endDate)
        {
            return ExcelGetBudBOC.GetBOC(storeNumSql, glAcctNumSql, codeSql, startDate, endDate).Sum(x => x.amount.GetValueOrDefault());
        }

        public string GetGlDesc(string accountNumber)
        {
            // The second argument is passed as empty, and the result is read from the returned
            // object's crit member.
            return ExcelGetGlDescBO.Execute(accountNumber, string.Empty).crit.description;
        }

        public ExcelGetPLDetailRecord[] GetPLDetail(string storeNumSql, string glAcctNumSql,
                    string cogsGlAcctNumSql, DateTime startDate, DateTime endDate,
                    bool includeOpen, bool includeClosed, bool includeUnpostedDsrs,
                    bool includeUnpostedAp, bool includeUnpostedInvJe, bool includeUnpostedGenJrn)
        {
            // ToArray builds the records immediately, so the caller gets a fixed array rather than
            // a query that runs later over the collection.
            return ExcelGetPLDetailBOC.GetBOC(storeNumSql, glAcctNumSql, cogsGlAcctNumSql, startDate, endDate, includeOpen, includeClosed,
                includeUnpostedDsrs, includeUnpostedAp, includeUnpostedInvJe, includeUnpostedGenJrn)
                .Select(x => new ExcelGetPLDetailRecord(x.Store, x.Batch, x.JournalNo, x.Date, x.Ref, x.Account, x.DR, x.CR, x.RecType))
                .ToArray();
        }
    }
}
