/*
 * Holds a user's permissions keyed by permission name. FetchPermissions sends a GET to
 * "auth/permissions", builds a new instance from the returned list and hands it to onSuccess. Each
 * boolean getter tests only whether a named key is present and never reads the record's data. The
 * two maximum getters return fixed constants and do not depend on what the server sent.
 */
using System;
using System.Collections.Generic;
using VRC.Core;

namespace VRC.Core
{
    public class ApiUserPermissions
    {
        const int MAX_USER_ICONS = 64;
        const int MAX_USER_IMAGES = 64;

        /// <summary>
        /// Presence of a key is the whole grant, and the stored record is never consulted by the
        /// getters.
        /// </summary>
        Dictionary<string, ApiUserPermission> permissions = new Dictionary<string, ApiUserPermission>();

        public bool GetPermission_UserIcon()
        {
            return permissions.ContainsKey("permission-user-icons");
        }

        public bool GetPermission_InvitePhotos()
        {
            return permissions.ContainsKey("permission-invite-photos");
        }

        public bool GetPermission_ExtraFavoriteAvatars()
        {
            return permissions.ContainsKey("permission-extra-favorites-avatar-groups");
        }

        public bool GetPermission_UserGallery()
        {
            return permissions.ContainsKey("permission-user-gallery");
        }

        public bool GetPermission_ProfilePictureOverride()
        {
            return permissions.ContainsKey("permission-profile-pic-override");
        }

        /// <summary>
        /// Fixed at 64 here, whatever the fetched permissions say.
        /// </summary>
        public int GetPermission_MaximumUserIcons()
        {
            return MAX_USER_ICONS;
        }

        public int GetPermission_MaximumUserImages()
        {
            return MAX_USER_IMAGES;
        }

        /// <summary>
        /// After Clear, every boolean getter returns false.
        /// </summary>
        public void Clear()
        {
            permissions.Clear();
        }

        public static void FetchPermissions(Action<ApiUserPermissions> onSuccess, Action<string> onError)
        {
            var container = new ApiModelListContainer<ApiUserPermission>
            {
                OnSuccess = (c) =>
                {
                    // Each success builds a fresh instance instead of merging into an existing
                    // one, so earlier results are never changed.
                    var apiUserPermissions = new ApiUserPermissions();

                    foreach (var permission in (c as ApiModelListContainer<ApiUserPermission>).ResponseModels)
                    {
                        // The indexer assignment means a duplicate name keeps the last record; a
                        // null name would throw ArgumentNullException.
                        apiUserPermissions.permissions[permission.name] = permission;
                    }

                    onSuccess?.Invoke(apiUserPermissions);
                },
                OnError = (c) =>
                {
                    // With no model, the error is neither logged nor given a code, and the caller
                    // gets a fixed message instead.
                    if (c.Model != null)
                    {
                        int code = c.Code;
                        string error = c.Error;
                        UnityEngine.Debug.LogError("Error obtaining user permissions - " + code + " " + error);
                        onError?.Invoke(error);
                    }
                    else
                    {
                        onError?.Invoke("Error obtaining user permissions - {Unknown Reason}");
                    }
                }
            };

            API.SendGetRequest("auth/permissions", container);
        }
    }
}
