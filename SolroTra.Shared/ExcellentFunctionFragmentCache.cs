/*
 * Memoizes SQL fragments built by SharedTools from store, account and budget-code list strings.
 * Each kind has its own dictionary, so a fragment is built once per distinct list string and cache
 * instance, and entries are never removed. A null list throws ArgumentNullException from the
 * dictionary; the handler checks IsEmpty before calling, so null never reaches these methods from
 * it.
 */
using System.Collections.Generic;

namespace SolroTra.Shared
{
    public class ExcellentFunctionFragmentCache
    {

        private Dictionary<string, string> _accountSqlFragmentDict;
        private Dictionary<string, string> _glAccountSqlFragmentDict;
        private Dictionary<string, string> _storeSqlFragmentDict;
        private Dictionary<string, string> _codeSqlFragmentDict;
        public ExcellentFunctionFragmentCache()
        {
            _accountSqlFragmentDict = new Dictionary<string, string>();
            _glAccountSqlFragmentDict = new Dictionary<string, string>();
            _storeSqlFragmentDict = new Dictionary<string, string>();
            _codeSqlFragmentDict = new Dictionary<string, string>();
        }
        /// <summary>
        /// On a miss, builds the fragment with SharedTools.AcctQueryStr and stores it; later calls
        /// with the same string return the stored text.
        /// </summary>
        public string GetAccountSqlFragment(string accountList)
        {
            string sqlStr;
            if (!_accountSqlFragmentDict.TryGetValue(accountList, out sqlStr))
            {
                sqlStr = SharedTools.AcctQueryStr(accountList);
                _accountSqlFragmentDict.Add(accountList, sqlStr);
            }
            return sqlStr;
        }
        /// <summary>
        /// Kept apart from the account cache because GlAcctQueryStr can give different text for the
        /// same list.
        /// </summary>
        public string GetGlAccountSqlFragment(string accountList)
        {
            string sqlStr;
            if (!_glAccountSqlFragmentDict.TryGetValue(accountList, out sqlStr))
            {
                sqlStr = SharedTools.GlAcctQueryStr(accountList);
                _glAccountSqlFragmentDict.Add(accountList, sqlStr);
            }
            return sqlStr;
        }
        /// <summary>
        /// The same list string always returns the first fragment built for it, for the life of
        /// this cache.
        /// </summary>
        public string GetStoreSqlFragment(string storeList)
        {
            string sqlStr;
            if (!_storeSqlFragmentDict.TryGetValue(storeList, out sqlStr))
            {
                sqlStr = SharedTools.StoreNumStr(storeList);
                _storeSqlFragmentDict.Add(storeList, sqlStr);
            }
            return sqlStr;
        }
        public string GetCodeSqlFragment(string codeList)
        {
            string sqlStr;
            if (!_codeSqlFragmentDict.TryGetValue(codeList, out sqlStr))
            {
                sqlStr = SharedTools.CodeQueryStr(codeList);
                _codeSqlFragmentDict.Add(codeList, sqlStr);
            }
            return sqlStr;
        }



    }
}
