/*
 * Looks up hair data for a sample by its name string.
 */
namespace pelvatra.Core.Services.Samples.Hair
{
    public interface ISampleHairService
    {
        HairData GetHairData(string hairName);
    }
}
