/*
 * Preview lifecycle stages: not started, calculating, then ready.
 */
namespace pelvatra.Core.Services.DataBundles
{
	public enum LocalPreviewState
	{
		NotStarted,
		Calculating,
		Ready
	}
}
