// Stand-in for the Esperantus localization library, which no registry serves: only the member
// the portal's data provider calls.
using System.Globalization;
using System.Resources;

namespace Esperantus
{
	/// <summary>
	/// Localized strings from the resource file Resources.resx and its culture files
	/// </summary>
	public class Localize
	{
		private static ResourceManager _resources = new ResourceManager("Esperantus.Resources", typeof(Localize).Assembly);

		/// <summary>
		/// The string of key for the current UI culture, else the key itself
		/// </summary>
		public static string GetString(string key)
		{
			return _resources.GetString(key, CultureInfo.CurrentUICulture) ?? key;
		}
	}
}
