/*
 * Makes and caches the certificates used for HTTPS decryption. The root is a self-signed RSA-2048
 * CA valid for ten years, saved as a PFX with an empty password and loaded lazily from the user
 * folder. FindCert then issues one-year server certificates signed by the root key, caches them by
 * host name ignoring case, and gives all of them one shared key pair. A single lock guards the
 * root, the host key pair and the cache. trustRootCert asks the user first, and the store checks
 * match the root by thumbprint.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

namespace Fiddler
{
    /// <summary>
    /// Makes the root certificate of HTTPS decryption (kept as a PFX in the user's folder), trusts it
    /// in the current user's Root store on the user's say, and signs a certificate for each host.
    /// </summary>
    public static class CertMaker
    {
        /// <summary>
        /// The root's subject CN, and the issuer CN written into every host certificate, so the two
        /// names must stay equal for a chain to form.
        /// </summary>
        private const string RootName = "DO_NOT_TRUST_ProxyRoot";

        /// <summary>
        /// Guards oRootCert, oHostKeys and dictHostCerts; C# locks are reentrant, so createRootCert
        /// and FindCert can call GetRootCertificate while holding it.
        /// </summary>
        private static readonly object oLock = new object();

        private static readonly Dictionary<string, X509Certificate2> dictHostCerts = new Dictionary<string, X509Certificate2>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// One generator serves key generation, serial numbers, signatures and PKCS#12 saving.
        /// </summary>
        private static readonly SecureRandom oRandom = new SecureRandom();

        private static X509Certificate2 oRootCert;

        /// <summary>
        /// Generated on the first FindCert and reused for every host, so each new host costs a
        /// signature rather than a 2048-bit key generation.
        /// </summary>
        private static AsymmetricCipherKeyPair oHostKeys;

        private static string RootFile
        {
            get { return Path.Combine(CONFIG.GetPath("Root"), "RootCertificate.pfx"); }
        }

        /// <summary>
        /// Only loads an existing PFX; it never creates one.
        /// </summary>
        public static bool rootCertExists()
        {
            return GetRootCertificate() != null;
        }

        public static X509Certificate2 GetRootCertificate()
        {
            lock (oLock)
            {
                // Loaded once; the empty password matches the empty one MakePfx saves with, and
                // Exportable lets FindCert take the private key out for signing.
                if (oRootCert == null && File.Exists(RootFile))
                {
                    oRootCert = new X509Certificate2(RootFile, string.Empty, X509KeyStorageFlags.Exportable);
                }
                return oRootCert;
            }
        }

        public static bool createRootCert()
        {
            lock (oLock)
            {
                // An existing root, cached or on disk, is kept, so the PFX file is never
                // overwritten here.
                if (GetRootCertificate() != null)
                {
                    return true;
                }
                AsymmetricCipherKeyPair oKeys = NewKeys();
                // Self-signed: the same pair is subject key and signing key, a null issuer makes
                // the issuer name equal the subject, and a null host name makes it a CA.
                byte[] arrPfx = MakePfx(RootName, null, oKeys, null, oKeys.Private);
                // The user folder may not exist yet on first run.
                Directory.CreateDirectory(Path.GetDirectoryName(RootFile));
                File.WriteAllBytes(RootFile, arrPfx);
                oRootCert = new X509Certificate2(arrPfx, string.Empty, X509KeyStorageFlags.Exportable);
                dictHostCerts.Clear();
                return true;
            }
        }

        public static bool rootCertIsTrusted()
        {
            return IsInRootStore(StoreLocation.CurrentUser);
        }

        public static bool rootCertIsMachineTrusted()
        {
            return IsInRootStore(StoreLocation.LocalMachine);
        }

        /// <summary>
        /// Asks the user, then adds the root certificate (without its key) to the current user's Root store.
        /// </summary>
        public static bool trustRootCert()
        {
            // Creates the root if needed, so there is always a certificate to add.
            if (!createRootCert())
            {
                return false;
            }
            // Any answer but Yes leaves the store untouched and returns false.
            if (DialogResult.Yes != MessageBox.Show("Trust the root certificate \"" + RootName + "\" for HTTPS decryption?\n\nOnly trust it on a machine you test on.",
                "TRUST ROOT CERTIFICATE", MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
            {
                return false;
            }
            X509Store oStore = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            oStore.Open(OpenFlags.ReadWrite);
            // RawData holds only the DER certificate, so the private key does not go into the
            // store.
            oStore.Add(new X509Certificate2(oRootCert.RawData));
            oStore.Close();
            return true;
        }

        /// <summary>
        /// The certificate for sHostname, signed by the root certificate (made on first use).
        /// </summary>
        public static X509Certificate2 FindCert(string sHostname)
        {
            lock (oLock)
            {
                X509Certificate2 oCert;
                if (dictHostCerts.TryGetValue(sHostname, out oCert))
                {
                    return oCert;
                }
                // Ensures oRootCert is set before its key is read below.
                createRootCert();
                if (oHostKeys == null)
                {
                    oHostKeys = NewKeys();
                }
                // Converts the .NET private key into a BouncyCastle parameter for signing.
                AsymmetricKeyParameter oRootKey = DotNetUtilities.GetKeyPair(oRootCert.PrivateKey).Private;
                oCert = new X509Certificate2(MakePfx(sHostname, sHostname, oHostKeys, RootName, oRootKey), string.Empty, X509KeyStorageFlags.Exportable);
                dictHostCerts[sHostname] = oCert;
                return oCert;
            }
        }

        /// <summary>
        /// False when no root exists; this check never creates one.
        /// </summary>
        private static bool IsInRootStore(StoreLocation oLocation)
        {
            X509Certificate2 oRoot = GetRootCertificate();
            if (oRoot == null)
            {
                return false;
            }
            X509Store oStore = new X509Store(StoreName.Root, oLocation);
            oStore.Open(OpenFlags.ReadOnly);
            // validOnly is false, so a match counts even if its chain does not validate.
            bool bFound = oStore.Certificates.Find(X509FindType.FindByThumbprint, oRoot.Thumbprint, false).Count > 0;
            oStore.Close();
            return bFound;
        }

        private static AsymmetricCipherKeyPair NewKeys()
        {
            RsaKeyPairGenerator oGenerator = new RsaKeyPairGenerator();
            oGenerator.Init(new KeyGenerationParameters(oRandom, 2048));
            return oGenerator.GenerateKeyPair();
        }

        // A certificate as PFX bytes: a CA when sHostname is null, else a server certificate for that host.
        private static byte[] MakePfx(string sSubject, string sHostname, AsymmetricCipherKeyPair oKeys, string sIssuer, AsymmetricKeyParameter oSigningKey)
        {
            Org.BouncyCastle.X509.X509V3CertificateGenerator oGen = new Org.BouncyCastle.X509.X509V3CertificateGenerator();
            // A random 64-bit probable prime, so the serial is positive and differs between
            // certificates.
            oGen.SetSerialNumber(BigInteger.ProbablePrime(64, oRandom));
            oGen.SetSubjectDN(new X509Name("CN=" + sSubject + ", O=DO_NOT_TRUST"));
            oGen.SetIssuerDN(new X509Name("CN=" + (sIssuer ?? sSubject) + ", O=DO_NOT_TRUST"));
            // Backdated two days so a client whose clock runs behind still treats it as valid.
            oGen.SetNotBefore(DateTime.UtcNow.AddDays(-2));
            oGen.SetNotAfter(DateTime.UtcNow.AddYears(sHostname == null ? 10 : 1));
            oGen.SetPublicKey(oKeys.Public);
            // Critical basic constraints; the CA flag is true only for the root.
            oGen.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(sHostname == null));
            if (sHostname != null)
            {
                IPAddress oIP;
                oGen.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(
                    new GeneralName(IPAddress.TryParse(sHostname, out oIP) ? GeneralName.IPAddress : GeneralName.DnsName, sHostname)));
                oGen.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_serverAuth));
            }
            // Signed with oSigningKey: the root's own key for the root, the root key for host
            // certificates.
            Org.BouncyCastle.X509.X509Certificate oCert = oGen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", oSigningKey, oRandom));
            Pkcs12Store oStore = new Pkcs12StoreBuilder().Build();
            // The entry holds the subject's private key and a one-certificate chain under the
            // subject as alias.
            oStore.SetKeyEntry(sSubject, new AsymmetricKeyEntry(oKeys.Private), new[] { new X509CertificateEntry(oCert) });
            using (MemoryStream oStream = new MemoryStream())
            {
                // An empty password, matching the string.Empty used when loading.
                oStore.Save(oStream, new char[0], oRandom);
                return oStream.ToArray();
            }
        }
    }
}
