/*
 * Maps one row of Log_LiteratureRequest, a processing log entry for a literature request with its
 * time, processor, old and new state and note, onto an object. The constructor loads an entry by
 * ID, Update inserts a stub row when ID is 0 and then writes all fields through a data adapter,
 * and Delete removes the entry by ID. Failures are caught, stored in ErrorInfo and logged.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using CalvaZa.Globals;
using CalvaZa.Common;

namespace CalvaZa.Office
{
	/// <summary>
	/// 文献请求处理日志。
	/// </summary>
	public class LiteratureRequestProcess
	{

        #region 声明局部变量定义

        /// <summary>
        /// Zero marks an entry not yet stored; Update checks it to decide whether an insert comes
        /// first.
        /// </summary>
        private int l_ID;
        private int l_RequestID;
        private DateTime l_ProcessTime;
        private string l_Processor;
        private int l_OldState;
        private int l_NewState;
        private string l_ProcessInfo;
        private string l_ErrorInfo;
		#endregion

        #region 公共属性

        /// <summary>
        /// 处理日志唯一标识
        /// </summary>
        public int ID
        {
            get
            {
                return l_ID;
            }
        }

        /// <summary>
        /// 文献请求编号
        /// </summary>
        public int RequestID
        {
            get
            {
                return l_RequestID;
            }
            set
            {
                l_RequestID = value;
            }
        }

        /// <summary>
        /// 处理时间
        /// </summary>
        public DateTime ProcessTime
        {
            get
            {
                return l_ProcessTime;
            }
            set
            {
                l_ProcessTime = value;
            }
        }

        /// <summary>
        /// 处理人
        /// </summary>
        public string Processor
        {
            get
            {
                return l_Processor;
            }
            set
            {
                l_Processor = value;
            }
        }

        /// <summary>
        /// 原始状态
        /// </summary>
        public int OldState
        {
            get
            {
                return l_OldState;
            }
            set
            {
                l_OldState = value;
            }
        }

        /// <summary>
        /// 处理后状态
        /// </summary>
        public int NewState
        {
            get
            {
                return l_NewState;
            }
            set
            {
                l_NewState = value;
            }
        }

        /// <summary>
        /// 处理信息
        /// </summary>
        public string ProcessInfo
        {
            get
            {
                return l_ProcessInfo;
            }
            set
            {
                l_ProcessInfo = value;
            }
        }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorInfo
        {
            get
            {
                return l_ErrorInfo;
            }
        }
		#endregion
		
		/// <summary>
		/// 类初始化
		/// </summary>
		/// <param name="pID"></param>
		public LiteratureRequestProcess(int pID)
		{
			try
			{

                l_ID = 0;
                l_RequestID = 0;
                l_ProcessTime = DateTime.Now;
                l_Processor = "";
                l_OldState = 0;
                l_NewState = 0;
                l_ProcessInfo = "";
                // ErrorInfo starts as an empty string rather than null, so callers can compare it
                // with "". A message set later is never cleared by a following success.
                l_ErrorInfo = "";

                if (pID > 0)
                {
                    string tSql = "SELECT * FROM Log_LiteratureRequest WHERE ID=" + pID;
                    SqlDataReader tReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, tSql);
                    // ID is assigned last, so it becomes non-zero only if every column before it
                    // was read without a cast failure.
                    if (tReader.Read() == true)
                    {
                        l_RequestID = (int)tReader["RequestID"];
                        l_ProcessTime = (DateTime)tReader["ProcessTime"];
                        l_Processor = (string)tReader["Processor"];
                        l_OldState = (int)tReader["OldState"];
                        l_NewState = (int)tReader["NewState"];
                        l_ProcessInfo = (string)tReader["ProcessInfo"];
                        l_ID = (int)tReader["ID"];
                    }
                    else
                    {
                        // The not-found text names the requested ID, and the other fields keep
                        // their defaults.
                        l_ErrorInfo = "获取编号为" +pID + "的文献申请处理信息失败";
                    }
                    tReader.Close();
                }
			}
			catch(Exception ex)
			{
				l_ErrorInfo = ex.Message;
				ErrorProcessor.sfWriteErrorLog(ex,"");
			}
		}
		
		/// <summary>
		/// 删除文献申请处理日志
		/// </summary>
		public bool Delete()
		{
			bool tReturnValue = false;
            try
            {
                // Succeeds even when no row matches, because the affected count is not checked.
                string tSql = "DELETE FROM Log_LiteratureRequest WHERE ID=" + l_ID;
                SqlHelper.ExecuteNonQuery(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, tSql);
                tReturnValue = true;
            }
            catch (Exception ex)
            {
                l_ErrorInfo = ex.Message;
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }

			return tReturnValue;
		}
		/// <summary>
		/// 更新文献申请处理日志
		/// </summary>
		/// 
		public bool Update()
		{
			bool tReturnValue = false;
			try
			{
				string tSql ;
                SqlDataReader tReader;
				if(l_ID ==0)
				{
                    // Only RequestID goes into the insert; the adapter pass below fills in the
                    // other columns. The batched SELECT returns the new identity that is read
                    // next.
                    tSql = "INSERT INTO Log_LiteratureRequest(RequestID) VALUES(" + l_RequestID + "); SELECT CAST(@@IDENTITY AS int)";
					tReader=SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"],CommandType.Text,tSql);
					tReader.Read();
					l_ID = (int)tReader[0];
					tReader.Close();
                }

                tSql = "SELECT * FROM Log_LiteratureRequest WHERE ID=" + l_ID;
				// The UPDATE is derived from this single-row SELECT. A missing row makes Rows[0]
				// throw, and the method then returns false.
				SqlDataAdapter tAdapter = new SqlDataAdapter(tSql,AppConfig.UdfConfig["ConnectionString"]);
				SqlCommandBuilder tCmdBuilder = new SqlCommandBuilder(tAdapter);
				tCmdBuilder.QuotePrefix = "[";
				tCmdBuilder.QuoteSuffix = "]";
				DataSet tDataSet = new DataSet();
				tAdapter.Fill(tDataSet,"Log_LiteratureRequest");
				DataTable tTable = tDataSet.Tables["Log_LiteratureRequest"];
				tTable.Rows[0]["RequestID"] = l_RequestID;
				tTable.Rows[0]["ProcessTime"] = l_ProcessTime;
				tTable.Rows[0]["Processor"] = l_Processor;
				tTable.Rows[0]["OldState"] = l_OldState;
				tTable.Rows[0]["NewState"] = l_NewState;
				tTable.Rows[0]["ProcessInfo"] = l_ProcessInfo;
				tAdapter.Update(tDataSet,"Log_LiteratureRequest");
				tReturnValue = true;	
			}
			catch(Exception ex)
			{
				l_ErrorInfo = ex.Message;
				ErrorProcessor.sfWriteErrorLog(ex,"");
			}
			return tReturnValue;
		}
    }
}
