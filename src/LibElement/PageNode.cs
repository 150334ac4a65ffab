/*
 * Models one page of a site map tree stored in Sitemap_Page: ParentNodeID links a page to its
 * parent, and NodeIndex orders siblings under the same parent. A page's child count is read once
 * when it is loaded and is used by Delete and, through a freshly loaded parent, by MoveDown.
 * Update, Delete, MoveUp and MoveDown all refuse pages flagged IsSystemNode. Reordering swaps
 * NodeIndex values with the neighbouring sibling in one transaction and then updates the in-memory
 * index. Errors set ErrorInfo and are logged, and the method returns false rather than throwing.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace CalvaZa.LibElement
{
	/// <summary>
	/// PageNode 的摘要说明。
	/// </summary>
	public class PageNode:CalvaZa.LibElement.Element
	{
		#region "自定义字段"
		private string l_Url;
		private string l_Target;
		private string l_Content;
		private string l_Description;
		private bool l_IsSystemNode;
		private int l_ParentNodeID;
		private int l_NodeIndex;
		/// <summary>
		/// Read-only and counted at load time only, so it does not reflect children added or
		/// removed afterwards.
		/// </summary>
		private int l_ChildPages;
		#endregion
		#region "自定义属性"
		public string Url
		{
			get
			{
				return l_Url;
			}
			set
			{
				l_Url=value;
			}
		}
		public string Target
		{
			get
			{
				return l_Target;
			}
			set
			{
				l_Target=value;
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
		public string Description
		{
			get
			{
				return l_Description;
			}
			set
			{
				l_Description=value;
			}
		}
	
		public bool IsSystemNode
		{
			get
			{
				return l_IsSystemNode;
			}
			set
			{
				l_IsSystemNode=value;
			}
		}
		public int ParentNodeID
		{
			get
			{
				return l_ParentNodeID;
			}
			set
			{
				l_ParentNodeID=value;
			}
		}
		public int NodeIndex
		{
			get
			{
				return l_NodeIndex;
			}
			set
			{
				l_NodeIndex=value;
			}
		}
		public int ChildPages
		{
			get
			{
				return l_ChildPages;
			}
		}
		#endregion
		/// <summary>
		/// Produces an unsaved page with no parent (ParentNodeID 0) and no children.
		/// </summary>
		public PageNode():base((int)CalvaZa.Common.AppConst.IntEnum.SRT_SITEMAP)
		{
			//PageNode 构造函数
			l_Url="";
			l_Target="";
			l_Content="";
			l_Description="";
			l_ParentNodeID=0;
			l_NodeIndex=0;
			l_ChildPages=0;
			l_IsSystemNode=false;
		}

		public PageNode(int intID):base((int)CalvaZa.Common.AppConst.IntEnum.SRT_SITEMAP)
		{
			try
			{
				string strSql;
				// ID 0 stands for the root: no row is read, and only the pages whose ParentNodeID
				// is 0 are counted. MoveDown relies on this to get the number of top-level pages.
				if (intID==0)
				{
					l_Url="";
					l_Target="";
					l_Content="";
					l_Description="";
					l_ParentNodeID=0;
					l_NodeIndex=0;
					l_ChildPages=0;
					l_IsSystemNode=false;
					strSql="SELECT COUNT(ID) FROM Sitemap_Page WHERE ParentNodeID="+intID;
					SqlDataReader sqlRdrCount=CalvaZa.Common.SqlHelper.ExecuteReader(CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"],CommandType.Text,strSql);
					sqlRdrCount.Read();
					l_ChildPages=(int)sqlRdrCount[0];
					sqlRdrCount.Close();
				}
				else
				{
					strSql="SELECT * FROM Sitemap_Page WHERE ID="+intID;
					SqlDataReader sqlRdr=CalvaZa.Common.SqlHelper.ExecuteReader(CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"],CommandType.Text,strSql);
					if (sqlRdr.Read())
					{
						ID=intID;
						Title=(string)sqlRdr["Title"];
						UserID=(int)sqlRdr["UserID"];
						Open=(bool)sqlRdr["Open"];
						RegisterTime=(System.DateTime)sqlRdr["RegisterTime"];
						VisitTime=(int)sqlRdr["VisitTime"];
						l_Url=(string)sqlRdr["Url"];
						l_Target=(string)sqlRdr["Target"];
						l_Content=(string)sqlRdr["Content"];
						l_Description=(string)sqlRdr["Description"];
						l_ParentNodeID=(int)sqlRdr["ParentNodeID"];
						l_NodeIndex=(int)sqlRdr["NodeIndex"];
						l_IsSystemNode=(bool)sqlRdr["IsSystemNode"];

						// Counts this page's direct children for ChildPages; the first reader is
						// still open while this one runs.
						strSql="SELECT COUNT(ID) FROM Sitemap_Page WHERE ParentNodeID="+intID;
						SqlDataReader sqlRdrCount=CalvaZa.Common.SqlHelper.ExecuteReader(CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"],CommandType.Text,strSql);
						sqlRdrCount.Read();
						l_ChildPages=(int)sqlRdrCount[0];
						sqlRdrCount.Close();
					}
					else
					{
						l_Url="";
						l_Target="";
						l_Content="";
						l_Description="";
						l_ParentNodeID=0;
						l_NodeIndex=0;
						l_ChildPages=0;
						l_IsSystemNode=false;
						// ID stays unset and all fields fall back to empty values when the ID has
						// no row.
						ErrorInfo="未找到ID所指定的页面记录";
					}
					sqlRdr.Close();
				}
			}
			catch(Exception err)
			{
				Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(err);
				ErrorInfo=Microsoft.VisualBasic.Information.Err().Description;
				CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(err,"");
			}
		}
		public bool Update(CalvaZa.Role.User objUser)
		{
			try
			{
				bool blnReturn=false;
				// A system page is never saved; the method returns false with ErrorInfo set.
				if (l_IsSystemNode)
				{
					ErrorInfo="该页面为系统页面，禁止修改或删除";
				}
				else
				{
			
					if (ID==0) //新增
					{
						// The stub row gets Title and ParentNodeID, and the identity it returns
						// becomes ID; the remaining columns are written by the DataSet update
						// below.
						string strSql4Insert="INSERT INTO Sitemap_Page(Title,ParentNodeID) Values("+CalvaZa.Common.StrHelper.sfGetSqlString(Title)+",";
						strSql4Insert+=l_ParentNodeID+") ";
						strSql4Insert+="SELECT CAST(@@IDENTITY As Int)";
						SqlDataReader sqlRdr=CalvaZa.Common.SqlHelper.ExecuteReader(CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"],CommandType.Text,strSql4Insert);
						sqlRdr.Read();
						ID=(int)sqlRdr[0];		
						UserID=objUser.UserID;
						sqlRdr.Close();
					}
					//使用DataSet更新

					string strConnection=CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"];
					string strSql="SELECT * FROM Sitemap_Page WHERE ID="+ID;
					System.Data.SqlClient.SqlDataAdapter da = new SqlDataAdapter(strSql,strConnection);
					System.Data.SqlClient.SqlCommandBuilder cb=new SqlCommandBuilder(da);
					cb.QuotePrefix="[";
					cb.QuoteSuffix="]";
					System.Data.DataTable dt=new DataTable();
					da.Fill(dt);
					dt.Rows[0]["Title"]=Title;
					dt.Rows[0]["Open"]=(Open?1:0);
					dt.Rows[0]["VisitTime"]=VisitTime;
					// The saving user always becomes the owner, on edits as well as inserts; a
					// null objUser throws and the method returns false.
					dt.Rows[0]["UserID"]=objUser.UserID;
					dt.Rows[0]["Target"]=l_Target;
					dt.Rows[0]["Content"]=l_Content;
					dt.Rows[0]["Description"]=l_Description;
					dt.Rows[0]["ParentNodeID"]=l_ParentNodeID;
					// NodeIndex is stored exactly as held; Update does not give a new page a place
					// among its siblings, so the caller must set it.
					dt.Rows[0]["NodeIndex"]=l_NodeIndex;
					// An empty or blank Url is stored as a link built from the ID. For example, ID
					// 42 is stored as "../uaspx_function/GetPage.aspx?id=42", while l_Url itself
					// stays blank.
					if (l_Url.Trim()=="")
					{
						dt.Rows[0]["Url"]="../uaspx_function/GetPage.aspx?id="+ID;
					}
					else
					{
						dt.Rows[0]["Url"]=l_Url;
					}
					da.Update(dt);
					blnReturn=true;
				}
				return blnReturn;
			}
			catch(SqlException err1)
			{
				Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(err1);
				// Err().Number 5, which the VB runtime gives a SqlException, is reported as a
				// duplicate page and is not logged. Any other number is logged.
				if (Microsoft.VisualBasic.Information.Err().Number==5)
				{
					ErrorInfo="库中已经存在相同的页面";
				}
				else
				{
					ErrorInfo=Microsoft.VisualBasic.Information.Err().Description;
					CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(err1,"");
				}
				return false;
			}
			catch(Exception err)
			{
				Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(err);
				ErrorInfo=Microsoft.VisualBasic.Information.Err().Description;
				CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(err,"");
				return false;
			}
			finally
			{
			}
		}

		public bool Delete()
		{
			
			#region "判断有效性"
			try
			{
				bool blnReturn=false;
				// These checks use l_ChildPages from load time, so a page that gained children
				// after it was loaded still passes.
				if (l_IsSystemNode)
				{
					ErrorInfo="该页面为系统页面，禁止修改或删除";
				}
				else if (l_ChildPages>0)
				{
					ErrorInfo="该页面还有下级叶面，禁止删除";
				}
				else
				{
					SqlConnection con = new SqlConnection(CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"]);
					con.Open();
					SqlCommand cmd = con.CreateCommand();
					//创建一个事务
					SqlTransaction trans = con.BeginTransaction();

					//关联事务
					cmd.Connection = con;
					cmd.Transaction = trans;

					try
					{
						string strSql="DELETE FROM Sitemap_Page WHERE ID="+ID;
						cmd.CommandText=strSql;
						int intDeleted=cmd.ExecuteNonQuery();
						// Closes the gap left among siblings. Indices are 1-based and contiguous:
						// with siblings 1..4, deleting index 2 turns 3 and 4 into 2 and 3. When no
						// row was removed there is no gap.
						strSql="UPDATE Sitemap_Page SET NodeIndex=NodeIndex-1 WHERE ParentNodeID="+l_ParentNodeID;
						strSql+=" AND NodeIndex>"+l_NodeIndex;
						cmd.CommandText=strSql;
						if (intDeleted>0)
						{
							cmd.ExecuteNonQuery();
						}
						// Removes the relations where this page is either the source or the
						// destination.
						strSql="DELETE FROM Element_Relation WHERE " +
							"(SCode="+(int)CalvaZa.Common.AppConst.IntEnum.SRT_SITEMAP+" AND SID="+ID+") OR " +
							"(DCode="+(int)CalvaZa.Common.AppConst.IntEnum.SRT_SITEMAP+" AND DID="+ID+")";
						cmd.CommandText=strSql;
						cmd.ExecuteNonQuery();
						//删除附件Info
						strSql="DELETE FROM [Common_Accessories] WHERE HostID="+ID;
						strSql+=" AND HostType="+CalvaZa.Common.StrHelper.sfGetSqlString(CalvaZa.Common.SysInfos.Para_SiteResource_TypeTag[(int)CalvaZa.Common.AppConst.IntEnum.SRT_SITEMAP]);
						cmd.CommandText=strSql;
						cmd.ExecuteNonQuery();

						// Unlike the FAQ delete, this commit is not followed by a base.Delete
						// call.
						trans.Commit();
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
				return blnReturn;
			}
			catch(Exception err)
			{
				Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(err);
				ErrorInfo=Microsoft.VisualBasic.Information.Err().Description;
				CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(err,"");
				return false;
			}
			finally
			{
			}
			#endregion
		}

		public bool MoveUp()
		{
			if (l_IsSystemNode)
			{
				ErrorInfo="该页面为系统页面，禁止修改或删除";
				return false;
			}
			try
			{
				bool blnReturn=false;
				// At index 1 there is nothing above the page, so the method returns false without
				// setting ErrorInfo, unlike MoveDown at the bottom.
				if (l_NodeIndex>1)
				{
					SqlConnection con = new SqlConnection(CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"]);
					con.Open();
					SqlCommand cmd = con.CreateCommand();
					//创建一个事务
					SqlTransaction trans = con.BeginTransaction();

					//关联事务
					cmd.Connection = con;
					cmd.Transaction = trans;

					try
					{
						// The sibling must move first. For example, a page at index 3 first pushes
						// the sibling at 2 down to 3 and then takes 2 itself. If the order were
						// reversed, the page would already be at 2 and the sibling query would
						// push it back down as well.
						string strSql="UPDATE Sitemap_Page SET NodeIndex=NodeIndex+1 WHERE ParentNodeID="+l_ParentNodeID;
						strSql+=" AND NodeIndex="+(l_NodeIndex-1);
						cmd.CommandText=strSql;
						cmd.ExecuteNonQuery();
						strSql="UPDATE Sitemap_Page SET NodeIndex=NodeIndex-1 WHERE ID="+ID;
						cmd.CommandText=strSql;
						cmd.ExecuteNonQuery();
						
						trans.Commit();

						// The in-memory index changes only after the commit, so a rolled-back swap
						// leaves it as it was.
						l_NodeIndex--;
						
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
				return blnReturn;
			}
			catch(Exception err)
			{
				Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(err);
				ErrorInfo=Microsoft.VisualBasic.Information.Err().Description;
				CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(err,"");
				return false;
			}
			finally
			{
			}
		}
	
		public bool MoveDown()
		{
			if (l_IsSystemNode)
			{
				ErrorInfo="该页面为系统页面，禁止修改或删除";
				return false;
			}
			try
			{
				bool blnReturn=false;
				// Loading the parent gives the sibling count, which is also the last index. For
				// example, with four siblings, a page at index 4 does not move and still returns
				// true.
				PageNode objParent=new PageNode(l_ParentNodeID);
				if (l_NodeIndex<objParent.ChildPages)
				{
					SqlConnection con = new SqlConnection(CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"]);
					con.Open();
					SqlCommand cmd = con.CreateCommand();
					//创建一个事务
					SqlTransaction trans = con.BeginTransaction();

					//关联事务
					cmd.Connection = con;
					cmd.Transaction = trans;

					try
					{
						// As in MoveUp, the sibling below is moved first, so this page's own row
						// cannot match the sibling query.
						string strSql="UPDATE Sitemap_Page SET NodeIndex=NodeIndex-1 WHERE ParentNodeID="+l_ParentNodeID;
						strSql+=" AND NodeIndex="+(l_NodeIndex+1);
						cmd.CommandText=strSql;
						cmd.ExecuteNonQuery();
						strSql="UPDATE Sitemap_Page SET NodeIndex=NodeIndex+1 WHERE ID="+ID;
						cmd.CommandText=strSql;
						cmd.ExecuteNonQuery();
						
						trans.Commit();

						l_NodeIndex++;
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
				else
				{
					blnReturn=true;//已经是列表最后，不用移动了
				}
				return blnReturn;
			}
			catch(Exception err)
			{
				Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(err);
				ErrorInfo=Microsoft.VisualBasic.Information.Err().Description;
				CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(err,"");
				return false;
			}
			finally
			{
			}
		}

	
	}
}
