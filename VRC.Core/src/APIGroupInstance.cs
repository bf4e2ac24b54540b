/*
 * Extends the world-instance request body with group settings. The base dictionary is built first
 * and the three group keys are then assigned, so they replace any same-named base entries.
 */
using static BestHTTP.JSON.Json;
using System.Collections.Generic;

namespace VRC.Core
{
    /// <summary>
    /// An instance belonging to a group.
    /// </summary>
    public class APIGroupInstance : ApiWorldInstance
    {
        protected override Dictionary<string, Token> BuildRequest()
        {
            var data = base.BuildRequest();
            data["roleIds"] = Token.FromObject(roleIds);
            data["groupAccessType"] = Token.FromObject(groupAccessType);
            data["queueEnabled"] = Token.FromObject(queueEnabled);
            return data;
        }
    }
}
