/*
 * Builds two domain allowlists from three remote config lists the first time either property is
 * read, then keeps them for the rest of the process, so later config reloads are not reflected. If
 * the remote config is not loaded at that moment, both lists are built empty and stay empty.
 */
using System.Collections.Generic;
using System.Linq;
using VRC.Core;

namespace VRC.Core
{
public static class UrlAllowlistConfig
    {
        private static readonly System.Lazy<(List<string> domainExplicitAllowlist, List<string> domainWildcardAllowlist)> _urlAllowlist = new(GetRemoteLists);

        private static (List<string> domainExplicitAllowlist, List<string> domainWildcardAllowlist) GetRemoteLists()
        {
            var domainExplicitAllowlist = new List<string>();
            var domainWildcardAllowlist = new List<string>();

            var remoteUrlLists = ConfigManager.RemoteConfig.GetList("urlList")
                .Concat(ConfigManager.RemoteConfig.GetList("imageHostUrlList"))
                .Concat(ConfigManager.RemoteConfig.GetList("stringHostUrlList"));
            
            // Every entry is cast to string, so the three config lists must hold only strings.
            var allDomainStrings = remoteUrlLists.Cast<string>().ToList();
            foreach (var domain in allDomainStrings)
            {
                // Null or empty entries are dropped.
                if (!string.IsNullOrEmpty(domain))
                {
                    // A wildcard entry feeds both lists. For example, "*.example.com" adds
                    // "example.com" to the explicit list and ".example.com", keeping the leading
                    // dot, to the wildcard list.
                    if (domain.StartsWith(@"*."))
                    {
                        domainExplicitAllowlist.Add(domain.Substring(2, domain.Length - 2));
                        domainWildcardAllowlist.Add(domain.Substring(1, domain.Length - 1));
                    }
                    else
                    {
                        domainExplicitAllowlist.Add(domain);
                    }
                }
            }
            return (domainExplicitAllowlist, domainWildcardAllowlist);
        }

        public static List<string> DomainExplicitAllowlist => _urlAllowlist.Value.domainExplicitAllowlist;

        public static List<string> DomainWildcardAllowlist => _urlAllowlist.Value.domainWildcardAllowlist;
    }
}
