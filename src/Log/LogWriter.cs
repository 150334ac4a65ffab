/*
 * Writes one Log_LibrarianOperation row per call with the user's ID, the operation and title
 * texts, and the local time. Any failure, a null user included, goes to the error log and is not
 * rethrown, so callers get no sign of it.
 */
using System;
using System.Data.SqlClient;
using CalvaZa.Common;
using CalvaZa.Role;

namespace CalvaZa.Log
{
	/// <summary>
	/// 操作日志：写入 Log_LibrarianOperation。
	/// </summary>
	public sealed class LogWriter
	{
		#region Public Methods

		//记录馆员操作
		public static void WriteLogOfLibrarianOperation(User objUser, String strOperation, String strTitle)
		{
			try
			{
				using (SqlConnection objConnection = new SqlConnection(AppConfig.UdfConfig["ConnectionString"]))
				{
					objConnection.Open();
					SqlCommand objCommand = new SqlCommand("INSERT INTO Log_LibrarianOperation(UserID,Operation,Title,OperateTime) VALUES(@UserID,@Operation,@Title,@OperateTime)", objConnection);
					objCommand.Parameters.AddWithValue("@UserID", objUser.UserID);
					objCommand.Parameters.AddWithValue("@Operation", strOperation);
					objCommand.Parameters.AddWithValue("@Title", strTitle);
					objCommand.Parameters.AddWithValue("@OperateTime", DateTime.Now);
					objCommand.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				ErrorProcessor.sfWriteErrorLog(ex, "");
			}
		}

		#endregion
	}
}
