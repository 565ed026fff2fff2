/*
 * Exercises the per-user tab and module profiles that DataProvider keeps as XML. It covers cloning
 * them from the rb_Tabs and rb_Modules rows or from the "All User" template, and adding, updating
 * and deleting tabs, modules and their settings. It also covers lookups such as crumbs and the tab
 * that shows a module. Each test first sets its starting state, with Host.Profiles for a user's
 * XML or TabAndModuleRows for the tables, then reads the profile back through GetTabProfile or
 * GetModuleProfile and XPath. Tabs and modules get fixed ids, so the expected new ids follow from
 * the ids already there.
 */
using System;
using System.Collections;
using System.Web;
using System.Xml;
using U8Portal.Caching;
using U8Portal.Configuration;
using U8Portal.Framework;
using U8Portal.Rights;
using Xunit;

namespace U8Portal.Data.Tests
{
	public class ProfileTests
	{
		/// <summary>
		/// Format for one profile tab: {0} is TabID, {1} is ParentTabID (the text "NULL" for a top
		/// tab), {2} is TabName and {3} is SystemID; the other attributes are the same for every
		/// tab.
		/// </summary>
		private const string Tab = "<Tab TabID=\"{0}\" ParentTabID=\"{1}\" TabOrder=\"1\" PortalID=\"0\" TabName=\"{2}\" MobileTabName=\"\" ShowMobile=\"False\" TabLayout=\"NULL\" IsDeploy=\"True\" SystemID=\"{3}\" />";

		private static XmlDocument Load(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc;
		}

		/// <summary>
		/// rb_Tabs holds tab 91 with a setting, rb_Modules module 92 on it with a setting
		/// </summary>
		private static void TabAndModuleRows()
		{
			DataProvider dp = DataProvider.Instance();
			// Turns Html on for portal 0 so its portal definition id can be looked up for module
			// 92.
			dp.UpdateModuleDefinitions(PortalTests.Html, 0, true);
			// Clears every tab and module row with their settings, and the "All User" profiles, so
			// that ids 91 and 92 are free and no "All User" template is there to clone from.
			Host.Exec("delete from rb_TabSettings; delete from rb_ModuleSettings; delete from rb_Modules; delete from rb_Tabs; delete from rb_Tabs_Profile where UserID = 'All User'; delete from rb_Modules_Profile where UserID = 'All User'");
			Host.Exec("insert into rb_Tabs (TabID, ParentTabID, TabOrder, PortalID, TabName, MobileTabName, AuthorizedRoles, ShowMobile, TabLayout, IsDeploy, SystemID) values (91, NULL, 1, 0, 'T9 Tab', '', 'Everyone;', 0, NULL, 1, 'DP'); insert into rb_TabSettings values (91, 'Color', 'Red')");
			Host.Exec("insert into rb_Modules (ModuleID, TabID, ModuleDefID, ModuleOrder, PaneName, ModuleTitle) values (92, 91, @p0, 1, 'ContentPane', 'T9 Module'); insert into rb_ModuleSettings values (92, 'Rows', '5')", dp.GetModuleDefinitionByGuid(0, PortalTests.Html));
		}

		[Fact]
		public void CloneProfilesFromTheTables()
		{
			Host.Run("t9", () =>
			{
				DataProvider dp = DataProvider.Instance();
				TabAndModuleRows();
				// Starts t9 with no profiles, so cloning has to build them.
				dp.DeleteTabProfile("t9");
				dp.DeleteModuleProfile("t9");

				dp.CloneTabs4Profile("t9");
				dp.CloneModules4Profile("t9");
				XmlNode tab = Load(dp.GetTabProfile("t9")).SelectSingleNode("/Tabs/Tab[@TabID='91']");
				// A tab without a parent is written with ParentTabID as the text "NULL".
				Assert.Equal("NULL", tab.Attributes["ParentTabID"].Value);
				Assert.Equal("T9 Tab", tab.Attributes["TabName"].Value);
				Assert.Equal("Red", tab.SelectSingleNode("Settings/Setting[@key='Color']/@value").Value);
				XmlNode module = Load(dp.GetModuleProfile("t9", PortalSettings.PortalConnString)).SelectSingleNode("/Modules/Module[@ModuleID='92']");
				Assert.Equal("91", module.Attributes["TabID"].Value);
				Assert.Equal(PortalTests.Html.ToString(), module.Attributes["GeneralModDefID"].Value);
				Assert.Equal("5", module.SelectSingleNode("Settings/Setting[@key='Rows']/@value").Value);

				dp.UpdateTabProfile("t9", "<Tabs />");
				Assert.Equal("<Tabs />", dp.GetTabProfile("t9", PortalSettings.PortalConnString));
				dp.UpdateModuleProfile("t9", "<Modules />");
				Assert.Equal("<Modules />", dp.GetModuleProfile("t9"));
				dp.DeleteTabProfile("t9");
				dp.DeleteModuleProfile("t9");
				Assert.Equal("", dp.GetTabProfile("t9"));
				Assert.Equal("", dp.GetModuleProfile("t9"));
			});
		}

		[Fact]
		public void CloneKeepsAnExistingProfileAndPrefersTheTemplate()
		{
			Host.Run("t9", () =>
			{
				DataProvider dp = DataProvider.Instance();
				TabAndModuleRows();
				// A profile that already exists is kept by the clone.
				Host.Profiles("t9", "<Tabs />", "<Modules />");
				dp.CloneTabs4Profile("t9");
				dp.CloneModules4Profile("t9");
				Assert.Equal("<Tabs />", dp.GetTabProfile("t9"));
				Assert.Equal("<Modules />", dp.GetModuleProfile("t9"));

				// With an "All User" profile present, cloning for a user who has none copies it
				// word for word instead of the table rows.
				Host.Profiles("All User", "<Tabs><Tab TabID=\"7\" /></Tabs>", "<Modules><Module ModuleID=\"8\" /></Modules>");
				dp.DeleteTabProfile("t9");
				dp.DeleteModuleProfile("t9");
				dp.CloneTabs4Profile("t9");
				dp.CloneModules4Profile("t9");
				Assert.Equal("<Tabs><Tab TabID=\"7\" /></Tabs>", dp.GetTabProfile("t9"));
				Assert.Equal("<Modules><Module ModuleID=\"8\" /></Modules>", dp.GetModuleProfile("t9"));
				dp.DeleteTabProfile("All User");
				dp.DeleteModuleProfile("All User");
			});
		}

		[Fact]
		public void TabsOfTheUser()
		{
			Host.Run("t10", () =>
			{
				DataProvider dp = DataProvider.Instance();
				Host.Profiles("t10", "<Tabs>" + string.Format(Tab, 4, "NULL", "Start", "DP") + "</Tabs>", "<Modules />");

				int alpha = dp.AddTab(0, "Alpha", 1);
				int beta = dp.AddTab(0, "Beta", "admin;", 2);
				// New tab ids follow the highest in the profile: 4 gives 5 for Alpha and 6 for
				// Beta, and GetMaxTabID then reports 7, one above the highest.
				Assert.Equal(5, alpha);
				Assert.Equal(6, beta);
				Assert.Equal(7, dp.GetMaxTabID());

				// Moves Beta under Alpha; the order 3 given here is then overwritten by
				// UpdateTabOrder, and the read below expects 9.
				dp.UpdateTab(0, beta, alpha, "Beta child", 3, "", "B", true);
				dp.UpdateTabOrder(beta, 9);
				XmlNode node = dp.GetSingleTab(beta);
				Assert.Equal("5", node.Attributes["ParentTabID"].Value);
				Assert.Equal("Beta child", node.Attributes["TabName"].Value);
				Assert.Equal("9", node.Attributes["TabOrder"].Value);
				Assert.Equal("True", node.Attributes["ShowMobile"].Value);

				dp.UpdateTabCustomSettings(alpha, "Color", "Red");
				// Writing the same key again replaces its value rather than adding a second
				// Setting.
				dp.UpdateTabCustomSettings(alpha, "Color", "Blue");
				XmlNodeList settings = dp.GetSingleTab(alpha).SelectNodes("Settings/Setting");
				Assert.Equal(1, settings.Count);
				Assert.Equal("Blue", settings[0].Attributes["value"].Value);
				// Tab ids come back as strings, in profile order.
				Assert.Equal(new ArrayList { "4", "5", "6" }, dp.GetAllTabID());

				// a deleted tab takes its modules with it
				dp.UpdateModuleProfile("t10", "<Modules><Module ModuleID=\"1\" TabID=\"6\" /><Module ModuleID=\"2\" TabID=\"5\" /></Modules>");
				dp.DeleteTab(beta, new RightsProvider());
				Assert.Null(dp.GetSingleTab(beta));
				Assert.Equal("<Modules><Module ModuleID=\"2\" TabID=\"5\" /></Modules>", dp.GetModuleProfile("t10"));
			});
		}

		[Fact]
		public void TabLookUps()
		{
			Host.Run("t10", () =>
			{
				DataProvider dp = DataProvider.Instance();
				string g = "11111111-0000-0000-0000-00000000000a";
				// Tab 13 is a child of 11, while 12 has no child and is an OA tab; modules with
				// GUID g sit on tabs 11 and 12.
				Host.Profiles("t10", "<Tabs>" + string.Format(Tab, 11, "NULL", "Parent", "DP") + string.Format(Tab, 12, "NULL", "Leaf", "OA") + string.Format(Tab, 13, "11", "Child", "DP") + "</Tabs>",
					"<Modules><Module ModuleID=\"1\" TabID=\"11\" GeneralModDefID=\"" + g + "\" /><Module ModuleID=\"2\" TabID=\"12\" GeneralModDefID=\"" + g + "\" /></Modules>");

				// the module's tab that has no child tab, else 1
				Assert.Equal(12, dp.GetTabIDByModuleGUID(g.ToUpper()));
				Assert.Equal(12, dp.GetTabIDByModuleGUID("t10", g, PortalSettings.PortalConnString));
				Assert.Equal(1, dp.GetTabIDByModuleGUID(Guid.Empty.ToString()));

				// without OA mapping the OA tabs are left out, and always the tab itself
				Assert.Equal(new[] { 13 }, TabIDs(dp.GetTabsParent(0, 11, "en-US", false)));
				Assert.Equal(new[] { 12, 13 }, TabIDs(dp.GetTabsParent(0, 11, "en-US", true)));
			});
		}

		/// <summary>
		/// Takes the ids of the TabItem objects that GetTabsParent returns, keeping their order.
		/// </summary>
		private static int[] TabIDs(ArrayList tabs)
		{
			int[] ids = new int[tabs.Count];
			for (int i = 0; i < tabs.Count; i++)
				ids[i] = ((TabItem)tabs[i]).ID;
			return ids;
		}

		[Fact]
		public void TabTemplateAndCrumbsFromTheTabsTable()
		{
			Host.Run("t10", () =>
			{
				DataProvider dp = DataProvider.Instance();
				TabAndModuleRows();
				// Tab 93 sits under 91 and has an ampersand in its name, so the crumb check also
				// shows the name comes back unescaped in InnerText.
				Host.Exec("insert into rb_Tabs (TabID, ParentTabID, PortalID, TabName) values (93, 91, 0, 'News & Events')");
				// Drops the cached "Template_TabID" entry so the template ids are read from the
				// rows just written.
				HttpRuntime.Cache.Remove(CacheKeyManager.BuildCacheKey("Template_TabID"));
				Assert.Equal(new ArrayList { "91", "93" }, dp.GetTabIDTemplate());

				// Crumbs run from the top tab down to tab 93.
				XmlNodeList crumbs = dp.GetTabCrumbs(93).DocumentElement.ChildNodes;
				Assert.Equal(2, crumbs.Count);
				Assert.Equal("T9 Tab", crumbs[0].InnerText);
				Assert.Equal("News & Events", crumbs[1].InnerText);
			});
		}

		[Fact]
		public void ModulesOfTheUser()
		{
			Host.Run("t11", () =>
			{
				DataProvider dp = DataProvider.Instance();
				// Module 7 starts with no Settings element, which the setting checks below rely
				// on.
				Host.Profiles("t11", "<Tabs />", "<Modules><Module ModuleID=\"7\" TabID=\"3\" ModuleOrder=\"1\" PaneName=\"ContentPane\" /></Modules>");
				dp.UpdateModuleDefinitions(PortalTests.Html, 0, true);

				int id = dp.AddModule(3, 2, "ContentPane", "T11", dp.GetModuleDefinitionByGuid(0, PortalTests.Html), 0, "", "", "", "", "", false, "", false, false, false);
				// The new module takes one above the highest id in the profile, 7.
				Assert.Equal(8, id);
				Assert.Equal(PortalTests.Html, dp.GetModuleGUIDByModuleID("8"));

				// Moves module 8 to tab 4 and renames it; UpdateModuleOrder then sets order 5 and
				// pane LeftPane over the values given here.
				dp.UpdateModule(4, 8, 3, "RightPane", "T11 renamed", 0, "", "", "", "", "", "", "", false, "", false, "", false, false);
				dp.UpdateModuleOrder(8, 5, "LeftPane");
				XmlNode module = Load(dp.GetModuleProfile("t11")).SelectSingleNode("/Modules/Module[@ModuleID='8']");
				Assert.Equal("4", module.Attributes["TabID"].Value);
				Assert.Equal("T11 renamed", module.Attributes["ModuleTitle"].Value);
				Assert.Equal("5", module.Attributes["ModuleOrder"].Value);
				Assert.Equal("LeftPane", module.Attributes["PaneName"].Value);

				// a setting is added, then changed in place; a module without Settings gets them
				dp.UpdateModuleSetting(8, "Rows", "5");
				dp.UpdateModuleSetting(8, "Rows", "6");
				dp.UpdateModuleSetting(7, "Rows", "1");
				XmlDocument doc = Load(dp.GetModuleProfile("t11"));
				Assert.Equal(1, doc.SelectNodes("/Modules/Module[@ModuleID='8']/Settings/Setting").Count);
				Assert.Equal("6", doc.SelectSingleNode("/Modules/Module[@ModuleID='8']/Settings/Setting/@value").Value);
				Assert.Equal("1", doc.SelectSingleNode("/Modules/Module[@ModuleID='7']/Settings/Setting/@value").Value);

				dp.DeleteModule(8);
				Assert.Null(Load(dp.GetModuleProfile("t11")).SelectSingleNode("/Modules/Module[@ModuleID='8']"));
				Assert.ThrowsAny<Exception>(() => dp.DeleteModule(8));
			});
		}
	}
}
