/*
 * Keeps uploaded attachments as files in the AccessoriesPath folder, with a row in
 * Common_Accessories for each, keyed by host ID and host type. Adding saves the file before
 * inserting the row, and deletes the file again if any later step throws. Deleting by host reads
 * the paths, removes the files, then removes the rows. Both methods log every exception through
 * ErrorProcessor and signal failure only by their return value.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Web;

namespace CalvaZa.Common
{
	/// <summary>
	/// 附件处理：文件保存在 AccessoriesPath 所指定的目录，记录在 Common_Accessories。
	/// </summary>
	public sealed class AccessoriesProcessor
	{
		#region Public Methods

		//保存上传的附件，返回附件记录的ID，失败时返回0
		public static Int32 ExecAddAccessories(ref HttpPostedFile objFileUpload, String strConnection, Int32 intHostID, String strHostType, Int32 intUserID)
		{
			String strFilePath = "";
			try
			{
				String strFileName = Path.GetFileName(objFileUpload.FileName);
				// The stored name is a 32-digit GUID plus the client's extension, so two uploads
				// with the same name do not share a file; the client's name is kept only in the
				// row.
				strFilePath = Path.Combine(Path.GetFullPath(AppConfig.UdfConfig["AccessoriesPath"]), Guid.NewGuid().ToString("N") + Path.GetExtension(strFileName));
				objFileUpload.SaveAs(strFilePath);

				using (SqlConnection objConnection = new SqlConnection(strConnection))
				{
					objConnection.Open();
					// @@IDENTITY is read in the same batch and cast to int, and ExecuteScalar
					// hands it back as the new ID.
					SqlCommand objCommand = new SqlCommand("INSERT INTO Common_Accessories(HostID,HostType,FileName,FilePath,FileSize,UserID) VALUES(@HostID,@HostType,@FileName,@FilePath,@FileSize,@UserID); SELECT CAST(@@IDENTITY AS int)", objConnection);
					objCommand.Parameters.AddWithValue("@HostID", intHostID);
					objCommand.Parameters.AddWithValue("@HostType", strHostType);
					objCommand.Parameters.AddWithValue("@FileName", strFileName);
					objCommand.Parameters.AddWithValue("@FilePath", strFilePath);
					objCommand.Parameters.AddWithValue("@FileSize", objFileUpload.ContentLength);
					objCommand.Parameters.AddWithValue("@UserID", intUserID);
					return (Int32)objCommand.ExecuteScalar();
				}
			}
			catch (Exception ex)
			{
				// The path is still empty if the failure came before it was built, so only this
				// call's file can be removed.
				if (strFilePath != "" && File.Exists(strFilePath))
				{
					File.Delete(strFilePath);
				}
				ErrorProcessor.sfWriteErrorLog(ex, "");
				return 0;
			}
		}

		//删除宿主的所有附件（文件和记录）
		public static Boolean ExecDeleteAccessoriesByHostID(Int32 intHostID, String strHostType, String strConnection)
		{
			try
			{
				using (SqlConnection objConnection = new SqlConnection(strConnection))
				{
					objConnection.Open();
					SqlCommand objCommand = new SqlCommand("SELECT FilePath FROM Common_Accessories WHERE HostID=@HostID AND HostType=@HostType", objConnection);
					objCommand.Parameters.AddWithValue("@HostID", intHostID);
					objCommand.Parameters.AddWithValue("@HostType", strHostType);
					List<String> lstFiles = new List<String>();
					using (SqlDataReader objDataReader = objCommand.ExecuteReader())
					{
						while (objDataReader.Read())
						{
							lstFiles.Add((String)objDataReader["FilePath"]);
						}
					}
					// Files are deleted after the reader is closed and before the rows; a missing
					// file is skipped, and a failing file delete leaves every row in place.
					foreach (String strFilePath in lstFiles)
					{
						if (File.Exists(strFilePath))
						{
							File.Delete(strFilePath);
						}
					}
					objCommand.CommandText = "DELETE FROM Common_Accessories WHERE HostID=@HostID AND HostType=@HostType";
					objCommand.ExecuteNonQuery();
				}
				return true;
			}
			catch (Exception ex)
			{
				ErrorProcessor.sfWriteErrorLog(ex, "");
				return false;
			}
		}

		#endregion
	}
}
