using BestHTTP;
using BestHTTP.SecureProtocol.Org.BouncyCastle.Asn1.X509;
using System;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Networking;
using Org.BouncyCastle.Crypto.Tls;

namespace VRC.Core
{
    //
    // A CertificateHandler responsible for verifying the client received certificate chain
    // When Unity processes a request received via person-in-the-middle for certificate verification with
    // the remote target host, it invokes `ValidateCertificate(byte[])` - this instance - with a byte array of the X509 certificate
    //
    // When BestHTTP/2 processes a certificate verification with person-in-the-middle for the remote host, it invokes the ICertificateVerifyer
    // to verify whether the certificate chain received from the remote host is trustworthy.
    //
    public class ApiCertificateVerifier : CertificateHandler, ICertificateVerifyer
    {
        /// <summary>
        /// Stays null until Initialize runs. A second Initialize replaces the first instance.
        /// </summary>
        static ApiCertificateVerifier _instance = null;
        internal static ApiCertificateVerifier Instance => _instance;
        /// <summary>
        /// A server key is accepted if it contains any one entry. Case is ignored, and both
        /// elliptic-curve and RSA keys are listed.
        /// </summary>
        static readonly string[] publicKeys = new[]
        {
            // NOTE: This does not verify our cert chain is trustworthy via certificate authority, only that the public keys match.
             "044d0360d0b065174c56fb4bed5a62e9791f46e75c6f40fb90938f12dd011aa1b64f163c19b841f6a86be67ab9a2a06198d85a4cca6b5d262ab9ac9d32e3ac1bcd", // Cert 2021
             "047670f97ba832b1f527d313fc5fa85d3aafdb751763b8dc59c782e4aabd1f067b53295cce1a3bd6cbd1611d688a75fbafdb970276b51b3888bd4ad94264bc30f0", // Cert 2024
             "043a15bf5a11231602145730728f7431a16f33b881849494e437c09e2067580b1d8c81eb91d99bd277fd1f2e55ad3b2d39f6e7504f0b7269814f3746dffa26af06", // Cloudflare cert
             "00d767e02f1c8fe3e04429b06675584230fd1894005077bab8696b6b4fb42e440f1a5455d15af198f4863c13eadc7cf2c0142677448e58e6d465fc4154d55ae0a84d6fdf449f4e9fa8843c4d61f0b371ef08bc65d5a997eb02986a51a48d2e32be4ae40b8d5e8820cb177ddee49ae41a89cf898621757679689192dcf7fbacf7c9047c993d60d3c61cb6ddbbf0f8bb23ae16075d4091093e55e1af7edf485ef974bc3314c8a80e31acf77de8e36383076900e27de480da524139856bd2234455705b55a2a79bc39dac9aa59ea5909bc46b98cbf855c1445a61003c8a04067400c6316af9e3400417d7d55b4a24167f34974640bf33a0a5b0506464fde52841b70b", // Cert 2021 (RSA backup)
        };

        ApiCertificateVerifier()
        {
        }

        internal static void Initialize()
        {
            _instance = new ApiCertificateVerifier();
        }

        public static bool TestPublicKey(string serverCertSubjectPubKeyString)
        {
            foreach (string publicKey in publicKeys)
            {
                // This is a substring test, not equality: the server's key string only has to
                // contain a pinned entry. Blank entries are skipped.
                if (!String.IsNullOrWhiteSpace(publicKey) && serverCertSubjectPubKeyString.IndexOf(publicKey, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        /// <param name="targetUri">Target Host URI</param>
        /// <param name="certs">Certificate Chain passed from the remote host</param>
        /// <returns>True if certificates are acceptable</returns>
        public bool IsValid(Uri targetUri, X509CertificateStructure[] certs)
        {
            // The host is normalized first, so "API.SERVICE.EXAMPLE." still matches the suffix. A
            // bare "service.example" lacks the leading dot and goes to the default verifier.
            var requestHost = targetUri.Host.ToLower().TrimEnd('.');
            if (!requestHost.EndsWith(".service.example"))
            {
                // This is a request going to a non-VRC host
                // we don't want to boot out just because the cert didn't match
                return HTTPManager.DefaultCertificateVerifyer.IsValid(targetUri, certs);
            }

            string serverCertSubjectPubKeyString = "?";
            // An empty chain is rejected. The log then shows "?" because no key could be read.
            if (certs.Length == 0)
            {
                Debug.LogError($"[{nameof(ApiCertificateVerifier)}] Untrusted server certificate subject public key {serverCertSubjectPubKeyString}");
                return false;
            }
            // Only the leaf certificate is checked. The rest of the chain is ignored.
            serverCertSubjectPubKeyString = certs[0].SubjectPublicKeyInfo.PublicKeyData.GetString();
            if (TestPublicKey(serverCertSubjectPubKeyString))
            {
                return true;
            }

            Debug.LogError($"[{nameof(ApiCertificateVerifier)}] Untrusted server certificate subject public key {serverCertSubjectPubKeyString}");
            return false;
        }

        /// <summary>
        /// Unity path. Unlike IsValid there is no host check, so pinning applies to every request
        /// using this handler. Data that cannot be parsed is rejected.
        /// </summary>
        protected override bool ValidateCertificate(byte[] certificateData)
        {
            string serverCertSubjectPubKeyString = "?";
            try
            {
                var cert = new X509Certificate2(certificateData);
                serverCertSubjectPubKeyString = cert.GetPublicKeyString();
            }
            catch (Exception ex)
            {
                Debug.LogError($"[{nameof(ApiCertificateVerifier)}] Failed verification of server certificate subject public key {serverCertSubjectPubKeyString}: {ex.Message}");
                return false;
            }

            if (TestPublicKey(serverCertSubjectPubKeyString))
            {
                return true;
            }

            Debug.LogError($"[{nameof(ApiCertificateVerifier)}] Untrusted server certificate subject public key {serverCertSubjectPubKeyString}");
            return false;
        }
    }
}
