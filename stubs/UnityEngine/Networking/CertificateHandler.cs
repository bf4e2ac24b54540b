// Part of the Unity engine stand-in (stubs/UnityEngine): the server-certificate check a web request hands a certificate to.
namespace UnityEngine.Networking
{
    public class CertificateHandler
    {
        /// <summary>Rejects every certificate unless a subclass decides otherwise.</summary>
        protected virtual bool ValidateCertificate(byte[] certificateData)
        {
            return false;
        }

        /// <summary>
        /// The host's entry point: the web request that owns this handler calls it with the server certificate
        /// (DER bytes) and trusts the connection only if it returns true.
        /// </summary>
        public bool ValidateCertificateFromHost(byte[] certificateData)
        {
            return ValidateCertificate(certificateData);
        }
    }
}
