using System;

namespace torneTo.Web.Common
{
  // ReSharper disable once InconsistentNaming
  [Flags]
  public enum ConfigurationStateFields
  {
    /// <summary>
    /// The values are powers of two, so states combine; for example, Vso | Oauth = 72.
    /// </summary>
    Standalone = 1,
    Embed = 2,
    Tfs = 4,
    Vso = 8,
    OM = 16,
    Rest = 32,
    Oauth = 64,
    AccessToken = 128,
    ShowLoginDialog = 256,
  }
}
