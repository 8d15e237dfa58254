using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;

namespace Fiddler
{
    /// <summary>
    /// Opens session archives for writing and reading.
    /// </summary>
    public interface ISAZProvider
    {
        ISAZWriter CreateSAZ(string sFilename);

        ISAZReader LoadSAZ(string sFilename);
    }

    public interface ISAZWriter
    {
        string Filename { get; }

        /// <summary>
        /// Stored as the archive's (ZIP) comment.
        /// </summary>
        string Comment { get; set; }

        /// <summary>
        /// When set, the files added from then on are encrypted with it (AES-256).
        /// </summary>
        string Password { get; set; }

        void AddFile(string sFilename, SAZWriterDelegate oSWD);

        bool CompleteArchive();
    }

    public interface ISAZReader
    {
        string Filename { get; }

        /// <summary>
        /// The names of the request files (raw/NN_c.txt), in session order.
        /// </summary>
        string[] GetRequestFileList();

        /// <summary>
        /// The content of an inner file; null when the archive has no such file.
        /// </summary>
        byte[] GetFileBytes(string sFilename);

        void Close();
    }

    /// <summary>
    /// Session archives as ZIP files (SharpZipLib); their files may be encrypted with a password.
    /// </summary>
    internal class SAZProvider : ISAZProvider
    {
        public ISAZWriter CreateSAZ(string sFilename)
        {
            return new SAZArchive(sFilename, true);
        }

        public ISAZReader LoadSAZ(string sFilename)
        {
            return new SAZArchive(sFilename, false);
        }
    }

    internal class SAZArchive : ISAZWriter, ISAZReader2
    {
        private readonly string m_sFilename;

        private ZipOutputStream oZipOut;

        private ZipFile oZipIn;

        private bool bPasswordGiven;

        public SAZArchive(string sFilename, bool bCreate)
        {
            m_sFilename = sFilename;
            if (bCreate)
            {
                oZipOut = new ZipOutputStream(new FileStream(sFilename, FileMode.Create, FileAccess.ReadWrite));
            }
            else
            {
                oZipIn = new ZipFile(sFilename);
            }
        }

        public string Filename
        {
            get
            {
                return m_sFilename;
            }
        }

        public string Comment { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Asked for the password when the first encrypted file is read.
        /// </summary>
        public GetPasswordDelegate PasswordCallback { get; set; }

        public void AddFile(string sFilename, SAZWriterDelegate oSWD)
        {
            ZipEntry oEntry = new ZipEntry(sFilename) { DateTime = DateTime.Now };
            if (!String.IsNullOrEmpty(Password))
            {
                oZipOut.Password = Password;
                oEntry.AESKeySize = 256;
            }
            oZipOut.PutNextEntry(oEntry);
            oSWD(oZipOut);
            oZipOut.CloseEntry();
        }

        public bool CompleteArchive()
        {
            if (!String.IsNullOrEmpty(Comment))
            {
                oZipOut.SetComment(Utilities.TrimTo(Comment, 0xFFFF));
            }
            Close();
            return true;
        }

        public string[] GetRequestFileList()
        {
            return oZipIn.Cast<ZipEntry>().Select(e => e.Name)
                .Where(s => s.StartsWith("raw/", StringComparison.OrdinalIgnoreCase) && s.EndsWith("_c.txt", StringComparison.OrdinalIgnoreCase))
                .OrderBy(s => s.Length).ThenBy(s => s, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        /// <summary>
        /// An encrypted file that cannot be read (no password, or a wrong one) throws UnauthorizedAccessException.
        /// </summary>
        public byte[] GetFileBytes(string sFilename)
        {
            ZipEntry oEntry = oZipIn.GetEntry(sFilename);
            if (oEntry == null)
            {
                return null;
            }
            if (oEntry.IsCrypted && !bPasswordGiven)
            {
                string sPassword = (PasswordCallback == null) ? null : PasswordCallback(m_sFilename, sFilename);
                if (String.IsNullOrEmpty(sPassword))
                {
                    throw new UnauthorizedAccessException("The archive is password-protected and no password was given.");
                }
                oZipIn.Password = sPassword;
                bPasswordGiven = true;
            }
            try
            {
                using (Stream oStream = oZipIn.GetInputStream(oEntry))
                using (MemoryStream oOut = new MemoryStream())
                {
                    oStream.CopyTo(oOut);
                    return oOut.ToArray();
                }
            }
            catch (ZipException eX) when (oEntry.IsCrypted)
            {
                throw new UnauthorizedAccessException("The password does not open " + sFilename + ": " + eX.Message, eX);
            }
        }

        public void Close()
        {
            if (oZipOut != null)
            {
                oZipOut.Dispose();
                oZipOut = null;
            }
            if (oZipIn != null)
            {
                oZipIn.Close();
                oZipIn = null;
            }
        }
    }
}
