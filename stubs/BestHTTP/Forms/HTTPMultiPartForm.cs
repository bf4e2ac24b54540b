// Stand-in for BestHTTP's multipart form: collects fields and files and gives the multipart/form-data body.
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace BestHTTP.Forms
{
    public class HTTPMultiPartForm
    {
        readonly List<(string name, string value, byte[] content, string fileName, string mimeType)> parts = new();

        /// <summary>
        /// A null value leaves the field out.
        /// </summary>
        public void AddField(string fieldName, string value)
        {
            if (value != null) parts.Add((fieldName, value, null, null, null));
        }

        public void AddBinaryData(string fieldName, byte[] content, string fileName, string mimeType)
        {
            parts.Add((fieldName, null, content, fileName, mimeType));
        }

        /// <summary>
        /// A fresh multipart/form-data body holding the parts in the order they were added.
        /// </summary>
        public HttpContent CreateContent()
        {
            var content = new MultipartFormDataContent();
            foreach (var part in parts)
            {
                if (part.content == null)
                {
                    content.Add(new StringContent(part.value), part.name);
                    continue;
                }
                var file = new ByteArrayContent(part.content);
                file.Headers.ContentType = MediaTypeHeaderValue.Parse(part.mimeType ?? "application/octet-stream");
                content.Add(file, part.name, part.fileName ?? part.name);
            }
            return content;
        }
    }
}
