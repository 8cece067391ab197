namespace Calranex.Unity.Connection
{
    /// <summary>
    /// the outcome of a database fetch; its text is the error details since callers put it into their messages
    /// </summary>
    public class DbFetchResult
    {
        public bool Successful { get; set; }
        public string ErrorDetails { get; set; }
        public string SqlQuery { get; set; }

        /// <summary>
        /// null when ErrorDetails is unset, which adds nothing when concatenated into a message
        /// </summary>
        public override string ToString()
        {
            return ErrorDetails;
        }
    }
}
