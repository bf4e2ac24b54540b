/*
 * Represents one favorited item of a given content type. contentId maps to the API's favoriteId
 * key, and type is converted to and from its API string in ReadField and WriteField. Deleting it
 * also removes it from the locally held list that contains it; that list is looked up before the
 * request is sent.
 */
using System;
using System.Collections.Generic;
using static BestHTTP.JSON.Json;

namespace VRC.Core
{
    public class FavoriteModel : ApiModel
    {
        /// <summary>
        /// Base type of content
        /// </summary>
        [ApiField]
        public FavoriteType type { get; internal set; }

        /// <summary>
        /// The ID of the content
        /// </summary>
        [ApiField(name = "favoriteId")]
        public string contentId { get; internal set; }

        [ApiField]
        internal List<string> tags { get; set; }

        public FavoriteModel()
        {
            Endpoint = "favorites";
        }

        protected override bool ReadField(string fieldName, out Token data)
        {
            if (fieldName == "type")
            {
                data = type.ToApiString();
                return true;
            }
            else
            {
                return base.ReadField(fieldName, out data);
            }
        }

        protected override bool WriteField(string fieldName, Token data)
        {
            if (fieldName == "type")
            {
                type = ((string)data).ToFavoriteType();
                return true;
            }
            else
            {
                return base.WriteField(fieldName, data);
            }
        }

        public override void Delete(Action<ApiContainer> onSuccess = null, Action<ApiContainer> onFailure = null, Dictionary<string, Token> requestParams = null)
        {
            // The list is found before the request so the success callback can drop this item from
            // it. If the lookup yields null, only the server delete takes place.
            var list = API.Favorites.FindListContainingFavoriteId(type, id);

            base.Delete(c =>
            {
                list?.RemoveFavorite(this);
                onSuccess?.Invoke(c);
            }, onFailure, requestParams);
        }
    }
}
