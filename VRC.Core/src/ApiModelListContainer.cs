using BestHTTP;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VRC.Core
{
    /// <summary>
    /// A list container that will automatically create and fill objects of its generic type from the each object of a list of objects.
    /// </summary>
    public class ApiModelListContainer<T> : ApiListContainer
        where T : ApiModel, new()
    {
        /// <summary>
        /// The final list of models after the response has been authenticated against the object model.
        /// </summary>
        public IReadOnlyList<T> ResponseModels { get; private set; }

        /// <summary>
        /// Starts empty so ResponseModels is never null before or after a failed parse.
        /// </summary>
        public ApiModelListContainer()
        {
            this.ResponseModels = Array.Empty<T>();
        }
        /// <summary>
        /// Runs after the list is decoded; a single malformed item fails the whole response.
        /// </summary>
        protected override bool Validate(bool success, Func<byte[]> readData, Func<string> readTextData)
        {
            //Only continue if super validation succeeds
            if (!base.Validate(success, readData, readTextData))
            {
                return false;
            }

            //Check for any missing properties based on the list of properties from the T object
            ResponseModels = API.ConvertJsonListToModelList<T>(ResponseList, out bool listMalformed);

            // A malformed list fails the request even if some items converted.
            return ResponseModels != null && !listMalformed;
        }
    }
}
