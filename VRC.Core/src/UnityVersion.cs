using System.Globalization;

namespace VRC.Core
{
    /// <summary>
    /// A Unity engine version such as "2022.3.22f1": major.minor.patch, then the release type and
    /// its number. The default value has major 0, which AssetVersion reads as not parsed.
    /// </summary>
    public struct UnityVersion
    {
        public int major;

        /// <summary>
        /// Needs at least major.minor.patch with numeric major and minor and a patch that starts
        /// with a digit; anything after the patch number (type letter, suffixes) is accepted.
        /// </summary>
        public static bool TryParse(string text, out UnityVersion version)
        {
            version = default;
            if (string.IsNullOrEmpty(text)) return false;

            string[] parts = text.Split('.');
            if (parts.Length < 3) return false;
            if (!int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out int parsedMajor) || parsedMajor <= 0) return false;
            if (!int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out _)) return false;
            if (parts[2].Length == 0 || !char.IsDigit(parts[2][0])) return false;

            version.major = parsedMajor;
            return true;
        }
    }
}
