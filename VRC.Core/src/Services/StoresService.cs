/*
 * Fetches the shelves of one store, asking for hydrated listings and a visibility filter. The
 * filter enum is turned into its wire string through the EnumMember attribute on its declared
 * member. The request callbacks complete a UniTaskCompletionSource whose task is returned at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;

namespace VRC.Core.Services
{
    [PublicAPI]
    public sealed class StoresService : IStoresService
    {
        public UniTask<IReadOnlyList<ApiStoreShelf>> GetStoreShelves(string storeID, ApiStoreShelf.ShelfVisibilityFilter shelfVisibilityFilter = ApiStoreShelf.ShelfVisibilityFilter.Public)
        {
            var tcs = new UniTaskCompletionSource<IReadOnlyList<ApiStoreShelf>>();
            // fetch carries the filter's EnumMember value; it is null if that member has no such
            // attribute.
            var parameters = new Dictionary<string, BestHTTP.JSON.Json.Token>() {
                { "storeId", storeID }, 
                { "fetch", GetEnumMemberValue(shelfVisibilityFilter) }, 
                { "hydrateListings", true }};
            
            var container = new ApiModelListContainer<ApiStoreShelf>
            {
                OnSuccess = c =>
                {
                    if (c is ApiModelListContainer<ApiStoreShelf> models)
                        tcs.TrySetResult(models.ResponseModels);
                    else
                        tcs.TrySetException(new Exception("Response was not a list"));
                },
                OnError = c =>
                {
                    tcs.TrySetException(new Exception(c.Error));
                }
            };
            
            API.SendRequest("economy/store/shelves",
                BestHTTP.HTTPMethods.Get,
                container,
                parameters,
                true,
                true);

            return tcs.Task;
        }

        /// <summary>
        /// Looks up the enum member by its ToString name and returns the Value of its first
        /// EnumMemberAttribute. A value that is not a single named member, such as an undefined
        /// number, gives no member, and indexing [0] then throws.
        /// </summary>
        private string GetEnumMemberValue(Enum enumValue) =>
            (enumValue.GetType().GetMember(enumValue.ToString())[0].GetCustomAttributes(typeof (EnumMemberAttribute), false).FirstOrDefault() as EnumMemberAttribute)?.Value;
    }
}
