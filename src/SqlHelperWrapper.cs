using System;
using System.Data;
using System.Data.SqlClient;

using U8Portal.Configuration;

namespace U8Portal.Data
{
	/// <summary>
	/// SqlHelper on the current portal connection
	/// </summary>
	public class SqlHelperWrapper
	{
		public static SqlDataReader ExecuteReader(CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			return SqlHelper.ExecuteReader(PortalSettings.PortalConnString, commandType, commandText, commandParameters);
		}

		public static int ExecuteNonQuery(CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			return SqlHelper.ExecuteNonQuery(PortalSettings.PortalConnString, commandType, commandText, commandParameters);
		}

		public static DataSet ExecuteDataset(CommandType commandType, string commandText)
		{
			return SqlHelper.ExecuteDataset(PortalSettings.PortalConnString, commandType, commandText);
		}

		/// <summary>
		/// Runs a stored procedure with the values bound to its parameters in order
		/// </summary>
		public static DataSet ExecuteDataset(string spName, object[] parameterValues)
		{
			SqlParameter[] commandParameters = new SqlParameter[parameterValues.Length];
			for (int i = 0; i < parameterValues.Length; i++)
			{
				commandParameters[i] = new SqlParameter();
				commandParameters[i].Value = parameterValues[i] ?? DBNull.Value;
			}
			return SqlHelper.ExecuteDataset(PortalSettings.PortalConnString, CommandType.StoredProcedure, spName, commandParameters);
		}
	}
}
