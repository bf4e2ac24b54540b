/*
 * Models a moderation the current user places on an avatar, stored at auth/user/avatarmoderations.
 * SendModeration saves a new record, DeleteModeration removes one by target and type through a
 * query, and FetchAllMine lists them. ReadField and WriteField convert between the enum property
 * and the lowercase string sent under avatarModerationType, so the property name and the wire name
 * differ.
 */
using System;
using System.Collections.Generic;
using static BestHTTP.JSON.Json;
using JetBrains.Annotations;
using UpdateDelegator;
using UnityEngine;

namespace VRC.Core
{
  public class ApiAvatarModeration : ApiModel
  {
    /// <summary>
    /// FetchList passes this to SendGetRequest in the float slot that the other GET calls shown
    /// here fill with 0f.
    /// </summary>
    public const float ListCacheTime = 120;

    public enum ModerationType
    {
      None,
      Block
    }
    
    [ApiField(required = false, name="avatarModerationType")]
    public ModerationType moderationType { get; set; }
    
    [ApiField(required = false, name="targetAvatarId")]
    public string targetAvatarId { get; set; }

    public ApiAvatarModeration() : base("auth/user/avatarmoderations") { }

    public override bool ShouldCache() => false;

    /// <summary>
    /// Serialises the enum as its API string, so Block becomes block and None becomes none. Other
    /// field names go to the base class.
    /// </summary>
    protected override bool ReadField(string fieldName, out Token data)
    {
      switch (fieldName)
      {
        case "avatarModerationType":
          data = ModerationTypeToAPIString(moderationType);
          return true;
        case nameof(targetAvatarId):
          data = targetAvatarId;
          return true;
        default:
          return base.ReadField(fieldName, out data);
      }
    }
    
    /// <summary>
    /// The reverse of ReadField: the type string is parsed back into the enum with ParseEnumValue.
    /// </summary>
    protected override bool WriteField(string fieldName, Token data)
    {
      switch (fieldName)
      {
        case "avatarModerationType":
          moderationType = ParseEnumValue<ModerationType>(data.String); 
          return true;
        case nameof(targetAvatarId):
          targetAvatarId = data.StringInstance; 
          return true;
        default:
          return base.WriteField(fieldName, data);
      }
    }

    public static void SendModeration(string targetAvatarId, ApiAvatarModeration.ModerationType mType, System.Action<ApiAvatarModeration> successCallback = null, System.Action<string> errorCallback = null)
    {
      var mod = new ApiAvatarModeration();
      mod.targetAvatarId = targetAvatarId;
      mod.moderationType = mType;
      
      mod.Save(c =>
      {
        successCallback?.Invoke(c.Model as ApiAvatarModeration);
      }, (c) =>
      {
        errorCallback?.Invoke(c.Error);
      });
    }
    
    /// <summary>
    /// The model here carries no fields. The target and type travel only in the query, and mType is
    /// turned into the same string that ReadField would send.
    /// </summary>
    public static void DeleteModeration(string targetAvatarId, ApiAvatarModeration.ModerationType mType, System.Action<ApiAvatarModeration> successCallback, System.Action<string> errorCallback)
    {
      var mod = new ApiAvatarModeration();
      
      var query = new Dictionary<string, Token>
      {
        ["targetAvatarId"] = targetAvatarId,
        ["avatarModerationType"] = ModerationTypeToAPIString(mType)
      };
      
      mod.Delete(c =>
      {
        successCallback?.Invoke(c.Model as ApiAvatarModeration);
      }, (c) =>
      {
        errorCallback?.Invoke(c.Error);
      }, query);
    }
    
    public static void FetchAllMine(Action<IEnumerable<ApiAvatarModeration>> successCallback = null, Action<string> errorCallback = null)
    {
      FetchList("auth/user/avatarmoderations", successCallback, errorCallback, JobPriority.ApiBlocking);
    }
    
    /// <summary>
    /// Failures are logged to the Unity console before the caller's callback runs, so they appear
    /// even when no errorCallback is given.
    /// </summary>
    private static void FetchList(string endpoint, Action<IEnumerable<ApiAvatarModeration>> successCallback, Action<string> errorCallback, JobPriority jobPriority)
    {
      var container = new ApiModelListContainer<ApiAvatarModeration>
      {
        OnSuccess = c =>
        {
          successCallback?.Invoke(((ApiModelListContainer<ApiAvatarModeration>) c).ResponseModels);
        },
        OnError = (c) =>
        {
          Debug.LogError($"Could not fetch moderations with error - {c.Error}");
          errorCallback?.Invoke(c.Error);
        }
      };
      
      API.SendGetRequest(endpoint, container, null, false, ListCacheTime, null, false, jobPriority, null);
    }

    /// <summary>
    /// Block is spelled out explicitly. Any other value falls back to its lowercase enum name.
    /// </summary>
    private static string ModerationTypeToAPIString(ModerationType type)
    {
      return type == ModerationType.Block ? "block" : type.ToString().ToLower();
    }
  }
}
