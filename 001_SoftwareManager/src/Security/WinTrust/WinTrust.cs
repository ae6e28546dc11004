using System;
using System.Runtime.InteropServices;

namespace Security.WinTrust
{
  /// <summary>
  /// The values of WinVerifyTrust that the signature check looks at. Success means the embedded
  /// signature verified up to a trusted root; any other value is a reason why it did not.
  /// </summary>
  internal enum WinVerifyTrustResult : uint
  {
    Success = 0,
    ProviderUnknown = 0x800B0001
  }

  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
  internal struct WinTrustFileInfo
  {
    public uint StructSize;
    public string FilePath;
    public IntPtr File;
    public IntPtr KnownSubject;
  }

  /// <summary>
  /// Field order and sizes follow WINTRUST_DATA; FileInfo is the union member that UnionChoice
  /// File selects.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct WinTrustData
  {
    public uint StructSize;
    public IntPtr PolicyCallbackData;
    public IntPtr SIPClientData;
    public WinTrustDataUIChoice UIChoice;
    public WinTrustDataRevocationChecks RevocationChecks;
    public WinTrustDataChoice UnionChoice;
    public IntPtr FileInfo;
    public WinTrustDataStateAction StateAction;
    public IntPtr StateData;
    public IntPtr URLReference;
    public uint ProvFlags;
    public WinTrustDataUIContext UIContext;
    public IntPtr SignatureSettings;
  }

  internal static class WinTrust
  {
    /// <summary>
    /// WINTRUST_ACTION_GENERIC_VERIFY_V2: the Authenticode policy for a file's embedded signature.
    /// </summary>
    private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

    /// <summary>
    /// INVALID_HANDLE_VALUE as the window tells WinVerifyTrust that no user can answer a prompt.
    /// </summary>
    private static readonly IntPtr NoInteractiveUser = new IntPtr(-1);

    [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
    private static extern WinVerifyTrustResult WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);

    /// <summary>
    /// Verifies the signature embedded in the file without showing any UI. No state is kept open,
    /// so nothing needs to be closed afterwards.
    /// </summary>
    public static WinVerifyTrustResult InspectEmbeddedSignature(string fileName)
    {
      WinTrustFileInfo fileInfo = new WinTrustFileInfo();
      fileInfo.StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
      fileInfo.FilePath = fileName;

      IntPtr fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
      Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
      try
      {
        WinTrustData data = new WinTrustData();
        data.StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
        data.UIChoice = WinTrustDataUIChoice.None;
        data.RevocationChecks = WinTrustDataRevocationChecks.None;
        data.UnionChoice = WinTrustDataChoice.File;
        data.FileInfo = fileInfoPtr;
        data.StateAction = WinTrustDataStateAction.Ignore;
        data.UIContext = WinTrustDataUIContext.Execute;

        return WinVerifyTrust(NoInteractiveUser, GenericVerifyV2, ref data);
      }
      finally
      {
        Marshal.DestroyStructure(fileInfoPtr, typeof(WinTrustFileInfo));
        Marshal.FreeHGlobal(fileInfoPtr);
      }
    }
  }
}
