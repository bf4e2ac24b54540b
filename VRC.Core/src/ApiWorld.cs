using System.Collections.Generic;

namespace VRC.Core
{
    public class ApiWorld : ApiContentModel<ApiWorld>
    {
        public ApiWorld() : base("worlds")
        {
        }

        /// <summary>
        /// The world's instances the server listed with it, if it listed any.
        /// </summary>
        [ApiField(required = false)]
        public List<ApiWorldInstance> worldInstances { get; set; }
    }
}
