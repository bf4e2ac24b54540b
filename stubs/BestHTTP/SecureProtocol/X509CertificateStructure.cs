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
    }
}
