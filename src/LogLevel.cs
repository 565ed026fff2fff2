namespace U8Portal.Logging
{
	/// <summary>
	/// How serious a logged message is
	/// </summary>
	public enum LogLevel
	{
		Debug,
		Error
	}
}
