/*
 * Contract to start an async calculation for a bundle id and to ask whether one is running.
 */
namespace pelvatra.Core.Services.DataBundles
{
    using System.Threading.Tasks;

    public interface ILocalCalculationService
    {
        bool      IsCalculating();

        Task<bool>  CalculateAsync(int bundleId);
    }
}
