namespace pelvatra.Core.ScanningApi
{
    /// <summary>
    /// Представляет направление относительно камеры.
    /// </summary>
    public enum CameraFacing
    {
        /// <summary>
        /// Камера, показывающая в переда
        /// </summary>
        Front,

        /// <summary>
        /// Камера, смотрящая назад
        /// </summary>
        Back,
    }
}
