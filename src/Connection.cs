using System;
using System.Data.SqlClient;

namespace U8Portal.Data
{
	/// <summary>
	/// The server, database and login of one SQL Server connection
	/// </summary>
	[Serializable]
	public class Connection
	{
		private string _server;
		private string _database;
		private string _userID;
		private string _password;

		public Connection(string server, string database, string userID, string password)
		{
			_server = server;
			_database = database;
			_userID = userID;
			_password = password;
		}

		public string Server
		{
			get { return _server; }
		}

		public string UserID
		{
			get { return _userID; }
		}

		public string Password
		{
			get { return _password; }
		}

		/// <summary>
		/// The SqlClient connection string of this connection
		/// </summary>
		public string BuildSqlServerConnString()
		{
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
			builder.DataSource = _server;
			builder.InitialCatalog = _database;
			builder.UserID = _userID;
			builder.Password = _password;
			return builder.ConnectionString;
		}
	}
}
