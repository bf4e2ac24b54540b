using System;
using System.Linq;
using BestHTTP;

namespace VRC.Core
{
    /// <summary>
    /// A dictionary response container that will try to automatically convert the response dictionary into a custom object.
    /// </summary>
    public class ApiModelContainer<T> : ApiDictContainer
        where T : ApiModel, new()
    {
        /// <summary>
        ///     Creates an ApiModelContainer for the given target type.
        /// </summary>
        public ApiModelContainer(T target) : base(target.RequiredProperties.ToArray())
        {
            // Required properties come from the target, so a missing field fails before the model
            // is filled.
            Model = target;
        }

        /// <summary>
        ///     Creates an ApiModelContainer, with the target type determined later based on the response from a request.
        ///     You should generally use the constructor that takes in a target.
        /// </summary>
        public ApiModelContainer() : this(new T())
        {
        }

        /// <summary>
        ///     This will mark the container as an error if the data could not be converted properly. Only call this after the response data has been parsed into a <see cref="ApiModelContainer{T}.Model"/>
        /// </summary>
        public bool ValidModelData()
        {
            // Same fill as Validate but without caching; meant for data parsed outside a request.
            try
            {
                if (!Model.SetApiFieldsFromJson(ResponseDictionary, ref responseError))
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Error = $"An exception was caught when filling the model: {e.Message}";
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Attempts to fill the Model with the Response Dictionary if the contained is validated.
        /// </summary>
        protected override bool Validate(bool success, Func<byte[]> readData, Func<string> readTextData)
        {
            // Without a model there is nothing to fill, so the response is rejected.
            if (Model == null)
            {
                return false;
            }

            //Only continue if super validation succeeds
            if (!base.Validate(success, readData, readTextData))
            {
                return false;
            }

            // Fill exceptions become an Error message instead of escaping to the request pipeline.
            try
            {
                if (!Model.SetApiFieldsFromJson(ResponseDictionary, ref responseError))
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Error = $"An exception was caught when filling the model: {e.Message}";
                return false;
            }

            // Only models with an id are cached, keyed by that id.
            if (!String.IsNullOrEmpty(Model.id))
            {
                ApiCache.Save(Model.id, Model);
            }

            return true;
        }
    }
}
