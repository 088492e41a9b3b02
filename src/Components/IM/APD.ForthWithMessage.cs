/*
 * Stores and reports filter settings kept per refno in apdforthwithmesssageh, with their detail
 * rows and their list of permitted users, and adds DES helpers that encrypt and decrypt strings.
 * Every public method is static and takes a connection string. The writing methods get a
 * transaction-bound command from SqlHelper.GetTranCommand1 and reuse that one command for every
 * statement, then call SqlCommit on success or SqlRollback in the catch. SaveItem writes the
 * header from an rs:data/z:row XML document. GetRpt then refreshes the detail tables, through
 * stored procedures or by importing spreadsheet files located from the header's hostno and docno,
 * and returns one page of apdforthwithmesssagei rows as XML. GetUser, SaveUser and CheckUser read,
 * replace and test the user list kept in apdforthwithuser.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Text;
using System.Xml;
using System.Web;
using System.Runtime.InteropServices;
using renrato.Components.common;
using System.IO;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.IM
{
	/// <summary>
	/// Holds only static members and one constant, so no state is shared between calls except what
	/// the database holds.
	/// </summary>
	public class VAimmessage
	{
		/// <summary>
		/// Function code that SaveItem's delete branch uses to remove only the aimviewuserinfo rows
		/// carrying this code for the refno, leaving rows with other funcno values under the same
		/// refno untouched.
		/// </summary>
		protected const string Funcno = "IM_MANAGE_MESSAGE";

        public VAimmessage() { }

        /// <summary>
        /// Returns the header row for refno as XML built by ConvertXml.NodesToAttributes2; runs
        /// outside any transaction because it only reads.
        /// </summary>
        public static string Getitem(string refno, string dbstr)
        {
            try
            {
                System.Data.DataSet mDS = new System.Data.DataSet();

                string sql1 = "select * from apdforthwithmesssageh where refno=@refno";

                // refno goes in as a parameter; a null refno is sent as an empty string, so the
                // query runs and matches only a header whose refno is empty instead of failing.
                mDS = SqlHelper.ExecuteDataset(dbstr, System.Data.CommandType.Text, sql1, new SqlParameter("@refno", refno ?? ""));

                return ConvertXml.NodesToAttributes2(mDS);
            }
            catch (Exception e)
            {
                // The raw exception message comes back with no prefix, so unlike GetRpt a caller
                // cannot tell a failure apart from XML by a leading "error:".
                return e.Message;
            }
        }
        /// <summary>
        /// Inserts, updates or deletes one header according to the row's editmode attribute ("1",
        /// "2" or "3") and returns "ok:" plus the refno attribute, or the exception message after a
        /// rollback.
        /// </summary>
        public static string SaveItem(XmlDocument xmldoc, string dbstr)
        {
            string sql = "";
            string fromdt = "";
            string todt = "";
            string fromduedt = "";
            string toduedt = "";
            string refno = "";

            // The command carries an open transaction, and every statement below runs on it, so
            // the editmode 3 cascade removes all of its rows together or, after an exception and
            // rollback, none of them.
            SqlCommand mySqlCommand = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                // Doubles every single quote in the whole document and reloads it, so attribute
                // values that are pasted into SQL string literals below carry '' instead of a lone
                // quote; it also rewrites quotes in element text, which this method never reads.
                xmldoc.LoadXml(xmldoc.InnerXml.Replace("'", "''"));

                // The manager maps the rs and z prefixes used in the XPath below; without it
                // SelectSingleNode cannot resolve "rs:data/z:row".
                XmlNamespaceManager mgr = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);

                XmlElement el;
                //	' Get form data xml element
                el = (XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row", mgr);

                // Keeps at most the first 10 characters of each date attribute: a 19-character
                // value with a time part is cut to its 10-character date part, while a value of 10
                // or fewer characters, including an empty one, is kept as is.
                if (el.GetAttribute("fromdate").Length > 10)
                    fromdt = el.GetAttribute("fromdate").Substring(0, 10);
                else
                    fromdt = el.GetAttribute("fromdate");

                if (el.GetAttribute("todate").Length > 10)
                    todt = el.GetAttribute("todate").Substring(0, 10);
                else
                    todt = el.GetAttribute("todate");

                if (el.GetAttribute("fromduedt").Length > 10)
                    fromduedt = el.GetAttribute("fromduedt").Substring(0, 10);
                else
                    fromduedt = el.GetAttribute("fromduedt");

                if (el.GetAttribute("toduedt").Length > 10)
                    toduedt = el.GetAttribute("toduedt").Substring(0, 10);
                else
                    toduedt = el.GetAttribute("toduedt");

                // refno is read before the switch because the success string returns it for every
                // editmode, including values that match no case.
                refno = el.GetAttribute("refno");

                // An editmode other than "1", "2" or "3" runs no statement, yet the method still
                // commits and returns "ok:" plus refno.
                switch (el.GetAttribute("editmode"))
                {
                    case "1":   // insert
                        sql = "insert into apdforthwithmesssageh(refno,fromcustno,tocustno,fromdate,todate,fromduedt,toduedt,frompartno,topartno,remark,createby,lasteditby,times,pagetime,days,histday,sortby,isgreen,isblue,isyellow,isred,isoutdata,hostno,docno,frombatno,tobatno,isordoutqty) values(N'" +
                                   el.GetAttribute("refno") + "',N'" + el.GetAttribute("fromcustno") + "',N'" + el.GetAttribute("tocustno") + "',N'" + fromdt + "',N'" + todt + "',N'" +
                                   fromduedt + "',N'" + toduedt + "',N'" + el.GetAttribute("frompartno") + "',N'" + el.GetAttribute("topartno") + "',N'" + el.GetAttribute("remark") + "',N'" +
                                   el.GetAttribute("createby") + "',N'" + el.GetAttribute("lasteditby") + "'," + TypeCheck.ToDouble(el.GetAttribute("times")) + "," + TypeCheck.ToDouble(el.GetAttribute("pagetime")) + "," +
                                   TypeCheck.ToDouble(el.GetAttribute("days")) + ","+ TypeCheck.ToDouble(el.GetAttribute("histday")) +",'"+el.GetAttribute("lsortby")+"','"+
                                   el.GetAttribute("isgreen")+"','"+el.GetAttribute("isblue")+"','"+el.GetAttribute("isyellow")+"','"+el.GetAttribute("isred")+"','"+el.GetAttribute("isoutdata")+"','"+
                                   el.GetAttribute("hostno")+"','"+el.GetAttribute("docno")+"','"+el.GetAttribute("frombatno")+"','"+el.GetAttribute("tobatno")+"',@isordoutqty)";

                        mySqlCommand.CommandText = sql;
                        // The parameter is added to the shared command and not cleared, which is
                        // harmless here because the command is committed right after this single
                        // statement.
                        mySqlCommand.Parameters.AddWithValue("@isordoutqty", TypeCheck.ToDouble(el.GetAttribute("isordoutqty")));
                        mySqlCommand.ExecuteNonQuery();

                        break;
                    case "2":   //update
                        // Rewrites every stored field except refno and createby, stamps lasteditdt
                        // with the server's getdate(), and matches on refno; if no header has that
                        // refno nothing changes and the method still returns "ok:".
                        sql = "update apdforthwithmesssageh set fromcustno=N'" + el.GetAttribute("fromcustno") + "',tocustno=N'" + el.GetAttribute("tocustno") + 
                               "',fromdate=N'" + fromdt + "',todate=N'" + todt + "',fromduedt=N'" + fromduedt + "',toduedt=N'" + toduedt + "',frompartno=N'" +
                               el.GetAttribute("frompartno") + "',topartno=N'" + el.GetAttribute("topartno") + "',remark=N'" + el.GetAttribute("remark") + "',lasteditby=N'" +
                               el.GetAttribute("lasteditby") + "',times=" + TypeCheck.ToDouble(el.GetAttribute("times")) + ",pagetime=" + TypeCheck.ToDouble(el.GetAttribute("pagetime")) + ",days=" + TypeCheck.ToDouble(el.GetAttribute("days")) +
                                 ",sortby = '" + el.GetAttribute("lsortby") + "',histday=" + TypeCheck.ToDouble(el.GetAttribute("histday")) +
                                 ",isgreen='" + el.GetAttribute("isgreen") + "',isblue='" + el.GetAttribute("isblue") + "',isyellow='" + el.GetAttribute("isyellow") + "',isred='" + el.GetAttribute("isred") + "',isoutdata='" + el.GetAttribute("isoutdata") +
                                 "',hostno='" + el.GetAttribute("hostno") + "',docno='" + el.GetAttribute("docno") + "',frombatno='" + el.GetAttribute("frombatno") + "',tobatno='" + el.GetAttribute("tobatno") + "',isordoutqty=@isordoutqty,lasteditdt=getdate() where refno='" +
                                 el.GetAttribute("refno") + "'";
                        mySqlCommand.CommandText = sql;
                        mySqlCommand.Parameters.AddWithValue("@isordoutqty", TypeCheck.ToDouble(el.GetAttribute("isordoutqty")));
                        mySqlCommand.ExecuteNonQuery();

                        break;
                    case "3":   //delete

                        // Removes the header first and then each detail table,
                        // apdforthwithmesssagei and i0 through i9, which are the same tables
                        // GetRpt clears before an import, so no detail rows outlive their header.
                        mySqlCommand.CommandText = "delete apdforthwithmesssageh where refno='" + el.GetAttribute("refno") + "'";
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei where refno='" + el.GetAttribute("refno") + "'";
                        mySqlCommand.ExecuteNonQuery();

                        mySqlCommand.CommandText = "delete apdforthwithmesssagei0 where refno='" + el.GetAttribute("refno") + "'";
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei1 where refno='" + el.GetAttribute("refno") + "'";
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei2 where refno='" + el.GetAttribute("refno") + "'";
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei3 where refno='" + el.GetAttribute("refno") + "'";
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei4 where refno='" + el.GetAttribute("refno") + "'";
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei5 where refno='" + el.GetAttribute("refno") + "'";
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei6 where refno='" + el.GetAttribute("refno") + "'";
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei7 where refno='" + el.GetAttribute("refno") + "'";
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei8 where refno='" + el.GetAttribute("refno") + "'";
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei9 where refno='" + el.GetAttribute("refno") + "'";
                        mySqlCommand.ExecuteNonQuery();

                        // Only the aimviewuserinfo rows tagged with this class's Funcno are
                        // removed for the refno.
                        mySqlCommand.CommandText = "delete aimviewuserinfo where refno='" + el.GetAttribute("refno") + "' and funcno='" + Funcno + "'";
                        mySqlCommand.ExecuteNonQuery();

                        break;
                }

                // Commits the work of whichever branch ran; nothing reaches the database for good
                // before this call.
                SqlHelper.SqlCommit(mySqlCommand);


                return "ok:" + refno;

            }
            catch (Exception e)
            {
                // Rolls back any statements already run in the switch, so a failure partway
                // through the delete cascade leaves every table as it was.
                SqlHelper.SqlRollback(mySqlCommand);
                return e.Message;
            }
        }

        /// <summary>
        /// Optionally refreshes the detail data for refno, then returns one page of
        /// apdforthwithmesssagei rows as XML with a trailing pageinfo element; pageno is zero-based
        /// and may be lowered to the last page that exists. Every failure returns a string starting
        /// with "error:", after a rollback.
        /// </summary>
        public static string GetRpt(string refno, string fromdate, string todate, string fromduedt, string toduedt, int pageno, int pagesize, string analysistype,string dbstr)
        {
            XmlDocument xmldoc = new XmlDocument();
            SqlDataAdapter mydap = null;
            System.Data.DataSet mDS;
            object myObj;

            double times = 0;
            DateTime maxTime;

            // One transaction-bound command serves every step, so the date update, the clearing of
            // detail tables, the imports and the stored procedure calls commit or roll back
            // together.
            SqlCommand mySqlCommand = SqlHelper.GetTranCommand1(dbstr);

            try
            {
                // Header settings that drive the rest: isoutdata picks stored procedure or file
                // import, times is a refresh interval in minutes, hostno and docno locate the
                // files, and sortby feeds the sort procedure. Later steps read Rows[0] unchecked,
                // so a refno with no header ends in the catch.
                mySqlCommand.CommandText = "select isoutdata,times,hostno,docno,sortby from apdforthwithmesssageh where refno=@refno";
                mySqlCommand.CommandType = System.Data.CommandType.Text;
                mySqlCommand.Parameters.AddWithValue("@refno", refno ?? "");
                mydap = new SqlDataAdapter(mySqlCommand);
                DataSet mydataset = new DataSet();
                mydap.Fill(mydataset);
                // The command is reused for every statement, so its parameters are cleared after
                // each one and the next statement starts with only the names it adds.
                mySqlCommand.Parameters.Clear();
                // Only analysistype "0" rebuilds data; any other value skips straight to the
                // paging steps and reports what is already stored.
                if (analysistype == "0")
                {

                    // The date range is stored as the strings passed in, null becoming empty;
                    // because it shares the transaction, every early error return below undoes
                    // this update too.
                    mySqlCommand.CommandText = "update apdforthwithmesssageh set fromdate=@fromdate,fromduedt=@fromduedt,todate=@todate,toduedt=@toduedt  where refno=@refno";
                    mySqlCommand.Parameters.AddWithValue("@fromdate", fromdate ?? "");
                    mySqlCommand.Parameters.AddWithValue("@fromduedt", fromduedt ?? "");
                    mySqlCommand.Parameters.AddWithValue("@todate", todate ?? "");
                    mySqlCommand.Parameters.AddWithValue("@toduedt", toduedt ?? "");
                    mySqlCommand.Parameters.AddWithValue("@refno", refno ?? "");
                    mySqlCommand.ExecuteNonQuery();
                    mySqlCommand.Parameters.Clear();

                    // isoutdata false means the detail rows come from aimprodsalesinfo_sp rather
                    // than from files; a null isoutdata makes Convert.ToBoolean throw and ends in
                    // the catch.
                    if (Convert.ToBoolean(mydataset.Tables[0].Rows[0]["isoutdata"]) == false)
                    {
                        mySqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
                        mySqlCommand.CommandText = "aimprodsalesinfo_sp";
                        // refno is sent as varchar(20), so the value is sized to that length.
                        mySqlCommand.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
                        mySqlCommand.ExecuteNonQuery();
                        // CommandType is switched back to Text and parameters cleared because the
                        // statements that follow are plain SQL.
                        mySqlCommand.CommandType = System.Data.CommandType.Text;
                        mySqlCommand.Parameters.Clear();
                    }
                    else
                    {
                        // Without a hostno there is no shared directory to read from, so the
                        // transaction is rolled back, undoing the date update, and an error string
                        // is returned.
                        if (mydataset.Tables[0].Rows.Count > 0 && mydataset.Tables[0].Rows[0]["hostno"].ToString() == "")
                        {
                            SqlHelper.SqlRollback(mySqlCommand);
                            return "error:請先選擇共享目錄!";
                        }

                        // Likewise, a missing docno leaves no file list to import, so it rolls
                        // back and returns.
                        if (mydataset.Tables[0].Rows.Count > 0 && mydataset.Tables[0].Rows[0]["docno"].ToString() == "")
                        {
                            SqlHelper.SqlRollback(mySqlCommand);
                            return "error:請先選擇數據文檔!";
                        }

                        // Resolves the directory number to a host name and a directory
                        // description, which later form the file path in that column order.
                        mySqlCommand.CommandText = "select hostname,directorydesc from aimdirsharedh where directoryno=@hostno";
                        mySqlCommand.CommandType = System.Data.CommandType.Text;
                        mySqlCommand.Parameters.AddWithValue("@hostno", mydataset.Tables[0].Rows[0]["hostno"].ToString());
                        mydap = new SqlDataAdapter(mySqlCommand);
                        DataSet mydataset1 = new DataSet();
                        mydap.Fill(mydataset1);
                        mySqlCommand.Parameters.Clear();

                        // An unknown hostno rolls back before any detail table is touched.
                        if (mydataset1.Tables[0].Rows.Count == 0)
                        {
                            SqlHelper.SqlRollback(mySqlCommand);
                            return "error:共享目錄信息不存在!";
                        }

                        // Lists the files of the document set; style decides which table a file
                        // feeds, and ordering by style puts the main sheets ahead of the others,
                        // though the two loops below do not depend on that order.
                        mySqlCommand.CommandText = "select b.style,b.filename,b.workbook from aimdatadocseth a inner join aimdatadocseti b on a.docno=b.docno where a.docno=@docno order by b.style";
                        mySqlCommand.CommandType = System.Data.CommandType.Text;
                        mySqlCommand.Parameters.AddWithValue("@docno", mydataset.Tables[0].Rows[0]["docno"].ToString());
                        mydap = new SqlDataAdapter(mySqlCommand);
                        DataSet mydataset2 = new DataSet();
                        mydap.Fill(mydataset2);
                        mySqlCommand.Parameters.Clear();

                        // A document set with no files would import nothing, so it is treated as
                        // an error and rolled back.
                        if (mydataset2.Tables[0].Rows.Count == 0)
                        {
                            SqlHelper.SqlRollback(mySqlCommand);
                            return "error:數據文檔信息不存在";
                        }

                        // @refno is added once and stays at index 0 for the whole import; the
                        // deletes below and every insert use it, and the per-row cleanup loops
                        // keep it by removing only from index 1 onward.
                        mySqlCommand.Parameters.AddWithValue("@refno", refno ?? "");

                        // Clears the previous import for this refno from the main table and from
                        // i0 through i9 before new rows go in, so repeated runs do not pile up
                        // rows.
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei where refno=@refno";
                        mySqlCommand.ExecuteNonQuery();

                        mySqlCommand.CommandText = "delete apdforthwithmesssagei0 where refno=@refno";
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei1 where refno=@refno";
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei2 where refno=@refno";
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei3 where refno=@refno";
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei4 where refno=@refno";
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei5 where refno=@refno";
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei6 where refno=@refno";
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei7 where refno=@refno";
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei8 where refno=@refno";
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandText = "delete apdforthwithmesssagei9 where refno=@refno";
                        mySqlCommand.ExecuteNonQuery();

                        // Builds the directory path from host name and description; Path.Combine
                        // then adds the file name, so host "srv", description "data" and file
                        // "a.xls" give \\srv/data\a.xls on Windows.
                        string fpath = @"\\" + mydataset1.Tables[0].Rows[0][0].ToString() + @"/" + mydataset1.Tables[0].Rows[0][1].ToString();
                        string fname = string.Empty;
                        // Maps each main row's seqno value from the spreadsheet to the GUID given
                        // to it in the database; the child passes look up this map to link their
                        // rows. Capacity 10 and load factor 0.5 only set initial sizing, and the
                        // table grows as needed.
                        Hashtable ht = new Hashtable(10, 0.50f);
                        DataTable dt = new DataTable();
                        // The first pass handles only style "0" files, the main rows, and it must
                        // complete before the second pass, because child rows are kept only when
                        // their oseqno is already in the map.
                        for (int i = 0; i < mydataset2.Tables[0].Rows.Count; i++)
                        {
                            if (mydataset2.Tables[0].Rows[i][0].ToString() == "0")
                            {
                                fname = Path.Combine(fpath, mydataset2.Tables[0].Rows[i][1].ToString());
                                // Reads the rows of the named file through ExcelHelper.Query,
                                // passing the workbook column as the second argument; the column
                                // names read below must exist in the returned table, or the row
                                // lookup throws and the whole import rolls back.
                                dt = ExcelHelper.Query(fname, mydataset2.Tables[0].Rows[i][2].ToString());
                                for (int j = 0; j < dt.Rows.Count; j++)
                                {
                                    // Each imported main row gets a new GUID as its database
                                    // seqno, independent of the seqno in the file.
                                    string cseqno = Guid.NewGuid().ToString();
                                    mySqlCommand.CommandText = "insert into apdforthwithmesssagei(refno,custno,odno,planno,batno,partno,ordqty,planqty,duedt,sttype,battype,pdtype,putype,iqctype,gttype,pqctype,oqctype,ottype,gptype,custname,partdesc,seqno) values (@refno,@custno,@odno,@planno,@batno,@partno,@ordqty,@planqty,@duedt,@sttype,@battype,@pdtype,@putype,@iqctype,@gttype,@pqctype,@oqctype,@ottype,@gptype,@custname,@partdesc,'" + cseqno + "')";
                                    mySqlCommand.Parameters.AddWithValue("@custno", dt.Rows[j]["custno"].ToString());
                                    mySqlCommand.Parameters.AddWithValue("@odno", dt.Rows[j]["odno"].ToString());
                                    mySqlCommand.Parameters.AddWithValue("@planno", dt.Rows[j]["planno"].ToString());
                                    mySqlCommand.Parameters.AddWithValue("@batno", dt.Rows[j]["batno"].ToString());
                                    mySqlCommand.Parameters.AddWithValue("@partno", dt.Rows[j]["partno"].ToString());
                                    mySqlCommand.Parameters.AddWithValue("@ordqty", TypeCheck.ToDouble(dt.Rows[j]["ordqty"]));
                                    mySqlCommand.Parameters.AddWithValue("@planqty", TypeCheck.ToDouble(dt.Rows[j]["planqty"]));
                                    // duedt is required: an empty cell arrives as DBNull,
                                    // Convert.ToDateTime then throws, and the whole import is
                                    // rolled back; valid dates are sent as yyyy-MM-dd text.
                                    mySqlCommand.Parameters.AddWithValue("@duedt", Convert.ToDateTime(dt.Rows[j]["duedt"]).ToString("yyyy-MM-dd"));
                                    mySqlCommand.Parameters.AddWithValue("@sttype", TypeCheck.ToDouble(dt.Rows[j]["sttype"]));
                                    mySqlCommand.Parameters.AddWithValue("@battype", TypeCheck.ToDouble(dt.Rows[j]["battype"]));
                                    mySqlCommand.Parameters.AddWithValue("@pdtype", TypeCheck.ToDouble(dt.Rows[j]["pdtype"]));
                                    mySqlCommand.Parameters.AddWithValue("@putype", TypeCheck.ToDouble(dt.Rows[j]["putype"]));
                                    mySqlCommand.Parameters.AddWithValue("@iqctype", TypeCheck.ToDouble(dt.Rows[j]["iqctype"]));
                                    mySqlCommand.Parameters.AddWithValue("@gttype", TypeCheck.ToDouble(dt.Rows[j]["gttype"]));
                                    mySqlCommand.Parameters.AddWithValue("@pqctype", TypeCheck.ToDouble(dt.Rows[j]["pqctype"]));
                                    mySqlCommand.Parameters.AddWithValue("@oqctype", TypeCheck.ToDouble(dt.Rows[j]["oqctype"]));
                                    mySqlCommand.Parameters.AddWithValue("@ottype", TypeCheck.ToDouble(dt.Rows[j]["ottype"]));
                                    mySqlCommand.Parameters.AddWithValue("@gptype", TypeCheck.ToDouble(dt.Rows[j]["gptype"]));
                                    mySqlCommand.Parameters.AddWithValue("@custname", dt.Rows[j]["custname"].ToString());
                                    mySqlCommand.Parameters.AddWithValue("@partdesc", dt.Rows[j]["partdesc"].ToString());
                                    mySqlCommand.ExecuteNonQuery();
                                    while (mySqlCommand.Parameters.Count > 1)   // the row's values go, @refno stays
                                        mySqlCommand.Parameters.RemoveAt(1);
                                    // Hashtable.Add throws on a repeated key, so two main rows
                                    // with the same seqno abort the import. Keys are the raw cell
                                    // objects compared with Equals, so a child's oseqno matches
                                    // only if it has the same type as the seqno, a boxed 3.0 not
                                    // equalling the string "3".
                                    ht.Add(dt.Rows[j]["seqno"], cseqno);
                                }
                            }
                        }

                      

                        // The second pass sends styles "1" to "10" to tables i0 to i9, style n
                        // going to table i(n-1); style "0" and any other value match no case and
                        // are skipped here.
                        for (int i = 0; i < mydataset2.Tables[0].Rows.Count; i++)
                        {
                            string fstyle = mydataset2.Tables[0].Rows[i][0].ToString();
                            switch (fstyle)
                            {
                                // Style "1" fills apdforthwithmesssagei0 with stock quantities per
                                // batch and part.
                                case "1":
                                    fname = Path.Combine(fpath, mydataset2.Tables[0].Rows[i][1].ToString());
                                    dt = ExcelHelper.Query(fname, mydataset2.Tables[0].Rows[i][2].ToString());
                                    for (int j = 0; j < dt.Rows.Count; j++)
                                    {
                                        // Child rows whose oseqno was not among the imported main
                                        // rows are skipped without any error.
                                        if (ht.ContainsKey(dt.Rows[j]["oseqno"]))
                                        {
                                            // The GUID mapped from the row's oseqno, passed
                                            // through TypeCheck.ChkSeqno, is written into oseqno
                                            // and ties this row to its apdforthwithmesssagei row.
                                            mySqlCommand.CommandText = "insert into apdforthwithmesssagei0(refno,batno,partno,partdesc,sizes,goodqty,onpuqty,onpdqty,ordoutqty,enetqty,oseqno) values (@refno,@batno,@partno,@partdesc,@sizes,@goodqty,@onpuqty,@onpdqty,@ordoutqty,@enetqty,'" + TypeCheck.ChkSeqno(ht[dt.Rows[j]["oseqno"]].ToString()) + "')";
                                            mySqlCommand.Parameters.AddWithValue("@batno", dt.Rows[j]["batno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@partno", dt.Rows[j]["partno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@partdesc", dt.Rows[j]["partdesc"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@sizes", dt.Rows[j]["sizes"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@goodqty", TypeCheck.ToDouble(dt.Rows[j]["goodqty"]));
                                            mySqlCommand.Parameters.AddWithValue("@onpuqty", TypeCheck.ToDouble(dt.Rows[j]["onpuqty"]));
                                            mySqlCommand.Parameters.AddWithValue("@onpdqty", TypeCheck.ToDouble(dt.Rows[j]["onpdqty"]));
                                            mySqlCommand.Parameters.AddWithValue("@ordoutqty", TypeCheck.ToDouble(dt.Rows[j]["ordoutqty"]));
                                            mySqlCommand.Parameters.AddWithValue("@enetqty", TypeCheck.ToDouble(dt.Rows[j]["enetqty"]));
                                            mySqlCommand.ExecuteNonQuery();
                                            while (mySqlCommand.Parameters.Count > 1)   // the row's values go, @refno stays
                                                mySqlCommand.Parameters.RemoveAt(1);
                                        }
                                    }
                                    break;
                                // Style "2" fills apdforthwithmesssagei1; both pidate and oddate
                                // are required dates, and an empty one throws and rolls back the
                                // import.
                                case "2":
                                    fname = Path.Combine(fpath, mydataset2.Tables[0].Rows[i][1].ToString());
                                    dt = ExcelHelper.Query(fname, mydataset2.Tables[0].Rows[i][2].ToString());
                                    for (int j = 0; j < dt.Rows.Count; j++)
                                    {
                                        if (ht.ContainsKey(dt.Rows[j]["oseqno"]))
                                        {
                                            mySqlCommand.CommandText = "insert into apdforthwithmesssagei1(refno,batno,vendno,vendname,partno,partdesc,ppartno,ppartdesc,qty,pidate,oddate,nosendqty,oseqno) values (@refno,@batno,@vendno,@vendname,@partno,@partdesc,@ppartno,@ppartdesc,@qty,@pidate,@oddate,@nosendqty,'" + TypeCheck.ChkSeqno(ht[dt.Rows[j]["oseqno"]].ToString()) + "')";
                                            mySqlCommand.Parameters.AddWithValue("@batno", dt.Rows[j]["batno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@vendno", dt.Rows[j]["vendno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@vendname", dt.Rows[j]["vendname"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@partno", dt.Rows[j]["partno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@partdesc", dt.Rows[j]["partdesc"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@ppartno", dt.Rows[j]["ppartno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@ppartdesc", dt.Rows[j]["ppartdesc"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@qty", TypeCheck.ToDouble(dt.Rows[j]["qty"]));
                                            mySqlCommand.Parameters.AddWithValue("@pidate", Convert.ToDateTime(dt.Rows[j]["pidate"]).ToString("yyyy-MM-dd"));
                                            mySqlCommand.Parameters.AddWithValue("@oddate", Convert.ToDateTime(dt.Rows[j]["oddate"]).ToString("yyyy-MM-dd"));
                                            mySqlCommand.Parameters.AddWithValue("@nosendqty", TypeCheck.ToDouble(dt.Rows[j]["nosendqty"]));
                                            mySqlCommand.ExecuteNonQuery();
                                            while (mySqlCommand.Parameters.Count > 1)   // the row's values go, @refno stays
                                                mySqlCommand.Parameters.RemoveAt(1);
                                        }
                                    }
                                    break;
                                // Style "3" fills apdforthwithmesssagei2, with pddate in the place
                                // that style "2" uses for oddate; pidate and pddate are both
                                // required.
                                case "3":
                                    fname = Path.Combine(fpath, mydataset2.Tables[0].Rows[i][1].ToString());
                                    dt = ExcelHelper.Query(fname, mydataset2.Tables[0].Rows[i][2].ToString());
                                    for (int j = 0; j < dt.Rows.Count; j++)
                                    {
                                        if (ht.ContainsKey(dt.Rows[j]["oseqno"]))
                                        {
                                            mySqlCommand.CommandText = "insert into apdforthwithmesssagei2(refno,batno,vendno,vendname,partno,partdesc,ppartno,ppartdesc,qty,pidate,pddate,nosendqty,oseqno) values (@refno,@batno,@vendno,@vendname,@partno,@partdesc,@ppartno,@ppartdesc,@qty,@pidate,@pddate,@nosendqty,'" + TypeCheck.ChkSeqno(ht[dt.Rows[j]["oseqno"]].ToString()) + "')";
                                            mySqlCommand.Parameters.AddWithValue("@batno", dt.Rows[j]["batno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@vendno", dt.Rows[j]["vendno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@vendname", dt.Rows[j]["vendname"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@partno", dt.Rows[j]["partno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@partdesc", dt.Rows[j]["partdesc"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@ppartno", dt.Rows[j]["ppartno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@ppartdesc", dt.Rows[j]["ppartdesc"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@qty", TypeCheck.ToDouble(dt.Rows[j]["qty"]));
                                            mySqlCommand.Parameters.AddWithValue("@pidate", Convert.ToDateTime(dt.Rows[j]["pidate"]).ToString("yyyy-MM-dd"));
                                            mySqlCommand.Parameters.AddWithValue("@pddate", Convert.ToDateTime(dt.Rows[j]["pddate"]).ToString("yyyy-MM-dd"));
                                            mySqlCommand.Parameters.AddWithValue("@nosendqty", TypeCheck.ToDouble(dt.Rows[j]["nosendqty"]));
                                            mySqlCommand.ExecuteNonQuery();
                                            while (mySqlCommand.Parameters.Count > 1)   // the row's values go, @refno stays
                                                mySqlCommand.Parameters.RemoveAt(1);
                                        }
                                    }
                                    break;
                                // Style "4" fills apdforthwithmesssagei3; pudate is required,
                                // while an empty indate is stored as NULL.
                                case "4":
                                    fname = Path.Combine(fpath, mydataset2.Tables[0].Rows[i][1].ToString());
                                    dt = ExcelHelper.Query(fname, mydataset2.Tables[0].Rows[i][2].ToString());
                                    for (int j = 0; j < dt.Rows.Count; j++)
                                    {
                                        if (ht.ContainsKey(dt.Rows[j]["oseqno"]))
                                        {
                                            mySqlCommand.CommandText = "insert into apdforthwithmesssagei3(refno,partno,partdesc,sizes,qty,vendno,vendname,batno,nosendqty,indate,pudate,oseqno) values (@refno,@partno,@partdesc,@sizes,@qty,@vendno,@vendname,@batno,@nosendqty,@indate,@pudate,'" + TypeCheck.ChkSeqno(ht[dt.Rows[j]["oseqno"]].ToString()) + "')";
                                            mySqlCommand.Parameters.AddWithValue("@partno", dt.Rows[j]["partno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@partdesc", dt.Rows[j]["partdesc"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@sizes", dt.Rows[j]["sizes"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@qty", TypeCheck.ToDouble(dt.Rows[j]["qty"]));
                                            mySqlCommand.Parameters.AddWithValue("@vendno", dt.Rows[j]["vendno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@vendname", dt.Rows[j]["vendname"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@batno", dt.Rows[j]["batno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@nosendqty", TypeCheck.ToDouble(dt.Rows[j]["nosendqty"]));
                                            // Only indate may be empty here: DBNull passes through
                                            // as a database NULL instead of going through
                                            // Convert.ToDateTime, which would throw.
                                            mySqlCommand.Parameters.AddWithValue("@indate", dt.Rows[j]["indate"] == DBNull.Value ? (object)DBNull.Value : Convert.ToDateTime(dt.Rows[j]["indate"]).ToString("yyyy-MM-dd"));
                                            mySqlCommand.Parameters.AddWithValue("@pudate", Convert.ToDateTime(dt.Rows[j]["pudate"]).ToString("yyyy-MM-dd"));
                                            mySqlCommand.ExecuteNonQuery();
                                            while (mySqlCommand.Parameters.Count > 1)   // the row's values go, @refno stays
                                                mySqlCommand.Parameters.RemoveAt(1);
                                        }
                                    }
                                    break;
                                // Style "5" fills apdforthwithmesssagei4 with inqty and bkqty per
                                // batch, vendor and part.
                                case "5":
                                    fname = Path.Combine(fpath, mydataset2.Tables[0].Rows[i][1].ToString());
                                    dt = ExcelHelper.Query(fname, mydataset2.Tables[0].Rows[i][2].ToString());
                                    for (int j = 0; j < dt.Rows.Count; j++)
                                    {
                                        if (ht.ContainsKey(dt.Rows[j]["oseqno"]))
                                        {
                                            mySqlCommand.CommandText = "insert into apdforthwithmesssagei4(refno,batno,vendno,vendname,partno,partdesc,sizes,inqty,bkqty,oseqno) values (@refno,@batno,@vendno,@vendname,@partno,@partdesc,@sizes,@inqty,@bkqty,'" + TypeCheck.ChkSeqno(ht[dt.Rows[j]["oseqno"]].ToString()) + "')";
                                            mySqlCommand.Parameters.AddWithValue("@batno", dt.Rows[j]["batno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@vendno", dt.Rows[j]["vendno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@vendname", dt.Rows[j]["vendname"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@partno", dt.Rows[j]["partno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@partdesc", dt.Rows[j]["partdesc"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@sizes", dt.Rows[j]["sizes"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@inqty", TypeCheck.ToDouble(dt.Rows[j]["inqty"]));
                                            mySqlCommand.Parameters.AddWithValue("@bkqty", TypeCheck.ToDouble(dt.Rows[j]["bkqty"]));
                                            mySqlCommand.ExecuteNonQuery();
                                            while (mySqlCommand.Parameters.Count > 1)   // the row's values go, @refno stays
                                                mySqlCommand.Parameters.RemoveAt(1);
                                        }
                                    }
                                    break;
                                // Style "6" fills apdforthwithmesssagei5 with reqqty and recqty
                                // per batch, vendor and part.
                                case "6":
                                    fname = Path.Combine(fpath, mydataset2.Tables[0].Rows[i][1].ToString());
                                    dt = ExcelHelper.Query(fname, mydataset2.Tables[0].Rows[i][2].ToString());
                                    for (int j = 0; j < dt.Rows.Count; j++)
                                    {
                                        if (ht.ContainsKey(dt.Rows[j]["oseqno"]))
                                        {
                                            mySqlCommand.CommandText = "insert into apdforthwithmesssagei5(refno,batno,vendno,vendname,partno,partdesc,sizes,reqqty,recqty,oseqno) values (@refno,@batno,@vendno,@vendname,@partno,@partdesc,@sizes,@reqqty,@recqty,'" + TypeCheck.ChkSeqno(ht[dt.Rows[j]["oseqno"]].ToString()) + "')";
                                            mySqlCommand.Parameters.AddWithValue("@batno", dt.Rows[j]["batno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@vendno", dt.Rows[j]["vendno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@vendname", dt.Rows[j]["vendname"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@partno", dt.Rows[j]["partno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@partdesc", dt.Rows[j]["partdesc"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@sizes", dt.Rows[j]["sizes"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@reqqty", TypeCheck.ToDouble(dt.Rows[j]["reqqty"]));
                                            mySqlCommand.Parameters.AddWithValue("@recqty", TypeCheck.ToDouble(dt.Rows[j]["recqty"]));
                                            mySqlCommand.ExecuteNonQuery();
                                            while (mySqlCommand.Parameters.Count > 1)   // the row's values go, @refno stays
                                                mySqlCommand.Parameters.RemoveAt(1);
                                        }
                                    }
                                    break;
                                // Style "7" fills apdforthwithmesssagei6 with piqty and pibkqty,
                                // carrying both part and ppart codes.
                                case "7":
                                    fname = Path.Combine(fpath, mydataset2.Tables[0].Rows[i][1].ToString());
                                    dt = ExcelHelper.Query(fname, mydataset2.Tables[0].Rows[i][2].ToString());
                                    for (int j = 0; j < dt.Rows.Count; j++)
                                    {
                                        if (ht.ContainsKey(dt.Rows[j]["oseqno"]))
                                        {
                                            mySqlCommand.CommandText = "insert into apdforthwithmesssagei6(refno,batno,vendno,vendname,partno,partdesc,ppartno,ppartdesc,piqty,pibkqty,oseqno) values (@refno,@batno,@vendno,@vendname,@partno,@partdesc,@ppartno,@ppartdesc,@piqty,@pibkqty,'" + TypeCheck.ChkSeqno(ht[dt.Rows[j]["oseqno"]].ToString()) + "')";
                                            mySqlCommand.Parameters.AddWithValue("@batno", dt.Rows[j]["batno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@vendno", dt.Rows[j]["vendno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@vendname", dt.Rows[j]["vendname"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@partno", dt.Rows[j]["partno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@partdesc", dt.Rows[j]["partdesc"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@ppartno", dt.Rows[j]["ppartno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@ppartdesc", dt.Rows[j]["ppartdesc"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@piqty", TypeCheck.ToDouble(dt.Rows[j]["piqty"]));
                                            mySqlCommand.Parameters.AddWithValue("@pibkqty", TypeCheck.ToDouble(dt.Rows[j]["pibkqty"]));
                                            mySqlCommand.ExecuteNonQuery();
                                            while (mySqlCommand.Parameters.Count > 1)   // the row's values go, @refno stays
                                                mySqlCommand.Parameters.RemoveAt(1);
                                        }
                                    }
                                    break;
                                // Style "8" fills apdforthwithmesssagei7 with badqty and qty per
                                // customer, batch and part.
                                case "8":
                                    fname = Path.Combine(fpath, mydataset2.Tables[0].Rows[i][1].ToString());
                                    dt = ExcelHelper.Query(fname, mydataset2.Tables[0].Rows[i][2].ToString());
                                    for (int j = 0; j < dt.Rows.Count; j++)
                                    {
                                        if (ht.ContainsKey(dt.Rows[j]["oseqno"]))
                                        {
                                            mySqlCommand.CommandText = "insert into apdforthwithmesssagei7(refno,batno,custno,custnoname,partno,partdesc,sizes,badqty,qty,oseqno) values (@refno,@batno,@custno,@custnoname,@partno,@partdesc,@sizes,@badqty,@qty,'" + TypeCheck.ChkSeqno(ht[dt.Rows[j]["oseqno"]].ToString()) + "')";
                                            mySqlCommand.Parameters.AddWithValue("@batno", dt.Rows[j]["batno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@custno", dt.Rows[j]["custno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@custnoname", dt.Rows[j]["custnoname"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@partno", dt.Rows[j]["partno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@partdesc", dt.Rows[j]["partdesc"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@sizes", dt.Rows[j]["sizes"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@badqty", TypeCheck.ToDouble(dt.Rows[j]["badqty"]));
                                            mySqlCommand.Parameters.AddWithValue("@qty", TypeCheck.ToDouble(dt.Rows[j]["qty"]));
                                            mySqlCommand.ExecuteNonQuery();
                                            while (mySqlCommand.Parameters.Count > 1)   // the row's values go, @refno stays
                                                mySqlCommand.Parameters.RemoveAt(1);
                                        }
                                    }
                                    break;
                                // Style "9" fills apdforthwithmesssagei8; odduedt is required,
                                // while an empty otdate is stored as NULL.
                                case "9":
                                    fname = Path.Combine(fpath, mydataset2.Tables[0].Rows[i][1].ToString());
                                    dt = ExcelHelper.Query(fname, mydataset2.Tables[0].Rows[i][2].ToString());
                                    for (int j = 0; j < dt.Rows.Count; j++)
                                    {
                                        if (ht.ContainsKey(dt.Rows[j]["oseqno"]))
                                        {
                                            mySqlCommand.CommandText = "insert into apdforthwithmesssagei8(refno,custno,custnoname,batno,partno,partdesc,sizes,qty,otdate,odduedt,nosendqty,odno,oseqno) values (@refno,@custno,@custnoname,@batno,@partno,@partdesc,@sizes,@qty,@otdate,@odduedt,@nosendqty,@odno,'" + TypeCheck.ChkSeqno(ht[dt.Rows[j]["oseqno"]].ToString()) + "')";
                                            mySqlCommand.Parameters.AddWithValue("@custno", dt.Rows[j]["custno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@custnoname", dt.Rows[j]["custnoname"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@batno", dt.Rows[j]["batno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@partno", dt.Rows[j]["partno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@partdesc", dt.Rows[j]["partdesc"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@sizes", dt.Rows[j]["sizes"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@qty", TypeCheck.ToDouble(dt.Rows[j]["qty"]));
                                            mySqlCommand.Parameters.AddWithValue("@otdate", dt.Rows[j]["otdate"] == DBNull.Value ? (object)DBNull.Value : Convert.ToDateTime(dt.Rows[j]["otdate"]).ToString("yyyy-MM-dd"));
                                            mySqlCommand.Parameters.AddWithValue("@odduedt", Convert.ToDateTime(dt.Rows[j]["odduedt"]).ToString("yyyy-MM-dd"));
                                            mySqlCommand.Parameters.AddWithValue("@nosendqty", TypeCheck.ToDouble(dt.Rows[j]["nosendqty"]));
                                            mySqlCommand.Parameters.AddWithValue("@odno", dt.Rows[j]["odno"].ToString());
                                            mySqlCommand.ExecuteNonQuery();
                                            while (mySqlCommand.Parameters.Count > 1)   // the row's values go, @refno stays
                                                mySqlCommand.Parameters.RemoveAt(1);
                                        }
                                    }
                                    break;
                                // Style "10" fills apdforthwithmesssagei9; recdate is required,
                                // while an empty gatherdate is stored as NULL.
                                case "10":
                                    fname = Path.Combine(fpath, mydataset2.Tables[0].Rows[i][1].ToString());
                                    dt = ExcelHelper.Query(fname, mydataset2.Tables[0].Rows[i][2].ToString());
                                    for (int j = 0; j < dt.Rows.Count; j++)
                                    {
                                        if (ht.ContainsKey(dt.Rows[j]["oseqno"]))
                                        {
                                            mySqlCommand.CommandText = "insert into apdforthwithmesssagei9(refno,odno,partno,requm,finum,recdate,gatherdate,oseqno) values (@refno,@odno,@partno,@requm,@finum,@recdate,@gatherdate,'" + TypeCheck.ChkSeqno(ht[dt.Rows[j]["oseqno"]].ToString()) + "')";
                                            mySqlCommand.Parameters.AddWithValue("@odno", dt.Rows[j]["odno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@partno", dt.Rows[j]["partno"].ToString());
                                            mySqlCommand.Parameters.AddWithValue("@requm", TypeCheck.ToDouble(dt.Rows[j]["requm"]));
                                            mySqlCommand.Parameters.AddWithValue("@finum", TypeCheck.ToDouble(dt.Rows[j]["finum"]));
                                            mySqlCommand.Parameters.AddWithValue("@recdate", Convert.ToDateTime(dt.Rows[j]["recdate"]).ToString("yyyy-MM-dd"));
                                            mySqlCommand.Parameters.AddWithValue("@gatherdate", dt.Rows[j]["gatherdate"] == DBNull.Value ? (object)DBNull.Value : Convert.ToDateTime(dt.Rows[j]["gatherdate"]).ToString("yyyy-MM-dd"));
                                            mySqlCommand.ExecuteNonQuery();
                                            while (mySqlCommand.Parameters.Count > 1)   // the row's values go, @refno stays
                                                mySqlCommand.Parameters.RemoveAt(1);
                                        }
                                    }
                                    break;
                            }
                        }

                        // Clearing drops the @refno kept through the import so the procedure
                        // receives only the two typed parameters added below.
                        mySqlCommand.Parameters.Clear();
                        mySqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
                        mySqlCommand.CommandText = "aimprodsalesort_sp";
                        mySqlCommand.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
                        // sortby from the header is sent as smallint; a NULL or a value outside
                        // the Int16 range makes Convert.ToInt16 throw, and the whole import is
                        // rolled back.
                        mySqlCommand.Parameters.Add("@sortby", SqlDbType.SmallInt).Value = Convert.ToInt16(mydataset.Tables[0].Rows[0]["sortby"]);
                        mySqlCommand.ExecuteNonQuery();
                        mySqlCommand.CommandType = System.Data.CommandType.Text;
                        mySqlCommand.Parameters.Clear();
                    }
                }
                
                // Runs for every analysistype, so times is read from the header even when no
                // rebuild took place.
                times = TypeCheck.ToDouble(mydataset.Tables[0].Rows[0]["times"]);

                // Finds the newest and oldest createdt in the requested page; the window is sortno
                // above pageno*pagesize up to (pageno+1)*pagesize, so pageno 2 with pagesize 20
                // covers sortno 41 to 60.
                mySqlCommand.CommandText = "select maxdt=max(createdt),mindt=min(createdt) from  apdforthwithmesssagei where refno=@refno and sortno>" + pageno * pagesize + " and sortno<=" + (pageno + 1) * pagesize;
                mySqlCommand.CommandType = System.Data.CommandType.Text;
                mySqlCommand.Parameters.AddWithValue("@refno", refno ?? "");
                mydap = new SqlDataAdapter(mySqlCommand);
                mDS = new System.Data.DataSet();
                mydap.Fill(mDS);
                mySqlCommand.Parameters.Clear();
                // An empty page window gives a NULL maxdt, and then no refresh happens here; the
                // clamping loop below handles a page past the end.
                if (mDS.Tables[0].Rows.Count > 0 && !Convert.IsDBNull(mDS.Tables[0].Rows[0]["maxdt"]))
                {
                    maxTime = Convert.ToDateTime(mDS.Tables[0].Rows[0]["maxdt"]);
                    // The page is refreshed when its newest row is at least times minutes old, or
                    // when its oldest createdt falls in year 1900; with times 30 and a newest row
                    // 45 minutes old, the condition holds.
                    if (maxTime.AddMinutes(times) <= DateTime.Now || Convert.ToDateTime(mDS.Tables[0].Rows[0]["mindt"]).Year == 1900)
                    {
                        // The refresh procedure runs here only for data that is not file-imported;
                        // imported pages are returned as stored.
                        if (Convert.ToBoolean(mydataset.Tables[0].Rows[0]["isoutdata"]) == false)
                        {
                            mySqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
                            mySqlCommand.CommandText = "aimprodsalesanalysis_sp";
                            mySqlCommand.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
                            mySqlCommand.Parameters.Add("@pageno", SqlDbType.Int).Value = pageno;
                            mySqlCommand.Parameters.Add("@pagesize", SqlDbType.Int).Value = pagesize;

                            mySqlCommand.ExecuteNonQuery();
                            mySqlCommand.CommandType = System.Data.CommandType.Text;
                            mySqlCommand.Parameters.Clear();
                        }
                    }
                }

                // The total row count decides the last valid page and is also reported as
                // recordcount.
                mySqlCommand.CommandText = "select count(*) from apdforthwithmesssagei where refno=@refno";
                mySqlCommand.Parameters.AddWithValue("@refno", refno ?? "");
                myObj = mySqlCommand.ExecuteScalar();
                mySqlCommand.Parameters.Clear();

                // While pageno is past the last page, it is lowered to the last page index and
                // that page is refreshed; with 45 rows and pagesize 20 there are (44/20)+1 = 3
                // pages, so pageno 5 becomes 2. With 0 rows, -1/20 truncates to 0, pageno becomes
                // 0 and the loop stops; a pagesize of 0 throws and returns "error:".
                while (pageno >= ((Convert.ToInt32(myObj) - 1) / pagesize + 1))
                {
                    pageno = (Convert.ToInt32(myObj) - 1) / pagesize;
                    // Unlike the refresh above, this call does not check isoutdata, so it also
                    // runs for file-imported data.
                    mySqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    mySqlCommand.CommandText = "aimprodsalesanalysis_sp";
                    mySqlCommand.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
                    mySqlCommand.Parameters.Add("@pageno", SqlDbType.Int).Value = pageno;
                    mySqlCommand.Parameters.Add("@pagesize", SqlDbType.Int).Value = pagesize;
                    mySqlCommand.ExecuteNonQuery();
                    mySqlCommand.CommandType = System.Data.CommandType.Text;
                    mySqlCommand.Parameters.Clear();

                    // Counting again after the procedure lets the loop settle on a page index that
                    // fits the current row count.
                    mySqlCommand.CommandText = "select count(*) from apdforthwithmesssagei where refno=@refno";
                    mySqlCommand.Parameters.AddWithValue("@refno", refno ?? "");
                    myObj = mySqlCommand.ExecuteScalar();
                    mySqlCommand.Parameters.Clear();
                }

                // Reads the rows of the possibly lowered page in sortno order; pageno and pagesize
                // are ints, so they are inlined as numbers.
                mySqlCommand.CommandText = "select a.* from apdforthwithmesssagei a where a.refno=@refno and sortno>" + pageno * pagesize + " and sortno<=" + (pageno + 1) * pagesize + " order by sortno";
                mySqlCommand.CommandType = System.Data.CommandType.Text;
                mySqlCommand.Parameters.AddWithValue("@refno", refno ?? "");
                mydap = new SqlDataAdapter(mySqlCommand);
                mDS = new System.Data.DataSet();
                mydap.Fill(mDS);
                mySqlCommand.Parameters.Clear();

              
                // The row XML becomes the document, and pageinfo is appended to its root so the
                // caller learns the page actually returned and the total row count.
                xmldoc = ConvertXml.NodesToAttributes(mDS);

                XmlElement chdEl = xmldoc.CreateElement("pageinfo");
                chdEl.SetAttribute("pageno", Convert.ToString(pageno));
                chdEl.SetAttribute("recordcount", Convert.ToString(myObj));
                xmldoc.DocumentElement.AppendChild(chdEl);

                // Commits the date update, any import and every procedure run, which until now
                // were held in one transaction.
                SqlHelper.SqlCommit(mySqlCommand);

                mDS.Dispose();

                return xmldoc.InnerXml;

            }
            catch (Exception e)
            {
                // Undoes everything done in this call, including the header date update and the
                // clearing of detail tables, before returning the message with an "error:" prefix.
                SqlHelper.SqlRollback(mySqlCommand);
                return "error:" + e.Message;
            }

        }

        /// <summary>
        /// Returns the user list for refno as XML, built by ConvertXml.AddChildNodes from a header
        /// dataset and a detail dataset; any failure returns the bare string "error".
        /// </summary>
        public static string GetUser(string refno,string DBStr)
        {
            XmlDocument xmldoc = new XmlDocument();
            try
            {
                string strSQL;
                System.Data.DataSet tmpDS;
                System.Data.DataSet tmpDS1;

                strSQL = "select top 1 refno from apdforthwithuser where refno=@refno";

                // The header query returns at most one row, just the refno, and is empty when the
                // refno has no users yet.
                tmpDS = SqlHelper.ExecuteDataset(DBStr, System.Data.CommandType.Text, strSQL, new SqlParameter("@refno", refno ?? ""));

                // The left join keeps user rows whose userno has no asyuser entry; their username
                // is then NULL.
                strSQL = "select a.*,b.lname as username from apdforthwithuser a left outer join asyuser b on a.userno=b.userno  where refno=@refno";

                tmpDS1 = SqlHelper.ExecuteDataset(DBStr, System.Data.CommandType.Text, strSQL, new SqlParameter("@refno", refno ?? ""));

                xmldoc = ConvertXml.AddChildNodes(tmpDS, tmpDS1);

                tmpDS.Dispose();
                tmpDS1.Dispose();

                return xmldoc.InnerXml;
            }
            catch
            {
                return "error";
            }


        }

        /// <summary>
        /// Replaces the whole user list of one refno: it deletes every existing row and reinserts
        /// the nested rows unless the header's editmode is "3". Returns "ok:" plus refno, or "10"
        /// after a rollback.
        /// </summary>
        public static string SaveUser(XmlDocument lDom, string DBStr)
        {
            XmlElement el;

            string refno = "";

            // Quote doubling runs before the try and before the transaction opens, so a failure in
            // LoadXml reaches the caller as an exception instead of the "10" return.
            StringBuilder tmpSB = new StringBuilder(lDom.InnerXml);
            tmpSB = tmpSB.Replace("'", "''");
            lDom.LoadXml(tmpSB.ToString());

            SqlCommand mySqlCommand = SqlHelper.GetTranCommand1(DBStr);

            try
            {
                mySqlCommand.CommandType = System.Data.CommandType.Text;

                XmlNamespaceManager mgr = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);

                //find the form node
                el = (XmlElement)lDom.SelectSingleNode("//z:row", mgr);


                // The first z:row in document order is the outer header row, and its refno applies
                // to every nested row.
                refno = el.GetAttribute("refno");

                // Deleting first and then reinserting makes the save a full replacement, so rows
                // missing from the document disappear; with editmode "3" only this delete runs.
                mySqlCommand.CommandText = "delete apdforthwithuser where refno='" + refno + "'";
                mySqlCommand.ExecuteNonQuery();


                XmlNodeList nlst;
                // Only z:row elements nested inside a z:row are user rows; the header itself is
                // not selected.
                nlst = lDom.SelectNodes("//z:row/z:row", mgr);

                //only save non-deleted detials, coz insert/edit use the save method, so no
                //need to save insert/edit only
                if (el.GetAttribute("editmode") != "3")
                {
                    // Each nested row becomes one apdforthwithuser row with its sortno, userno and
                    // lasteditby, with refno taken from the header rather than from the child.
                    for (int i = 0; i < nlst.Count; i++)
                    {
                        el = (XmlElement)nlst[i];

                        mySqlCommand.CommandText = "insert apdforthwithuser(refno,sortno,userno,display,lasteditby)values( '" + refno + 
                            "',N'" +el.GetAttribute("sortno") +
                            "',N'" + el.GetAttribute("userno") + "',@display,N'" +
                                         el.GetAttribute("lasteditby") + "')";
                        mySqlCommand.Parameters.AddWithValue("@display", TypeCheck.ToDouble(el.GetAttribute("display")));
                        mySqlCommand.ExecuteNonQuery();
                        // Clearing after each insert stops the @display parameter from being added
                        // again on the next iteration.
                        mySqlCommand.Parameters.Clear();

                    }
                }

                // Commits the delete together with all inserts, so readers never see a refno with
                // its list only half rewritten.
                SqlHelper.SqlCommit(mySqlCommand);

                return "ok:" + refno;
            }
            catch (Exception)
            {
                SqlHelper.SqlRollback(mySqlCommand);
                // The rollback restores the old list; the caller gets the fixed code "10" and no
                // exception detail.
                return "10";
            }

        }

        /// <summary>
        /// Answers whether userno may see refno: "one" when allowed, "none" when not, "error" on
        /// failure. The command is ended in finally on every path, including the early return.
        /// </summary>
        public static string CheckUser(string refno,string userno,string DBStr)
        {
//Instance the sqlHelper object
            SqlCommand myCommand = SqlHelper.GetCommand1(DBStr);

            try
            {
                // The supervisor check ignores case and surrounding spaces and returns before any
                // query runs; a null userno throws here and returns "error".
                if (userno.Trim().ToLower() == "supervisor")
                {
                    return "one";
                }
                else
                {
                    // Only rows with display=1 count, so a listed user whose display is anything
                    // else gets "none".
                    myCommand.CommandText = "select * from apdforthwithuser where refno=@refno and userno=@userno and display=1";
                    myCommand.Parameters.AddWithValue("@refno", refno ?? "");
                    myCommand.Parameters.AddWithValue("@userno", userno);

                    // ExecuteScalar returns null when the query yields no row, which is the test
                    // used here.
                    if (myCommand.ExecuteScalar() == null)
                    {
                        //No record found,Return "none"
                        return "none";
                    }
                    else
                    {
                        //Record found,Return "one"
                        return "one";
                    }
                }
            }
            catch
            {
                // Any exception returns "error"; the finally block still ends the command.
                return "error";
            }

            finally
            {
                SqlHelper.EndCommand(myCommand);
            }
        }


        
    #region " DES Encrypt"
    
    /// <summary>
    /// Encrypts the UTF-8 bytes of strText with DES using the configured key and returns Base64. On
    /// failure it returns the exception message in place of ciphertext, so the result is not always
    /// Base64.
    /// </summary>
    public static string DesEncrypt(string strText)
    {
        // A missing setting leaves EncryptKey null; PadLeft then throws inside the try, and the
        // message is returned.
        string EncryptKey = ConfigurationManager.AppSettings["VAimmessage.DesKey"];

        // DesDecrypt uses the same eight zero bytes; because the IV is fixed, the same text under
        // the same key always gives the same Base64 result.
        byte[] rgbIV = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        try
        {

            // PadLeft pads a short key with leading spaces to 8 characters but does not shorten a
            // longer one; DES needs an 8-byte key, so a key whose UTF-8 form is not 8 bytes makes
            // CreateEncryptor throw.
            byte[] rgbKey = System.Text.Encoding.UTF8.GetBytes(EncryptKey.PadLeft(8));

            //DESCryptoServiceProvider provides access to DES implementation of the 
            //symmetric (secret key) encryption and decryption.
            System.Security.Cryptography.DESCryptoServiceProvider descsp = 
                new System.Security.Cryptography.DESCryptoServiceProvider();

            byte[] inputByteArray;

            // UTF-8 here must match the GetString in DesDecrypt for the round trip to restore the
            // text.
            inputByteArray = System.Text.Encoding.UTF8.GetBytes(strText);

            System.IO.MemoryStream mStream = new System.IO.MemoryStream();

            //create a CryptoStream to link the memorystream and DES encrption algorithm. 
            System.Security.Cryptography.CryptoStream cStream = new System.Security.Cryptography.CryptoStream(mStream, descsp.CreateEncryptor(rgbKey, rgbIV), System.Security.Cryptography.CryptoStreamMode.Write);

            // Writing into the CryptoStream pushes encrypted blocks into mStream; the provider's
            // default CBC mode and PKCS7 padding apply.
            cStream.Write(inputByteArray, 0, inputByteArray.Length);

            // FlushFinalBlock writes the padded last block; reading mStream without it would lose
            // the final bytes.
            cStream.FlushFinalBlock();


            // Base64 turns the ciphertext bytes into text that can be stored or sent as a string.
            return Convert.ToBase64String(mStream.ToArray());

        }
        catch (Exception ex)
        {
            // The message is returned as the method's result, so callers must not treat every
            // return value as ciphertext.
            return ex.Message;

        }

    }

   
    //DES decryption
    public static string DesDecrypt(string strText)
    {
        // Reverses DesEncrypt and needs the same configured key and zero IV; wrong Base64, a wrong
        // key or bad padding end in the catch, which returns the exception message.
        try
        {
            // The key is read inside the try, so a missing setting also ends as a returned message
            // instead of an exception.
            string EncryptKey = ConfigurationManager.AppSettings["VAimmessage.DesKey"];

            byte[] rgbIV = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            byte[] byEnStr = new byte[strText.Length];

            // The same padding rule as in DesEncrypt applies, and the bytes must match exactly, or
            // decryption fails its padding check or yields other text.
            byte[] rgbKey = System.Text.Encoding.UTF8.GetBytes(EncryptKey.PadLeft(8));

            //Create a DESCryptoServiceProvider that allowes us to access DES cryptography
            System.Security.Cryptography.DESCryptoServiceProvider descsp = new System.Security.Cryptography.DESCryptoServiceProvider();

            //Convert the string to bytes
            byEnStr = Convert.FromBase64String(strText);

            //Initial MemoryStream and CryptoStream
            System.IO.MemoryStream mStream = new System.IO.MemoryStream();

            // Decrypting in write mode means ciphertext goes in and plaintext collects in mStream.
            System.Security.Cryptography.CryptoStream cStream = new System.Security.Cryptography.CryptoStream(mStream, descsp.CreateDecryptor(rgbKey, rgbIV), System.Security.Cryptography.CryptoStreamMode.Write);

            cStream.Write(byEnStr, 0, byEnStr.Length);

            // FlushFinalBlock checks and removes the padding; text encrypted with another key
            // usually fails at this step.
            cStream.FlushFinalBlock();

            // Decodes as UTF-8, matching the encoding DesEncrypt used on the input.
            return System.Text.Encoding.UTF8.GetString(mStream.ToArray());

        }
        catch (Exception ex)
        {
            // As in DesEncrypt, a failure comes back as the exception message instead of decrypted
            // text.
            return ex.Message;

        }

    }

    #endregion
	}

}
