using System.Data;
using System.Data.SqlClient;

namespace U8Portal.Data
{
	/// <summary>
	/// Runs text or stored-procedure commands on a given connection string
	/// </summary>
	public class SqlHelper
	{
		private static SqlCommand CreateCommand(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] commandParameters)
		{
			SqlCommand command = new SqlCommand(commandText, connection);
			command.CommandType = commandType;
			if (commandParameters != null)
				command.Parameters.AddRange(commandParameters);
			return command;
		}

		/// <summary>
		/// Opens a reader; closing the reader closes its connection
		/// </summary>
		public static SqlDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			SqlConnection connection = new SqlConnection(connectionString);
			try
			{
				connection.Open();
				return CreateCommand(connection, commandType, commandText, commandParameters).ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch
			{
				connection.Close();
				throw;
			}
		}

		/// <summary>
		/// Runs a command and returns the number of rows it affected
		/// </summary>
		public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			using (SqlConnection connection = new SqlConnection(connectionString))
			{
				connection.Open();
				return CreateCommand(connection, commandType, commandText, commandParameters).ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Runs a command and returns every result set it gives
		/// </summary>
		public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			using (SqlConnection connection = new SqlConnection(connectionString))
			{
				DataSet ds = new DataSet();
				new SqlDataAdapter(CreateCommand(connection, commandType, commandText, commandParameters)).Fill(ds);
				return ds;
			}
		}
	}
}
