/*
 * Holds one site element as a plain record of ID, title, register time, visit count, type code,
 * open flag, owner ID and error text. The one-argument constructor gives an empty record that
 * carries only the given type code. The two-argument constructor also looks up a table name for
 * the type and reads that element's Title by ID. TaxonSpace passes its own code to the first
 * constructor and then fills the properties itself.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using CalvaZa.Common;

namespace CalvaZa.LibElement
{
	/// <summary>
	/// Element 和 BraviTo.LibElement.Element 的摘要说明。
	/// </summary>
	public class Element
	{

		#region Private Variable

		private Int32 l_ID;
		private String l_Title;
		private DateTime l_RegisterTime;
		private Int32 l_VisitTime;
		private Int32 l_Code;
		private Boolean l_Open;
		private Int32 l_UserID;
		private String l_ErrorInfo; 
		
		#endregion

		#region Public Properties

		public Int32 ID
		{
			get { return l_ID; }
			set { l_ID = value; }
		}

		public String Title
		{
			get { return l_Title; }
			set { l_Title = value; }
		}

		public DateTime RegisterTime
		{
			get { return l_RegisterTime; }
			set { l_RegisterTime = value; }
		}

		public Int32 VisitTime
		{
			get { return l_VisitTime; }
			set { l_VisitTime = value; }
		}

		public Int32 Code
		{
			get { return l_Code; }
			set { l_Code = value; }
		}

		public Boolean Open
		{
			get { return l_Open; }
			set { l_Open = value; }
		}

		public Int32 UserID
		{
			get { return l_UserID; }
			set { l_UserID = value; }
		}

		public String ErrorInfo
		{
			get { return l_ErrorInfo; }
			set { l_ErrorInfo = value; }
		}

		#endregion

		#region Constructing Method

		//初始化参数
		public Element(Int32 intCode)
		{	
			l_ID = 0;
			l_Title = "";
			l_RegisterTime = DateTime.Now;
			l_VisitTime = 0;
			l_Open =true;
			l_UserID =0;
			l_ErrorInfo = "";
			l_Code = intCode;
		}

		//根据类型和ElementID初始化一个Element对象
		public Element(Int32 pElementType , Int32 pElementID)
		{
			try
			{
				//初始化变量
				l_ID = 0;
				l_Title = "";
				l_RegisterTime = DateTime.Now;
				l_VisitTime = 0;
				l_Open =true;
				l_UserID =0;
				l_ErrorInfo = "";
				l_Code = pElementType;

				// The type code picks the table name from SysInfos.Para_SiteResource_Table, so one
				// constructor serves every element type whose table has a Title column.
				String strTableName = SysInfos.Para_SiteResource_Table[pElementType];
				String strSqlText;
                SqlDataReader objDataReader;
				
				//根据对象类型设置要读取的记录SQL
				strSqlText = "SELECT Title FROM " + strTableName + " WHERE ID=" + pElementID;
                objDataReader = SqlHelper.ExecuteReader(Globals.SiteInfo.dbConnection, CommandType.Text, strSqlText);
				// With no matching row the ID stays 0, so a caller can test ID to tell a missing
				// element from a found one.
				if (objDataReader.Read()) 
				{
					l_ID = pElementID;
					l_Title = (String)objDataReader["Title"];
				}
				else 
				{
					l_ID = 0;
					l_Title = "";
				}
				objDataReader.Close();
			
			}
            catch (Exception ex)
			{
                // Errors are only logged, and ErrorInfo stays empty. The object keeps whatever
                // values were set before the failure.
                ErrorProcessor.sfWriteErrorLog(ex);
			}

		}

		#endregion

		#region Public Methods

		public Boolean Delete()
		{
			return true;
		}
		#endregion
	}
}
