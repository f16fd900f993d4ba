using pelvatra.Core.Services.Database.Data;
using System.Threading.Tasks;

namespace pelvatra.Core.ScanningApi
{
    /// <summary>
    /// Preview camera abstraction. Initialization status arrives through the listener rather than a
    /// return value, so the listener should be set before relying on capture. TakePictureAsync
    /// reports the outcome as a bool. The angle and sensor size arrays have an element order
    /// defined by each implementation.
    /// </summary>
    public interface IPreviewCamera
    {
        /// <summary>
        /// Делает кадр, и сохраняет его в заданный файл.
        /// </summary>
        Task<bool> TakePictureAsync(string imagePath);

        /// <summary>
        /// Задает обработчик изменения статуса инициализации камеры
        /// </summary>
        void SetInitializationListener(IPreviewCameraInitializationListener listener);

        /// <summary>
        /// Перезапускает запись потока, если ранее был вызыван StopCapturing, или
        /// обработка была прервана по ошибке.
        /// </summary>
        void RestartCapturing();

        /// <summary>
        /// Переключает камеру, если их несколько.
        /// </summary>
        void SwitchCamera();

        /// <summary>
        /// Возвращает физическую длину фокуса переднаней камеры
        /// </summary>
        /// <returns>The physical focal length.</returns>
        float GetPhysicalFocalLength();

        /// <summary>
        /// Возвращает углы обзора камеры
        /// </summary>
        /// <returns>The view angles.</returns>
        float[] GetViewAngles();

        /// <summary>
        /// Возвращает физический размер сенсора камеры
        /// </summary>
        /// <returns>The sensor physical size.</returns>
        float[] GetSensorPhysicalSize();

        /// <summary>
        /// Получает текущую камеру
        /// </summary>
        /// <returns>Camera facing.</returns>
        CameraFacing GetCameraFacing();
    }
}
