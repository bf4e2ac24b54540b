/*
 * Models a calendar event as the API returns it, with required scheduling and description fields
 * and many optional ones. UpdateData merges another entry into this one and keeps current values
 * wherever the incoming entry carries nothing. WriteField hooks field deserialization: when the
 * platforms array arrives, it is also translated into supportedPlatforms flags before the base
 * handler receives the field.
 */
using System;
using System.Collections.Generic;
using static BestHTTP.JSON.Json;

namespace VRC.Core
{
    public class APICalendarEntry : ApiModel
    {
        public APICalendarEntry()
        {
        }
        
        [ApiField]
        public string ownerId { get; set; }
        [ApiField]
        public InstanceAccessType accessType { get; set; }
        [ApiField]
        public DateTime startsAt { get; set; }
        [ApiField]
        public DateTime endsAt { get; set; }
        [ApiField]
        public string title { get; set; }
        [ApiField]
        public string description { get; set; }
        [ApiField]
        public string category { get; set; }
        [ApiField(required = false)]
        public string shortCode { get; set; }
        [ApiField(required = false)]
        public string type { get; set; }
        [ApiField(required = false)]
        public bool isDraft { get; set; }
        [ApiField(required = false)]
        public string imageId { get; set; }
        [ApiField(required = false)]
        public string imageUrl { get; set; }
        [ApiField(required = false)]
        public List<string> roleIds { get; set; }
        [ApiField(required = false)]
        public List<string> tags { get; set; }
        [ApiField(required = false)]
        public List<string> platforms { get; set; }
        [ApiField(required = false)]
        public List<string> languages { get; set; }
        [ApiField(required = false)]
        public string parentId { get; set; }
        [ApiField(required = false)]
        public int hostEarlyJoinMinutes { get; set; }
        [ApiField(required = false)]
        public int guestEarlyJoinMinutes { get; set; }
        [ApiField(required = false)]
        public int closeInstanceAfterEndMinutes { get; set; }
        [ApiField(required = false)]
        public bool usesInstanceOverflow { get; set; }
        [ApiField(required = false)]
        public DateTime deletedAt { get; set; }
        [ApiField(required = false)]
        public APICalendarEntryUserInterest userInterest { get; set; }
        [ApiField(required = false)]
        public bool featured { get; set; }
        [ApiField(required = false)]
        public int interestedUserCount { get; set; }

        /// <summary>
        /// Reference fields (id, strings, lists, userInterest) take the incoming value only when it
        /// is non-null. The three DateTime fields take it only when it differs from
        /// default(DateTime), so a partial entry cannot blank them. Value-type fields (accessType,
        /// isDraft, the minute counts, usesInstanceOverflow) are copied unconditionally, so an
        /// incoming 0 or false overwrites a value already set. shortCode, featured and
        /// interestedUserCount are left untouched, and lists are assigned by reference rather than
        /// copied.
        /// </summary>
        private void UpdateData(APICalendarEntry entry)
        {
            id = entry.id ?? id;
            ownerId = entry.ownerId ?? ownerId;
            accessType = entry.accessType;
            type = entry.type ?? type;
            startsAt = entry.startsAt != default ? entry.startsAt : startsAt;
            endsAt = entry.endsAt != default ? entry.endsAt : endsAt;
            deletedAt = entry.deletedAt != default ? entry.deletedAt : deletedAt;
            title = entry.title ?? title;
            description = entry.description ?? description;
            category = entry.category ?? category;
            isDraft = entry.isDraft;
            imageId = entry.imageId ?? imageId;
            imageUrl = entry.imageUrl ?? imageUrl;
            roleIds = entry.roleIds ?? roleIds;
            tags = entry.tags ?? tags;
            platforms = entry.platforms ?? platforms;
            languages = entry.languages ?? languages;
            parentId = entry.parentId ?? parentId;
            hostEarlyJoinMinutes = entry.hostEarlyJoinMinutes;
            guestEarlyJoinMinutes = entry.guestEarlyJoinMinutes;
            closeInstanceAfterEndMinutes = entry.closeInstanceAfterEndMinutes;
            usesInstanceOverflow = entry.usesInstanceOverflow;
            userInterest = entry.userInterest ?? userInterest;
        }

        protected override bool WriteField(string fieldName, Token data)
        {
            if (fieldName == "platforms")
            {
                // Reset first so flags from an earlier platforms value do not linger; if data is
                // not an array, the result stays None.
                supportedPlatforms = SupportedPlatforms.None;

                var platforms = data.TryGetArray();
                if (platforms != null)
                {
                    foreach (var platform in platforms)
                    {
                        var platformStr = platform.ToString();
                        if (string.IsNullOrEmpty(platformStr))
                            continue;

                        // Matching is exact and case-sensitive, and unknown names are skipped. For
                        // example, ["android","ios","linux"] yields Android | iOS.
                        switch (platformStr)
                        {
                            case "android":
                                supportedPlatforms |= SupportedPlatforms.Android;
                                break;
                            case "ios":
                                supportedPlatforms |= SupportedPlatforms.iOS;
                                break;
                            case "standalonewindows":
                                supportedPlatforms |= SupportedPlatforms.StandaloneWindows;
                                break;
                        }
                    }
                }
            }
            
            // Reached for every field, including platforms, so the base handler also receives the
            // platforms token after the flags are set.
            return base.WriteField(fieldName, data);
        }
    }
}
