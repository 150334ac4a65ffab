/*
 * Loads, saves, deletes and flags one row of Element_Note on top of the Element base class. The
 * base holds the shared columns (ID, Title, UserID, Open, RegisterTime, VisitTime), and this class
 * adds content, host, MDOI and the deleted flag. Both constructors pass -2 to the base, and Delete
 * matches relation rows by that same -2. Check and Lock change the Open and Deleted columns
 * directly in the database. Update writes the whole row back and logs the save.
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

    public class Note : Element
    {
        private string l_Content;
        private bool l_Deleted;
        private int l_HostID;
        private int l_HostType;
        private string l_MDOI;

        public Note() : base(-2)
        {
            this.l_Content = "";
            this.l_HostID = 0;
            this.l_HostType = 0;
            this.l_MDOI = "";
            this.l_Deleted = false;
        }

        /// <summary>
        /// Fills the base properties and this class's fields from the row. When no row matches,
        /// only ErrorInfo is set. The string fields of this class then stay null, because this
        /// constructor does not run the parameterless one's assignments.
        /// </summary>
        public Note(int intID) : base(-2)
        {
            try
            {
                string strSql = "SELECT * FROM Element_Note WHERE ID=" + intID;
                SqlDataReader dataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSql);
                if (dataReader.Read())
                {
                    base.ID = intID;
                    base.Title = (string) dataReader["Title"];
                    base.UserID = (int) dataReader["UserID"];
                    base.Open = (bool) dataReader["Open"];
                    base.RegisterTime = (DateTime) dataReader["RegisterTime"];
                    base.VisitTime = (int) dataReader["VisitTime"];
                    this.l_Content = (string) dataReader["Content"];
                    this.l_Deleted = (bool) dataReader["Deleted"];
                    this.l_HostID = (int) dataReader["HostID"];
                    this.l_HostType = (int) dataReader["HostType"];
                    this.l_MDOI = (string) dataReader["MDOI"];
                }
                else
                {
                    base.ErrorInfo = "未找到ID所指定的新闻记录";
                }
                dataReader.Close();
            }
            catch (Exception exception)
            {
                ProjectData.SetProjectError(exception);
                base.ErrorInfo = Information.Err().Description;
                ErrorProcessor.sfWriteErrorLog(exception, "");
            }
        }

        /// <summary>
        /// Turns Open on and Deleted off for this ID through SiteInfo.dbConnection, not the
        /// configured connection string the other methods use. The Open and Deleted values held by
        /// this instance are not changed, so a later Update writes back whatever they still hold.
        /// </summary>
        public bool Check()
        {
            bool blnReturn = false;
            try
            {
                string strSql = "UPDATE Element_Note SET [Open]=1,[Deleted]=0 WHERE ID=" + base.ID;
                SqlHelper.ExecuteNonQuery(SiteInfo.dbConnection, CommandType.Text, strSql);
                blnReturn = true;
            }
            catch (Exception exception)
            {
                base.ErrorInfo = exception.Message;
                ErrorProcessor.sfWriteErrorLog(exception, "");
            }
            return blnReturn;
        }

        /// <summary>
        /// In one transaction, deletes the note and every relation row that has it as source (SCode
        /// and SID) or destination (DCode and DID), then calls base.Delete. Because that call comes
        /// after Commit, its work is outside the transaction, and its result is not checked.
        /// </summary>
        public bool Delete()
        {
            bool blnReturn = false;
            try
            {
                SqlConnection connection = new SqlConnection(AppConfig.UdfConfig["ConnectionString"]);
                connection.Open();
                SqlCommand command = connection.CreateCommand();
                SqlTransaction transaction = connection.BeginTransaction();
                command.Connection = connection;
                command.Transaction = transaction;
                try
                {
                    string strSql = "DELETE FROM Element_Note WHERE ID=" + base.ID;
                    command.CommandText = strSql;
                    command.ExecuteNonQuery();
                    strSql = "DELETE FROM Element_Relation WHERE (SCode=" + (-2) + " AND SID=" + base.ID + ") OR (DCode=" + (-2) + " AND DID=" + base.ID + ")";
                    command.CommandText = strSql;
                    command.ExecuteNonQuery();
                    transaction.Commit();
                    base.Delete();
                    blnReturn = true;
                }
                catch (Exception exception)
                {
                    ProjectData.SetProjectError(exception);
                    transaction.Rollback();
                    base.ErrorInfo = Information.Err().Description;
                    ErrorProcessor.sfWriteErrorLog(exception, "");
                }
                connection.Close();
            }
            catch (Exception exception)
            {
                ProjectData.SetProjectError(exception);
                base.ErrorInfo = Information.Err().Description;
                ErrorProcessor.sfWriteErrorLog(exception, "");
            }
            return blnReturn;
        }

        /// <summary>
        /// The reverse of Check: Open off and Deleted on, using the same connection and with the
        /// same in-memory caveat.
        /// </summary>
        public bool Lock()
        {
            bool blnReturn = false;
            try
            {
                string strSql = "UPDATE Element_Note SET [Open]=0,[Deleted]=1 WHERE ID=" + base.ID;
                SqlHelper.ExecuteNonQuery(SiteInfo.dbConnection, CommandType.Text, strSql);
                blnReturn = true;
            }
            catch (Exception exception)
            {
                base.ErrorInfo = exception.Message;
                ErrorProcessor.sfWriteErrorLog(exception, "");
            }
            return blnReturn;
        }

        /// <summary>
        /// A new note with ID 0 is first inserted as a placeholder row with an empty Title to get
        /// its key. The row is then filled from every field and saved through SqlCommandBuilder.
        /// RegisterTime is not among the columns written, so this method never changes the stored
        /// value.
        /// </summary>
        public bool Update()
        {
            bool blnReturn = false;
            try
            {
                string strSql;
                SqlDataReader dataReader;
                if (base.ID == 0)
                {
                    strSql = "INSERT INTO Element_Note(Title) Values('') ";
                    strSql = strSql + "SELECT CAST(@@IDENTITY AS int)";
                    dataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSql);
                    dataReader.Read();
                    base.ID = (int) dataReader[0];
                    dataReader.Close();
                }
                strSql = "SELECT * FROM Element_Note WHERE ID=" + base.ID;
                SqlDataAdapter adapter = new SqlDataAdapter(strSql, AppConfig.UdfConfig["ConnectionString"]);
                SqlCommandBuilder builder = new SqlCommandBuilder(adapter);
                builder.QuotePrefix = "[";
                builder.QuoteSuffix = "]";
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                dt.Rows[0]["Title"] = base.Title;
                dt.Rows[0]["Open"] = base.Open ? 1 : 0;
                dt.Rows[0]["VisitTime"] = base.VisitTime;
                dt.Rows[0]["UserID"] = base.UserID;
                dt.Rows[0]["Content"] = this.l_Content;
                dt.Rows[0]["Deleted"] = this.l_Deleted;
                dt.Rows[0]["HostID"] = this.l_HostID;
                dt.Rows[0]["HostType"] = this.l_HostType;
                dt.Rows[0]["MDOI"] = this.l_MDOI;
                adapter.Update(dt);
                // The log entry is written only after the adapter update succeeds. A logging
                // failure still ends in the catch and returns false even though the row was saved.
                LogWriter.WriteLogOfLibrarianOperation(new User(base.UserID, ""), "保存评论", base.Title);
                blnReturn = true;
            }
            catch (Exception exception)
            {
                ProjectData.SetProjectError(exception);
                base.ErrorInfo = Information.Err().Description;
                ErrorProcessor.sfWriteErrorLog(exception, "");
            }
            return blnReturn;
        }

        public string Content
        {
            get { return this.l_Content; }
            set { this.l_Content = value; }
        }

        public int HostID
        {
            get { return this.l_HostID; }
            set { this.l_HostID = value; }
        }

        public int HostType
        {
            get { return this.l_HostType; }
            set { this.l_HostType = value; }
        }

        public string MDOI
        {
            get { return this.l_MDOI; }
            set { this.l_MDOI = value; }
        }

        public bool Deleted
        {
            get { return this.l_Deleted; }
            set { this.l_Deleted = value; }
        }
    }
}
