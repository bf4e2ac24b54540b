/*
 * Immutable pair of a localization key and the fallback text given with it.
 */
using System;

namespace VRC.Core
{
  [Serializable]
  public class ApiLocalizableString
  {
    public readonly string key;
    public readonly string fallback;

    public ApiLocalizableString(string key, string fallback)
    {
      this.key = key;
      this.fallback = fallback;
    }
  }
}
