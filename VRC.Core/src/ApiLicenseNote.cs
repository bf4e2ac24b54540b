/*
 * Holds one license note: its text and the time it was created.
 */
using System;

namespace VRC.Core
{
  public class ApiLicenseNote : ApiModel
  {
    [ApiField(required = false, name = "_created_at")]
    public DateTime CreatedAt { get; set; }

    [ApiField(required = false, name = "note")]
    public string Note { get; set; }
  }
}
