/*
 * Models an HTTP header block as an ordered list of name/value items. The abstract base provides
 * case-insensitive lookup, replacement, removal, deep copying, CRLF serialization and the shared
 * parser SplitBlock. The request and response subclasses add their first-line fields, and their
 * Parse methods call SplitBlock, which fills the items and returns the first line's tokens for
 * them to check. Clone copies the fields and then every item, and ToByteArray encodes ToString as
 * UTF-8.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Fiddler
{
    /// <summary>
    /// One header line: a name and its value.
    /// </summary>
    public class HTTPHeaderItem : ICloneable
    {
        public string Name;

        public string Value;

        public HTTPHeaderItem(string sName, string sValue)
        {
            Name = sName;
            // Value is never null; Name is kept exactly as given, including its casing.
            Value = sValue ?? String.Empty;
        }

        public object Clone()
        {
            // Both fields are immutable strings, so a shallow copy is independent of the original.
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return Name + ": " + Value;
        }
    }

    /// <summary>
    /// The header lines shared by requests and responses; names compare ordinal, ignoring case,
    /// and a name may repeat (Set-Cookie).
    /// </summary>
    public abstract class HTTPHeaders : IEnumerable<HTTPHeaderItem>
    {
        /// <summary>
        /// Kept in arrival order and written out in that order; duplicates are kept as separate
        /// items.
        /// </summary>
        protected List<HTTPHeaderItem> storage = new List<HTTPHeaderItem>();

        public string HTTPVersion = "HTTP/1.1";

        /// <summary>
        /// The value of the first header of that name; an empty string when it is absent. Setting
        /// null removes the header, setting a value replaces every header of that name.
        /// </summary>
        public string this[string sHeaderName]
        {
            get
            {
                // Returns the first match in list order, e.g. the first of two Set-Cookie headers.
                HTTPHeaderItem oItem = storage.Find(h => h.Name.OICEquals(sHeaderName));
                return (oItem == null) ? String.Empty : oItem.Value;
            }
            set
            {
                if (value == null)
                {
                    Remove(sHeaderName);
                    return;
                }
                // Example: with "Set-Cookie: a" and "Set-Cookie: b", setting ["set-cookie"] = "c"
                // changes the first item to "c" while keeping its position and its original name
                // casing, and the second item is removed.
                HTTPHeaderItem oItem = storage.Find(h => h.Name.OICEquals(sHeaderName));
                if (oItem == null)
                {
                    Add(sHeaderName, value);
                    return;
                }
                oItem.Value = value;
                storage.RemoveAll(h => h != oItem && h.Name.OICEquals(sHeaderName));
            }
        }

        /// <summary>
        /// Counts items, so a repeated name counts once per line.
        /// </summary>
        public int Count()
        {
            return storage.Count;
        }

        /// <summary>
        /// Always appends, even when the name exists; use the indexer to replace.
        /// </summary>
        public HTTPHeaderItem Add(string sHeaderName, string sValue)
        {
            HTTPHeaderItem oItem = new HTTPHeaderItem(sHeaderName, sValue);
            storage.Add(oItem);
            return oItem;
        }

        public bool Exists(string sHeaderName)
        {
            return storage.Exists(h => h.Name.OICEquals(sHeaderName));
        }

        public bool ExistsAndEquals(string sHeaderName, string sHeaderValue)
        {
            // The value is trimmed and compared whole, ignoring case.
            return storage.Exists(h => h.Name.OICEquals(sHeaderName) && h.Value.Trim().OICEquals(sHeaderValue));
        }

        /// <summary>
        /// True when a header of that name holds the token, e.g. "chunked" in "gzip, chunked".
        /// </summary>
        public bool ExistsAndContains(string sHeaderName, string sHeaderValue)
        {
            // One matching header of that name is enough, even when others of that name do not
            // match.
            return storage.Exists(h => h.Name.OICEquals(sHeaderName) && h.Value.OICContains(sHeaderValue));
        }

        public void Remove(string sHeaderName)
        {
            // Removes every header of that name; an absent name is a no-op.
            storage.RemoveAll(h => h.Name.OICEquals(sHeaderName));
        }

        public void RemoveRange(params string[] arrToRemove)
        {
            foreach (string sName in arrToRemove)
            {
                Remove(sName);
            }
        }

        public IEnumerator<HTTPHeaderItem> GetEnumerator()
        {
            // Enumerates the live list, so adding or removing headers during a foreach makes
            // List<T>'s enumerator throw InvalidOperationException.
            return storage.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return storage.GetEnumerator();
        }

        protected void CopyItemsTo(HTTPHeaders oTarget)
        {
            oTarget.HTTPVersion = HTTPVersion;
            // Needed after MemberwiseClone, which leaves the clone sharing this list; each item is
            // also cloned so edits to the clone's values do not reach the original.
            oTarget.storage = storage.ConvertAll(h => (HTTPHeaderItem)h.Clone());
        }

        protected void AppendItems(StringBuilder sb)
        {
            foreach (HTTPHeaderItem oItem in storage)
            {
                // Each line ends in CRLF; the blank line that ends a block is left to the callers.
                sb.Append(oItem.Name).Append(": ").Append(oItem.Value).Append("\r\n");
            }
        }

        /// <summary>
        /// Splits a header block into its first line and its header items; a line that has no
        /// colon makes the block malformed. Folded lines continue the previous value.
        /// </summary>
        protected static string[] SplitBlock(string sHeaders, HTTPHeaders oTarget)
        {
            if (String.IsNullOrEmpty(sHeaders))
            {
                throw new InvalidDataException("The header block is empty.");
            }
            // Normalizes line endings and drops trailing newlines. For example, "GET /
            // HTTP/1.1\r\nHost: a\r\n\r\n" becomes ["GET / HTTP/1.1", "Host: a"].
            string[] arrLines = sHeaders.Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
            for (int i = 1; i < arrLines.Length; i++)
            {
                string sLine = arrLines[i];
                // A folded line needs a previous item to extend; for example, "X: a" followed by
                // "\t b" gives X the value "a b". Without a previous item it falls through to the
                // colon check.
                if (sLine.Length > 0 && (sLine[0] == ' ' || sLine[0] == '\t') && oTarget.storage.Count > 0)
                {
                    HTTPHeaderItem oLast = oTarget.storage[oTarget.storage.Count - 1];
                    oLast.Value += " " + sLine.Trim();
                    continue;
                }
                int ixColon = sLine.IndexOf(':');
                // Below 1 rejects both a missing colon (-1) and an empty name (0). A blank line
                // inside the block also throws here.
                if (ixColon < 1)
                {
                    throw new InvalidDataException(String.Format("Malformed header line {0}: '{1}'", i, sLine));
                }
                // Only the first colon splits, so "Host: example.com:8080" gives the value
                // "example.com:8080".
                oTarget.Add(sLine.Substring(0, ixColon).Trim(), sLine.Substring(ixColon + 1).Trim());
            }
            // At most three tokens, so a reason phrase with spaces stays whole; "HTTP/1.1 404 Not
            // Found" gives ["HTTP/1.1", "404", "Not Found"].
            return arrLines[0].Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    public class HTTPRequestHeaders : HTTPHeaders, ICloneable
    {
        public string HTTPMethod = "GET";

        /// <summary>
        /// The path and query; for CONNECT the host:port.
        /// </summary>
        public string RequestPath = "/";

        /// <summary>
        /// "http" or "https"; taken from an absolute request URI when one is parsed.
        /// </summary>
        public string UriScheme = "http";

        public HTTPRequestHeaders()
        {
        }

        public HTTPRequestHeaders(string sMethod, string sURL) : this()
        {
            HTTPMethod = sMethod;
            AssignRequestURI(sURL);
        }

        /// <summary>
        /// Takes an absolute URL apart into scheme, Host header and path; keeps a relative one.
        /// </summary>
        public void AssignRequestURI(string sURL)
        {
            int ixScheme = sURL.IndexOf("://", StringComparison.Ordinal);
            // A CONNECT target such as "host:443" is kept whole even if it contains "://".
            if (ixScheme > 0 && !HTTPMethod.OICEquals("CONNECT"))
            {
                UriScheme = sURL.Substring(0, ixScheme).ToLowerInvariant();
                int ixPath = sURL.IndexOf('/', ixScheme + 3);
                this["Host"] = (ixPath < 0) ? sURL.Substring(ixScheme + 3) : sURL.Substring(ixScheme + 3, ixPath - ixScheme - 3);
                RequestPath = (ixPath < 0) ? "/" : sURL.Substring(ixPath);
                return;
            }
            // Relative paths are stored as given, and UriScheme keeps its previous value.
            RequestPath = sURL;
        }

        /// <summary>
        /// Parses a request line and its headers (without the body). Throws InvalidDataException
        /// when the block is malformed.
        /// </summary>
        public static HTTPRequestHeaders Parse(string sHeaders)
        {
            HTTPRequestHeaders oHeaders = new HTTPRequestHeaders();
            string[] arrFirst = SplitBlock(sHeaders, oHeaders);
            // Needs exactly three tokens, the third starting with "HTTP/"; a bare "GET /" throws.
            if (arrFirst.Length != 3 || !arrFirst[2].StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Malformed request line: '" + String.Join(" ", arrFirst) + "'");
            }
            oHeaders.HTTPMethod = arrFirst[0].ToUpperInvariant();
            oHeaders.HTTPVersion = arrFirst[2].Trim().ToUpperInvariant();
            // Runs after the method is set, so CONNECT is recognized; an absolute URI here
            // overwrites the Host header read from the block.
            oHeaders.AssignRequestURI(arrFirst[1]);
            return oHeaders;
        }

        public object Clone()
        {
            // Copies the scalar fields; storage is then replaced with a deep copy.
            HTTPRequestHeaders oClone = (HTTPRequestHeaders)MemberwiseClone();
            CopyItemsTo(oClone);
            return oClone;
        }

        public override string ToString()
        {
            return ToString(true, false, false);
        }

        public string ToString(bool prependVerbLine, bool appendEmptyLine, bool includeProtocolAndHostInPath)
        {
            StringBuilder sb = new StringBuilder();
            if (prependVerbLine)
            {
                string sPath = RequestPath;
                if (includeProtocolAndHostInPath && !HTTPMethod.OICEquals("CONNECT") && sPath.StartsWith("/"))
                {
                    sPath = UriScheme + "://" + this["Host"] + sPath;
                }
                sb.Append(HTTPMethod).Append(' ').Append(sPath).Append(' ').Append(HTTPVersion).Append("\r\n");
            }
            AppendItems(sb);
            if (appendEmptyLine)
            {
                sb.Append("\r\n");
            }
            return sb.ToString();
        }

        public byte[] ToByteArray(bool prependVerbLine, bool appendEmptyLine, bool includeProtocolAndHostInPath)
        {
            // Non-ASCII characters become multi-byte UTF-8 sequences.
            return Encoding.UTF8.GetBytes(ToString(prependVerbLine, appendEmptyLine, includeProtocolAndHostInPath));
        }
    }

    public class HTTPResponseHeaders : HTTPHeaders, ICloneable
    {
        public int HTTPResponseCode = 200;

        public string StatusDescription = "OK";

        public HTTPResponseHeaders()
        {
        }

        public HTTPResponseHeaders(int iCode, string sDescription) : this()
        {
            HTTPResponseCode = iCode;
            StatusDescription = sDescription;
        }

        /// <summary>
        /// The code and the description, e.g. "200 OK".
        /// </summary>
        public string HTTPResponseStatus
        {
            get
            {
                // Trim drops the trailing space when the description is empty, giving e.g. "204".
                return (HTTPResponseCode + " " + StatusDescription).Trim();
            }
        }

        /// <summary>
        /// Parses a status line and its headers (without the body). Throws InvalidDataException
        /// when the block is malformed.
        /// </summary>
        public static HTTPResponseHeaders Parse(string sHeaders)
        {
            HTTPResponseHeaders oHeaders = new HTTPResponseHeaders();
            string[] arrFirst = SplitBlock(sHeaders, oHeaders);
            int iCode;
            // Needs at least two tokens, the first starting with "HTTP/" and the second an
            // integer; "HTTP/1.1 OK" throws.
            if (arrFirst.Length < 2 || !arrFirst[0].StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase) || !int.TryParse(arrFirst[1], out iCode))
            {
                throw new InvalidDataException("Malformed status line: '" + String.Join(" ", arrFirst) + "'");
            }
            oHeaders.HTTPVersion = arrFirst[0].ToUpperInvariant();
            oHeaders.HTTPResponseCode = iCode;
            // A status line without a reason phrase leaves the description empty.
            oHeaders.StatusDescription = (arrFirst.Length > 2) ? arrFirst[2].Trim() : String.Empty;
            return oHeaders;
        }

        public object Clone()
        {
            // The same deep copy as the request clone: scalar fields first, then the items.
            HTTPResponseHeaders oClone = (HTTPResponseHeaders)MemberwiseClone();
            CopyItemsTo(oClone);
            return oClone;
        }

        public override string ToString()
        {
            return ToString(true, false);
        }

        public string ToString(bool prependStatusLine, bool appendEmptyLine)
        {
            StringBuilder sb = new StringBuilder();
            if (prependStatusLine)
            {
                // For example, "HTTP/1.1 404 Not Found\r\n".
                sb.Append(HTTPVersion).Append(' ').Append(HTTPResponseStatus).Append("\r\n");
            }
            AppendItems(sb);
            if (appendEmptyLine)
            {
                sb.Append("\r\n");
            }
            return sb.ToString();
        }

        public byte[] ToByteArray(bool prependStatusLine, bool appendEmptyLine)
        {
            return Encoding.UTF8.GetBytes(ToString(prependStatusLine, appendEmptyLine));
        }
    }
}
