namespace U8Portal.Rights
{
	/// <summary>
	/// The account, year and database that rights are looked up in
	/// </summary>
	public class RightsProvider
	{
		public string AccID { get; set; }

		public string AccYear { get; set; }

		public string ConnectionString { get; set; }
	}
}
