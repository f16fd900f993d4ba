/*
 * Adapts a raw window handle to IWin32Window so Uninstall can make that window the MessageBox
 * owner.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;


namespace pelvatra.Windows.Installers.InstallerActions
{
    public class WindowWrapper : IWin32Window
    {
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    } 
}
