using System;
using System.Linq;

namespace SolroTra.Shared
{
    /// <summary>
    /// COM clients bind to this class by this GUID. Changing it breaks existing registrations.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("B4523611-F755-4224-9F3A-8244B90DB39F")]
    public class ExcellentFunctionHandler : IExcellentFunctionHandler
    {
        public static readonly decimal NOACCOUNTVALUE = 0m;
        /// <summary>
        /// Turns the text include arguments into six flags. A blank includeOpen means open is on.
        /// An asterisk in includeOpen turns every flag on and ignores the other arguments.
        /// Otherwise each flag comes from SharedTools.Include. When closed ends up off, open is
        /// forced on, so open and closed are never both off.
        /// </summary>
        private class IncludeValues
        {
            #region Properties
            public bool IncludeOpenValue { get; set; }
            public bool IncludeClosedValue { get; set; }
            public bool IncludeUnpostedDSRsValue { get; set; }
            public bool IncludeUnpostedAPValue { get; set; }
            public bool IncludeUnpostedInvJEValue { get; set; }
            public bool IncludeUnpostedGenJrnValue { get; set; }

            #endregion
            #region Constructor
            public IncludeValues(string includeOpen, string includeClosed, string includeUnpostedDSRs, string includeUnpostedAP, string includeUnpostedInvJE, string includeUnpostedGenJrn)
            {
                this.IncludeOpenValue = !includeOpen.IsEmpty() ? SharedTools.Include(includeOpen) : true;
                if (!includeOpen.IsEmpty() && includeOpen == SharedTools.ASTERISK)
                {
                    this.IncludeOpenValue = true;
                    this.IncludeClosedValue = true;
                    this.IncludeUnpostedDSRsValue = true;
                    this.IncludeUnpostedAPValue = true;
                    this.IncludeUnpostedInvJEValue = true;
                    this.IncludeUnpostedGenJrnValue = true;
                }
                else
                {
                    this.IncludeClosedValue = SharedTools.Include(includeClosed);
                    this.IncludeUnpostedDSRsValue = SharedTools.Include(includeUnpostedDSRs);
                    this.IncludeUnpostedAPValue = SharedTools.Include(includeUnpostedAP);
                    this.IncludeUnpostedInvJEValue = SharedTools.Include(includeUnpostedInvJE);
                    this.IncludeUnpostedGenJrnValue = SharedTools.Include(includeUnpostedGenJrn);
                }

                if (!this.IncludeClosedValue)
                {
                    this.IncludeOpenValue = true;
                }
            }

            #endregion
        }

        #region Private Fields
        private IExcellentFunctionDataProvider _dataProvider;
        private SharedEnums.FastRecalcModes _fastRecalcMode;
        private ExcellentFunctionFragmentCache _fragmentCache;
        private System.Collections.ArrayList _functionBundles;
        #endregion
        #region Properties
        public SharedEnums.FastRecalcModes FastRecalcMode
        {
            get
            {
                return _fastRecalcMode;
            }
            set
            {
                _fastRecalcMode = value;
            }
        }

        /// <summary>
        /// Created on first use and kept for the life of the handler.
        /// </summary>
        private ExcellentFunctionFragmentCache FragmentCache
        {
            get
            {
                if (_fragmentCache == null)
                {
                    _fragmentCache = new ExcellentFunctionFragmentCache();
                }
                return _fragmentCache;
            }
        }

        /// <summary>
        /// Creating the list also sets the current index to 0 before any bundle exists. Each caller
        /// tests Count &lt; 1 first, and the short-circuit keeps GetBundle from indexing an empty
        /// list.
        /// </summary>
        public System.Collections.ArrayList FunctionBundles
        {
            get
            {
                if (_functionBundles == null)
                {
                    _functionBundles = new System.Collections.ArrayList();
                    _currentBundleIndex = 0;
                }
                return _functionBundles;
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Every Inactive-mode query goes through this provider.
        /// </summary>
        public ExcellentFunctionHandler(IExcellentFunctionDataProvider dataProvider)
        {
            _dataProvider = dataProvider;
        }

        #endregion

        /// <summary>
        /// Drops every recorded result. The next access starts an empty list. _lastLoadHit is left
        /// as is; each lookup checks it against Count before use.
        /// </summary>
        public void ClearFunctionBundles()
        {
            _functionBundles = null;
        }

        /// <summary>
        /// -1 means no bundle yet and no earlier load hit.
        /// </summary>
        private int _currentBundleIndex = -1;
        private int _lastLoadHit = -1;

        /// <summary>
        /// The appended bundle becomes the one new items go into. Earlier bundles keep their items
        /// for loading.
        /// </summary>
        private void AddNewBundle()
        {
            this.FunctionBundles.Add(new ExcellentFunctionBundle());
            _currentBundleIndex = this.FunctionBundles.Count - 1;
        }

        #region MivirixPLDetail
        /// <summary>
        /// Layout: 0 store list, 1 account list, 2 start date, 3 end date, 4 to 9 the include
        /// flags. Fewer than four entries, or a date that fails to parse in the current culture,
        /// gives no lines. A missing or blank includeOpen becomes "I", and the other missing flags
        /// become empty. For example, {"12", "4000", "1/1/2020", "1/31/2020"} runs with includeOpen
        /// "I" and the rest empty.
        /// </summary>
        public ExcelGetPLDetailRecord[] MivirixPLDetail(string[] parameters)
        {
            DateTime startDate;
            DateTime endDate;
            int length = parameters == null ? 0 : parameters.Length;
            if (parameters == null || length < 4 || !DateTime.TryParse(parameters[2], out startDate) || !DateTime.TryParse(parameters[3], out endDate)) return new ExcelGetPLDetailRecord[] { };
            string includeOpen = (length > 4) && (parameters[4] != null) && (parameters[4].Trim().Length > 0) ? parameters[4].Trim() : "I";
            string includeClosed = length > 5 ? parameters[5] : string.Empty;
            string includeUnpostedDSRs = length > 6 ? parameters[6] : string.Empty;
            string includeUnpostedAP = length > 7 ? parameters[7] : string.Empty;
            string includeUnpostedInvJE = length > 8 ? parameters[8] : string.Empty;
            string includeUnpostedGenJrn = length > 9 ? parameters[9] : string.Empty;
            return this.MivirixPLDetail(parameters[0], parameters[1], startDate, endDate, includeOpen, includeClosed, includeUnpostedDSRs, includeUnpostedAP, includeUnpostedInvJE, includeUnpostedGenJrn);
        }

        public ExcelGetPLDetailRecord[] NoMivirixPLDetail()
        {
            return new ExcelGetPLDetailRecord[] { };
        }
        /// <summary>
        /// Always queries the provider, whatever FastRecalcMode is, and passes no COGS fragment.
        /// Any exception from the query yields an empty array rather than an error.
        /// </summary>
        public ExcelGetPLDetailRecord[] MivirixPLDetail(string storeList, string accountList, DateTime startDate, DateTime endDate, string includeOpen, string includeClosed, string includeUnpostedDSRs, string includeUnpostedAP, string includeUnpostedInvJE, string includeUnpostedGenJrn)
        {
            // as MivirixPL: no stores or accounts, no lines
            if (storeList.IsEmpty() || accountList.IsEmpty())
            {
                return NoMivirixPLDetail();
            }
            IncludeValues includeValues = new IncludeValues(includeOpen, includeClosed, includeUnpostedDSRs, includeUnpostedAP, includeUnpostedInvJE, includeUnpostedGenJrn);

            try
            {
                return _dataProvider.GetPLDetail(FragmentCache.GetStoreSqlFragment(storeList), FragmentCache.GetGlAccountSqlFragment(accountList), string.Empty, startDate, endDate, includeValues.IncludeOpenValue, includeValues.IncludeClosedValue, includeValues.IncludeUnpostedDSRsValue, includeValues.IncludeUnpostedAPValue, includeValues.IncludeUnpostedInvJEValue, includeValues.IncludeUnpostedGenJrnValue);
            }
            catch (Exception)
            {
                return NoMivirixPLDetail();
            }
        }
        #endregion

        #region MivirixPL
        // MivirixPL is the simplest form of the P&L.  It exists to support the original MIVIRIXPL function.
        // This is appropriate for the P&L as of the book date for a single budget summary store.
        // This function returns the sum of the account balances for all of the accounts included in accountList, limited to the store list specified.
        // Accounts are restricted to be type P&L within the defined date range.
        //
        // storeList specifies 1 or more stores to include in the calculation.
        // To prevent unexpected behavior, only numeric store numbers are accepted.
        // accountList specifies 1 or more accounts to include in the calculation (restricted to P&L accounts in the date range).
        // startDate and endDate are the beginning and ending dates of the P&L range being calculated.
        public decimal MivirixPL(string storeList, string accountList, DateTime startDate, DateTime endDate, string includeOpen)
        {
            // The short form passes null for the other five flags.
            return MivirixPL(storeList, accountList, startDate, endDate, includeOpen, null, null, null, null, null);
        }
        // MivirixPL - Extended form of the simplest P&L
        // This extended form includes several additional "FastRecalc" capabilities.
        // The caller passes flags to indicate the contents of the current batches that need to be included in the result.
        // There is also a FastRecalcMode setting, which allows the caller to adjust the way in which calculations are recorded
        // and/or loaded.  When calculations are recorded, this can be recalled later without having to go back to the database
        // to re-calculate the value.
        //
        // storeList specifies 1 or more stores to include in the calculation.
        // To prevent unexpected behavior, only numeric store numbers are accepted.
        // accountList specifies 1 or more accounts to include in the calculation (restricted to P&L accounts in the date range).
        // startDate and endDate are the beginning and ending dates of the P&L range being calculated.
        public decimal MivirixPL(string storeList, string accountList, DateTime startDate, DateTime endDate, string includeOpen, string includeClosed, string includeUnpostedDSRs, string includeUnpostedAP, string includeUnpostedInvJE, string includeUnpostedGenJrn)
        {
            // Empty lists give zero without querying or recording anything, even in caching mode.
            if (storeList.IsEmpty() || accountList.IsEmpty())
            {
                return decimal.Zero;
            }
            decimal result = decimal.Zero;

            IncludeValues includeValues = new IncludeValues(includeOpen, includeClosed, includeUnpostedDSRs, includeUnpostedAP, includeUnpostedInvJE, includeUnpostedGenJrn);
            try
            {
                // Inactive queries now. CachingCalculations records the request and returns 0.
                // LoadingCalculations returns a recorded result, or 0 when none matches. Any other
                // mode returns 0.
                switch (_fastRecalcMode)
                {
                    case SharedEnums.FastRecalcModes.Inactive:
                        result = _dataProvider.GetPl(FragmentCache.GetStoreSqlFragment(storeList), FragmentCache.GetGlAccountSqlFragment(accountList), string.Empty, startDate, endDate, includeValues.IncludeOpenValue, includeValues.IncludeClosedValue, includeValues.IncludeUnpostedDSRsValue, includeValues.IncludeUnpostedAPValue, includeValues.IncludeUnpostedInvJEValue, includeValues.IncludeUnpostedGenJrnValue);
                        break;
                    case SharedEnums.FastRecalcModes.CachingCalculations:
                        // A new bundle starts when none exists or the current one's
                        // DictionaryCount has reached SharedTools.BundleSize. With a limit of 100,
                        // the item after the hundredth goes into a new bundle.
                        if (this.FunctionBundles.Count < 1 || GetBundle(_currentBundleIndex).DictionaryCount() >= SharedTools.BundleSize)
                        {
                            AddNewBundle();
                        }
                        GetBundle(_currentBundleIndex).AddPL(new ExcellentFunctionBundle.PLItem(storeList, accountList, startDate, endDate, includeValues.IncludeOpenValue, includeValues.IncludeClosedValue, includeValues.IncludeUnpostedDSRsValue, includeValues.IncludeUnpostedAPValue, includeValues.IncludeUnpostedInvJEValue, includeValues.IncludeUnpostedGenJrnValue));
                        break;
                    case SharedEnums.FastRecalcModes.LoadingCalculations:
                        // The key is built from the resolved flags, not the flag text. Calls whose
                        // flag strings differ but resolve alike share one result.
                        string key = ExcellentFunctionBundle.PLKey(storeList, accountList, startDate, endDate, includeValues.IncludeOpenValue, includeValues.IncludeClosedValue, includeValues.IncludeUnpostedDSRsValue, includeValues.IncludeUnpostedAPValue, includeValues.IncludeUnpostedInvJEValue, includeValues.IncludeUnpostedGenJrnValue);
                        // The bundle that answered the previous lookup is tried first. The bounds
                        // check covers a list cleared or rebuilt since then.
                        if (_lastLoadHit >= 0 && _lastLoadHit < this.FunctionBundles.Count && GetBundle(_lastLoadHit).ContainsPLKey(key))
                        {
                            result = GetBundle(_lastLoadHit).PLResult(key);
                        }
                        else
                        {
                            // The scan skips the bundle already tried. A miss leaves the result at
                            // 0 and _lastLoadHit unchanged.
                            for (int i = 0; i < this.FunctionBundles.Count; i++)
                            {
                                if (i != _lastLoadHit && GetBundle(i).ContainsPLKey(key))
                                {
                                    result = GetBundle(i).PLResult(key);
                                    _lastLoadHit = i;
                                    break;
                                }
                            }
                        }
                        break;
                }
            }
            catch
            {
                throw;
            }
            return result;
        }
        #endregion

        #region MivirixBAL
        // MivirixBAL is the simplest form of the BAL.  It exists to support the original MIVIRIXBAL function.
        // This is appropriate for the books as of the book date for a single budget summary store.
        // This function returns the sum of the account balances for all of the accounts included in accountList, limited to the store list specified.
        // Accounts are restricted to be type balance sheet as of the ending date.
        //
        // storeList specifies 1 or more stores to include in the calculation.
        // To prevent unexpected behavior, only numeric store numbers are accepted.
        // accountList specifies 1 or more accounts to include in the calculation.
        // asOfDate is the date as of which the balance sheet is being calculated.
        public decimal MivirixBAL(string storeList, string accountList, DateTime asOfDate, string includeOpen)
        {
            // The short form passes null for the other five flags.
            return MivirixBAL(storeList, accountList, asOfDate, includeOpen, null, null, null, null, null);
        }
        // MivirixBAL - Extended form of the simplest BAL
        // This extended form includes several additional "FastRecalc" capabilities.
        // The caller passes flags to indicate the contents of the current batches that need to be included in the result.
        // There is also a FastRecalcMode setting, which allows the caller to adjust the way in which calculations are recorded
        // and/or loaded.  When calculations are recorded, this can be recalled later without having to go back to the database
        // to re-calculate the value.
        //
        // storeList specifies 1 or more stores to include in the calculation.
        // To prevent unexpected behavior, only numeric store numbers are accepted.
        // accountList specifies 1 or more accounts to include in the calculation.
        // asOfDate is the date as of which the balance sheet is being calculated.
        public decimal MivirixBAL(string storeList, string accountList, DateTime asOfDate, string includeOpen, string includeClosed, string includeUnpostedDSRs, string includeUnpostedAP, string includeUnpostedInvJE, string includeUnpostedGenJrn)
        {
            if (storeList.IsEmpty() || accountList.IsEmpty())
            {
                return decimal.Zero;
            }
            decimal result = decimal.Zero;

            IncludeValues includeValues = new IncludeValues(includeOpen, includeClosed, includeUnpostedDSRs, includeUnpostedAP, includeUnpostedInvJE, includeUnpostedGenJrn);

            switch (_fastRecalcMode)
            {
                case SharedEnums.FastRecalcModes.Inactive:
                    try
                    {
                        // The account fragment comes from GetAccountSqlFragment here, while PL and
                        // BUD use GetGlAccountSqlFragment.
                        result = _dataProvider.GetBal(FragmentCache.GetStoreSqlFragment(storeList), FragmentCache.GetAccountSqlFragment(accountList), asOfDate, includeValues.IncludeOpenValue, includeValues.IncludeClosedValue, includeValues.IncludeUnpostedDSRsValue, includeValues.IncludeUnpostedAPValue, includeValues.IncludeUnpostedInvJEValue, includeValues.IncludeUnpostedGenJrnValue);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    break;
                case SharedEnums.FastRecalcModes.CachingCalculations:
                    // Bundle rollover follows the same rule as MivirixPL, so BAL, PL, BUD and
                    // description items share bundles.
                    if (this.FunctionBundles.Count < 1 || GetBundle(_currentBundleIndex).DictionaryCount() >= SharedTools.BundleSize)
                    {
                        AddNewBundle();
                    }
                    GetBundle(_currentBundleIndex).AddBAL(new ExcellentFunctionBundle.BALItem(storeList, accountList, asOfDate, includeValues.IncludeOpenValue, includeValues.IncludeClosedValue, includeValues.IncludeUnpostedDSRsValue, includeValues.IncludeUnpostedAPValue, includeValues.IncludeUnpostedInvJEValue, includeValues.IncludeUnpostedGenJrnValue));
                    break;
                case SharedEnums.FastRecalcModes.LoadingCalculations:
                    // The key uses the resolved include flags, matching what the BALItem recorded
                    // in caching mode.
                    string key = ExcellentFunctionBundle.BALKey(storeList, accountList, asOfDate, includeValues.IncludeOpenValue, includeValues.IncludeClosedValue, includeValues.IncludeUnpostedDSRsValue, includeValues.IncludeUnpostedAPValue, includeValues.IncludeUnpostedInvJEValue, includeValues.IncludeUnpostedGenJrnValue);
                    // The previous hit's bundle is tried first, guarded against a list that
                    // shrank.
                    if (_lastLoadHit >= 0 && _lastLoadHit < this.FunctionBundles.Count && GetBundle(_lastLoadHit).ContainsBALKey(key))
                    {
                        result = GetBundle(_lastLoadHit).BALResult(key);
                    }
                    else
                    {
                        for (int i = 0; i < this.FunctionBundles.Count; i++)
                        {
                            if (i != _lastLoadHit && GetBundle(i).ContainsBALKey(key))
                            {
                                result = GetBundle(i).BALResult(key);
                                _lastLoadHit = i;
                                break;
                            }
                        }
                    }
                    break;
            }
            return result;
        }
        #endregion

        #region MivirixBUD
        public decimal MivirixBUD(string storeList, string accountList, DateTime startDate, DateTime endDate, string budgetCodeList)
        {
            // BUD also needs a budget code list and takes no include flags. Any empty list gives
            // zero.
            if (storeList.IsEmpty() || accountList.IsEmpty() || budgetCodeList.IsEmpty())
            {
                return decimal.Zero;
            }
            decimal result = decimal.Zero;

            switch (_fastRecalcMode)
            {
                case SharedEnums.FastRecalcModes.Inactive:
                    try
                    {
                        result = _dataProvider.GetBud(FragmentCache.GetStoreSqlFragment(storeList), FragmentCache.GetGlAccountSqlFragment(accountList), FragmentCache.GetCodeSqlFragment(budgetCodeList), startDate, endDate);
                    }
                    catch
                    {
                        throw;
                    }
                    break;
                case SharedEnums.FastRecalcModes.CachingCalculations:
                    if (this.FunctionBundles.Count < 1 || GetBundle(_currentBundleIndex).DictionaryCount() >= SharedTools.BundleSize)
                    {
                        AddNewBundle();
                    }
                    GetBundle(_currentBundleIndex).AddBUD(new ExcellentFunctionBundle.BUDItem(storeList, accountList, startDate, endDate, budgetCodeList));
                    break;
                case SharedEnums.FastRecalcModes.LoadingCalculations:
                    // The key is built from the raw list strings and dates, as recorded by the
                    // BUDItem.
                    string key = ExcellentFunctionBundle.BUDKey(storeList, accountList, startDate, endDate, budgetCodeList);
                    if (_lastLoadHit >= 0 && _lastLoadHit < this.FunctionBundles.Count && GetBundle(_lastLoadHit).ContainsBUDKey(key))
                    {
                        result = GetBundle(_lastLoadHit).BUDResult(key);
                    }
                    else
                    {
                        for (int i = 0; i < this.FunctionBundles.Count; i++)
                        {
                            if (i != _lastLoadHit && GetBundle(i).ContainsBUDKey(key))
                            {
                                result = GetBundle(i).BUDResult(key);
                                _lastLoadHit = i;
                                break;
                            }
                        }
                    }
                    break;
            }
            return result;
        }
        #endregion

        #region MivirixDesc
        /// <summary>
        /// Unlike the sums, an empty account number is passed on as is. Caching mode and a load
        /// miss both return an empty string.
        /// </summary>
        public string MivirixGLDesc(string accountNumber)
        {
            string result = string.Empty;
            switch (_fastRecalcMode)
            {
                case SharedEnums.FastRecalcModes.Inactive:
                    result = _dataProvider.GetGlDesc(accountNumber);
                    break;
                case SharedEnums.FastRecalcModes.CachingCalculations:
                    // Same rollover rule as the other functions. Description items count toward
                    // the bundle limit too.
                    if (this.FunctionBundles.Count < 1 || GetBundle(_currentBundleIndex).DictionaryCount() >= SharedTools.BundleSize)
                    {
                        AddNewBundle();
                    }
                    GetBundle(_currentBundleIndex).AddGLDesc(new ExcellentFunctionBundle.GLDescItem(accountNumber));
                    break;
                case SharedEnums.FastRecalcModes.LoadingCalculations:
                    string key = ExcellentFunctionBundle.GLDescKey(accountNumber);
                    if (_lastLoadHit >= 0 && _lastLoadHit < this.FunctionBundles.Count && GetBundle(_lastLoadHit).ContainsGLDescKey(key))
                    {
                        result = GetBundle(_lastLoadHit).GLDescResult(key);
                    }
                    else
                    {
                        for (int i = 0; i < this.FunctionBundles.Count; i++)
                        {
                            if (i != _lastLoadHit && GetBundle(i).ContainsGLDescKey(key))
                            {
                                result = GetBundle(i).GLDescResult(key);
                                _lastLoadHit = i;
                                break;
                            }
                        }
                    }
                    break;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// The ArrayList is untyped, so each entry is cast. The index must lie within Count.
        /// </summary>
        private ExcellentFunctionBundle GetBundle(int index)
        {
            return ((ExcellentFunctionBundle)this.FunctionBundles[index]);
        }

    }
}
