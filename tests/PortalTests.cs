/*
 * Exercises DataProvider's portal calls inside Host.Run: adding, renaming, listing and deleting a
 * portal with its settings, replacing a setting, and creating a portal from solution 4. That
 * creation is checked both through the signed-in user's tab and module profiles and through its
 * own admin user and role. Html, a module definition's GUID, is shared with the other test
 * classes.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Xml;
using Xunit;

namespace U8Portal.Data.Tests
{
	public class PortalTests
	{
		public static readonly Guid Html = new Guid("0b113f51-fea3-499a-98e7-7b83c192fdbb");

		[Fact]
		public void AddPortalListsUpdatesAndDeletesIt()
		{
			Host.Run("admin", () =>
			{
				DataProvider dp = DataProvider.Instance();
				int id = dp.AddPortal("t2", "Portal two", "_t2");
				dp.UpdatePortalSetting(id, "Theme", "Blue");
				// Renaming keeps the alias, so the listing below still expects "t2" beside the new
				// name and path.
				dp.UpdatePortalInfo(id, "Renamed", "_t2b", true);

				IDataReader portals = dp.GetPortals();
				bool found = false;
				while (portals.Read())
				{
					// Other portals in the shared database are skipped, and only the new one is
					// checked.
					if ((int)portals["PortalID"] != id) continue;
					found = true;
					Assert.Equal("t2", portals["PortalAlias"]);
					Assert.Equal("Renamed", portals["PortalName"]);
					Assert.Equal("_t2b", portals["PortalPath"]);
				}
				portals.Close();
				Assert.True(found);
				Assert.Contains(id, Host.Column(dp.GetTemplates(), "PortalID"));

				dp.DeletePortal(id);
				Assert.DoesNotContain(id, Host.Column(dp.GetPortals(), "PortalID"));
				// Deleting the portal is expected to remove its settings as well.
				Assert.Equal(0, Host.Scalar("select count(*) from rb_PortalSettings where PortalID = @p0", id));
			});
		}

		[Fact]
		public void PortalSettingUpdateReplacesTheValue()
		{
			Host.Run("admin", () =>
			{
				DataProvider dp = DataProvider.Instance();
				dp.UpdatePortalSetting(0, "T3Setting", "first");
				dp.UpdatePortalSetting(0, "T3Setting", "second");
				Assert.Equal("second", dp.GetPortalSetting(0, "T3Setting"));
				Assert.Equal(1, Host.Scalar("select count(*) from rb_PortalSettings where SettingName = 'T3Setting'"));
				// An unknown setting reads as an empty string.
				Assert.Equal("", dp.GetPortalSetting(0, "T3Unknown"));
			});
		}

		[Fact]
		public void CreatePortalFromASolution()
		{
			Host.Run("creator", () =>
			{
				DataProvider dp = DataProvider.Instance();
				// Clears the creator's profiles so the ones CreatePortal writes can be checked
				// exactly.
				Host.Profiles("creator", "<Tabs />", "<Modules />");
				Host.Exec("delete from rb_SolutionModuleDefinitions where SolutionID = 4; insert into rb_SolutionModuleDefinitions values (4, @p0)", Html.ToString());

				// With true the portal gets no roles, as checked below; the next test passes false
				// and expects an admin user and role.
				int id = dp.CreatePortal(4, "t4", "Portal four", "t4/x.y", true);

				// the solution's definition and the eight the code names, once each
				Assert.Equal(8, Host.Column(dp.GetCurrentModuleDefinitions(id), "GeneralModDefID").Count);
				XmlDocument tabs = new XmlDocument();
				tabs.LoadXml(dp.GetTabProfile("creator"));
				Assert.Equal("1", tabs.SelectSingleNode("/Tabs/Tab[@TabName='Home']/@TabID").Value);
				Assert.Equal("9999", tabs.SelectSingleNode("/Tabs/Tab[@TabName='Administration']/@TabOrder").Value);
				XmlDocument modules = new XmlDocument();
				modules.LoadXml(dp.GetModuleProfile("creator"));
				Assert.Equal(5, modules.SelectNodes("/Modules/Module[@TabID='2']").Count);
				// The Login module sits alone on tab 1 with order -1.
				XmlNode login = modules.SelectSingleNode("/Modules/Module[@TabID='1']");
				Assert.Equal("Login", login.Attributes["ModuleTitle"].Value);
				Assert.Equal("-1", login.Attributes["ModuleOrder"].Value);
				Assert.Equal("a0f1f62b-fdc7-4de5-bbad-a5daf31d960a", login.Attributes["GeneralModDefID"].Value);

				// the folders: harmful characters removed, an underscore in front
				Assert.True(Directory.Exists(System.IO.Path.Combine(HttpRuntime.AppDomainAppPath, "_t4xy", "documents")));
				Assert.Equal(0, Host.Scalar("select count(*) from rb_Roles where PortalID = @p0", id));
				dp.DeletePortal(id);
			});
		}

		[Fact]
		public void CreatePortalWithItsOwnUserBaseAddsTheAdmin()
		{
			Host.Run("creator", () =>
			{
				DataProvider dp = DataProvider.Instance();
				Host.Profiles("creator", "<Tabs />", "<Modules />");
				int id = dp.CreatePortal(4, "t4b", "Portal four b", "_t4b", false);

				// Exactly one row must match, where a user named admin of the new portal holds
				// that portal's role named admin.
				Assert.Equal(1, Host.Scalar("select count(*) from rb_Users u join rb_UserRoles ur on ur.UserID = u.UserID join rb_Roles r on r.RoleID = ur.RoleID where u.PortalID = @p0 and r.PortalID = @p0 and u.Name = 'admin' and r.RoleName = 'admin'", id));
				dp.DeletePortal(id);
			});
		}
	}
}
