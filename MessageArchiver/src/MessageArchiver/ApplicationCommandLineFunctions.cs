using System;

namespace MessageArchiver
{
    static class ApplicationCommandLineFunctions
    {
        //command line support
        internal static String CommandLineArguments { get; set; }

        // ReSharper disable once UnusedMethodReturnValue.Local
        /// <summary>
        /// used to parse a command line looking for a like chunk name such as "/ServerServiceMode=[true]".  For this example you
        /// would expect the top of the command to be "ServerServiceMode", and any data that was found inside of the
        /// brackets would be provided in the pData string variable.  You can decide if the brackets are expected or not thanks
        /// to the pExpectBrackets boolean switch which defaults to true.
        /// </summary>
        /// <param name="pCommandLine">the full command line passed into this application; pass in the Environment.CommandLine string command here</param>
        /// <param name="pChunkName">the name of the option you are looking for, such as "ServerServiceMode"</param>
        /// <param name="pData">any data that was within the brackets assuming that brackets were present, else anything in between the equals sign, '=' , and the next space, ' '</param>
        /// <param name="pExpectBrackets">by default we are expecting brackets around the data, so if the brackets are missing we will return false, unless we set this to false</param>
        /// <returns></returns>
        internal static bool GetCliChunk(string pCommandLine, string pChunkName, out string pData, bool pExpectBrackets = true)
        {
            pData = "";
            Calranex.Utility.Logger.Log("[debug] Entering GetCliChunk on ConnectionLimitedBackupFunctions.cs", true, true, false, true, false, false, false);
            if (string.IsNullOrEmpty(pCommandLine))
            {
                Calranex.Utility.Logger.Log("(warning) invalid empty command line string passed to GetCliChunk on ConnectionHotModeBackupFunctions", true, true, false, false, false, false, false);
                return false;
            }
            if (string.IsNullOrEmpty(pChunkName))
            {
                Calranex.Utility.Logger.Log("(warning) invalid empty chunk name string passed to GetCliChunk on ConnectionHotModeBackupFunctions", true, true, false, false, false, false, false);
                return false;
            }
            if (pCommandLine.Length < pChunkName.Length)
            {
                Calranex.Utility.Logger.Log("(warning) invalid empty chunk name string passed to GetCliChunk on ConnectionHotModeBackupFunctions", true, true, false, false, false, false, false);
                return false;
            }
            int i;
            if (pExpectBrackets)
            {
                // Matching is case sensitive, and only the first occurrence of the option is used.
                i = pCommandLine.IndexOf(string.Format("/{0}=[", pChunkName));
            }
            else
            {
                i = pCommandLine.IndexOf(string.Format("/{0}=", pChunkName));
            }
            if (i< 0)
            {
                return false;
            }
            int j;
            if (pExpectBrackets)
            {
                j = pCommandLine.IndexOf("]", i);
            }
            else
            {
                j = pCommandLine.IndexOf(" ", i);
                // With no space after the option, the value runs to the end of the command line.
                if (j < 1)
                {
                    j = pCommandLine.Length;
                }
            }
            // This is reached when no ']' follows the option. pData stays empty and false is
            // returned.
            if (j<=i)
            {
                return false;
            }
            if (pExpectBrackets)
            {
                // With brackets the prefix "/Name=[" is the name length plus 3 characters.
                // Example: "/ServerServiceMode=[true]" at i=0 gives a start of 0+17+3=20 and ']'
                // at j=24, so the length is 24-0-17-3=4 and pData is "true".
                pData = pCommandLine.Substring(i + pChunkName.Length + 3, j - i - pChunkName.Length - 3);
            }
            else
            {
                // Without brackets the prefix "/Name=" is the name length plus 2. If the value was
                // still written with brackets, they stay in pData.
                pData = pCommandLine.Substring(i + pChunkName.Length + 2, j - i - pChunkName.Length - 2);
            }
            return true;
        }
        
        internal static String GetActiveCommandLineOptions()
        {
            // CommandLineArguments must be set before this is called. The lowered copy is used
            // only for case-insensitive matching; the original text is what gets echoed.
            string tempCl = ApplicationCommandLineFunctions.CommandLineArguments.ToLower();
            string retStr = string.Format("Current command line options:{0}{1}{0}{0}", Environment.NewLine, ApplicationCommandLineFunctions.CommandLineArguments);
            if (tempCl.Contains("/usecumi"))
            {
                retStr += "/UseCUMI - this provides an alternative method of fetching messages via HTTP instead of IMAP for cases where secure IMAP is not supported." + Environment.NewLine + Environment.NewLine;
            }
            return retStr;
        }
    }
}
