using System.Collections.Generic;
using System.Linq;

namespace VRC.Core
{
    public static class Tools
    {
        /// <summary>
        /// The version of this library, as its assembly carries it.
        /// </summary>
        public static string SdkVersion => typeof(Tools).Assembly.GetName().Version?.ToString();

        /// <summary>
        /// Cuts the text to at most maxLength characters; null stays null.
        /// </summary>
        public static string Truncate(string value, int maxLength)
        {
            return value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        /// <summary>
        /// Each value as its text; a null value stays null.
        /// </summary>
        public static Dictionary<string, string> ObjDictToStringDict(IReadOnlyDictionary<string, object> dict)
        {
            return dict.ToDictionary(pair => pair.Key, pair => pair.Value?.ToString());
        }
    }
}
