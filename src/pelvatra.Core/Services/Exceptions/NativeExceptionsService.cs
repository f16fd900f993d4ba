/*
 * Initialize registers the subclass's HandleNativeException with the shared library as its native
 * crash listener; crash logs then arrive as a string.
 */
namespace pelvatra.Core.Services.Exceptions {
	public abstract class NativeExceptionsService : INativeExceptionsService {
		SharedLibrary.CrashHandlerMethods.NativeCrashAction crashCallback = null;
		#region INativeExceptionsService implementation

		public abstract void HandleNativeException (string logs);

		public void Initialize ()
		{
			crashCallback = HandleNativeException;
			SharedLibrary.CrashHandlerMethods.SetNativeCrashListener (crashCallback);
		}
		#endregion
	}
}
