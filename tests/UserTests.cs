/*
 * Checks user lookups and rights in DataProvider, using rows seeded through Host.Exec: the
 * password check and change on UFSystem.ua_user, lookups between ID and full name, data managers
 * resolved from ua_holdauth and ua_role for one account and year, and the single-user lookup
 * across portals.
 */
using System.Collections;
using System.Data;
using U8Portal.Rights;
using Xunit;

namespace U8Portal.Data.Tests
{
	public class UserTests
	{
		[Fact]
		public void UFSystemUsers()
		{
			Host.Run("admin", () =>
			{
				DataProvider dp = DataProvider.Instance();
				// t12a and t12c share a full name, which the reverse lookup below relies on.
				Host.Exec("delete from UFSystem.ua_user where cUser_Id like 't12%'; insert into UFSystem.ua_user values ('t12a', 'Alice Twelve', 'pw1'), ('t12b', 'Bob Twelve', 'pw2'), ('t12c', 'Alice Twelve', 'pw3')");
				Assert.True(dp.CheckUserWithPwd("t12a", "pw1"));
				Assert.False(dp.CheckUserWithPwd("t12a", "pw2"));
				dp.UpdateUserPwd("t12a", "pw9");
				Assert.False(dp.CheckUserWithPwd("t12a", "pw1"));
				Assert.True(dp.CheckUserWithPwd("t12a", "pw9"));

				Assert.Equal("Alice Twelve", dp.GetUserFullNameByUserID("t12a"));
				Assert.Equal("t12b", dp.GetUserIDByUserFullName("Bob Twelve"));
				// two users may share a full name
				Assert.Contains(dp.GetUserIDByUserFullName("Alice Twelve"), new[] { "t12a", "t12c" });
				// A missing ID or full name gives an empty string, not null.
				Assert.Equal("", dp.GetUserFullNameByUserID("t12z"));
				Assert.Equal("", dp.GetUserIDByUserFullName("Nobody"));
			});
		}

		[Fact]
		public void DataManagersHoldAdminDirectlyOrThroughAGroup()
		{
			Host.Run("admin", () =>
			{
				DataProvider dp = DataProvider.Instance();
				Host.Exec("delete from UFSystem.ua_holdauth where cAcc_Id = 'T12'; delete from UFSystem.ua_role where cGroup_Id = 'g12'");
				// t12a holds admin directly and through g12, t12b only through g12, and t12c only
				// for 2025.
				Host.Exec("insert into UFSystem.ua_holdauth values ('t12a', 'admin', 'T12', 2026, 1), ('g12', 'admin', 'T12', 2026, 0), ('t12c', 'admin', 'T12', 2025, 1); insert into UFSystem.ua_role values ('t12a', 'g12'), ('t12b', 'g12')");
				RightsProvider rp = new RightsProvider();
				rp.AccID = "T12";
				rp.AccYear = "2026";
				rp.ConnectionString = dp.SystemConnection.BuildSqlServerConnString();

				ArrayList managers = dp.GetDataManager(rp);
				// t12a appears once even though it qualifies both directly and through the group.
				Assert.Single(managers, "t12a");
				Assert.True(managers.Contains("t12b"));
				// t12c is left out because its year, 2025, differs from AccYear, 2026.
				Assert.False(managers.Contains("t12c"));
			});
		}

		[Fact]
		public void SingleUserIsLookedUpInTheSharedUserBase()
		{
			Host.Run("admin", () =>
			{
				DataProvider dp = DataProvider.Instance();
				Host.Exec("delete from rb_Users where Email = 't13@example.org'");
				// AddUser returns the new UserID, which the lookup from portal 5 must give back.
				int id = dp.AddUser("T13", "t13@example.org", "pw", 0);

				// web.config sets UseSingleUserBase: every portal looks in portal 0
				Assert.Equal(new object[] { id }, Host.Column(dp.GetSingleUser("t13@example.org", 5), "UserID"));
				Assert.Equal(new object[] { "T13" }, Host.Column(dp.GetSingleUser("t13@example.org", 5, "en"), "Name"));
			});
		}
	}
}
