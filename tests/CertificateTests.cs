/*
 * Builds certificates in memory and feeds them to the API's certificate verifier, first as a
 * BestHTTP chain through IsValid with a request URI and then as raw DER bytes through
 * ValidateCertificateFromHost. The pinned key is rebuilt from a fixed public point, so only its
 * public half exists here, and each certificate over it is signed by another key. Hosts other than
 * the pinned one are expected to go to the platform's chain check. The second test meets that
 * check by adding a self-made root to the current user's root store and removing it again.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using BestHTTP.SecureProtocol.Org.BouncyCastle.Asn1.X509;
using VRC.Core;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Certificate pinning through the verifier API creates, with certificates made here: the
    /// BestHTTP path (IsValid with the chain) and the Unity path (the web request's handler).
    /// </summary>
    public class CertificateTests
    {
        /// <summary>The public point of the "Cert 2024" pin (P-256, uncompressed).</summary>
        const string PinnedPoint = "7670f97ba832b1f527d313fc5fa85d3aafdb751763b8dc59c782e4aabd1f067b53295cce1a3bd6cbd1611d688a75fbafdb970276b51b3888bd4ad94264bc30f0";

        /// <summary>
        /// Splits the 64-byte uncompressed point into 32-byte X and Y halves; with no private
        /// scalar the key can be a certificate's subject but cannot sign.
        /// </summary>
        static ECDsa PinnedKey()
        {
            var point = Convert.FromHexString(PinnedPoint);
            return ECDsa.Create(new ECParameters { Curve = ECCurve.NamedCurves.nistP256, Q = new ECPoint { X = point[..32], Y = point[32..] } });
        }

        /// <summary>A certificate for the host over the subject's public key, signed by the issuer, else by a throwaway one.</summary>
        static byte[] Certificate(string host, ECDsa subjectKey, X509Certificate2 issuer = null)
        {
            // The host goes into both the CN and a DNS subject alternative name.
            var request = new CertificateRequest("CN=" + host, subjectKey, HashAlgorithmName.SHA256);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName(host);
            request.CertificateExtensions.Add(names.Build());
            DateTimeOffset from = DateTimeOffset.UtcNow.AddDays(-1), to = DateTimeOffset.UtcNow.AddDays(1);
            // With an issuer, its private key signs, so it must hold one; the root made by
            // CreateSelfSigned does.
            if (issuer != null)
            {
                using var signed = request.Create(issuer, from, to, new byte[] { 7 });
                return signed.RawData;
            }
            // Without an issuer, a fresh key signs under "CN=Test Issuer", so the chain ends at an
            // issuer that no store trusts.
            using var issuerKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            using var cert = request.Create(new X500DistinguishedName("CN=Test Issuer"), X509SignatureGenerator.CreateForECDsa(issuerKey), from, to, new byte[] { 7 });
            return cert.RawData;
        }

        static ApiCertificateVerifier Verifier()
        {
            Assert.NotNull(API.BaseUrl);
            return Assert.IsType<ApiCertificateVerifier>(ApiCertificateVerifier.Instance);
        }

        /// <summary>
        /// One DER certificate becomes a one-element chain for a config URL on the given host.
        /// </summary>
        static bool IsValid(string host, byte[] der) =>
            Verifier().IsValid(new Uri("https://" + host + "/api/1/config"), new[] { X509CertificateStructure.GetInstance(der) });

        [Fact]
        public void ServiceHostIsPinnedToItsKeysAndOtherHostsGoToThePlatformCheck()
        {
            using var pinned = PinnedKey();
            using var other = ECDsa.Create(ECCurve.NamedCurves.nistP256);

            Assert.True(IsValid("api.service.example", Certificate("api.service.example", pinned)));
            // Host matching is expected to ignore case and a trailing dot.
            Assert.True(IsValid("API.Service.Example.", Certificate("api.service.example", pinned)));
            Assert.False(IsValid("api.service.example", Certificate("api.service.example", other)));
            // An empty chain is refused for the pinned host.
            Assert.False(Verifier().IsValid(new Uri("https://api.service.example/"), Array.Empty<X509CertificateStructure>()));
            // An untrusted issuer fails the platform's chain check, pinned key or not.
            Assert.False(IsValid("files.example", Certificate("files.example", pinned)));
        }

        [Fact]
        public void OtherHostsPassThePlatformChainCheckOfATrustedRootWithoutARevocationLookup()
        {
            using var rootKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var rootRequest = new CertificateRequest("CN=Test Root", rootKey, HashAlgorithmName.SHA256);
            // Marks the root as a CA with no path length limit, critical, so it may sign the leaf.
            rootRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            // The root is valid a day longer than the leaf, so the leaf's dates fall inside the
            // root's.
            using var root = rootRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(2));
            using var leafKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            // Leaf first, then root.
            var chain = new[] { X509CertificateStructure.GetInstance(Certificate("files.example", leafKey, root)), X509CertificateStructure.GetInstance(root.RawData) };

            // The leaf names no revocation list; the machine trusts the root for the length of the test.
            using var trusted = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            trusted.Open(OpenFlags.ReadWrite);
            // Only the public certificate, reloaded from its raw bytes, goes into the store, so
            // the root's private key is not added to it.
            using var rootPublic = X509CertificateLoader.LoadCertificate(root.RawData);
            trusted.Add(rootPublic);
            try
            {
                Assert.True(Verifier().IsValid(new Uri("https://files.example/a.png"), chain));
                // The same chain fails for another host because the leaf names only files.example.
                Assert.False(Verifier().IsValid(new Uri("https://other.example/a.png"), chain));
            }
            finally
            {
                // In finally so the root leaves the user's store even when an assertion fails.
                trusted.Remove(rootPublic);
            }
        }

        [Fact]
        public void WebRequestHandlerAcceptsOnlyAPinnedKeyAndRefusesWhatItCannotRead()
        {
            using var pinned = PinnedKey();
            using var other = ECDsa.Create(ECCurve.NamedCurves.nistP256);

            // Any host name with the pinned key is expected to pass and an unpinned key to fail
            // even for the pinned host; bytes that are no certificate give false rather than an
            // exception.
            Assert.True(Verifier().ValidateCertificateFromHost(Certificate("files.example", pinned)));
            Assert.False(Verifier().ValidateCertificateFromHost(Certificate("api.service.example", other)));
            Assert.False(Verifier().ValidateCertificateFromHost(new byte[] { 1, 2, 3 }));
        }
    }
}
