// Stand-in for Calranex's CUMI client (Calranex.UnityConnection.RestFunctions), the maker's own SDK, which cannot
// be had here: only the members MessageArchiver calls. It logs into the stand-in Connection server of stubs/unity-db
// and serves the message attachments that server holds.
using System;
using System.IO;
using Npgsql;

namespace Calranex.UnityConnection.RestFunctions
{
    public class ConnectionServerRest
    {
        private readonly string _connectionString;

        public string BaseUrl { get; }

        /// <summary>logs into the server with the login and password; throws when the login fails</summary>
        public ConnectionServerRest(string pServerName, string pLoginName, string pLoginPassword, bool pOption1, bool pOption2, bool pDefaultToInternalContact)
        {
            _connectionString = new NpgsqlConnectionStringBuilder { Host = pServerName, Port = 20532, Database = "unitydirdb", Username = pLoginName, Password = pLoginPassword }.ConnectionString;
            using (var connection = new NpgsqlConnection(_connectionString))
            {
                connection.Open();
            }
            BaseUrl = string.Format("https://{0}:8443/vmrest/", pServerName);
        }

        /// <summary>writes attachment number pAttachmentNumber of the message ("0:" + its id) held for that user into the target file</summary>
        public DownloadResult DownloadMessageAttachment(string pBaseUrl, string pTargetLocalFilePath, string pUserObjectId, string pMessageObjectId, int pAttachmentNumber)
        {
            using (var connection = new NpgsqlConnection(_connectionString))
            using (var command = new NpgsqlCommand("SELECT a.Data FROM vw_MessageAttachment a JOIN vw_Message m ON m.MessageObjectId = a.MessageObjectId " +
                                                   "WHERE m.RecipientObjectId = $1 AND m.MessageObjectId = $2 AND a.AttachmentNumber = $3", connection))
            {
                connection.Open();
                command.Parameters.Add(new NpgsqlParameter { Value = pUserObjectId ?? "" });
                command.Parameters.Add(new NpgsqlParameter { Value = (pMessageObjectId ?? "").StartsWith("0:") ? pMessageObjectId.Substring(2) : "" });
                command.Parameters.Add(new NpgsqlParameter { Value = pAttachmentNumber });
                var data = command.ExecuteScalar() as byte[];
                if (data == null)
                {
                    return new DownloadResult { Success = false };
                }
                File.WriteAllBytes(pTargetLocalFilePath, data);
                return new DownloadResult { Success = true };
            }
        }
    }

    public class DownloadResult
    {
        public bool Success { get; set; }
    }
}
