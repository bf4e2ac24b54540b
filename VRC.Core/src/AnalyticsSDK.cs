/*
 * Turns SDK editor actions (login changes, avatar and world upload failures, browsing and
 * downloading examples, build-and-test launches, and project publishes) into named analytics
 * events sent through AnalyticsInterface.Send. Each event is a string-keyed dictionary that
 * AddOtherProperties extends with the Unity and SDK versions before it is sent. Every path that
 * sends an event, and the user-change path, calls CheckInit first, which runs Initialize lazily,
 * so callers need no setup step. Shared static state holds the initialized flag, the last reported
 * user id used to skip repeat logins, and a counter and timestamp that rate-limit preview events.
 * Except for login and upload failures, events are dropped when no user is logged in.
 */
using System;
using System.Collections.Generic;
using BestHTTP.JSON;
using UnityEngine;
using VRC.SDKBase;

namespace VRC.Core
{
    /// <summary>
    /// WeldaRia Analytics Module
    /// </summary>
    public class AnalyticsSDK
    {
        /// <summary>
        /// Holds the id last reported by LoggedInUserChanged, with "" meaning no user; because it
        /// starts at "", a first call with a null user counts as unchanged and does nothing at all.
        /// </summary>
        private static string _lastLoggedInUserId = "";

        /// <summary>
        /// Set by Initialize and read by CheckInit so that AnalyticsInterface.Initialize runs at
        /// most once while this static state lives.
        /// </summary>
        private static bool _isInitialized;

        // The API key passed to AnalyticsInterface.Initialize() determines where to send the analytics events.
        public const string API_KEY = "ANALYTICS_API_KEY";
        public const string API_KEY_DEV = "ANALYTICS_API_KEY_DEV";

        // SDK event Names
        private const string EVENT_NAME_LOGIN_SUCCESS = "SDK_LoginSuccess";
        private const string EVENT_NAME_UPDATE_AVATAR_FAILED = "SDK_UpdateAvatarFailed";
        private const string EVENT_NAME_CREATE_AVATAR_FAILED = "SDK_CreateAvatarFailed";
        private const string EVENT_NAME_UPDATE_WORLD_FAILED = "SDK_UpdateWorldFailed";
        private const string EVENT_NAME_CREATE_WORLD_FAILED = "SDK_CreateWorldFailed";
        private const string EVENT_NAME_EXAMPLE_CENTRAL_OPENED = "SDK_ExampleCentralOpened";
        private const string EVENT_NAME_EXAMPLE_DOWNLOADED = "SDK_ExampleDownloaded";
        private const string EVENT_NAME_EXAMPLE_PREVIEWED = "SDK_ExamplePreviewed";
        private const string EVENT_NAME_BUILD_AND_TEST_LAUNCHED = "SDK_BuildAndTestLaunched";
        
        //SDK event args
        private const string EVENT_PROP_USER_ID = "userId";
        private const string EVENT_PROP_SDK_VERSION = "sdkVersion";
        private const string EVENT_PROP_UNITY_VERSION = "unityVersion";
        private const string EVENT_PROP_MODEL_ID = "modelId";
        private const string EVENT_PROP_EXAMPLE_NAME = "exampleName";
        private const string EVENT_PROP_EXAMPLE_VERSION = "exampleVersion";
        private const string EVENT_PROP_TEST_PLATFORM_NAME = "testPlatformName";
        private const string EVENT_PROP_DEVICE = "adbDevice";
        private const string EVENT_PROP_CONTENT_TYPE = "contentType";
        private const string EVENT_PROP_PACKAGES = "packages";
        private const string EVENT_PROP_PACKAGE_ID = "packageId";
        private const string EVENT_PROP_PACKAGE_VERSION = "packageVersion";
        private const string EVENT_PROP_CONTENT_ID = "contentId";
        private const string EVENT_PROP_PROJECT_TYPE = "projectType";

        //SDK event Names related to publish apis
        private const string EVENT_NAME_PROJECT_PUBLISHED = "Project_Publish";

        //SDK example preview limit
        private const int EVENT_LIMIT_EXAMPLE_PREVIEWED = 10;
        /// <summary>
        /// With the event limit above, at most 10 preview events are sent per window; the window
        /// restarts on the first preview call that arrives more than 60 seconds after the last
        /// reset, not on a fixed clock.
        /// </summary>
        private const int TIME_LIMIT_EXAMPLE_PREVIEWED = 60;
        /// <summary>
        /// Shared by all ExamplePreviewed calls; the window start is first set when the static
        /// fields are initialized, not at the first preview.
        /// </summary>
        private static int eventCounterExamplePreviewed = 0;
        private static DateTime lastResetTimeExamplePreviewed = DateTime.Now;
        
        // Mapping type from property to json string type
        // Note: all buckets should be supplied for all enums in case a new one is added to an enum
        private static string GetProjectTypeString(ProjectType projectType)
        {
            // Unknown has no case of its own and, like any value added to the enum later, falls
            // through to the default "unknown".
            switch (projectType)
            {
                case ProjectType.Avatar: return "avatar";
                case ProjectType.World: return "world";
                case ProjectType.Prop: return "prop";
                default: return "unknown";
            }
        }

        /// <summary>
        /// Initialize the AnalyticsSDK.
        /// Must be called before events can be sent.
        /// </summary>
        /// <param name="sdkVersion">The current version of the VRCSDK.</param>
        public static void Initialize(string sdkVersion)
        {
            // Repeated calls return here, which is what lets CheckInit call this freely.
            if (_isInitialized)
            {
                return;
            }

            // Use the analytics wrapper class to initialize analytics using our SDK API key
            AnalyticsInterface.Initialize(API_KEY, true);

            // The flag is set only after AnalyticsInterface.Initialize returns, so if that call
            // throws, the next CheckInit tries again.
            _isInitialized = true;
        }

        /// <summary>
        /// Convenience overload that passes APIUser.CurrentUser as is, so the dedupe and logout
        /// handling below apply to it.
        /// </summary>
        public static void LoggedInUserChanged()
        {
            LoggedInUserChanged(APIUser.CurrentUser);
        }

        public static void LoggedInUserChanged(APIUser user)
        {
            // A null user maps to "", so a logout compares equal both to the initial state and to
            // an earlier logout.
            string newUserId = user != null ? user.id : "";

            // don't resend info if the user remains the same (usually because of the minutely login)
            if (newUserId == _lastLoggedInUserId)
                return;
            // The id is recorded before initialization and sending, so a later call for the same
            // user is skipped even if this one throws.
            _lastLoggedInUserId = newUserId;

            CheckInit();

            if (user != null)
            {
                // Use the analytics wrapper class to send custom events
                AnalyticsInterface.SetUserId(user.id);

                // User properties are reset with null on every change of user id, in both the
                // login and the logout branch.
                AnalyticsInterface.SetUserProperties(null, false);

                AnalyticsInterface.Send(EVENT_NAME_LOGIN_SUCCESS,
                    AddOtherProperties(new Dictionary<string, object>()),
                    eventOptions: AnalyticsEventOptions.MarkOutOfSession);
            }
            else
            {
                // Logging out clears the user id but sends no event.
                AnalyticsInterface.SetUserId(null);
                AnalyticsInterface.SetUserProperties(null, false);
            }
        }

        /// <summary>
        /// Mutates and returns the same dictionary; since Dictionary.Add throws on a duplicate key,
        /// callers must not already supply unityVersion or sdkVersion.
        /// </summary>
        public static Dictionary<string, object> AddOtherProperties(Dictionary<string, object> properties)
        {
            properties.Add(EVENT_PROP_UNITY_VERSION, Application.unityVersion);
            properties.Add(EVENT_PROP_SDK_VERSION, Tools.SdkVersion);
            return properties;
        }

        public static void AvatarUploadFailed(string id, bool isUpdate)
        {
            CheckInit();

            // isUpdate selects the update-failed event name and false selects create-failed; there
            // is no login check, so failures are reported even with no user logged in.
            AnalyticsInterface.Send(isUpdate ? EVENT_NAME_UPDATE_AVATAR_FAILED : EVENT_NAME_CREATE_AVATAR_FAILED,
                AddOtherProperties( new Dictionary<string, object>
                {
                    {EVENT_PROP_MODEL_ID, id},
                }), eventOptions: AnalyticsEventOptions.MarkOutOfSession);
        }

        public static void WorldUploadFailed(string id, bool isUpdate)
        {
            CheckInit();

            // Same pattern as AvatarUploadFailed: the id goes under modelId and isUpdate chooses
            // between the update and create event names.
            AnalyticsInterface.Send(isUpdate ? EVENT_NAME_UPDATE_WORLD_FAILED : EVENT_NAME_CREATE_WORLD_FAILED,
                AddOtherProperties(new Dictionary<string, object>
                {
                    {EVENT_PROP_MODEL_ID, id},
                }), eventOptions: AnalyticsEventOptions.MarkOutOfSession);
        }

        public static void ExampleCentralOpened()
        {
            // Returns before CheckInit, so opening examples while logged out never triggers
            // initialization.
            if (!APIUser.IsLoggedIn)
                return;

            CheckInit();

            AnalyticsInterface.Send(EVENT_NAME_EXAMPLE_CENTRAL_OPENED,
                AddOtherProperties(new Dictionary<string, object>
                {
                    {EVENT_PROP_USER_ID, APIUser.CurrentUser.id},
                }), eventOptions: AnalyticsEventOptions.MarkOutOfSession);
        }

        public static void ExampleDownloaded(string exampleName, string exampleVersion)
        {
            if (!APIUser.IsLoggedIn)
                return;

            CheckInit();

            AnalyticsInterface.Send(EVENT_NAME_EXAMPLE_DOWNLOADED,
                AddOtherProperties(new Dictionary<string, object>
                {
                    {EVENT_PROP_USER_ID, APIUser.CurrentUser.id},
                    {EVENT_PROP_EXAMPLE_NAME, exampleName},
                    {EVENT_PROP_EXAMPLE_VERSION, exampleVersion},
                }), eventOptions: AnalyticsEventOptions.MarkOutOfSession);
        }

        public static void ExamplePreviewed(string exampleName, string exampleVersion)
        {
            if (!APIUser.IsLoggedIn)
                return;

            CheckInit();

            DateTime now = DateTime.Now;
            // Example: after a reset at 0s, previews at 5s through 50s send ten events, one at 55s
            // is dropped, and a call at 61s resets the counter and is sent.
            if ((now - lastResetTimeExamplePreviewed).TotalSeconds > TIME_LIMIT_EXAMPLE_PREVIEWED)
            {
                eventCounterExamplePreviewed = 0;
                lastResetTimeExamplePreviewed = now;
            }

            // The counter rises only when an event is actually sent, so dropped calls neither
            // count nor extend the window.
            if (eventCounterExamplePreviewed < EVENT_LIMIT_EXAMPLE_PREVIEWED)
            {
                eventCounterExamplePreviewed++;
                AnalyticsInterface.Send(EVENT_NAME_EXAMPLE_PREVIEWED,
                    AddOtherProperties(new Dictionary<string, object>
                    {
                        {EVENT_PROP_USER_ID, APIUser.CurrentUser.id},
                        {EVENT_PROP_EXAMPLE_NAME, exampleName},
                        {EVENT_PROP_EXAMPLE_VERSION, exampleVersion},
                    }), eventOptions: AnalyticsEventOptions.MarkOutOfSession);
            }
        }

        /// <summary>
        /// Initializes lazily with Tools.SdkVersion so event methods work whether or not Initialize
        /// was called first.
        /// </summary>
        private static void CheckInit()
        {
            if (!_isInitialized)
            {
                Initialize(Tools.SdkVersion);
            }
        }

        public static void BuildAndTestLaunched(string platformName, string device, string contentType)
        {
            if (!APIUser.IsLoggedIn)
                return;

            CheckInit();

            AnalyticsInterface.Send(EVENT_NAME_BUILD_AND_TEST_LAUNCHED,
                AddOtherProperties(new Dictionary<string, object>
                {
                    {EVENT_PROP_USER_ID, APIUser.CurrentUser.id},
                    {EVENT_PROP_TEST_PLATFORM_NAME, platformName},
                    {EVENT_PROP_DEVICE, device},
                    {EVENT_PROP_CONTENT_TYPE, contentType},
                }), eventOptions: AnalyticsEventOptions.MarkOutOfSession);
        }

        /// <summary>
        /// One package entry in a publish event; ToJObject builds a JSON object whose keys,
        /// packageId and packageVersion, are paired with the two values by array position.
        /// </summary>
        [Serializable]
        internal struct PackageEntry
        {
            public string packageId { get; set; }
            public string packageVersion { get; set; }

            public Json.JObject ToJObject()
            {
                return new Json.JObject(
                   new string[] { EVENT_PROP_PACKAGE_ID, EVENT_PROP_PACKAGE_VERSION },
                   new Json.Token[] { (Json.Token)this.packageId, (Json.Token)this.packageVersion }
                );
            }
        }

        /// <summary>
        /// Converted to the projectType event string by GetProjectTypeString.
        /// </summary>
        internal enum ProjectType
        {
            Unknown, Avatar, World, Prop
        }

        internal static void ProjectPublished(PackageEntry[] packages, string contentId, ProjectType projectType)
        {
            string projectTypeString = GetProjectTypeString(projectType);

            if (!APIUser.IsLoggedIn)
                return;
            CheckInit();

            // packages must be non-null; an empty array yields an empty packages list, and each
            // entry becomes a JObject so the list is sent as JSON objects.
            var jsonArray = new Json.JObject[packages.Length]; 
            for (int i = 0; i < packages.Length; i++)
            {
                jsonArray[i] = packages[i].ToJObject();
            }

            // Unlike the other events, this one is sent with AnalyticsEventOptions.None rather
            // than MarkOutOfSession.
            AnalyticsInterface.Send(EVENT_NAME_PROJECT_PUBLISHED,
                AddOtherProperties(new Dictionary<string, object>
                {
                    {EVENT_PROP_USER_ID, APIUser.CurrentUser.id},
                    {EVENT_PROP_CONTENT_ID, contentId},
                    { EVENT_PROP_PROJECT_TYPE, projectTypeString },
                    {EVENT_PROP_PACKAGES, jsonArray},
                }), eventOptions: AnalyticsEventOptions.None);
        }
    }
}
