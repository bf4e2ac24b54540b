/*
 * Models a named avatar style with who last modified it and its creation and update times. The
 * constructor sets Endpoint to avatarStyle rather than passing it to a base constructor.
 */
using System;
using static BestHTTP.JSON.Json;

namespace VRC.Core
{
    public class ApiAvatarStyle : ApiModel
    {
        public ApiAvatarStyle()
        {
            Endpoint = "avatarStyle";
        }

        [ApiField]
        public string styleName { get; set; }
        
        [ApiField]
        public string lastModifiedById { get; set; }

        [ApiField]
        public string lastModifiedByDisplayName { get; set; }

        [ApiField]
        public DateTime created_at { get; set; }

        [ApiField]
        public DateTime updated_at { get; set; }
    }
}
