using System;
using System.Runtime.InteropServices;

namespace SolroTra.Shared
{
    /// <summary>
    /// The same COM rule applies here: the Guid and the declaration order form the binary contract
    /// seen by clients.
    /// </summary>
    [Guid("1F8ED56E-D9E7-4EB2-9EDD-89EB4B286FC9"), ComVisible(true)]
    public interface IExcellentFunctionHandler
    {
        /// <summary>
        /// Enum values cross COM as integers, so renumbering SharedEnums.FastRecalcModes changes
        /// what existing clients pass.
        /// </summary>
        SharedEnums.FastRecalcModes FastRecalcMode { get; set; }
        /// <summary>
        /// ArrayList is untyped, so implementers and COM clients see plain object elements. There
        /// is no setter, but callers can still change the contents through the returned list.
        /// </summary>
        System.Collections.ArrayList FunctionBundles { get; }
        /// <summary>
        /// COM has no overloading, so later overloads of one name are exported with numbered
        /// suffixes in declaration order. Reordering the MivirixPLDetail, MivirixPL or MivirixBAL
        /// overloads changes which method a COM name reaches. This overload takes an untyped string
        /// array whose count and order the signature does not fix. The other overloads take the
        /// include flags as strings, where the data provider takes bools.
        /// </summary>
        ExcelGetPLDetailRecord[] MivirixPLDetail (string[] parameters);

        /// <returns>
        /// ExcelGetPLDetailRecord[]
        /// </returns>
        ExcelGetPLDetailRecord[] NoMivirixPLDetail();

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
        /// <returns>
        /// ExcelGetPLDetailRecord[]
        /// </returns>
        ExcelGetPLDetailRecord[] MivirixPLDetail(string storeList, string accountList,
                                                 DateTime startDate, DateTime endDate, 
                                                 string includeOpen, string includeClosed, 
                                                 string includeUnpostedDSRs, string includeUnpostedAP,
                                                 string includeUnpostedInvJE, string includeUnpostedGenJrn);

        /// <param name="storeList"></param>
        /// <param name="accountList"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="includeOpen"></param>
        /// <returns>
        /// Decimal
        /// </returns>
        decimal MivirixPL(string storeList, string accountList, DateTime startDate, 
                          DateTime endDate, string includeOpen);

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
        decimal MivirixPL(string storeList, string accountList, DateTime startDate, 
                          DateTime endDate, string includeOpen, string includeClosed, 
                          string includeUnpostedDSRs, string includeUnpostedAP, 
                          string includeUnpostedInvJE, string includeUnpostedGenJrn);

        /// <param name="storeList"></param>
        /// <param name="accountList"></param>
        /// <param name="asOfDate"></param>
        /// <param name="includeOpen"></param>
        /// <returns>
        /// decimal amount
        /// </returns>
        decimal MivirixBAL(string storeList, string accountList, DateTime asOfDate, 
                           string includeOpen);

        /// <param name="storeList"></param>
        /// <param name="accountList"></param>
        /// <param name="asOfDate"></param>
        /// <param name="includeOpen"></param>
        /// <param name="includeClosed"></param>
        /// <param name="includeUnpostedDSRs"></param>
        /// <param name="includeUnpostedAP"></param>
        /// <param name="includeUnpostedInvJE"></param>
        /// <param name="includeUnpostedGenJrn"></param>
        /// <returns>
        /// decimal amount
        /// </returns>
        decimal MivirixBAL(string storeList, string accountList, DateTime asOfDate, 
                           string includeOpen, string includeClosed, string includeUnpostedDSRs, 
                           string includeUnpostedAP, string includeUnpostedInvJE, 
                           string includeUnpostedGenJrn);

        /// <param name="storeList"></param>
        /// <param name="accountList"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="budgetCodeList"></param>
        /// <returns>
        /// decimal amount
        /// </returns>
        decimal MivirixBUD(string storeList, string accountList, DateTime startDate, 
                           DateTime endDate, string budgetCodeList);

        /// <param name="accountNumber"></param>
        /// <returns>
        /// String Description of the account number
        /// </returns>
        string MivirixGLDesc(string accountNumber);

        /// <summary>
        /// The list cannot be replaced by assignment, so this method is the interface's way to
        /// empty it.
        /// </summary>
        void ClearFunctionBundles();
    }
}
