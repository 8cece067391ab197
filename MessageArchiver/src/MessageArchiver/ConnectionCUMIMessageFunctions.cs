/*
 * Backs up voice messages as EML files. A caller first uses CanConnectViaCumi to check that the
 * server meets the version, login, role and secure-message requirements. It then builds an
 * instance on an existing backup folder and a connected database server object, queues message
 * details with AddMessageToDownload, and calls StartProcessingMessages to launch one
 * BackgroundWorker that drains the shared concurrent queue. For each message, ProcessMessage
 * downloads every audio attachment into a fresh temp folder, joins multiple parts with a beep
 * using the external wavcat tool, wraps the audio in a MIME email with voice headers and saves it
 * under the current EML folder. The worker polls the queue every two seconds until the global user
 * cancellation flag is set, and FinishedProcessingMessages reports idle state to Dispose, which
 * waits up to ten seconds for it.
 */
namespace MessageArchiver
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Collections.Concurrent;

    /// <summary>
    /// Holds a REST connection for downloads and a database connection for queries; the queue and
    /// the counters are touched both by the caller's thread and by the worker thread.
    /// </summary>
    class ConnectionCUMIMessageFunctions:IDisposable
    {
        #region  PRIVATE MEMBERS
        /// <summary>
        /// REST client built in the constructor from the database server's host name and
        /// credentials; used for attachment downloads and for its BaseUrl.
        /// </summary>
        private readonly Calranex.UnityConnection.RestFunctions.ConnectionServerRest _cupiConnectionServer;
        private readonly string _secureMessagePassword;
        private readonly bool _includeSecureMessages;
        private const long MaximumMessageDatabaseFileSize = 800000000;
        /// <summary>
        /// Incremented only by the ProgressChanged handler, once per ReportProgress call in the
        /// worker loop, so it counts loop passes that did not break early, including messages whose
        /// processing failed.
        /// </summary>
        private int _messagesProcessed;
        /// <summary>
        /// Counts messages whose EML file was saved or already existed; it is only written to the
        /// log.
        /// </summary>
        private long _messagesFetchedFromServer;
        /// <summary>
        /// Shared between callers enqueueing through AddMessageToDownload and the worker thread
        /// dequeuing, hence the concurrent queue.
        /// </summary>
        private readonly ConcurrentQueue<MessageDetail> _messageQueue;
        /// <summary>
        /// Created once by StartProcessingMessages; being non-null is what turns later calls to
        /// that method into no-ops.
        /// </summary>
        private BackgroundWorker _backgroundMessageDownload;
        private readonly Calranex.Unity.Connection.ConnectionServer _adoConnectionServer;
        private string _pathToTenantAlias;
        private readonly Action<string, int, int> _progressDisplayUpdate;
        #endregion

        public string PathToCurrentMessageBackupFile { get; private set; }
        /// <summary>
        /// True when idle: set by the constructor, after each empty-queue poll and on cancellation;
        /// cleared when the worker starts and while items are processed. Dispose polls it.
        /// </summary>
        public bool   FinishedProcessingMessages     { get; private set; }



        #region STATIC METHODS
        /// <summary>
        /// Runs each prerequisite in order and returns false at the first failure, logging why:
        /// server version at least 8.5, a successful REST login, the delegate mailbox role, and,
        /// only when secure messages are included, the CUMI secure-attachment setting.
        /// </summary>
        public static bool CanConnectViaCumi(bool pIncludeSecureMessages, Calranex.Unity.Connection.ConnectionServer pConnectionServer)
        {
            Calranex.Utility.Logger.Log("[debug] Entering CanConnectViaCumi in ConnectionCUMIFunctions.cs", true, true, false, true);

            if (!pConnectionServer.IsConnectionVersionAtLeast(8, 5, 0, 0, 0))
            {
                Calranex.Utility.Logger.Log("(warning) CUMI message backup option is configured however the target Connection server is not at least at 8.5.");
                return false;
            }

            // The contact flag passed to the REST client is true only for servers older than 10.0.
            bool defaultToInternalContact = !GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(10, 0, 0, 0, 0);
            try
            {
                // The REST client is created only to prove the credentials work; the instance is
                // discarded, and any exception from its constructor counts as a login failure.
                new Calranex.UnityConnection.RestFunctions.ConnectionServerRest(
                                                    pConnectionServer.DatabaseServerName,
                                                    pConnectionServer.DatabaseLoginName,
                                                    pConnectionServer.DatabaseLoginPassword,
                                                true, true, defaultToInternalContact);
            }
            catch (Exception mEx)
            {
                Calranex.Utility.Logger.Log("(error) failed to log into Connection server via CUMI using the login credentials provided:" + mEx.Message);
                return false;
            }

            if (!DoesLoginAccountHaveDelegateMailAccessRole(pConnectionServer))
            {
                Calranex.Utility.Logger.Log("(warning) the current login user does not have the 'Mailboxes Access Delegate Account' role which is required for exporting messages");
                return false;
            }

            if(pIncludeSecureMessages)
            {
                string dBSecureMessageSetting = pConnectionServer.DatabaseFunctions.GetSingleValueFromQuery("SELECT Value FROM vw_Configuration WHERE FullName='System.API.CumiAccessSecureMessageAttachments'");
                int secureMessageSetting;
                // Only a value that parses as exactly 1 passes; null, empty, non-numeric text or
                // any other number, such as 0, fails the check.
                if (string.IsNullOrEmpty(dBSecureMessageSetting) || !int.TryParse(dBSecureMessageSetting, out secureMessageSetting) || secureMessageSetting!=1)
                {
                    Calranex.Utility.Logger.Log("(warning) Secure messages selected for backup and CUMI message extraction is enabled however you do not have the option in 'Advanced | API Settings |  Allow Access to Secure Message Recordings through CUMI' set.");
                    return false;
                }
            }

            return true;
        }


        private static bool DoesLoginAccountHaveDelegateMailAccessRole(Calranex.Unity.Connection.ConnectionServer pConnectionServer)
        {
            // Single quotes are doubled because the alias is pasted into a SQL string literal, so
            // ab'c becomes ab''c; a null login becomes an empty alias.
            string loginName = (pConnectionServer.DatabaseLoginName ?? "").Replace("'", "''");
            // Joins roles to the policies of the login alias and counts the rows for the delegate
            // role; any count above zero means the role is held.
            string query = string.Format("Select COUNT(*) FROM vw_role, vw_Policy WHERE vw_Policy.Alias='{0}' AND vw_Role.roleName='Mailbox Access Delegate Account' AND vw_Role.ObjectId = vw_Policy.RoleObjectId", loginName);
            return pConnectionServer.DatabaseFunctions.GetCount(query) > 0;
        }
        #endregion


        

        #region PUBLIC METHODS
        /// <summary>
        /// Validates every input before building anything: the backup folder must be non-empty and
        /// exist, and the database server must be connected. Each failure is logged and thrown as
        /// ArgumentException.
        /// </summary>
        public ConnectionCUMIMessageFunctions(string pPathToBackupFolder, Calranex.Unity.Connection.ConnectionServer pAdoConnectionServer)
        {
            Calranex.Utility.Logger.Log("[debug] Entering ConnectionCUMIMessageFunctions constructor in ConnectionCUMIFunctions.cs", true, true, false, true);

            if (string.IsNullOrEmpty(pPathToBackupFolder))
            {
                Calranex.Utility.Logger.Log("(error) empty path to backup folder passed to ConnectionCUMIMessageFunctions constructor.");
                throw new ArgumentException("empty path to backup folder passed to ConnectionCUMIMessageFunctions constructor.");
            }
            if (!Directory.Exists(pPathToBackupFolder))
            {
                Calranex.Utility.Logger.Log("(error) path to backup folder passed to ConnectionCUMIMessageFunctions constructor does not exist:" + pPathToBackupFolder);
                throw new ArgumentException("path to backup folder passed to ConnectionCUMIMessageFunctions constructor does not exist:" + pPathToBackupFolder);
            }
            if (pAdoConnectionServer==null || pAdoConnectionServer.DatabaseConnectionStatus != Calranex.Unity.Connection.ConnectionStatus.Connected)
            {
                Calranex.Utility.Logger.Log("(error) ConnectionServer object passed to ConnectionCUMIMessageFunctions constructor not attached.");
                throw new ArgumentException("ConnectionServer object passed to ConnectionCUMIMessageFunctions constructor not attached.");
            }

            _adoConnectionServer = pAdoConnectionServer;
            // Same version rule as in CanConnectViaCumi: true below 10.0.
            bool defaultToInternalContact = !_adoConnectionServer.IsConnectionVersionAtLeast(10, 0, 0, 0, 0);
            try
            {
                _cupiConnectionServer = new Calranex.UnityConnection.RestFunctions.ConnectionServerRest(
                                                                                    pAdoConnectionServer.DatabaseServerName,
                                                                                    pAdoConnectionServer.DatabaseLoginName,
                                                                                    pAdoConnectionServer.DatabaseLoginPassword,
                                                                                true, true, defaultToInternalContact);
            }
            catch (Exception mEx)
            {
                Calranex.Utility.Logger.Log("(error) failure creating CUPI Connection server instance in ConnectionCUMIMessageFunctions constructor:" + mEx.Message);
                // Rethrown after logging, so the caller gets the original exception and no
                // instance is returned.
                throw;
            }

            _messageQueue = new ConcurrentQueue<MessageDetail>();

            _messagesProcessed = 0;
            // Starts idle, so Dispose returns at once if processing never starts.
            FinishedProcessingMessages = true;
        }


        public int MessagesProcessed()
        {
            return _messagesProcessed;
        }


        /// <summary>
        /// Counts only items still queued; the message the worker is currently handling has already
        /// been dequeued.
        /// </summary>
        public int MessagesLeftToProcess()
        {
            return _messageQueue.Count;
        }


        public bool IsMessageQueueEmpty()
        {
            return _messageQueue.IsEmpty;
        }


        /// <summary>
        /// May be called before or after StartProcessingMessages; an idle worker picks new items up
        /// on its next poll, within about two seconds.
        /// </summary>
        public void AddMessageToDownload(MessageDetail pMessageDetail)
        {
            _messageQueue.Enqueue(pMessageDetail);
        }


        /// <summary>
        /// Starts the single worker; repeated calls return early without creating a second one.
        /// Worker cancellation support is off, so stopping relies on the global cancellation flag.
        /// </summary>
        public void StartProcessingMessages()
        {
            Calranex.Utility.Logger.Log("[debug] Entering StartProcessingMessages in ConnectionCUMIFunctions.cs", true, true, false, true);

            if (_backgroundMessageDownload!=null)
                return;

            _backgroundMessageDownload = new BackgroundWorker(){WorkerReportsProgress = true, WorkerSupportsCancellation = false};
            _backgroundMessageDownload.DoWork             += BackgroundMessageDownload_DoWork;
            _backgroundMessageDownload.ProgressChanged    += BackgroundMessageDownload_ProgressChanged;
            _backgroundMessageDownload.RunWorkerCompleted += _backgroundMessageDownload_RunWorkerCompleted;
            _backgroundMessageDownload.RunWorkerAsync();

            // Cleared once the worker is launched, so Dispose waits for it.
            FinishedProcessingMessages = false;
        }
        #endregion



        #region PRIVATE METHODS
        /// <summary>
        /// Runs on the worker thread and returns only on cancellation. The inner loop drains the
        /// queue one message at a time; when the queue is empty it sleeps two seconds, checks the
        /// cancel flag and marks itself finished before polling again.
        /// </summary>
        private ReturnValue MessageProcessingBackroundTask()
        {
            Calranex.Utility.Logger.Log("[debug] Entering MessageProcessingBackroundTask in ConnectionCUMIFunctions.cs", true, true, false, true);

            while (true)
            {
                while (!_messageQueue.IsEmpty)
                {
                    FinishedProcessingMessages = false;

                    MessageDetail mMessageDetail;
                    // The queue can change between the IsEmpty check and TryDequeue, so a failed
                    // dequeue is logged and retried after a short sleep.
                    if (!_messageQueue.TryDequeue(out mMessageDetail))
                    {
                        Calranex.Utility.Logger.Log("(Warning) failed pulling task from message queue in MessageProcessingBackroundTask on ConnectionMessageBackupFunctions" + mMessageDetail.ToString());
                        System.Threading.Thread.Sleep(50);        
                    }
                    else
                    {
                        ProcessMessage(mMessageDetail);
                        Calranex.Utility.Logger.Log("Messaged download from server so far: " + _messagesFetchedFromServer);
                    }

                    // The flag is set by CancelationRequested inside ProcessMessage, so a cancel
                    // seen there also ends the drain here.
                    if (FinishedProcessingMessages)
                        break;

                    if (CancelationRequested())
                    {
                        Calranex.Utility.Logger.Log("(warning) cancelation request recieved in MessageProcessingBackroundTask - exiting message process.");
                        break;
                    }

                    // Raises ProgressChanged, the only place where the processed counter grows.
                    _backgroundMessageDownload.ReportProgress(1);

                    if (_progressDisplayUpdate!=null) 
                        _progressDisplayUpdate("", _messagesProcessed, _messageQueue.Count+_messagesProcessed);
                }


                // Poll interval while the queue is empty; newly queued items wait up to this long.
                System.Threading.Thread.Sleep(2000);

                if (CancelationRequested())
                    return ReturnValue.Canceled;

                // Reached only with an empty queue and no cancellation, marking the worker idle
                // until new items arrive.
                FinishedProcessingMessages = true;
            }
        }


        /// <summary>
        /// Turns one queued message into an EML file. Every failure is logged and abandons only
        /// this message; the finally block removes the temp folder on every path, including the
        /// early returns.
        /// </summary>
        private void ProcessMessage(MessageDetail pMessageDetails)
        {
            Calranex.Utility.Logger.Log("[debug] Entering ProcessMessage in ConnectionCUMIFunctions.cs", true, true, false, true);

            if (CancelationRequested())
                return;

            Calranex.Utility.Logger.Log("    Processing message:" + pMessageDetails.ToString(), true, false);
            // A new GUID-named folder per message keeps this message's parts apart, which
            // CombineWavsSeperatedByBeeps relies on because it joins every file in the folder.
            string tempWorkingDirectory = Path.GetTempPath() + Guid.NewGuid();
            try
            {
                Directory.CreateDirectory(tempWorkingDirectory);

                string tempWavFilePath = "";
                // Part files are named from the message id with colons replaced, so id a:b gives
                // a_b_0.wav, a_b_1.wav. After the loop the path holds the last part; with zero
                // attachments it stays empty and the EML step fails on the empty path.
                for (int attachmentCounter = 0; attachmentCounter < pMessageDetails.AttachmentCount; attachmentCounter++)
                { 
                    tempWavFilePath = string.Format("{0}\\{1}_{2}.wav", tempWorkingDirectory, pMessageDetails.MessageObjectId.Replace(":", "_"), attachmentCounter);
                    // One failed part abandons the whole message.
                    if (!_cupiConnectionServer.DownloadMessageAttachment(_cupiConnectionServer.BaseUrl, tempWavFilePath, pMessageDetails.RecipientObjectId, "0:" + pMessageDetails.MessageObjectId, attachmentCounter).Success)
                    {
                        Calranex.Utility.Logger.Log(string.Format("(error) fetching message attachment #{0} in ProcessMessage on ConnectionCUMIFunctions for message:{1}", attachmentCounter, pMessageDetails.ToString()));
                        return;
                    }
                }

                // A single attachment is used as is; two or more are joined into a new GUID-named
                // file in the same folder, which is created only after the parts have been listed.
                if (pMessageDetails.AttachmentCount > 1)
                {
                    //need to stick them together
                    tempWavFilePath = string.Format("{0}\\{1}.wav", tempWorkingDirectory, Guid.NewGuid());
                    if (!CombineWavsSeperatedByBeeps(tempWorkingDirectory, tempWavFilePath))
                    {
                        Calranex.Utility.Logger.Log("(error) failed to combine multiple part message into single WAV stream on ProcessMessage in ConnectionCUMIMessageFunctions.cs");
                        return;
                    }
                }

                Chilkat.Email mChilkatEmailObject;
                if (!ConstructElmFileForNewMessage(pMessageDetails, tempWavFilePath, out mChilkatEmailObject))
                {
                    Calranex.Utility.Logger.Log("(error) failed to create email file from message details in ProcessMessage on ConnectionCUMIMessageFunctions.cs. Message=" + pMessageDetails.ToString());
                    return;
                }

                if (mChilkatEmailObject == null)
                {
                    Calranex.Utility.Logger.Log(string.Format("(error) fetching email via CUMI. Message detials: User alias:{0}, error={1}.", pMessageDetails.SenderSmtpAddress), true, false);
                    return;
                }

                try
                {
                    DateTime mMessageArrivalTime = mChilkatEmailObject.EmailDate;
                    // The file name starts with the email date followed by the trimmed message
                    // object id, so the same message always maps to the same path.
                    string mMessageFileName = string.Format("{0:yyMMdd_hh_mm_ss}", mMessageArrivalTime);

                    // The EML folder path is concatenated directly, so it must end with a path
                    // separator.
                    string pathToMessageFile = string.Format("{0}{1}_{2}.eml", GlobalItems.CurrentEMLFoldrePath, mMessageFileName, pMessageDetails.MessageObjectId.Trim());
                    
                    Calranex.Utility.Logger.Log("Message Details", true, true);
                    Calranex.Utility.Logger.Log("    From: " + mChilkatEmailObject.FromAddress + " , Subject: " + mChilkatEmailObject.Subject, true, true);
                    Calranex.Utility.Logger.Log("    Message location: " + pathToMessageFile, true, true);

                    // An existing file counts as success: it is not overwritten, but it still
                    // becomes the current file and is counted.
                    if (File.Exists(pathToMessageFile))
                        Calranex.Utility.Logger.Log("    Voice message already exists.", true, true);
                    else if (!mChilkatEmailObject.SaveEml(pathToMessageFile))
                    {
                        Calranex.Utility.Logger.Log("(error) saving email to email file in ProcessMailbox on ConnectionCUMIMessageFunctions.cs. Path=" + pathToMessageFile, true, false);
                        return;
                    }

                    GlobalItems.CurrentEMLFileName = pathToMessageFile;
                    _messagesFetchedFromServer++;
                }
                catch (Exception mEx)
                {
                    Calranex.Utility.Logger.Log("(error) while creating EML file in ProcessMailbox. Error: " + mEx.Message, true, false);
                    return;
                }

                // Cancellation is checked after the save, so a cancel seen here still leaves the
                // saved file in place.
                if (CancelationRequested())
                {
                    Calranex.Utility.Logger.Log("(warning) cancelation request recieved in ProcessMailbox - exiting mailbox process.", true, false);
                    return;
                }

                Calranex.Utility.Logger.Log("[debug] message added.", true, false, false, true);
            }
            catch (Exception mEx)
            {
                Calranex.Utility.Logger.Log("(error) in ProcessingMessage:" + mEx.Message);
            }
            finally
            {
                DeleteFolder(tempWorkingDirectory);
            }
        }


        /// <summary>
        /// Deletes only top-level files, one at a time, so one locked file does not stop the rest.
        /// The non-recursive Directory.Delete then fails if anything remains, which is logged
        /// rather than thrown.
        /// </summary>
        private void DeleteFolder(string strPathToFolder)
        {
            if (string.IsNullOrEmpty(strPathToFolder))
                return;

            if (Directory.Exists(strPathToFolder))
            {
                try
                {
                    string[] allFilesInPath = Directory.GetFiles(strPathToFolder);
                    foreach (string pathToFile in allFilesInPath)
                    {
                        try
                        {
                            File.Delete(pathToFile);
                        }
                        catch (Exception mEx2)
                        {
                            Calranex.Utility.Logger.Log("(warning) deleting tempoary file in DeleteFolder on ConnectionCUMIMessageFunctions failed:" + mEx2);
                        }
                    }
                    Directory.Delete(strPathToFolder);
                }
                catch (Exception mEx)
                {
                    Calranex.Utility.Logger.Log("(warning) cleaning up temporary WAV folder in DeleteFolder on ConnectionCUMIMessageFunctions failed:" + mEx);
                }
            }
        }

        /// <summary>
        /// Builds the email in memory only; the caller saves it. The WAV becomes the MIME body with
        /// disposition and file name cleared, and the message flags become headers. Returns false,
        /// with the MIME object disposed, if the unlock, the WAV path or the body load fails.
        /// </summary>
        private bool ConstructElmFileForNewMessage(MessageDetail pMessageDetails, string pPathToWavFile, out Chilkat.Email pEmail)
        {
            Calranex.Utility.Logger.Log("[debug] Entering ConstructElmFileForNewMessage in ConnectionCUMIFunctions.cs",true,false,false,true);

            var mMime = new Chilkat.Mime();
            pEmail = new Chilkat.Email();

            if(!mMime.UnlockComponent("CHILKAT_MIME_UNLOCK_CODE_PLACEHOLDER"))
            {
                Calranex.Utility.Logger.Log("(error) failed to unlock 3rd part MIME component in ProcessMessage on ConnectionCUMIMessageFunctions:" + mMime.LastErrorText);
                mMime.Dispose();
                return false;
            }

            if (string.IsNullOrEmpty(pPathToWavFile) || !File.Exists(pPathToWavFile))
            {
                Calranex.Utility.Logger.Log("(error) invalid WAV path passed to ConstructElmFileForNewMessage on ConnectionCUMIMessageFunctions.cs:" + pPathToWavFile);
                mMime.Dispose();
                return false;
            }

            if (!mMime.SetBodyFromFile(pPathToWavFile))
            {
                Calranex.Utility.Logger.Log(string.Format("(error) failed to load mime body from WAV in ConstructElmFileForNewMessage on ConnectionCUMIMessageFunctions.cs. Wav={0}, error={1}", pPathToWavFile, mMime.LastErrorText));
                mMime.Dispose();
                return false;
            }

            // Cleared before the MIME text is generated, so the audio body carries no disposition
            // or file name.
            mMime.Disposition = "";
            mMime.Filename = "";
            string mimeString = mMime.GetMime();
            mMime.Dispose();

            // Headers are set after the MIME text is loaded, so they are added on top of it; date,
            // subject and sender come from the message details, not from the audio.
            pEmail.SetFromMimeText(mimeString);
            pEmail.EmailDate = pMessageDetails.ArrivalTime;
            pEmail.Subject = pMessageDetails.Subject;
            pEmail.FromAddress = pMessageDetails.SenderSmtpAddress;
            pEmail.AddHeaderField("X-CalranexUnity-MessageType", "Voice");
            pEmail.AddHeaderField("X-CalranexUnity-CallerAni", pMessageDetails.CallerAni);
            if (pMessageDetails.Secure)
                pEmail.AddHeaderField("X-CalranexUnity-Secure", "1");
            // Read state maps to READ or NEW, urgency to Importance High or Normal, and privacy to
            // Sensitivity Private or Normal.
            if (pMessageDetails.Read)
                pEmail.AddHeaderField("X-CalranexUnity-Status", "READ");
            else
                pEmail.AddHeaderField("X-CalranexUnity-Status", "NEW");
            if (pMessageDetails.Urgent)
                pEmail.AddHeaderField("Importance", "High");
            else
                pEmail.AddHeaderField("Importance", "Normal");
            if (pMessageDetails.Private)
                pEmail.AddHeaderField("Sensitivity", "Private");
            else
                pEmail.AddHeaderField("Sensitivity", "Normal");

            // The RFC 822 id is wrapped in angle brackets; an empty id adds no Message-Id header.
            if (!string.IsNullOrEmpty(pMessageDetails.Rfc822MessageId))
                pEmail.AddHeaderField("Message-Id", string.Format("<{0}>", pMessageDetails.Rfc822MessageId));

            return true;
        }


        /// <summary>
        /// When CUPI returns a multi part WAV file, they seperate and as such when talking to the API's we need to
        /// do them in seperate jobs. For EML backup purposes we need to get them back together again and hence wavcat
        /// is used.
        /// </summary>
        private bool CombineWavsSeperatedByBeeps(string pPathToFolderWithWavs, string pTargetPathForConsolidatedWavFile)
        {
            Calranex.Utility.Logger.Log("[debug] Entering CombineWavSeperatedByBeeps in ConnectionCUMIFunctions.cs",true,false,false,true);

            // Outcomes: a missing folder or an empty folder returns false, a single file is copied
            // to the target, and more files are passed to wavcat.
            if (!Directory.Exists(pPathToFolderWithWavs))
            {
                Calranex.Utility.Logger.Log("(warning) non existing directory passed to CombineWavsSeperatedbyBeeps:" + pPathToFolderWithWavs);
                return false;
            }

            // Files are joined in the order Directory.GetFiles returns them.
            string[] allFilesInFolder = Directory.GetFiles(pPathToFolderWithWavs);
            if (allFilesInFolder.Length==0)
            {
                Calranex.Utility.Logger.Log("(warning) no files in directory passed to CombineWavsSeperatedbyBeeps:" + pPathToFolderWithWavs);
                return false;
            }

            if (allFilesInFolder.Length==1)
            {
                try
                {
                    // File.Copy without overwrite, so an existing target throws and the method
                    // returns false.
                    File.Copy(allFilesInFolder[0], pTargetPathForConsolidatedWavFile);
                    return true;
                }
                catch (Exception mEx)
                {
                    Calranex.Utility.Logger.Log(string.Format("(error) copying file to target in CombineWavsSEepratedByBeeps:{0}, error={1}", pTargetPathForConsolidatedWavFile, mEx.Message));
                    return false;
                }
            }
            else
            {
                // The beep file and wavcat are expected in a WavTools folder next to the
                // executable.
                string pathToBeepWavFile = Directory.GetParent(Application.ExecutablePath) + "\\WavTools\\beep.wav";
                // The first file is taken without the WAV check, and each later WAV is preceded by
                // the beep. Three parts a, b, c give "a" "beep" "b" "beep" "c" "target", with the
                // target path always last.
                string inputFiles = string.Format("\"{0}\"", allFilesInFolder[0]);
                for (int fileCounter = 1; fileCounter < allFilesInFolder.Length; fileCounter++)
                {
                    if (IsFileAWav(allFilesInFolder[fileCounter]))
                        inputFiles += string.Format(" \"{0}\" \"{1}\"", pathToBeepWavFile, allFilesInFolder[fileCounter]);
                    else
                    {
                        // A later file that is not a WAV is left out of the argument list; an
                        // attached debugger breaks here.
                        if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                    }
                }

                inputFiles += string.Format(" \"{0}\"", pTargetPathForConsolidatedWavFile);

                System.Diagnostics.Process mProcess = null;
                try
                {
                    mProcess = new System.Diagnostics.Process();
                    var myProcessStartInfo = new System.Diagnostics.ProcessStartInfo();
                    myProcessStartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    myProcessStartInfo.FileName = string.Format("{0}\\WavTools\\wavcat.exe", Directory.GetParent(Application.ExecutablePath));
                    myProcessStartInfo.Arguments = inputFiles;
                    mProcess.StartInfo = myProcessStartInfo;
                    mProcess.Start();

                    // Returns true once wavcat exits; only an exception while starting or waiting
                    // on it gives false.
                    mProcess.WaitForExit();
                    return true;
                }
                catch (Exception mEx)
                {
                    Calranex.Utility.Logger.Log("(error) in CombineWavsSeperatedByBeeps in ConnectionCUMIMEssageFunctions.cs:" + mEx.Message);
                    return false;
                }
                finally
                {
                    if (mProcess!=null) mProcess.Dispose();
                }
            }
        }


        /// <summary>
        /// Runs on a thread-pool thread; a Canceled result marks the worker as cancelled, so the
        /// completion handler returns without logging.
        /// </summary>
        private void BackgroundMessageDownload_DoWork(object sender, DoWorkEventArgs e)
        {
            Calranex.Utility.Logger.Log("Message backup task running on thread #" + System.Threading.Thread.CurrentThread.ManagedThreadId);

            if (MessageProcessingBackroundTask() == ReturnValue.Canceled)
                e.Cancel = true;
        }


        /// <summary>
        /// Only logs: cancellation returns silently, an exception thrown out of DoWork is logged,
        /// and otherwise completion is logged.
        /// </summary>
        private void _backgroundMessageDownload_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Calranex.Utility.Logger.Log("[debug] Entering _backgroundMessageDownload_RunWorkerCompleted in ConnectionCUMIFunctions.cs", true, true, false, true);

            if (e.Cancelled)
                return;

            if (e.Error != null)
            {
                Calranex.Utility.Logger.Log("Exited with error:" + e.Error.Message);
                return;
            }
            
            Calranex.Utility.Logger.Log("Message downloads completed.");
        }


        /// <summary>
        /// Runs wherever BackgroundWorker raises ProgressChanged, once per ReportProgress(1) call.
        /// </summary>
        private void BackgroundMessageDownload_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _messagesProcessed ++;
        }


        /// <summary>
        /// Reads the global user cancellation flag; when it is set, also marks processing finished
        /// so the loops and Dispose stop waiting.
        /// </summary>
        private bool CancelationRequested()
        {
            if (GlobalItems.UserCancelationRequested)
            {
                FinishedProcessingMessages = true;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Compares the detected MIME type with audio/wav, ignoring case; any other type, such as
        /// audio/x-wav, returns false.
        /// </summary>
        private static bool IsFileAWav(string pPathToFile)
        {
            if (Calranex.Utility.FileMimeType.GetMimeFromFile(pPathToFile).Equals("audio/wav", StringComparison.InvariantCultureIgnoreCase))
                return true;

            return false;
        }


        /// <summary>
        /// Does not stop the worker; it polls FinishedProcessingMessages up to 20 times at 500 ms,
        /// about ten seconds in total, and then returns either way.
        /// </summary>
        public void Dispose()
        {
            for (int waitCounter = 0; waitCounter < 20; waitCounter++)
            {
                if (FinishedProcessingMessages)
                    break;

                System.Threading.Thread.Sleep(500);
            }
        }
        #endregion



        /// <summary>
        /// Value type carrying what one download needs: MessageObjectId and RecipientObjectId
        /// identify the message on the server, and the other fields become file name parts or EML
        /// headers.
        /// </summary>
        internal struct MessageDetail
        {
            internal string RecipientAlias    { get; set; }
            internal string RecipientObjectId { get; set; }
            internal string SenderSmtpAddress { get; set; }
            internal string MessageObjectId   { get; set; }
            internal string Subject           { get; set; }
            /// <summary>
            /// Number of audio parts to download; 0 leaves no WAV path, so the message is skipped
            /// with a logged error.
            /// </summary>
            internal int    AttachmentCount   { get; set; }
            internal DateTime ArrivalTime     { get; set; }
            internal bool   Private           { get; set; }
            internal bool   Read              { get; set; }
            internal bool   Urgent            { get; set; }
            internal bool   Secure            { get; set; }
            internal string CallerAni         { get; set; }
            internal string Rfc822MessageId   { get; set; }

            /// <summary>
            /// Includes only the recipient alias, sender and subject, for use in log lines.
            /// </summary>
            public override string ToString()
            {
                return string.Format("Message details: Recipient Alias={0}, Sender Address={1}, Subject=[{2}]", RecipientAlias, SenderSmtpAddress, Subject);
            }
        }

    }
}
