/*
 * Loads, saves and deletes one FAQ record of the Element_Faq table, on top of the shared Element
 * base built with the SRT_QA code. The id constructor copies one row into the base fields and this
 * class's fields. Update first inserts a stub row when ID is 0 to get an identity, then rewrites
 * every column through a DataSet round trip. Delete removes the row, its relation rows and its
 * attachment rows in one transaction, then calls base.Delete. No method throws: failures set
 * ErrorInfo, are logged, and the bool methods return false.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace CalvaZa.LibElement
{
	/// <summary>
	/// FAQ 页面的摘要说明。
	/// </summary>
	public class FAQ : CalvaZa.LibElement.Element
	{
		#region "自定义变量"
		private string l_UDC;
		private string l_Content;
		private string l_Link;
		private DateTime l_ReplyTime;
		#endregion
		#region "属性"
		public string UDC
		{
			get
			{
				return l_UDC;
			}
			set
			{
				l_UDC=value;
			}
		}

		public string Content
		{
			get
			{
				return l_Content;
			}
			set
			{
				l_Content=value;
			}
		}
		public string Link
		{
			get
			{
				return l_Link;
			}
			set
			{
				l_Link=value;
			}
		}
		public System.DateTime ReplyTime
		{
			get
			{
				return l_ReplyTime;
			}
			set
			{
				l_ReplyTime=value;
			}
		}
		#endregion
		/// <summary>
		/// Fields start empty and ReplyTime at the current time; Update treats an object whose ID
		/// is 0 as new and inserts it.
		/// </summary>
		public FAQ():base((int)CalvaZa.Common.AppConst.IntEnum.SRT_QA)
		{
			//FAQ 构造函数
			l_UDC="";
			l_Content="";
			l_Link="";
			l_ReplyTime=System.DateTime.Now;
		}

		public FAQ(int intID):base((int)CalvaZa.Common.AppConst.IntEnum.SRT_QA)
		{
			try
			{
				string strSql="SELECT * FROM Element_Faq WHERE ID="+intID;
				SqlDataReader sqlRdr=CalvaZa.Common.SqlHelper.ExecuteReader(CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"],CommandType.Text,strSql);
				// Only the first matching row is read. A DBNull in any cast column makes the cast
				// throw, so the catch below sets ErrorInfo instead.
				if (sqlRdr.Read())
				{
					ID=intID;
					Title=(string)sqlRdr["Title"];
					UserID=(int)sqlRdr["UserID"];
					Open=(bool)sqlRdr["Open"];
					RegisterTime=(System.DateTime)sqlRdr["RegisterTime"];
					VisitTime=(int)sqlRdr["VisitTime"];
					l_UDC=(string)sqlRdr["UDC"];
					l_Content=(string)sqlRdr["Content"];
					l_Link=(string)sqlRdr["Link"];
					l_ReplyTime=(System.DateTime)sqlRdr["ReplyTime"];
				}
				else
				{
					// When no row matches, ID is not assigned and ErrorInfo is set, so callers can
					// tell a missing record from a loaded one.
					l_UDC="";
					l_Content="";
					l_Link="";
					l_ReplyTime=System.DateTime.Now;
					ErrorInfo="未找到ID所指定的FAQ记录";
				}
				sqlRdr.Close();
			}
			catch(Exception err)
			{
				Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(err);
				// SetProjectError puts err into the VB Err object, so Err().Description here is
				// err's message.
				ErrorInfo=Microsoft.VisualBasic.Information.Err().Description;
				CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(err,"");
			}
		}

		public bool Update()
		{
			bool blnReturn=false;
			try
			{
				if (ID==0) //新增
				{
					// Only Title is inserted. The appended SELECT returns the new identity as the
					// first column, and the full column set is written by the update below.
					string strSql4Insert="INSERT INTO Element_Faq(Title) Values("+CalvaZa.Common.StrHelper.sfGetSqlString(Title)+") ";
					strSql4Insert+="SELECT CAST(@@IDENTITY As Int)";
					SqlDataReader sqlRdr=CalvaZa.Common.SqlHelper.ExecuteReader(CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"],CommandType.Text,strSql4Insert);
					sqlRdr.Read();
					ID=(int)sqlRdr[0];
					sqlRdr.Close();
				}
				//使用DataSet更新

				string strConnection=CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"];
				string strSql="SELECT * FROM Element_Faq WHERE ID="+ID;
				System.Data.SqlClient.SqlDataAdapter da = new SqlDataAdapter(strSql,strConnection);
				System.Data.SqlClient.SqlCommandBuilder cb=new SqlCommandBuilder(da);
				// Bracket quoting lets the generated UPDATE name columns such as Open, which is
				// also a SQL keyword.
				cb.QuotePrefix="[";
				cb.QuoteSuffix="]";
				System.Data.DataSet ds=new DataSet();
				da.Fill(ds,"Element_Faq");
				System.Data.DataTable dt=ds.Tables["Element_Faq"];
				// Rows[0] needs the row to exist; if none matches, the index throws and Update
				// returns false through the catch.
				dt.Rows[0]["Title"]=Title;
				dt.Rows[0]["Open"]=(Open?1:0);
				dt.Rows[0]["VisitTime"]=VisitTime;
				dt.Rows[0]["UserID"]=UserID;
				dt.Rows[0]["UDC"]=l_UDC;
				dt.Rows[0]["Content"]=l_Content;
				dt.Rows[0]["Link"]=l_Link;
				// The stored ReplyTime is always the save time, not l_ReplyTime, and the in-memory
				// field is left unchanged.
				dt.Rows[0]["ReplyTime"]=System.DateTime.Now;
				da.Update(ds,"Element_Faq");
				blnReturn=true;
			}
			catch(Exception err)
			{
				Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(err);
				ErrorInfo=Microsoft.VisualBasic.Information.Err().Description;
				CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(err,"");
			}
			finally
			{
			}
			return blnReturn;
		}

		public bool Delete()
		{
			bool blnReturn=false;
			try
			{
				SqlConnection con = new SqlConnection(CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"]);
				con.Open();
				SqlCommand cmd = con.CreateCommand();
				//创建一个事务
				SqlTransaction trans = con.BeginTransaction();

				//关联事务
				cmd.Connection = con;
				// All three deletes share this transaction, so a failure in any of them rolls back
				// the other two.
				cmd.Transaction = trans;

				try
				{
					string strSql="DELETE FROM Element_Faq WHERE ID="+ID;
					cmd.CommandText=strSql;
					cmd.ExecuteNonQuery();
					// Relations are removed whether this FAQ is their source (SCode/SID) or their
					// destination (DCode/DID).
					strSql="DELETE FROM Element_Relation WHERE " +
						"(SCode="+(int)CalvaZa.Common.AppConst.IntEnum.SRT_QA+" AND SID="+ID+") OR " +
						"(DCode="+(int)CalvaZa.Common.AppConst.IntEnum.SRT_QA+" AND DID="+ID+")";
					cmd.CommandText=strSql;
					cmd.ExecuteNonQuery();
					//删除附件Web
					strSql="DELETE FROM [Common_Accessories] WHERE HostID="+ID;
					strSql+=" AND HostType="+CalvaZa.Common.StrHelper.sfGetSqlString(CalvaZa.Common.SysInfos.Para_SiteResource_TypeTag[(int)CalvaZa.Common.AppConst.IntEnum.SRT_QA]);
					cmd.CommandText=strSql;
					cmd.ExecuteNonQuery();
					
					trans.Commit();

					// base.Delete runs only after the three table deletes have committed.
					base.Delete();

					blnReturn=true;
				}
				catch(Exception err1)
				{
					Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(err1);
					trans.Rollback();
					ErrorInfo=Microsoft.VisualBasic.Information.Err().Description;
					CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(err1,"");
				}
				finally
				{
				}
				con.Close();
			}
			catch(Exception err)
			{
				Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(err);
				ErrorInfo=Microsoft.VisualBasic.Information.Err().Description;
				CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(err,"");
			}
			finally
			{
			}
			return blnReturn;
		}
	}
}
