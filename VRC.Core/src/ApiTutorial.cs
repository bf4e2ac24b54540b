namespace VRC.Core
{
    using System;
    using BestHTTP;

    /// <summary>
    /// Represents a tutorial for a specific user or all users.
    /// </summary>
    public class APITutorial : ApiModel
    {
        /// <summary>
        /// ":id" is replaced with the user id before the request is sent.
        /// </summary>
        private const string WELDARIA_GET_TUTORIAL_ENDPOINT = "users/:id/tutorial";

        #region Properties

        /// <summary>
        /// Whether this specific tutorial is completed or not.
        /// </summary>
        [ApiField(required = false, name = "completed")]
        public bool IsTutorialCompleted { get; set; }

        /// <summary>
        /// Whether the user has completed <b>any</b> tutorial or not.
        /// </summary>
        [ApiField(required = false)]
        public bool CompletedAnyTutorial { get; set; }

        /// <summary>
        /// Unique identifier for a specific tutorial.
        /// </summary>
        [ApiField(required = false)]
        public string TutorialKey { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Loads a tutorial from the server for a specific user.
        /// </summary>
        /// <param name="id">Unique id for the user</param>
        /// <param name="onSuccess">Callback on successfully loading a tutorial data</param>
        /// <param name="onError">Callback on fail to load the tutorial data</param>
        public static void LoadTutorial(string id, Action<APITutorial> onSuccess = null, Action<string> onError = null)
        {
            // The raw response is parsed into an APITutorial only on success. Parsing happens here
            // rather than through a typed container.
            var container = new ApiContainer
                            {
                                OnSuccess = c =>
                                            {
                                                var modelContainer = new ApiModelContainer<APITutorial>();
                                                modelContainer.setFromContainer(c);
                                                modelContainer.ValidModelData();
                                                onSuccess?.Invoke(modelContainer.Model as APITutorial);
                                            },
                                OnError = c => onError?.Invoke(c.Error)
                            };
            // The id is inserted into the path exactly as given.
            API.SendGetRequest(WELDARIA_GET_TUTORIAL_ENDPOINT.Replace(":id", id), container);
        }

        #endregion Methods
    }
}
