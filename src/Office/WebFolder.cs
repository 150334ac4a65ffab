/*
 * Represents one folder row in Office_WebFolder. Folders form a tree through ParentID, and file
 * rows in Office_WebFolderFile point to a folder through FolderID. The constructor loads a folder
 * by ID, and Update inserts or edits it. Delete and ShareToPublic walk the tree depth-first by
 * building a WebFolder for each child row and calling the same method on it. Each database step
 * runs on its own with no transaction, so a failure partway leaves the steps already done in
 * place.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using CalvaZa.Common;

namespace CalvaZa.Office
{
	/// <summary>
	/// WebFolder 和 BraviTo.Office.WebFolder 的摘要说明。
	/// </summary>
	public class WebFolder
	{
		#region Private Variable

		/// <summary>
		/// 0 means the folder is not stored. Delete and ShareToPublic return at once for it, and
		/// Update inserts a new row.
		/// </summary>
		private Int32 l_ID;
		/// <summary>
		/// The parent folder's ID. Children are found by matching this column against a folder's
		/// ID.
		/// </summary>
		private Int32 l_ParentID;
		private String l_FolderName;
		private Int32 l_UserID;
		private Int32 l_ShareDegree;
        private String l_ErrorInfo;

		#endregion

		#region Public Properties

		public Int32 ID
		{
			get { return l_ID; }
		}

		public Int32 ParentID
		{
			get { return l_ParentID; }
			set { l_ParentID = value; }
		}

		public String FolderName
		{
			get { return l_FolderName; }
			set { l_FolderName = value; }
		}

		public Int32 UserID
		{
			get { return l_UserID; }
			set { l_UserID = value; }
		}

		public Int32 ShareDegree
		{
			get { return l_ShareDegree; }
			set { l_ShareDegree = value; }
		}

        public String ErrorInfo
        {
            get { return l_ErrorInfo; }
        }

        #endregion

        #region Constructing Method

        public WebFolder(Int32 pID)
        {
            try
            {
                l_ID = 0;
                l_ParentID = 0;
                l_FolderName = "";
                l_UserID = 0;
                l_ShareDegree = 0;
                l_ErrorInfo = "";

                // A non-positive ID gives a blank folder without touching the database.
                if (pID > 0)
                {
                    string strSqlText = "SELECT * FROM Office_WebFolder WHERE ID=" + pID;
                    SqlDataReader objDataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSqlText);

                    if (objDataReader.Read())
                    {
                        // ID is set before the casts. A DBNull in a later column therefore leaves
                        // an object with this ID but only partly loaded fields, and ErrorInfo
                        // holds the message.
                        l_ID = pID;
                        l_ParentID = (Int32)objDataReader["ParentID"];
                        l_FolderName = (string)objDataReader["FolderName"];
                        l_UserID = (Int32)objDataReader["UserID"];
                        l_ShareDegree = (Int32)objDataReader["ShareDegree"];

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

		//删除记录
		public Boolean Delete()
		{
			try
			{
				// ID 0 is no stored folder: its "children" would be every top-level folder.
				if (l_ID == 0)
				{
					return true;
				}
				//首先递归删除所有子节点
				String strSqlText = "SELECT * FROM Office_WebFolder WHERE ParentID=" + l_ID;
                SqlDataReader objDataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSqlText);

                // Each child's subtree is removed before the child itself. For folder A with child
                // B and grandchild C, the rows go in the order C, B, A. The first failure closes
                // this reader and returns false, leaving earlier siblings deleted and this folder
                // in place.
                while (objDataReader.Read())
                {
                    // A failing child's ErrorInfo is not copied to this object.
                    WebFolder objWebFolder = new WebFolder((Int32)objDataReader["ID"]);
                    if (!objWebFolder.Delete())
                    {
                        objDataReader.Close();
                        return false;
                    }
                }
                objDataReader.Close();
				//删除父节点
                strSqlText = "DELETE FROM Office_WebFolder WHERE ID=" + l_ID;
                // Runs only after every child has been handled, so the parent row goes last. File
                // rows that point here through FolderID are not touched.
                SqlHelper.ExecuteNonQuery(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSqlText);
                return true;
			}
			catch (Exception ex)
			{
                l_ErrorInfo = ex.Message;
                ErrorProcessor.sfWriteErrorLog(ex);
				return false;
			}
		}
		//保存记录
		public Boolean Update()
		{
			try
			{
				//判断是否为新记录
				String strSqlText;
                SqlDataReader objDataReader;
				if (l_ID == 0) 
				{
					//如果是一个新记录，则先插入一个新记录，并获得此记录的ID号
					strSqlText = "INSERT INTO Office_WebFolder(FolderName) VALUES(" + StrHelper.sfGetSqlString(l_FolderName) + "); SELECT CAST(@@IDENTITY AS int)";
                    objDataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSqlText);
					objDataReader.Read();
					l_ID = (Int32)objDataReader[0];
					objDataReader.Close();
				}

				//打开数据集
				strSqlText = "SELECT * FROM Office_WebFolder WHERE ID=" + l_ID;
                SqlDataAdapter objAdapter = new SqlDataAdapter(strSqlText, AppConfig.UdfConfig["ConnectionString"]);
                SqlCommandBuilder objBuilder = new SqlCommandBuilder(objAdapter);
				objBuilder.QuotePrefix = "[";
				objBuilder.QuoteSuffix = "]";
				DataSet objDataSet = new DataSet();
				objAdapter.Fill(objDataSet, "Office_WebFolder");
				DataTable objDataTable = objDataSet.Tables["Office_WebFolder"];

				//更新记录
				objDataTable.Rows[0]["ParentID"] = l_ParentID;
				// Rows[0] needs the row to exist. For an ID whose row has been removed, the
				// indexer throws and Update returns false.
				objDataTable.Rows[0]["FolderName"] = l_FolderName;
				objDataTable.Rows[0]["UserID"] = l_UserID;
				objDataTable.Rows[0]["ShareDegree"] = l_ShareDegree;

                objAdapter.Update(objDataSet, "Office_WebFolder");
                return true;

			}
			catch (Exception ex)
			{
                l_ErrorInfo = ex.Message;

                ErrorProcessor.sfWriteErrorLog(ex);
			}

			return false;
		}

		//根据ShareDegree来设置其下属所有目录的ShareDegree
		public Boolean ShareToPublic(Boolean bShare)
		{
			try
			{
				// ID 0 is no stored folder: its files and subfolders would be every top-level one.
				if (l_ID == 0)
				{
					return true;
				}
				//设置此目录下的所有文件的ShareDegree
				String strSqlText = "UPDATE Office_WebFolderFile SET ShareDegree=" + ((bShare == true) ? 1 : 0) + " WHERE FolderID=" + l_ID;
                SqlHelper.ExecuteNonQuery(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSqlText);
				//查找此目录的子目录
				strSqlText = "SELECT * FROM Office_WebFolder WHERE ParentID=" + l_ID;
                SqlDataReader objDataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSqlText);
                //递归调用
                while (objDataReader.Read())
                {
                    // Subfolders are handled before this folder's own row. The first failure stops
                    // the walk, with files and subfolders already changed left as they are.
                    WebFolder objWebFolder = new WebFolder((Int32)objDataReader["ID"]);
                    if (!objWebFolder.ShareToPublic(bShare))
                    {
                        objDataReader.Close();
                        return false;
                    }
                }
                objDataReader.Close();

				//修改父目录的ShareDegree
                strSqlText = "UPDATE Office_WebFolder SET ShareDegree=" + ((bShare == true) ? 1 : 0) + " WHERE ID=" + l_ID;
                // Only the database row changes here. This object's l_ShareDegree keeps its old
                // value, and Update writes that field.
                SqlHelper.ExecuteNonQuery(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSqlText);
				return true;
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
