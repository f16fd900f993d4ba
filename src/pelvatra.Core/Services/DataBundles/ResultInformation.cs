namespace pelvatra.Core.Services.DataBundles
{
	/// <summary>
	/// Stores results information coming from the cloud.
	/// </summary>
	public class ResultInformation
	{
		/// <summary>
		/// Gets or sets the u scale.
		/// </summary>
		/// <value>The u scale.</value>
		public double uScale { get; set;}

		/// <summary>
		/// Gets or sets the v scale.
		/// </summary>
		/// <value>The v scale.</value>
		public double vScale { get; set;}

		/// <summary>
		/// Gets or sets the height of the model.
		/// </summary>
		/// <value>The height of the model.</value>
		public double modelHeight { get; set;}

		/// <summary>
		/// Gets or sets the stat_data.
		/// </summary>
		/// <value>The stat_data.</value>
		public string stat_data { get; set;}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="pelvatra.Core.Services.DataBundles.ResultInformation"/> stierlitz.
		/// </summary>
		/// <value><c>true</c> if stierlitz; otherwise, <c>false</c>.</value>
		public bool stierlitz { get; set;}
	}
}
