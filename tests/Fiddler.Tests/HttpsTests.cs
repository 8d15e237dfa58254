/*
 * Starts a proxy and sends CONNECT requests through it to a TLS origin on loopback three times:
 * with HTTPS decryption on and a trusted origin, with decryption on and an untrusted origin, and
 * with decryption off. The constructor starts a fresh Proxy for each test, and Dispose turns the
 * decryption pref back off, because that pref lives in the shared FiddlerApplication.Prefs. Each
 * test checks which certificate the client saw and which sessions were recorded, found through
 * Loopback.WaitForSession.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Xunit;

namespace Fiddler.Tests
{
    /// <summary>
    /// CONNECT through the proxy to an HTTPS origin server on loopback, with decryption on and off.
    /// </summary>
    public class HttpsTests : IDisposable
    {
        /// <summary>
        /// Lazy builds and trusts the origin certificate only once, so cert-sync adds one trusted
        /// certificate however many tests use it.
        /// </summary>
        private static readonly Lazy<X509Certificate2> oTrustedOrigin = new Lazy<X509Certificate2>(() => MakeOriginCert(true));

        /// <summary>What the HTTPS origin answers.</summary>
        private const string sSecret = "HTTP/1.1 200 OK\r\nContent-Length: 6\r\nConnection: close\r\n\r\nsecret";

        private readonly Proxy oProxy;

        public HttpsTests()
        {
            // TestStores.Use must run before any certificate work so the certificate stores and
            // the user folder point at the test-only folder.
            TestStores.Use();
            CONFIG.QuietMode = true;
            oProxy = new Proxy();
            Assert.True(oProxy.Start(0));
        }

        public void Dispose()
        {
            // The pref is reset here because the blind-tunnel test never sets it and relies on it
            // being off.
            FiddlerApplication.Prefs.SetBoolPref(Proxy.sDecryptHTTPSPref, false);
            oProxy.Dispose();
        }

        /// <summary>
        /// A self-signed certificate for 127.0.0.1; a trusted one goes into the test user's Root store with
        /// Mono's own tool, cert-sync (X509Store.Add misses the store Mono's TLS reads).
        /// </summary>
        private static X509Certificate2 MakeOriginCert(bool bTrusted)
        {
            SecureRandom oRandom = new SecureRandom();
            RsaKeyPairGenerator oKeyGen = new RsaKeyPairGenerator();
            oKeyGen.Init(new KeyGenerationParameters(oRandom, 2048));
            AsymmetricCipherKeyPair oKeys = oKeyGen.GenerateKeyPair();
            // The random organization name gives each certificate a distinct subject, which lets
            // the blind-tunnel test recognise the origin's own certificate by Subject.
            X509Name oName = new X509Name("CN=127.0.0.1, O=Origin " + Guid.NewGuid().ToString("N"));
            Org.BouncyCastle.X509.X509V3CertificateGenerator oGen = new Org.BouncyCastle.X509.X509V3CertificateGenerator();
            oGen.SetSerialNumber(BigInteger.ProbablePrime(64, oRandom));
            oGen.SetSubjectDN(oName);
            oGen.SetIssuerDN(oName);
            oGen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            oGen.SetNotAfter(DateTime.UtcNow.AddDays(1));
            oGen.SetPublicKey(oKeys.Public);
            oGen.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new GeneralName(GeneralName.IPAddress, "127.0.0.1")));
            Org.BouncyCastle.X509.X509Certificate oCert = oGen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", oKeys.Private, oRandom));
            if (bTrusted)
            {
                string sPem = Path.Combine(TestStores.Use(), "origin.pem");
                // cert-sync reads the certificate as PEM, which is the base64 DER between the
                // certificate armour lines; a nonzero exit fails the test.
                File.WriteAllText(sPem, "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(oCert.GetEncoded()) + "\n-----END CERTIFICATE-----\n");
                Process oSync = Process.Start(new ProcessStartInfo("cert-sync", "--quiet --user \"" + sPem + "\"") { UseShellExecute = false });
                oSync.WaitForExit();
                Assert.Equal(0, oSync.ExitCode);
            }
            // Key and certificate are packed into an in-memory PKCS#12 with an empty password so
            // X509Certificate2 loads them with the private key, which AuthenticateAsServer needs.
            Pkcs12Store oStore = new Pkcs12StoreBuilder().Build();
            oStore.SetKeyEntry("origin", new AsymmetricKeyEntry(oKeys.Private), new[] { new X509CertificateEntry(oCert) });
            MemoryStream oPfx = new MemoryStream();
            oStore.Save(oPfx, new char[0], oRandom);
            return new X509Certificate2(oPfx.ToArray(), String.Empty, X509KeyStorageFlags.Exportable);
        }

        private static string ReadHead(Stream oStream)
        {
            string sHead = "";
            // Reads one byte at a time up to the blank line so nothing past the head is consumed,
            // leaving the TLS handshake bytes on the stream for SslStream.
            for (int iByte; !sHead.EndsWith("\r\n\r\n") && (iByte = oStream.ReadByte()) >= 0;) sHead += (char)iByte;
            return sHead;
        }

        /// <summary>A client: CONNECT, TLS (any certificate accepted; the one seen is kept), one GET.</summary>
        private string GetThroughTunnel(string sHost, out X509Certificate oSeen)
        {
            using (TcpClient oClient = new TcpClient("127.0.0.1", oProxy.ListenPort))
            {
                byte[] arrConnect = Encoding.ASCII.GetBytes("CONNECT " + sHost + " HTTP/1.1\r\nHost: " + sHost + "\r\n\r\n");
                oClient.GetStream().Write(arrConnect, 0, arrConnect.Length);
                // The proxy must answer the CONNECT with this status before the handshake can
                // start.
                Assert.StartsWith("HTTP/1.1 200 Connection Established", ReadHead(oClient.GetStream()));
                X509Certificate oCert = null;
                // The callback keeps a copy of the raw certificate for checks after the handshake,
                // and returning true accepts the proxy's generated certificate as well as the
                // untrusted one.
                SslStream oTls = new SslStream(oClient.GetStream(), false, (o, c, ch, e) => { oCert = new X509Certificate(c.GetRawCertData()); return true; });
                oTls.AuthenticateAsClient("127.0.0.1");
                oSeen = oCert;
                byte[] arrGet = Encoding.ASCII.GetBytes("GET /data?q=1 HTTP/1.1\r\nHost: " + sHost + "\r\nConnection: close\r\n\r\n");
                oTls.Write(arrGet, 0, arrGet.Length);
                // Connection: close lets ReadToEnd finish once the answer is complete and the
                // stream closes.
                return new StreamReader(oTls).ReadToEnd();
            }
        }

        [Fact]
        public void DecryptedRequestIsRecordedAsAnHttpsSession()
        {
            FiddlerApplication.Prefs.SetBoolPref(Proxy.sDecryptHTTPSPref, true);
            // StartOrigin returns its port, which becomes part of the host:port used in the
            // CONNECT line and in the recorded session URLs.
            string sHost = "127.0.0.1:" + Loopback.StartOrigin(sReq => sSecret, null, oTrustedOrigin.Value);
            X509Certificate oSeen;
            Assert.EndsWith("\r\n\r\nsecret", GetThroughTunnel(sHost, out oSeen));

            // With decryption on, the client sees a certificate issued by the proxy's root, not
            // the origin's. Two sessions are recorded: the tunnel under host:port, marked
            // decrypting and not blind, and the inner GET under its https URL.
            Assert.Equal(CertMaker.GetRootCertificate().Subject, oSeen.Issuer);
            Session oTunnel = Loopback.WaitForSession(s => s.fullUrl == sHost, SessionStates.Done);
            Assert.True(oTunnel.isFlagSet(SessionFlags.IsDecryptingTunnel) && !oTunnel.isFlagSet(SessionFlags.IsBlindTunnel));
            Session oS = Loopback.WaitForSession(s => s.fullUrl == "https://" + sHost + "/data?q=1", SessionStates.Done);
            Assert.Equal(200, oS.responseCode);
            Assert.Equal("secret", Encoding.ASCII.GetString(oS.responseBodyBytes));
        }

        [Fact]
        public void UntrustedServerCertificateFailsTheDecryptedSession()
        {
            FiddlerApplication.Prefs.SetBoolPref(Proxy.sDecryptHTTPSPref, true);
            // A freshly made certificate that was never trusted makes the proxy's handshake with
            // the origin fail, so the client gets a 502, and the inner session ends Aborted with a
            // body naming the HTTPS handshake.
            string sHost = "127.0.0.1:" + Loopback.StartOrigin(sReq => sSecret, null, MakeOriginCert(false));
            X509Certificate oSeen;
            Assert.StartsWith("HTTP/1.1 502", GetThroughTunnel(sHost, out oSeen));

            Session oS = Loopback.WaitForSession(s => s.fullUrl == "https://" + sHost + "/data?q=1", SessionStates.Aborted);
            Assert.Contains("HTTPS handshake", Encoding.UTF8.GetString(oS.responseBodyBytes));
        }

        [Fact]
        public void WithDecryptionOffTheTunnelStaysBlind()
        {
            // With the pref left off, the tunnel is blind: the client sees the origin's own
            // certificate, the tunnel session is flagged blind, and no https session for that host
            // is recorded.
            string sHost = "127.0.0.1:" + Loopback.StartOrigin(sReq => sSecret, null, oTrustedOrigin.Value);
            X509Certificate oSeen;
            Assert.EndsWith("\r\n\r\nsecret", GetThroughTunnel(sHost, out oSeen));

            Assert.Equal(oTrustedOrigin.Value.Subject, oSeen.Subject);
            Assert.True(Loopback.WaitForSession(s => s.fullUrl == sHost, SessionStates.Done).isFlagSet(SessionFlags.IsBlindTunnel));
            Assert.DoesNotContain(FiddlerApplication.GetAllSessions(), s => s.fullUrl.StartsWith("https://" + sHost));
        }
    }
}
