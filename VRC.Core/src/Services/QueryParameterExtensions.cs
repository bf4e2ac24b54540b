using System.Collections.Generic;
using Token = BestHTTP.JSON.Json.Token;

namespace VRC.Core.Services
{
    public static class QueryParameterExtensions
    {
        /// <summary>
        /// Copies every entry into destination, replacing a value already held under the same key.
        /// </summary>
        public static void CopyQueryParametersTo(this IReadOnlyDictionary<string, Token> source, Dictionary<string, Token> destination)
        {
            foreach (var pair in source)
            {
                destination[pair.Key] = pair.Value;
            }
        }
    }
}
