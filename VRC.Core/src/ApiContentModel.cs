namespace VRC.Core
{
    /// <summary>
    /// Base of the content models (avatars, worlds): the filters their list queries take and the
    /// range of content versions this client can load.
    /// </summary>
    public abstract class ApiContentModel<T> : ApiModel where T : ApiModel
    {
        /// <summary>
        /// Sent as the lower-cased name, so All is "all".
        /// </summary>
        public enum ReleaseStatus
        {
            All
        }

        /// <summary>
        /// None must stay the zero value: it means no sort key is sent.
        /// </summary>
        public enum SortHeading
        {
            None,
            ListingDate
        }

        public enum SortOrder
        {
            Ascending,
            Descending
        }

        /// <summary>
        /// Sent as the member name, without lower-casing.
        /// </summary>
        public enum PerformanceRank
        {
            None
        }

        /// <summary>
        /// The newest content this client loads: the running engine's version and asset API
        /// version 1.
        /// </summary>
        public static readonly AssetVersion VERSION = new AssetVersion(1);

        /// <summary>
        /// The oldest content this client loads.
        /// </summary>
        public static readonly AssetVersion MIN_LOADABLE_VERSION = new AssetVersion("2019.4.0f1", 1);

        protected ApiContentModel(string endpoint) : base(endpoint)
        {
        }
    }
}
