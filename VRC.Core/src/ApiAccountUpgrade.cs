/*
 * Wraps the account/upgrade endpoint. GetUpgradeStatus reads the account's upgrade and email state
 * into an ApiAccountUpgrade. UpgradeWithEmail posts an email address together with a marketing
 * opt-in. Both send failures through ParseErrorCode, which turns the server's error body into an
 * Error.Reason, so callers can branch on known cases instead of matching message text.
 */
using System.Collections.Generic;
using static BestHTTP.JSON.Json;
using JetBrains.Annotations;
using UpdateDelegator;

namespace VRC.Core
{
  public class ApiAccountUpgrade : ApiModel
  {
    /// <summary>
    /// Handed to error callbacks. Code stays None whenever the response body has no recognised
    /// error_code, and then Message is the only detail.
    /// </summary>
    public struct Error
    {
      public enum Reason
      {
        None,
        AccountAlreadyVerified,
        AccountPendingEmail,
        EmailAlreadyExists
      }

      public Reason Code;
      public string Message;
    }

    [ApiField(required = false)]
    public bool isUpgrading { get; protected set; }

    [ApiField(required = false)]
    public bool subscribedToMarketingEmails { get; protected set; }

    [ApiField(required = false)]
    public bool hasEmail { get; protected set; }

    [ApiField(required = false)]
    public bool emailVerified { get; protected set; }

    /// <summary>
    /// Registers account/upgrade as this model's endpoint with the base class.
    /// </summary>
    public ApiAccountUpgrade() : base("account/upgrade") {}

    [PublicAPI]
    public static void GetUpgradeStatus(System.Action<ApiAccountUpgrade> successCallback = null, System.Action<Error> errorCallback = null)
    {
      var container = new ApiModelContainer<ApiAccountUpgrade>
      {
        OnSuccess = c =>
        {
          // The 'as' cast yields null rather than throwing if the container's model is of another
          // type.
          successCallback?.Invoke(c.Model as ApiAccountUpgrade);
        },
        OnError = c =>
        {
          var error = new Error {Message = c.Error, Code = ParseErrorCode(c)};
          errorCallback?.Invoke(error);
        }
      };

      API.SendGetRequest(
        "account/upgrade",
        container,
        null,
        true,
        0f,
        null,
        false,
        JobPriority.Normal,
        null);
    }

    [PublicAPI]
    public static void UpgradeWithEmail(string email, bool subscribe, System.Action successCallback = null, System.Action<Error> errorCallback = null)
    {
      var data = new Dictionary<string, Token>
      {
        ["email"] = email,
        ["subscribeToMarketingEmails"] = subscribe
      };
      // A plain ApiContainer is enough here because the success path hands the caller no model,
      // only the signal.
      var container = new ApiContainer()
      {
        OnSuccess = c =>
        {
          successCallback?.Invoke();
        },
        OnError = c =>
        {
          var error = new Error {Message = c.Error, Code = ParseErrorCode(c)};
          errorCallback?.Invoke(error);
        }
      };
      
      API.SendPostRequest("account/upgrade", container, data, null, false, 2, JobPriority.Normal, null);
    }
    
    /// <summary>
    /// Walks c.Data as nested dictionaries. For example, {"error": {"error_code":
    /// "EMAIL_ALREADY_EXISTS"}} gives EmailAlreadyExists. Any missing key, wrong value type or
    /// unlisted code falls back to None.
    /// </summary>
    private static Error.Reason ParseErrorCode(ApiContainer c)
    {
      Error.Reason errorCode = Error.Reason.None;
      if (c.Data is Dictionary<string, object> data && 
          data.TryGetValue("error", out object error) && 
          error is Dictionary<string, object> errorObj && 
          errorObj.TryGetValue("error_code", out object code)  &&
          code is string codeString)
      {
        switch (codeString)
        {
          case "ACCOUNT_ALREADY_VERIFIED":
            errorCode = Error.Reason.AccountAlreadyVerified;
            break;
          case "ACCOUNT_PENDING_EMAIL":
            errorCode = Error.Reason.AccountPendingEmail;
            break;
          case "EMAIL_ALREADY_EXISTS":
            errorCode = Error.Reason.EmailAlreadyExists;
            break;
        }
      }

      return errorCode;
    }
  }
}
