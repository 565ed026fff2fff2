using System.Security.Principal;

namespace SelsaRo.U8.Portal.Security.Login
{
	/// <summary>
	/// The signed-in user behind a request's principal
	/// </summary>
	public class User
	{
		private UserIdentity _identity;

		public User(IPrincipal principal)
		{
			_identity = new UserIdentity(principal.Identity.Name);
		}

		public UserIdentity Identity
		{
			get { return _identity; }
		}
	}
}
