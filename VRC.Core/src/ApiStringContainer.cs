using System;
using BestHTTP;

namespace VRC.Core
{
    /// <summary>
    /// A basic container that will automatically cast the response to a string.
    /// </summary>
    public class ApiStringContainer : ApiContainer
    {
        /// <summary>
        /// Null when Data is not a string.
        /// </summary>
        public string ResponseString => Data as string;

        protected override bool Validate(bool success, Func<byte[]> readData, Func<string> readTextData)
        {
            if (!base.Validate(success, readData, readTextData)) return false;
            // The raw body text is stored without JSON decoding.
            Data = readTextData();
            if (!(Data is string))
            {
                Error = "Could not decode string.";
                return false;
            }
            return true;
        }
    }
}
