/*
 * Platform utilities contract covering on-screen keyboard control, free disk and RAM figures, and
 * closing the application.
 */
namespace pelvatra.Core.Services.Application
{
    public interface ISystemUtilsService
    {
        void    ShowKeyboard ();
        void    HideKeyboard ();
        bool    IsKeyboardVisible { get; }
        long    GetFreeDiskSpace();
        long    GetFreeMBytesRAM();
        void    CloseApplication();
    }
}
