/*
 * Declares the Windows Script Host shell and shortcut COM types as embedded interop types, with
 * only the members the installer uses.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary {

  [ComImport]
  [DefaultMember("FullName")]
  [TypeIdentifier]
  [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
  public interface IWshShortcut
  {
    /// <summary>
    /// The gap members reserve the vtable slots of undeclared members, so TargetPath,
    /// WorkingDirectory and Save land on their correct entries.
    /// </summary>
    void _VtblGap1_10();
    string TargetPath {
    [DispId(1005)]
    [return: MarshalAs(UnmanagedType.BStr)]
    get;
    [param: In]
    [param: MarshalAs(UnmanagedType.BStr)]
    [DispId(1005)]
    set; }
    void _VtblGap2_2();
    string WorkingDirectory {
    [DispId(1007)]
    [return: MarshalAs(UnmanagedType.BStr)]
    get;
    [param: In]
    [param: MarshalAs(UnmanagedType.BStr)]
    [DispId(1007)]
    set; }
    void _VtblGap3_1();
    [DispId(2001)]
    void Save();
  }

  /// <summary>
  /// CoClass lets "new WshShell()" create the WshShellClass COM object behind this interface.
  /// </summary>
  [ComImport]
  [TypeIdentifier]
  [Guid("41904400-BE18-11D3-A28B-00104BD35090")]
  [CoClass(typeof(WshShellClass))]
  public interface WshShell
  {
    void _VtblGap1_4();
    [DispId(1002)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    object CreateShortcut([In] [MarshalAs(UnmanagedType.BStr)] string PathLink);
  }

  [ComImport]
  [Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")]
  public class WshShellClass
  {
  }
}
