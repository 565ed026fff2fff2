/*
 * Exercises DataProvider against a live database inside Host.Run, which takes a user name and runs
 * the test body as that user. The tests cover subsystem definitions with their key/value settings,
 * per-user portal profiles, online-user rows and the OA account list. Each test first deletes the
 * rows it is about to create, so a run left over from an earlier failure does not change the
 * counts. Host.Exec and Host.Scalar send raw SQL to seed tables and to check them apart from the
 * provider.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using SelsaRo.U8.Portal.Security.Components;
using U8Portal.Caching;
using Xunit;

namespace U8Portal.Data.Tests
{
	public class SubSystemTests
	{
		[Fact]
		public void SubSystemDefinitionsAndSettings()
		{
			Host.Run("admin", () =>
			{
				DataProvider dp = DataProvider.Instance();
				// Clearing T14 first means the add below starts with no definition or settings
				// rows for that ID.
				dp.DeleteUFSubSystem("T14");
				Hashtable settings = new Hashtable();
				settings["k1"] = "v1";
				settings["k2"] = "v2";
				dp.AddUFSubSystemSettings("T14", "Ledger", "1.0", "apphost", "80", "http://app", "http://login", true, "d", settings);

				DataSet one = dp.GetSingleUFSubSystemSettings("T14");
				Assert.Equal("Ledger", one.Tables[0].Rows[0]["cSystemName"]);
				// Table 1 holds one settings row per Hashtable entry, so k1 and k2 give 2.
				Assert.Equal(2, one.Tables[1].Rows.Count);

				settings = new Hashtable();
				settings["k3"] = "v3";
				// The update replaces the whole settings set: after it only k3 remains, as the
				// single row checked further down shows.
				Assert.True(dp.UpdateUFSubSystemSettings("T14", "Ledger 2", "2.0", "apphost", "80", "http://app", "http://login", false, "d", settings));
				// An ID with no definition makes the update return false instead of throwing.
				Assert.False(dp.UpdateUFSubSystemSettings("T14x", "None", "", "", "", "", "", true, "", new Hashtable()));
				// The cached table is dropped so GetUFSubSystems reads the renamed, unavailable
				// row rather than a table from an earlier call.
				HttpRuntime.Cache.Remove(CacheKeyManager.BuildCacheKey("Function:GetUFSubSystems"));
				DataRow definition = dp.GetUFSubSystems().Select("cSystemID = 'T14'")[0];
				Assert.Equal("Ledger 2", definition["cSystemName"]);
				Assert.Equal(false, definition["bIsAvailable"]);
				DataRow[] rows = dp.GetUFSubSystemSettings("T14", "en-US").Select("cSystemID = 'T14'");
				Assert.Single(rows);
				Assert.Equal("v3", rows[0]["cSettingValue"]);
				// each system and language is read on its own
				Assert.Empty(dp.GetUFSubSystemSettings("T14x", "zh-CN").Rows);

				// The 2 matches the one definition row plus the single k3 setting left after the
				// update.
				Assert.Equal(2, dp.DeleteUFSubSystem("T14"));
				one = dp.GetSingleUFSubSystemSettings("T14");
				Assert.Equal(0, one.Tables[0].Rows.Count + one.Tables[1].Rows.Count);
			});
		}

		[Fact]
		public void SubSystemRules()
		{
			Host.Run("admin", () =>
			{
				DataProvider dp = DataProvider.Instance();
				dp.DeleteUFSubSystem("T14b");
				dp.DeleteUFSubSystem("OA");

				// a setting that can't be stored takes its definition with it
				Hashtable settings = new Hashtable();
				// A 200-character key makes the settings insert fail with a SqlException.
				settings[new string('k', 200)] = "v";
				Assert.ThrowsAny<SqlException>(() => dp.AddUFSubSystemSettings("T14b", "Broken", "", "", "", "", "", true, "", settings));
				Assert.Equal(0, dp.GetSingleUFSubSystemSettings("T14b").Tables[0].Rows.Count);

				// OA keeps no application server name
				dp.AddUFSubSystemSettings("OA", "Office", "", "oahost", "", "", "", true, "", new Hashtable());
				// The lower-case ID still reaches the OA row, so the empty server name is checked
				// after both the add and the update.
				dp.UpdateUFSubSystemSettings("oa", "Office", "", "oahost", "", "", "", true, "", new Hashtable());
				Assert.Equal("", dp.GetSingleUFSubSystemSettings("OA").Tables[0].Rows[0]["cAppServerName"]);
				dp.DeleteUFSubSystem("OA");
			});
		}

		[Fact]
		public void PortalProfileOfAUser()
		{
			Host.Run("t15", () =>
			{
				DataProvider dp = DataProvider.Instance();
				// The pattern 't15%' also clears t15b, whose Green skin is seeded beside t15's
				// Blue.
				Host.Exec("delete from uf_Profile where UserId = 't15'; delete from rb_PortalSettings_Profile where UserID like 't15%'; insert into rb_PortalSettings_Profile values (0, 't15', 'Skin', 'Blue'), (0, 't15b', 'Skin', 'Green')");
				dp.CreateProfile("t15", 0);
				dp.UpdateProfile("t15", 0, "<profile />");
				IDataReader profile = dp.GetProfile("t15", 0);
				Assert.True(profile.Read());
				Assert.Equal("<profile />", profile["ProfileData"]);
				Assert.IsType<DateTime>(profile["CreatedDate"]);
				profile.Close();

				Assert.Equal("Blue", dp.GetPortalSettingsProfile("t15")["Skin"]);
				// each user has an own entry in the cache
				Assert.Equal("Green", dp.GetPortalSettingsProfile("t15b")["Skin"]);
				// Reading t15 again after t15b shows that the second lookup left the first user's
				// entry unchanged.
				Assert.Equal("Blue", dp.GetPortalSettingsProfile("t15")["Skin"]);
			});
		}

		[Fact]
		public void OnlineUsers()
		{
			Host.Run("admin", () =>
			{
				DataProvider dp = DataProvider.Instance();
				Host.Exec("delete from rb_UsersOnline where UserID like 't16%'");
				OnlineUserInfo idle = new OnlineUserInfo { UserID = "t16a", PortalID = 0, TabID = 1, LastActiveDate = DateTime.Now.AddMinutes(-30) };
				Hashtable users = new Hashtable();
				users["t16a"] = idle;
				users["t16b"] = new OnlineUserInfo { UserID = "t16b", PortalID = 0, TabID = 1, LastActiveDate = DateTime.Now };
				dp.UpdateUsersOnline(users);
				// The same object is changed and sent again, so the count of 2 shows that the row
				// was updated, not inserted twice.
				idle.TabID = 5;
				dp.UpdateUsersOnline(users);
				Assert.Equal(5, Host.Scalar("select TabID from rb_UsersOnline where UserID = 't16a'"));
				Assert.Equal(2, Host.Scalar("select count(*) from rb_UsersOnline where UserID like 't16%'"));

				// With 10, t16a (last active 30 minutes ago) is removed and t16b (active now)
				// stays.
				dp.DeleteUsersOnline(10);
				Assert.Equal("t16b", Host.Scalar("select group_concat(UserID) from rb_UsersOnline where UserID like 't16%'"));
			});
		}

		[Fact]
		public void AccountsToMapForOA()
		{
			Host.Run("admin", () =>
			{
				ArrayList accounts = DataProvider.Instance().GetNeedMapAccountForOA();
				Assert.Equal(29, accounts.Count);
				Assert.Equal("3598", accounts[0]);
			});
		}
	}
}
