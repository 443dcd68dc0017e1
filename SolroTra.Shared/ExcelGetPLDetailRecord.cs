/*
 * Holds one P&L detail line as the data provider's GetPLDetail returns it to the handler's
 * MivirixPLDetail. Store, date and the debit and credit amounts are nullable, so a blank value
 * stays null instead of becoming zero or a default date.
 */
using System;

namespace SolroTra.Shared
{
    public class ExcelGetPLDetailRecord
    {
        public int? Store
        {
            get;
            set;
        }
        public string Batch
        {
            get;
            set;
        }
        public string JournalNo
        {
            get;
            set;
        }
        public DateTime? Date
        {
            get;
            set;
        }
        public string Reference
        {
            get;
            set;
        }
        public string Account
        {
            get;
            set;
        }
        public decimal? DR
        {
            get;
            set;
        }
        public decimal? CR
        {
            get;
            set;
        }
        public string RecType
        {
            get;
            set;
        }
        /// <summary>
        /// Builds a new array on every read, so a caller may change it without affecting others.
        /// The nine headers follow the constructor's parameter order, with Reference labelled
        /// "Ref".
        /// </summary>
        public static string[] ColumnNames
        {
            get { return new[] { "Store", "Batch", "JournalNo", "Date", "Ref", "Account", "DR", "CR", "RecType" }; }
        }
        /// <summary>
        /// Private, so code in other types can only create a record through the full nine-argument
        /// constructor.
        /// </summary>
        private ExcelGetPLDetailRecord()
        {
        }

        public ExcelGetPLDetailRecord(int? store, string batch, string journalNo, DateTime? date, string reference, string account, decimal? dr, decimal? cr, string recType)
        {
            Store = store;
            Batch = batch;
            JournalNo = journalNo;
            Date = date;
            Reference = reference;
            Account = account;
            DR = dr;
            CR = cr;
            RecType = recType;
        }
    }
}
