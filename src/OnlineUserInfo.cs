using System;

namespace SelsaRo.U8.Portal.Security.Components
{
	/// <summary>
	/// Where and when a signed-in user was last active
	/// </summary>
	public class OnlineUserInfo
	{
		public string UserID { get; set; }

		public int PortalID { get; set; }

		public int TabID { get; set; }

		public DateTime LastActiveDate { get; set; }
	}
}
