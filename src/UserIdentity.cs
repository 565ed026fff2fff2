namespace SelsaRo.U8.Portal.Security.Login
{
	/// <summary>
	/// The identity of a signed-in user: its user ID
	/// </summary>
	public class UserIdentity
	{
		private string _id;

		public UserIdentity(string id)
		{
			_id = id;
		}

		public string ID
		{
			get { return _id; }
		}
	}
}
