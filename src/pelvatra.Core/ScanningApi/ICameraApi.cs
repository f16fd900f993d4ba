namespace pelvatra.Core.ScanningApi
{
    /// <summary>
    /// Camera queries. The name and firmware come back through out parameters beside a bool result.
    /// </summary>
    public interface ICameraApi
    {
        /// <summary>
        /// Возвращает название и версию прошивки текущей камеры
        /// </summary>
        bool GetNameAndFW(out string name, out string firmware);

        /// <summary>
        /// Возвращает частоту, с которой камера отдает данные
        /// </summary>
        int KeyFrameRate();
    }
}
