/*
 * Checks DataProvider's connections: both default to the local server, and a portal connection set
 * in one Host.Run is expected to be gone in the next, because each run gets a new session.
 */
using Xunit;

namespace U8Portal.Data.Tests
{
	public class ConnectionTests
	{
		[Fact]
		public void PortalConnectionComesFromTheSessionElseTheDefault()
		{
			Host.Run("demo", () =>
			{
				DataProvider dp = DataProvider.Instance();
				Assert.Equal("Data Source=127.0.0.1,1433;Initial Catalog=Portal;User ID=portal;Password=portal", dp.PortalConnection.BuildSqlServerConnString());
				Assert.Equal("Data Source=127.0.0.1,1433;Initial Catalog=UFSystem;User ID=portal;Password=portal", dp.SystemConnection.BuildSqlServerConnString());

				// Only the portal connection is set; the system connection is expected to take its
				// server, user and password while keeping the UFSystem catalog.
				dp.PortalConnection = new Connection("otherhost", "Other", "someone", "secret");
				Assert.Equal("Data Source=otherhost;Initial Catalog=Other;User ID=someone;Password=secret", dp.PortalConnection.BuildSqlServerConnString());
				Assert.Equal("Data Source=otherhost;Initial Catalog=UFSystem;User ID=someone;Password=secret", dp.SystemConnection.BuildSqlServerConnString());
			});
			// a new request has a new session, and with it the default connection again
			Host.Run("demo", () => Assert.Equal("127.0.0.1,1433", DataProvider.Instance().PortalConnection.Server));
		}
	}
}
