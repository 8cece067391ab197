/*
 * Runs the whole backup from the command line. It reads the Server, Login, Password and
 * BackupFolder options and the /UseCUMI flag, connects to the server's database, checks CUMI
 * access, then queues one download for every row of vw_Message. It waits while the worker writes
 * .eml files into the backup folder and finally zips those files into a sibling .zip. The option,
 * connection, CUMI and zip checks shown return exit code 1, and a finished run returns 0. Ctrl+C
 * sets a shared flag that ends the wait early, and the files written so far are still zipped.
 */
using System;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Calranex.Unity.Connection;
using Calranex.Utility;

namespace MessageArchiver
{
    static class Program
    {
        /// <summary>
        /// MessageArchiver.exe /Server=[host] /Login=[alias] /Password=[pw] /BackupFolder=[folder] /UseCUMI [/ZipPassword=[pw]]
        /// backs up every message the server holds as .eml files into the folder, then zips them into [folder].zip
        /// </summary>
        static int Main()
        {
            // Stores the raw line, executable name included, so every later option lookup searches
            // that one string.
            ApplicationCommandLineFunctions.CommandLineArguments = Environment.CommandLine;
            string mCommandLine = ApplicationCommandLineFunctions.CommandLineArguments;
            Logger.Log(ApplicationCommandLineFunctions.GetActiveCommandLineOptions());

            string mServer, mLogin, mPassword, mBackupFolder, mZipPassword;
            // Stops at the first of the four required options that is not found.
            if (!ApplicationCommandLineFunctions.GetCliChunk(mCommandLine, "Server", out mServer) ||
                !ApplicationCommandLineFunctions.GetCliChunk(mCommandLine, "Login", out mLogin) ||
                !ApplicationCommandLineFunctions.GetCliChunk(mCommandLine, "Password", out mPassword) ||
                !ApplicationCommandLineFunctions.GetCliChunk(mCommandLine, "BackupFolder", out mBackupFolder))
            {
                Logger.Log("(error) missing option, usage: MessageArchiver.exe /Server=[host] /Login=[alias] /Password=[pw] /BackupFolder=[folder] /UseCUMI [/ZipPassword=[pw]]");
                return 1;
            }
            // The flag carries no value and is matched case-insensitively anywhere in the line.
            if (!mCommandLine.ToLower().Contains("/usecumi"))
            {
                Logger.Log("(error) only fetching messages via CUMI is in this program: add /UseCUMI");
                return 1;
            }
            ApplicationCommandLineFunctions.GetCliChunk(mCommandLine, "ZipPassword", out mZipPassword);
            Console.CancelKeyPress += (sender, e) =>
            {
                // Setting Cancel keeps the process alive, so the wait loop can end and the files
                // already written still get zipped.
                e.Cancel = true;
                GlobalItems.UserCancelationRequested = true;
            };

            GlobalItems.CurrentConnectionServer = new ConnectionServer(mServer, mLogin, mPassword);
            // The CUMI check runs only once the database is connected, since DatabaseFunctions is
            // null otherwise.
            if (GlobalItems.CurrentConnectionServer.DatabaseConnectionStatus != ConnectionStatus.Connected ||
                !ConnectionCUMIMessageFunctions.CanConnectViaCumi(false, GlobalItems.CurrentConnectionServer))
            {
                return 1;
            }
            // Trimming the separator makes the zip a sibling of the folder: a folder given as
            // backup\ becomes backup, and later backup.zip.
            mBackupFolder = Path.GetFullPath(mBackupFolder).TrimEnd(Path.DirectorySeparatorChar);
            Directory.CreateDirectory(mBackupFolder);
            GlobalItems.CurrentEMLFoldrePath = mBackupFolder + Path.DirectorySeparatorChar;

            DataTable mMessages;
            GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking("SELECT * FROM vw_Message", out mMessages);
            using (var mCumiFunctions = new ConnectionCUMIMessageFunctions(mBackupFolder, GlobalItems.CurrentConnectionServer))
            {
                foreach (DataRow mRow in mMessages.Rows)
                {
                    mCumiFunctions.AddMessageToDownload(new ConnectionCUMIMessageFunctions.MessageDetail
                    {
                        RecipientAlias = mRow["RecipientAlias"].ToString(),
                        RecipientObjectId = mRow["RecipientObjectId"].ToString(),
                        SenderSmtpAddress = mRow["SenderSmtpAddress"].ToString(),
                        MessageObjectId = mRow["MessageObjectId"].ToString(),
                        Subject = mRow["Subject"].ToString(),
                        AttachmentCount = Convert.ToInt32(mRow["AttachmentCount"]),
                        ArrivalTime = (DateTime)mRow["ArrivalTime"],
                        Private = Convert.ToBoolean(mRow["Private"]),
                        Read = Convert.ToBoolean(mRow["Read"]),
                        Urgent = Convert.ToBoolean(mRow["Urgent"]),
                        Secure = Convert.ToBoolean(mRow["Secure"]),
                        CallerAni = mRow["CallerAni"].ToString(),
                        Rfc822MessageId = mRow["Rfc822MessageId"].ToString()
                    });
                }
                // Started only after every row is queued.
                mCumiFunctions.StartProcessingMessages();

                //the worker's progress events run on this thread
                while (!mCumiFunctions.FinishedProcessingMessages || !(mCumiFunctions.IsMessageQueueEmpty() || GlobalItems.UserCancelationRequested))
                {
                    // The loop exits only when the worker has finished and either the queue is
                    // empty or cancelation was requested; DoEvents lets the worker's events run
                    // meanwhile.
                    Application.DoEvents();
                    Thread.Sleep(100);
                }
                Logger.Log("Messages processed: " + mCumiFunctions.MessagesProcessed());
            }

            string mZipPath = mBackupFolder + ".zip";
            // Only top-level .eml files are zipped, so a canceled run zips what was written so
            // far.
            if (!CompressedFiles.CompressFilesToZip(mZipPath, mZipPassword, Directory.GetFiles(mBackupFolder, "*.eml")))
            {
                return 1;
            }
            Logger.Log("Backup written to " + mZipPath);
            return 0;
        }
    }
}
