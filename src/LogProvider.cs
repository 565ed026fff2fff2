using System;
using System.Diagnostics;

namespace U8Portal.Logging
{
	/// <summary>
	/// Writes the portal's log messages to System.Diagnostics.Trace
	/// </summary>
	public class LogProvider
	{
		private static LogProvider _instance = new LogProvider();

		public static LogProvider Instance()
		{
			return _instance;
		}

		public void Log(LogLevel level, string message)
		{
			Trace.WriteLine(message, level.ToString());
		}

		public void Log(LogLevel level, string message, Exception e)
		{
			Log(level, message + Environment.NewLine + e);
		}
	}
}
