/*
 * Asynchronous queries for avatars and avatar styles, returned as UniTasks. The three avatar
 * listings share GetAvatarsResult, where a page of up to number avatars starts at offset and Total
 * is the server's count for the whole query. A caller can page through the results by raising
 * offset by number while comparing against Total.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Token = BestHTTP.JSON.Json.Token;

namespace VRC.Core.Services
{
    public interface IAvatarsService
    {
        /// <summary>
        /// One page of avatars, the total the server reports for the query, and whether the reply
        /// passed validation.
        /// </summary>
        public struct GetAvatarsResult
        {
            /// <summary>
            /// Only the current page; its count can be smaller than Total.
            /// </summary>
            public IReadOnlyList<ApiAvatar> Avatars { get; set; }
            public int Total { get; set; }
            public bool PassedValidation { get; set; }
        }

        /// <summary>
        /// By default this asks for ten avatars from offset 0, with every release status, no sort
        /// heading, descending order and compatible versions only.
        /// </summary>
        UniTask<GetAvatarsResult> GetAvatars(
            bool featured = false,
            ApiContentModel<ApiAvatar>.ReleaseStatus relStatus = ApiContentModel<ApiAvatar>.ReleaseStatus.All,
            string search = null,
            int number = 10,
            int offset = 0,
            ApiContentModel<ApiAvatar>.SortHeading heading = ApiContentModel<ApiAvatar>.SortHeading.None,
            ApiContentModel<ApiAvatar>.SortOrder order = ApiContentModel<ApiAvatar>.SortOrder.Descending,
            string includePlatforms = null,
            string excludePlatforms = null,
            string[] tags = null,
            bool compatibleVersionsOnly = true,
            string user = null,
            string marketplace = null,
            string[] styleIds = null,
            ApiContentModel<ApiAvatar>.PerformanceRank? performanceRankAtLeast = default,
            ApiContentModel<ApiAvatar>.PerformanceRank? performanceRank = default,
            IReadOnlyDictionary<string, Token> baseParameters = null,
            bool metadata = false);

        /// <summary>
        /// Takes the first twelve filters of GetAvatars with the same defaults; it has no
        /// marketplace, style, performance-rank, base-parameter or metadata options.
        /// </summary>
        UniTask<GetAvatarsResult> GetFavoriteAvatars(
            bool featured = false,
            ApiContentModel<ApiAvatar>.ReleaseStatus relStatus = ApiContentModel<ApiAvatar>.ReleaseStatus.All,
            string search = null,
            int number = 10,
            int offset = 0,
            ApiContentModel<ApiAvatar>.SortHeading heading = ApiContentModel<ApiAvatar>.SortHeading.None,
            ApiContentModel<ApiAvatar>.SortOrder order = ApiContentModel<ApiAvatar>.SortOrder.Descending,
            string includePlatforms = null,
            string excludePlatforms = null,
            string[] tags = null,
            bool compatibleVersionsOnly = true,
            string user = null);

        /// <summary>
        /// Takes paging only; the defaults ask for the first ten.
        /// </summary>
        UniTask<GetAvatarsResult> GetLicensedAvatars(int number = 10, int offset = 0);

        /// <summary>
        /// Fetches one style by its id.
        /// </summary>
        UniTask<ApiAvatarStyle> GetStyle(string id);

        /// <summary>
        /// The full list of styles, with no paging arguments.
        /// </summary>
        UniTask<IReadOnlyList<ApiAvatarStyle>> GetStyles();
    }
}
