/*
 * Stateless helpers used across the program: null-tolerant ordinal ignore-case string tests,
 * string and path shortening, byte searching, gzip, deflate and chunked decoding of HTTP bodies,
 * process, clipboard and dialog launching, and reading and writing session archives.
 * utilDecodeHTTPBody chains the decoders, unchunking first and inflating after. The two archive
 * methods work through FiddlerApplication.oSAZProvider and share one layout: each session has a
 * request, a response and a metadata entry under a common "raw/NN" prefix. WriteSessionMetadata
 * writes the flags as XML and ReadSessionMetadata reads them back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Fiddler
{
    /// <summary>
    /// Helpers shared by the program; also hosts the ordinal, ignore-case string extensions.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// One shared zero-length array; it has no elements, so no reference to it can change it.
        /// </summary>
        public static readonly byte[] emptyByteArray = new byte[0];

        #region Strings

        /// <summary>
        /// A null receiver does not return false outright here, unlike the other OIC tests: two
        /// nulls compare equal, and null against any string gives false.
        /// </summary>
        public static bool OICEquals(this string sString, string sMatch)
        {
            return String.Equals(sString, sMatch, StringComparison.OrdinalIgnoreCase);
        }

        public static bool OICStartsWith(this string sString, string sMatch)
        {
            // A null receiver gives false instead of throwing, since an extension method can be
            // called on null.
            return sString != null && sString.StartsWith(sMatch, StringComparison.OrdinalIgnoreCase);
        }

        public static bool OICContains(this string sString, string sMatch)
        {
            return sString != null && sString.IndexOf(sMatch, StringComparison.OrdinalIgnoreCase) > -1;
        }

        public static bool OICEndsWithAny(this string sString, params string[] arrEndings)
        {
            // True as soon as any ending matches, and an empty list of endings gives false; for
            // example "a.SAZ".OICEndsWithAny(".raz", ".saz") is true.
            return sString != null && Array.Exists(arrEndings, s => sString.EndsWith(s, StringComparison.OrdinalIgnoreCase));
        }

        public static string TrimTo(string sString, int iMaxLength)
        {
            // Null and empty both give an empty string, so callers never get null back.
            if (String.IsNullOrEmpty(sString))
            {
                return String.Empty;
            }
            return (sString.Length > iMaxLength) ? sString.Substring(0, iMaxLength) : sString;
        }

        /// <summary>
        /// The text before the first delimiter; all of it when there is none.
        /// </summary>
        public static string TrimAfter(string sString, string sDelim)
        {
            if (sString == null)
            {
                return String.Empty;
            }
            // The search is ordinal, so the delimiter must match exactly; for example
            // TrimAfter("text/html; charset=x", ";") gives "text/html".
            int ixDelim = sString.IndexOf(sDelim, StringComparison.Ordinal);
            return (ixDelim < 0) ? sString : sString.Substring(0, ixDelim);
        }

        public static string TrimAfter(string sString, char chDelim)
        {
            return TrimAfter(sString, chDelim.ToString());
        }

        /// <summary>
        /// Keeps the end of a long string, starting with an ellipsis, in at most iLen characters.
        /// </summary>
        public static string PrefixEllipsizeIfNeeded(string sString, int iLen)
        {
            if (sString == null || sString.Length <= iLen)
            {
                return sString;
            }
            // The ellipsis takes one of the iLen characters, hence the +1. For example,
            // "abcdefghij" with iLen 5 keeps Substring(6), "ghij", giving "…ghij" of five
            // characters.
            return "\u2026" + sString.Substring(sString.Length - iLen + 1);
        }

        /// <summary>
        /// Shortens a path in the middle, keeping its start and its file name, to iCharLen characters.
        /// </summary>
        public static string CompactPath(string sPath, int iCharLen)
        {
            if (String.IsNullOrEmpty(sPath) || sPath.Length <= iCharLen)
            {
                return sPath;
            }
            string sFile = Path.GetFileName(sPath);
            // Four characters are kept for "..." and the separator. When the file name alone
            // leaves no room for a directory part, only the name is shortened, from its start.
            if (sFile.Length + 4 >= iCharLen)
            {
                return PrefixEllipsizeIfNeeded(sFile, iCharLen);
            }
            // Example with iCharLen 20 on Windows: "C:\aaaa\bbbb\cccc\dddd\log.saz" (30
            // characters) keeps 20 - 7 - 4 = 9 leading characters, giving "C:\aaaa\b...\log.saz",
            // exactly 20.
            return sPath.Substring(0, iCharLen - sFile.Length - 4) + "..." + Path.DirectorySeparatorChar + sFile;
        }

        /// <summary>
        /// The path and query of a URL, e.g. "/a/b?c" of "http://host/a/b?c".
        /// </summary>
        public static string GetPathAndQuery(string sURL)
        {
            if (String.IsNullOrEmpty(sURL))
            {
                return String.Empty;
            }
            int ixScheme = sURL.IndexOf("://", StringComparison.Ordinal);
            if (ixScheme < 0)
            {
                // Without "://" the input is taken to be a path already and is returned unchanged.
                return sURL;
            }
            int ixPath = sURL.IndexOf('/', ixScheme + 3);
            return (ixPath < 0) ? "/" : sURL.Substring(ixPath);
        }

        public static bool IsRedirectStatus(int iResponseCode)
        {
            // Only these five codes count; 300 and 304 give false.
            return iResponseCode == 301 || iResponseCode == 302 || iResponseCode == 303 || iResponseCode == 307 || iResponseCode == 308;
        }

        /// <summary>
        /// The file extension for a MIME type, e.g. ".png" for "image/png"; ".txt" when unknown.
        /// </summary>
        public static string FileExtensionForMIMEType(string sMIME)
        {
            // Parameters after ';' are dropped and case is folded, so "Image/PNG; q=1" maps to
            // ".png". A null type becomes empty and falls through to ".txt".
            sMIME = TrimAfter(sMIME, ';').Trim().ToLowerInvariant();
            switch (sMIME)
            {
                case "text/html": return ".htm";
                case "text/css": return ".css";
                case "text/xml": case "application/xml": return ".xml";
                case "application/json": case "text/json": return ".json";
                case "text/javascript": case "application/javascript": case "application/x-javascript": return ".js";
                case "image/png": return ".png";
                case "image/jpeg": case "image/jpg": return ".jpg";
                case "image/gif": return ".gif";
                case "image/x-icon": case "image/vnd.microsoft.icon": return ".ico";
                case "image/svg+xml": return ".svg";
                case "image/webp": return ".webp";
                case "application/pdf": return ".pdf";
                case "application/zip": return ".zip";
                case "application/x-shockwave-flash": return ".swf";
                case "application/octet-stream": return ".bin";
                default: return ".txt";
            }
        }

        #endregion

        #region Bytes

        public static bool IsNullOrEmpty(byte[] bIn)
        {
            return bIn == null || bIn.Length == 0;
        }

        /// <summary>
        /// A copy of the array; an empty array for null.
        /// </summary>
        public static byte[] Dupe(byte[] bIn)
        {
            // Clone copies every element of a byte array, so the result never shares storage with
            // bIn.
            return (bIn == null) ? new byte[0] : (byte[])bIn.Clone();
        }

        /// <summary>
        /// The index of the first arrSequence in arrData at or after iStartAt, or -1.
        /// </summary>
        public static int IndexOfSequence(byte[] arrSequence, byte[] arrData, int iStartAt)
        {
            // An empty sequence gives -1 rather than a match at iStartAt.
            if (arrData == null || arrSequence == null || arrSequence.Length == 0)
            {
                return -1;
            }
            // A negative start is clamped to 0. The last start tried is the one where the sequence
            // just fits, so arrData[i + j] stays in range; for example, finding {13, 10} in five
            // bytes tries i from 0 to 3.
            for (int i = Math.Max(0, iStartAt); i <= arrData.Length - arrSequence.Length; i++)
            {
                int j = 0;
                while (j < arrSequence.Length && arrData[i + j] == arrSequence[j])
                {
                    j++;
                }
                if (j == arrSequence.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        private static byte[] Expand(Stream oDecoder)
        {
            using (MemoryStream oOut = new MemoryStream())
            {
                // Reads the decoder to its end; malformed input surfaces as an exception from the
                // decoder.
                oDecoder.CopyTo(oOut);
                return oOut.ToArray();
            }
        }

        /// <summary>
        /// Inflates raw DEFLATE data (no zlib header).
        /// </summary>
        public static byte[] DeflaterExpand(byte[] compressedData)
        {
            using (DeflateStream oDecoder = new DeflateStream(new MemoryStream(compressedData), CompressionMode.Decompress))
            {
                return Expand(oDecoder);
            }
        }

        /// <summary>
        /// Inflates "Content-Encoding: deflate", which is zlib-wrapped DEFLATE (raw is accepted too).
        /// </summary>
        public static byte[] ZLibExpand(byte[] compressedData)
        {
            // The zlib header test: the low nibble of the first byte must be 8 (deflate), and the
            // first two bytes read big-endian must be a multiple of 31. For example, 0x78 0x9C
            // gives 0x789C = 30876 = 31 × 996, so those two bytes are skipped. Input shorter than
            // three bytes, or failing the test, is inflated as raw DEFLATE.
            bool bZLib = compressedData.Length > 2 && (compressedData[0] & 0x0F) == 8 && ((compressedData[0] << 8) | compressedData[1]) % 31 == 0;
            if (!bZLib)
            {
                return DeflaterExpand(compressedData);
            }
            using (DeflateStream oDecoder = new DeflateStream(new MemoryStream(compressedData, 2, compressedData.Length - 2), CompressionMode.Decompress))
            {
                return Expand(oDecoder);
            }
        }

        public static byte[] GzipExpand(byte[] compressedData)
        {
            using (GZipStream oDecoder = new GZipStream(new MemoryStream(compressedData), CompressionMode.Decompress))
            {
                return Expand(oDecoder);
            }
        }

        public static byte[] GzipCompress(byte[] writeData)
        {
            using (MemoryStream oOut = new MemoryStream())
            {
                // The encoder is disposed before ToArray so that its last block and the gzip
                // trailer reach oOut; reading inside the inner using would give a truncated
                // stream.
                using (GZipStream oEncoder = new GZipStream(oOut, CompressionMode.Compress))
                {
                    oEncoder.Write(writeData, 0, writeData.Length);
                }
                return oOut.ToArray();
            }
        }

        /// <summary>
        /// Removes chunked transfer-encoding; throws InvalidDataException on a malformed body.
        /// </summary>
        public static byte[] doUnchunk(byte[] writeData)
        {
            // The capacity is the input size, since the unchunked body is never larger than the
            // chunked one.
            MemoryStream oOut = new MemoryStream(writeData.Length);
            int iPos = 0;
            while (true)
            {
                // Each pass reads one size line up to CRLF, copies that many bytes, then steps
                // over the two bytes that follow the data.
                int ixEOL = IndexOfSequence(new byte[] { 13, 10 }, writeData, iPos);
                if (ixEOL < 0)
                {
                    throw new InvalidDataException("Chunk size line not terminated at offset " + iPos);
                }
                // Chunk extensions after ';' are dropped before the size is parsed as hex.
                string sSize = TrimAfter(Encoding.ASCII.GetString(writeData, iPos, ixEOL - iPos), ';').Trim();
                int iSize;
                // With HexNumber, int.TryParse reads eight hex digits as a signed value, so
                // "FFFFFFFF" parses to -1; the iSize < 0 test rejects such sizes.
                if (!int.TryParse(sSize, System.Globalization.NumberStyles.HexNumber, null, out iSize) || iSize < 0)
                {
                    throw new InvalidDataException("Bad chunk size '" + sSize + "' at offset " + iPos);
                }
                iPos = ixEOL + 2;
                if (iSize == 0)
                {
                    // The zero-size chunk ends the body, and any trailer lines after it are
                    // ignored.
                    return oOut.ToArray();
                }
                if (iPos + iSize > writeData.Length)
                {
                    throw new InvalidDataException(String.Format("Chunk of {0} bytes at offset {1} is truncated", iSize, iPos));
                }
                oOut.Write(writeData, iPos, iSize);
                // Worked example: "5\r\nhello\r\n0\r\n\r\n" reads size 5 at offset 0, copies
                // "hello" from 3, moves to 3 + 5 + 2 = 10, reads size 0 there and returns "hello".
                iPos += iSize + 2;
            }
        }

        /// <summary>
        /// Decodes a body per its headers (chunked, then gzip or deflate), leaving the headers alone.
        /// </summary>
        public static void utilDecodeHTTPBody(HTTPHeaders oHeaders, ref byte[] arrBody)
        {
            if (IsNullOrEmpty(arrBody))
            {
                // Null or empty bodies are left untouched, even when the headers name an encoding.
                return;
            }
            // Unchunking must come first, because the compressed stream is the chunk payloads
            // joined together.
            if (oHeaders.ExistsAndContains("Transfer-Encoding", "chunked"))
            {
                arrBody = doUnchunk(arrBody);
            }
            string sEncoding = oHeaders["Content-Encoding"];
            // A null header value makes OICContains false. When both encodings are named, as in
            // "gzip, deflate", only gzip is undone. The headers keep naming the encodings, so
            // running this twice on one body would apply the steps again to already decoded bytes.
            if (sEncoding.OICContains("gzip"))
            {
                arrBody = GzipExpand(arrBody);
            }
            else if (sEncoding.OICContains("deflate"))
            {
                arrBody = ZLibExpand(arrBody);
            }
        }

        #endregion

        #region Files, processes and the desktop

        /// <summary>
        /// Milliseconds since an arbitrary start; it never wraps.
        /// </summary>
        public static ulong GetTickCount()
        {
            // Stopwatch.Frequency / 1000 is ticks per millisecond; at 10,000,000 ticks per second,
            // each millisecond is 10,000 ticks.
            return (ulong)(Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000));
        }

        public static bool IsEmptyOrInvalidFilename(string sFilename)
        {
            // Whitespace-only names count as empty, and the character test uses
            // Path.GetInvalidPathChars.
            return String.IsNullOrEmpty(sFilename) || sFilename.Trim().Length == 0 || sFilename.IndexOfAny(Path.GetInvalidPathChars()) >= 0;
        }

        /// <summary>
        /// The name itself when no such file exists, else the name with "[n]" before its extension.
        /// </summary>
        public static string EnsureUniqueFilename(string sFilename)
        {
            string sResult = sFilename;
            string sDir = Path.GetDirectoryName(sFilename);
            string sBase = Path.GetFileNameWithoutExtension(sFilename);
            string sExt = Path.GetExtension(sFilename);
            // Both files and folders block a name. For example, with "C:\x\a.saz" present it tries
            // "C:\x\a[1].saz", then "[2]", and so on until a name is free.
            for (int i = 1; File.Exists(sResult) || Directory.Exists(sResult); i++)
            {
                sResult = Path.Combine(sDir, sBase + "[" + i + "]" + sExt);
            }
            return sResult;
        }

        /// <summary>
        /// Asks for a file name to save to; null when the user cancels.
        /// </summary>
        public static string ObtainSaveFilename(string sDialogTitle, string sFilter)
        {
            using (SaveFileDialog oDialog = new SaveFileDialog())
            {
                oDialog.Title = sDialogTitle;
                oDialog.Filter = sFilter;
                oDialog.CheckPathExists = true;
                // The using block disposes the dialog after its file name has been read.
                return (oDialog.ShowDialog() == DialogResult.OK) ? oDialog.FileName : null;
            }
        }

        public static bool CopyToClipboard(string sText)
        {
            try
            {
                // The second argument keeps the text on the clipboard after the program exits;
                // null is put as empty text.
                Clipboard.SetDataObject(new DataObject(DataFormats.UnicodeText, sText ?? String.Empty), true);
                return true;
            }
            catch (Exception eX)
            {
                // A clipboard failure is reported and becomes a false result instead of an
                // exception.
                FiddlerApplication.ReportException(eX, "Copy to Clipboard Failed");
                return false;
            }
        }

        public static Icon _ToIcon(this Image oImage)
        {
            // The temporary Bitmap is disposed, while the returned Icon wraps the handle that
            // GetHicon made.
            using (Bitmap oBitmap = new Bitmap(oImage))
            {
                return Icon.FromHandle(oBitmap.GetHicon());
            }
        }

        /// <summary>
        /// Starts a program; a failure is told to the user.
        /// </summary>
        public static bool RunExecutable(string sExecute, string sParams)
        {
            try
            {
                // The using disposes only the Process object, and the program is not waited on.
                // Process.Start can give null when no new process is started, and using accepts
                // that.
                using (Process.Start(sExecute, sParams)) { }
                return true;
            }
            catch (Exception eX)
            {
                FiddlerApplication.DoNotifyUser(String.Format("Failed to execute: {0} {1}\n\n{2}", sExecute, sParams, eX.Message), "Failed to start", MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Hands a URL to the desktop; a failure is told to the user.
        /// </summary>
        public static bool LaunchHyperlink(string sURL)
        {
            try
            {
                // The URL is passed to Process.Start as the thing to open, so the desktop picks
                // the handler.
                using (Process.Start(sURL)) { }
                return true;
            }
            catch (Exception eX)
            {
                FiddlerApplication.DoNotifyUser(String.Format("Your web browser could not be started to open:\n{0}\n\n{1}", sURL, eX.Message), "Unable to open link", MessageBoxIcon.Warning);
                return false;
            }
        }

        /// <summary>
        /// Opens the URL in the given browser; "%U" in the arguments stands for the URL, else it is appended.
        /// </summary>
        public static bool LaunchBrowser(string sExec, string sParams, string sURL)
        {
            sParams = sParams ?? String.Empty;
            // "%U" is replaced with the bare URL, while an appended URL is quoted. For example,
            // "-new %U" becomes "-new " plus the URL, and an empty sParams becomes just the quoted
            // URL once the leading space is trimmed.
            sParams = sParams.Contains("%U") ? sParams.Replace("%U", sURL) : (sParams + " \"" + sURL + "\"").Trim();
            return RunExecutable(sExec, sParams);
        }

        /// <summary>
        /// Shows the desktop's "Open with" chooser for a file.
        /// </summary>
        public static bool DoOpenFileWith(string sFilename)
        {
            // rundll32 runs the shell's OpenAs_RunDLL entry, with the file name appended after a
            // space.
            return RunExecutable("rundll32.exe", "shell32.dll,OpenAs_RunDLL " + sFilename);
        }

        public static bool HasHeaders(ClientChatter oCC)
        {
            return oCC != null && oCC.headers != null;
        }

        #endregion

        #region Session archives

        /// <summary>
        /// Reads the sessions of a .saz archive through FiddlerApplication.oSAZProvider; null when it
        /// cannot be read, or when it is password-protected and oPasswordCallback gives no password that opens
        /// it. A session one of whose files does not parse is passed over (logged). The sessions are not
        /// recorded (FiddlerApplication.AddSessions does that).
        /// </summary>
        public static Session[] ReadSessionArchive(string sFilename, GetPasswordDelegate oPasswordCallback = null)
        {
            ISAZReader oReader = null;
            try
            {
                oReader = FiddlerApplication.oSAZProvider.LoadSAZ(sFilename);
                // Only readers that also implement ISAZReader2 get the callback; others are opened
                // without one.
                if (oReader is ISAZReader2)
                {
                    ((ISAZReader2)oReader).PasswordCallback = oPasswordCallback;
                }
                List<Session> listSessions = new List<Session>();
                foreach (string sRequestFile in oReader.GetRequestFileList())
                {
                    // Each request entry name is taken to end in "_c.txt". Dropping those six
                    // characters gives the prefix shared with the response and metadata entries,
                    // such as "raw/01".
                    string sPrefix = sRequestFile.Substring(0, sRequestFile.Length - "_c.txt".Length);
                    try
                    {
                        Session oSession = new Session(oReader.GetFileBytes(sRequestFile), oReader.GetFileBytes(sPrefix + "_s.txt"));
                        byte[] arrMeta = oReader.GetFileBytes(sPrefix + "_m.xml");
                        if (arrMeta != null)
                        {
                            // Metadata is optional; without it the session keeps whatever flags it
                            // was built with.
                            ReadSessionMetadata(oSession, arrMeta);
                        }
                        // Set after the metadata, because ReadSessionMetadata can replace BitFlags
                        // as a whole and would otherwise clear this flag.
                        oSession.SetBitFlag(SessionFlags.LoadedFromSAZ, true);
                        listSessions.Add(oSession);
                    }
                    catch (Exception eX) when (!(eX is UnauthorizedAccessException))
                    {
                        // A bad entry is logged and skipped. An UnauthorizedAccessException is not
                        // caught here, though: it escapes to the outer catch, so the whole read
                        // returns null.
                        FiddlerApplication.Log.LogFormat("Passed over {0} of the archive {1}: {2}", sPrefix, sFilename, eX.Message);
                    }
                }
                return listSessions.ToArray();
            }
            catch (Exception eX)
            {
                FiddlerApplication.Log.LogFormat("Failed to load the archive {0}: {1}", sFilename, eX.Message);
                return null;
            }
            finally
            {
                if (oReader != null)
                {
                    // The reader is closed on every path, failure included, once it exists.
                    oReader.Close();
                }
            }
        }

        private static void ReadSessionMetadata(Session oSession, byte[] arrMeta)
        {
            XmlDocument oDoc = new XmlDocument();
            oDoc.Load(new MemoryStream(arrMeta));
            // GetAttribute gives an empty string when the attribute is absent, so a missing
            // BitFlags leaves the session's flags alone.
            string sBitFlags = oDoc.DocumentElement.GetAttribute("BitFlags");
            if (sBitFlags.Length > 0)
            {
                // Parsed as hex, matching the "x" format that WriteSessionMetadata uses; for
                // example "a1" gives 161.
                oSession.BitFlags = (SessionFlags)Convert.ToInt32(sBitFlags, 16);
            }
            foreach (XmlElement oFlag in oDoc.SelectNodes("/Session/SessionFlags/SessionFlag"))
            {
                // Each SessionFlag element's N and V attributes become a session flag's name and
                // value.
                oSession[oFlag.GetAttribute("N")] = oFlag.GetAttribute("V");
            }
        }

        /// <summary>
        /// Writes the sessions as a .saz archive: raw/NN_c.txt (request), NN_s.txt (response) and
        /// NN_m.xml (flags) for each, through FiddlerApplication.oSAZProvider; encrypted when a password is given.
        /// </summary>
        public static bool WriteSessionArchive(string sFilename, Session[] arrSessions, string sPassword = null)
        {
            try
            {
                ISAZWriter oWriter = FiddlerApplication.oSAZProvider.CreateSAZ(sFilename);
                oWriter.Comment = "Fiddler (v" + Application.ProductVersion + ") Session Archive.";
                oWriter.Password = sPassword;
                // The number width grows with the count so that names sort in order: 5 sessions
                // use "D2" (raw/01 to raw/05), and 150 use "D3" (raw/001 to raw/150).
                string sFormat = "D" + Math.Max(2, arrSessions.Length.ToString().Length);
                for (int i = 0; i < arrSessions.Length; i++)
                {
                    Session oSession = arrSessions[i];
                    string sPrefix = "raw/" + (i + 1).ToString(sFormat);
                    // oSession and sPrefix are declared inside the loop, so each delegate keeps
                    // its own session whenever the writer calls it.
                    oWriter.AddFile(sPrefix + "_c.txt", delegate (Stream oStream)
                    {
                        WriteMessage(oStream, oSession.oRequest.headers.ToByteArray(true, true, true), oSession.requestBodyBytes);
                    });
                    // A session without a response gets no _s.txt entry.
                    if (oSession.bHasResponse)
                    {
                        oWriter.AddFile(sPrefix + "_s.txt", delegate (Stream oStream)
                        {
                            WriteMessage(oStream, oSession.oResponse.headers.ToByteArray(true, true), oSession.responseBodyBytes);
                        });
                    }
                    oWriter.AddFile(sPrefix + "_m.xml", delegate (Stream oStream)
                    {
                        WriteSessionMetadata(oStream, oSession);
                    });
                }
                // The writer's own result is returned; an exception before this point is reported
                // and gives false.
                return oWriter.CompleteArchive();
            }
            catch (Exception eX)
            {
                FiddlerApplication.ReportException(eX, "Failed to save the archive", sFilename);
                return false;
            }
        }

        private static void WriteMessage(Stream oStream, byte[] arrHeaders, byte[] arrBody)
        {
            oStream.Write(arrHeaders, 0, arrHeaders.Length);
            // A null body writes only the headers.
            if (arrBody != null)
            {
                oStream.Write(arrBody, 0, arrBody.Length);
            }
        }

        private static void WriteSessionMetadata(Stream oStream, Session oSession)
        {
            // UTF-8 without a byte order mark. Disposing the XmlWriter flushes it into oStream,
            // and with default settings oStream itself stays open for the caller.
            using (XmlWriter oXML = XmlWriter.Create(oStream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
            {
                oXML.WriteStartElement("Session");
                // SID is written, but ReadSessionMetadata does not read it back.
                oXML.WriteAttributeString("SID", oSession.id.ToString());
                oXML.WriteAttributeString("BitFlags", ((int)oSession.BitFlags).ToString("x"));
                oXML.WriteStartElement("SessionFlags");
                foreach (string sKey in oSession.oFlags.Keys)
                {
                    oXML.WriteStartElement("SessionFlag");
                    oXML.WriteAttributeString("N", sKey);
                    oXML.WriteAttributeString("V", oSession.oFlags[sKey]);
                    oXML.WriteEndElement();
                }
                oXML.WriteEndElement();
                oXML.WriteEndElement();
            }
        }

        #endregion
    }
}
