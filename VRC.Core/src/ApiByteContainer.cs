using System;
using BestHTTP;

namespace VRC.Core
{
    /// <summary>
    /// A basic container that will automatically cast the response to a byte array.
    /// </summary>
    public class ApiByteContainer : ApiContainer
    {
        /// <summary>
        /// Never null; an empty array stands in before Validate succeeds.
        /// </summary>
        public byte[] ResponseBytes => Data as byte[] ?? Array.Empty<byte>();

        protected override bool Validate(bool success, Func<byte[]> readData, Func<string> readTextData)
        {
            if (!base.Validate(success, readData, readTextData)) return false;
            // Keeps the raw body bytes without decoding them as text.
            Data = readData();
            if (!(Data is byte[]))
            {
                Error = "Could not decode byte array.";
                return false;
            }
            return true;
        }
    }
}
