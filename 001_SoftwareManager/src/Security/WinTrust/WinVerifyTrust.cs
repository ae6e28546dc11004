/*
 * Numeric enums for the WinVerifyTrust data structure's choice, revocation, state action and UI
 * fields. Their values must equal the native constants.
 */
namespace Security.WinTrust
{
  internal enum WinTrustDataChoice : uint
  {
    File = 1,
    /// <summary>
    /// The values follow File = 1, so Catalog is 2, Blob is 3, Signer is 4 and Certificate is 5.
    /// </summary>
    Catalog,
    Blob,
    Signer,
    Certificate
  }

  internal enum WinTrustDataRevocationChecks : uint
  {
    None = 0x00000000,
    WholeChain = 0x00000001
  }

  internal enum WinTrustDataStateAction : uint
  {
    Ignore = 0x00000000,
    Verify = 0x00000001,
    Close = 0x00000002,
    AutoCache = 0x00000003,
    AutoCacheFlush = 0x00000004
  }

  internal enum WinTrustDataUIChoice : uint
  {
    All = 1,
    None,
    NoBad,
    NoGood
  }

  internal enum WinTrustDataUIContext : uint
  {
    Execute = 0,
    Install = 1
  }
}
