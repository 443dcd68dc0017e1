/*
 * Holds shared static helpers: message boxes captioned with the application name, a parser for
 * include flags, and builders that turn comma-separated lists into SQL WHERE fragments. The
 * builders form a chain. AcctQueryStr, GlAcctQueryStr and CodeQueryStr go through
 * GetTextQueryString, and StoreNumStr goes through GetNumericQueryString. Both reach
 * GetSqlFragmentString, which splits the list with ConvertCsvStringToStrings, turns each item into
 * a comparison with GetSqlFragment and ORs them together. ServerName and BundleSize are writable
 * statics shared by every caller in the process.
 */
using System;
using System.Windows.Forms;

namespace SolroTra.Shared
{
    /// <summary>
    /// shared tools
    /// </summary>
    public static class SharedTools
    {
        #region Constants
        /// <summary>
        /// Public wildcard character; UseSqlServerChars replaces every occurrence with PERCENT
        /// before a fragment is built.
        /// </summary>
        public static readonly string ASTERISK = "*";
        public static readonly string UNABLE_TO_SET_THE_ORIENTATION_PROPERTY_OF_THE = "Unable to set the Orientation property of the";
        /// <summary>
        /// range
        /// </summary>
        private static readonly string DOT_DOT = "..";
        /// <summary>
        /// SQL Server LIKE wildcard. For text fields that allow LIKE, its presence after
        /// substitution makes GetSqlFragment emit LIKE instead of = or BETWEEN.
        /// </summary>
        private static readonly string PERCENT = "%";
        /// <summary>
        /// These column names are written unquoted into the generated fragments by the four public
        /// query-string helpers.
        /// </summary>
        private static readonly string DEFAULT_FIELD_NAME_ACCTNUM = "acctnum";
        private static readonly string DEFAULT_FIELD_NAME_GLACCTNUM = "glacctnum";
        private static readonly string DEFAULT_FIELD_NAME_CODE = "code";
        private static readonly string DEFAULT_FIELD_NAME_STORENUM = "storenum";
        private static readonly string _appName = "Mivirix eXcellent Financial Functions";
        #endregion

        #region Fields
        /// <summary>
        /// Public and writable, so any caller can change it for the whole process; defaults to
        /// 1000.
        /// </summary>
        public static int BundleSize = 1000;
        /// <summary>
        /// Null until a caller sets ServerName; nothing in this class assigns it.
        /// </summary>
        private static string _serverName;
        #endregion
        #region Properties
        public static string AppName
        {
            get
            {
                return _appName;
            }  
        }

        public static string ServerName
        {
            get
            {
                return _serverName;
            }
            set
            {
                _serverName = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// shows the message of the innermost exception
        /// </summary>
        /// <param name="ex"></param>
        public static void ShowInnermostExceptionMessage(Exception ex)
        {
            ShowMsg(ex.GetInnerMostExceptionMessage());
        }

        /// <summary>
        /// Every ShowMsg overload captions the box with AppName and returns the button the user
        /// pressed; the icon-only overload forces an OK button.
        /// </summary>
        public static DialogResult ShowMsg(string msg)
        {
            return MessageBox.Show(msg, AppName);
        }

        public static DialogResult ShowMsg(string msg, MessageBoxButtons btn)
        {
            return MessageBox.Show(msg, AppName, btn);
        }

        public static DialogResult ShowMsg(string msg, MessageBoxButtons btn, MessageBoxIcon icon)
        {
            return MessageBox.Show(msg, AppName, btn, icon);
        }

        public static DialogResult ShowMsg(string msg, MessageBoxIcon icon)
        {
            return MessageBox.Show(msg, AppName, MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// Only "I" in either case or exactly "1" count as true; "Y", "true", " 1" with a space and
        /// any other text return false.
        /// </summary>
        public static bool Include(string value)
        {
            if (!value.IsEmpty())
            {
                if (value.ToUpper() == "I" || value == "1")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// T-SQL compatible
        /// </summary>
        /// <param name="accountList"></param>
        /// <returns></returns>
        public static string AcctQueryStr(string accountList)
        {
            return GetTextQueryString(accountList, DEFAULT_FIELD_NAME_ACCTNUM);
        }

        /// <summary>
        /// T-SQL compatible
        /// </summary>
        /// <param name="accountList"></param>
        /// <returns></returns>
        public static string GlAcctQueryStr(string accountList)
        {
            return GetTextQueryString(accountList, DEFAULT_FIELD_NAME_GLACCTNUM);
        }

        public static string CodeQueryStr(string codeList)
        {
            return GetTextQueryString(codeList, DEFAULT_FIELD_NAME_CODE);
        }

        /// <summary>
        /// Store numbers are treated as numeric: no LIKE, and values are left unquoted when they
        /// parse as decimals.
        /// </summary>
        public static string StoreNumStr(string storeList)
        {
            return GetNumericQueryString(storeList, DEFAULT_FIELD_NAME_STORENUM);
        }

        public static string GetTextQueryString(string stringList, string fieldName)
        {
            return GetSqlFragmentString(stringList, fieldName, true, true);
        }

        public static string GetNumericQueryString(string numberList, string fieldName)
        {
            return GetSqlFragmentString(numberList, fieldName, false, false);
        }

        private static string GetSqlFragmentString(string commaSeparatedValues, string fieldName, 
            bool fieldContainsText, bool allowLikeKeyword)
        {
            // An empty list yields an empty string, so callers can append the result to a WHERE
            // clause unconditionally.
            if (commaSeparatedValues.IsEmpty())
            {
                return string.Empty;
            }
            string result = string.Empty;
            string[] fragments = GetSqlFragments(commaSeparatedValues, fieldName, fieldContainsText, allowLikeKeyword);
            foreach (string fragment in fragments)
            {
                // a result of multiple empty sqlFragments would otherwise cause results
                // to be filtered incorrectly (a filter of ' OR OR OR') 
                if (fragment.Length > 0)
                {
                    result += result.Length == 0 ? fragment : string.Format(" OR{0}", fragment);
                }
            }
            // Worked example: GlAcctQueryStr("4000..4999, 51*") gives " AND ( glacctnum BETWEEN
            // '4000' AND '4999' OR glacctnum LIKE '51%') ", with spaces at both ends so it can be
            // concatenated directly. If every item produced an empty fragment, the result is empty
            // rather than " AND () ".
            return result.Length > 0 ? string.Format(" AND ({0}) ", result) : string.Empty;
        }

        /// <summary>
        /// accounts for the * wildcard and a character range using the .. token - example: 2000..2100
        /// </summary>
        /// <param name="commaSeparatedValues"></param>
        /// <param name="fieldName"></param>
        /// <param name="fieldContainsText"></param>
        /// <param name="allowLikeKeyword"></param>
        /// <returns></returns>
        public static string[] GetSqlFragments(string commaSeparatedValues, string fieldName, bool fieldContainsText, bool allowLikeKeyword)
        {
            // Each fragment keeps the position of its item in the cleaned list, and empty items
            // yield empty strings that GetSqlFragmentString skips.
            string[] stringList = ConvertCsvStringToStrings(commaSeparatedValues);
            string[] sqlClauses = new string[stringList.Length];
            for (int counter = 0; counter < stringList.Length; counter++)
            {
                sqlClauses[counter] = GetSqlFragment(stringList[counter], fieldName, fieldContainsText, allowLikeKeyword);
            }
            return sqlClauses;
        }

        public static string[] ConvertCsvStringToStrings(string commaSeparatedValues)
        {
            char[] commaChar = new char[] { ',' };
            string[] fragments = commaSeparatedValues.Split(commaChar);
            System.Collections.Generic.List<string> fragmentList = new System.Collections.Generic.List<string>();
            foreach (string fragment in fragments)
            {
                // The emptiness test runs on the untrimmed piece and only kept pieces are trimmed,
                // so a piece of spaces only can still come back as an empty string, which
                // GetSqlFragment maps to an empty fragment.
                if (!fragment.IsEmpty())
                {
                    fragmentList.Add(fragment.Trim());
                }
            }
            if (fragmentList.Count > 0)
            {
                return fragmentList.ToArray();
            }
            return new string[] { };
        }

        public static string UseSqlServerChars(string value)
        {
            return value.Replace(ASTERISK, PERCENT);
        }

        public static string GetSqlFragment(string values, string fieldName, bool fieldContainsText, bool allowLikeKeyword)
        {
            if (values.Length == 0)
            {
                return string.Empty;
            }

            // Asterisks are converted first so the LIKE test below sees user wildcards. For
            // numeric fields the converted % stays in the value, e.g. "5*" becomes " storenum =
            // '5%'".
            string list = UseSqlServerChars(values);
            string retVal;
            // A wildcard takes precedence over a range: the text item "20*..30" becomes LIKE
            // '20%..30', not BETWEEN.
            if (fieldContainsText && allowLikeKeyword && list.IndexOf(PERCENT) > -1)
            {
                retVal = string.Format(" {0} LIKE '{1}'", fieldName, EscapeSqlText(list));
            }
            else
            {
                // The value is split at the first ".." only, e.g. "2000..2100" gives start "2000"
                // and end "2100"; BETWEEN includes both ends.
                int rangeIndex = list.IndexOf(DOT_DOT);
                if (rangeIndex >= 0)
                {
                    string start = list.Substring(0, rangeIndex);
                    string end = list.Substring(rangeIndex + DOT_DOT.Length);
                    retVal = fieldContainsText ? string.Format(" {0} BETWEEN '{1}' AND '{2}'", fieldName, EscapeSqlText(start), EscapeSqlText(end)) :
                                                       string.Format(" {0} BETWEEN {1} AND {2}", fieldName, SqlNumericValue(start), SqlNumericValue(end));

                }
                else
                {
                    retVal = fieldContainsText ? string.Format(" {0} = '{1}'", fieldName, EscapeSqlText(list)) :
                                                       string.Format(" {0} = {1}", fieldName, SqlNumericValue(list));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Doubles single quotes so a value like it's stays inside its SQL string literal as
        /// 'it''s'.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Values that parse as invariant-culture decimals with optional sign, point and
        /// surrounding spaces are returned unchanged. Anything else, such as "1e5" or "A12", is
        /// quoted and escaped, so the comparison is made against a string literal.
        /// </summary>
        private static string SqlNumericValue(string value)
        {
            decimal number;
            if (decimal.TryParse(value, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint |
                                        System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite,
                                 System.Globalization.CultureInfo.InvariantCulture, out number))
            {
                return value;
            }
            return string.Format("'{0}'", EscapeSqlText(value));
        }

        /// <summary>
        /// type safe version of the String.Split() method which checks null or empty strings and
        /// null or empty splitChars lists.
        /// </summary>
        /// <param name="stringToSplit"></param>
        /// <param name="splitChars"></param>
        /// <returns>A string[] containing the results of splitting the stringToSplit using the 
        /// splitChars provided.  An empty string[] if the string is null, empty or white space,
        /// or splitChars is null or empty</returns>
        public static string[] Split(string stringToSplit, char[] splitChars)
        {
            // Whitespace-only input counts as empty here, but a non-empty string is split with
            // String.Split's defaults, so empty entries between adjacent separators are kept.
            if (string.IsNullOrEmpty(stringToSplit) || 
                stringToSplit.Trim().Length == 0 || 
                splitChars == null || 
                splitChars.Length == 0)
            {
                return new string[]{};
            }
            return stringToSplit.Split(splitChars);
        }

        /// <summary>
        /// Wraps the single character in an array so it gets the same null and whitespace checks.
        /// </summary>
        public static string[] Split(string stringToSplit, char splitChar)
        {
            char[] splitChars = new char[] { splitChar };
            return Split(stringToSplit, splitChars);
        }
        #endregion
    }
}
