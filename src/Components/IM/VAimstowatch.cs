/*
 * Stores and reports a watch setup keyed by refno. The header lives in aststowatch, the user list
 * in aststowatchuser, and the computed detail rows in aststowatchi. GetRpt does the core work: it
 * checks whether the detail rows are older than the header's times minutes. If they are, it
 * refills them, either directly through the aststowatch_sp procedure or by first importing Excel
 * sheets from a shared directory. It then pivots the detail rows into one XML row per sortno. The
 * write paths run every statement on one transactional command, commit at the end and roll back on
 * any exception, so they return text ("ok:"+refno, an error message or a code) and do not throw.
 * DesEncrypt and DesDecrypt are a matching pair that share the configured key and the same IV.
 */
using System;
using System.Configuration;
using System.Collections;
using com.midarex.elvavan.DataAccessLayer;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using renrato.Components.common;
using System.Text;
using System.IO;
using System.Data.OleDb;
using System.Security.Cryptography;
namespace renrato.Components.IM
{

	/// <summary>
	/// All members are static; the public constructor holds no state.
	/// </summary>
	public class VAimstowatch
	{

		/// <summary>
		/// Holds the same literal as the funcno that SaveItem uses when it deletes aimviewuserinfo
		/// rows.
		/// </summary>
		protected const string Funcno="IM_MANAGE_STOWATCH";

        public VAimstowatch()
        {
        }
        /// <summary>
        /// Returns every aststowatch column for refno as XML through ConvertXml.NodesToAttributes2;
        /// on any exception the caller gets the raw exception message in place of XML.
        /// </summary>
        public static string Getitem(string refno, string dbstr)
        {
            try
            {
                DataSet ds = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, "select * from aststowatch where refno=@refno", new SqlParameter("@refno", refno));
                return ConvertXml.NodesToAttributes2(ds);
            }
            catch (Exception exp)
            {
                return exp.Message;
            }
        }
        /// <summary>
        /// One static lock shared by every GetRpt call in the process, so only one caller at a time
        /// re-checks freshness and rebuilds aststowatchi; it does not coordinate separate
        /// processes.
        /// </summary>
        private static object islock = new object(); 
        /// <summary>
        /// editmode "1" inserts, "2" updates and "3" deletes the header and its dependent rows; any
        /// other value runs no statement but still commits and returns "ok:"+refno.
        /// </summary>
        public static string SaveItem(XmlDocument xmldoc, string dbstr )
        {
            string sql = "";
            string fromdate = "";
            string todate = "";
            string refno=""; 
            // The command is created before the try so the catch block can roll back the same
            // transaction.
            SqlCommand command = SqlHelper.GetTranCommand1(dbstr);
            try
            {

                XmlNamespaceManager nsmgr = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
                // Expects exactly the //xml/rs:data/z:row path; if it is absent, node is null, the
                // next GetAttribute throws, and the catch rolls back and returns the message.
                XmlElement node = (XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row", nsmgr);
                //格式化时间
                if (node.GetAttribute("fromdate").Length > 10) {
                    // Keeps only the first 10 characters, so a value shaped like
                    // yyyy-MM-ddTHH:mm:ss is stored as yyyy-MM-dd; shorter values, including an
                    // empty attribute, pass through unchanged.
                    fromdate = node.GetAttribute("fromdate").Substring(0, 10);
                } else {
                    fromdate = node.GetAttribute("fromdate");
                }

                // Same 10-character trim as fromdate.
                if (node.GetAttribute("todate").Length > 10) {
                    todate = node.GetAttribute("todate").Substring(0,10);
                } else {
                    todate = node.GetAttribute("todate");
                }


                // Read before the switch so the "ok:" reply echoes refno for all three edit modes.
                refno = node.GetAttribute("refno");

                switch (node.GetAttribute("editmode"))
                {
                    case "1" :
                        // createby and lasteditby both come from the incoming row; the insert sets
                        // no lasteditdt, unlike the update below.
                        sql = "insert into aststowatch(refno,fvendno,tvendno,fromdate,todate,frompartno,topartno,frommattp,tomattp,fromabc,toabc,remark,createby,lasteditby,times,pagetime,days,histday,sortby,isoutdata,hostno,docno) values(" 
                        + "@refno,@fvendno,@tvendno,@fromdate,@todate,@frompartno,@topartno,@frommattp,@tomattp,@fromabc,@toabc,@remark,@createby,@lasteditby,"
                        + "@times,@pagetime,@days,@histday,@sortby,@isoutdata,@hostno,@docno)";
                        command.CommandText = sql;
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@refno", node.GetAttribute("refno"));
                        command.Parameters.AddWithValue("@fvendno", node.GetAttribute("fvendno"));
                        command.Parameters.AddWithValue("@tvendno", node.GetAttribute("tvendno"));
                        command.Parameters.AddWithValue("@fromdate", fromdate);
                        command.Parameters.AddWithValue("@todate", todate);
                        command.Parameters.AddWithValue("@frompartno", node.GetAttribute("frompartno"));
                        command.Parameters.AddWithValue("@topartno", node.GetAttribute("topartno"));
                        command.Parameters.AddWithValue("@frommattp", node.GetAttribute("frommattp"));
                        command.Parameters.AddWithValue("@tomattp", node.GetAttribute("tomattp"));
                        command.Parameters.AddWithValue("@fromabc", node.GetAttribute("fromabc"));
                        command.Parameters.AddWithValue("@toabc", node.GetAttribute("toabc"));
                        command.Parameters.AddWithValue("@remark", node.GetAttribute("remark"));
                        command.Parameters.AddWithValue("@createby", node.GetAttribute("createby"));
                        command.Parameters.AddWithValue("@lasteditby", node.GetAttribute("lasteditby"));
                        command.Parameters.AddWithValue("@times", TypeCheck.ToDouble(node.GetAttribute("times")));
                        command.Parameters.AddWithValue("@pagetime", TypeCheck.ToDouble(node.GetAttribute("pagetime")));
                        command.Parameters.AddWithValue("@days", TypeCheck.ToDouble(node.GetAttribute("days")));
                        command.Parameters.AddWithValue("@histday", TypeCheck.ToDouble(node.GetAttribute("histday")));
                        // The @sortby value is read from the attribute named lsortby, not sortby.
                        command.Parameters.AddWithValue("@sortby", node.GetAttribute("lsortby"));
                        command.Parameters.AddWithValue("@isoutdata", node.GetAttribute("isoutdata"));
                        command.Parameters.AddWithValue("@hostno", node.GetAttribute("hostno"));
                        command.Parameters.AddWithValue("@docno", node.GetAttribute("docno"));
                        command.ExecuteNonQuery();

                        break;

                    case "2":
                        // The update never touches createby and stamps lasteditdt with the
                        // server's getdate().
                        sql = "update aststowatch set fvendno=@fvendno,tvendno=@tvendno,fromdate=@fromdate,todate=@todate"
                            + ",frompartno=@frompartno,topartno=@topartno,frommattp=@frommattp,tomattp=@tomattp"
                            + ",fromabc=@fromabc,toabc=@toabc,remark=@remark,lasteditby=@lasteditby"
                            + ",times=@times,pagetime=@pagetime,days=@days,sortby = @sortby,histday=@histday"
                            + ",isoutdata=@isoutdata,hostno=@hostno,docno=@docno"
                            + ",lasteditdt=getdate() where refno=@refno";
                        command.CommandText = sql;
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@fvendno", node.GetAttribute("fvendno"));
                        command.Parameters.AddWithValue("@tvendno", node.GetAttribute("tvendno"));
                        command.Parameters.AddWithValue("@fromdate", fromdate);
                        command.Parameters.AddWithValue("@todate", todate);
                        command.Parameters.AddWithValue("@frompartno", node.GetAttribute("frompartno"));
                        command.Parameters.AddWithValue("@topartno", node.GetAttribute("topartno"));
                        command.Parameters.AddWithValue("@frommattp", node.GetAttribute("frommattp"));
                        command.Parameters.AddWithValue("@tomattp", node.GetAttribute("tomattp"));
                        command.Parameters.AddWithValue("@fromabc", node.GetAttribute("fromabc"));
                        command.Parameters.AddWithValue("@toabc", node.GetAttribute("toabc"));
                        command.Parameters.AddWithValue("@remark", node.GetAttribute("remark"));
                        command.Parameters.AddWithValue("@lasteditby", node.GetAttribute("lasteditby"));
                        command.Parameters.AddWithValue("@times", TypeCheck.ToDouble(node.GetAttribute("times")));
                        command.Parameters.AddWithValue("@pagetime", TypeCheck.ToDouble(node.GetAttribute("pagetime")));
                        command.Parameters.AddWithValue("@days", TypeCheck.ToDouble(node.GetAttribute("days")));
                        command.Parameters.AddWithValue("@sortby", node.GetAttribute("lsortby"));
                        command.Parameters.AddWithValue("@histday", TypeCheck.ToDouble(node.GetAttribute("histday")));
                        command.Parameters.AddWithValue("@isoutdata", node.GetAttribute("isoutdata"));
                        command.Parameters.AddWithValue("@hostno", node.GetAttribute("hostno"));
                        command.Parameters.AddWithValue("@docno", node.GetAttribute("docno"));
                        command.Parameters.AddWithValue("@refno", node.GetAttribute("refno"));
                        command.ExecuteNonQuery();
                        // Moves every detail row's createdt to a fixed early date, so
                        // max(createdt)+times lies in the past and the next GetRpt call rebuilds
                        // the report with the edited settings.
                        command.CommandText = "update aststowatchi set createdt='1900-01-01' where refno=@refno";
                        command.ExecuteNonQuery();

                        break;
                    // The delete removes the header, its detail rows and its aimviewuserinfo
                    // entries for this function in one transaction, so either all three go or none
                    // do.
                    case "3":
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@refno", node.GetAttribute("refno"));
                        command.CommandText = "delete aststowatch where refno=@refno";
                        command.ExecuteNonQuery();
                        command.CommandText = "delete aststowatchi where refno=@refno";
                        command.ExecuteNonQuery();
                        command.CommandText = "delete aimviewuserinfo where refno=@refno" +
                            " and funcno='IM_MANAGE_STOWATCH'";
                        command.ExecuteNonQuery();
                        break;
                }
                // Commits only after the chosen branch has finished; any exception above skips
                // this and goes to the rollback.
                SqlHelper.SqlCommit(command);
                return "ok:"+refno;
            }
            catch (Exception exp)
            {
                // Errors are returned without a prefix, so callers tell success apart only by the
                // "ok:" prefix.
                SqlHelper.SqlRollback(command);                
                return exp.Message;
            }
        }
        /// <summary>
        /// Builds a master/detail XML: a single master row holding refno, with that refno's user
        /// rows nested under it, joined to asyuser to add username from lname.
        /// </summary>
        public static string GetUser(string refno, string DBStr)
        {
            XmlDocument resultDoc = new XmlDocument();

            try
            {
                // top 1 yields a single master row however many users exist; with no users the
                // master set is empty.
                string sql = "select top 1 refno from aststowatchuser where refno=@refno";
                DataSet masterDs = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, sql, new SqlParameter("@refno", refno));
                sql = "select a.*,b.lname as username from aststowatchuser a left outer join asyuser b on a.userno=b.userno " +
                                " where refno=@refno";
                DataSet detailDs = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, sql, new SqlParameter("@refno", refno));
                // Any exception, including a failed query, makes the method return the literal
                // "error".
                resultDoc = ConvertXml.AddChildNodes(masterDs, detailDs);
                masterDs.Dispose();
                detailDs.Dispose();
                return resultDoc.InnerXml;
            }
            catch
            {
                return "error";
            }
        }

        /// <summary>
        /// Replaces the whole user list: it deletes all aststowatchuser rows for refno, then
        /// reinserts every nested row, all in one transaction; any failure rolls back and returns
        /// "10" and drops the exception text.
        /// </summary>
        public static string SaveUser(XmlDocument lDom, string DBStr)
        {
            XmlElement node;
            string refno = "";
            SqlCommand command = SqlHelper.GetTranCommand1(DBStr);
            try
            {
                command.CommandType = CommandType.Text;
                XmlNamespaceManager nsmgr = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                // The first z:row in document order is the outer row that carries refno and
                // editmode; the user rows are the z:row elements nested inside it.
                node = (XmlElement)lDom.SelectSingleNode("//z:row", nsmgr);
                refno = node.GetAttribute("refno");
                //删除原記錄
                command.CommandText = "delete aststowatchuser where refno=@refno";
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@refno", refno);
                command.ExecuteNonQuery();
                XmlNodeList nodes = lDom.SelectNodes("//z:row/z:row", nsmgr);
                // editmode is read from the outer row before the loop reuses node for user rows;
                // with "3" the delete above leaves the list empty.
                if (node.GetAttribute("editmode") != "3")
                {
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        node = (XmlElement)nodes[i];
                        
                        // Every value is taken from the nested row except refno, which always
                        // comes from the outer row so all users attach to the same setup.
                        command.CommandText = "insert aststowatchuser(refno,sortno,userno,display,lasteditby)values( " +
                            "@refno,@sortno,@userno,@display,@lasteditby)";
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@refno", refno);
                        command.Parameters.AddWithValue("@sortno", node.GetAttribute("sortno"));
                        command.Parameters.AddWithValue("@userno", node.GetAttribute("userno"));
                        command.Parameters.AddWithValue("@display", node.GetAttribute("display"));
                        command.Parameters.AddWithValue("@lasteditby", node.GetAttribute("lasteditby"));
                        command.ExecuteNonQuery();
                    }
                }
                SqlHelper.SqlCommit(command);
                return "ok:" + refno;
            }
            catch (Exception exp)
            {
                SqlHelper.SqlRollback(command);
                string str = exp.Message;
                return "10";
            }
        }

        /// <summary>
        /// Returns "one" when the user may see the setup and "none" when not; "supervisor", after
        /// trimming and in any case, always passes without a query.
        /// </summary>
        public static string CheckUser(string refno, string userno, string DBStr)
        {
            SqlCommand command = SqlHelper.GetCommand1(DBStr);
            try
            {
                // A null userno throws here, which the catch turns into "error"; the finally still
                // ends the command on every return path.
                if (userno.Trim().ToLower() == "supervisor") 
                {
                    return "one";
                }
                command.CommandText = "select * from aststowatchuser where refno=@refno and userno=@userno and display=1";
                command.Parameters.AddWithValue("@refno", refno);
                command.Parameters.AddWithValue("@userno", userno);
                // ExecuteScalar returns null when no row matches, so only a row with display=1 for
                // this user grants access.
                if (command.ExecuteScalar() == null)
                {
                    return "none";
                }
                    else
                    {
                        return "one";
                    }
            }
            catch
            {
                return "error";
            }
            finally {
                SqlHelper.EndCommand(command);
            }
        }

        /// <summary>
        /// Returns the pivoted report XML, an empty string when there are no detail rows, or a
        /// message prefixed "error:"; ifgetdata and isoutdata steer the refill.
        /// </summary>
        public static string GetRpt(string refno, string fvendno, string tvendno,
            string fromdate, string todate, string frommattp, string tomattp,
            string frompartno, string topartno, string fromabc, string toabc,
            string ifgetdata, string isoutdata, string dbstr)
        {
            SqlDataAdapter myCommand = null;
            DataSet masterDs=new DataSet();
            XmlDocument resultDoc = new XmlDocument();
            XmlDocument oldDoc = new XmlDocument();
            XmlElement node,vnode;
            XmlNodeList nodes,vnodes; 
            double times = 0;
            DateTime olddate = default(DateTime);
            bool isfresh = false;
            object o1 = null;
            // One transactional command runs every statement below, so the refill and the final
            // read commit or roll back together.
            SqlCommand command = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                command.CommandText = "select hostno,docno,times from aststowatch where refno=@refno";
                command.CommandType = CommandType.Text; 
                // @refno is added once and stays on the command for every later statement and for
                // the stored procedure calls; the other parameters are removed after use.
                command.Parameters.Add("@refno", SqlDbType.NVarChar, 20).Value = refno;
                myCommand = new SqlDataAdapter(command);
                DataSet config = new DataSet();
                myCommand.Fill(config);
                // A refno with no aststowatch row makes Rows[0] throw, which ends in the rollback
                // and an "error:" reply.
                times = TypeCheck.ToDouble(config.Tables[0].Rows[0]["times"]);                

                // Freshness test: with times=30 and a latest createdt of 10:00, a call at 10:20
                // sees 10:30 > 10:20 and skips the rebuild. With no detail rows, max returns
                // DBNull, whose text is empty, so the data counts as stale.
                command.CommandText = "select max(createdt) from  aststowatchi where refno=@refno";
                o1 = command.ExecuteScalar();
                if (o1 != null&&o1.ToString().TrimStart().TrimEnd()!="")
                {
                    olddate = Convert.ToDateTime(o1);
                    if (olddate.AddMinutes(times) > DateTime.Now)
                    {
                        isfresh = true;
                    }
                    
                }
                #region  取數據
                // The check is repeated inside the lock because another caller may have rebuilt
                // the data while this one waited; without the second check both would delete and
                // refill.
                if (!isfresh)
                {
                    lock (islock)
                    {
                        o1 = null;
                        times = TypeCheck.ToDouble(config.Tables[0].Rows[0]["times"]);
                        command.CommandText = "select max(createdt) from  aststowatchi where refno=@refno";
                        o1 = command.ExecuteScalar();
                        if (o1 != null && o1.ToString().TrimStart().TrimEnd() != "")
                        {
                            olddate = Convert.ToDateTime(o1);
                            if (olddate.AddMinutes(times) > DateTime.Now)
                            {
                                isfresh = true;
                            }
                        }

                        if (!isfresh)
                        {
                            // With ifgetdata "0", the caller's date range is saved on the header
                            // before the rebuild; the two parameters are then removed so the
                            // command again carries only @refno.
                            if (ifgetdata == "0") { 
                                command.CommandText = "update aststowatch set fromdate=@fromdate,todate=@todate  where refno=@refno";
                                command.Parameters.AddWithValue("@fromdate", fromdate);
                                command.Parameters.AddWithValue("@todate", todate);
                                command.ExecuteNonQuery();
                                command.Parameters.RemoveAt("@fromdate");
                                command.Parameters.RemoveAt("@todate");
                            }
                            //如果為非實時數據
                            if (isoutdata.ToLower().Trim() != "true") {
                                command.CommandText = "delete aststowatchi where refno=@refno";
                                command.ExecuteNonQuery();

                                // The command type is switched back to Text right after the
                                // procedure, because the following statements are plain SQL.
                                command.CommandType = CommandType.StoredProcedure;
                                command.CommandText = "aststowatch_sp";
                                command.ExecuteNonQuery();
                                command.CommandType = CommandType.Text;
                                oldDoc = ConvertXml.NodesToAttributes(masterDs);
                            }
                            else
                            {
                                //參數檢查
                                if (config.Tables[0].Rows.Count>0 && config.Tables[0].Rows[0]["hostno"].ToString()=="")
                                {
                                    SqlHelper.SqlRollback(command);
                                    return "error:請先選擇共享目錄!";
                                }
                                if (config.Tables[0].Rows.Count>0 && config.Tables[0].Rows[0]["docno"].ToString()=="")
                                {
                                    SqlHelper.SqlRollback(command);
                                    return "error:請先選擇數據文檔!";
                                }

                                #region 獲取共享路徑
                                if (config.Tables[0].Rows.Count > 0)
                                {
                                    // Looks up the host name and directory for hostno; together
                                    // they form the UNC path used below.
                                    command.CommandText = "select hostname,directorydesc from aimdirsharedh where directoryno=@hostno";
                                    command.CommandType = CommandType.Text;
                                    command.Parameters.AddWithValue("@hostno", config.Tables[0].Rows[0]["hostno"].ToString());
                                    myCommand = new SqlDataAdapter(command);
                                    DataSet config1 = new DataSet();
                                    myCommand.Fill(config1);
                                    command.Parameters.RemoveAt("@hostno");
                                    if (config1.Tables[0].Rows.Count == 0)
                                    {
                                        SqlHelper.SqlRollback(command);
                                        return "error:共享目錄信息不存在!";
                                    }

                                    // Lists the document's files and sheet names ordered by style;
                                    // the loop below reads only rows whose style is "0".
                                    command.CommandText = "select b.style,b.filename,workbook from aimdatadocseth a inner join aimdatadocseti b on a.docno=b.docno" +
                                        " where a.docno=@docno order by b.style";


                                    command.CommandType = CommandType.Text;
                                    command.Parameters.AddWithValue("@docno", config.Tables[0].Rows[0]["docno"].ToString());
                                    myCommand = new SqlDataAdapter(command);
                                    DataSet config2 = new DataSet();
                                    myCommand.Fill(config2);
                                    command.Parameters.RemoveAt("@docno");
                                    if (config2.Tables[0].Rows.Count == 0)
                                    {
                                        SqlHelper.SqlRollback(command);
                                        return "error:數據文檔信息不存在";
                                    }

                                    // Old detail rows are deleted only after both lookups succeed,
                                    // so a bad setup returns before any delete runs.
                                    command.CommandText = "delete aststowatchi where refno=@refno";
                                    command.ExecuteNonQuery();
                                    // For example, hostname srv1 and directorydesc data give
                                    // \\srv1\data, and each file name is combined onto that path.
                                    string lpath = "\\\\" +config1.Tables[0].Rows[0][0].ToString() + "\\" + config1.Tables[0].Rows[0][1].ToString();
                                    string lfilename = string.Empty;
                                    // The insert command shares the connection and the
                                    // transaction, so imported rows commit or roll back with
                                    // everything else.
                                    SqlCommand insertCommand = new SqlCommand("insert into aststowatchi(refno,partno,ppartno,finqty,vendno,vendname,partdesc,sizes) values (@refno,@partno,@ppartno,@finqty,@vendno,@vendname,@partdesc,@sizes)",
                                        command.Connection, command.Transaction);
                                    
                                    for (int i = 0; i < config2.Tables[0].Rows.Count; i++)
                                    {
                                        if (config2.Tables[0].Rows[i][0].ToString()=="0")
                                        {
                                            lfilename = Path.Combine(lpath,config2.Tables[0].Rows[i][1].ToString() );
                                            OleDbCommand oleCmd = ExcelHelper.GetCommand(lfilename);

                                            try
                                            {
                                                // The workbook column names the sheet, addressed in
                                                // the OLE DB form [name$]. Each sheet must expose
                                                // partno, ppartno, finqty, vendno, vendname,
                                                // partdesc and sizes, otherwise the reader indexer
                                                // throws.
                                                oleCmd.CommandText = "select * from [" + config2.Tables[0].Rows[i]["workbook"] + "$]";//对多表的访问 
                                                //开始访问数据源
                                                OleDbDataReader myreader = oleCmd.ExecuteReader();
                                                while (myreader.Read())
                                                {
                                                    insertCommand.Parameters.Clear();
                                                    insertCommand.Parameters.AddWithValue("@refno", refno);
                                                    insertCommand.Parameters.AddWithValue("@partno", myreader["partno"].ToString());
                                                    insertCommand.Parameters.AddWithValue("@ppartno", myreader["ppartno"].ToString());
                                                    insertCommand.Parameters.AddWithValue("@finqty", TypeCheck.ToDouble(myreader["finqty"]));
                                                    insertCommand.Parameters.AddWithValue("@vendno", myreader["vendno"].ToString());
                                                    insertCommand.Parameters.AddWithValue("@vendname", myreader["vendname"].ToString());
                                                    insertCommand.Parameters.AddWithValue("@partdesc", myreader["partdesc"].ToString());
                                                    insertCommand.Parameters.AddWithValue("@sizes", myreader["sizes"].ToString());
                                                    insertCommand.ExecuteNonQuery();

                                                }
                                                myreader.Close();

                                            }
                                            catch (Exception exp)
                                            {
                                                // Rethrows with the same message, so the outer catch
                                                // rolls back the whole refill and replies
                                                // "error:"+message; the finally closes the Excel
                                                // command first.
                                                throw new Exception(exp.Message);
                                            }
                                            finally
                                            {
                                                ExcelHelper.EndCommand(oleCmd);
                                            }


                                        }
                                    }                        



                                }

                                #endregion

                                // The stored procedure also runs after an Excel import, so both
                                // paths finish with the same procedure over aststowatchi.
                                command.CommandType = CommandType.StoredProcedure;
                                command.CommandText = "aststowatch_sp";
                                command.ExecuteNonQuery();
                                command.CommandType = CommandType.Text;
                            }
                        }
                    }
                }
                #endregion
                // Runs whether or not the data was rebuilt; the order by partno, vendno, ppartno
                // fixes the order of the numbered vendor attributes below.
                command.CommandText = "select * from aststowatchi where refno=@refno order by partno,vendno,ppartno";
                    command.CommandType = CommandType.Text;
                    myCommand = new SqlDataAdapter(command);
                    masterDs = new DataSet();
                    myCommand.Fill(masterDs);
                    oldDoc = ConvertXml.NodesToAttributes(masterDs);
                    // With no detail rows this block is skipped and resultDoc stays empty, so the
                    // method returns an empty string.
                    if (masterDs != null && masterDs.Tables[0].Rows.Count > 0)
                    {
                        //取出不重顆的料號組成
                        System.Data.DataTable lds = SelectDistinct(masterDs, "sortno");
                        // lds holds one row per distinct sortno, so aststowatchi must contain a
                        // sortno column.
                        DataSet ds = new DataSet();
                        ds.Tables.Add(lds);
                        // The unnamed table gets the default name Table1 when it is added to the
                        // DataSet, which is the element name the local NodesToAttributes selects.
                        resultDoc = NodesToAttributes(ds);

                        nodes = resultDoc.SelectNodes("//z:row", ConvertXml.getNamespaceManager_rsz(resultDoc.NameTable));
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            node = (XmlElement)nodes[i];
                            vnodes = oldDoc.SelectNodes("//rs:data/z:row[@sortno='" + node.GetAttribute("sortno") + "']", ConvertXml.getNamespaceManager_rsz(oldDoc.NameTable));
                            // Each detail row sharing this sortno adds numbered attributes. Three
                            // rows produce vendno_0 to vendno_2, plus the matching finqty_ and
                            // vendname_ attributes. partdesc, sizes, partno and ppartno are
                            // overwritten on each pass, so the last row in sort order wins.
                            for (int j = 0; j < vnodes.Count; j++)
                            {
                                vnode = (XmlElement)vnodes[j];
                                node.SetAttribute("partdesc", vnode.GetAttribute("partdesc"));
                                node.SetAttribute("sizes", vnode.GetAttribute("sizes"));
                                node.SetAttribute("partno", vnode.GetAttribute("partno"));
                                node.SetAttribute("ppartno", vnode.GetAttribute("ppartno"));
                                node.SetAttribute("vendno_" + j.ToString(), vnode.GetAttribute("vendno"));
                                node.SetAttribute("finqty_" + j.ToString(), vnode.GetAttribute("finqty"));
                                node.SetAttribute("vendname_" + j.ToString(), vnode.GetAttribute("vendname"));
                            }
                            // sortno served only as the grouping key and is left out of the output
                            // row.
                            node.RemoveAttribute("sortno");
                        }
                    }
                // The commit also runs on the read-only path where the data was fresh, which ends
                // the transaction opened for this call.
                SqlHelper.SqlCommit(command);
                return resultDoc.InnerXml;
            }
            catch (Exception exp)
            {
                SqlHelper.SqlRollback(command);
                return "error:"+exp.Message;                
            }


        }
        /// <summary>
        /// Treats two DBNull values as equal and one DBNull as unequal; otherwise it uses Equals,
        /// so boxed numbers and strings compare by value.
        /// </summary>
        static bool ColumnEqual(object objectA, object objectB)
        {
            if (objectA == DBNull.Value && objectB == DBNull.Value) //  both are DBNull.Value
                return true;
            if (objectA == DBNull.Value || objectB == DBNull.Value) //  only one is DBNull.Value
                return false;
            return (objectA.Equals(objectB));  // value type standard comparison
        }

        /// <summary>
        /// Select("", fieldName) returns the rows sorted by the field, so equal values sit next to
        /// each other and keeping only changes gives the distinct values. For example, 3,1,3,2
        /// sorts to 1,2,3,3 and yields 1,2,3.
        /// </summary>
        static DataTable SelectDistinct(DataSet ds, string fieldName)
        {
            DataTable t = new DataTable();
            // The new single-column table copies the source column's type, so the distinct values
            // keep their original type.
            t.Columns.Add(fieldName, ds.Tables[0].Columns[fieldName].DataType);
            object LastValue = null;
            foreach (DataRow dr in ds.Tables[0].Select("", fieldName))
            {
                // LastValue starts null, so the first row is always kept; a DBNull value is stored
                // as DBNull, not null, and compares through ColumnEqual.
                if (LastValue == null || !(ColumnEqual(LastValue, dr[fieldName])))
                {
                    LastValue = dr[fieldName];
                    t.Rows.Add(new object[] { LastValue });
                }
            }
            return t;
        }

        static XmlDocument NodesToAttributes(DataSet ds)
        {
            // XmlDataDocument exposes the DataSet's rows as XML elements named after each table,
            // which the overload below flattens.
            XmlDataDocument xmldoc = new XmlDataDocument(ds);
            return NodesToAttributes(xmldoc);
        }

        /// <summary>
        /// Turns each Table1 element into one z:row whose attributes are its child elements' names
        /// and inner text. All rows go under a single rs:data element inside the template loaded
        /// from ConvertXml.initData.
        /// </summary>
        static XmlDocument NodesToAttributes(XmlDocument xmldoc)
        {
            //每個庫存的row
            XmlNode lnode = null;
            XmlNode lcnode = null;
            IEnumerator eln = null;
            XmlNodeList xnl;
            XmlElement xmlrowset = null;
            XmlElement xmlrow = null;
            XmlDocument resultDoc = new XmlDocument();
            resultDoc.Load(new StringReader(ConvertXml.initData));
            xnl = xmldoc.SelectNodes("//Table1");
            IEnumerator em = xnl.GetEnumerator();
            // The rs and z prefixes match the ones GetRpt uses when it selects //z:row from the
            // result.
            xmlrowset = resultDoc.CreateElement("rs", "data", "urn:schemas-microsoft-com:rowset");
            while (em.MoveNext())
            {
                lnode = (XmlNode)em.Current;
                eln = lnode.GetEnumerator();
                xmlrow = resultDoc.CreateElement("z", "row", "#RowsetSchema");
                while (eln.MoveNext())
                {
                    lcnode = (XmlNode)eln.Current;
                    xmlrow.SetAttribute(lcnode.Name, lcnode.InnerText);
                }
                xmlrowset.AppendChild(xmlrow);
            }
            // The rowset is attached only after all rows are built; with no Table1 elements it is
            // appended empty.
            resultDoc.DocumentElement.AppendChild(xmlrowset);
            xmldoc = null;
            return resultDoc;
        }



        /// <summary>
        /// Calls the stored procedure aststolist_sp with Partno and Field as its parameter values
        /// and returns the result as XML, or the exception message when the call fails.
        /// </summary>
        public static string Getthinlist(string DBStr, string Partno, string Field)
        {
            XmlDocument resultDoc = new XmlDocument();
            DataSet ds = new DataSet();
            string returnvalue;
            try
            {
                ds = SqlHelper.ExecuteDataset(DBStr,"aststolist_sp",
                    Partno,
                    Field);
                resultDoc = ConvertXml.NodesToAttributes(ds);
                returnvalue = resultDoc.InnerXml;
            }
            catch (Exception exp)
            {
                returnvalue = exp.Message;
            }
            return returnvalue;
        }



        //加密字串
        public static string DesEncrypt(string strText)
        {
            // The key comes from the VAimstowatch.DesKey app setting; if the setting is absent,
            // sKey is null and the PadLeft call inside the try throws, so the message is returned.
            string sKey = ConfigurationManager.AppSettings["VAimstowatch.DesKey"];
            // The IV must match DesDecrypt's byte for byte, or text encrypted here cannot be
            // decrypted.
            byte[] IV = {0x12, 0x34, 0x56, 0x78, (byte) 0x90, (byte) 0xab, (byte) 0xcd, (byte) 0xef
            };
            try
            {
                // PadLeft(8) adds leading spaces to reach 8 characters, for example abc becomes
                // five spaces then abc. DES needs an 8-byte key, so a longer key or multibyte
                // UTF-8 characters make the key size invalid and the call returns the exception
                // message.
                byte[] byKey = Encoding.UTF8.GetBytes(sKey.PadLeft(8));

                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = Encoding.UTF8.GetBytes(strText);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(byKey, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                // The ciphertext comes back as Base64; callers cannot tell it apart from an error
                // message by type.
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception exp)
            {
                return exp.Message;
            }

        }

        //解密字串
        public static string DesDecrypt(string strText)
        {
            try
            {
                // Uses the same setting, padding rule and IV as DesEncrypt, so only matching
                // settings round-trip.
                string sKey = ConfigurationManager.AppSettings["VAimstowatch.DesKey"];
                byte[] IV = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xab, 0xcd, 0xef };

                byte[] inputByteArray = new byte[strText.Length];

                byte[] byKey = Encoding.UTF8.GetBytes(sKey.PadLeft(8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                // Text that is not valid Base64 throws a FormatException here, which comes back as
                // the message.
                inputByteArray = Convert.FromBase64String(strText);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(byKey, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock strips the block padding; a wrong key usually breaks the padding
                // check and throws, which is caught and returned as the message.
                cs.FlushFinalBlock();
                return Encoding.UTF8.GetString(ms.ToArray());
            }
            catch (Exception exp)
            {
                return exp.Message;
            }

        }



    }
}
