using System.Collections;
using System.Web;
using System.Xml;

using U8Portal.Caching;
using U8Portal.Configuration;
using U8Portal.Data;
using U8Portal.Framework;

namespace U8Portal.Helpers
{
	/// <summary>
	/// Helpers between the provider, its cache and the current user's profiles
	/// </summary>
	public class Bridge
	{
		/// <summary>
		/// Drops the cache entries built from the profiles
		/// </summary>
		public static void RemoveProfileCache()
		{
			HttpRuntime.Cache.Remove(CacheKeyManager.BuildCacheKey("AllTab"));
		}

		/// <summary>
		/// The tabs of the current user's tab profile, in document order
		/// </summary>
		public static ArrayList BuildFlatTabs()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(DataProvider.Instance().GetTabProfile(PortalSettings.CurrentUser.Identity.ID));

			ArrayList tabs = new ArrayList();
			foreach (XmlElement tab in doc.SelectNodes("/Tabs/Tab"))
			{
				tabs.Add(new TabItem(int.Parse(tab.GetAttribute("TabID")), tab.GetAttribute("SystemID")));
			}
			return tabs;
		}

		/// <summary>
		/// The key of the user ID and name table of one UFSystem database
		/// </summary>
		public static string GetAllUserCacheKey(string connString)
		{
			return CacheKeyManager.BuildCacheKey("AllUser", connString);
		}

		/// <summary>
		/// The first part of the key of a user's portal settings profile; the user ID is the second
		/// </summary>
		public static string GetMisCacheKey()
		{
			return CacheKeyManager.BuildCacheKey("PortalSettingsProfile");
		}
	}
}
