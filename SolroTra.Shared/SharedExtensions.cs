/*
 * String helpers that treat null as empty, used to build bundle keys and guard list arguments.
 */
using System;

namespace SolroTra.Shared
{
    public static class SharedExtensions
    {
        public static string ToStringSafe(this string val)
        {
            if (!string.IsNullOrEmpty(val))
            {
                return val;
            }
            else
            {
                return string.Empty;
            }
        }
        public static bool IsEmpty(this string val)
        {
            return string.IsNullOrEmpty(val);
        }
        /// <summary>
        /// Follows InnerException recursively down to the last exception; a null argument throws
        /// NullReferenceException.
        /// </summary>
        public static string GetInnerMostExceptionMessage(this Exception val)
        {
            if (val.InnerException == null)
            {
                return val.Message;
            }
            else
            {
                return GetInnerMostExceptionMessage(val.InnerException);
            }
        }
    }
}
