using System.Configuration;
using System.Web;

using U8Portal.Data;
using SelsaRo.U8.Portal.Security.Login;

namespace U8Portal.Configuration
{
	/// <summary>
	/// Settings and state of the current request's portal
	/// </summary>
	public class PortalSettings
	{
		/// <summary>
		/// The request's signed-in user
		/// </summary>
		public static User CurrentUser
		{
			get { return new User(HttpContext.Current.User); }
		}

		/// <summary>
		/// True when all portals share one user base (appSettings key UseSingleUserBase)
		/// </summary>
		public static bool UseSingleUserBase
		{
			get { return string.Equals(ConfigurationManager.AppSettings["UseSingleUserBase"], "true", System.StringComparison.OrdinalIgnoreCase); }
		}

		/// <summary>
		/// The connection string of the current portal connection
		/// </summary>
		public static string PortalConnString
		{
			get { return DataProvider.Instance().PortalConnection.BuildSqlServerConnString(); }
		}
	}
}
