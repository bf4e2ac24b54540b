using BestHTTP;
using BestHTTP.JSON;
using System;
using System.Collections.Generic;
using static BestHTTP.JSON.Json;

namespace VRC.Core
{
    /// <summary>
    /// A basic container that will read a list from the response.
    /// </summary>
    public class ApiListContainer : ApiContainer
    {
        /// <summary>
        /// Left at 0 when the reply is a bare array or has no numeric totalCount.
        /// </summary>
        public int TotalCount { get; protected set; }

        /// <summary>
        /// Read-only and never null; an empty array stands in when Data is not a list.
        /// </summary>
        public IReadOnlyList<object> ResponseList => Data as IReadOnlyList<object> ?? Array.Empty<object>();
        

        /// <summary>
        ///     Makes sure the response decodes to a list, either directly or under "results".
        /// </summary>
        protected override bool Validate(bool success, Func<byte[]> readData, Func<string> readTextData)
        {
            //Only continue if super validation succeeds
            if (!base.Validate(success, readData, readTextData))
            {
                return false;
            }

            //Validate list response
            string text = readTextData();
            Token decoded = Decode(text);
            // Accepts either a paged object holding a "results" array or a bare array.
            if (decoded.Type == TokenType.Object && decoded.Object.TryGetValue("results", out Token value) 
                && value.Type == TokenType.Array)
            {
                Data = value.TryGetArray();
                if (decoded.Object.TryGetValue("totalCount", out Token count)
                    && count.Type == TokenType.Number)
                {
                    // The JSON number is truncated to int.
                    TotalCount = (int)count.Number;
                }
            }
            else if (decoded.Type == TokenType.Array)
            {
                Data = decoded.TryGetArray();
            }
            else
            {
                Error = "Could not decode list from:\n" + text;
                return false;
            }

            // Fails if the decoded array does not come back as a read-only list.
            return Data is IReadOnlyList<object>;
        }
    }
}
