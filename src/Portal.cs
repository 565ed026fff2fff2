using System.Configuration;
using System.Data.SqlClient;

using U8Portal.Data;

namespace U8Portal
{
	/// <summary>
	/// Portal-wide values from the application's configuration file
	/// </summary>
	public class Portal
	{
		/// <summary>
		/// The default portal connection: the SqlClient connection string in the appSettings key
		/// PortalDefaultConnection
		/// </summary>
		public static Connection PortalDefaultConnection
		{
			get
			{
				SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConfigurationManager.AppSettings["PortalDefaultConnection"]);
				return new Connection(builder.DataSource, builder.InitialCatalog, builder.UserID, builder.Password);
			}
		}
	}
}
