/*
 * Declares the export operations together with account-type flags that callers can read to choose
 * between them. Non-commercial export is a synchronous call by bundle id, while the other exports
 * are asynchronous and report an ExportStatus.
 */
using System.Threading.Tasks;
using pelvatra.Core.Services.Database.Data;


namespace pelvatra.Core.Services.Sharing.Export
{
    public interface IExportService
    {
		bool IsCommercial { get; }
		bool IsIndividualBusiness { get; }
		bool IsCorporateBusiness { get; }
		bool IsUserPartnerShop { get; }
		string ExportButtonLabel { get; }

		bool IsUserHasFixedExport { get; }

		void ExportBundleForNonCommercial(int bundleId);

		/// <summary>
		/// Takes the whole DataBundle, whereas the email variant takes only the bundle id.
		/// </summary>
		Task<ExportStatus> ExportBundleAsync(DataBundle bundle, string name, string description, string exportCategory);
		Task<ExportStatus> ExportBundleByEmailAsync(int bundleId, string name, string description, string emails);
    }
}
