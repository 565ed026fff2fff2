namespace U8Portal.Framework
{
	/// <summary>
	/// One tab of a user's flat tab list
	/// </summary>
	public class TabItem
	{
		private int _id;
		private string _systemID;

		public TabItem(int id, string systemID)
		{
			_id = id;
			_systemID = systemID;
		}

		public int ID
		{
			get { return _id; }
		}

		public string SystemID
		{
			get { return _systemID; }
		}
	}
}
