// Stand-in for BestHTTP's HTTPManager: only the default certificate check, done by the platform's X509 chain validation.
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using BestHTTP.SecureProtocol.Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Tls;

namespace BestHTTP
{
    public static class HTTPManager
    {
        public static ICertificateVerifyer DefaultCertificateVerifyer { get; } = new PlatformCertificateVerifyer();

        /// <summary>
        /// Accepts a chain when the platform builds it to a trusted root and the leaf names the target host.
        /// </summary>
        sealed class PlatformCertificateVerifyer : ICertificateVerifyer
        {
            public bool IsValid(Uri targetUri, X509CertificateStructure[] certs)
            {
                if (certs == null || certs.Length == 0) return false;
                var chainCerts = certs.Select(c => X509CertificateLoader.LoadCertificate(c.GetEncoded())).ToArray();
                try
                {
                    using var chain = new X509Chain();
                    // As the platform's default HTTPS check: no revocation lookup.
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    chain.ChainPolicy.ExtraStore.AddRange(chainCerts.Skip(1).ToArray());
                    return chain.Build(chainCerts[0]) && chainCerts[0].MatchesHostname(targetUri.Host);
                }
                finally
                {
                    foreach (var cert in chainCerts) cert.Dispose();
                }
            }
        }
    }
}
