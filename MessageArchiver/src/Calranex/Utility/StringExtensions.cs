namespace Calranex.Utility
{
    public static class StringExtensions
    {
        /// <summary>
        /// doubles single quotes, for a value placed inside a quoted SQL literal
        /// </summary>
        public static string QuerySafe(this string pValue)
        {
            // "it's" becomes "it''s"; a null value throws
            return pValue.Replace("'", "''");
        }
    }
}
