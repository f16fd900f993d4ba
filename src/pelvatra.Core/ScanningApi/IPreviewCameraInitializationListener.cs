namespace pelvatra.Core.ScanningApi
{
    /// <summary>
    /// Представляет обработчик события инициализации камеры
    /// </summary>
    public interface IPreviewCameraInitializationListener
    {
        /// <summary>
        /// Вызывается при изменении статуса инициализации камеры
        /// </summary>
        void InitializationStatusChanged(bool isInitialized, bool isError);
    }
}
