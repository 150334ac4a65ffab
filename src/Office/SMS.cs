/*
 * Represents one message row in Office_Sms_Box, with sender and acceptor IDs and names, send and
 * read times, a read flag, a delete flag for each side, a topic and content. The constructor loads
 * a row when given a positive ID. Update saves all fields, inserting a blank row first when ID is
 * 0. Read, DeleteBySender and DeleteByAcceptor only change fields in memory and then call Update,
 * so a message deleted by one side stays stored. Delete removes the row itself, and errors are
 * logged and kept in the read-only ErrorInfo.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using CalvaZa.Common;

namespace CalvaZa.Office
{
	/// <summary>
	/// SMS 和 BraviTo.Office.SMS 的摘要说明。
	/// </summary>
	public class SMS
	{
		#region Private Variable

		/// <summary>
		/// Read-only from outside. It is 0 until a row is loaded or Update inserts one, and Update
		/// uses it to choose between inserting and editing.
		/// </summary>
		private Int32 l_ID;
		private Int32 l_Sender;
		private String l_SenderName;
		private Int32 l_Acceptor;
		private String l_AcceptorName;
		private DateTime l_SendTime;
		private DateTime l_ReadTime;
		private Boolean l_bRead;
		private Boolean l_bDelBySender; 	
		private Boolean l_bDelByAcceptor;
		private String l_Topic;
		private String l_Content;
		private String l_ErrorInfo;
		
		#endregion

		#region Public Properties

		public Int32 ID
		{
			get { return l_ID; }
		}

		public Int32 Sender
		{
			get { return l_Sender; }
			set { l_Sender = value; } 
		}

		public Int32 Acceptor
		{
			get { return l_Acceptor; }
			set { l_Acceptor = value; }
		}

		public String SenderName
		{
			get { return l_SenderName; }
			set { l_SenderName = value; }
		}

		public String AcceptorName
		{
			get { return l_AcceptorName; }
			set { l_AcceptorName = value; }		
		}

		public DateTime SendTime
		{
			get { return l_SendTime; }
			set { l_SendTime = value; }
		}

		public DateTime ReadTime
		{
			get { return l_ReadTime; }
			set { l_ReadTime = value; }
		}

		public Boolean bRead
		{
			get { return l_bRead; }
			set { l_bRead = value; }
		}

		public Boolean bDelBySender
		{
			get { return l_bDelBySender; }
			set { l_bDelBySender = value; }
		}

		public Boolean bDelByAcceptor
		{
			get { return l_bDelByAcceptor; }
			set { l_bDelByAcceptor = value; }
		}

		public String Topic
		{
			get { return l_Topic; }
			set { l_Topic = value; }
		}

		public String Content
		{
			get { return l_Content; }
			set { l_Content = value; }
		}

		public String ErrorInfo
		{
			get { return l_ErrorInfo; }
		}

		#endregion

		#region Constructing Method

		//初始化参数
		public SMS(Int32 pID)
		{
			try
			{
				l_ID = 0;
				l_Sender = 0;
				l_Acceptor = 0;
				l_SenderName = "";
				l_AcceptorName = "";
				l_SendTime = DateTime.Now;
				l_ReadTime = DateTime.Now;
				l_bRead = false;
				l_bDelBySender = false;
				l_bDelByAcceptor = false;
				l_Topic = "";
				l_Content = "";
				l_ErrorInfo = "";

				// Zero or a negative ID skips the database and leaves a blank message ready for
				// Update to insert.
				if (pID > 0)
				{
                    string strSqlText = "SELECT * FROM Office_Sms_Box WHERE ID=" + pID;
                    SqlDataReader objDataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSqlText);
					if (objDataReader.Read())
					{
						// The direct casts expect non-null columns. A DBNull throws, and the error
						// is logged into ErrorInfo. ID is set to pID only after every field is read,
						// so a half-loaded message is never written back over the stored one.
						l_Sender = (Int32)objDataReader["Sender"];
						l_Acceptor = (Int32)objDataReader["Acceptor"];
						l_SenderName = (String)objDataReader["SenderName"];
						l_AcceptorName = (String)objDataReader["AcceptorName"];
						l_SendTime = (DateTime)objDataReader["sendtime"];
						l_ReadTime = (DateTime)objDataReader["readtime"];
						l_bRead = (Boolean)objDataReader["bRead"];
						l_bDelBySender = (Boolean)objDataReader["bDelBySender"];
						l_bDelByAcceptor = (Boolean)objDataReader["bDelByAcceptor"];
						l_Topic = (String)objDataReader["Topic"];
						l_Content = (String)objDataReader["Content"];
						l_ID = pID;
					}
					objDataReader.Close();
				}
			}
			catch (Exception ex)
			{
				// The constructor never throws, so callers check ErrorInfo or ID after building
				// the object.
				l_ErrorInfo = ex.Message;
				ErrorProcessor.sfWriteErrorLog(ex);
			}

		}

		#endregion

        #region Public Methods

        //保存或更新记录
        public Boolean Update()
		{
			try
			{
				// Cleared first, so ErrorInfo after a call reflects only this save.
				l_ErrorInfo = "";

				//判断是否为新记录
				String strSqlText;
                SqlDataReader objDataReader;
				if (l_ID == 0) 
				{
					//如果是一个新记录，则先插入一个新记录，并获得此记录的ID号
                    strSqlText = "INSERT INTO Office_Sms_Box(Topic) VALUES(''); SELECT CAST(@@IDENTITY AS int)";
                    // Inserts a placeholder row with an empty Topic only to obtain an identity.
                    // The real values are written by the adapter below.
                    objDataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSqlText);
					// If no identity comes back, l_ID stays 0 and the select below runs with ID 0.
					if (objDataReader.Read()) 
					{
						l_ID = (Int32)objDataReader[0];
					}
					objDataReader.Close();
				}

				//打开数据集
				strSqlText = "SELECT * FROM Office_Sms_Box WHERE ID=" + l_ID;
                SqlDataAdapter objAdapter = new SqlDataAdapter(strSqlText, AppConfig.UdfConfig["ConnectionString"]);
                SqlCommandBuilder objBuilder = new SqlCommandBuilder(objAdapter);
				objBuilder.QuotePrefix = "[";
				objBuilder.QuoteSuffix = "]";
				DataSet objDataSet = new DataSet();
				objAdapter.Fill(objDataSet, "Office_Sms_Box");
				DataTable objDataTable = objDataSet.Tables["Office_Sms_Box"];

				//更新记录
				objDataTable.Rows[0]["Sender"] = l_Sender;
				// Every field except ID is written, so the stored row is made to match this object
				// in full. Rows[0] needs the select to return a row; with none, the indexer throws
				// and Update returns false with that message.
				objDataTable.Rows[0]["Acceptor"] = l_Acceptor;
				objDataTable.Rows[0]["SenderName"] = l_SenderName;
				objDataTable.Rows[0]["AcceptorName"] = l_AcceptorName;
				objDataTable.Rows[0]["ReadTime"] = l_ReadTime;
				objDataTable.Rows[0]["SendTime"] = l_SendTime;
				objDataTable.Rows[0]["bRead"] = l_bRead;
				objDataTable.Rows[0]["bDelBySender"] = l_bDelBySender;
				objDataTable.Rows[0]["bDelByAcceptor"] = l_bDelByAcceptor;
				objDataTable.Rows[0]["Topic"] = l_Topic;
				objDataTable.Rows[0]["Content"] = l_Content;
				
                // The SqlCommandBuilder derives the UPDATE from the SELECT * above. That works
                // only when the table has a primary key or unique column among the returned
                // columns.
                objAdapter.Update(objDataSet, "Office_Sms_Box");

				return true;
			}
			catch (Exception ex)
			{
				l_ErrorInfo = ex.Message;
				ErrorProcessor.sfWriteErrorLog(ex);
				return false;
			}
		}

		//发送者删除消息
		public Boolean DeleteBySender()
		{
			try
			{
				// The flag is set before saving and stays true in memory even if Update fails.
				// Update catches its own exceptions, so its false result is what reaches the
				// caller.
				l_bDelBySender = true;
                return Update();
			}
			catch (Exception ex)
			{
				l_ErrorInfo = ex.Message;
				ErrorProcessor.sfWriteErrorLog(ex);
                return false;
			}
		}

		//接收者删除消息
		public Boolean DeleteByAcceptor()
		{
			try
			{
				l_bDelByAcceptor = true;
				return Update();
			}
			catch (Exception ex)
			{
				l_ErrorInfo = ex.Message;
				ErrorProcessor.sfWriteErrorLog(ex);
			}
			return false;

		}

		//读取消息
		public Boolean Read()
		{
			try
			{
				// Marks the message read with the current time and saves it. Calling Read again
				// moves ReadTime to the newer time.
				l_bRead = true;
				l_ReadTime = DateTime.Now;
				return Update();
			}
			catch (Exception ex)
			{
				l_ErrorInfo = ex.Message;
				ErrorProcessor.sfWriteErrorLog(ex);
				return false;
			}
		}

		//删除记录
		public Boolean Delete()
		{
			try
			{
                // Removes the row for both sides at once, unlike the two flag-setting deletes. The
                // result does not check how many rows were removed.
                string strSqlText = "DELETE FROM Office_Sms_Box WHERE ID=" + l_ID;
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
