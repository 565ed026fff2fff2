using System.Web;

namespace U8Portal.Caching
{
	/// <summary>
	/// Entries kept for the whole application (HttpRuntime.Cache) or for one session
	/// </summary>
	public class CurrentCache
	{
		public static bool Exists(string key)
		{
			return HttpRuntime.Cache[key] != null;
		}

		public static void Insert(string key, object obj)
		{
			HttpRuntime.Cache.Insert(key, obj);
		}

		public static void SetCache(string key, object obj)
		{
			Insert(key, obj);
		}

		public static object GetCache(string key)
		{
			return HttpRuntime.Cache[key];
		}

		public static bool ExistsBaseOnSession(string key)
		{
			return HttpContext.Current.Session[key] != null;
		}

		public static void AddCacheBaseOnSession(string key, object obj)
		{
			HttpContext.Current.Session[key] = obj;
		}

		public static object ReadCacheBaseOnSession(string key)
		{
			return HttpContext.Current.Session[key];
		}
	}
}
