using System.Web;

namespace U8Portal.Settings
{
	/// <summary>
	/// Paths of the running application
	/// </summary>
	public class Path
	{
		/// <summary>
		/// The application's virtual root without a trailing slash: empty for the site root
		/// </summary>
		public static string ApplicationRoot
		{
			get { return HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/'); }
		}
	}
}
