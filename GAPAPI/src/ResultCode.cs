namespace GAPAPI
{
    /// <summary>
    /// Outcome of a command. The codes travel as numbers inside the JSON of every reply, so each
    /// member keeps its value and new members go at the end.
    /// </summary>
    public enum ResultCode
    {
        /// <summary>The command was carried out.</summary>
        Success = 0,
        /// <summary>GAP received the command and reported that it failed; Details says why.</summary>
        Failure = 1,
        /// <summary>The WCF bridge threw before GAP could answer.</summary>
        Exception = 2,
        /// <summary>The named pipe bridge could not reach GAP, for example because it has exited.</summary>
        EnvironmentError = 3
    }
}
