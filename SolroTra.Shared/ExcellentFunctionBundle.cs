/*
 * Records financial lookups so they can be answered later without a new query. Four dictionaries
 * map a string key, built from a request's arguments, to an item that carries a Result. In
 * CachingCalculations mode the handler adds items to its current bundle and opens a new bundle
 * once DictionaryCount reaches SharedTools.BundleSize. In LoadingCalculations mode it rebuilds the
 * key with the static PLKey, BALKey, BUDKey or GLDescKey and asks each bundle's Contains and
 * Result methods. Each item's Key calls the same builder on its own fields, so equal arguments
 * give equal keys.
 */
using System;
using System.Collections.Generic;

namespace SolroTra.Shared
{
    [Serializable]
    public class ExcellentFunctionBundle
    {
        /// <summary>
        /// Each item kind has its own dictionary, so a PL key and a BAL key with the same text
        /// cannot collide.
        /// </summary>
        public Dictionary<string, PLItem> PlDictionary = new Dictionary<string, PLItem>();
        public Dictionary<string, BALItem> BalDictionary = new Dictionary<string, BALItem>();
        public Dictionary<string, GLDescItem> GlDescDictionary = new Dictionary<string, GLDescItem>();
        public Dictionary<string, BUDItem> BudDictionary = new Dictionary<string, BUDItem>();
        
        public ExcellentFunctionBundle()
        {
        }
        /// <summary>
        /// Total across all four maps. The handler checks this before each add, so a bundle mixes
        /// item kinds until the combined count reaches the size limit.
        /// </summary>
        public Int32 DictionaryCount()
        {
            return PlDictionary.Count + GlDescDictionary.Count + BalDictionary.Count + BudDictionary.Count;
        }
        #region PL
        /// <summary>
        /// Keeps the first item stored under a key and silently drops any later item with the same
        /// key. The duplicate check covers only this bundle, so another bundle may hold the same
        /// key; the handler's load search then returns whichever bundle it checks first.
        /// </summary>
        public void AddPL(PLItem plItem)
        {
            if (!PlDictionary.ContainsKey(plItem.Key))
            {
                PlDictionary.Add(plItem.Key, plItem);
            }
        }
        /// <summary>
        /// A missing key gives zero, which looks the same as a recorded zero. The handler calls
        /// ContainsPLKey first to tell the two apart.
        /// </summary>
        public decimal PLResult(string key)
        {
            if (PlDictionary.ContainsKey(key))
            {
                return PlDictionary[key].Result;
            }
            else
            {
                return decimal.Zero;
            }
        }
        public bool ContainsPLKey(string key)
        {
            return PlDictionary.ContainsKey(key);
        }
        /// <summary>
        /// Ten colon-separated parts. Null or empty list strings become empty, dates use
        /// DateTime.ToString() in the current culture, and booleans print as True or False.
        /// Example: stores "12", accounts null, includeOpen true and the rest false give
        /// "12::&lt;start&gt;:&lt;end&gt;:True:False:False:False:False:False". Keys built under
        /// different cultures therefore do not match.
        /// </summary>
        public static string PLKey(string storeList, string accountList, DateTime startDate, DateTime endDate, bool includeOpen, bool includeClosed, bool includeUnpostedDSRs, bool includeUnpostedAP, bool includeUnpostedInvJE, bool includeUnpostedGenJrn)
        {
            return string.Format("{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}:{9}", storeList.ToStringSafe(), accountList.ToStringSafe(), startDate.ToString(), endDate.ToString(), includeOpen, includeClosed, includeUnpostedDSRs, includeUnpostedAP, includeUnpostedInvJE, includeUnpostedGenJrn);
        }
        #endregion
        #region GLDesc
        /// <summary>
        /// A missing key gives an empty string, the same text as an item whose Result was never
        /// set.
        /// </summary>
        public string GLDescResult(string key)
        {
            if (GlDescDictionary.ContainsKey(key))
            {
                return GlDescDictionary[key].Result;
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// The key is the account number itself, with null turned into empty, so null and "" share
        /// one entry.
        /// </summary>
        public static string GLDescKey(string accountNumber)
        {
            return string.Format("{0}", accountNumber ?? string.Empty);
        }
        public bool ContainsGLDescKey(string key)
        {
            return GlDescDictionary.ContainsKey(key);
        }
        /// <summary>
        /// As with AddPL, the first item stored under a key wins and later duplicates are ignored.
        /// </summary>
        public void AddGLDesc(GLDescItem glDescItem)
        {
            if (!GlDescDictionary.ContainsKey(glDescItem.Key))
            {
                GlDescDictionary.Add(glDescItem.Key, glDescItem);
            }
        }
        #endregion
        #region BUD
        /// <summary>
        /// A missing key gives zero, so check ContainsBUDKey first when a missing entry must differ
        /// from a zero result.
        /// </summary>
        public decimal BUDResult(string key)
        {
            if (BudDictionary.ContainsKey(key))
            {
                return BudDictionary[key].Result;
            }
            else
            {
                return decimal.Zero;
            }
        }
        /// <summary>
        /// Five parts and no include flags, because the handler's MivirixBUD takes none. Null lists
        /// become empty, and the dates format in the current culture because the format call has no
        /// provider.
        /// </summary>
        public static string BUDKey(string storeList, string accountList, DateTime startDate, DateTime endDate, string budgetCodeList)
        {
            return string.Format("{0}:{1}:{2}:{3}:{4}", storeList.ToStringSafe(), accountList.ToStringSafe(), startDate, endDate, budgetCodeList.ToStringSafe());
        }
        public bool ContainsBUDKey(string key)
        {
            return BudDictionary.ContainsKey(key);
        }
        public void AddBUD(BUDItem budItem)
        {
            if (!BudDictionary.ContainsKey(budItem.Key))
            {
                BudDictionary.Add(budItem.Key, budItem);
            }
        }
        #endregion
        #region BAL
        /// <summary>
        /// A missing key gives zero, so check ContainsBALKey first when a missing entry must differ
        /// from a zero result.
        /// </summary>
        public decimal BALResult(string key)
        {
            if (BalDictionary.ContainsKey(key))
            {
                return BalDictionary[key].Result;
            }
            else
            {
                return decimal.Zero;
            }
        }
        /// <summary>
        /// Nine parts with a single as-of date. Example: stores "5", accounts "1000" and all flags
        /// true give "5:1000:&lt;asOf&gt;:True:True:True:True:True:True".
        /// </summary>
        public static string BALKey(string storeList, string accountList, DateTime asOfDate, bool includeOpen, bool includeClosed, bool includeUnpostedDSRs, bool includeUnpostedAP, bool includeUnpostedInvJE, bool includeUnpostedGenJrn)
        {
            return string.Format("{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}", storeList.ToStringSafe(), accountList.ToStringSafe(), asOfDate, includeOpen, includeClosed, includeUnpostedDSRs, includeUnpostedAP, includeUnpostedInvJE, includeUnpostedGenJrn);
        }
        public bool ContainsBALKey(string key)
        {
            return BalDictionary.ContainsKey(key);
        }
        public void AddBAL(BALItem balItem)
        {
            if (!BalDictionary.ContainsKey(balItem.Key))
            {
                BalDictionary.Add(balItem.Key, balItem);
            }
        }
        #endregion

        #region Data Classes
        /// <summary>
        /// Holds a PL request's arguments, which cannot change after construction, plus a settable
        /// Result. The handler builds it from the already normalized include booleans, so its key
        /// matches the key the handler computes when loading.
        /// </summary>
        [Serializable]
        public class PLItem
        {
            private string _storeList;
            private string _accountList;
            private DateTime _startDate;
            private DateTime _endDate;
            private bool _includeOpen;
            private bool _includeClosed;
            private bool _includeUnpostedDSRs;
            private bool _includeUnpostedAP;
            private bool _includeUnpostedInvJE;
            private bool _includeUnpostedGenJrn;
            private decimal _result;

            /// <summary>
            /// The constructor leaves _result unset, so Result reads zero until something assigns
            /// it.
            /// </summary>
            public PLItem(string storeList, string accountList, DateTime startDate, DateTime endDate, bool includeOpen, bool includeClosed, bool includeUnpostedDSRs, bool includeUnpostedAP, bool includeUnpostedInvJE,bool includeUnpostedGenJrn)
            {
                this._storeList = storeList;
                this._accountList = accountList;
                this._startDate = startDate;
                this._endDate = endDate;
                this._includeOpen = includeOpen;
                this._includeClosed = includeClosed;
                this._includeUnpostedDSRs = includeUnpostedDSRs;
                this._includeUnpostedAP = includeUnpostedAP;
                this._includeUnpostedInvJE = includeUnpostedInvJE;
                this._includeUnpostedGenJrn = includeUnpostedGenJrn;
            }
            public string StoreList
            {
                get
                {
                    return _storeList;
                }
            }
            public string AccountList
            {
                get
                {
                    return _accountList;
                }
            }
            public DateTime StartDate
            {
                get
                {
                    return _startDate;
                }
            }
            public DateTime EndDate
            {
                get
                {
                    return _endDate;
                }
            }
            public bool IncludeOpen
            {
                get
                {
                    return _includeOpen;
                }
            }
            public bool IncludeClosed
            {
                get
                {
                    return _includeClosed;
                }
            }
            public bool IncludeUnpostedDSRs
            {
                get
                {
                    return _includeUnpostedDSRs;
                }
            }
            public bool IncludeUnpostedAP
            {
                get
                {
                    return _includeUnpostedAP;
                }
            }
            public bool IncludeUnpostedInvJE
            {
                get
                {
                    return _includeUnpostedInvJE;
                }
            }
            public bool IncludeUnpostedGenJrn
            {
                get
                {
                    return _includeUnpostedGenJrn;
                }
            }
            public decimal Result
            {
                get
                {
                    return _result;
                }
                set
                {
                    _result = value;
                }
            }
            /// <summary>
            /// Rebuilt from the fields on every read rather than stored. The fields never change,
            /// so the key AddPL indexed the item under stays valid.
            /// </summary>
            public string Key
            {
                get
                {
                    return ExcellentFunctionBundle.PLKey(this._storeList, this._accountList, this._startDate, this._endDate, this._includeOpen,this._includeClosed,this._includeUnpostedDSRs,this._includeUnpostedAP,this._includeUnpostedInvJE,this._includeUnpostedGenJrn);
                }
            }
        }
        /// <summary>
        /// Holds one account-number lookup whose Result is the recorded description.
        /// </summary>
        [Serializable]
        public class GLDescItem
        {
            private string _accountNumber;

            public string AccountNumber
            {
                get
                {
                    return _accountNumber;
                }
            }
            /// <summary>
            /// Starts empty rather than null, so an unset description reads the same as a miss in
            /// GLDescResult.
            /// </summary>
            private string _result = string.Empty;
            public string Result
            {
                get
                {
                    return _result;
                }
                set
                {
                    _result = value;
                }
            }
            public GLDescItem(string accountNumber)
            {
                this._accountNumber = accountNumber;
            }
            public string Key
            {
                get
                {
                    return ExcellentFunctionBundle.GLDescKey(this._accountNumber);
                }
            }
        }
        /// <summary>
        /// Holds a budget request's arguments, which cannot change after construction, plus a
        /// settable Result that starts at zero.
        /// </summary>
        [Serializable]
        public class BUDItem
        {
            private string _storeList;
            private string _accountList;
            private DateTime _startDate;
            private DateTime _endDate;
            private string _budgetCodeList;
            private decimal _result;

            public string StoreList
            {
                get
                {
                    return _storeList;
                }
            }
            public string AccountList
            {
                get
                {
                    return _accountList;
                }
            }
            public DateTime StartDate
            {
                get
                {
                    return _startDate;
                }
            }
            public DateTime EndDate
            {
                get
                {
                    return _endDate;
                }
            }
            public string BudgetCodeList
            {
                get
                {
                    return _budgetCodeList;
                }
            }
            public decimal Result
            {
                get
                {
                    return _result;
                }
                set
                {
                    _result = value;
                }
            }

            public BUDItem(string storeList, string accountList, DateTime startDate, DateTime endDate, string budgetCodeList)
            {
                this._storeList = storeList;
                this._accountList = accountList;
                this._startDate = startDate;
                this._endDate = endDate;
                this._budgetCodeList = budgetCodeList;
            }
            /// <summary>
            /// Calls BUDKey on the item's own fields, so it equals the key MivirixBUD builds from
            /// the same arguments when loading.
            /// </summary>
            public string Key
            {
                get
                {
                    return ExcellentFunctionBundle.BUDKey(this._storeList, this._accountList, this._startDate, this._endDate, this._budgetCodeList);
                }
            }
        }
        /// <summary>
        /// Holds a balance request's arguments, which cannot change after construction, including
        /// the normalized include flags, plus a settable Result that starts at zero.
        /// </summary>
        [Serializable]
        public class BALItem
        {
            private string _storeList;
            private string _accountList;
            private DateTime _asOfDate;
            private bool _includeOpen;
            private bool _includeClosed;
            private bool _includeUnpostedDSRs;
            private bool _includeUnpostedAP;
            private bool _includeUnpostedInvJE;
            private bool _includeUnpostedGenJrn;
            private decimal _result;

            public string StoreList
            {
                get
                {
                    return _storeList;
                }
            }
            public string AccountList
            {
                get
                {
                    return _accountList;
                }
            }
            public DateTime AsOfDate
            {
                get
                {
                    return _asOfDate;
                }
            }
            public bool IncludeOpen
            {
                get
                {
                    return _includeOpen;
                }
            }
            public bool IncludeClosed
            {
                get
                {
                    return _includeClosed;
                }
            }
            public bool IncludeUnpostedDSRs
            {
                get
                {
                    return _includeUnpostedDSRs;
                }
            }
            public bool IncludeUnpostedAP
            {
                get
                {
                    return _includeUnpostedAP;
                }
            }
            public bool IncludeUnpostedInvJE
            {
                get
                {
                    return _includeUnpostedInvJE;
                }
            }
            public bool IncludeUnpostedGenJrn
            {
                get
                {
                    return _includeUnpostedGenJrn;
                }
            }
            public decimal Result
            {
                get
                {
                    return _result;
                }
                set
                {
                    _result = value;
                }
            }
             
            public BALItem(string storeList, string accountList, DateTime asOfDate, bool includeOpen, bool includeClosed, bool includeUnpostedDSRs, bool includeUnpostedAP, bool includeUnpostedInvJE, bool includeUnpostedGenJrn)
            {
                this._storeList = storeList;
                this._accountList = accountList;
                this._asOfDate = asOfDate;
                this._includeOpen = includeOpen;
                this._includeClosed = includeClosed;
                this._includeUnpostedDSRs = includeUnpostedDSRs;
                this._includeUnpostedAP = includeUnpostedAP;
                this._includeUnpostedInvJE = includeUnpostedInvJE;
                this._includeUnpostedGenJrn = includeUnpostedGenJrn;
            }
            /// <summary>
            /// Calls BALKey on the item's own fields, so it matches the key MivirixBAL builds from
            /// the same arguments in LoadingCalculations mode.
            /// </summary>
            public string Key
            {
                get
                {
                    return ExcellentFunctionBundle.BALKey(this._storeList, this._accountList, this._asOfDate, this._includeOpen, this._includeClosed, this._includeUnpostedDSRs, this._includeUnpostedAP, this._includeUnpostedInvJE, this._includeUnpostedGenJrn);
                }
            }
        }

        #endregion

    }
}
