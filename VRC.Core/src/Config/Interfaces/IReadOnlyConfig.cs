using System.Collections.Generic;

namespace VRC.Core.Config.Interfaces
{
    /// <summary>
    /// The readers the code uses on a loaded config.
    /// </summary>
    public interface IReadOnlyConfig
    {
        IReadOnlyList<object> GetList(string key);

        object GetObjectAtPath(string path);
    }
}
