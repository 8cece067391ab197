// Stand-in for Chilkat's zip, MIME and e-mail components, which cannot be had here: only the members
// MessageArchiver calls, handing on to DotNetZip (Zip) and MimeKit (Mime, Email). As the real components do
// without a key, UnlockComponent refuses every unlock code; only a test's own call sets LicensedComponent.TestLicence.
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using MimeKit;

namespace Chilkat
{
    /// <summary>the licence check of the components: every unlock code is refused unless a test set TestLicence</summary>
    public abstract class LicensedComponent
    {
        /// <summary>set by tests only: no start, setting or class of the program sets it</summary>
        public static bool TestLicence { get; set; }

        public string LastErrorText { get; protected set; } = "";

        public bool UnlockComponent(string pUnlockCode)
        {
            LastErrorText = TestLicence ? "" : "Unlock code refused: no licence for " + pUnlockCode;
            return TestLicence;
        }
    }

    public class Zip : LicensedComponent, IDisposable
    {
        private ZipFile _zipFile;
        private string _zipPath;
        private string _password;
        private int _compressionLevel = 6;

        /// <summary>4 is WinZip AES, with a key of EncryptKeyLength bits (128 or 256)</summary>
        public int Encryption { get; set; }
        /// <summary>
        /// Only 256 gives AES-256 here; any other length, 192 among them, writes AES-128, while
        /// Chilkat's Zip also writes 192-bit keys.
        /// </summary>
        public int EncryptKeyLength { get; set; } = 128;
        public string TempDir { get; set; }

        public void SetPassword(string pPassword) => _password = pPassword;
        public void SetCompressionLevel(int pLevel) => _compressionLevel = pLevel;

        public bool NewZip(string pZipPath)
        {
            _zipFile?.Dispose();
            _zipPath = pZipPath;
            _zipFile = new ZipFile { CompressionLevel = (Ionic.Zlib.CompressionLevel)_compressionLevel, TempFileFolder = TempDir };
            if (Encryption == 4)
            {
                _zipFile.Password = _password;
                _zipFile.Encryption = EncryptKeyLength == 256 ? EncryptionAlgorithm.WinZipAes256 : EncryptionAlgorithm.WinZipAes128;
            }
            return true;
        }

        /// <summary>adds a file, or a folder with all its contents</summary>
        public bool AppendOneFileOrDir(string pPath)
        {
            if (Directory.Exists(pPath))
                _zipFile.AddDirectory(pPath, Path.GetFileName(pPath.TrimEnd(Path.DirectorySeparatorChar)));
            else
                _zipFile.AddFile(pPath, "");
            return true;
        }

        public bool WriteZipAndClose()
        {
            try
            {
                _zipFile.Save(_zipPath);
                return true;
            }
            catch (Exception ex)
            {
                LastErrorText = ex.Message;
                return false;
            }
            finally
            {
                _zipFile.Dispose();
                _zipFile = null;
            }
        }

        public void Dispose() => _zipFile?.Dispose();
    }

    public class Mime : LicensedComponent, IDisposable
    {
        private MimePart _part = new MimePart();

        /// <summary>the file's bytes as a base64 body, its content type from the file, as an attachment of that name</summary>
        public bool SetBodyFromFile(string pPath)
        {
            try
            {
                _part = new MimePart(MimeTypes.GetMimeType(pPath))
                {
                    Content = new MimeContent(new MemoryStream(File.ReadAllBytes(pPath))),
                    ContentTransferEncoding = ContentEncoding.Base64,
                    ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                    FileName = Path.GetFileName(pPath)
                };
                return true;
            }
            catch (Exception ex)
            {
                LastErrorText = ex.Message;
                return false;
            }
        }

        public string Disposition
        {
            get { return _part.ContentDisposition?.Disposition ?? ""; }
            set { _part.ContentDisposition = string.IsNullOrEmpty(value) ? null : new ContentDisposition(value); }
        }

        public string Filename
        {
            get { return _part.FileName ?? ""; }
            set { _part.FileName = string.IsNullOrEmpty(value) ? null : value; }
        }

        public string GetMime() => _part.ToString();

        public void Dispose() { }
    }

    public class Email
    {
        private MimeMessage _message = new MimeMessage();

        public bool SetFromMimeText(string pMimeText)
        {
            _message = MimeMessage.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(pMimeText)));
            return true;
        }

        public DateTime EmailDate
        {
            get { return _message.Date.LocalDateTime; }
            set { _message.Date = new DateTimeOffset(value); }
        }

        public string Subject
        {
            get { return _message.Subject ?? ""; }
            set { _message.Subject = value; }
        }

        public string FromAddress
        {
            get { return _message.From.Mailboxes.Select(m => m.Address).FirstOrDefault() ?? ""; }
            set
            {
                _message.From.Clear();
                if (!string.IsNullOrEmpty(value)) _message.From.Add(MailboxAddress.Parse(value));
            }
        }

        public void AddHeaderField(string pName, string pValue) => _message.Headers.Add(pName, pValue ?? "");

        public bool SaveEml(string pPath)
        {
            // A failed write throws out of SaveEml here, whereas Chilkat's SaveEml returns false
            // instead.
            _message.WriteTo(pPath);
            return true;
        }
    }
}
