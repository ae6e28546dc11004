/*
 * Declares the Windows Firewall COM types the program uses, embedded as interop types.
 * TypeIdentifier marks each one as equivalent to the type with the same scope and name in other
 * assemblies. A caller takes Rules from an INetFwPolicy2, then enumerates or adds INetFwRule
 * objects. Those objects carry a rule's name, program path, direction, interface types, enabled
 * flag and action. Each Guid and DispId must match the native type library, or the calls fail to
 * bind.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
  [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_ACTION_")]
  public enum NET_FW_ACTION_
  {
    /// <summary>
    /// The values are implicit, so BLOCK is 0, ALLOW is 1 and MAX is 2.
    /// </summary>
    NET_FW_ACTION_BLOCK,
    NET_FW_ACTION_ALLOW,
    NET_FW_ACTION_MAX
  }

  [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_RULE_DIRECTION_")]
  public enum NET_FW_RULE_DIRECTION_
  {
    /// <summary>
    /// Numbering starts at 1, so OUT is 2 and MAX is 3. These must match the native constants.
    /// </summary>
    NET_FW_RULE_DIR_IN = 1,
    NET_FW_RULE_DIR_OUT,
    NET_FW_RULE_DIR_MAX
  }

  [Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
  [ComImport]
  [TypeIdentifier]
  public interface INetFwPolicy2
  {
    /// <summary>
    /// Only the rules collection is declared on the policy. It is read-only and returns a COM
    /// interface.
    /// </summary>
    [DispId(7)]
    INetFwRules Rules { [DispId(7), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
  }

  [Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2")]
  [ComImport]
  [TypeIdentifier]
  public interface INetFwRule
  {
    [DispId(1)]
    string Name { [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    [DispId(3)]
    string ApplicationName { [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    [DispId(11)]
    NET_FW_RULE_DIRECTION_ Direction { [DispId(11), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [DispId(11), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }

    [DispId(13)]
    string InterfaceTypes { [DispId(13), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(13), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    [DispId(14)]
    bool Enabled { [DispId(14), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [DispId(14), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }

    [DispId(18)]
    NET_FW_ACTION_ Action { [DispId(18), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [DispId(18), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In] set; }
  }

  [Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009")]
  [ComImport]
  [TypeIdentifier]
  public interface INetFwRules : IEnumerable
  {
    /// <summary>
    /// Add hands a rule object to the firewall's rule collection.
    /// </summary>
    [DispId(2)]
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    void Add([In][MarshalAs(UnmanagedType.Interface)] INetFwRule rule);

    /// <summary>
    /// DispId -4 is the standard COM new-enumerator member. The custom marshaler wraps the returned
    /// IEnumVARIANT as a .NET IEnumerator, so foreach over the collection yields rule objects. The
    /// new modifier hides IEnumerable.GetEnumerator.
    /// </summary>
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [DispId(-4)]
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    new IEnumerator GetEnumerator();
  }
}
