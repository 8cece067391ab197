/*
 * Connects to a server's Informix database with the given host, login and password, builds the
 * database-function object on that connection and parses the System.Version setting into five
 * integers. A failed open leaves the object NotConnected with DatabaseFunctions null, so callers
 * check DatabaseConnectionStatus first.
 */
using System;
using IBM.Data.Informix;
using Calranex.Utility;

namespace Calranex.Unity.Connection
{
    public enum ConnectionStatus
    {
        NotConnected,
        Connected
    }

    /// <summary>
    /// a Connection server reached through its Informix database (unitydirdb): opens the connection, makes the
    /// database functions and reads the server's version
    /// </summary>
    public class ConnectionServer
    {
        /// <summary>
        /// Major, minor, rev, build and es in that order; parts that are missing or fail to parse
        /// stay 0.
        /// </summary>
        private readonly int[] _version = new int[5];

        public string DatabaseServerName { get; private set; }
        public string DatabaseLoginName { get; private set; }
        public string DatabaseLoginPassword { get; private set; }
        /// <summary>
        /// Starts as NotConnected, the enum's zero value, and becomes Connected only at the
        /// constructor's last step.
        /// </summary>
        public ConnectionStatus DatabaseConnectionStatus { get; private set; }
        public ConnectionAdoNetDatabaseFunctions DatabaseFunctions { get; private set; }

        public ConnectionServer(string pServerName, string pLoginName, string pLoginPassword)
        {
            DatabaseServerName = pServerName;
            DatabaseLoginName = pLoginName;
            DatabaseLoginPassword = pLoginPassword;

            var connection = new IfxConnection(string.Format("Host={0};Service=20532;Server=ciscounity;Database=unitydirdb;Protocol=onsoctcp;UID={1};PWD={2}",
                                                             pServerName, pLoginName, pLoginPassword));
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                Logger.Log("(error) failed to log into the database of Connection server " + pServerName + " in ConnectionServer constructor:" + ex.Message);
                // The connection was never handed on in this path, so it is disposed here and
                // DatabaseFunctions stays null.
                connection.Dispose();
                return;
            }

            DatabaseFunctions = new ConnectionAdoNetDatabaseFunctions(connection, pLoginName, null, pServerName);
            DatabaseFunctions.SetLockMode();

            //version such as 12.5.1.11900-12: major, minor, rev, build, es
            string[] versionParts = DatabaseFunctions.GetConfigurationString("System.Version").Split('.', '-');
            // Extra parts are ignored: 12.5.1.11900-12 splits on the dots and the dash into 12, 5,
            // 1, 11900, 12.
            for (int i = 0; i < versionParts.Length && i < _version.Length; i++)
            {
                int.TryParse(versionParts[i], out _version[i]);
            }
            DatabaseConnectionStatus = ConnectionStatus.Connected;
        }

        /// <summary>
        /// Decides at the first part that differs: against 12.5.1.11900-12, asking for 12,6,0,0,0
        /// stops at minor 5 &lt; 6 and gives false, while an exact match falls through to true.
        /// </summary>
        public bool IsConnectionVersionAtLeast(int pMajor, int pMinor, int pRev, int pBuild, int pEs)
        {
            int[] wanted = { pMajor, pMinor, pRev, pBuild, pEs };
            for (int i = 0; i < wanted.Length; i++)
            {
                if (_version[i] != wanted[i])
                {
                    return _version[i] > wanted[i];
                }
            }
            return true;
        }
    }
}
