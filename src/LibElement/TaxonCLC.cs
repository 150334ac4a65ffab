/*
 * Loads, saves and deletes one node of the Milins_TaxonClc classification tree, where each row
 * names its parent through ParentID. The int constructor reads the node and gathers the IDs of its
 * direct children into the pipe-separated SubIDs string. Delete walks that string to remove the
 * whole subtree before the node itself. Update inserts a new node when ID is 0 and then writes the
 * fields back. ID has no setter, so a stored node can come only from the int constructor or from
 * Update.
 */
namespace CalvaZa.LibElement
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using CalvaZa;
    using CalvaZa.Common;
    using CalvaZa.Globals;
    using CalvaZa.Log;
    using CalvaZa.Role;
    using Microsoft.VisualBasic;
    using Microsoft.VisualBasic.CompilerServices;
    using System.Web;

    public class TaxonCLC
    {
        private int l_ID;
        private string l_Title;
        private string l_TaxonCode;
        private int l_ParentID;
        /// <summary>
        /// Pipe-separated IDs of direct children, for example "12|15|20", or empty when there are
        /// none.
        /// </summary>
        private string l_SubIDs;
        private string l_ErrorInfo;

        public TaxonCLC()
        {
            this.l_ID = 0;
            this.l_Title = "";
            this.l_TaxonCode = "";
            this.l_ParentID = 0;
            this.l_SubIDs = "";
            this.l_ErrorInfo = "";
        }

        /// <summary>
        /// Runs two queries: the node itself, then all rows whose ParentID is this ID. The first
        /// reader is closed before the second query opens. A missing row leaves SubIDs empty and
        /// sets ErrorInfo.
        /// </summary>
        public TaxonCLC(int intID)
        {
            try
            {
                this.l_SubIDs = "";
                string strSql = "SELECT * FROM Milins_TaxonClc WHERE ID=" + intID;
                SqlDataReader dataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSql);
                if (dataReader.Read())
                {
                    this.l_ID = intID;
                    this.l_Title = (string) dataReader["Title"];
                    this.l_TaxonCode = (string) dataReader["TaxonCode"];
                    this.l_ParentID = (int) dataReader["ParentID"];
                    dataReader.Close();
                    strSql = "SELECT * FROM Milins_TaxonClc WHERE ParentID=" + intID;
                    dataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSql);
                    while (dataReader.Read())
                    {
                        // The first ID is written without a separator, so three children give
                        // "12|15|20" with no leading or trailing pipe.
                        if (this.l_SubIDs == "")
                        {
                            this.l_SubIDs = dataReader["ID"].ToString();
                        }
                        else
                        {
                            this.l_SubIDs = this.l_SubIDs + "|" + dataReader["ID"].ToString();
                        }
                    }
                    dataReader.Close();
                }
                else
                {
                    dataReader.Close();
                    this.l_ErrorInfo = "未找到ID所指定的分类记录";
                }
            }
            catch (Exception exception)
            {
                ProjectData.SetProjectError(exception);
                this.l_ErrorInfo = Information.Err().Description;
                ErrorProcessor.sfWriteErrorLog(exception, "");
            }
        }

        /// <summary>
        /// Deletes depth-first: each child is loaded and deleted, which in turn deletes its own
        /// children, before this node's row. For a chain where 1 is parent of 2 and 2 of 3, the
        /// rows go in the order 3, 2, 1. The children's results are ignored, so a failed child does
        /// not stop its parent from being deleted, and only this node's own DELETE runs in the
        /// transaction.
        /// </summary>
        public bool Delete()
        {
            bool blnReturn = false;
            try
            {
                // An empty SubIDs splits into one empty entry, which the Trim check skips. A
                // non-numeric entry makes int.Parse throw into the outer catch before this node's
                // row is touched.
                string[] strArray = this.l_SubIDs.Split(new char[] { '|' });
                if (strArray.Length > 0)
                {
                    for (int i = 0; i <= (strArray.Length - 1); i++)
                    {
                        if (strArray[i].Trim() != "")
                        {
                            new TaxonCLC(int.Parse(strArray[i])).Delete();
                        }
                    }
                }
                SqlConnection connection = new SqlConnection(AppConfig.UdfConfig["ConnectionString"]);
                connection.Open();
                SqlCommand command = connection.CreateCommand();
                SqlTransaction transaction = connection.BeginTransaction();
                command.Connection = connection;
                command.Transaction = transaction;
                try
                {
                    string strSql = "DELETE FROM Milins_TaxonClc WHERE ID=" + this.l_ID;
                    command.CommandText = strSql;
                    command.ExecuteNonQuery();
                    transaction.Commit();
                    blnReturn = true;
                }
                catch (Exception exception)
                {
                    ProjectData.SetProjectError(exception);
                    transaction.Rollback();
                    this.l_ErrorInfo = Information.Err().Description;
                    ErrorProcessor.sfWriteErrorLog(exception, "");
                }
                connection.Close();
            }
            catch (Exception exception)
            {
                ProjectData.SetProjectError(exception);
                this.l_ErrorInfo = Information.Err().Description;
                ErrorProcessor.sfWriteErrorLog(exception, "");
            }
            return blnReturn;
        }

        /// <summary>
        /// The insert supplies only Title and TaxonCode; the adapter update that follows sets
        /// ParentID.
        /// </summary>
        public bool Update()
        {
            bool blnReturn = false;
            try
            {
                string strSql;
                if (this.l_ID == 0)
                {
                    strSql = "INSERT INTO Milins_TaxonClc(Title,TaxonCode) Values(" + StrHelper.sfGetSqlString(this.l_Title);
                    strSql = strSql + "," + StrHelper.sfGetSqlString(this.l_TaxonCode) + ") ";
                    strSql = strSql + "SELECT CAST(@@IDENTITY AS int)";
                    SqlDataReader dataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSql);
                    dataReader.Read();
                    this.l_ID = (int) dataReader[0];
                    dataReader.Close();
                }
                strSql = "SELECT * FROM Milins_TaxonClc WHERE ID=" + this.l_ID;
                SqlDataAdapter adapter = new SqlDataAdapter(strSql, AppConfig.UdfConfig["ConnectionString"]);
                SqlCommandBuilder builder = new SqlCommandBuilder(adapter);
                builder.QuotePrefix = "[";
                builder.QuoteSuffix = "]";
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                dt.Rows[0]["Title"] = this.l_Title;
                dt.Rows[0]["TaxonCode"] = this.l_TaxonCode;
                dt.Rows[0]["ParentID"] = this.l_ParentID;
                adapter.Update(dt);
                blnReturn = true;
            }
            catch (SqlException exception)
            {
                ProjectData.SetProjectError(exception);
                // Error number 5, which the VB runtime gives a SqlException, is mapped to a
                // duplicate-code message; any other number passes its description through, and
                // neither case is written to the error log.
                if (Information.Err().Number == 5)
                {
                    this.l_ErrorInfo = "相同代码的分类已经存在";
                }
                else
                {
                    this.l_ErrorInfo = Information.Err().Description;
                }
            }
            catch (Exception exception)
            {
                ProjectData.SetProjectError(exception);
                this.l_ErrorInfo = Information.Err().Description;
                ErrorProcessor.sfWriteErrorLog(exception, "");
            }
            return blnReturn;
        }

        public int ID
        {
            get
            {
                return this.l_ID;
            }
        }

        public string Title
        {
            get
            {
                return this.l_Title;
            }
            set
            {
                this.l_Title = value;
            }
        }

        public string TaxonCode
        {
            get
            {
                return this.l_TaxonCode;
            }
            set
            {
                this.l_TaxonCode = value;
            }
        }

        public int ParentID
        {
            get
            {
                return this.l_ParentID;
            }
            set
            {
                this.l_ParentID = value;
            }
        }

        /// <summary>
        /// Settable, and Delete walks whatever value it holds when called.
        /// </summary>
        public string SubIDs
        {
            get
            {
                return this.l_SubIDs;
            }
            set
            {
                this.l_SubIDs = value;
            }
        }

        /// <summary>
        /// Read-only: only the methods of this class assign it.
        /// </summary>
        public string ErrorInfo
        {
            get
            {
                return this.l_ErrorInfo;
            }
        }
    }
}
