using System.Threading;

namespace U8Portal.Helpers
{
	/// <summary>
	/// The language of the current request
	/// </summary>
	public class LanguageHelper
	{
		/// <summary>
		/// The current UI culture's name, e.g. zh-CN
		/// </summary>
		public static string GetGurrentLang()
		{
			return Thread.CurrentThread.CurrentUICulture.Name;
		}
	}
}
