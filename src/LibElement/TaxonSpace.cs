/*
 * Maps one Element_TaxonSpace row onto the inherited Element fields, with TaxonSpaceCode as the
 * element code. The ID constructor reads the row. Update inserts a row first when ID is 0, then
 * writes the editable fields back through a SqlCommandBuilder. Delete removes the row, the
 * Element_Taxon rows whose SpaceID matches and the Element_Relation rows that refer to it, all
 * inside one transaction. Failures are reported through ErrorInfo and a false result instead of a
 * thrown exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using CalvaZa.Common;

namespace CalvaZa.LibElement
{
	/// <summary>
	/// BraviTo.LibElement.TaxonSpace 和 TaxonSpace 的摘要说明。
	/// </summary>

	public class TaxonSpace: Element
	{
		#region Private Variable

		/// <summary>
		/// Passed to Element as the Code, and matched against SCode and DCode in Element_Relation
		/// when a space is deleted.
		/// </summary>
		private const Int32 TaxonSpaceCode = -5;

		#endregion

		#region Constructing Method

        //初始化参数
        public TaxonSpace() : base(TaxonSpaceCode) 
        { }

		//读取指定分类体系的记录
		public TaxonSpace(Int32 intID) : base(TaxonSpaceCode)
		{
			try 
			{
				// Unlike Element's constructor, this reads through AppConfig's connection string
				// and loads every column. The direct casts expect non-null values, so a DBNull
				// throws into the catch.
				String strSqlText = "SELECT * FROM Element_TaxonSpace WHERE ID=" + intID;
                SqlDataReader objDataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSqlText);
				if (objDataReader.Read()) 
				{
					this.ID = intID;
					this.Title = (String)objDataReader["Title"];
					this.UserID = (Int32)objDataReader["UserID"];
					this.Open = (Boolean)objDataReader["Open"];
					this.RegisterTime = (DateTime)objDataReader["RegisterTime"];
					this.VisitTime = (Int32)objDataReader["VisitTime"];
				}
				else 
				{
					// A missing row leaves ID at 0 and the other defaults in place, so only
					// ErrorInfo tells the caller what happened.
					this.ErrorInfo = "未找到ID所指定的分类体系记录";
				}
				objDataReader.Close();
			}
			catch (Exception ex)
			{
				// Information.Err() is the Visual Basic runtime's last-error object, filled by
				// SetProjectError as a VB catch block fills it; its Description is kept for the
				// caller.
				ProjectData.SetProjectError(ex);
				this.ErrorInfo = Information.Err().Description;
				ErrorProcessor.sfWriteErrorLog(ex);
			}
		}

		#endregion

        #region Public Methods

        //保存当前对象的记录
        public Boolean Update()
		{
			Boolean
				boolResultOK = false;
			try 
			{
				String strSqlText;
                SqlDataReader objDataReader;
				// ID 0 marks a space that is not stored yet. A row holding only the Title is
				// inserted and its identity read back, so the select below finds a row to edit.
				if (this.ID == 0) 
				{
					//首先增加一条分类体系的记录
					strSqlText = "INSERT INTO Element_TaxonSpace(Title) Values(" +
						StrHelper.sfGetSqlString(this.Title) + ") ";
					strSqlText += "SELECT CAST(@@IDENTITY AS int)";
                    objDataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSqlText);
					objDataReader.Read();
					this.ID = (Int32)objDataReader[0];
					objDataReader.Close();
				}
				//根据与数据库的Connection及SELECT语句生成一个新的DataAdapter对象 
				strSqlText = "SELECT * FROM Element_TaxonSpace WHERE ID=" + this.ID;
                SqlDataAdapter objAdapter = new SqlDataAdapter(strSqlText, AppConfig.UdfConfig["ConnectionString"]);
                //根据DataAdapter对象生成一个SqlCommandBuilder对象
                //以便接下来调用DataAdapter对象的Update方法.
                SqlCommandBuilder objBuilder = new SqlCommandBuilder(objAdapter);
				// Bracket quoting keeps the generated UPDATE valid for columns named with T-SQL
				// keywords, such as Open.
				objBuilder.QuotePrefix = "[";
				objBuilder.QuoteSuffix = "]";
				//根据与数据库的连接和SQL语句生成一个新的DataSet对象
				DataSet objDataSet = new DataSet();
				objAdapter.Fill(objDataSet, "Element_TaxonSpace");
				//获取“Element_TaxonSpace”表的引用
				DataTable objDataTable = objDataSet.Tables["Element_TaxonSpace"];

				//更新记录
				objDataTable.Rows[0]["Title"] = this.Title;
				// Only Title, Open and UserID are written. RegisterTime and VisitTime keep their
				// stored values.
				objDataTable.Rows[0]["Open"] = this.Open;
				objDataTable.Rows[0]["UserID"] = this.UserID;
				
				//更新连接的数据库（为了使数据库Connection最短，当DataSet被更改
				//后才联接数据库
				objAdapter.Update(objDataSet, "Element_TaxonSpace");
				// Reached only after the adapter has sent the UPDATE that the SqlCommandBuilder
				// built from the select above.
				boolResultOK = true;
			}
			catch (SqlException ex)
			{
				ProjectData.SetProjectError(ex);
				// An Err number of 5 gets a fixed message. Any other SqlException keeps its own
				// description. Unlike the general catch, neither kind is written to the error log.
				if (Information.Err().Number == 5)
				{
					this.ErrorInfo = "同名的分类体系已经存在";
				}
				else
				{
					this.ErrorInfo = Information.Err().Description;
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				this.ErrorInfo = Information.Err().Description;
				ErrorProcessor.sfWriteErrorLog(ex);
			}
			return boolResultOK;
		}

		//删除指定 ID 的记录
		public new Boolean Delete()
		{
			Boolean boolResultOK = false;
			try
			{
				//打开数据连接
                SqlConnection objConnection = new SqlConnection(AppConfig.UdfConfig["ConnectionString"]);
				objConnection.Open();

				//建立Command对象，并指定Transaction
                SqlCommand objCommand = objConnection.CreateCommand();
                // All three deletes share this transaction, so either every row goes or, after the
                // rollback below, none does.
                SqlTransaction objTransaction = objConnection.BeginTransaction();
				objCommand.Connection = objConnection;
				objCommand.Transaction = objTransaction;
				try
				{
					//删除分类知识空间
					String strSqlText = "DELETE FROM Element_TaxonSpace WHERE ID=" + this.ID;
					objCommand.CommandText = strSqlText;
					objCommand.ExecuteNonQuery();
                    //删除对应的分词表
                    strSqlText = "DELETE FROM Element_Taxon WHERE SpaceID=" + this.ID;
                    objCommand.CommandText = strSqlText;
                    objCommand.ExecuteNonQuery();
                    //删除关系链
                    strSqlText += " DELETE FROM Element_Relation WHERE (SCode=" + TaxonSpaceCode + " AND SID=" + this.ID + ") OR (DCode=" + TaxonSpaceCode + " AND DID=" + this.ID + ")";
                    // Because of the +=, this command text repeats the Element_Taxon delete ahead
                    // of the relation delete. The relation delete matches this space's code and ID
                    // on either the S or the D side.
                    objCommand.CommandText = strSqlText;
                    objCommand.ExecuteNonQuery();

					//提交Transaction
					objTransaction.Commit();

					// Element.Delete does no database work and returns true. It runs only after
					// the commit, and its result is not used.
					base.Delete();

					boolResultOK = true;
				}
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    //回滚Transaction
                    objTransaction.Rollback();

                    this.ErrorInfo = Information.Err().Description;
                    ErrorProcessor.sfWriteErrorLog(ex);
                }
				//关闭数据连接
				objConnection.Close();
			}
            catch (Exception ex)
            {
                // Catches failures outside the inner block, such as opening the connection or
                // beginning the transaction.
                ProjectData.SetProjectError(ex);
                this.ErrorInfo = Information.Err().Description;
                ErrorProcessor.sfWriteErrorLog(ex);
            }

			return boolResultOK;
		}

		#endregion		
	}
}
