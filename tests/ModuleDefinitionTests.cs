/*
 * Exercises DataProvider's module definitions inside Host.Run: the general catalogue with its
 * solutions, switching a definition on and off for a new portal, module instances in a portal, and
 * module actions with their permission lookup. Rows the tests need besides those under test, such
 * as solutions, tabs and modules, go in through Host.Exec. Fixed GUIDs and portal names keep the
 * tests apart in the database they share.
 */
using System;
using System.Data;
using System.Web;
using U8Portal.Caching;
using Xunit;

namespace U8Portal.Data.Tests
{
	public class ModuleDefinitionTests
	{
		[Fact]
		public void GeneralModuleDefinitionCatalogue()
		{
			Host.Run("admin", () =>
			{
				DataProvider dp = DataProvider.Instance();
				Guid g = new Guid("11111111-0000-0000-0000-000000000005");
				// Removes a definition left by an earlier run that stopped before its own delete,
				// so the add below starts with no row for this GUID.
				dp.DeleteModuleDefinition(g);

				Assert.Equal(g, dp.AddGeneralModuleDefinitions(g, "T5 Module", "T5.ascx", "", "T5.dll", "T5.Module", false, true, "DP", 0, "", "", "", "first", "0", ""));
				dp.UpdateGeneralModuleDefinitions(g, "T5 Renamed", "T5.ascx", "", "T5.dll", "T5.Module", true, true, "DP", 1, "", "", "", "second", "1");
				IDataReader one = dp.GetSingleModuleDefinition(g);
				Assert.True(one.Read());
				Assert.Equal(true, one["IsFixed"]);
				Assert.Equal("T5 Renamed", one["FriendlyName"]);
				Assert.Equal("second", one["Description"]);
				one.Close();
				Assert.Equal(g, dp.GetGeneralModuleDefinitionByName("T5 Renamed"));
				Assert.Contains(g, Host.Column(dp.GetModuleDefinitions(), "GeneralModDefID"));

				// Solution 5 and its link to the definition are written in plain SQL, with the
				// GUID passed as text in @p0; deleting the solution first lets a rerun insert it
				// again.
				Host.Exec("delete from rb_Solutions where SolutionID = 5; insert into rb_Solutions values (5, 'T5 solution'); insert into rb_SolutionModuleDefinitions values (5, @p0)", g.ToString());
				Assert.Contains(5, Host.Column(dp.GetSolutions(), "SolutionID"));
				Assert.Equal(new object[] { g }, Host.Column(dp.GetSolutionModuleDefinitions(5), "GeneralModDefID"));

				dp.DeleteModuleDefinition(g);
				// After the delete, the single lookup gives an empty reader, while the lookup by
				// name throws ArgumentException.
				Assert.Empty(Host.Column(dp.GetSingleModuleDefinition(g), "GeneralModDefID"));
				Assert.Throws<ArgumentException>(() => dp.GetGeneralModuleDefinitionByName("T5 Renamed"));
			});
		}

		[Fact]
		public void ModuleDefinitionsOfAPortal()
		{
			Host.Run("admin", () =>
			{
				DataProvider dp = DataProvider.Instance();
				Guid ledger = new Guid("11111111-0000-0000-0000-000000000006");
				// The lookup filtered on "GL" further down is expected to return only this
				// definition.
				dp.AddGeneralModuleDefinitions(ledger, "T6 Ledger", "", "", "", "", false, false, "GL", 0, "", "", "", "", "0", "");
				int portal = dp.AddPortal("t6", "Portal six", "_t6");

				dp.UpdateModuleDefinitions(PortalTests.Html, portal, true);
				// Turning Html on a second time is expected to add nothing, so the portal counts
				// two definitions: Html and the ledger.
				dp.UpdateModuleDefinitions(PortalTests.Html, portal, true);
				dp.UpdateModuleDefinitions(ledger, portal, true);
				Assert.Equal(2, Host.Column(dp.GetCurrentModuleDefinitions(portal), "GeneralModDefID").Count);
				Assert.Equal(2, Host.Column(dp.GetCurrentModuleDefinitions(portal, "en-US"), "GeneralModDefID").Count);
				Assert.Equal(new object[] { ledger }, Host.Column(dp.GetCurrentModuleDefinitions(portal, "en-US", "GL"), "GeneralModDefID"));

				int defID = dp.GetModuleDefinitionByGuid(portal, ledger);
				Assert.Equal(defID, dp.GetModuleDefinitionByName(portal, "T6 Ledger"));
				Assert.Equal(ledger, dp.GetGUIDbyDefId(defID.ToString()));
				Assert.Equal(new object[] { portal }, Host.Column(dp.GetModuleInUse(ledger), "PortalID"));

				dp.UpdateModuleDefinitions(ledger, portal, false);
				Assert.Empty(Host.Column(dp.GetModuleInUse(ledger), "PortalID"));
				dp.DeletePortal(portal);
				dp.DeleteModuleDefinition(ledger);
			});
		}

		[Fact]
		public void ModuleInstances()
		{
			Host.Run("t7", () =>
			{
				DataProvider dp = DataProvider.Instance();
				int portal = dp.AddPortal("t7", "Portal seven", "_t7");
				dp.UpdateModuleDefinitions(PortalTests.Html, portal, true);
				int defID = dp.GetModuleDefinitionByGuid(portal, PortalTests.Html);
				Host.Exec("insert into rb_Tabs (PortalID, TabName) values (@p0, 'T7 Tab')", portal);
				// max(TabID) picks the tab inserted on the line above, which holds because tests
				// run one at a time; the module goes on that tab with the portal's definition id.
				Host.Exec("insert into rb_Modules (TabID, ModuleDefID, ModuleTitle) values (@p0, @p1, 'T7 Module')", Host.Scalar("select max(TabID) from rb_Tabs"), defID);
				int moduleID = (int)Host.Scalar("select max(ModuleID) from rb_Modules");

				// Row 0 of the all-portals table is expected to be a "(no module)" entry, with
				// column 1 holding the title.
				Assert.Equal("(no module)", dp.GetModulesAllPortals().Rows[0][1]);
				DataTable single = dp.GetModulesSinglePortal(portal);
				Assert.Equal(2, single.Rows.Count);
				Assert.Equal("(no module)", single.Rows[0][1]);
				Assert.Equal("T7 Module", single.Rows[1][1]);
				Assert.Equal(new object[] { moduleID }, Host.Column(dp.GetModulesByName("Html", portal), "ModuleID"));
				Assert.Contains(moduleID, Host.Column(dp.GetDeploiedModule(PortalTests.Html.ToString()), "ModuleID"));
				Assert.Equal(PortalTests.Html, dp.GetModuleGuid(moduleID));

				// The signed-in user t7 gets a module profile naming this module and its
				// definition before the definition is read by module id.
				Host.Profiles("t7", "<Tabs />", "<Modules><Module ModuleID=\"" + moduleID + "\" GeneralModDefID=\"" + PortalTests.Html + "\" /></Modules>");
				IDataReader definition = dp.GetModuleDefinitionByID(moduleID);
				Assert.True(definition.Read());
				Assert.Equal("Html", definition["FriendlyName"]);
				definition.Close();
				dp.DeletePortal(portal);
			});
		}

		[Fact]
		public void ModuleActionsAndPermissions()
		{
			Host.Run("admin", () =>
			{
				DataProvider dp = DataProvider.Instance();
				Guid g = new Guid("11111111-0000-0000-0000-000000000008");
				dp.AddModuleActions(g, "A1", "Edit", 1, 1, null, "P-EDIT");
				// The count is compared with an int 1, so it must arrive as an int and not as a
				// long.
				Assert.Equal(1, Host.Scalar("select count(*) from rb_ModuleActions where cModuleGUID = @p0", g.ToString()));
				dp.AddModuleDefaultActions(g, "A1", "Edit", "P-EDIT", 1);
				// Drops the cached "ModuleDefinitionAction" entry so the lookup reads the actions
				// just added; Host keeps one application domain for all runs, so the cache
				// outlives a single test.
				HttpRuntime.Cache.Remove(CacheKeyManager.BuildCacheKey("ModuleDefinitionAction"));

				// the GUID in any case, the action name exactly
				Assert.Equal("P-EDIT", dp.GetPermIDByModuleGUID(" " + g.ToString().ToUpper() + " ", "Edit"));
				// An action name in the wrong case is expected to give an empty string, not null
				// or an exception.
				Assert.Equal("", dp.GetPermIDByModuleGUID(g.ToString(), "edit"));

				dp.DeleteModuleActions(g);
				dp.DeleteModuleDefaultActions(g);
				Assert.Equal(0, Host.Scalar("select count(*) from rb_ModuleActions where cModuleGUID = @p0", g.ToString()));
				Assert.Equal(0, Host.Scalar("select count(*) from rb_ModuleDefaultActions where cModuleGUID = @p0", g.ToString()));
			});
		}
	}
}
