/*
 * Represents one file record in Office_WebFolderFile: name, extension, MIME type, size, owner,
 * folder, share degree and descriptive fields. The uploaded content itself goes to
 * AccessoriesProcessor under this record's ID and the type tag for WebFolderFileCode. Upload fills
 * the file fields from the posted file, inserts a row if needed and stores the content. Update
 * then writes all fields to the existing row, so a new file needs Upload followed by Update.
 * Delete removes the stored content first and deletes the row only when that succeeds.
 */
using System;
using System.Web;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using CalvaZa.Common;

namespace CalvaZa.Office
{
	/// <summary>
	/// WebFolderFile 和 BraviTo.Office.WebFolderFile 的摘要说明。
	/// </summary>
	public class WebFolderFile
	{
		#region Private Variable

		/// <summary>
		/// Used only as the index into SysInfos.Para_SiteResource_TypeTag, whose entry links stored
		/// attachments to these file records.
		/// </summary>
		private const Int32 WebFolderFileCode = -6;

		/// <summary>
		/// 0 until a row is loaded or Upload inserts one. Update never inserts, so it needs a
		/// nonzero ID whose row exists.
		/// </summary>
		private Int32 l_ID;
		private String l_FileName;
		private String l_FileExtend;
		private String l_FileMIME;
		private Int32 l_FileSize;
		private DateTime l_FileTime;
		private Int32 l_UserID;
		private String l_IpAddress;
		private Int32 l_FolderID;
		private Int32 l_ShareDegree;
		private String l_Title;
		private String l_Author;
		private String l_Keyword;
		private String l_Abstract;
		private String l_ErrorInfo;
		#endregion

		#region Public Properties

		public Int32 ID
		{
			get { return l_ID; }
		}

		public String FileName
		{
			get { return l_FileName; }
			set { l_FileName = value; }
		}

		public String FileExtend
		{
			get { return l_FileExtend; }
			set { l_FileExtend = value; }
		}

		public String FileMIME
		{
			get { return l_FileMIME; }
			set { l_FileMIME = value; }
		}

		public Int32 FileSize
		{
			get { return l_FileSize; }
			set { l_FileSize = value; }
		}

		public DateTime FileTime
		{
			get { return l_FileTime; }
			set { l_FileTime = value; }
		}

		public Int32 UserID
		{
			get { return l_UserID; }
			set { l_UserID = value; }
		}

		public Int32 FolderID
		{
			get { return l_FolderID; }
			set { l_FolderID = value; }
		}

		public Int32 ShareDegree
		{
			get { return l_ShareDegree; }
			set { l_ShareDegree = value; }
		}

		public String Title
		{
			get { return l_Title; }
			set { l_Title = value; }
		}

		public String Author
		{
			get { return l_Author; }
			set { l_Author = value; }
		}

		public String Keyword
		{
			get { return l_Keyword; }
			set { l_Keyword = value; }
		}

		public String Abstract
		{
			get { return l_Abstract; }
			set { l_Abstract = value; }
		}

		public String IpAddress
		{
			get { return l_IpAddress; }
			set { l_IpAddress = value; }
		}

		public String ErrorInfo
		{
			get { return l_ErrorInfo; }
		}

		#endregion

		#region Constructing Method

		//初始化参数
		public WebFolderFile(Int32 pid)
		{	
			try
			{
				l_ID = 0;
				l_FileName = "";
				l_FileExtend = "";
				l_FileMIME = "";
				l_FileSize = 0;
				l_FileTime = DateTime.Now;
				l_UserID = 0;
				l_IpAddress = "";
				l_FolderID = 0;
				l_ShareDegree = 0;
				l_Title = "";
				l_Author = "";
				l_Keyword = "";
				l_Abstract = "";
				l_ErrorInfo = "";

				// A non-positive ID gives a blank record for Upload to fill.
				if (pid > 0)
				{
					String strSqlText = "SELECT * FROM Office_WebFolderFile WHERE ID=" + pid;
                    SqlDataReader objDataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSqlText);
					
					if (objDataReader.Read()) 
					{
						// Because l_ID is set first, a DBNull in a later column leaves this ID
						// with only some fields loaded.
						l_ID = pid;
						l_FileName = (String)objDataReader["FileName"];
						l_FileExtend = (String)objDataReader["FileExtend"];
						l_FileMIME = (String)objDataReader["FileMIME"];
						l_FileSize = (Int32)objDataReader["FileSize"];
						l_FileTime = (DateTime)objDataReader["FileTime"];
						l_UserID = (Int32)objDataReader["UserID"];
						l_IpAddress = (String)objDataReader["IpAddress"];
						l_FolderID = (Int32)objDataReader["FolderID"];
						l_ShareDegree = (Int32)objDataReader["ShareDegree"];
						l_Title = (String)objDataReader["Title"];
						l_Author = (String)objDataReader["Author"];
						l_Keyword = (String)objDataReader["Keyword"];
						l_Abstract = (String)objDataReader["Abstract"];
					}
					objDataReader.Close();
				}
			}
            catch (Exception ex)
            {
                l_ErrorInfo = ex.Message;
                ErrorProcessor.sfWriteErrorLog(ex);
            }

		}

		#endregion

		#region Public Methods
		
		//上传附件
		public Boolean Upload(ref HttpPostedFile objFileUpload)
		{
			try
			{
				// FileInfo only splits the posted name here. For a posted name
				// "C:\docs\report.doc", Name gives "report.doc" and Extension gives ".doc".
				FileInfo objFileInfo  =new FileInfo(objFileUpload.FileName);
				l_FileName = objFileInfo.Name;
				l_FileExtend = objFileInfo.Extension;
				l_FileMIME = objFileUpload.ContentType;
				// These values stay in memory until Update writes them to the row.
				l_FileSize =  objFileUpload.ContentLength;

				//如果是新记录，先保存，以获得ID
				String strSqlText;
				if (l_ID == 0)
				{
                    // The placeholder row holds the posted FileName as sent, which can differ from
                    // l_FileName. Its identity is needed so the content can be stored under it.
                    strSqlText = "INSERT INTO Office_WebFolderFile(FileName) VALUES(" + StrHelper.sfGetSqlString(objFileUpload.FileName) + "); SELECT CAST(@@IDENTITY AS int)";
					SqlDataReader objDataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSqlText);
                    objDataReader.Read();
					l_ID = (Int32)objDataReader[0];
					objDataReader.Close();
				}

				//保存附件
                if (AccessoriesProcessor.ExecAddAccessories(ref objFileUpload, AppConfig.UdfConfig["ConnectionString"], l_ID, SysInfos.Para_SiteResource_TypeTag[WebFolderFileCode], l_UserID) > 0)
				{
					// A positive return from ExecAddAccessories counts as success. The content is
					// stored under l_ID and the WebFolderFileCode tag, with l_UserID as set before
					// the call.
					return true;
				}
				else
				{
                    // On failure the row with this ID is deleted, whether it was inserted above or
                    // loaded earlier, and l_ID keeps the removed ID.
                    strSqlText = "DELETE FROM Office_WebFolderFile WHERE ID=" + l_ID;
                    SqlHelper.ExecuteNonQuery(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSqlText);
					
					l_ErrorInfo = "保存文件失败，上传文件操作被终止";
					return false;
				}

			}
            catch (Exception ex)
            {
                l_ErrorInfo = ex.Message;
                ErrorProcessor.sfWriteErrorLog(ex);
				return false;
            }
		}

		//保存或更新已经飞上传过的文件属性
		public Boolean Update()
		{
			try
			{
				//如果没有指定主题，则将FileName设为主题
				String strSqlText = "SELECT * FROM Office_WebFolderFile WHERE ID=" + l_ID;
                SqlDataAdapter objAdapter = new SqlDataAdapter(strSqlText, AppConfig.UdfConfig["ConnectionString"]);
                SqlCommandBuilder objBuilder = new SqlCommandBuilder(objAdapter);
				objBuilder.QuotePrefix = "[";
				objBuilder.QuoteSuffix = "]";
				DataSet objDataSet = new DataSet();
				objAdapter.Fill(objDataSet,"Office_WebFolderFile");
				DataTable objDataTable = objDataSet.Tables["Office_WebFolderFile"];
				//更新记录
				if (l_Title == "")
				{
					// Replace removes every occurrence of the extension. For example, "report.doc"
					// with ".doc" gives the title "report"; a name without extension stays whole.
					l_Title = (l_FileExtend == "") ? l_FileName : l_FileName.Replace(l_FileExtend, "");
				}
				// Every field except ID is written, including FileName, so the short name replaces
				// the posted name that Upload's insert stored.
				objDataTable.Rows[0]["FileName"] = l_FileName;
				objDataTable.Rows[0]["FileExtend"] = l_FileExtend;
				objDataTable.Rows[0]["FileMIME"] = l_FileMIME;
				objDataTable.Rows[0]["FileSize"] = l_FileSize;
				objDataTable.Rows[0]["FileTime"] = l_FileTime;
				objDataTable.Rows[0]["UserID"] = l_UserID;
				objDataTable.Rows[0]["IpAddress"] = l_IpAddress;
				objDataTable.Rows[0]["FolderID"] = l_FolderID;
				objDataTable.Rows[0]["ShareDegree"] = l_ShareDegree;
				objDataTable.Rows[0]["Title"] = l_Title;
				objDataTable.Rows[0]["Author"] = l_Author;
				objDataTable.Rows[0]["Keyword"] = l_Keyword;
				objDataTable.Rows[0]["Abstract"] = l_Abstract;

				objAdapter.Update(objDataSet,"Office_WebFolderFile");
				return true;
			}
            catch (Exception ex)
            {
                l_ErrorInfo = ex.Message;
                ErrorProcessor.sfWriteErrorLog(ex);
            }
			return false;
		}

		//删除记录
		public Boolean Delete()
		{
			try
			{
				//删除所有此文件的附件
                if (AccessoriesProcessor.ExecDeleteAccessoriesByHostID(l_ID, SysInfos.Para_SiteResource_TypeTag[WebFolderFileCode], AppConfig.UdfConfig["ConnectionString"]))
				{
					// Reached only when removing the attachments reports success. If that call
					// returns false, Delete returns false and leaves ErrorInfo unchanged.
					String strSqlText = "DELETE FROM Office_WebFolderFile WHERE ID=" + l_ID;
                    SqlHelper.ExecuteNonQuery(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSqlText);
                    return true;
				}
				return false;
			}
            catch (Exception ex)
            {
                l_ErrorInfo = ex.Message;
                ErrorProcessor.sfWriteErrorLog(ex);
                return false;
            }
		}
		#endregion
	}
}
