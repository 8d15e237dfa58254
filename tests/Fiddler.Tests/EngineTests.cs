/*
 * Unit checks of the Fiddler engine with no proxy running. Sessions are built directly from raw
 * request and response text, then written to and read back from a session archive, decoded, and
 * asked for redirect targets. Headers are parsed and serialized on their own, and preferences are
 * stored in a file under a temporary user-data folder. Temporary names come from Guid, and tests
 * that create files delete them in finally.
 */
using System;
using System.IO;
using System.Text;
using Fiddler;
using Xunit;

namespace Fiddler.Tests
{
    public class EngineTests
    {
        private static Session MakeSession(string sRequest, string sResponse)
        {
            // A null response gives a session with no response bytes, which is how the POST in the
            // archive test is built.
            return new Session(Encoding.UTF8.GetBytes(sRequest), sResponse == null ? null : Encoding.UTF8.GetBytes(sResponse));
        }

        private static string TempFile(string sExt)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + sExt);
        }

        [Fact]
        public void SessionArchiveWrittenAndReadBackGivesTheSameSessions()
        {
            // The GET carries a UI comment, a custom flag and a bit flag so the archive can be
            // checked for all three; the POST is saved with no response.
            Session oGet = MakeSession("GET http://example.test:8080/a?b=1 HTTP/1.1\r\nHost: example.test:8080\r\nAccept: */*\r\n\r\n",
                "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: 5\r\n\r\nhello");
            oGet["ui-comments"] = "first";
            oGet.oFlags["X-Unlocked"] = "true";
            oGet.SetBitFlag(SessionFlags.CompareCompleted, true);
            Session oPost = MakeSession("POST http://example.test/form HTTP/1.1\r\nHost: example.test\r\nContent-Length: 3\r\n\r\nx=1", null);
            string sFile = TempFile(".saz");
            try
            {
                Assert.True(Utilities.WriteSessionArchive(sFile, new[] { oGet, oPost }));
                Session[] arrRead = Utilities.ReadSessionArchive(sFile);

                Assert.Equal(2, arrRead.Length);
                Assert.Equal("http://example.test:8080/a?b=1", arrRead[0].fullUrl);
                Assert.Equal("*/*", arrRead[0].oRequest["Accept"]);
                Assert.Equal(200, arrRead[0].responseCode);
                Assert.Equal("text/plain", arrRead[0].oResponse.MIMEType);
                Assert.Equal("hello", Encoding.UTF8.GetString(arrRead[0].responseBodyBytes));
                // The value set through the session indexer comes back in oFlags, and the one set
                // in oFlags comes back through the indexer under a lowercase name, so both views
                // reach the same flags and match names without regard to case.
                Assert.Equal("first", arrRead[0].oFlags["ui-comments"]);
                Assert.Equal("true", arrRead[0]["x-unlocked"]);
                // Reading adds LoadedFromSAZ alongside the CompareCompleted bit that was saved.
                Assert.True(arrRead[0].isFlagSet(SessionFlags.CompareCompleted | SessionFlags.LoadedFromSAZ));
                Assert.Equal("POST", arrRead[1].RequestMethod);
                Assert.Equal("x=1", Encoding.UTF8.GetString(arrRead[1].requestBodyBytes));
                // A session saved without a response reads back with none, in the Aborted state.
                Assert.False(arrRead[1].bHasResponse);
                Assert.Equal(SessionStates.Aborted, arrRead[1].state);

                // Text that is not a zip archive makes the reader return null rather than throw.
                File.WriteAllText(sFile, "not a zip");
                Assert.Null(Utilities.ReadSessionArchive(sFile));
            }
            finally
            {
                File.Delete(sFile);
            }
        }

        [Fact]
        public void HeadersParseAndSerializeRoundTrip()
        {
            // Parsing upper-cases the lowercase method and takes the path from the absolute URL. A
            // repeated header gives its first value through the indexer, and a missing one gives
            // an empty string rather than null.
            HTTPRequestHeaders oReq = HTTPRequestHeaders.Parse("get http://example.test/p?q HTTP/1.1\r\nHost: example.test\r\nCookie: a=1\r\nCookie: b=2\r\n");
            Assert.Equal("GET", oReq.HTTPMethod);
            Assert.Equal("/p?q", oReq.RequestPath);
            Assert.Equal("a=1", oReq["cookie"]);
            Assert.Equal("", oReq["Missing"]);
            // With these arguments, serializing gives back the request line with its full URL,
            // every header in order including both Cookie lines, and the blank line that ends the
            // head.
            Assert.Equal("GET http://example.test/p?q HTTP/1.1\r\nHost: example.test\r\nCookie: a=1\r\nCookie: b=2\r\n\r\n",
                Encoding.UTF8.GetString(oReq.ToByteArray(true, true, true)));

            HTTPRequestHeaders oClone = (HTTPRequestHeaders)oReq.Clone();
            // RemoveRange on the clone removes both Cookie lines and Host, leaving the count at 0,
            // while the original keeps its headers; ExistsAndEquals compares the value without
            // regard to case.
            oClone.RemoveRange("Cookie", "Host");
            Assert.Equal(0, oClone.Count());
            Assert.True(oReq.ExistsAndEquals("cookie", "A=1"));

            HTTPResponseHeaders oResp = HTTPResponseHeaders.Parse("HTTP/1.1 404 Not Found\r\nServer: test\r\n\r\n");
            Assert.Equal(404, oResp.HTTPResponseCode);
            Assert.Equal("HTTP/1.1 404 Not Found\r\nServer: test\r\n\r\n", Encoding.UTF8.GetString(oResp.ToByteArray(true, true)));

            // Parse throws InvalidDataException on a header line with no colon, a request line
            // with no version, and a status line with no numeric code.
            Assert.Throws<InvalidDataException>(() => HTTPRequestHeaders.Parse("GET / HTTP/1.1\r\nNoColonHere\r\n"));
            Assert.Throws<InvalidDataException>(() => HTTPRequestHeaders.Parse("GET /\r\n"));
            Assert.Throws<InvalidDataException>(() => HTTPResponseHeaders.Parse("HTTP/1.1 OK\r\n"));
        }

        [Fact]
        public void PreferencesArePersistedAndReadBack()
        {
            // FIDDLER_USERDATA points at a fresh folder so CONFIG.GetPath puts the prefs file
            // there; the old value is put back in finally.
            string sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string sOld = Environment.GetEnvironmentVariable("FIDDLER_USERDATA");
            Environment.SetEnvironmentVariable("FIDDLER_USERDATA", sFolder);
            try
            {
                string sFile = CONFIG.GetPath("Prefs");
                Assert.StartsWith(sFolder + Path.DirectorySeparatorChar, sFile);

                Preferences oPrefs = new Preferences(sFile);
                oPrefs.SetBoolPref("fiddler.ui.rules.hideimages", prefValue: true);
                oPrefs.SetInt32Pref("fiddler.proxy.port", 9999);
                oPrefs.SetStringPref("fiddler.test.text", "a <b> & \"c\"");
                oPrefs.SetStringPref("fiddler.test.gone", "x");
                // Setting a pref to null through the indexer removes it, so a later read falls
                // back to the default.
                oPrefs["fiddler.test.gone"] = null;

                // A second Preferences on the same file must already see every value, with names
                // matched without regard to case and the quote, angle and ampersand characters
                // intact.
                Preferences oRead = new Preferences(sFile);
                Assert.True(oRead.GetBoolPref("FIDDLER.UI.RULES.HIDEIMAGES", false));
                Assert.Equal(9999, oRead.GetInt32Pref("fiddler.proxy.port", 8888));
                Assert.Equal("a <b> & \"c\"", oRead.GetStringPref("fiddler.test.text", null));
                Assert.Equal("default", oRead.GetStringPref("fiddler.test.gone", "default"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("FIDDLER_USERDATA", sOld);
                if (Directory.Exists(sFolder)) Directory.Delete(sFolder, true);
            }
        }

        [Fact]
        public void DecodeResponseRemovesChunkingAndGzip()
        {
            byte[] arrGzip = Utilities.GzipCompress(Encoding.UTF8.GetBytes("hello, decoded world"));
            MemoryStream oChunked = new MemoryStream();
            // The gzip body is split into two chunks, the first with an extension the decoder must
            // skip. Sizes are written in hex, so a 40-byte body would give the heads "14;ext=1"
            // and "14".
            int iHalf = arrGzip.Length / 2;
            byte[] arrHead = Encoding.ASCII.GetBytes(iHalf.ToString("x") + ";ext=1\r\n");
            oChunked.Write(arrHead, 0, arrHead.Length);
            oChunked.Write(arrGzip, 0, iHalf);
            byte[] arrMid = Encoding.ASCII.GetBytes("\r\n" + (arrGzip.Length - iHalf).ToString("x") + "\r\n");
            oChunked.Write(arrMid, 0, arrMid.Length);
            oChunked.Write(arrGzip, iHalf, arrGzip.Length - iHalf);
            // A zero-size chunk followed by an empty line ends the chunked body.
            byte[] arrTail = Encoding.ASCII.GetBytes("\r\n0\r\n\r\n");
            oChunked.Write(arrTail, 0, arrTail.Length);

            Session oSession = MakeSession("GET http://example.test/ HTTP/1.1\r\nHost: example.test\r\n\r\n",
                "HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\nContent-Encoding: gzip\r\n\r\n");
            oSession.responseBodyBytes = oChunked.ToArray();
            // Decoding removes both encodings, drops both headers, and sets Content-Length to the
            // 20 bytes of the plain text.
            Assert.True(oSession.utilDecodeResponse());
            Assert.Equal("hello, decoded world", Encoding.UTF8.GetString(oSession.responseBodyBytes));
            Assert.False(oSession.oResponse.headers.Exists("Transfer-Encoding") || oSession.oResponse.headers.Exists("Content-Encoding"));
            Assert.Equal("20", oSession.oResponse["Content-Length"]);

            Session oBad = MakeSession("GET http://example.test/ HTTP/1.1\r\nHost: example.test\r\n\r\n",
                "HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n");
            // "zz" is not a hex size, so decoding returns false and the Transfer-Encoding header
            // stays in place.
            oBad.responseBodyBytes = Encoding.ASCII.GetBytes("zz\r\nabc");
            Assert.False(oBad.utilDecodeResponse());
            Assert.Equal("chunked", oBad.oResponse["Transfer-Encoding"]);
        }

        [Fact]
        public void RedirectTargetIsResolvedAgainstTheRequestUrl()
        {
            Session oRedirect = MakeSession("GET http://example.test/dir/page HTTP/1.1\r\nHost: example.test\r\n\r\n",
                "HTTP/1.1 302 Found\r\nLocation: ../next?x=1\r\n\r\n");
            // "../next" is resolved from /dir/page: it goes up from /dir/ to the root, giving
            // /next?x=1 on the same host. A Location on a 200 response gives null.
            Assert.Equal("http://example.test/next?x=1", oRedirect.GetRedirectTargetURL());
            Session oOk = MakeSession("GET http://example.test/ HTTP/1.1\r\nHost: example.test\r\n\r\n",
                "HTTP/1.1 200 OK\r\nLocation: /elsewhere\r\n\r\n");
            Assert.Null(oOk.GetRedirectTargetURL());
        }
    }
}
