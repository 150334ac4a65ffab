/*
 * Maps one row of the Element_Taxon table, a tree of entries ordered by SortNumber within each
 * parent and space, onto an object and back. The three constructors load a row by ID, by ID and
 * space, or by code and space. Each then counts the rows whose ParentID equals the loaded ID and
 * joins their IDs into SubIDs. Update inserts a row when ID is 0 and then writes every field back
 * through a data adapter. Delete removes the children first, then removes the row, its sort gap
 * and its relation rows in one transaction. MoveUp and MoveDown swap SortNumber with the
 * neighbouring sibling; every method catches its own exceptions, most record them in ErrorInfo and
 * the log, and the bool methods return false on failure.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using CalvaZa.Globals;
using CalvaZa.Common;

namespace CalvaZa.LibElement
{
	/// <summary>
	/// 章节操作代码
	/// </summary>
	public class Taxon
	{
        #region 声明局部变量

        /// <summary>
        /// Zero means the object has no stored row yet; Update tests this value to choose between
        /// inserting and only updating.
        /// </summary>
        private int l_ID;
        private int l_SpaceID;
        private string l_Title;
        private string l_Code;
        private int l_ParentID;
        /// <summary>
        /// A 1-based position among siblings that share ParentID and SpaceID. New rows get sibling
        /// count + 1, MoveUp stops at 1 and MoveDown stops at the sibling count.
        /// </summary>
        private int l_SortNumber;
        /// <summary>
        /// Filled only by the constructors, by counting rows whose ParentID equals the looked-up
        /// ID. Delete reads it to decide whether children must be removed first.
        /// </summary>
        private int l_ChildNumber;
        /// <summary>
        /// A "|"-joined list of child IDs in reader order; for children 5, 8 and 9 it holds "5|8|9"
        /// and ChildNumber is 3, and with no children it stays "".
        /// </summary>
        private string l_SubIDs;
        /// <summary>
        /// Null until a failure occurs; the catch blocks and the not-found branches set it, and
        /// nothing clears it again.
        /// </summary>
        private string l_ErrorInfo;

		#endregion

        #region 公共属性

        /// <summary>
        /// 分类唯一标识
        /// </summary>
        public int ID
        {
            // There is no setter: only a constructor that finds a row, or the insert branch of
            // Update, gives ID a non-zero value.
            get
            {
                return l_ID;
            }
        }

        /// <summary>
        /// 所属空间
        /// </summary>
        public int SpaceID
        {
            get
            {
                return l_SpaceID;
            }
            set
            {
                l_SpaceID = value;
            }
        }

        /// <summary>
        /// 分类名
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
        /// 分类编码
        /// </summary>
        public string Code
        {
            get
            {
                return l_Code;
            }
            set
            {
                l_Code = value;
            }
        }

        /// <summary>
        /// 上级分类编号
        /// </summary>
        public int ParentID
        {
            get
            {
                return l_ParentID;
            }
            set
            {
                l_ParentID = value;
            }
        }

        /// <summary>
        /// 分类排序码
        /// </summary>
        public int SortNumber
        {
            get
            {
                return l_SortNumber;
            }
            set
            {
                l_SortNumber = value;
            }
        }

        /// <summary>
        /// 子分类个数
        /// </summary>
        public int ChildNumber
        {
            get
            {
                return l_ChildNumber;
            }
            set
            {
                l_ChildNumber = value;
            }
        }

        /// <summary>
        /// 子分类ID
        /// </summary>
        public string SubIDs
        {
            get
            {
                return l_SubIDs;
            }
            set
            {
                l_SubIDs = value;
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
        public Taxon(int pID)
        {
            // All fields are reset first, so a missing row leaves zeros and empty strings. A cast
            // that fails part way, such as a NULL column read as string, keeps the columns
            // assigned before it and sends control to the catch.
            try
            {
                l_ID = 0;
                l_ParentID = 0;
                l_Title = "";
                l_Code = "";
                l_SubIDs = "";
                l_SpaceID = 0;
                l_SortNumber = 0;
                l_ChildNumber = 0;

                string tSql;
                SqlDataReader tReader;
                // With pID 0 or below no record is loaded and ID stays 0; only rows whose ParentID
                // equals pID are collected, so Taxon(0) lists the top-level entries of every
                // space.
                if (pID > 0)
                {
                    tSql = "SELECT * FROM Element_Taxon WHERE ID=" + pID;
                    tReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, tSql);
                    if (tReader.Read() == true)
                    {
                        l_ID = (int)tReader["ID"];
                        l_ParentID = (int)tReader["ParentID"];
                        l_SpaceID = (int)tReader["SpaceID"];
                        l_Title = (string)tReader["Title"];
                        l_Code = (string)tReader["Code"];
                        l_SortNumber = (int)tReader["SortNumber"];
                    }
                    else
                    {
                        // The child query below still runs with pID, so a missing record can still
                        // report children.
                        l_ErrorInfo = "未找到ID所指定的分类记录";
                    }
                    tReader.Close();


                    tSql = "SELECT ID FROM Element_Taxon WHERE ParentID=" + pID;
                    tReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, tSql);
                    l_ChildNumber = 0;
                    while (tReader.Read() == true)
                    {
                        l_ChildNumber = l_ChildNumber + 1;
                        // The first ID starts the list and every later one is appended after a "|"
                        // separator.
                        l_SubIDs = l_SubIDs.Length == 0 ? tReader[0].ToString() : l_SubIDs + "|" + tReader[0].ToString();
                    }
                    tReader.Close();
                }
                else
                {
                    tSql = "SELECT ID FROM Element_Taxon WHERE ParentID=" + pID;
                    tReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, tSql);
                    l_ChildNumber = 0;
                    while (tReader.Read() == true)
                    {
                        l_ChildNumber = l_ChildNumber + 1;
                        l_SubIDs = l_SubIDs.Length == 0 ? tReader[0].ToString() : l_SubIDs + "|" + tReader[0].ToString();
                    }
                    tReader.Close();
                }
            }
            catch (Exception ex)
            {
                // Setting the Visual Basic Err object from the exception makes Err().Description
                // return that exception's message, which becomes ErrorInfo.
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                l_ErrorInfo = Microsoft.VisualBasic.Information.Err().Description;
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
        }


        /// <summary>
        /// 类初始化
        /// </summary>
        /// <param name="pID"></param>
        public Taxon(int pID, int pSpaceID)
        {
            // Works like the single-argument constructor, but a positive pSpaceID also restricts
            // the record lookup, and the top-level case is always restricted to pSpaceID.
            try
            {
                l_ID = 0;
                l_ParentID = 0;
                l_Title = "";
                l_Code = "";
                l_SubIDs = "";
                l_SpaceID = 0;
                l_SortNumber = 0;
                l_ChildNumber = 0;

                string tSql;
                SqlDataReader tReader;
                if (pID > 0)
                {
                    tSql = "SELECT * FROM Element_Taxon WHERE ID=" + pID;
                    // The space filter is added only for a positive pSpaceID. The child query
                    // below filters by ParentID alone.
                    if (pSpaceID > 0)
                    {
                        tSql = tSql + " AND SpaceID=" + pSpaceID;
                    }

                    tReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, tSql);
                    if (tReader.Read() == true)
                    {
                        l_ID = (int)tReader["ID"];
                        l_ParentID = (int)tReader["ParentID"];
                        l_SpaceID = (int)tReader["SpaceID"];
                        l_Title = (string)tReader["Title"];
                        l_Code = (string)tReader["Code"];
                        l_SortNumber = (int)tReader["SortNumber"];
                    }
                    else
                    {
                        l_ErrorInfo = "未找到ID所指定的分类记录";
                    }
                    tReader.Close();


                    tSql = "SELECT ID FROM Element_Taxon WHERE ParentID=" + pID;
                    tReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, tSql);
                    l_ChildNumber = 0;
                    while (tReader.Read() == true)
                    {
                        l_ChildNumber = l_ChildNumber + 1;
                        l_SubIDs = l_SubIDs.Length == 0 ? tReader[0].ToString() : l_SubIDs + "|" + tReader[0].ToString();
                    }
                    tReader.Close();
                }
                else
                {
                    // For pID 0 or below this lists the top-level rows of one space. With pSpaceID
                    // 0 it matches only rows whose SpaceID is 0. Update and MoveDown call this
                    // constructor with (ParentID, SpaceID) to count a row's siblings.
                    tSql = "SELECT ID FROM Element_Taxon WHERE ParentID=" + pID + " AND SpaceID=" + pSpaceID;
                    tReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, tSql);
                    l_ChildNumber = 0;
                    while (tReader.Read() == true)
                    {
                        l_ChildNumber = l_ChildNumber + 1;
                        l_SubIDs = l_SubIDs.Length == 0 ? tReader[0].ToString() : l_SubIDs + "|" + tReader[0].ToString();
                    }
                    tReader.Close();
                }
            }
            catch (Exception ex)
            {
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                l_ErrorInfo = Microsoft.VisualBasic.Information.Err().Description;
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
        }


        /// <summary>
        /// 类初始化
        /// </summary>
        /// <param name="pID"></param>
        public Taxon(string taxonCode, int pSpaceID)
        {
            // Looks up an entry by its code within one space. When no row matches, ErrorInfo is
            // left unset, so callers can detect the miss only by ID being 0.
            try
            {
                l_ID = 0;
                l_ParentID = 0;
                l_Title = "";
                l_Code = "";
                l_SubIDs = "";
                l_SpaceID = 0;
                l_SortNumber = 0;
                l_ChildNumber = 0;

                string tSql;
                SqlDataReader tReader;

                // The code value is passed through StrHelper.sfGetSqlString before it is joined
                // into the statement. Only the first matching row is read.
                tSql = "SELECT * FROM Element_Taxon WHERE Code=" + StrHelper.sfGetSqlString(taxonCode) + " AND SpaceID=" + pSpaceID;
                tReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, tSql);
                if (tReader.Read() == true)
                {
                    l_ID = (int)tReader["ID"];
                    l_ParentID = (int)tReader["ParentID"];
                    l_SpaceID = (int)tReader["SpaceID"];
                    l_Title = (string)tReader["Title"];
                    l_Code = (string)tReader["Code"];
                    l_SortNumber = (int)tReader["SortNumber"];
                }
                tReader.Close();


                // If the code was not found, l_ID is still 0 here; ParentID>0 keeps the top-level
                // entries of every space from being taken as its children.
                tSql = "SELECT ID FROM Element_Taxon WHERE ParentID=" + l_ID + " AND ParentID>0";
                tReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, tSql);
                l_ChildNumber = 0;
                while (tReader.Read() == true)
                {
                    l_ChildNumber = l_ChildNumber + 1;
                    l_SubIDs = l_SubIDs.Length == 0 ? tReader[0].ToString() : l_SubIDs + "|" + tReader[0].ToString();
                }
                tReader.Close();

            }
            catch (Exception ex)
            {
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                l_ErrorInfo = Microsoft.VisualBasic.Information.Err().Description;
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
        }

		

        /// <summary>
        /// 更新章节信息
        /// </summary>
        public bool Update()
        {
            // Stays false unless every step below succeeds; any exception leaves the message in
            // ErrorInfo.
            bool tReturnValue = false;
            try
            {
                string tSql;
                SqlDataReader tReader;
                SqlDataAdapter tAdapter;
                SqlCommandBuilder tCmdBuilder;
                DataSet ds;
                DataTable tTable;
                if (l_ID == 0)
                {
                    // Counts the future siblings through the (ParentID, SpaceID) constructor
                    // before the insert, so the new row is not yet counted. If the parent has
                    // children at 1, 2 and 3, the new row gets 4.
                    Taxon tParent = new Taxon(l_ParentID, l_SpaceID);
                    l_SortNumber = tParent.ChildNumber + 1;
                    // Only Title, Code and SpaceID go into the insert; ParentID and SortNumber are
                    // written by the adapter pass below. The SELECT in the same batch returns the
                    // new identity as the first column that is read next.
                    tSql = "INSERT INTO Element_Taxon(Title,Code,SpaceID) Values(" + StrHelper.sfGetSqlString(l_Title) + "," + StrHelper.sfGetSqlString(l_Code) + "," + l_SpaceID +"); SELECT CAST(@@IDENTITY AS int)";
                    tReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, tSql);
                    tReader.Read();
                    l_ID = (int)tReader[0];
                    tReader.Close();
                }

                // SqlCommandBuilder derives the UPDATE from this single-row SELECT. If no row has
                // this ID, Rows[0] throws and the method returns false. The bracket quote
                // characters wrap the generated column names.
                tSql = "SELECT * FROM Element_Taxon WHERE ID=" + l_ID;
                tAdapter = new SqlDataAdapter(tSql, AppConfig.UdfConfig["ConnectionString"]);
                tCmdBuilder = new SqlCommandBuilder(tAdapter);
                tCmdBuilder.QuotePrefix = "[";
                tCmdBuilder.QuoteSuffix = "]";
                ds = new DataSet();
                tAdapter.Fill(ds, "Element_Taxon");
                tTable = ds.Tables["Element_Taxon"];
                tTable.Rows[0]["Title"] = l_Title;
                tTable.Rows[0]["Code"] = l_Code;
                tTable.Rows[0]["ParentID"] = l_ParentID;
                tTable.Rows[0]["SpaceID"] = l_SpaceID;
                tTable.Rows[0]["SortNumber"] = l_SortNumber;
                // Only the changed row in the DataSet is sent back to the table.
                tAdapter.Update(ds, "Element_Taxon");
                tReturnValue = true;
            }
            catch (Exception ex)
            {
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                l_ErrorInfo = Microsoft.VisualBasic.Information.Err().Description;
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
            return tReturnValue;
        }
        

        /// <summary>
        /// 删除章节信息
        /// </summary>
        public bool Delete()
        {
            bool tReturnValue = false;
            try
            {
                string tSql;
                SqlDataReader tReader;
                Taxon tTaxon;

                // Relies on ChildNumber as the constructor loaded it. Each child is rebuilt from
                // the first column of its row and deleted through its own Delete, which removes
                // its children in turn. Each of these runs outside the transaction opened below
                // and before this row is removed.
                if (l_ChildNumber > 0)
                {
                    tSql = "SELECT * FROM Element_Taxon WHERE ParentID=" + l_ID;
                    tReader = SqlHelper.ExecuteReader(SiteInfo.dbConnection, CommandType.Text, tSql);
                    while (tReader.Read() == true)
                    {
                        tTaxon = new Taxon((int)tReader[0]);
                        // The child's return value is not checked; a child failure shows only in
                        // that child's ErrorInfo.
                        tTaxon.Delete();
                    }
                    tReader.Close();
                }

                // The three statements that follow share one connection and one transaction, so
                // they are committed together or rolled back together.
                SqlConnection tConnection = new SqlConnection(AppConfig.UdfConfig["ConnectionString"]);
                tConnection.Open();

                SqlCommand tCommand = tConnection.CreateCommand();
                SqlTransaction tTransaction = tConnection.BeginTransaction();
                tCommand.Connection = tConnection;
                tCommand.Transaction = tTransaction;

                try
                {
                    tSql = "DELETE FROM Element_Taxon WHERE ID=" + l_ID;
                    tCommand.CommandText = tSql;
                    int tDeleted = tCommand.ExecuteNonQuery();

                    // Closes the gap left in the sort order. Example: deleting SortNumber 2 of 4
                    // siblings turns 3 and 4 into 2 and 3. When no row was removed there is no gap.
                    tSql = "UPDATE Element_Taxon SET SortNumber=SortNumber-1 WHERE SortNumber>" + l_SortNumber + " AND  ParentID=" + l_ParentID + " AND SpaceID=" + l_SpaceID;
                    tCommand.CommandText = tSql;
                    if (tDeleted > 0)
                    {
                        tCommand.ExecuteNonQuery();
                    }

                    // Removes every relation row in which this entry is either the S side or the D
                    // side, matched by the numeric value of ElementType.Taxon and this ID.
                    tSql = "DELETE FROM Element_Relation WHERE (SCode=" + (int)ElementType.Taxon + " AND SID=" + l_ID + ") OR (DCode=" + (int)ElementType.Taxon + " AND DID=" + l_ID + ")";
                    tCommand.CommandText = tSql;

                    tCommand.ExecuteNonQuery();

                    tTransaction.Commit();
                    tReturnValue = true;
                }
                catch (Exception ex)
                {
                    Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                    // Rollback undoes the row delete, the sort shift and the relation delete
                    // together; the child deletions done earlier stay in place.
                    tTransaction.Rollback();
                    l_ErrorInfo = Microsoft.VisualBasic.Information.Err().Description;
                    ErrorProcessor.sfWriteErrorLog(ex, "");
                }
                tConnection.Close();
            }
            catch (Exception ex)
            {
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                l_ErrorInfo = Microsoft.VisualBasic.Information.Err().Description;
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
            return tReturnValue;
        }
        

        /// <summary>
        /// 章节信息上移
        /// </summary>
        public bool MoveUp()
        {
            // Uses SiteInfo.dbConnection, as MoveDown and the child query in Delete do, where the
            // other methods use the configured connection string.
            string tSql;
            bool tReturnValue;
            try
            {
                // At position 1 nothing changes and the method still returns true.
                if (l_SortNumber > 1)
                {
                    // The sibling one place above is pushed down first, and then this row moves up
                    // by ID. For example, with this row at 3 and its sibling at 2, they become 2
                    // and 3. Between the two statements both rows share the same number.
                    tSql = "UPDATE Element_Taxon SET SortNumber=SortNumber+1 WHERE SpaceID=" + l_SpaceID + " AND ParentID=" + l_ParentID + " AND SortNumber=" + (l_SortNumber - 1);
                    SqlHelper.ExecuteNonQuery(SiteInfo.dbConnection, CommandType.Text, tSql);

                    tSql = "UPDATE Element_Taxon SET SortNumber=SortNumber-1 WHERE ID=" + l_ID;
                    SqlHelper.ExecuteNonQuery(SiteInfo.dbConnection, CommandType.Text, tSql);
                    // Keeps the in-memory position equal to the stored one, so repeated calls keep
                    // moving the row.
                    l_SortNumber = l_SortNumber - 1;
                }
                tReturnValue = true;
            }
            catch (Exception)
            {
                // Failures here are only reported through the return value; ErrorInfo and the log
                // are left untouched.
                tReturnValue = false;
            }

            return tReturnValue;
        }
        

        /// <summary>
        /// 章节信息下移
        /// </summary>
        public bool MoveDown()
        {
            string tSql;
            Taxon tTaxon;
            bool tReturnValue;
            try
            {
                // Loads the parent through the (ParentID, SpaceID) constructor only to read its
                // child count, which is this row's sibling count.
                tTaxon = new Taxon(l_ParentID, l_SpaceID);
                if (l_SortNumber < tTaxon.ChildNumber)
                {
                    // For example, with 4 siblings and this row at 2, the sibling at 3 becomes 2
                    // and this row becomes 3. The last row does not move, and the method still
                    // returns true.
                    tSql = "UPDATE Element_Taxon SET SortNumber=SortNumber-1 WHERE SpaceID=" + l_SpaceID + " AND ParentID=" + l_ParentID + " AND SortNumber=" + (l_SortNumber + 1);
                    SqlHelper.ExecuteNonQuery(SiteInfo.dbConnection, CommandType.Text, tSql);

                    tSql = "UPDATE Element_Taxon SET SortNumber=SortNumber+1 WHERE ID=" + l_ID;
                    SqlHelper.ExecuteNonQuery(SiteInfo.dbConnection, CommandType.Text, tSql);
                    l_SortNumber = l_SortNumber + 1;
                }
                tReturnValue = true;
            }
            catch (Exception e)
            {
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(e);
                l_ErrorInfo = Microsoft.VisualBasic.Information.Err().Description;
                ErrorProcessor.sfWriteErrorLog(e, "");
                tReturnValue = false;
            }

            return tReturnValue;
        }
    }
}
