using System;
using System.Text;
using static BestHTTP.JSON.Json;

namespace VRC.Core
{
    /// <summary>
    /// Carries one reply of the web API to the caller: API hands the reply to Validate, then calls
    /// OnSuccess or OnError with this container. Subclasses read the body into Data in the shape
    /// they need.
    /// </summary>
    public class ApiContainer
    {
        public Action<ApiContainer> OnSuccess;

        public Action<ApiContainer> OnError;

        /// <summary>
        /// Backing store of Error, passed by ref to the model filling.
        /// </summary>
        protected string responseError;

        public string Error
        {
            get => responseError;
            set => responseError = value;
        }

        /// <summary>
        /// The decoded reply. On an error reply, a JSON object body is kept here as
        /// Dictionary&lt;string, object&gt; (nested objects and arrays in the same plain form).
        /// </summary>
        public object Data { get; protected set; }

        public ApiModel Model { get; set; }

        /// <summary>
        /// The HTTP status of the reply, 0 when no reply came.
        /// </summary>
        public int Code { get; private set; }

        public bool PassedValidation { get; private set; }

        /// <summary>
        /// Takes over the outcome of a finished container: Data, Error, Code and PassedValidation.
        /// The Model stays, since it belongs to this container's own model type.
        /// </summary>
        public void setFromContainer(ApiContainer other)
        {
            Data = other.Data;
            Error = other.Error;
            Code = other.Code;
            PassedValidation = other.PassedValidation;
        }

        /// <summary>
        /// The base check: an error status fails with the server's error.message (or a message
        /// naming the status) and keeps the body in Data; a success keeps the decoded body in Data.
        /// </summary>
        protected virtual bool Validate(bool success, Func<byte[]> readData, Func<string> readTextData)
        {
            var body = Decode(readTextData());
            if (success)
            {
                Data = body.Value;
                return true;
            }

            var error = body.TryGetObject();
            Data = error?.ToLegacyDict();
            string message = null;
            if (error != null && error.TryGetValue("error", out var details) && details.TryGetObject() is { } detailObject
                && detailObject.TryGetValue("message", out var text))
            {
                message = text.String;
            }
            Error = message ?? Error ?? $"Request failed with HTTP status {Code}.";
            return false;
        }

        /// <summary>
        /// Runs the reply through Validate and then the matching callback. A transport failure
        /// comes with code 0 and its message. Exceptions from Validate fail the reply.
        /// </summary>
        internal void Receive(int code, byte[] body, string transportError = null)
        {
            Data = null;
            Error = transportError;
            Code = code;
            bool passed;
            try
            {
                passed = Validate(code >= 200 && code < 300, () => body, () => Encoding.UTF8.GetString(body));
            }
            catch (Exception e)
            {
                Error = e.Message;
                passed = false;
            }
            if (!passed && Error == null) Error = "The reply could not be read.";
            Complete(passed);
        }

        /// <summary>
        /// Calls back for a result that needed no reply, such as a model served from the cache.
        /// </summary>
        internal void Complete(bool passed)
        {
            PassedValidation = passed;
            try
            {
                (passed ? OnSuccess : OnError)?.Invoke(this);
            }
            catch (Exception e)
            {
                Logger.LogError($"A request callback failed: {e}", "API");
            }
        }
    }
}
