using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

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
    /// Session archives as ZIP files (System.IO.Compression).
    /// </summary>
    internal class SAZProvider : ISAZProvider
    {
        public ISAZWriter CreateSAZ(string sFilename)
        {
            return new SAZArchive(sFilename, ZipArchiveMode.Create);
        }

        public ISAZReader LoadSAZ(string sFilename)
        {
            return new SAZArchive(sFilename, ZipArchiveMode.Read);
        }
    }

    internal class SAZArchive : ISAZWriter, ISAZReader
    {
        private readonly string m_sFilename;

        private ZipArchive oZip;

        public SAZArchive(string sFilename, ZipArchiveMode oMode)
        {
            m_sFilename = sFilename;
            FileStream oFile = (oMode == ZipArchiveMode.Create) ? new FileStream(sFilename, FileMode.Create, FileAccess.ReadWrite) : new FileStream(sFilename, FileMode.Open, FileAccess.Read);
            try
            {
                oZip = new ZipArchive(oFile, oMode);
            }
            catch
            {
                oFile.Dispose();
                throw;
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

        public void AddFile(string sFilename, SAZWriterDelegate oSWD)
        {
            using (Stream oStream = oZip.CreateEntry(sFilename, CompressionLevel.Optimal).Open())
            {
                oSWD(oStream);
            }
        }

        /// <summary>
        /// Closes the ZIP; a comment is then written into its end record, whose last two bytes are
        /// the comment length.
        /// </summary>
        public bool CompleteArchive()
        {
            Close();
            if (!String.IsNullOrEmpty(Comment))
            {
                byte[] arrComment = Encoding.UTF8.GetBytes(Utilities.TrimTo(Comment, 0xFFFF));
                using (FileStream oFile = new FileStream(m_sFilename, FileMode.Open, FileAccess.ReadWrite))
                {
                    oFile.Seek(-2, SeekOrigin.End);
                    oFile.Write(new byte[] { (byte)arrComment.Length, (byte)(arrComment.Length >> 8) }, 0, 2);
                    oFile.Write(arrComment, 0, arrComment.Length);
                }
            }
            return true;
        }

        public string[] GetRequestFileList()
        {
            return oZip.Entries.Select(e => e.FullName)
                .Where(s => s.StartsWith("raw/", StringComparison.OrdinalIgnoreCase) && s.EndsWith("_c.txt", StringComparison.OrdinalIgnoreCase))
                .OrderBy(s => s.Length).ThenBy(s => s, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        public byte[] GetFileBytes(string sFilename)
        {
            ZipArchiveEntry oEntry = oZip.GetEntry(sFilename);
            if (oEntry == null)
            {
                return null;
            }
            using (Stream oStream = oEntry.Open())
            using (MemoryStream oOut = new MemoryStream())
            {
                oStream.CopyTo(oOut);
                return oOut.ToArray();
            }
        }

        public void Close()
        {
            if (oZip != null)
            {
                oZip.Dispose();
                oZip = null;
            }
        }
    }
}
