/*
 * Models one world instance, identified by a location string of the form world:instance with
 * optional "~"-separated tags such as private(owner), region(code) or canRequestInvite, and keeps
 * the API and the local cache in step for it. Init splits the location into worldId and
 * instanceId, and ExtractInfoFromLocation turns the tags into access type, region, owner, nonce,
 * group access type and age gate. The same parse runs again after every JSON load, so tag-derived
 * fields follow the location. CreateOrFetchAsyncInternal decides whether to return a cached copy,
 * GET the instance, or POST to create it. Creating POSTs are serialized across all instances by a
 * static lock and spaced a minimum interval apart. The remaining static helpers each send one
 * request for short names, closing, renaming or picking a populated public instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using BestHTTP;
using static BestHTTP.JSON.Json;
using Cysharp.Threading.Tasks;

namespace VRC.Core
{
    public class ApiWorldInstance : ApiModel
    {
        /// <summary>
        /// Cache lifespan returned by GetLifeSpan, so fetched instances are cached for 120 and
        /// FetchInstance asks the GET layer for the same lifespan.
        /// </summary>
        public const float CacheTime = 120f;
        private const int MAX_NAME_LENGTH = 16;
        private string _name;

        /// <summary>
        /// The lock, the in-progress flag and the last start time are static, so the POST throttle
        /// in CreateOrFetchAsyncInternal applies across every ApiWorldInstance, not per object.
        /// </summary>
        private static readonly object _lastPostTimeLock = new();
        private static bool _postInProgress = false;
        private static long? _lastPostTime = null;
        /// <summary>
        /// At least this long must pass between the starts of two creating POSTs, counted in
        /// ApiCache.TimeProvider units.
        /// </summary>
        private const long MinPostIntervalSeconds = 2;
        /// <summary>
        /// A caller waiting for the POST slot gives up with an ApplicationException once this much
        /// TimeProvider time has passed since it began waiting.
        /// </summary>
        private const long MaxPostDelaySeconds = 120;

        /// <summary>
        /// Set only by Init or SetInstanceAccessTypeFromId, and returned by id, so location and id
        /// are one value.
        /// </summary>
        public string location { get; protected set; }

        [ApiField] public string name
        {
            get => _name;
            // Every assignment, including the one in Init, goes through Tools.Truncate with a
            // limit of 16.
            set => _name = Tools.Truncate(value,MAX_NAME_LENGTH);
        }
        [ApiField(isApiWritableOnly = true, required = false)] public string shortName { get; protected set; }
        [ApiField(isApiWritableOnly = true, required = false)] public string secureName { get; protected set; }
        [ApiField(required = false)] public string displayName { get; set; }
        [ApiField] public string worldId { get; set; }
        [ApiField] public string instanceId { get; set; }
        [ApiField(required = false)] public string instanceCode { get; set; }
        [ApiField(required = false, isApiWritableOnly = true)] public ApiWorld world { get; set; }
        [ApiField] public InstanceAccessType type { get; set; }
        [ApiField(required = false)] public string ownerId { get; set; }
        [ApiField(isApiWritableOnly = true, name = "userCount")] public int count { get; set; }
        [ApiField] public int capacity { get; set; }
        [ApiField(required = false)] public int recommendedCapacity { get; set; }
        [ApiField(isApiWritableOnly = true)] public Dictionary<string, int> platforms { get; protected set; }
        [ApiField] public List<string> tags { get; protected set; } = new List<string>();
        [ApiField(required = false)] public string nonce { get; set; }
        [ApiField(required = false)] public string clientVersion { get; protected set; }
        [ApiField(required = false)] public int gameServerVersion { get; protected set; }
        [ApiField(required = false)] public NetworkRegion region { get; set; }
        [ApiField] public bool active { get; protected set; }
        [ApiField(required = false)] public bool queueEnabled { get; set; }
        [ApiField(required = false)] public bool hasCapacityForYou { get; set; }
        [ApiField(required = false)] public int queueSize { get; set; }
        [ApiField(required = false)] public DateTime closedAt { get; set; }
        [ApiField(required = false)] public bool hardClose { get; set; }
        [ApiField(required = false)] public bool ageGate { get; set; }
        [ApiField(required = false)] public Dictionary<string, bool> contentSettings { get; set; }

        /// <summary>
        /// Users with moderation powers never see an instance as closed; for others it is closed
        /// once closedAt is set and the local clock has reached it.
        /// </summary>
        public bool IsClosed
        {
            get
            {
                if (APIUser.CurrentUser.hasModerationPowers)
                    return false;
                return closedAt != default && DateTime.Now >= closedAt;
            }
        }
        
        /// <summary>
        /// Gated only when the instance has ageGate and the current user lacks age verification or
        /// adult status, and the user has no admin_agegate_bypass tag.
        /// </summary>
        public bool IsAgeGated
        {
            get
            {
                if (!ageGate) return false;
                return (!APIUser.CurrentUser.ageVerified || !APIUser.CurrentUser.isAdult) 
                    && !APIUser.CurrentUser.HasTag("admin_agegate_bypass");
            }
        }
        
        [ApiField(required = false)]
        public bool playerPersistenceEnabled { get; set; }
        
        [ApiField(required = false, isApiWritableOnly = true)] 
        public List<APIUser> users { get; internal set; }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the owner sees any type, and everyone else sees
        /// every type except InviteOnly and InvitePlus.
        /// </summary>
        public bool ShouldSeeInstanceByType
        {
            get
            {
                return ownerId == APIUser.CurrentUser.id 
                       || type != InstanceAccessType.InviteOnly && type != InstanceAccessType.InvitePlus;
            }
        }

        [ApiField(required = false)] public List<string> roleIds { get; set; }
        [ApiField(required = false)] public bool roleRestricted { get; set; }
        [ApiField(required = false)] public string groupAccessType { get; set; }
        [ApiField(required = false)]
        public override string id { get => location; set => Init(world, value); }

        public ApiWorldInstance()
        {
            // MakeRequestEndpoint and GetShortName build their paths from this endpoint.
            Endpoint = "instances";
        }
        
        public ApiWorldInstance(ApiWorld _world,string _id):this()
        {
            if (_world == null) throw new ArgumentNullException("_world");
            if (string.IsNullOrWhiteSpace(_id)) throw new ArgumentNullException(nameof(_id));
            if (string.IsNullOrWhiteSpace(_world.id)) throw new ArgumentNullException(nameof(id));
            // Joins the world's id and the given instance ID into a location, e.g. world "w" and
            // id "123~region(eu)" give "w:123~region(eu)".
            Init(_world,_world.id+":"+_id);
        }

        public ApiWorldInstance(string _location) : this()
        {
            Init(null, _location);
        }
        
        /// <summary>
        /// Parses a location into this object's fields and checks it against state the object
        /// already holds, so it serves both first setup and later updates through the id setter or
        /// PostInstanceGuts.
        /// </summary>
        private void Init(ApiWorld _world, string _location)
        {
            if (string.IsNullOrWhiteSpace(_location)) 
                throw new ArgumentNullException(nameof(_location));

            string[] splitLocation = _location.Split(':');

            // Local locations skip all checks and world lookup: "local:x:7" gives instanceId "7",
            // and "local:x" falls back to "1".
            if (_location.StartsWith("local"))
            {
                location = _location;
                instanceId = splitLocation.Length > 2 ? splitLocation[2] : "1";
            }
            else
            {
                if (string.IsNullOrWhiteSpace(splitLocation[0]))
                {
                    throw new ArgumentException("World ID was invalid in: " + _location, "_location");
                }

                // Indexing [1] assumes the location has a ':'; a string without one fails here
                // with an IndexOutOfRangeException rather than the ArgumentException.
                if (string.IsNullOrWhiteSpace(splitLocation[1]))
                {
                    throw new ArgumentException("Instance ID was invalid in: " + _location, "_location");
                }

                // An explicitly passed world must own the location, e.g. world id "w" with
                // location "v:123" throws.
                if (null != _world && _world.id != splitLocation[0])
                {
                    throw new ArgumentException("World ID mismatch: " + _world.id + " != " + splitLocation[0], "_world");
                }

                // Once a world is attached, the root world cannot be changed; the new world id, or
                // the parsed one when none is passed, must match it.
                if (world != null && (_world?.id ?? splitLocation[0]) != world.id) 
                    throw new ArgumentException("Attempted to change root world for an existing instance", "_world");
            
                // instanceId keeps the tags, e.g. "123~private(u1)", so any change in tags also
                // counts as a different instance ID and throws.
                if (instanceId != null && instanceId != splitLocation[1]) 
                    throw new ArgumentException("Attempted to change instance ID for an existing instance", "_location");

                location = _location;
                worldId = splitLocation[0];
                instanceId = splitLocation[1];

                // Inherit the world that was provided, if it exists
                if (_world == null)
                {
                    // With no world passed, a cached ApiWorld for the parsed worldId is attached
                    // if one exists; otherwise world is left unchanged.
                    if (ApiCache.Fetch(worldId, out ApiWorld cachedWorld))
                        world = cachedWorld;
                }
                else
                {
                    world = _world;
                }
            }
        
            // The name is the part before the first tag with angle brackets removed, e.g.
            // instanceId "12<3>~region(eu)" gives "123", then truncated to 16 by the setter.
            name = instanceId.Split('~')[0].Replace("<", "").Replace(">", "");

            SetInstanceAccessTypeFromId();
        }

        public override void Get(Action<ApiContainer> onSuccess = null, Action<ApiContainer> onFailure = null, Dictionary<string, Token> parameters = null, bool disableCache = false, UpdateDelegator.JobPriority priority = UpdateDelegator.JobPriority.Normal)
        {
            // Routes the base Get through the same cache/GET/POST decision as CreateOrFetch, but
            // unlike CreateOrFetch it does not switch to the main thread before invoking the
            // callbacks, and errors arrive only as the exception message.
            WrapDownwardsForEPForceThingsOut().Forget();

            async UniTaskVoid WrapDownwardsForEPForceThingsOut()
            {
                try
                {
                    var model = await CreateOrFetchAsyncInternal(this, priority);
                    onSuccess?.Invoke(new ApiContainer
                    {
                        Model = model
                    });
                }
                catch (Exception e)
                {
                    onFailure?.Invoke(new ApiContainer
                    {
                        Error = e.Message
                    });
                }
            }
        }

        protected override string MakeRequestEndpoint(HTTPMethods method)
        {
            // Uses the full location with tags, e.g. "instances/w:123~region(eu)".
            return Endpoint + "/" + id;
        }

        public void SetInstanceAccessTypeFromId()
        {
            // Tag-derived fields are refreshed only when a tag is present, so values loaded from
            // JSON survive; type is the exception and falls back to Public when no access tag
            // exists.
            if (location == null) location = id;
            if (location == null) return;

            var (parsedType, parsedRegion, parsedGroupAccessType, parsedNonce, parsedOwnerId, parsedAgeGate) = ExtractInfoFromLocation(location);

            type = parsedType ?? InstanceAccessType.Public;
            if (parsedRegion is { } newRegion) region = newRegion;
            if (parsedGroupAccessType is { } newGroupAccessType) groupAccessType = newGroupAccessType;
            if (parsedNonce is { } newNonce) nonce = newNonce;
            if (parsedOwnerId is { } newOwnerId) ownerId = newOwnerId;
            if (parsedAgeGate is { } newAgeGate) ageGate = newAgeGate;
        }

        /// <summary>
        /// Worked example for "w:123~private(u1)~canRequestInvite~region(eu)": the private tag
        /// gives InviteOnly with ownerId "u1", canRequestInvite then upgrades it to InvitePlus, and
        /// region is converted from "eu". Fields whose tag is absent come back null.
        /// </summary>
        public static (InstanceAccessType? accessType, NetworkRegion? region, string groupAccessType, string nonce, string ownerId, bool?
                ageGate)
            ExtractInfoFromLocation(string location)
        {
            NetworkRegion? networkRegion = null;
            string groupAccessType = null;
            string nonce = null;
            string ownerId = null;
            InstanceAccessType? accessType = null;
            bool? ageGate = null;
            // Tags come from the whole location, so the leading "w:123" segment is also listed, as
            // a key with no value that no case below matches.
            var tags = ParseTags(location);
            if (tags != null)
            {
                bool canRequestInvite = false;
                foreach (var tag in tags)
                {
                    // Once InviteOnly has been set, later hidden, friends, private or group tags
                    // no longer replace the access type or owner.
                    if (accessType == InstanceAccessType.Public || accessType.GetValueOrDefault() != InstanceAccessType.InviteOnly)
                    {
                        if (tag.Key == "hidden")
                        {
                            accessType = InstanceAccessType.FriendsOfGuests;
                            ownerId = tag.Value;
                        }
                        else if (tag.Key == "friends")
                        {
                            accessType = InstanceAccessType.FriendsOnly;
                            ownerId = tag.Value;

                        }
                        else if (tag.Key == "private")
                        {
                            accessType = InstanceAccessType.InviteOnly;
                            ownerId = tag.Value;
                        }
                        else if (tag.Key == "group")
                        {
                            accessType = InstanceAccessType.Group;
                            ownerId = tag.Value;
                        }
                    }

                    // These keys are read regardless of the access type; ageGate only ever yields
                    // true, never false.
                    switch (tag.Key)
                    {
                        case "canRequestInvite":
                            canRequestInvite = true;
                            break;
                        case "region":
                            networkRegion = tag.Value.ToNetworkRegion();
                            break;
                        case "ageGate":
                            ageGate = true;
                            break;
                        case "nonce":
                            nonce = tag.Value;
                            break;
                        case "groupAccessType":
                            groupAccessType = tag.Value;
                            break;
                    }
                }

                // Applied after the loop, so canRequestInvite works whether it comes before or
                // after the private tag.
                if (canRequestInvite && accessType == InstanceAccessType.InviteOnly)
                {
                    accessType = InstanceAccessType.InvitePlus;
                }
            }

            return (accessType, networkRegion, groupAccessType, nonce, ownerId, ageGate);
        }

        /// <summary>
        /// Builds the create body from the current fields; SendPostInstance then overrides
        /// playerPersistenceEnabled, adds id and merges extra parameters.
        /// </summary>
        protected virtual Dictionary<string, Token> BuildRequest()
        {
            var builder = new Dictionary<string, Token>
            {
                ["worldId"] = worldId,
                ["type"] = type.ToApiString(),
                ["region"] = region.ToApiString(),
                ["ageGate"] = Token.FromObject(ageGate),
                ["ownerId"] = ownerId,
                ["playerPersistenceEnabled"] = new Token(playerPersistenceEnabled)
            };

            if (!string.IsNullOrEmpty(displayName))
                builder["displayName"] = displayName;

            // Mirrors the parsing rule: InvitePlus is sent as InviteOnly's type string plus the
            // canRequestInvite flag.
            if (type == InstanceAccessType.InvitePlus)
                builder["canRequestInvite"] = Token.FromObject(true);

            if (contentSettings != null)
            {
                builder["contentSettings"] = Token.FromObject(contentSettings);
            }

            return builder;
        }

        public override float GetLifeSpan()
        {
            return CacheTime;
        }

        /// <summary>
        /// type and region are read as their API strings instead of going through the base field
        /// handling.
        /// </summary>
        protected override bool ReadField(string fieldName, out Token data)
        {
            switch (fieldName)
            {
                case "type":
                    data = type.ToApiString();
                    return true;
                case "region":
                    data = region.ToApiString();
                    return true;
            }

            return base.ReadField(fieldName, out data);
        }
        
        /// <summary>
        /// The inverse of ReadField: type and region are parsed back from the token's string form.
        /// </summary>
        protected override bool WriteField(string fieldName, Token data)
        {
            switch (fieldName)
            {
                case "type":
                    type = InstanceAccessTypeExtensions.ToInstanceAccessType(data.ToString());
                    return true;
                case "region":
                    region = NetworkRegionExtensions.ToNetworkRegion(data.ToString());
                    return true;
                default:
                    return base.WriteField(fieldName, data);
            }
        }

        /// <summary>
        /// After the base load, the location tags are parsed again so the access type, region,
        /// owner and related fields match the loaded id.
        /// </summary>
        public override bool SetApiFieldsFromJson(IReadOnlyDictionary<string, object> fields, ref string error)
        {
            if (base.SetApiFieldsFromJson(fields, ref error))
            {
                SetInstanceAccessTypeFromId();
                return true;
            }

            return false;
        }

        public override bool SetApiFieldsFromJson(IReadOnlyDictionary<string, Token> fields, ref string error)
        {
            if (base.SetApiFieldsFromJson(fields, ref error))
            {
                SetInstanceAccessTypeFromId();

                // Also resets worldId to the part of the id before the first ':'.
                if (id != null)
                {
                    var idParse = id.Split(':');
                    worldId = idParse[0];
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Splits on '~'; a segment such as "region(eu)" becomes key "region" with value "eu", and
        /// one without parentheses, such as "canRequestInvite", becomes a key with a null value.
        /// Returns null for null or empty input.
        /// </summary>
        private static List<KeyValuePair<string, string>> ParseTags(string idWithTags)
        {
            if (string.IsNullOrEmpty(idWithTags))
            {
                return null;
            }

            var tags = new List<KeyValuePair<string, string>>();
            var segments = idWithTags.Split('~');
            foreach (var segment in segments)
            {
                if (segment.Contains("(") && segment.EndsWith(")"))
                {
                    var keyAndValue = segment.Split('(');
                    // Only the text between the first '(' and the next '(' is kept as the value,
                    // with trailing ')' removed.
                    tags.Add(new KeyValuePair<string, string>(keyAndValue[0], keyAndValue[1].TrimEnd(')')));
                }
                else
                {
                    tags.Add(new KeyValuePair<string, string>(segment, null));
                }
            }

            return tags;
        }

        public override string ToString()
        {
            return $"[{location}, {count}]";
        }

        /// <summary>
        /// Requests the short and secure names with a cache lifespan of 3600; each one is stored
        /// only when the response holds a non-null value, so a missing field leaves the earlier
        /// value, and both current values are passed to success.
        /// </summary>
        public void GetShortName(Action<string, string> success, Action<string> error = null)
        {
            var responseContainer = new ApiModelContainer<ApiModel>
            {
                OnSuccess = c =>
                {
                    var apiDictContainer = c as ApiDictContainer;
                    if (apiDictContainer.ResponseDictionary.TryGetValue("shortName", out var shortTok)
                        && !shortTok.IsNull)
                        shortName = (string)shortTok;
                    if (apiDictContainer.ResponseDictionary.TryGetValue("secureName", out var secTok)
                        && !secTok.IsNull)
                        secureName = (string)secTok;
                    success?.Invoke(shortName,secureName);
                },
                OnError = c =>
                {
                    error?.Invoke(c.Error);
                }
            };
            
            API.SendGetRequest(
                $"{Endpoint}/{location}/shortName",
                responseContainer,
                null,
                false,
                3600f,
                null,
                true,
                UpdateDelegator.JobPriority.ApiBlocking,
                null
            );
        }

        /// <summary>
        /// True if any signal of an existing record is present: the model was populated, a short
        /// name or instance code is known, or the attached world lists an instance with this
        /// location. CreateOrFetchAsyncInternal uses it to choose a GET over a POST.
        /// </summary>
        public bool ProbablyExistsOnAPI
        {
            get
            {
                return Populated || !string.IsNullOrEmpty(shortName) || !string.IsNullOrEmpty(instanceCode) || world?.worldInstances?.Any(wi => wi.location == location) == true;
            }
        }

        /// <summary>
        /// Resolves a short name to a full location by reading the "id" field of
        /// instances/s/{shortName}.
        /// </summary>
        public static void GetLocationFromShortName(string shortName, Action<string> success,
            Action<int, string> error = null)
        {
            var responseContainer = new ApiDictContainer(new[] { "id" })
            {
                OnSuccess = c =>
                {
                    var apiDictContainer = c as ApiDictContainer;
                    success?.Invoke((string)apiDictContainer.ResponseDictionary["id"]);
                },
                OnError = c =>
                {
                    error?.Invoke(c.Code, c.Error);
                }
            };

            API.SendGetRequest(
                $"instances/s/{shortName}",
                responseContainer,
                null,
                false,
                3600f,
                null,
                true,
                UpdateDelegator.JobPriority.ApiBlocking,
                null
            );
        }

        /// <summary>
        /// Sends a DELETE on the location; hardClose is always sent, while closedAt is added only
        /// when a non-default time is given.
        /// </summary>
        public static void CloseInstance(string location, Action<ApiWorldInstance> success, Action<int, string> error = null, bool hardClose = false, DateTime closeTimeUtc = default)
        {
            var responseContainer = new ApiModelContainer<ApiWorldInstance>
            {
                OnSuccess = c => success?.Invoke(c.Model as ApiWorldInstance),
                OnError = c => error?.Invoke(c.Code, c.Error)
            };

            var dict = new Dictionary<string, Token>();
            dict.Add("hardClose", Token.FromObject(hardClose));
            if (closeTimeUtc != default)
                dict.Add("closedAt", Token.FromObject(closeTimeUtc));

            API.SendDeleteRequest($"instances/{location}/", responseContainer, dict, null, false, UpdateDelegator.JobPriority.Normal, null);
        }
        
        /// <summary>
        /// Sends a PUT with only displayName; the default empty string is sent as is when no name
        /// is given.
        /// </summary>
        public static void EditInstanceDisplayName(string location, Action<ApiWorldInstance> success,
            Action<int, string> error = null, string newDisplayName = "")
        {
            var responseContainer = new ApiModelContainer<ApiWorldInstance>
            {
                OnSuccess = c => success?.Invoke(c.Model as ApiWorldInstance),
                OnError = c => error?.Invoke(c.Code, c.Error)
            };

            var dict = new Dictionary<string, Token>()
            {
                ["displayName"] = newDisplayName
            };
            API.SendPutRequest($"instances/{location}", responseContainer, dict, null, false, UpdateDelegator.JobPriority.ApiMetadata, 60, null);
        }

        /// <summary>
        /// POSTs the world IDs and a population bracket, and passes the returned string array to
        /// success.
        /// </summary>
        public static void BestPublicLocationByPopulation(string[] worldIds, string populationType, Action<string[]> success,
            Action<int, string> error = null)
        {
            var responseContainer = new ApiStringArrayContainer
            {
                OnSuccess = c => success?.Invoke(((ApiStringArrayContainer)c).responseArray),
                OnError = c => error?.Invoke(c.Code, c.Error),
            };

            var parameters = new Dictionary<string, Token>()
            {
                ["worldIds"] = Token.FromObject(worldIds),
                ["populationBracket"] = populationType
            };

            API.SendPostRequest("instances/publicsByPopulation", responseContainer, parameters, null, false, 2, UpdateDelegator.JobPriority.ApiMetadata, null);
        }

        /// <summary>
        /// Reuses a cached model for the location when API.FromCacheOrNew finds one, so earlier
        /// known state, such as the attached world or short name, feeds the create-or-fetch
        /// decision.
        /// </summary>
        public static void CreateOrFetch([NotNull] string location, Action<ApiWorldInstance> success, Action<string> error, UpdateDelegator.JobPriority priority = UpdateDelegator.JobPriority.Normal, bool weAreCertainTheAPICreatedItAlready = false)
        { 
            var model = API.FromCacheOrNew<ApiWorldInstance>(location);
            model.CreateOrFetch(success, error, priority, weAreCertainTheAPICreatedItAlready);
        }
        
        /// <summary>
        /// Both callbacks are invoked after switching to the main thread, and a failure is reported
        /// only by its exception message.
        /// </summary>
        public void CreateOrFetch(Action<ApiWorldInstance> success, Action<string> error, UpdateDelegator.JobPriority priority = UpdateDelegator.JobPriority.Normal, bool weAreCertainTheAPICreatedItAlready = false)
        {
            WrapDownwardsForEPForceThingsOut().Forget();

            async UniTaskVoid WrapDownwardsForEPForceThingsOut()
            {
                try
                {
                    var model = await CreateOrFetchAsync(priority, weAreCertainTheAPICreatedItAlready);
                    await UniTask.SwitchToMainThread();
                    success?.Invoke(model);
                } catch (Exception e)
                {
                    await UniTask.SwitchToMainThread();
                    error?.Invoke(e.Message);
                }
            }
        }

        public static async UniTask<ApiWorldInstance> CreateOrFetchAsync([NotNull] string location,
            UpdateDelegator.JobPriority priority = UpdateDelegator.JobPriority.Normal, bool weAreCertainTheAPICreatedItAlready = false)
        {
            // Builds a fresh model from the location; the cached copy is still checked inside
            // CreateOrFetchAsyncInternal.
            var model = new ApiWorldInstance(location);
            return await model.CreateOrFetchAsync(priority, weAreCertainTheAPICreatedItAlready);
        }
        
        public async UniTask<ApiWorldInstance> CreateOrFetchAsync(UpdateDelegator.JobPriority priority = UpdateDelegator.JobPriority.Normal, bool weAreCertainTheAPICreatedItAlready = false)
        {
            return await CreateOrFetchAsyncInternal(this, priority, weAreCertainTheAPICreatedItAlready);
        }
        
        /// <summary>
        /// Decision order: no worldId returns null; instanceId equal to worldId fetches; an
        /// unexpired cache entry is returned; a "local:error" id returns the model itself; a known
        /// expiry, certain or probable existence, another owner, or a short name fetches; only the
        /// owner's unknown instance is created by a throttled POST.
        /// </summary>
        private static async UniTask<ApiWorldInstance> CreateOrFetchAsyncInternal(ApiWorldInstance model, UpdateDelegator.JobPriority priority = UpdateDelegator.JobPriority.Normal, bool weAreCertainTheAPICreatedItAlready = false, Dictionary<string, Token> extraParameters = null)
        {
            // GETs the instance through the request layer; errors become plain Exceptions, which
            // are not caught by the DataException fallback below.
            UniTask<ApiWorldInstance> FetchInstance() {
                return PostInstanceGuts(responseContainer => API.SendGetRequest(
                    model.MakeRequestEndpoint(HTTPMethods.Get),
                    responseContainer,
                    extraParameters,
                    false,
                    model.GetLifeSpan(),
                    null,
                    false,
                    UpdateDelegator.JobPriority.Normal,
                    null
                ), c => new Exception(c.Error));
            }

            void SendPostInstance(ApiModelContainer<ApiWorldInstance> responseContainer) {
                var request = model.BuildRequest();
                // Forces persistence on in every creating POST, whatever BuildRequest put there
                // from the model.
                request["playerPersistenceEnabled"] = new Token(true);
                if (!string.IsNullOrEmpty(model.id))
                    request.Add("id", model.id);

                // The log is written before extraParameters are merged, so it lists only the built
                // fields.
                if (Logger.CategoryIsEnabled("API")) {
                    var parameterList = string.Join(",\n", request.Select(kvp => $"  {kvp.Key}: {kvp.Value}"));
                    Logger.LogFormatWithCategory("API", "Creating world instance {0}\n{{{1}}}", model.id, parameterList);
                }

                // Extra parameters overwrite built fields with the same key.
                if (extraParameters != null) {
                    foreach (var parameter in extraParameters)
                        request[parameter.Key] = parameter.Value;
                }

                API.SendPostRequest("instances", responseContainer, request, null, false, 0, priority, null);
            }

            // A DataException thrown while starting the POST is logged and answered with a GET for
            // the same instance.
            UniTask<ApiWorldInstance> PostInstance() {
                try {
                    return PostInstanceGuts(SendPostInstance, c => new DataException(c.Error));
                } catch (DataException ex) {
                    Logger.LogFormatWithCategory("API", "Failed creating world instance {0}: {1}", model.id, ex.Message);
                    return FetchInstance();
                }
            }
            
            // Bridges the callback request API to a UniTask: action sends the request, and the
            // container's callbacks complete the task. Only the first completion takes effect
            // because TrySet is used.
            UniTask<ApiWorldInstance> PostInstanceGuts(Action<ApiModelContainer<ApiWorldInstance>> action, Func<ApiContainer, Exception> exceptionFactory) {
                var completion = new UniTaskCompletionSource<ApiWorldInstance>();
                // For non-public instances the existing model is handed to the container; when
                // instanceId equals worldId a fresh container is used instead.
                var responseContainer = model.instanceId != model.worldId ? new ApiModelContainer<ApiWorldInstance>(model) : new ApiModelContainer<ApiWorldInstance>(); 
                responseContainer.OnSuccess = c =>
                {
                    var result = c.Model as ApiWorldInstance;
                    
                    // A response for a different instance ID fails with a DataException, which the
                    // caller's handler turns into a GET.
                    if (model.instanceId != null && model.instanceId != result.instanceId) {
                        completion.TrySetException(new DataException("Instance ID mismatch"));
                        return;
                    }
                    
                    // Re-runs the location parse on the returned object so worldId, instanceId,
                    // name and tag fields agree with its location before it is cached.
                    result.Init(result.world, result.location);
                    
                    // The result is cached under its id, so the cache check in the next call can
                    // return it until its expiry.
                    ApiCache.Save(result.id, result, false);
                    
                    completion.TrySetResult(result);
                };
                responseContainer.OnError = c =>
                {
                    Logger.LogFormatWithCategory("API", "Failed loading world instance {0}: {1}", model.id, c.Error);
                    // exceptionFactory picks the exception type: DataException for POSTs, so the
                    // fallback GET runs, and plain Exception for GETs.
                    completion.TrySetException(exceptionFactory(c));
                };
                action(responseContainer);
                return completion.Task;
            }
                
            // Returns null rather than throwing, so callers of the async overloads must handle a
            // null result.
            if (string.IsNullOrEmpty(model.worldId)) {
                Logger.LogErrorFormatWithCategory("API", "CreateOrFetchAsyncInternal: worldId is null for {0}", model.id);
                return null;
            }

            if (model.instanceId == model.worldId) // Public world instance
            { 
                return await FetchInstance();
            }
            
            ApiWorldInstance instance;
                            
            if (!string.IsNullOrWhiteSpace(model.id)) {
                // A cached entry is returned only if it has an expiry time later than
                // ApiCache.TimeProvider().
                if (ApiCache.Fetch(model.id, out instance) && instance.ExpiryTime.HasValue && instance.ExpiryTime.Value > ApiCache.TimeProvider()) {
                    return instance;
                }
                            
                if (model.id?.StartsWith("local:error") ?? false) {
                    return model;
                }

                if (model.ExpiryTime.HasValue) {
                    // The cached version of the API record is still old, but we know its there
                    return await FetchInstance();
                }
                                
                if (weAreCertainTheAPICreatedItAlready || model.ProbablyExistsOnAPI) {
                    // If we know the instance exists, we can just fetch it
                    return await FetchInstance();
                }

                // Only the current user may create the instance through this path; someone else's
                // instance, or one with a known short name, is fetched instead.
                if (model.ownerId != APIUser.CurrentUser.id || !string.IsNullOrEmpty(model.shortName)) {
                    return await FetchInstance();
                }
            }
            
            // Reached for a POST, either by the owner or when model.id is empty; creation needs an
            // owner, so a missing one throws.
            if (string.IsNullOrEmpty(model.ownerId)) {
                Logger.LogErrorFormatWithCategory("API", "CreateOrFetchAsyncInternal: ownerId is null for {0}", model.id);
                throw new ArgumentNullException("ownerId");
            }

            var haveLock = false;
            var lockStartTime = ApiCache.TimeProvider();
            try
            {
                // If a POST request is in progress, wait for it to finish
                while (true)
                { 
                    // Checks and claims the slot under the lock, so only one caller can set
                    // _postInProgress. Example: with no earlier POST the last time counts as
                    // current minus 2, so the first POST starts at once; a POST at 100 makes a
                    // caller at 101 wait until 102.
                    lock (_lastPostTimeLock)
                    {
                        if (!_postInProgress)
                        {
                            var currentTime = ApiCache.TimeProvider();
                            var lastPostTime = _lastPostTime ?? (currentTime - MinPostIntervalSeconds);
                            if (currentTime - lastPostTime >= MinPostIntervalSeconds)
                            {
                                _postInProgress = true;
                                // The start time is kept after the POST finishes, so the next POST
                                // is spaced from when this one began.
                                _lastPostTime = currentTime;
                                haveLock = true;
                            }
                        }
                    }

                    if (haveLock)
                    {
                        Logger.LogFormatWithCategory("API", "POST initiated for destination {0}", model.id);
                        return await PostInstance();
                    }
                    
                    // Polls every 100 ms of unscaled time on the Update loop until the slot frees
                    // up or the wait limit is reached.
                    await UniTask.Delay(TimeSpan.FromMilliseconds(100), DelayType.UnscaledDeltaTime, PlayerLoopTiming.Update);
                    if (ApiCache.TimeProvider() - lockStartTime >= MaxPostDelaySeconds)
                    {
                        throw new ApplicationException("Failed to query " + model.location);
                    }
                }
            }
            catch (DataException ex)
            {
                Logger.LogErrorFormat("Failed creating world instance {0}: {1}", model.id, ex.Message);
                return await FetchInstance();
            }
            catch (Exception e)
            {
                Logger.LogErrorFormat("Failed loading world instance {0}: {1}", model.id, e.Message);
                throw;
            }
            finally
            {
                // Only the caller that claimed the slot releases it, so a caller that timed out
                // cannot clear another caller's in-progress flag.
                if (haveLock)
                {
                    lock (_lastPostTimeLock)
                    {
                        _postInProgress = false;
                    }
                    Logger.LogFormatWithCategory("API", "Post request for {0} completed", model.id);
                }
            }
        }
    }
}
