/*
 * Models a group as the web API returns it, with [ApiField] properties, and wraps the group
 * endpoints as static and instance methods. Each method builds an endpoint path, fills a
 * Dictionary<string, Token> of parameters and creates an ApiContainer whose OnSuccess and OnError
 * handlers forward the result to the caller's callbacks. The request itself goes through one of
 * the API send methods, and any error reaches the caller as the container's Error string.
 * FetchAllData merges a fetched copy into the current instance through UpdateData, so GetGroup
 * hands back the same object it filled. Most instance methods read base.id, so it must be set
 * first; several of them log and return without calling either callback when it is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using static BestHTTP.JSON.Json;
using UnityEngine;

namespace VRC.Core;

public class APIGroup : ApiModel
{
	/// <summary>
	/// Settings for one gallery of a group, as listed in APIGroup.galleries; the role id lists are
	/// optional in the response.
	/// </summary>
	public class GalleryObject : ApiModel
	{
		[ApiField]
		public string name { get; set; }

		[ApiField]
		public string description { get; set; }

		[ApiField]
		public bool membersOnly { get; set; }

		[ApiField(required = false)]
		public List<string> roleIdsToView { get; set; }

		[ApiField(required = false)]
		public List<string> roleIdsToSubmit { get; set; }

		[ApiField(required = false)]
		public List<string> roleIdsToAutoApprove { get; set; }

		[ApiField(required = false)]
		public List<string> roleIdsToManage { get; set; }

		[ApiField(required = false)]
		public DateTime createdAt { get; set; }

		[ApiField(required = false)]
		public DateTime updatedAt { get; set; }
	}

	/// <summary>
	/// Response wrapper for a page of gallery images; GetGroupGalleryImages passes only results on
	/// to its caller, so totalCount is dropped there.
	/// </summary>
	public class ApiGalleryImageContainer : ApiModel
	{
		[ApiField]
		public int totalCount { get; set; }

		[ApiField]
		public List<ApiGroupGalleryImage> results { get; set; }
	}

	/// <summary>
	/// ExecuteSearch lower-cases the name and sends "asc" or "desc" as the order parameter.
	/// </summary>
	public enum Order
	{
		Asc,
		Desc
	}

	/// <summary>
	/// ExecuteSearch camel-cases the name into the sortBy parameter, and None means no sortBy of
	/// its own.
	/// </summary>
	public enum SortBy
	{
		None,
		SizeQuality,
		ActivityQuality,
		EngagementQuality,
		ContentQuality,
		MemberCount
	}

	/// <summary>
	/// Passed as the cache time on both ExecuteSearch requests.
	/// </summary>
	public const float ListCacheTime = 180f;

	public const float SingleRecordCacheTime = 30f;

	[ApiField]
	public string ownerId { get; set; }

	[ApiField]
	public string name { get; set; }

	[ApiField]
	public string shortCode { get; set; }

	[ApiField]
	public string discriminator { get; set; }

	[ApiField]
	public string description { get; set; }

	[ApiField]
	public string iconUrl { get; set; }

	[ApiField]
	public string bannerUrl { get; set; }

	/// <summary>
	/// UpdateData keeps the current count when an incoming value is zero or less.
	/// </summary>
	[ApiField]
	public int memberCount { get; set; }

	[ApiField]
	public int onlineMemberCount { get; set; }

	[ApiField]
	public string memberCountSyncedAt { get; set; }

	[ApiField]
	public string privacy { get; set; }

	[ApiField]
	public string joinState { get; set; }

	/// <summary>
	/// Optional in the response, and UpdateData replaces it only when the incoming value is
	/// non-null.
	/// </summary>
	[ApiField(required = false)]
	public APIGroupMember myMember { get; set; }

	/// <summary>
	/// UpdateData overwrites this even though it has a protected setter, and it does so without a
	/// null-style check because DateTime is a value type.
	/// </summary>
	[ApiField]
	public DateTime createdAt { get; protected set; }

	[ApiField(required = false)]
	public DateTime updatedAt { get; protected set; }

	[ApiField]
	public string membershipStatus { get; set; }

	[ApiField]
	public string bannerId { get; protected set; }

	[ApiField]
	public string iconId { get; protected set; }

	[ApiField(required = false)]
	public string rules { get; set; }

	[ApiField(required = false)]
	public List<string> initialRoleIds { get; set; }

	[ApiField(required = false)]
	public bool isSystemGroup { get; set; }

	[ApiField(required = false)]
	public bool isVerified { get; set; }

	[ApiField(required = false)]
	public List<GalleryObject> galleries { get; protected set; }

	[ApiField(required = false)]
	public List<string> tags { get; protected set; }

	[ApiField(required = false)]
	public bool isSearchable { get; set; }

	[ApiField(required = false)]
	public int sizeQuality { get; set; }

	[ApiField(required = false)]
	public int activityQuality { get; set; }

	[ApiField(required = false)]
	public int engagementQuality { get; set; }

	[ApiField(required = false)]
	public int contentQuality { get; set; }

	[ApiField(required = false)]
	public List<APIGroupRole> roles { get; set; }

	[ApiField(required = false)]
	public List<string> links { get; protected set; }

	[ApiField(required = false)]
	public List<string> languages { get; protected set; }

	[ApiField(required = false)]
	public DateTime lastPostCreatedAt { get; set; }

	[ApiField(required = false)]
	public string storeId { get; set; }

	/// <summary>
	/// GetGroup creates an empty instance this way and sets only id before fetching.
	/// </summary>
	public APIGroup()
	{
	}

	/// <summary>
	/// Sets only the listed fields; id, roles, onlineMemberCount, the quality scores and the
	/// timestamps keep their defaults.
	/// </summary>
	public APIGroup(string ownerId = null, string name = null, string shortCode = null, APIGroupMember myMember = null, string discriminator = null, string description = null, string iconUrl = null, string bannerUrl = null, int memberCount = 0, string memberCountSyncedAt = null, string privacy = null, string joinState = null, List<string> initialRoleIds = null, bool isSystemGroup = false, bool isVerified = false, List<GalleryObject> galleries = null, List<string> tags = null, string storeId = null)
	{
		this.ownerId = ownerId;
		this.name = name;
		this.shortCode = shortCode;
		this.discriminator = discriminator;
		this.description = description;
		this.iconUrl = iconUrl;
		this.bannerUrl = bannerUrl;
		this.memberCount = memberCount;
		this.memberCountSyncedAt = memberCountSyncedAt;
		this.privacy = privacy;
		this.joinState = joinState;
		this.initialRoleIds = initialRoleIds;
		this.isSystemGroup = isSystemGroup;
		this.isVerified = isVerified;
		this.galleries = galleries;
		this.tags = tags;
		this.myMember = myMember;
		this.storeId = storeId;
	}

	/// <summary>
	/// Merges a freshly fetched group into this one. Reference fields use ?? and keep their current
	/// value when the incoming one is null. Value fields, roles and the dates are copied as they
	/// come. For example, incoming name null and description "x" leave name unchanged and set
	/// description to "x".
	/// </summary>
	private void UpdateData(APIGroup group)
	{
		ownerId = group.ownerId ?? ownerId;
		id = group.id ?? id;
		name = group.name ?? name;
		shortCode = group.shortCode ?? shortCode;
		discriminator = group.discriminator ?? discriminator;
		description = group.description ?? description;
		iconUrl = group.iconUrl ?? iconUrl;
		bannerUrl = group.bannerUrl ?? bannerUrl;
		// Example: cached 42 and incoming 0 give 42; cached 42 and incoming 50 give 50.
		memberCount = ((group.memberCount > 0) ? group.memberCount : memberCount);
		memberCountSyncedAt = group.memberCountSyncedAt ?? memberCountSyncedAt;
		privacy = group.privacy ?? privacy;
		initialRoleIds = group.initialRoleIds ?? initialRoleIds;
		// Booleans cannot be null, so an incoming false always overwrites a stored true.
		isSystemGroup = group.isSystemGroup;
		isVerified = group.isVerified;
		joinState = group.joinState ?? joinState;
		galleries = group.galleries ?? galleries;
		tags = group.tags ?? tags;
		myMember = group.myMember ?? myMember;
		bannerId = group.bannerId ?? bannerId;
		createdAt = group.createdAt;
		iconId = group.iconId ?? iconId;
		isSearchable = group.isSearchable;
		membershipStatus = group.membershipStatus ?? membershipStatus;
		rules = group.rules ?? rules;
		links = group.links ?? links;
		languages = group.languages ?? languages;
		// The online count and the quality scores have no guard, so an incoming 0 replaces earlier
		// values.
		onlineMemberCount = group.onlineMemberCount;
		sizeQuality = group.sizeQuality;
		activityQuality = group.activityQuality;
		engagementQuality = group.engagementQuality;
		contentQuality = group.contentQuality;
		updatedAt = group.updatedAt;
		// This field has no ?? fallback, so a null incoming list clears the roles held before.
		roles = group.roles;
		lastPostCreatedAt = group.lastPostCreatedAt;
		storeId = group.storeId ?? storeId;
	}

	/// <summary>
	/// Builds a new instance with the given id and lets FetchAllData fill it. The success callback
	/// receives that same filled instance, and errors go straight to onError.
	/// </summary>
	public static void GetGroup(string id, Action<APIGroup> onSuccess, Action<string> onError)
	{
		APIGroup group = new APIGroup
		{
			id = id
		};
		group.FetchAllData(id, delegate
		{
			onSuccess?.Invoke(group);
		}, onError);
	}

	/// <summary>
	/// A non-empty id argument wins and is stored into this.id; otherwise the stored id is used.
	/// When both are empty, the error is reported at once and no request is sent. On success, this
	/// instance is updated in place before OnSuccess runs.
	/// </summary>
	public void FetchAllData(string id = null, Action OnSuccess = null, Action<string> OnError = null, bool forceUpdate = false)
	{
		if (!string.IsNullOrEmpty(id))
		{
			this.id = id;
		}
		else if (!string.IsNullOrEmpty(this.id))
		{
			id = this.id;
		}
		if (string.IsNullOrEmpty(id))
		{
			OnError?.Invoke("No group ID specified when fetching");
			return;
		}
		ApiModelContainer<APIGroup> apiModelContainer = new ApiModelContainer<APIGroup>();
		apiModelContainer.OnSuccess = delegate(ApiContainer c)
		{
			// A successful reply without a model is turned into an error instead of being merged.
			if (c.Model == null)
			{
				OnError?.Invoke("No group found");
			}
			else
			{
				// Merging, instead of replacing the object, means references already held to this
				// instance see the new data.
				UpdateData(c.Model as APIGroup);
				OnSuccess?.Invoke();
			}
		};
		apiModelContainer.OnError = delegate(ApiContainer c)
		{
			OnError?.Invoke(c.Error);
		};
		// Asks for roles in the query string, which UpdateData then copies into roles. Caching is
		// disabled here, unlike the search requests.
		API.SendRequest("groups/" + id + "?includeRoles=true", HTTPMethods.Get, apiModelContainer, default(API.ApiRequestData), useCookies: true, disableCache: true);
	}

	/// <summary>
	/// Only a null id is rejected here, not an empty one. On rejection it only logs, and neither
	/// callback is called.
	/// </summary>
	public void RequestToJoin(Action<APIGroupMember> onSuccess = null, Action<string> onError = null)
	{
		if (base.id == null)
		{
			Logger.LogError("This group doesnt have an ID");
			return;
		}
		string endpoint = "groups/" + base.id + "/join";
		ApiModelContainer<APIGroupMember> container = new ApiModelContainer<APIGroupMember>
		{
			OnSuccess = delegate(ApiContainer c)
			{
				// The member record from the reply goes to the caller; the as-cast gives null if
				// the model has another type.
				onSuccess?.Invoke(c.Model as APIGroupMember);
			},
			OnError = delegate(ApiContainer c)
			{
				onError?.Invoke(c.Error);
			}
		};
		API.SendPostRequest(endpoint, container);
	}

	/// <summary>
	/// Uses a plain ApiContainer because no model is read from the reply; the id guard behaves as
	/// in RequestToJoin.
	/// </summary>
	public void LeaveGroup(Action onSuccess = null, Action<string> onError = null)
	{
		if (base.id == null)
		{
			Logger.LogError("This group doesnt have an ID");
			return;
		}
		string endpoint = "groups/" + base.id + "/leave";
		ApiContainer container = new ApiContainer
		{
			OnSuccess = delegate
			{
				onSuccess?.Invoke();
			},
			OnError = delegate(ApiContainer c)
			{
				onError?.Invoke(c.Error);
			}
		};
		API.SendPostRequest(endpoint, container);
	}

	/// <summary>
	/// Lists the user's groups for the given membership status and turns each returned member into
	/// an APIGroupInvite. Each invite carries the member's groupId, the requested status and the
	/// userId. For example, two returned members give two invites, both with state set to
	/// membershipStatus.
	/// </summary>
	public static void GetGroupInvites(string userId, string membershipStatus, Action<List<APIGroupInvite>> onSuccess = null, Action<string> onError = null)
	{
		string endpoint = "users/" + userId + "/groups/" + membershipStatus;
		ApiModelListContainer<APIGroupMember> container = new ApiModelListContainer<APIGroupMember>();
		container.OnSuccess = delegate
		{
			List<APIGroupInvite> invites = new List<APIGroupInvite>();
			// Copies ResponseModels into a new list before iterating it.
			List<APIGroupMember> members = new List<APIGroupMember>(container.ResponseModels);
			foreach (APIGroupMember member in members)
			{
				APIGroupInvite invite = new APIGroupInvite
				{
					groupId = member.groupId,
					state = membershipStatus,
					userId = userId
				};
				invites.Add(invite);
			}
			onSuccess?.Invoke(invites);
		};
		container.OnError = delegate(ApiContainer c)
		{
			onError?.Invoke(c.Error);
		};
		API.SendGetRequest(endpoint, container);
	}

	/// <summary>
	/// Posts the invited user's id as "userId" to the group's invites endpoint; base.id goes into
	/// the path without a check.
	/// </summary>
	public void InviteUser(string userID, Action onSuccess = null, Action<string> onError = null)
	{
		string endpoint = "groups/" + base.id + "/invites";
		ApiContainer apiContainer = new ApiContainer();
		apiContainer.OnSuccess = delegate
		{
			onSuccess?.Invoke();
		};
		apiContainer.OnError = delegate(ApiContainer c)
		{
			onError?.Invoke(c.Error);
		};
		Dictionary<string, Token> requestParams = new Dictionary<string, Token>
		{
			{
				"userId",
				Token.FromObject(in userID)
			}
		};
		API.SendPostRequest(endpoint, apiContainer, requestParams);
	}

	/// <summary>
	/// Same request shape as InviteUser, posted to the bans endpoint instead.
	/// </summary>
	public void BanUser(string userID, Action onSuccess = null, Action<string> onError = null)
	{
		string endpoint = "groups/" + base.id + "/bans";
		ApiContainer apiContainer = new ApiContainer();
		apiContainer.OnSuccess = delegate
		{
			onSuccess?.Invoke();
		};
		apiContainer.OnError = delegate(ApiContainer c)
		{
			onError?.Invoke(c.Error);
		};
		Dictionary<string, Token> requestParams = new Dictionary<string, Token>
		{
			{
				"userId",
				Token.FromObject(in userID)
			}
		};
		API.SendPostRequest(endpoint, apiContainer, requestParams);
	}

	/// <summary>
	/// Rejects both null and empty ids, logging through Debug.LogError, and neither callback runs
	/// in that case.
	/// </summary>
	public void GetMembers(Action<APIGroupMemberList> onSuccess = null, Action<string> onError = null)
	{
		if (string.IsNullOrEmpty(base.id))
		{
			Debug.LogError("This group doesn't have an ID");
			return;
		}
		string endpoint = "groups/" + base.id + "/members";
		ApiModelListContainer<APIGroupMember> container = new ApiModelListContainer<APIGroupMember>();
		container.OnSuccess = delegate
		{
			// The direct cast throws if ResponseModels is not a List<APIGroupMember>; the first
			// constructor argument is passed as null.
			APIGroupMemberList memberList = new APIGroupMemberList(null, (List<APIGroupMember>)container.ResponseModels);
			onSuccess?.Invoke(memberList);
		};
		container.OnError = delegate(ApiContainer c)
		{
			onError?.Invoke(c.Error);
		};
		API.SendGetRequest(endpoint, container);
	}

	/// <summary>
	/// Reads the capacity from remote config and returns true. Any exception, from a missing path
	/// or an unexpected type, is logged; capacity is then set to 10000 and the method returns
	/// false. Callers therefore always get a usable number.
	/// </summary>
	public static bool GetGroupCapacity(out int capacity)
	{
		try
		{
			object objectAtPath = ConfigManager.RemoteConfig.GetObjectAtPath("constants/GROUPS/CAPACITY");
			// Unboxing needs the stored object to be a double, as JSON numbers are, and the int
			// cast truncates. For example, 250.0 gives 250, and a boxed int would throw and land
			// in the catch.
			capacity = (int)(double)objectAtPath;
			return true;
		}
		catch (Exception exception)
		{
			Debug.LogError(exception);
			capacity = 10000;
			return false;
		}
	}

	/// <summary>
	/// Sends a PUT with the single key isRepresenting; an empty or null id only logs.
	/// </summary>
	public void SetRepresentation(bool isRepresenting, Action onSuccess = null, Action<string> onError = null)
	{
		if (string.IsNullOrEmpty(base.id))
		{
			Debug.LogError("This group doesn't have an ID");
			return;
		}
		string endpoint = "groups/" + base.id + "/representation";
		ApiContainer apiContainer = new ApiContainer();
		apiContainer.OnSuccess = delegate
		{
			onSuccess?.Invoke();
		};
		apiContainer.OnError = delegate(ApiContainer c)
		{
			onError?.Invoke(c.Error);
		};
		Dictionary<string, Token> requestParams = new Dictionary<string, Token>
		{
			{
				"isRepresenting",
				Token.FromObject(in isRepresenting)
			}
		};
		API.SendPutRequest(endpoint, apiContainer, requestParams);
	}

	/// <summary>
	/// Builds the parameters v=2.0, n and offset. A sort is added only when heading is not None,
	/// and an order only for the Ascending or Descending values. approved is added only when
	/// approvedOnly is true. With the defaults this sends v, n=10, offset=0 and order=descending.
	/// </summary>
	public void GetGroupGalleryImages(string galleryId, bool approvedOnly, Action<List<ApiGroupGalleryImage>> onSuccess = null, Action<string> onError = null, int number = 10, int offset = 0, ApiGroupGalleryImage.SortHeading heading = ApiGroupGalleryImage.SortHeading.None, ApiGroupGalleryImage.SortOrder order = ApiGroupGalleryImage.SortOrder.Descending, bool disableCache = false)
	{
		string endpoint = "groups/" + base.id + "/galleries/" + galleryId;
		Dictionary<string, Token> dictionary = new Dictionary<string, Token>();
		dictionary.Add("v", 2.0);
		dictionary.Add("n", number);
		dictionary.Add("offset", offset);
		if (heading != ApiGroupGalleryImage.SortHeading.None)
		{
			// The sort value is the lower-cased enum name of the heading.
			dictionary.Add("sort", heading.ToString().ToLower());
		}
		if (order == ApiGroupGalleryImage.SortOrder.Ascending)
		{
			dictionary.Add("order", "ascending");
		}
		else if (order == ApiGroupGalleryImage.SortOrder.Descending)
		{
			dictionary.Add("order", "descending");
		}
		if (approvedOnly)
		{
			dictionary.Add("approved", value: true);
		}
		ApiModelContainer<ApiGalleryImageContainer> container = new ApiModelContainer<ApiGalleryImageContainer>();
		container.OnSuccess = delegate
		{
			// The null-conditional gives onSuccess a null list when the model is not an
			// ApiGalleryImageContainer.
			onSuccess?.Invoke((container.Model as ApiGalleryImageContainer)?.results);
		};
		container.OnError = delegate(ApiContainer e)
		{
			onError?.Invoke(e.Error);
		};
		API.SendRequest(endpoint, HTTPMethods.Get, container, dictionary, useCookies: true, disableCache);
	}

	/// <summary>
	/// Addresses the store by storeId rather than by the group id, which is used only in the log
	/// line. A null storeId yields an empty query value. The caller receives the store's Listings.
	/// </summary>
	public void GetGroupProducts(Action<List<ApiProduct>> onSuccess = null, Action<string> onError = null)
	{
		string endpoint = "economy/store?storeId=" + storeId;
		Logger.Log("GDev: GetGroupProducts " + id);
		ApiModelContainer<ApiEconomyStore> container = new ApiModelContainer<ApiEconomyStore>
		{
			OnSuccess = delegate(ApiContainer c)
			{
				ApiEconomyStore apiEconomyStore = c.Model as ApiEconomyStore;
				onSuccess?.Invoke(apiEconomyStore.Listings);
			},
			OnError = delegate(ApiContainer c)
			{
				// The failure is logged with the storeId used, then forwarded as it is.
				Logger.Log("No store found with id " + storeId + ". Error - " + c.Error);
				onError?.Invoke(c.Error);
			}
		};
		API.SendRequest(endpoint, HTTPMethods.Get, container, default(API.ApiRequestData));
	}

	/// <summary>
	/// Static, so callers pass the group id directly; count is sent as n, alongside offset, for
	/// paging.
	/// </summary>
	public static void GetGroupAnnouncements(string id, int offset, int count, Action<APIGroupPosts> onSuccess = null, Action<string> onError = null)
	{
		string endpoint = "groups/" + id + "/posts";
		Dictionary<string, Token> dictionary = new Dictionary<string, Token>
		{
			{ "n", count },
			{ "offset", offset }
		};
		ApiModelContainer<APIGroupPosts> container = new ApiModelContainer<APIGroupPosts>();
		container.OnSuccess = delegate
		{
			onSuccess?.Invoke(container.Model as APIGroupPosts);
		};
		container.OnError = delegate(ApiContainer c)
		{
			onError?.Invoke(c.Error);
		};
		API.SendGetRequest(endpoint, container, dictionary);
	}

	/// <summary>
	/// Sends a PUT to the member record with only the announcement flag. The reply is parsed as an
	/// APIGroupMember, but onSuccess receives nothing.
	/// </summary>
	public static void SetAnnouncementSubscription(string groupId, string userId, bool subscribeToAnnouncements, Action onSuccess, Action<string> onError)
	{
		string endpoint = "groups/" + groupId + "/members/" + userId;
		Dictionary<string, Token> requestParams = new Dictionary<string, Token>
		{
			{
				"isSubscribedToAnnouncements",
				Token.FromObject(in subscribeToAnnouncements)
			}
		};
		ApiModelContainer<APIGroupMember> container = new ApiModelContainer<APIGroupMember>
		{
			OnSuccess = delegate
			{
				onSuccess?.Invoke();
			},
			OnError = delegate(ApiContainer c)
			{
				onError?.Invoke(c.Error);
			}
		};
		API.SendPutRequest(endpoint, container, requestParams);
	}

	/// <summary>
	/// Same endpoint and shape as SetAnnouncementSubscription, but the body carries only the
	/// event-announcement key.
	/// </summary>
	public static void SetEventAnnouncementSubscription(string groupId, string userId, bool subscribeToEventAnnouncements, Action onSuccess, Action<string> onError)
	{
		string endpoint = "groups/" + groupId + "/members/" + userId;
		Dictionary<string, Token> requestParams = new Dictionary<string, Token>
		{
			{
				"isSubscribedToEventAnnouncements",
				Token.FromObject(in subscribeToEventAnnouncements)
			}
		};
		ApiModelContainer<APIGroupMember> container = new ApiModelContainer<APIGroupMember>
		{
			OnSuccess = delegate
			{
				onSuccess?.Invoke();
			},
			OnError = delegate(ApiContainer c)
			{
				onError?.Invoke(c.Error);
			}
		};
		API.SendPutRequest(endpoint, container, requestParams);
	}

	/// <summary>
	/// Looks a group up by its short code in the path and returns the parsed group, or null if the
	/// model has another type.
	/// </summary>
	public static void GetUsingShortCode(string shortCode, Action<APIGroup> onSuccess = null, Action<string> onError = null)
	{
		string endpoint = "groups/short/" + shortCode;
		ApiModelContainer<APIGroup> container = new ApiModelContainer<APIGroup>
		{
			OnError = delegate(ApiContainer c)
			{
				onError?.Invoke(c.Error);
			},
			OnSuccess = delegate(ApiContainer c)
			{
				onSuccess?.Invoke(c.Model as APIGroup);
			}
		};
		API.SendGetRequest(endpoint, container, null, false);
	}

	/// <summary>
	/// Sends the query as a parameter; the as-cast hands onSuccess null when ResponseModels is not
	/// a List&lt;APIGroup&gt;.
	/// </summary>
	public static void StrictSearch(string query, Action<List<APIGroup>> onSuccess = null, Action<string> onError = null)
	{
		string endpoint = "groups/strictsearch";
		Dictionary<string, Token> requestParams = new Dictionary<string, Token>
		{
			{
				"query",
				Token.FromObject(in query)
			}
		};
		ApiModelListContainer<APIGroup> container = new ApiModelListContainer<APIGroup>();
		container.OnSuccess = delegate
		{
			onSuccess?.Invoke(container.ResponseModels as List<APIGroup>);
		};
		container.OnError = delegate(ApiContainer c)
		{
			onError?.Invoke(c.Error);
		};
		API.SendGetRequest(endpoint, container, requestParams, false);
	}

	/// <summary>
	/// Needs this group's id, but userId is not checked. The path combines both, so the reply is
	/// scoped to that user and this group.
	/// </summary>
	public void GetActiveGroupInstances(string userId, Action<APIGroupLocations> onSuccess = null, Action<string> onError = null)
	{
		if (string.IsNullOrEmpty(id))
		{
			Logger.LogError("You must provide a group ID before requesting the group's instances");
			return;
		}
		string endpoint = "users/" + userId + "/instances/groups/" + id;
		ApiModelContainer<APIGroupLocations> container = new ApiModelContainer<APIGroupLocations>();
		container.OnSuccess = delegate
		{
			onSuccess?.Invoke(container.Model as APIGroupLocations);
		};
		container.OnError = delegate(ApiContainer e)
		{
			onError?.Invoke(e.Error);
		};
		API.SendGetRequest(endpoint, container);
	}

	/// <summary>
	/// Wraps the returned roles in an APIGroupRoleList; roles there is null when the as-cast fails.
	/// </summary>
	public void GetRoles(Action<APIGroupRoleList> onSuccess = null, Action<string> onError = null)
	{
		if (string.IsNullOrEmpty(id))
		{
			Logger.LogError("You must provide a group ID before requesting the group's roles");
			return;
		}
		string endpoint = "groups/" + id + "/roles";
		ApiModelListContainer<APIGroupRole> container = new ApiModelListContainer<APIGroupRole>();
		container.OnSuccess = delegate
		{
			APIGroupRoleList roleList = new APIGroupRoleList
			{
				roles = (container.ResponseModels as List<APIGroupRole>)
			};
			onSuccess?.Invoke(roleList);
		};
		container.OnError = delegate(ApiContainer e)
		{
			onError?.Invoke(e.Error);
		};
		API.SendGetRequest(endpoint, container);
	}

	/// <summary>
	/// Sends no groupIds filter, so the map covers whatever groups the reply lists for the user.
	/// </summary>
	public static void GetAllGroupPermissions(string userId, Action<Dictionary<string, List<string>>> onSuccess = null, Action<string> onError = null)
	{
		string endpoint = "users/" + userId + "/groups/permissions";
		ApiDictContainer container = new ApiDictContainer(Array.Empty<string>())
		{
			OnSuccess = delegate(ApiContainer c)
			{
				onSuccess?.Invoke(ExtractPermissions(c as ApiDictContainer));
			},
			OnError = delegate(ApiContainer c)
			{
				onError?.Invoke(c.Error);
			}
		};
		API.SendGetRequest(endpoint, container);
	}

	/// <summary>
	/// Same request as GetAllGroupPermissions plus a groupIds parameter joined with ", ". For
	/// example, {"a","b"} becomes "a, b", and an empty collection sends an empty string.
	/// </summary>
	public static void GetGroupPermissions(string userId, ICollection<string> groups, Action<Dictionary<string, List<string>>> onSuccess = null, Action<string> onError = null)
	{
		string endpoint = "users/" + userId + "/groups/permissions";
		ApiDictContainer container = new ApiDictContainer(Array.Empty<string>())
		{
			OnSuccess = delegate(ApiContainer c)
			{
				onSuccess?.Invoke(ExtractPermissions(c as ApiDictContainer));
			},
			OnError = delegate(ApiContainer c)
			{
				onError?.Invoke(c.Error);
			}
		};
		Dictionary<string, Token> requestParams = new Dictionary<string, Token>();
		string groupIds = string.Join(", ", groups);
		requestParams["groupIds"] = Token.FromObject(in groupIds);
		API.SendGetRequest(endpoint, container, requestParams);
	}

	/// <summary>
	/// Turns each key of the reply into a list of strings from its Token array, converting each
	/// element with ToString. For example, {"g": ["x","y"]} becomes g mapped to ["x","y"].
	/// </summary>
	private static Dictionary<string, List<string>> ExtractPermissions(ApiDictContainer container)
	{
		return container.ResponseDictionary.ToDictionary((KeyValuePair<string, Token> item) => item.Key, (KeyValuePair<string, Token> item) => item.Value.Array.ToLegacyList().ConvertAll((object b) => b.ToString()));
	}

	/// <summary>
	/// Returns a plain sequence of groups. A non-null query (an empty one included) and a sort
	/// other than None each add their parameter. When neither is given, sortBy defaults to
	/// memberCount. n, offset, order and includeUnsearchable=false are always sent. Example: null
	/// query and None give sortBy=memberCount and order=desc.
	/// </summary>
	public static void ExecuteSearch(Action<IEnumerable<APIGroup>> onSuccess, Action<string> onError, string query, SortBy sort, int offset = 0, int count = 30, Order order = Order.Desc)
	{
		Dictionary<string, Token> dictionary = new Dictionary<string, Token>();
		string endpoint = "groups";
		string sortName = sort.ToString();
		// Enum names are camel-cased for the API, so MemberCount becomes "memberCount". Every
		// SortBy name is non-empty, so sortName[0] is safe.
		sortName = char.ToLower(sortName[0]) + sortName.Substring(1);
		// Records whether the caller picked a query or a sort, which decides if the default sort
		// is needed.
		bool hasQueryOrSort = false;
		if (query != null)
		{
			dictionary.Add("query", query);
			hasQueryOrSort = true;
		}
		if (sort != SortBy.None)
		{
			dictionary.Add("sortBy", sortName);
			hasQueryOrSort = true;
		}
		if (!hasQueryOrSort)
		{
			// The fallback sort is used only when neither a query nor a sort was given.
			dictionary.Add("sortBy", "memberCount");
		}
		dictionary.Add("n", count);
		dictionary.Add("offset", offset);
		// Lower-casing the enum name yields "asc" or "desc".
		dictionary.Add("order", order.ToString().ToLower());
		dictionary.Add("includeUnsearchable", value: false);
		ApiModelListContainer<APIGroup> container = new ApiModelListContainer<APIGroup>
		{
			OnSuccess = delegate(ApiContainer c)
			{
				// Hands the parsed list to onSuccess as an IEnumerable, without copying it.
				onSuccess?.Invoke((c as ApiModelListContainer<APIGroup>).ResponseModels);
			},
			OnError = delegate(ApiContainer c)
			{
				Debug.LogError("Could not fetch groups, with error - " + c.Error);
				onError?.Invoke(c.Error);
			}
		};
		// ListCacheTime is three minutes, so repeated searches within that time can be served from
		// cache.
		API.SendRequest(endpoint, HTTPMethods.Get, container, dictionary, useCookies: true, disableCache: false, ListCacheTime);
	}

	/// <summary>
	/// Same parameter rules as the other ExecuteSearch overload, plus metadata=true. The reply is
	/// parsed as one ApiSearchGroupResults model, not as a list; the two overloads differ only in
	/// the type of onSuccess.
	/// </summary>
	public static void ExecuteSearch(Action<ApiSearchGroupResults> onSuccess, Action<string> onError, string query, SortBy sort, int offset = 0, int count = 30, Order order = Order.Desc)
	{
		Dictionary<string, Token> dictionary = new Dictionary<string, Token>
		{
			{ "metadata", true },
			{ "n", count },
			{ "offset", offset },
			{
				"order",
				order.ToString().ToLower()
			},
			{ "includeUnsearchable", false }
		};
		string sortName = sort.ToString();
		// Camel-cases the sort name the same way as the other overload, so MemberCount is sent as
		// "memberCount".
		sortName = char.ToLower(sortName[0]) + sortName.Substring(1);
		bool hasQueryOrSort = false;
		if (query != null)
		{
			dictionary.Add("query", query);
			hasQueryOrSort = true;
		}
		if (sort != SortBy.None)
		{
			dictionary.Add("sortBy", sortName);
			hasQueryOrSort = true;
		}
		if (!hasQueryOrSort)
		{
			dictionary.Add("sortBy", "memberCount");
		}
		ApiModelContainer<ApiSearchGroupResults> container = new ApiModelContainer<ApiSearchGroupResults>
		{
			OnSuccess = delegate(ApiContainer c)
			{
				onSuccess?.Invoke(c.Model as ApiSearchGroupResults);
			},
			OnError = delegate(ApiContainer c)
			{
				Debug.LogError("Could not fetch groups, with error - " + c.Error);
				onError?.Invoke(c.Error);
			}
		};
		// Uses the same ListCacheTime as the list overload, so repeated identical searches may
		// come from cache.
		API.SendRequest("groups", HTTPMethods.Get, container, dictionary, useCookies: true, disableCache: false, ListCacheTime);
	}
}
