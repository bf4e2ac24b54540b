/*
 * Models an auth continuation reply: a continue token, the requested field names, and a reserved
 * display name with its expiry time, all set only inside this assembly.
 */
using System;
using static BestHTTP.JSON.Json;
using JetBrains.Annotations;

namespace VRC.Core
{
  public class ApiAuthContinue : ApiModel
  {
    [ApiField]
    public string continueToken { get; internal set; }

    [ApiField]
    public string[] requestedFields { get; internal set; }
    
    [ApiField]
    public ReservedName reservedName { get; internal set; }

    public class ReservedName : ApiModel {
      [ApiField]
      public string displayName { get; internal set; }
      [ApiField]
      public DateTime expires { get; internal set; }
    }
  }
}
