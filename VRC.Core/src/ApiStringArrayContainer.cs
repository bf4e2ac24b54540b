/*
 * Decodes the response as a JSON array and copies each element's StringInstance, in order, into a
 * string array exposed through responseArray. The base validation must pass first.
 */
using BestHTTP;
using BestHTTP.JSON;
using System;
using System.Collections.Generic;
using System.Linq;
using static BestHTTP.JSON.Json;

namespace VRC.Core
{
    /// <summary>
    /// A basic container that will automatically cast the response to a string array.
    /// </summary>
    public class ApiStringArrayContainer : ApiContainer
    {
        public string[] responseArray => Data as string[];

        protected override bool Validate(bool success, Func<byte[]> readData, Func<string> readTextData)
        {
            if (!base.Validate(success, readData, readTextData)) return false;
            
            var jsonResponse = Decode(readTextData());
            var stringList = new List<string>();
            // The top-level JSON value is read directly as an array.
            foreach(var val in jsonResponse.Array)
            {
                stringList.Add(val.StringInstance);
            }

            // An empty JSON array gives an empty string array, not null.
            Data = stringList.ToArray();
            if (Data == null)
            {
                Error = "Could not decode string array.";
                return false;
            }
            return true;
        }
    }
}
