/*
 * Tests the archiver against a live database reached through DatabaseTests.Connect. They cover
 * command-line parsing, the CUMI readiness check, queued messages written as .eml files with their
 * headers and attachment body, cancelation, the licence gate, zip creation and MIME type lookup.
 * Each test gets its own temp folder, and the constructor resets the static state in GlobalItems
 * and the licence flag, which every test shares. Backup queues messages, starts the worker and
 * polls for its end; Dispose then cancels any started worker before deleting the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Calranex.Utility;
using Ionic.Zip;
using MimeKit;
using Xunit;

namespace MessageArchiver.Tests
{
    public class ArchiverTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test instance keeps the tests from seeing each other's files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "archiver-test-" + Guid.NewGuid());

        public ArchiverTests()
        {
            Directory.CreateDirectory(_folder);
            GlobalItems.CurrentConnectionServer = DatabaseTests.Connect();
            GlobalItems.CurrentEMLFoldrePath = _folder + Path.DirectorySeparatorChar;
            GlobalItems.UserCancelationRequested = false;
            // Lets unlock calls succeed; WithoutALicenceNoEmlIsWritten and the zip test turn it
            // off again.
            Chilkat.LicensedComponent.TestLicence = true;
        }

        /// <summary>
        /// Set only by Backup, so Dispose waits only when a worker may still be running.
        /// </summary>
        private bool _workerStarted;

        public void Dispose()
        {
            if (_workerStarted)
            {
                // a worker ends only on a cancelation, which it sees after its 2 s pause
                GlobalItems.UserCancelationRequested = true;
                Thread.Sleep(2500);
            }
            // Both flags are static and would leak into the next test; they are reset only after
            // the wait, so the worker still sees the cancelation.
            Chilkat.LicensedComponent.TestLicence = false;
            GlobalItems.UserCancelationRequested = false;
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// pFlags sets Read, Urgent, Private and Secure together and gives a message id only when
        /// true; every message has the same recipient, arrival time and caller number.
        /// </summary>
        private static ConnectionCUMIMessageFunctions.MessageDetail Message(string pObjectId, bool pFlags)
        {
            return new ConnectionCUMIMessageFunctions.MessageDetail
            {
                RecipientObjectId = "user-1", RecipientAlias = "jsmith", MessageObjectId = pObjectId, AttachmentCount = 1,
                SenderSmtpAddress = pObjectId + "@example.com", Subject = "Subject " + pObjectId, ArrivalTime = new DateTime(2026, 11, 2, 9, 15, 0),
                CallerAni = "5550101", Rfc822MessageId = pFlags ? pObjectId + "@unity.example.com" : "",
                Read = pFlags, Urgent = pFlags, Private = pFlags, Secure = pFlags
            };
        }

        private ConnectionCUMIMessageFunctions Backup(params ConnectionCUMIMessageFunctions.MessageDetail[] pMessages)
        {
            var functions = new ConnectionCUMIMessageFunctions(_folder, GlobalItems.CurrentConnectionServer);
            foreach (var message in pMessages)
            {
                functions.AddMessageToDownload(message);
            }
            // Every queued message is counted before the worker starts.
            Assert.Equal(pMessages.Length, functions.MessagesLeftToProcess());
            // the worker never ends by design, so it reports to the thread pool, not to xunit's context that waits for it
            var testContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            functions.StartProcessingMessages();
            _workerStarted = true;
            // Restored right after the start, so the rest of the test runs under xunit's context
            // again.
            SynchronizationContext.SetSynchronizationContext(testContext);
            // Polls at most 300 times 100 ms, about 30 s, for the same end condition that
            // Program's wait loop uses.
            for (int i = 0; i < 300 && !(functions.FinishedProcessingMessages && (functions.IsMessageQueueEmpty() || GlobalItems.UserCancelationRequested)); i++)
            {
                Thread.Sleep(100);
            }
            return functions;
        }

        private string[] EmlFiles()
        {
            // Sorted by path, so files[0] is msg-1 and files[1] is msg-2.
            return Directory.GetFiles(_folder, "*.eml").OrderBy(f => f).ToArray();
        }

        [Fact]
        public void CommandLineOptionsAreRead()
        {
            // Mixes a bracketed value, an unbracketed /Mode value and a valueless flag.
            const string commandLine = "MessageArchiver.exe /Server=[cuc.example.com] /Login=[admin] /Mode=fast /UseCUMI";
            string data;
            Assert.True(ApplicationCommandLineFunctions.GetCliChunk(commandLine, "Server", out data));
            Assert.Equal("cuc.example.com", data);
            // A false fourth argument accepts a value without brackets; the default form refuses
            // that same option a few lines below.
            Assert.True(ApplicationCommandLineFunctions.GetCliChunk(commandLine, "Mode", out data, false));
            Assert.Equal("fast", data);
            Assert.True(ApplicationCommandLineFunctions.GetCliChunk("x /Mode=fast", "Mode", out data, false));
            Assert.Equal("fast", data);
            Assert.False(ApplicationCommandLineFunctions.GetCliChunk(commandLine, "Mode", out data));
            Assert.False(ApplicationCommandLineFunctions.GetCliChunk(commandLine, "Password", out data));
            // A failed lookup leaves the out value empty, not null.
            Assert.Equal("", data);
            Assert.False(ApplicationCommandLineFunctions.GetCliChunk("", "Server", out data));
            Assert.False(ApplicationCommandLineFunctions.GetCliChunk(commandLine, "", out data));

            ApplicationCommandLineFunctions.CommandLineArguments = commandLine;
            // The options summary describes /UseCUMI only when the stored line contains it.
            Assert.Contains("/UseCUMI - this provides", ApplicationCommandLineFunctions.GetActiveCommandLineOptions());
            ApplicationCommandLineFunctions.CommandLineArguments = "MessageArchiver.exe /Server=[x]";
            Assert.DoesNotContain("/UseCUMI", ApplicationCommandLineFunctions.GetActiveCommandLineOptions());
        }

        /// <summary>
        /// Starts ready with secure attachments demanded, then turns off secure access, renames the
        /// policy alias and lowers the version one at a time, expecting false each time.
        /// </summary>
        [Fact]
        public void CumiIsReadyOnlyForADelegateOnAtLeast85WithSecureAccessWhenAsked()
        {
            var server = GlobalItems.CurrentConnectionServer;
            var db = server.DatabaseFunctions;
            Assert.True(ConnectionCUMIMessageFunctions.CanConnectViaCumi(true, server));
            try
            {
                db.ExecuteNonQuery("UPDATE vw_Configuration SET Value='0' WHERE FullName='System.API.CumiAccessSecureMessageAttachments'");
                Assert.False(ConnectionCUMIMessageFunctions.CanConnectViaCumi(true, server));
                // Without demanding secure access, the check still passes.
                Assert.True(ConnectionCUMIMessageFunctions.CanConnectViaCumi(false, server));
                db.ExecuteNonQuery("UPDATE vw_Policy SET Alias='someoneelse'");
                Assert.False(ConnectionCUMIMessageFunctions.CanConnectViaCumi(false, server));
                db.ExecuteNonQuery("UPDATE vw_Policy SET Alias='archiveadmin'; UPDATE vw_Configuration SET Value='8.0.1.10000-1' WHERE FullName='System.Version'");
                // A new connection is needed because the version is parsed only in the
                // ConnectionServer constructor.
                GlobalItems.CurrentConnectionServer = DatabaseTests.Connect();
                Assert.False(ConnectionCUMIMessageFunctions.CanConnectViaCumi(false, GlobalItems.CurrentConnectionServer));
            }
            finally
            {
                // Puts back the shared rows that the other tests expect, even when an assertion
                // failed.
                db.ExecuteNonQuery("UPDATE vw_Policy SET Alias='archiveadmin'; UPDATE vw_Configuration SET Value='12.5.1.11900-12' WHERE FullName='System.Version';" +
                                   "UPDATE vw_Configuration SET Value='1' WHERE FullName='System.API.CumiAccessSecureMessageAttachments'");
            }
        }

        [Fact]
        public void QueuedMessagesAreBackedUpAsEmlFilesWithTheirHeaders()
        {
            // msg-unknown yields no file yet is still counted among the three processed.
            var functions = Backup(Message("msg-1", false), Message("msg-2", true), Message("msg-unknown", true));
            Assert.True(functions.IsMessageQueueEmpty());
            Assert.Equal(0, functions.MessagesLeftToProcess());
            // The processed count can trail the empty queue, so it gets up to 5 s more.
            for (int i = 0; i < 50 && functions.MessagesProcessed() < 3; i++) Thread.Sleep(100);
            Assert.Equal(3, functions.MessagesProcessed());
            functions.Dispose();

            var files = EmlFiles();
            // Names are two-digit year, month and day, then hour, minute and second, then the
            // message id.
            Assert.Equal(new[] { "261102_09_15_00_msg-1.eml", "261102_09_15_00_msg-2.eml" }, files.Select(Path.GetFileName));
            // Holds the last file written, which is msg-2's.
            Assert.Equal(files[1], GlobalItems.CurrentEMLFileName);
            var plain = MimeMessage.Load(files[0]);
            var flagged = MimeMessage.Load(files[1]);
            Assert.Equal("Subject msg-1", plain.Subject);
            Assert.Equal("msg-1@example.com", plain.From.Mailboxes.Single().Address);
            Assert.Equal(new DateTime(2026, 11, 2, 9, 15, 0), plain.Date.LocalDateTime);
            Assert.Equal("Voice", plain.Headers["X-CalranexUnity-MessageType"]);
            Assert.Equal("5550101", plain.Headers["X-CalranexUnity-CallerAni"]);
            // For the unflagged message, absent headers read as null: there is no Secure header,
            // and no Message-Id because its Rfc822 id was empty.
            Assert.Equal(new[] { "NEW", "Normal", "Normal", null, null }, new[] { "X-CalranexUnity-Status", "Importance", "Sensitivity", "X-CalranexUnity-Secure", "Message-Id" }.Select(h => plain.Headers[h]));
            // The flagged message reads READ, High importance, Private sensitivity and a Secure
            // value of 1.
            Assert.Equal(new[] { "READ", "High", "Private", "1" }, new[] { "X-CalranexUnity-Status", "Importance", "Sensitivity", "X-CalranexUnity-Secure" }.Select(h => flagged.Headers[h]));
            Assert.Equal("msg-2@unity.example.com", flagged.MessageId);

            var body = new MemoryStream();
            ((MimePart)flagged.Body).Content.DecodeTo(body);
            var wav = GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery("SELECT encode(Data, 'hex') FROM vw_MessageAttachment WHERE MessageObjectId='msg-2'");
            // The database gives lowercase hex, so the dashes BitConverter puts between bytes are
            // removed and the text is lowered before comparing.
            Assert.Equal(wav, BitConverter.ToString(body.ToArray()).Replace("-", "").ToLower());
        }

        [Fact]
        public void AnExistingEmlFileIsKept()
        {
            // The same name the backup of msg-1 would produce.
            string existing = Path.Combine(_folder, "261102_09_15_00_msg-1.eml");
            File.WriteAllText(existing, "kept");
            Backup(Message("msg-1", false)).Dispose();
            Assert.Equal("kept", File.ReadAllText(existing));
            // The kept file still becomes the current file name.
            Assert.Equal(existing, GlobalItems.CurrentEMLFileName);
        }

        [Fact]
        public void ACancelationStopsTheQueue()
        {
            // Set before the start; the assertions expect one of the two messages taken off the
            // queue and no file written.
            GlobalItems.UserCancelationRequested = true;
            var functions = Backup(Message("msg-1", false), Message("msg-2", false));
            Assert.True(functions.FinishedProcessingMessages);
            Assert.Equal(1, functions.MessagesLeftToProcess());
            Assert.Empty(EmlFiles());
        }

        [Fact]
        public void WithoutALicenceNoEmlIsWritten()
        {
            // With the licence refused, no .eml is written.
            Chilkat.LicensedComponent.TestLicence = false;
            Backup(Message("msg-1", false)).Dispose();
            Assert.Empty(EmlFiles());
        }

        [Fact]
        public void FilesAndFoldersAreZipped()
        {
            string file = Path.Combine(_folder, "a.eml"), folder = Path.Combine(_folder, "sub"), zip = _folder + ".zip";
            File.WriteAllText(file, "first");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "b.eml"), "second");
            try
            {
                // A password gives WinZip AES-256 entries, and a folder keeps its name as a path
                // prefix, as in sub/b.eml.
                Assert.True(CompressedFiles.CompressFilesToZip(zip, "secret", file, folder));
                using (var archive = ZipFile.Read(zip))
                {
                    Assert.Equal(new[] { "a.eml", "sub/b.eml" }, archive.Entries.Where(e => !e.IsDirectory).Select(e => e.FileName).OrderBy(n => n));
                    Assert.Equal(EncryptionAlgorithm.WinZipAes256, archive["a.eml"].Encryption);
                    // Reading an encrypted entry without the password throws.
                    Assert.Throws<BadPasswordException>(() => archive["a.eml"].Extract(new MemoryStream()));
                    var content = new MemoryStream();
                    archive["sub/b.eml"].ExtractWithPassword(content, "secret");
                    Assert.Equal("second", System.Text.Encoding.UTF8.GetString(content.ToArray()));
                }

                // An empty password writes entries that extract without one.
                Assert.True(CompressedFiles.CompressFilesToZip(zip, "", file));
                using (var archive = ZipFile.Read(zip))
                {
                    archive["a.eml"].Extract(new MemoryStream());
                }

                // Fails on a missing input file and on an empty file list.
                Assert.False(CompressedFiles.CompressFilesToZip(zip, "", file, Path.Combine(_folder, "missing.eml")));
                Assert.False(CompressedFiles.CompressFilesToZip(zip, ""));
                Chilkat.LicensedComponent.TestLicence = false;
                // Without a licence it fails too, and no zip is left at the path.
                Assert.False(CompressedFiles.CompressFilesToZip(zip, "", file));
                Assert.False(File.Exists(zip));
            }
            finally
            {
                // The zip sits beside the temp folder, so Dispose's folder delete does not reach
                // it.
                File.Delete(zip);
            }
        }

        [Fact]
        public void MimeTypeOfAFile()
        {
            string file = Path.Combine(_folder, "a.wav");
            File.WriteAllBytes(file, new byte[] { 0x52, 0x49, 0x46, 0x46 });
            // A four-byte file is reported as unknown/unknown, also while another handle has it
            // open.
            Assert.Equal("unknown/unknown", FileMimeType.GetMimeFromFile(file));
            using (File.OpenRead(file))
            {
                Assert.Equal("unknown/unknown", FileMimeType.GetMimeFromFile(file));
            }
            // A missing file throws rather than returning a type.
            Assert.Throws<FileNotFoundException>(() => FileMimeType.GetMimeFromFile(file + ".missing"));
        }
    }
}
