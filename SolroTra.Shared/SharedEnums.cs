/*
 * Selects how ExcellentFunctionHandler answers requests: query directly, record requests, or read
 * recorded results.
 */
namespace SolroTra.Shared
{
    public class SharedEnums
    {
        #region Public Enums
        public enum FastRecalcModes
        {
            Inactive = 0,
            CachingCalculations = 1,
            LoadingCalculations = 2
        }
        #endregion
    }
}
