using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;

using U8Portal.Configuration;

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

		/// <summary>
		/// Runs a test's own SQL on the portal database, values as @p0, @p1, ...
		/// </summary>
		public static int Exec(string sql, params object[] values)
		{
			return SqlHelperWrapper.ExecuteNonQuery(CommandType.Text, sql, Parameters(values));
		}

		/// <summary>
		/// The first column of the first row a test's own query gives
		/// </summary>
		public static object Scalar(string sql, params object[] values)
		{
			return SqlHelper.ExecuteDataset(PortalSettings.PortalConnString, CommandType.Text, sql, Parameters(values)).Tables[0].Rows[0][0];
		}

		private static SqlParameter[] Parameters(object[] values)
		{
			SqlParameter[] parameters = new SqlParameter[values.Length];
			for (int i = 0; i < values.Length; i++)
				parameters[i] = new SqlParameter("@p" + i, values[i]);
			return parameters;
		}

		/// <summary>
		/// One column of every row of a reader, which is then closed
		/// </summary>
		public static List<object> Column(IDataReader reader, string name)
		{
			List<object> values = new List<object>();
			while (reader.Read())
				values.Add(reader[name]);
			reader.Close();
			return values;
		}

		/// <summary>
		/// Gives a user these tab and module profiles, and no others
		/// </summary>
		public static void Profiles(string userID, string tabs, string modules)
		{
			DataProvider dp = DataProvider.Instance();
			dp.DeleteTabProfile(userID);
			dp.DeleteModuleProfile(userID);
			dp.CreateTabProfile(userID, tabs);
			dp.CreateModuleProfile(userID, modules);
		}
	}
}
