/*
 * Reads, replaces and deletes a user's numbered message slots through the web API, with one slot
 * list per MessageType. Each operation has an overload that reads APIUser.CurrentUser.id and
 * forwards to a userId overload. That overload builds the path message/{userId}/{type segment},
 * adds /{slot} for single-slot calls, and sends a GET, DELETE or PUT with an
 * ApiModelListContainer. The container's callbacks pass ResponseModels or the error text on and
 * skip null callbacks. The static messageTypeToMessageAPI table supplies the type segment, and
 * truncatedMessage is a standalone helper that clips text.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using static BestHTTP.JSON.Json;
using UnityEngine;

namespace VRC.Core
{
  public class ApiMessage : ApiModel
  {
    /// <summary>
    /// Maps each sendable MessageType to its path segment. TotalMessageTypes has no entry, so
    /// passing it to any request method here makes the dictionary indexer throw
    /// KeyNotFoundException before a request is sent.
    /// </summary>
    private static readonly Dictionary<ApiMessage.MessageType, string> messageTypeToMessageAPI = new Dictionary<ApiMessage.MessageType, string>()
        {
          {
            ApiMessage.MessageType.Message,
            "message"
          },
          {
            ApiMessage.MessageType.Response,
            "response"
          },
          {
            ApiMessage.MessageType.Request,
            "request"
          },
          {
            ApiMessage.MessageType.RequestResponse,
            "requestResponse"
          }
        };
    /// <summary>
    /// Limit applied by truncatedMessage.
    /// </summary>
    private const int MaxMessageLength = 64;

    [ApiField(required = false)]
    public int slot { get; set; }

    [ApiField(required = false)]
    public string message { get; set; }

    [ApiField(required = false)]
    public string messageType { get; set; }

    [ApiField(required = false)]
    public DateTime updatedAt { get; set; }

    [ApiField(required = false)]
    public int remainingCooldownMinutes { get; set; }

    [ApiField(required = false)]
    public bool canBeUpdated { get; protected set; }

    public ApiMessage()
      : base("messages")
    {
    }

    /// <summary>
    /// Reads the current user's id at call time and delegates to the userId overload; the other
    /// parameterless-user overloads below follow the same pattern.
    /// </summary>
    public static void FetchMessages(ApiMessage.MessageType messageType, Action<IEnumerable<ApiMessage>> successCallback, Action<string> errorCallback) => ApiMessage.FetchMessages(APIUser.CurrentUser.id, messageType, successCallback, errorCallback);

    public static void FetchMessages(
      string userId,
      ApiMessage.MessageType messageType,
      Action<IEnumerable<ApiMessage>> successCallback,
      Action<string> errorCallback)
    {
      ApiModelListContainer<ApiMessage> callback = new ApiModelListContainer<ApiMessage>()
      {
        OnSuccess = c =>
        {
          successCallback?.Invoke(((ApiModelListContainer<ApiMessage>) c).ResponseModels);
        },
        OnError = c =>
        {
          errorCallback?.Invoke(c.Error);
        }
      };
      // For example, userId U with MessageType.Request gives the path message/U/request. No query
      // parameters are passed.
      API.SendGetRequest("message/" + userId + "/" + ApiMessage.messageTypeToMessageAPI[messageType], callback, null, true);
    }

    public static void DeleteAllMessages(
      ApiMessage.MessageType messageType,
      Action<IEnumerable<ApiMessage>> successCallback,
      Action<string> errorCallback)
    {
      ApiMessage.DeleteAllMessages(APIUser.CurrentUser.id, messageType, successCallback, errorCallback);
    }

    public static void DeleteAllMessages(
      string userId,
      ApiMessage.MessageType messageType,
      Action<IEnumerable<ApiMessage>> successCallback,
      Action<string> errorCallback)
    {
      ApiModelListContainer<ApiMessage> callback = new ApiModelListContainer<ApiMessage>()
      {
        OnSuccess = c =>
        {
          successCallback?.Invoke(((ApiModelListContainer<ApiMessage>) c).ResponseModels);
        },
        OnError = c =>
        {
          errorCallback?.Invoke(c.Error);
        }
      };
      // Same path as FetchMessages, but sent as DELETE and with no slot segment. The response is
      // still parsed as a list of messages.
      API.SendDeleteRequest("message/" + userId + "/" + ApiMessage.messageTypeToMessageAPI[messageType], callback);
    }

    public static void DeleteMessageInSlot(
      int slot,
      ApiMessage.MessageType messageType,
      Action<IEnumerable<ApiMessage>> successCallback,
      Action<string> errorCallback)
    {
      ApiMessage.DeleteMessageInSlot(APIUser.CurrentUser.id, slot, messageType, successCallback, errorCallback);
    }

    public static void DeleteMessageInSlot(
      string userId,
      int slot,
      ApiMessage.MessageType messageType,
      Action<IEnumerable<ApiMessage>> successCallback,
      Action<string> errorCallback)
    {
      ApiModelListContainer<ApiMessage> callback = new ApiModelListContainer<ApiMessage>()
      {
        OnSuccess = c =>
        {
          successCallback?.Invoke(((ApiModelListContainer<ApiMessage>) c).ResponseModels);
        },
        OnError = c =>
        {
          errorCallback?.Invoke(c.Error);
        }
      };
      // Appends the slot number as the last segment, so slot 2 of Response for user U gives
      // message/U/response/2. slot is not range-checked here, so a negative value goes out as,
      // e.g., -2.
      API.SendDeleteRequest("message/" + userId + "/" + ApiMessage.messageTypeToMessageAPI[messageType] + "/" + slot.ToString(), callback);
    }

    public static void SetMessageInSlot(
      int slot,
      ApiMessage.MessageType messageType,
      string messageText,
      Action<IEnumerable<ApiMessage>> successCallback,
      Action<string> errorCallback)
    {
      ApiMessage.SetMessageInSlot(APIUser.CurrentUser.id, slot, messageType, messageText, successCallback, errorCallback);
    }

    public static void SetMessageInSlot(
      string userId,
      int slot,
      ApiMessage.MessageType messageType,
      string messageText,
      Action<IEnumerable<ApiMessage>> successCallback,
      Action<string> errorCallback)
    {
      ApiModelListContainer<ApiMessage> callback = new ApiModelListContainer<ApiMessage>()
      {
        OnSuccess = c =>
        {
          successCallback?.Invoke(((ApiModelListContainer<ApiMessage>) c).ResponseModels);
        },
        OnError = c =>
        {
          errorCallback?.Invoke(c.Error);
        }
      };
      // The body has a single key, message, holding messageText exactly as given; truncatedMessage
      // is not applied on this path.
      Dictionary<string, Token> data = new Dictionary<string, Token>();
      data["message"] = messageText;
      API.SendPutRequest("message/" + userId + "/" + ApiMessage.messageTypeToMessageAPI[messageType] + "/" + slot.ToString(), callback, data);
    }

    /// <summary>
    /// Returns "" for null or empty input, and the string itself when it has at most
    /// MaxMessageLength characters. Otherwise it returns the first 64 characters, so a
    /// 100-character string comes back as characters 0 through 63.
    /// </summary>
    public static string truncatedMessage(string statusString)
    {
      if (string.IsNullOrEmpty(statusString))
        return "";
      return statusString.Length <= MaxMessageLength ? statusString : statusString.Substring(0, MaxMessageLength);
    }

    public override string ToString()
    {
      // Produces one line such as [id: X; slot: 1; messageType: request; message: hi;]. A null
      // message or messageType prints as empty text.
      return string.Format("[id: {0}; slot: {1}; messageType: {2}; message: {3};]", this.id, this.slot, this.messageType, this.message);
    }

    public enum MessageType
    {
      Message,
      Response,
      Request,
      RequestResponse,
      /// <summary>
      /// Has value 4, the number of members above it, and no entry in messageTypeToMessageAPI.
      /// </summary>
      TotalMessageTypes,
    }
  }
}
