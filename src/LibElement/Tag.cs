/*
 * Loads, saves, deletes and toggles visibility of a tag record in the Element_Tag table, on top of
 * the shared Element base fields. The ID constructor fills every field from one row, and Update
 * writes them all back, first inserting a blank row when ID is 0. Delete removes the row and its
 * Element_Relation links in one transaction before calling the base Delete. Every method catches
 * its own exceptions, logs them, puts the message in ErrorInfo and reports failure through a false
 * return rather than throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;

using CalvaZa.Common;
using CalvaZa.Globals;

namespace CalvaZa.LibElement
{
    /// <summary>
    /// A tag is an Element created with the Tag type code, which Delete also uses to find its
    /// relation rows.
    /// </summary>
    public class Tag : Element
    {
        private int l_HostID;
        public int HostID
        {
            get { return l_HostID; }
            set { l_HostID = value; }
        }

        private int l_HostType;
        public int HostType
        {
            get { return l_HostType; }
            set { l_HostType = value; }
        }

        private string l_MDOI = "";
        public string MDOI
        {
            get { return l_MDOI; }
            set { l_MDOI = value; }
        }

        private bool l_Deleted;
        public bool Deleted
        {
            get { return l_Deleted; }
            set { l_Deleted = value; }
        }

        public Tag()
            : base((int)ECTCTypes.Tag)
        {
        }

        /// <summary>
        /// If no row matches, ID stays at its default and ErrorInfo gets a message; callers must
        /// check ErrorInfo because a constructor cannot return a failure.
        /// </summary>
        public Tag(int intID)
            : base((int)ECTCTypes.Tag)
        {
            try
            {
                string strSQL = "SELECT * FROM Element_Tag WHERE ID=" + intID;
                SqlDataReader dr = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSQL);
                if (dr.Read())
                {
                    ID = intID;
                    // The direct casts throw on a NULL column, so a row with any NULL field lands
                    // in the catch below, with the fields before it already set.
                    Title = (string)dr["Title"];
                    UserID = (int)dr["UserID"];
                    Open = (bool)dr["Open"];
                    RegisterTime = (DateTime)dr["RegisterTime"];
                    VisitTime = (int)dr["VisitTime"];
                    l_Deleted = (bool)dr["Deleted"];
                    l_HostID = (int)dr["HostID"];
                    l_HostType = (int)dr["HostType"];
                    l_MDOI = (string)dr["MDOI"];
                }
                else
                {
                    this.ErrorInfo = "未找到ID所指定的网络资源记录";
                }
                dr.Close();
            }
            catch (Exception err)
            {
                // SetProjectError fills the Visual Basic Err object, which is what lets the next
                // line read the exception text through Err().Description.
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(err);
                this.ErrorInfo = Microsoft.VisualBasic.Information.Err().Description;
                ErrorProcessor.sfWriteErrorLog(err, "");
            }
        }

        public Boolean Update()
        {
            try
            {
                string strSQL;
                // An ID of 0 marks an unsaved tag, so a placeholder row with an empty Title is
                // inserted and its new identity becomes ID. For example, an insert that yields 42
                // makes the later SELECT load row 42.
                if (ID == 0)
                {
                    strSQL = "INSERT INTO Element_Tag(Title) Values('') ";
                    strSQL += "SELECT CAST(@@IDENTITY AS int)";
                    SqlDataReader dr = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSQL);
                    dr.Read();
                    ID = (int)dr[0];
                    dr.Close();
                }
                strSQL = "SELECT * FROM Element_Tag WHERE ID=" + ID;
                SqlDataAdapter da = new SqlDataAdapter(strSQL, AppConfig.UdfConfig["ConnectionString"]);
                // The command builder derives the UPDATE from the SELECT; the brackets quote
                // column names such as Open.
                SqlCommandBuilder cb = new SqlCommandBuilder(da);
                cb.QuotePrefix = "[";
                cb.QuoteSuffix = "]";
                // Rows[0] throws if no row has this ID, and the catch then returns false.
                DataTable dt = new DataTable();
                da.Fill(dt);
                // RegisterTime is not written back, so the stored registration time keeps its
                // existing value.
                dt.Rows[0]["Title"] = Title;
                dt.Rows[0]["Open"] = (Open ? 1 : 0);
                dt.Rows[0]["VisitTime"] = VisitTime;
                dt.Rows[0]["UserID"] = UserID;
                dt.Rows[0]["Deleted"] = l_Deleted;
                dt.Rows[0]["HostID"] = l_HostID;
                dt.Rows[0]["HostType"] = l_HostType;
                dt.Rows[0]["MDOI"] = l_MDOI;
                da.Update(dt);
                return true;
            }
            catch (Exception err)
            {
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(err);
                this.ErrorInfo = Microsoft.VisualBasic.Information.Err().Description;
                ErrorProcessor.sfWriteErrorLog(err, "");
                return false;
            }
        }

        public Boolean Delete()
        {
            SqlConnection conn;
            SqlCommand cmd;
            SqlTransaction tran;
            string strSQL;
            try
            {
                conn = new SqlConnection(AppConfig.UdfConfig["ConnectionString"]);
                conn.Open();
                cmd = conn.CreateCommand();
                tran = conn.BeginTransaction();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                // The inner try handles failures after the transaction has started, so they can be
                // rolled back; the outer catch handles failures while opening the connection or
                // beginning the transaction.
                try
                {
                    strSQL = "DELETE FROM Element_Tag WHERE ID=" + ID;
                    cmd.CommandText = strSQL;
                    cmd.ExecuteNonQuery();
                    // Links are removed whether the tag is the source or the destination. For ID 5
                    // this deletes rows with SID 5 or DID 5 whose matching code is the Tag type.
                    strSQL = "DELETE FROM Element_Relation WHERE (SCode=" + (int)ECTCTypes.Tag + " AND SID=" + ID + ") OR (DCode=" + (int)ECTCTypes.Tag + " AND DID=" + ID + ")";
                    cmd.CommandText = strSQL;
                    cmd.ExecuteNonQuery();
                    tran.Commit();
                    conn.Close();
                    // base.Delete runs only after the commit and after the connection is closed,
                    // so it is never reached when the tag deletion is rolled back.
                    base.Delete();
                    return true;
                }
                catch (Exception err)
                {
                    Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(err);
                    tran.Rollback();
                    this.ErrorInfo = Microsoft.VisualBasic.Information.Err().Description;
                    ErrorProcessor.sfWriteErrorLog(err, "");
                }
                conn.Close();
                return false;
            }
            catch (Exception err)
            {
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(err);
                this.ErrorInfo = Microsoft.VisualBasic.Information.Err().Description;
                ErrorProcessor.sfWriteErrorLog(err, "");
                return false;
            }
        }

        public Boolean Check()
        {
            try
            {
                // Sets Open to 1 using SiteInfo.dbConnection instead of the configured connection
                // string; the in-memory Open property is left unchanged.
                string strSQL = "UPDATE Element_Tag SET [Open]=1 WHERE ID=" + ID;
                SqlHelper.ExecuteNonQuery(SiteInfo.dbConnection, CommandType.Text, strSQL);
                return true;
            }
            catch (Exception err)
            {
                this.ErrorInfo = err.Message;
                ErrorProcessor.sfWriteErrorLog(err, "");
                return false;
            }
        }

        public Boolean Lock()
        {
            try
            {
                // The reverse of Check: it stores Open as 0 and also leaves the Open property as
                // it was.
                string strSQL = "UPDATE Element_Tag SET [Open]=0 WHERE ID=" + ID;
                SqlHelper.ExecuteNonQuery(SiteInfo.dbConnection, CommandType.Text, strSQL);
                return true;
            }
            catch (Exception err)
            {
                this.ErrorInfo = err.Message;
                ErrorProcessor.sfWriteErrorLog(err, "");
                return false;
            }
        }
    }
}
