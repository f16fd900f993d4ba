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
    string TargetPath {
    [DispId(1005)]
    [return: MarshalAs(UnmanagedType.BStr)]
    get;
    [param: In]
    [param: MarshalAs(UnmanagedType.BStr)]
    [DispId(1005)]
    set; }
    string WorkingDirectory {
    [DispId(1007)]
    [return: MarshalAs(UnmanagedType.BStr)]
    get;
    [param: In]
    [param: MarshalAs(UnmanagedType.BStr)]
    [DispId(1007)]
    set; }
    [DispId(2001)]
    void Save();
  }
}
