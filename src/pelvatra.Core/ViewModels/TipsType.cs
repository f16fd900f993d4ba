/*
 * Lists the kinds of tips: lighting, distance, glasses and standing still.
 */
namespace pelvatra.Core.ViewModels
{
    public enum TipsType
    {
        TipLight,
        TipDistance,
        TipGlasses,
        TipStandStill
    }
}
