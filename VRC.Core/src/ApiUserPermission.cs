/*
 * A single permission record: its name, owner id and a free-form data map, all optional;
 * ApiUserPermissions looks these up by name.
 */
using System.Collections.Generic;
using VRC.Core;

namespace VRC.Core
{
    public class ApiUserPermission : ApiModel
    {
        [ApiField(required = false)]
        public string ownerId { get; set; }
        [ApiField(required = false)]
        public string name { get; set; }
        [ApiField(required = false)]
        public Dictionary<string, object> data { get; set; }
    }
}
