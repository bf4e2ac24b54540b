using System;
using System.Collections.Generic;
using System.Globalization;

namespace VRC.Core
{
    /// <summary>
    /// A stored file and its versions. A version of a file is addressed as
    /// "{API.BaseUrl}/file/{fileId}/{version}" and its image form as
    /// "{API.BaseUrl}/image/{fileId}/{version}/{size}".
    /// </summary>
    public class ApiFile : ApiModel
    {
        /// <summary>
        /// One version of a file. The constant latest stands for whichever version is newest; its
        /// URL names the file alone.
        /// </summary>
        public class FileVersion : ApiModel
        {
            public const int latest = -1;

            [ApiField] public int version { get; set; }
        }

        [ApiField(required = false)] public List<FileVersion> versions { get; set; }

        public ApiFile() : base("file")
        {
        }

        public FileVersion GetVersion(int version)
        {
            return versions?.Find(v => v.version == version);
        }

        public static string GetFileApiURL(string fileId, int versionId)
        {
            string url = ApiRoot() + "/file/" + fileId;
            return versionId == FileVersion.latest ? url : url + "/" + versionId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Accepts only URLs that GetFileApiURL builds for a numbered version; a URL of the latest
        /// version, or one on another host, gives false.
        /// </summary>
        public static bool TryParseFileIdAndVersionFromFileAPIUrl(string url, out string fileId, out int version)
        {
            fileId = null;
            version = 0;
            string prefix = ApiRoot() + "/file/";
            if (string.IsNullOrEmpty(url) || !url.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return false;

            string[] parts = url.Substring(prefix.Length).Split('/');
            if (parts.Length != 2 || parts[0].Length == 0) return false;
            if (!int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out version)) return false;

            fileId = parts[0];
            return true;
        }

        public static bool TryGetImageAPIUrlFromFileAPIUrl(string fileUrl, int size, out string imageApiUrl)
        {
            imageApiUrl = null;
            if (!TryParseFileIdAndVersionFromFileAPIUrl(fileUrl, out string fileId, out int version)) return false;

            imageApiUrl = ApiRoot() + "/image/" + fileId + "/" + version.ToString(CultureInfo.InvariantCulture) + "/" + size.ToString(CultureInfo.InvariantCulture);
            return true;
        }

        private static string ApiRoot()
        {
            return API.BaseUrl.TrimEnd('/');
        }
    }
}
