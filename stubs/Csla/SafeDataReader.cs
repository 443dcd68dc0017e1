// Stand-in for CSLA .NET: a data reader that turns database NULLs into "" for strings
// and into null for the nullable getters.
using System;
using System.Data;

namespace Csla.Data
{
    public class SafeDataReader : IDisposable
    {
        private readonly IDataReader _dataReader;

        public SafeDataReader(IDataReader dataReader)
        {
            _dataReader = dataReader;
        }

        public bool Read()
        {
            return _dataReader.Read();
        }

        public void Close()
        {
            _dataReader.Close();
        }

        public void Dispose()
        {
            _dataReader.Dispose();
        }

        public string GetString(int i)
        {
            return _dataReader.IsDBNull(i) ? string.Empty : _dataReader.GetString(i);
        }

        public int? GetNullableInt32(int i)
        {
            return _dataReader.IsDBNull(i) ? (int?)null : _dataReader.GetInt32(i);
        }

        public decimal? GetNullableDecimal(int i)
        {
            return _dataReader.IsDBNull(i) ? (decimal?)null : _dataReader.GetDecimal(i);
        }

        public DateTime? GetNullableDateTime(int i)
        {
            return _dataReader.IsDBNull(i) ? (DateTime?)null : _dataReader.GetDateTime(i);
        }
    }
}
