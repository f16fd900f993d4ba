using System;

namespace pelvatra.Core.ScanningApi
{
    /// <summary>
    /// Takes the camera as a raw native pointer. According to its summary, LockParams must run
    /// before the camera parameters can be read.
    /// </summary>
    public interface INativeCamera
    {
        /// <summary>
        /// Инициализирует обработку.
        /// </summary>
        /// <param name="cameraApi">Объект, представляющий API камеры</param>
        bool Initialize(IntPtr cameraApi);

        /// <summary>
        /// Фиксирует параметры камеры, делая их доступными для получения
        /// </summary>
        void LockParams();

        /// <summary>
        /// Выполняет остановку текущей операции
        /// </summary>
        void Stop();
    }
}
