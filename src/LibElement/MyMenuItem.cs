/*
 * Loads, saves, deletes and reorders one entry of the Sitemap_uMainMenu table. The table forms a
 * tree: each row points at its parent through ParentNodeID and holds a 1-based NodeIndex among its
 * siblings. The int constructor reads a row and counts its children, and Delete, MoveUp, MoveDown
 * and Update then act on the fields it loaded. An instance built with the parameterless
 * constructor has ID 0, so Update inserts it as a new row. The constructors and the four
 * operations catch their own exceptions, put a message in ErrorInfo and return false rather than
 * throwing, so callers must check the result.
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

    public class myMenuItem
    {
        /// <summary>
        /// Row key. 0 means the item is not stored yet, which makes Update insert it.
        /// </summary>
        private int l_ID;
        private string l_Title;
        private int l_VisitTime;
        private int l_UserID;
        private string l_ErrorInfo;
        private string l_Target;
        private string l_Url;
        private bool l_IsAttention;
        /// <summary>
        /// 0 for a top-level item. The int constructor, given 0, treats that value as the root and
        /// counts its children.
        /// </summary>
        private int l_ParentNodeID;
        /// <summary>
        /// Number of rows whose ParentNodeID equals this ID. It is read once at construction and
        /// never refreshed, and Delete relies on it to refuse removing an item that has children.
        /// </summary>
        private int l_ChildNodes;
        /// <summary>
        /// 1-based position among siblings: MoveUp stops at 1 and MoveDown at the parent's child
        /// count. The constructors leave it at the int default 0 unless a row is read, and Update
        /// writes it as it stands, so a new item needs it set before saving.
        /// </summary>
        private int l_NodeIndex;
        
        public myMenuItem()
        {
            this.l_ID = 0;
            this.l_Title = "";
            this.l_VisitTime = 0;
            this.l_UserID = 0;
            this.l_ErrorInfo = "";
            this.l_Target = "";
            this.l_Url = "";
            this.l_IsAttention = false;
            this.l_ParentNodeID = 0;
            this.l_ChildNodes = 0;
        }

        /// <summary>
        /// Reads the row with this ID, then counts in a second query the rows that name it as
        /// parent. A NULL in any column being cast makes the cast throw; the catch then records
        /// ErrorInfo and keeps the fields already assigned.
        /// </summary>
        public myMenuItem(int intID)
        {
            try
            {
                string strSql;
                // ID 0 stands for the root, so no row is read. ChildNodes counts the top-level
                // items, which is the count MoveDown needs when it builds the parent of a
                // top-level item.
                if (intID == 0)
                {
                    this.l_ID = 0;
                    this.l_Title = "";
                    this.l_VisitTime = 0;
                    this.l_UserID = 0;
                    this.l_ErrorInfo = "";
                    this.l_Target = "";
                    this.l_Url = "";
                    this.l_IsAttention = false;
                    this.l_ParentNodeID = 0;
                    this.l_ChildNodes = 0;
                    strSql = "SELECT COUNT(ID) FROM Sitemap_uMainMenu WHERE ParentNodeID=" + intID;
                    SqlDataReader dataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSql);
                    dataReader.Read();
                    this.l_ChildNodes = (int) dataReader[0];
                    dataReader.Close();
                }
                else
                {
                    strSql = "SELECT * FROM Sitemap_uMainMenu WHERE ID=" + intID;
                    SqlDataReader itemReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSql);
                    if (itemReader.Read())
                    {
                        this.l_ID = intID;
                        this.l_Title = (string) itemReader["Title"];
                        this.l_UserID = (int) itemReader["UserID"];
                        this.l_VisitTime = (int) itemReader["VisitTime"];
                        this.l_Target = (string) itemReader["Target"];
                        this.l_Url = (string) itemReader["Url"];
                        this.l_IsAttention = (bool) itemReader["IsAttention"];
                        this.l_ParentNodeID = (int) itemReader["ParentNodeID"];
                        this.l_NodeIndex = (int) itemReader["NodeIndex"];
                        strSql = "SELECT COUNT(ID) FROM Sitemap_uMainMenu WHERE ParentNodeID=" + intID;
                        SqlDataReader dataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSql);
                        dataReader.Read();
                        this.l_ChildNodes = (int) dataReader[0];
                        dataReader.Close();
                    }
                    else
                    {
                        // No row matched. The fields are reset as for a new item, so ID ends at 0,
                        // NodeIndex keeps its default 0, and ErrorInfo is set.
                        this.l_ID = 0;
                        this.l_Title = "";
                        this.l_VisitTime = 0;
                        this.l_UserID = 0;
                        this.l_ErrorInfo = "";
                        this.l_Target = "";
                        this.l_Url = "";
                        this.l_IsAttention = false;
                        this.l_ParentNodeID = 0;
                        this.l_ChildNodes = 0;
                        this.ErrorInfo = "未找到ID所指定的文档记录";
                    }
                    itemReader.Close();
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
        /// Removes the row and closes the gap in its siblings' NodeIndex values, returning true
        /// only after the commit. When ChildNodes, as counted at construction, is above zero, it
        /// returns false with a message, so children must be deleted or moved first.
        /// </summary>
        public bool Delete()
        {
            bool blnReturn = false;
            try
            {
                if (this.l_ChildNodes > 0)
                {
                    this.ErrorInfo = "该页面还有下级菜单项，禁止删除";
                }
                else
                {
                    SqlConnection connection = new SqlConnection(AppConfig.UdfConfig["ConnectionString"]);
                    connection.Open();
                    SqlCommand command = connection.CreateCommand();
                    // Both statements share this transaction, so a failure in the index shift
                    // rolls the delete back as well.
                    SqlTransaction transaction = connection.BeginTransaction();
                    command.Connection = connection;
                    command.Transaction = transaction;
                    try
                    {
                        string strSql = "DELETE FROM Sitemap_uMainMenu WHERE ID=" + this.l_ID;
                        command.CommandText = strSql;
                        int intDeleted = command.ExecuteNonQuery();
                        // Closes the gap left by the removed entry: with siblings 1..5 and index 3
                        // removed, 4 and 5 become 3 and 4. When no row was removed there is no gap.
                        strSql = "UPDATE Sitemap_uMainMenu SET NodeIndex=NodeIndex-1 WHERE ParentNodeID=" + this.l_ParentNodeID;
                        strSql = strSql + " AND NodeIndex>" + this.l_NodeIndex;
                        command.CommandText = strSql;
                        if (intDeleted > 0)
                        {
                            command.ExecuteNonQuery();
                        }
                        transaction.Commit();
                        blnReturn = true;
                    }
                    catch (Exception exception)
                    {
                        ProjectData.SetProjectError(exception);
                        transaction.Rollback();
                        this.ErrorInfo = Information.Err().Description;
                        ErrorProcessor.sfWriteErrorLog(exception, "");
                    }
                    connection.Close();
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

        /// <summary>
        /// Swaps this item with the next sibling. The parent is loaded only to learn how many
        /// siblings there are. With the item at index 2 of 4, the sibling at 3 becomes 2 and this
        /// item becomes 3. At the last position, or when the parent row is missing and its count is
        /// 0, nothing changes and true is still returned.
        /// </summary>
        public bool MoveDown()
        {
            bool blnReturn = false;
            try
            {
                myMenuItem parent = new myMenuItem(this.l_ParentNodeID);
                if (this.l_NodeIndex < parent.ChildNodes)
                {
                    SqlConnection connection = new SqlConnection(AppConfig.UdfConfig["ConnectionString"]);
                    connection.Open();
                    SqlCommand command = connection.CreateCommand();
                    SqlTransaction transaction = connection.BeginTransaction();
                    command.Connection = connection;
                    command.Transaction = transaction;
                    try
                    {
                        // The sibling is moved first, by filter. If this item were raised first,
                        // the NodeIndex filter would then match it too and lower it back.
                        string strSql = "UPDATE Sitemap_uMainMenu SET NodeIndex=NodeIndex-1 WHERE ParentNodeID=" + this.l_ParentNodeID;
                        strSql = strSql + " AND NodeIndex=" + (this.l_NodeIndex + 1);
                        command.CommandText = strSql;
                        command.ExecuteNonQuery();
                        strSql = "UPDATE Sitemap_uMainMenu SET NodeIndex=NodeIndex+1 WHERE ID=" + this.l_ID;
                        command.CommandText = strSql;
                        command.ExecuteNonQuery();
                        transaction.Commit();
                        // Keeps the in-memory index in step with the committed row, so repeated
                        // calls each move one step.
                        this.l_NodeIndex++;
                        blnReturn = true;
                    }
                    catch (Exception exception)
                    {
                        ProjectData.SetProjectError(exception);
                        transaction.Rollback();
                        this.ErrorInfo = Information.Err().Description;
                        ErrorProcessor.sfWriteErrorLog(exception, "");
                    }
                    connection.Close();
                }
                else
                {
                    blnReturn = true;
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

        /// <summary>
        /// Mirror of MoveDown that swaps with the previous sibling. With the item at index 3, the
        /// sibling at 2 becomes 3 and this item becomes 2. At index 1, or 0 for an item never
        /// placed, nothing changes and true is returned.
        /// </summary>
        public bool MoveUp()
        {
            bool blnReturn = false;
            try
            {
                if (this.l_NodeIndex > 1)
                {
                    SqlConnection connection = new SqlConnection(AppConfig.UdfConfig["ConnectionString"]);
                    connection.Open();
                    SqlCommand command = connection.CreateCommand();
                    SqlTransaction transaction = connection.BeginTransaction();
                    command.Connection = connection;
                    command.Transaction = transaction;
                    try
                    {
                        // The sibling is raised by filter before this item is lowered by ID, for
                        // the same reason as in MoveDown.
                        string strSql = "UPDATE Sitemap_uMainMenu SET NodeIndex=NodeIndex+1 WHERE ParentNodeID=" + this.l_ParentNodeID;
                        strSql = strSql + " AND NodeIndex=" + (this.l_NodeIndex - 1);
                        command.CommandText = strSql;
                        command.ExecuteNonQuery();
                        strSql = "UPDATE Sitemap_uMainMenu SET NodeIndex=NodeIndex-1 WHERE ID=" + this.l_ID;
                        command.CommandText = strSql;
                        command.ExecuteNonQuery();
                        transaction.Commit();
                        this.l_NodeIndex--;
                        blnReturn = true;
                    }
                    catch (Exception exception)
                    {
                        ProjectData.SetProjectError(exception);
                        transaction.Rollback();
                        this.ErrorInfo = Information.Err().Description;
                        ErrorProcessor.sfWriteErrorLog(exception, "");
                    }
                    connection.Close();
                }
                else
                {
                    blnReturn = true;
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

        public bool Update(User objUser)
        {
            bool blnReturn = false;
            try
            {
                string strSql;
                SqlDataReader dataReader;
                SqlDataAdapter adapter;
                SqlCommandBuilder builder;
                DataTable dt;
                if (this.l_ID == 0)
                {
                    strSql = "INSERT INTO Sitemap_uMainMenu(Title,ParentNodeID) Values(" + StrHelper.sfGetSqlString(this.l_Title);
                    strSql = strSql + "," + this.l_ParentNodeID + "); SELECT CAST(@@IDENTITY AS int)";
                    dataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSql);
                    dataReader.Read();
                    this.l_ID = (int) dataReader[0];
                    dataReader.Close();
                }
                strSql = "SELECT * FROM Sitemap_uMainMenu WHERE ID=" + this.l_ID;
                adapter = new SqlDataAdapter(strSql, AppConfig.UdfConfig["ConnectionString"]);
                builder = new SqlCommandBuilder(adapter);
                // Brackets quote the column names in the generated UPDATE.
                builder.QuotePrefix = "[";
                builder.QuoteSuffix = "]";
                dt = new DataTable();
                adapter.Fill(dt);
                // Rows[0] throws when no row has this ID; that ends in the catch with false
                // returned.
                dt.Rows[0]["Title"] = this.l_Title;
                dt.Rows[0]["VisitTime"] = this.l_VisitTime;
                dt.Rows[0]["UserID"] = objUser.UserID;
                dt.Rows[0]["Url"] = this.l_Url;
                dt.Rows[0]["Target"] = this.l_Target;
                dt.Rows[0]["IsAttention"] = this.l_IsAttention;
                dt.Rows[0]["ParentNodeID"] = this.l_ParentNodeID;
                dt.Rows[0]["NodeIndex"] = this.l_NodeIndex;
                adapter.Update(dt);
                blnReturn = true;
            }
            catch (SqlException exception)
            {
                ProjectData.SetProjectError(exception);
                this.l_ErrorInfo = Information.Err().Description;
                ErrorProcessor.sfWriteErrorLog(exception, "");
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
            get { return this.l_ID; }
            set { this.l_ID = value; }
        }

        public string Title
        {
            get { return this.l_Title; }
            set { this.l_Title = value; }
        }

        public int VisitTime
        {
            get { return this.l_VisitTime; }
            set { this.l_VisitTime = value; }
        }

        public int UserID
        {
            get { return this.l_UserID; }
            set { this.l_UserID = value; }
        }

        public string ErrorInfo
        {
            get { return this.l_ErrorInfo; }
            set { this.l_ErrorInfo = value; }
        }
        public string Target
        {
            get { return this.l_Target; }
            set { this.l_Target = value; }
        }

        public string Url
        {
            get { return this.l_Url; }
            set { this.l_Url = value; }
        }

        public bool IsAttention
        {
            get { return this.l_IsAttention; }
            set { this.l_IsAttention = value; }
        }

        public int ParentNodeID
        {
            get { return this.l_ParentNodeID; }
            set { this.l_ParentNodeID = value; }
        }

        public int NodeIndex
        {
            get { return this.l_NodeIndex; }
            set { this.l_NodeIndex = value; }
        }

        /// <summary>
        /// Read-only: only the int constructor assigns it.
        /// </summary>
        public int ChildNodes
        {
            get { return this.l_ChildNodes; }
        }
    }
}
