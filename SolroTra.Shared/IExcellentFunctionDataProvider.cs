/*
 * Declares the COM-visible contract for fetching balance, profit-and-loss, budget, account
 * description and P&L detail data, either as of one date or over a date range. The fixed Guid
 * gives COM clients a stable interface identity.
 */
using System;
using System.Runtime.InteropServices;

namespace SolroTra.Shared
{
    [Guid("42D95FA1-FEBA-47BF-A123-1F6B4B248770"), ComVisible(true)]
    public interface IExcellentFunctionDataProvider
    {
        decimal GetBal(string storeNumSql, string glAcctNumSql, DateTime asOfDate,
                bool includeOpen, bool includeClosed, bool includeUnpostedDsrs,
                bool includeUnpostedAp, bool includeUnpostedInvJe, bool includeUnpostedGenJrn);
        /// <summary>
        /// GetPl and GetPLDetail take the same parameters. Compared with GetBal, they add a
        /// separate COGS account filter and use a start and end date instead of one as-of date,
        /// alongside the same six include flags.
        /// </summary>
        decimal GetPl(string storeNumSql, string glAcctNumSql, string cogsGlAcctNumSql, DateTime startDate,
                        DateTime endDate, bool includeOpen, bool includeClosed, bool includeUnpostedDsrs,
                        bool includeUnpostedAp, bool includeUnpostedInvJe, bool includeUnpostedGenJrn);
        decimal GetBud(string storeNumSql, string glAcctNumSql, string codeSql, DateTime startDate,
                        DateTime endDate);
        string GetGlDesc(string accountNumber);
        ExcelGetPLDetailRecord[] GetPLDetail(string storeNumSql, string glAcctNumSql,
                    string cogsGlAcctNumSql, DateTime startDate, DateTime endDate, 
                    bool includeOpen, bool includeClosed, bool includeUnpostedDsrs,
                    bool includeUnpostedAp, bool includeUnpostedInvJe, bool includeUnpostedGenJrn);
    }//interface IExcellentFunctionDataProvider

}
