namespace U8Portal.Caching
{
	/// <summary>
	/// Builds cache keys from their parts
	/// </summary>
	public class CacheKeyManager
	{
		public static string BuildCacheKey(params string[] parts)
		{
			return string.Join("_", parts);
		}
	}
}
