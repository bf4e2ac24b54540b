// Stand-in for BestHTTP's bundled BouncyCastle certificate type, handed on to the BouncyCastle package.
using global::Org.BouncyCastle.Asn1;
using global::Org.BouncyCastle.Asn1.X509;

namespace BestHTTP.SecureProtocol.Org.BouncyCastle.Asn1.X509
{
    public class X509CertificateStructure : global::Org.BouncyCastle.Asn1.X509.X509CertificateStructure
    {
        public X509CertificateStructure(TbsCertificateStructure tbsCert, AlgorithmIdentifier sigAlgID, DerBitString sig)
            : base(tbsCert, sigAlgID, sig)
        {
        }

        /// <summary>
        /// Reads a certificate from its DER bytes or its ASN.1 form; null stays null.
        /// </summary>
        public static new X509CertificateStructure GetInstance(object obj)
        {
            var cert = global::Org.BouncyCastle.Asn1.X509.X509CertificateStructure.GetInstance(obj);
            return cert == null || cert is X509CertificateStructure ? (X509CertificateStructure)cert
                : new X509CertificateStructure(cert.TbsCertificate, cert.SignatureAlgorithm, cert.Signature);
        }
    }
}
