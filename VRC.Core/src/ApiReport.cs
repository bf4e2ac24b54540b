/*
 * Models a moderation report and holds the static calls that submit, list and delete reports on
 * the "moderationReports" endpoint. Each call wraps its callbacks in a container and sends the
 * request. The reply is read back as a typed model: ApiReportResponse after a submission and
 * ApiReportsContainer after a fetch. A delete reports only success or the error text. Every
 * callback may be null, since each one is invoked with ?.
 */
using System;
using System.Collections.Generic;
using BestHTTP.JSON;
using static BestHTTP.JSON.Json;

namespace VRC.Core
{
    public class ApiReport : ApiModel
    {
        [ApiField]
        public string type { get; set; }
        
        [ApiField]
        public string category { get; set; }
        
        [ApiField]
        public string reason { get; set; }
        
        [ApiField]
        public string contentId { get; set; }
        
        [ApiField]
        public string description { get; set; }
        
        [ApiField(required = false)]
        public ApiReportDetails details { get; set; }
        
        [ApiField(isApiWritableOnly = true)]
        public string contentName { get; set; }
        
        [ApiField(required = false, isApiWritableOnly = true)]
        public string contentThumbnailImageUrl { get; set; }
        
        public static void AddReport(ApiReport report, Action<ApiReportResponse> successCallback, Action<string> errorCallback)
        {
            // Once the reply passes validation, the container fills an ApiReportResponse; success
            // hands that model to the caller through container.Model.
            ApiContainer c = new ApiModelContainer<ApiReportResponse>
            {
                OnSuccess = delegate(ApiContainer container)
                {
                    successCallback?.Invoke(container.Model as ApiReportResponse);
                },
                OnError = delegate(ApiContainer container)
                {
                    errorCallback?.Invoke(container.Error);
                }
            };
            // The body is built from the report's API fields at the moment of the call, so later
            // changes to the report object are not sent.
            API.SendPostRequest("moderationReports", c, report.ExtractApiFields());
        }
        
        public static void FetchReports(string type, string reportStatus, int offset, Action<ApiReportsContainer> successCallback, Action<string> errorCallback)
        {
            Dictionary<string, Token> requestData = new Dictionary<string, Token>();
            // A null or empty type or status is left out of the query rather than sent as an empty
            // filter.
            if (!string.IsNullOrEmpty(type))
            {
                requestData["type"] = Token.FromObject(type);
            }
            if (!string.IsNullOrEmpty(reportStatus))
            {
                requestData["status"] = Token.FromObject(reportStatus);
            }
            // The offset is sent only when it is positive, so 0 and negative values both ask for
            // the first page.
            if (offset > 0)
            {
                requestData["offset"] = Token.FromObject(offset);
            }
            // Every fetch is limited to reports by the current user, so APIUser.CurrentUser must
            // be set before calling.
            requestData["reportingUserId"] = Token.FromObject(APIUser.CurrentUser.id);
            var c = new ApiModelContainer<ApiReportsContainer>
            {
                OnSuccess = delegate(ApiContainer container)
                {
                    successCallback?.Invoke(container.Model as ApiReportsContainer);
                },
                OnError = delegate(ApiContainer container)
                {
                    errorCallback?.Invoke(container.Error);
                }
            };
            API.SendGetRequest("moderationReports", c, requestData);
        }
        
        public static void DeleteReport(string reportId, Action successCallback, Action<string> errorCallback)
        {
            // An ApiDictContainer with no required fields accepts any JSON object reply, and the
            // body is ignored on success.
            ApiContainer c = new ApiDictContainer
            {
                OnSuccess = delegate
                {
                    successCallback?.Invoke();
                },
                OnError = delegate(ApiContainer container)
                {
                    errorCallback?.Invoke(container.Error);
                }
            };
            API.SendDeleteRequest($"moderationReports/{reportId}", c);
        }
    }
}
