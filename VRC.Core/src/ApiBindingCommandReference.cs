/*
 * Describes a named command with a list of parameters and renders it as readable text.
 */
using JetBrains.Annotations;
using System.Collections.Generic;

namespace VRC.Core
{
    [PublicAPI]
    public class ApiBindingCommandReference : ApiModel
    {
        [ApiField(required = false)]
        public string command { get; set; }

        [ApiField(required = false)]
        public List<string> parameters { get; set; }

        [ApiField(required = false)]
        public string name { get; set; }

        public ApiBindingCommandReference()
        {
            // Every instance gets its type's full name as its id, so all instances share one id.
            this.id = this.GetType().FullName;
        }

        public override string ToString()
        {
            var commandStr = !string.IsNullOrEmpty(this.command) ? this.command : "<no command name>";
            var paramStr = this.parameters != null ? string.Join(",", this.parameters) : "";
            // With command Jump and parameters a and b this yields Jump(a,b); a null list gives
            // Jump().
            return commandStr + "(" + paramStr + ")";
        }
    }
}
