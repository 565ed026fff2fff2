namespace U8Portal.Logging
{
	/// <summary>
	/// Short access to the portal's log
	/// </summary>
	public class LogHelper
	{
		public static LogProvider Logger
		{
			get { return LogProvider.Instance(); }
		}
	}
}
