/*
 * Loads, saves and deletes one entry of the Office_Guestbook table, which holds a visitor's
 * question, the reply and a bShow flag. The only constructor takes an ID. A value above zero reads
 * that row; zero or less gives a blank entry stamped with the current time, which Update then
 * inserts. Every method catches its errors, copies exception.Message into ErrorInfo and logs them.
 */
namespace CalvaZa.Office
{
    using CalvaZa.Common;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Web;

    public class Guestbook
    {
        private int l_ID;
        private int l_UserID;
        private string l_UserName;
        private string l_Email;
        private string l_IpAddress;
        private string l_Question;
        private string l_Reply;
        private DateTime l_AskTime;
        private bool l_bShow;
        private string l_ErrorInfo;

        /// <summary>
        /// All fields are reset before the lookup. An ID with no row therefore leaves a blank entry
        /// with ID 0 and no ErrorInfo, and a later Update would insert it as a new row instead of
        /// changing the requested one.
        /// </summary>
        public Guestbook(int pID)
        {
            try
            {
                this.l_ID = 0;
                this.l_UserID = 0;
                this.l_UserName = "";
                this.l_Email = "";
                this.l_IpAddress = "";
                this.l_Question = "";
                this.l_Reply = "";
                // Default AskTime for a new entry. A loaded row replaces it, and Update writes it
                // back as it stands unless the caller sets it.
                this.l_AskTime = System.DateTime.Now;
                this.l_bShow = false;
                this.l_ErrorInfo = "";
                if (pID > 0)
                {
                    string strSql = "SELECT * FROM Office_Guestbook WHERE ID=" + pID;
                    SqlDataReader dataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSql);
                    if (dataReader.Read())
                    {
                        this.l_ID = pID;
                        this.l_UserID = (int) dataReader["UserID"];
                        this.l_UserName = (string) dataReader["UserName"];
                        this.l_Email = (string) dataReader["EMail"];
                        this.l_IpAddress = (string) dataReader["IpAddress"];
                        this.l_Question = (string) dataReader["Question"];
                        this.l_Reply = (string) dataReader["Reply"];
                        this.l_AskTime = (DateTime) dataReader["AskTime"];
                        this.l_bShow = (bool) dataReader["bShow"];
                    }
                    dataReader.Close();
                }
            }
            catch (Exception exception)
            {
                this.l_ErrorInfo = exception.Message;
                ErrorProcessor.sfWriteErrorLog(exception, "");
            }
        }

        /// <summary>
        /// Runs the DELETE through ExecuteReader and closes the reader at once. The result is true
        /// whenever no exception is thrown, whether or not a row had this ID, and the fields, ID
        /// included, keep their values.
        /// </summary>
        public bool Delete()
        {
            bool blnReturn;
            try
            {
                string strSql = "DELETE FROM Office_Guestbook WHERE ID=" + this.l_ID;
                SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSql).Close();
                blnReturn = true;
            }
            catch (Exception exception)
            {
                this.l_ErrorInfo = exception.Message;
                ErrorProcessor.sfWriteErrorLog(exception, "");
                blnReturn = false;
            }
            return blnReturn;
        }

        /// <summary>
        /// A new entry is inserted with an empty Question to get its key; if no key comes back, ID
        /// stays 0 and the SELECT below looks up ID 0. The row is then overwritten from every field
        /// and saved through SqlCommandBuilder, with bracket-quoted column names.
        /// </summary>
        public bool Update()
        {
            bool blnReturn;
            try
            {
                string strSql;
                SqlDataReader dataReader;
                if (this.l_ID == 0)
                {
                    strSql = "INSERT INTO Office_Guestbook(Question) VALUES('');SELECT CAST(@@IDENTITY AS int)";
                    dataReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSql);
                    if (dataReader.Read())
                    {
                        this.l_ID = (int) dataReader[0];
                    }
                    dataReader.Close();
                }
                strSql = "SELECT * FROM Office_Guestbook WHERE ID=" + this.l_ID;
                SqlDataAdapter adapter = new SqlDataAdapter(strSql, AppConfig.UdfConfig["ConnectionString"]);
                SqlCommandBuilder builder = new SqlCommandBuilder(adapter);
                builder.QuotePrefix = "[";
                builder.QuoteSuffix = "]";
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                // Rows[0] throws when the SELECT found no row, and the catch turns that into
                // false.
                dt.Rows[0]["UserID"] = this.l_UserID;
                dt.Rows[0]["UserName"] = this.l_UserName;
                dt.Rows[0]["EMail"] = this.l_Email;
                dt.Rows[0]["IpAddress"] = this.l_IpAddress;
                dt.Rows[0]["Question"] = this.l_Question;
                dt.Rows[0]["AskTime"] = this.l_AskTime;
                dt.Rows[0]["Reply"] = this.l_Reply;
                dt.Rows[0]["bShow"] = this.l_bShow;
                adapter.Update(dt);
                blnReturn = true;
            }
            catch (Exception exception)
            {
                this.l_ErrorInfo = exception.Message;
                ErrorProcessor.sfWriteErrorLog(exception, "");
                blnReturn = false;
            }
            return blnReturn;
        }

        /// <summary>
        /// Read-only: set by the constructor, or by Update after an insert.
        /// </summary>
        public int ID
        {
            get { return this.l_ID; }
        }

        public int UserID
        {
            get { return this.l_UserID; }
            set { this.l_UserID = value; }
        }

        public string UserName
        {
            get { return this.l_UserName; }
            set { this.l_UserName = value; }
        }

        public string Email
        {
            get { return this.l_Email; }
            set { this.l_Email = value; }
        }

        public string IpAddress
        {
            get { return this.l_IpAddress; }
            set { this.l_IpAddress = value; }
        }

        public string Question
        {
            get { return this.l_Question; }
            set { this.l_Question = value; }
        }

        public string Reply
        {
            get { return this.l_Reply; }
            set { this.l_Reply = value; }
        }

        public DateTime AskTime
        {
            get { return this.l_AskTime; }
            set { this.l_AskTime = value; }
        }

        public bool bShow
        {
            get { return this.l_bShow; }
            set { this.l_bShow = value; }
        }

        public string ErrorInfo
        {
            get { return this.l_ErrorInfo; }
        }
    }
}
