/*
 * Models a license record returned by the web API and offers two static queries that fetch lists
 * of licenses. Both queries send a GET request through API.SendGetRequest with an
 * ApiModelListContainer of ApiLicense. They then hand the parsed ResponseModels to onSuccess, or
 * the error text to onFailure, and skip whichever callback is null. The ReadField and WriteField
 * overrides give the two enum properties, ForType and ProductType, a lowercase-string form when
 * read and parse them back through ApiModel.ParseEnumValue when written. Every other field is left
 * to the base class.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using static BestHTTP.JSON.Json;

namespace VRC.Core
{
  public class ApiLicense : ApiModel
  {
    [ApiField(required = true, name = "licenseId")]
    public string LicenseId { get; set; }

    [ApiField(required = true, name = "ownerId")]
    public string OwnerId { get; set; }

    [ApiField(required = true, name = "ownerDisplayName")]
    public string OwnerDisplayName { get; set; }

    [ApiField(required = true, name = "licenseHolderId")]
    public string LicenseHolderId { get; set; }

    [ApiField(required = true, name = "licenseHolderDisplayName")]
    public string LicenseHolderDisplayName { get; set; }

    [ApiField(required = true, name = "forType")]
    public LicenseType ForType { get; set; }

    [ApiField(required = true, name = "forId")]
    public string ForId { get; set; }

    [ApiField(required = true, name = "productId")]
    public string ProductId { get; set; }

    [ApiField(required = true, name = "productType")]
    public ProductType ProductType { get; set; }

    [ApiField(required = true, name = "isActive")]
    public bool IsActive { get; set; }

    [ApiField(required = true, name = "untilDate")]
    public DateTime UntilDate { get; set; }

    [ApiField(required = true, name = "isCurrent")]
    public bool IsCurrent { get; set; }

    [ApiField(required = false, name = "created")]
    public DateTime Created { get; set; }

    [ApiField(required = false, name = "forAction")]
    public string ForAction { get; set; }

    [ApiField(required = false, name = "forName")]
    public string ForName { get; set; }

    [ApiField(required = false, name = "licenseHolderType")]
    public string LicenseHolderType { get; set; }

    [ApiField(required = false, name = "notes")]
    public List<ApiLicenseNote> Notes { get; set; }

    [ApiField(required = false, name = "tags")]
    public List<string> Tags { get; set; }

    [ApiField(required = false, name = "updated")]
    public DateTime Updated { get; set; }

    /// <summary>
    /// Requests the fixed path economy/licenses/active with no query parameters. Only the callbacks
    /// and disableCache vary between calls.
    /// </summary>
    public static void FetchLicenses(
      Action<IEnumerable<ApiLicense>> onSuccess = null,
      Action<string> onFailure = null,
      bool disableCache = false)
    {
      API.SendGetRequest("economy/licenses/active", (ApiContainer) new ApiModelListContainer<ApiLicense>()
      {
        OnSuccess = (Action<ApiContainer>) (c =>
        {
          // The callback is copied into a local and null-checked, so a null onSuccess makes a
          // successful response a no-op instead of a NullReferenceException.
          Action<IEnumerable<ApiLicense>> action = onSuccess;
          if (action == null)
            return;
          action(((ApiModelListContainer<ApiLicense>) c).ResponseModels);
        }),
        OnError = (Action<ApiContainer>) (e =>
        {
          Action<string> action = onFailure;
          if (action == null)
            return;
          action(e.Error);
        })
      }, (Dictionary<string, Token>) null, disableCache, 0.0f, (Action<Token>) null, false, UpdateDelegator.JobPriority.ApiMetadata);
    }

    /// <summary>
    /// Builds query parameters from the filters and requests the licenses path. Optional filters
    /// are added only when given, so an empty forId, a null forType or an empty forAction leaves
    /// that key out of the dictionary entirely.
    /// </summary>
    public static void FetchActiveLicenses(string userId, string forId = null, LicenseType? forType = null, string forAction = null, Action<IEnumerable<ApiLicense>> onSuccess = null, Action<string> onFailure = null, bool disableCache = false)
    {
      Dictionary<string, Token> keyValuePairs = new Dictionary<string, Token>();
      // licenseHolderId is set on every call, whatever userId holds, unlike the optional keys
      // below.
      keyValuePairs["licenseHolderId"] = (Token) userId;
      if (!string.IsNullOrEmpty(forId))
        keyValuePairs["forId"] = (Token) forId;
      LicenseType? nullable = forType;
      if (nullable.HasValue)
      {
        Dictionary<string, Token> dictionary = keyValuePairs;
        nullable = forType;
        // ToString on the nullable yields the enum member name, which is lowercased into the same
        // form ReadField produces for forType. For example, a member named Foo is sent as foo.
        string lower = nullable.ToString().ToLower();
        dictionary["forType"] = (Token) lower;
      }
      if (!string.IsNullOrEmpty(forAction))
        keyValuePairs["forAction"] = (Token) forAction;
      // isActive is always sent as true, so no parameter of this method can request inactive
      // licenses.
      keyValuePairs["isActive"] = (Token) true;
      API.SendGetRequest("licenses", (ApiContainer) new ApiModelListContainer<ApiLicense>()
      {
        OnSuccess = (Action<ApiContainer>) (c =>
        {
          Action<IEnumerable<ApiLicense>> action = onSuccess;
          if (action == null)
            return;
          action(((ApiModelListContainer<ApiLicense>) c).ResponseModels);
        }),
        OnError = (Action<ApiContainer>) (e =>
        {
          Action<string> action = onFailure;
          if (action == null)
            return;
          action(e.Error);
        })
      }, keyValuePairs, disableCache, 0.0f, (Action<Token>) null, false, UpdateDelegator.JobPriority.ApiMetadata);
    }

    /// <summary>
    /// Serializes the two enum fields as lowercase member names, so a ProductType member named Foo
    /// becomes the token foo. Any other field name goes to the base implementation, and its return
    /// value is passed through.
    /// </summary>
    protected override bool ReadField(string fieldName, out Token data)
    {
      switch (fieldName)
      {
        case "forType":
          data = (Token) this.ForType.ToString().ToLower();
          return true;
        case "productType":
          data = (Token) this.ProductType.ToString().ToLower();
          return true;
        default:
          return base.ReadField(fieldName, out data);
      }
    }

    /// <summary>
    /// Inverse of ReadField for the enum fields: the token's String is parsed with ParseEnumValue.
    /// The method returns true for these two names and otherwise returns whatever the base returns.
    /// </summary>
    protected override bool WriteField(string fieldName, Token data)
    {
      switch (fieldName)
      {
        case "forType":
          this.ForType = ApiModel.ParseEnumValue<LicenseType>(data.String);
          return true;
        case "productType":
          this.ProductType = ApiModel.ParseEnumValue<ProductType>(data.String);
          return true;
        default:
          return base.WriteField(fieldName, data);
      }
    }
  }
}
