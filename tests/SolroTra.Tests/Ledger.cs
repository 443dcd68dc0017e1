/*
 * Connection settings for the test ledger. The database location comes from environment variables,
 * and Connect puts LibTools into the state a successful Log In leaves.
 */
using System;
using SolroTra.Library;

namespace SolroTra.Tests
{
    /// <summary>
    /// The tests' ledger (ledger.sql), served by scripts/with-ledger through the SQL Server stand-in.
    /// </summary>
    internal static class Ledger
    {
        public const string User = "jsmith";
        public const string Password = "jsmith-pw";
        public static readonly DateTime January1 = new DateTime(2026, 1, 1);
        public static readonly DateTime January31 = new DateTime(2026, 1, 31);

        public static string Server
        {
            // Throws when the variable is unset, so tests needing the server fail with this
            // message unless run through the script.
            get { return Environment.GetEnvironmentVariable("SOLROTRA_SERVER") ?? throw new InvalidOperationException("run the tests through scripts/with-ledger"); }
        }

        public static string Database
        {
            // Unlike Server, this returns null when unset instead of throwing.
            get { return Environment.GetEnvironmentVariable("SOLROTRA_DATABASE"); }
        }

        public static string ConnStr(string user, string password)
        {
            // Also the format expected in LibTools.ConnStr after Log In.
            return string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3}", Server, Database, user, password);
        }

        /// <summary>What a successful Log In leaves in LibTools.</summary>
        public static void Connect(int userId = 1)
        {
            // Writes the same static LibTools state that Log In sets, shared by every test that
            // reads it.
            LibTools.ConnStr = ConnStr(User, Password);
            LibTools.UserID = userId;
        }
    }
}
