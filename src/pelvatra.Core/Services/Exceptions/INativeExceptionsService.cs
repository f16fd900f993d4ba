namespace pelvatra.Core.Services.Exceptions
{
    /// <summary>
    /// Provides method to handle native exception
    /// </summary>
    public interface INativeExceptionsService
    {
        /// <summary>
        /// Initialize services, required to perform native exception handling
        /// </summary>
        void    Initialize();

        /// <summary>
        /// Handle native exception
        /// </summary>
        /// <param name="logs">Logs</param>
        void    HandleNativeException(string logs);
    }
}
