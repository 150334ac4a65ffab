/*
 * Maps one row of Vrd_LiteratureRequest, a request for a piece of literature with its
 * bibliographic fields, requested-by time and processing state, onto an object. The constructor
 * loads a row by ID or leaves defaults for a new request. Update inserts a minimal row when ID is
 * 0 and then writes all editable fields back through a data adapter. Delete removes the row by ID.
 * State is an index into ProcessStateInfo, which StateInfo turns into display text. Each method
 * catches its exceptions, stores the message in ErrorInfo and writes it to the error log.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using CalvaZa.Globals;
using CalvaZa.Common;

namespace CalvaZa.Office
{
	/// <summary>
	/// 文献请求。
	/// </summary>
	public class LiteratureRequest
	{

        #region 声明常量

        /// <summary>
        /// The label table that StateInfo indexes by State, so State must stay between 0 and 6. It
        /// is a public instance field, so each object carries its own array and callers can change
        /// its contents.
        /// </summary>
        public string[] ProcessStateInfo = { "文献申请待审核", "文献申请被拒绝", "文献申请已被列入订购计划", "文献正在采购中", "文献采访失败", "文献正在加工中", "文献申请已处理完毕" };
        
        #endregion

        #region 声明局部变量定义

        private int l_ID;
        private int l_UserID;
        private DateTime l_PostTime;
        private string l_Title;
        private string l_Publisher;
        private string l_Author;
        private string l_Version;
        private string l_Language;
        private string l_IdSchema;
        private string l_Identifier;
        private string l_LiteratureType;
        private DateTime l_Limitation;
        private string l_PipeTip;
        private string l_Memo;
        /// <summary>
        /// Read and written as a plain integer; only StateInfo interprets it, through
        /// ProcessStateInfo.
        /// </summary>
        private int l_State;//文献处理状态编号
        private string l_ErrorInfo;
		#endregion

        #region 公共属性

        /// <summary>
        /// 文献申请唯一编号
        /// </summary>
        public int ID
        {
            get
            {
                return l_ID;
            }
        }

        /// <summary>
        /// 申请用户
        /// </summary>
        public int UserID
        {
            get
            {
                return l_UserID;
            }
            set
            {
                l_UserID = value;
            }
        }

        /// <summary>
        /// 申请时间
        /// </summary>
        public DateTime PostTime
        {
            get
            {
                return l_PostTime;
            }
        }

        /// <summary>
        /// 文献名
        /// </summary>
        public string Title
        {
            get
            {
                return l_Title;
            }
            set
            {
                l_Title = value;
            }
        }

        /// <summary>
        /// 出版商
        /// </summary>
        public string Publisher
        {
            get
            {
                return l_Publisher;
            }
            set
            {
                l_Publisher = value;
            }
        }

        /// <summary>
        /// 文献作者
        /// </summary>
        public string Author
        {
            get
            {
                return l_Author;
            }
            set
            {
                l_Author = value;
            }
        }

        /// <summary>
        /// 文献版本信息
        /// </summary>
        public string Version
        {
            get
            {
                return l_Version;
            }
            set
            {
                l_Version = value;
            }
        }

        /// <summary>
        /// 语言种类
        /// </summary>
        public string Language
        {
            get
            {
                return l_Language;
            }
            set
            {
                l_Language = value;
            }
        }

        /// <summary>
        /// 文献标识类型
        /// </summary>
        public string IdSchema
        {
            get
            {
                return l_IdSchema;
            }
            set
            {
                l_IdSchema = value;
            }
        }

        /// <summary>
        /// 文献标识
        /// </summary>
        public string Identifier
        {
            get
            {
                return l_Identifier;
            }
            set
            {
                l_Identifier = value;
            }
        }

        /// <summary>
        /// 文献类型
        /// </summary>
        public string LiteratureType
        {
            get
            {
                return l_LiteratureType;
            }
            set
            {
                l_LiteratureType = value;
            }
        }

        /// <summary>
        /// 采购渠道提示信息
        /// </summary>
        public string PipeTip
        {
            get
            {
                return l_PipeTip;
            }
            set
            {
                l_PipeTip = value;
            }
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string Memo
        {
            get
            {
                return l_Memo;
            }
            set
            {
                l_Memo = value;
            }
        }


        /// <summary>
        /// 需求时间
        /// </summary>
        public DateTime Limitation
        {
            get
            {
                return l_Limitation;
            }
            set
            {
                l_Limitation = value;
            }
        }


        /// <summary>
        /// 申请处理情况编号
        /// </summary>
        public int State
        {
            get
            {
                return l_State;
            }
            set
            {
                l_State = value;
            }
        }

        /// <summary>
        /// 文献申请处理情况信息
        /// </summary>
        public string StateInfo
        {
            get
            {
                // A State outside 0 to 6 makes this getter throw IndexOutOfRangeException. The
                // error is not caught here.
                return ProcessStateInfo[l_State];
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
		public LiteratureRequest(int pID)
		{
			try
			{
                l_ID = 0;
                l_UserID = 0;
                // PostTime and Limitation default to the current time, so a new, unsaved request
                // shows the time it was created in memory.
                l_PostTime = DateTime.Now;
                l_Title = "";
                l_Publisher = "";
                l_Author = "";
                l_Version = "";
                l_Language = "";
                l_IdSchema = "";
                l_Identifier = "";
                l_LiteratureType = "";
                l_Limitation = DateTime.Now;
                l_PipeTip = "";
                l_Memo = "";
                l_State = 0;


                // For 0 or a negative ID no query runs and the object keeps the defaults above.
                if (pID > 0)
                {
                    string tSql = "SELECT * FROM Vrd_LiteratureRequest WHERE ID=" + pID;

                    SqlDataReader tReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, tSql);
                    if (tReader.Read() == true)
                    {
                        // ID is taken from pID rather than from the row. When no row matches, ID
                        // stays 0 and ErrorInfo stays null, so a miss is visible only through ID.
                        l_ID = pID;
                        l_UserID = (int)tReader["UserID"];
                        l_PostTime = (DateTime)tReader["PostTime"];
                        l_Title = (string)tReader["Title"];
                        l_Publisher = (string)tReader["Publisher"];
                        l_Author = (string)tReader["Author"];
                        l_Version = (string)tReader["Version"];
                        l_Language = (string)tReader["Language"];
                        l_IdSchema = (string)tReader["IdSchema"];
                        l_Identifier = (string)tReader["Identifier"];
                        l_LiteratureType = (string)tReader["LiteratureType"];
                        l_Limitation = (DateTime)tReader["Limitation"];
                        l_PipeTip = (string)tReader["PipeTip"];
                        l_Memo = (string)tReader["Memo"];
                        // Any NULL column makes its cast throw. The fields assigned before it keep
                        // their values, and the message goes to ErrorInfo.
                        l_State = (int)tReader["State"];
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
		/// 删除文献申请信息
		/// </summary>
		public bool Delete()
		{
			bool tReturnValue = false;
            try
            {
                // The affected row count is not checked, so the result is also true when no row
                // had this ID. The in-memory ID is kept, so a later Update on this object selects
                // no row and fails.
                string tSql = "DELETE FROM Vrd_LiteratureRequest WHERE ID=" + l_ID;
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
		/// 更新文献申请信息
		/// </summary>
		/// 
		public bool Update()
		{
			bool tReturnValue = false;
			try
			{
				string tSql ;
                SqlDataReader tReader;
				// The new row gets only Title, and the rest is written by the adapter pass below.
				// If that pass fails, the row still exists and ID is already set, so a retried
				// Update takes the update path.
				if(l_ID ==0)
				{
					// SELECT CAST(@@IDENTITY AS int) runs in the same batch, so the reader's first
					// row holds the new identity as an int.
					tSql ="INSERT INTO Vrd_LiteratureRequest(Title) VALUES(" + StrHelper.sfGetSqlString(l_Title) + "); SELECT CAST(@@IDENTITY AS int)";
					tReader=SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"],CommandType.Text,tSql);
					tReader.Read();
					l_ID = (int)tReader[0];
					tReader.Close();
                }

                tSql = "SELECT * FROM Vrd_LiteratureRequest WHERE ID=" + l_ID;
				// The command builder generates the UPDATE from this single-row SELECT, and the
				// brackets quote column names. If no row has this ID, Rows[0] throws and the
				// method returns false.
				SqlDataAdapter tAdapter = new SqlDataAdapter(tSql,AppConfig.UdfConfig["ConnectionString"]);
				SqlCommandBuilder tCmdBuilder = new SqlCommandBuilder(tAdapter);
				tCmdBuilder.QuotePrefix = "[";
				tCmdBuilder.QuoteSuffix = "]";
				DataSet tDataSet = new DataSet();
				tAdapter.Fill(tDataSet,"Vrd_LiteratureRequest");
				DataTable tTable = tDataSet.Tables["Vrd_LiteratureRequest"];
				// PostTime is not among the columns written here, so Update never changes the
				// stored request time.
				tTable.Rows[0]["UserID"] = l_UserID;
				tTable.Rows[0]["Title"] = l_Title;
				tTable.Rows[0]["Publisher"] = l_Publisher;
				tTable.Rows[0]["Author"] = l_Author;
				tTable.Rows[0]["Version"] = l_Version;
				tTable.Rows[0]["Language"] = l_Language;
				tTable.Rows[0]["IdSchema"] = l_IdSchema;
				tTable.Rows[0]["Identifier"] = l_Identifier;
				tTable.Rows[0]["LiteratureType"] = l_LiteratureType;
				tTable.Rows[0]["Limitation"] = l_Limitation;
				tTable.Rows[0]["PipeTip"] = l_PipeTip;
				tTable.Rows[0]["Memo"] = l_Memo;
				tTable.Rows[0]["State"] = l_State;
				tAdapter.Update(tDataSet,"Vrd_LiteratureRequest");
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
