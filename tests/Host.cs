using System;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace U8Portal.Data.Tests
{
	/// <summary>
	/// Runs test code inside an ASP.NET application domain (web root www/ beside the tests, with
	/// its web.config), where HttpContext.Current gets a request, a session and a signed-in user,
	/// as the host gives them
	/// </summary>
	public class Host : MarshalByRefObject
	{
		private static Host _host;

		/// <summary>
		/// Runs code (a lambda that captures nothing) as the signed-in user userID
		/// </summary>
		public static void Run(string userID, Action code)
		{
			if (_host == null)
				_host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "www"));
			_host.RunHere(userID, code);
		}

		public void RunHere(string userID, Action code)
		{
			HttpContext context = new HttpContext(new SimpleWorkerRequest("default.aspx", "", new StringWriter()));
			SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test", new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
			context.User = new GenericPrincipal(new GenericIdentity(userID), new string[0]);
			HttpContext.Current = context;
			try
			{
				code();
			}
			catch (Exception e)
			{
				// xunit's exceptions don't cross application domains: hand on their text
				throw new Exception(e.ToString());
			}
		}
	}
}
