/*
 * Runs one command text on a fresh connection opened from the given string, returning either a
 * reader or the affected row count.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace CalvaZa.Common
{
	/// <summary>
	/// SQL Server 数据访问辅助。
	/// </summary>
	public sealed class SqlHelper
	{
		#region Public Methods

		//执行查询，返回的 DataReader 关闭时同时关闭其连接
		public static SqlDataReader ExecuteReader(String connectionString, CommandType commandType, String commandText)
		{
			SqlConnection objConnection = new SqlConnection(connectionString);
			try
			{
				objConnection.Open();
				SqlCommand objCommand = new SqlCommand(commandText, objConnection);
				objCommand.CommandType = commandType;
				// The reader owns the connection through CloseConnection, so the caller must close
				// the reader to give the connection back; only when opening or executing fails is
				// it closed here before the rethrow.
				return objCommand.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch
			{
				objConnection.Close();
				throw;
			}
		}

		//执行命令，返回受影响的行数
		public static Int32 ExecuteNonQuery(String connectionString, CommandType commandType, String commandText)
		{
			using (SqlConnection objConnection = new SqlConnection(connectionString))
			{
				objConnection.Open();
				SqlCommand objCommand = new SqlCommand(commandText, objConnection);
				objCommand.CommandType = commandType;
				return objCommand.ExecuteNonQuery();
			}
		}

		#endregion
	}
}
