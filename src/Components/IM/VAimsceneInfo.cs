/*
 * Stores and reports a saved vendor query: one header row in apdscenevendInfoh per refno, its
 * detail rows in apdscenevendInfoi, and its user list in apdsceneInfouser, all returned to callers
 * as XML or status strings. SaveItem and SaveUser write the header and the user list. GetRpt fills
 * the detail rows, either through a stored procedure or by importing Excel sheets, and then pages
 * them; GetSearch and GetResRpt re-filter or re-sort existing detail before paging the same way.
 * State passes between methods only through database columns: sortno orders and pages rows,
 * createdt together with the header's times value gives page freshness, and compid marks search
 * hits. Failures come back as return strings, not as thrown exceptions.
 */
using System;
using System.Configuration;
using System.Collections;

using System.Text;

using System.Xml;

using System.Data;

using System.Data.SqlClient;

using com.midarex.elvavan.DataAccessLayer;

using renrato.Components.common;

namespace renrato.Components.IM
{
    /// <summary>
    /// Holds no state of its own; every public method is static, takes a connection string and gets
    /// its commands from SqlHelper.
    /// </summary>
    public class VAimsceneInfo
    {

        /// <summary>
        /// Function code that limits the rows SaveItem's delete mode removes from aimviewuserinfo;
        /// it is joined into that SQL text as a literal.
        /// </summary>
        protected const string Funcno = "IM_MANAGE_SCENEVENDINFO";

        public VAimsceneInfo()
        {
        }

        #region 

        /// <summary>
        /// Returns the header row for refno as XML built by ConvertXml.NodesToAttributes2. A null
        /// refno is sent as an empty string. On any exception the message text is returned in place
        /// of XML, so callers must tell the two apart by content.
        /// </summary>
        public static string Getitem(string refno, string dbstr)
        {
            string Results;

            try
            {

                DataSet ds = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, "select * from apdscenevendInfoh where refno=@refno", new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });

                Results = ConvertXml.NodesToAttributes2(ds);

            }

            catch (Exception e)
            {
                Results = (e.Message);
            }

            return Results;
        }
        #endregion




        #region /


        /// <summary>
        /// Applies one header edit taken from an rs/z row set: editmode "1" inserts, "2" updates,
        /// "3" deletes the header, its detail rows and its view-user rows. All statements run on
        /// one transactional command from GetTranCommand1, which is committed at the end or rolled
        /// back on exception. Returns "ok:" plus refno, or the exception message. Any other
        /// editmode runs no statement but still commits and reports "ok:".
        /// </summary>
        public static string SaveItem(XmlDocument xmldoc, string dbstr)
        {
            string strSql = "";

            string Refno = "";

            string Msg;

            SqlCommand Cmd = SqlHelper.GetTranCommand1(dbstr);

            try
            {
                xmldoc.XmlResolver = null;


                XmlNamespaceManager xmlNamespaceMgr = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);

                // Only the first z:row under rs:data is read; the rs and z prefixes resolve
                // through the manager from ConvertXml. With no such row, Rsrow is null,
                // GetAttribute throws, and the catch rolls back.
                XmlElement Rsrow = (XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row", xmlNamespaceMgr);

                // Refno is read before the switch so the success message carries it in every mode,
                // deletes included.
                Refno = Rsrow.GetAttribute("refno");

                switch (Rsrow.GetAttribute("editmode"))
                {
                    /*新增*/

                    case "1":
                        // The insert writes createby and lasteditby but sets no timestamp; the
                        // update below sets lasteditdt with getdate() and never touches createby.
                        strSql = "insert into apdscenevendInfoh(refno,fvendno,tvendno,remark,createby,lasteditby,times,pagetime,fdatedays,tdatedays,sortby,isbom,isord,cwidth,pagesize,picno,planmater,isgetmat,isoutdata,hostno,docno,iscomple,isrehost,rehostno) values(@refno,@fvendno,@tvendno,@remark,@createby,@lasteditby,@times,@pagetime,@fdatedays,@tdatedays,@sortby,@isbom,@isord,@cwidth,@pagesize,@picno,@planmater,@isgetmat,@isoutdata,@hostno,@docno,@iscomple,@isrehost,@rehostno)";

                        Cmd.CommandText = strSql;

                        // Clears any parameters the command already carries, so only the names
                        // listed below are bound.
                        Cmd.Parameters.Clear();

                        // Text columns pass through as attribute strings; GetAttribute returns ""
                        // for a missing attribute, so absent fields are stored as empty strings,
                        // not NULL.
                        foreach (string name in new string[] { "refno", "fvendno", "tvendno", "remark", "createby", "lasteditby", "sortby", "isbom", "isord", "planmater", "isgetmat", "isoutdata", "hostno", "docno", "iscomple", "isrehost", "rehostno" })
                            AddParam(Cmd, "@" + name, Rsrow.GetAttribute(name));

                        foreach (string name in new string[] { "times", "pagetime", "fdatedays", "tdatedays", "cwidth", "pagesize", "picno" })
                            AddParam(Cmd, "@" + name, TypeCheck.ToDouble(Rsrow.GetAttribute(name)));

                        Cmd.ExecuteNonQuery();

                        break;

                    /*修改*/
                    case "2":

                        strSql = "update apdscenevendInfoh set fvendno=@fvendno,tvendno=@tvendno,remark=@remark,lasteditby=@lasteditby,times=@times,pagetime=@pagetime,fdatedays=@fdatedays,tdatedays=@tdatedays,sortby=@sortby,isbom=@isbom,isord=@isord,cwidth=@cwidth,pagesize=@pagesize,picno=@picno,planmater=@planmater,isgetmat=@isgetmat,isoutdata=@isoutdata,hostno=@hostno,docno=@docno,iscomple=@iscomple,isrehost=@isrehost,rehostno=@rehostno,lasteditdt=getdate() where refno=@refno";

                        Cmd.CommandText = strSql;

                        Cmd.Parameters.Clear();

                        // Same lists as the insert but without createby, so an update keeps the
                        // original creator.
                        foreach (string name in new string[] { "refno", "fvendno", "tvendno", "remark", "lasteditby", "sortby", "isbom", "isord", "planmater", "isgetmat", "isoutdata", "hostno", "docno", "iscomple", "isrehost", "rehostno" })
                            AddParam(Cmd, "@" + name, Rsrow.GetAttribute(name));

                        foreach (string name in new string[] { "times", "pagetime", "fdatedays", "tdatedays", "cwidth", "pagesize", "picno" })
                            AddParam(Cmd, "@" + name, TypeCheck.ToDouble(Rsrow.GetAttribute(name)));

                        Cmd.ExecuteNonQuery();

                        break;

                    /*刪除*/

                    case "3":

                        // Header, detail rows and view permissions are deleted in that order under
                        // one @refno parameter; because they share the transaction, a failure in
                        // any one undoes all three.
                        Cmd.Parameters.Clear();

                        AddParam(Cmd, "@refno", Rsrow.GetAttribute("refno"));

                        Cmd.CommandText = "delete apdscenevendInfoh where refno=@refno";

                        Cmd.ExecuteNonQuery();

                        Cmd.CommandText = "delete apdscenevendInfoi where refno=@refno";

                        Cmd.ExecuteNonQuery();

                        Cmd.CommandText = "delete aimviewuserinfo where refno=@refno and funcno='" + Funcno + "'";

                        Cmd.ExecuteNonQuery();

                        break;

                }
                // Commit runs for every editmode, including unrecognised ones that executed
                // nothing.
                SqlHelper.SqlCommit(Cmd);
                Msg = "ok:" + Refno;
            }
            catch (Exception e)
            {
                SqlHelper.SqlRollback(Cmd);
                Msg = e.Message;
            }
            return Msg;
        }
        #endregion


        #region 


        /// <summary>
        /// Builds one page of the report for refno as XML inside a single transaction. Settings
        /// come from the header: hostno, docno, times and isoutdata. With analysistype "0" the
        /// detail is regenerated first, by aimscenevendInfo_sp when the header's isoutdata is false
        /// or by importing Excel sheets when it is true. The page is then re-analysed if stale,
        /// counted, clamped and selected, and a pageinfo element with the final page number and row
        /// count is appended. Errors roll back and return "error:" plus the message.
        /// </summary>
        public static string GetRpt(string refno, string fvendno, string tvendno, string sortby, string isoutdata, string userno, int pageno, int pagesize, string analysistype, string dbstr)
        {
            XmlDocument xmldoc = new System.Xml.XmlDocument();

            SqlDataAdapter dsCmd = null;

            DataSet ds = new DataSet();

            double times = 0;

            DateTime createdt = new DateTime();

            object result = null;

            // Every statement in this method shares this transactional command; each early return
            // below rolls it back first, so no partial import is left behind.
            SqlCommand Cmd = SqlHelper.GetTranCommand1(dbstr);

            string strResult;
            try
            {

                Cmd.CommandText = "select hostno,docno,times,isrehost,isoutdata from apdscenevendInfoh where refno=@refno";

                Cmd.CommandType = CommandType.Text;

                Cmd.Parameters.Clear();

                AddParam(Cmd, "@refno", refno);

                dsCmd = new SqlDataAdapter(Cmd);

                DataSet hostdoc = new DataSet();

                // If refno has no header row, the Rows[0] reads below throw and the catch returns
                // "error:" with the message.
                dsCmd.Fill(hostdoc);

                if (analysistype == "0")
                {

                    // Convert.ToBoolean throws on a NULL isoutdata, which also ends in the catch.
                    if (Convert.ToBoolean(hostdoc.Tables[0].Rows[0]["isoutdata"]) == false)
                    {

                        // CommandType is switched to StoredProcedure and back afterwards because
                        // the same command object runs the text queries that follow.
                        Cmd.CommandType = CommandType.StoredProcedure;

                        Cmd.CommandText = "aimscenevendInfo_sp";

                        Cmd.Parameters.Clear();

                        Cmd.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;

                        Cmd.ExecuteNonQuery();

                        Cmd.CommandType = CommandType.Text;

                        Cmd.Parameters.Clear();
                    }
                    else
                    {
                        // Imported mode needs both a shared directory (hostno) and a data document
                        // (docno); a missing one rolls back and returns its own "error:" message.
                        if (hostdoc.Tables[0].Rows.Count > 0 && hostdoc.Tables[0].Rows[0]["hostno"].ToString() == "")
                        {
                            SqlHelper.SqlRollback(Cmd);

                            return "error:請先選擇共享目錄!";
                        }

                        if (hostdoc.Tables[0].Rows.Count > 0 && hostdoc.Tables[0].Rows[0]["docno"].ToString() == "")
                        {
                            SqlHelper.SqlRollback(Cmd);

                            return "error:請先選擇數據文檔!";
                        }

                        // Resolves the shared directory number to a host name and a description
                        // column, which are joined into the folder path below.
                        Cmd.CommandText = "select hostname,directorydesc from aimdirsharedh where directoryno=@hostno";

                        Cmd.CommandType = CommandType.Text;

                        Cmd.Parameters.Clear();

                        AddParam(Cmd, "@hostno", hostdoc.Tables[0].Rows[0]["hostno"]);

                        dsCmd = new SqlDataAdapter(Cmd);

                        DataSet hostdir = new DataSet();

                        dsCmd.Fill(hostdir);

                        if (hostdir.Tables[0].Rows.Count == 0)
                        {
                            SqlHelper.SqlRollback(Cmd);

                            return "error:共享目錄信息不存在!";
                        }

                        // Lists the document's files with style, file name and workbook, ordered
                        // by style; only rows whose style is "0" are imported.
                        Cmd.CommandText = "select b.style,b.filename,b.workbook from aimdatadocseth a inner join aimdatadocseti b on a.docno=b.docno where a.docno=@docno order by b.style";

                        Cmd.CommandType = CommandType.Text;

                        Cmd.Parameters.Clear();

                        AddParam(Cmd, "@docno", hostdoc.Tables[0].Rows[0]["docno"]);

                        dsCmd = new SqlDataAdapter(Cmd);

                        DataSet excelfile = new DataSet();

                        dsCmd.Fill(excelfile);

                        if (excelfile.Tables[0].Rows.Count == 0)
                        {
                            SqlHelper.SqlRollback(Cmd);

                            return "error:數據文檔信息不存在";
                        }

                        // Old detail rows are deleted only after both lookups succeed, so a bad
                        // configuration leaves the previous detail intact.
                        Cmd.CommandText = "delete apdscenevendInfoi where refno=@refno";

                        Cmd.Parameters.Clear();

                        AddParam(Cmd, "@refno", refno);

                        Cmd.ExecuteNonQuery();

                        // The folder is two backslashes, the host name, a forward slash and the
                        // description; Path.Combine then adds the platform separator and the file
                        // name.
                        string dirname = "\\\\" + hostdir.Tables[0].Rows[0][0].ToString() + "/" + hostdir.Tables[0].Rows[0][1].ToString();

                        string excelname = string.Empty;

                        for (int i = 0; i < excelfile.Tables[0].Rows.Count; i++)
                        {
                            if (excelfile.Tables[0].Rows[i][0].ToString() == "0")
                            {

                                excelname = System.IO.Path.Combine(dirname, excelfile.Tables[0].Rows[i][1].ToString());

                                // ExcelHelper.Query gets the full file path and the row's workbook
                                // value and returns a DataTable whose columns are read by name
                                // below; a missing column throws and the whole import rolls back.
                                DataTable dt = ExcelHelper.Query(excelname, excelfile.Tables[0].Rows[i][2].ToString());

                                for (int j = 0; j < dt.Rows.Count; j++)
                                {
                                    Cmd.CommandText = "insert into apdscenevendInfoi(refno,vendno,pdno,sdate,duedt,batno,odno,partno,partdesc,ppartno,pdqty,sendqty,nosendqty,backqty,isgetmat,isnogetmat,isnomat,isbeyondmat,comment,note,remark,tmpcol1,tmpcol2,tmpcol3,filename1,odfilename,pdfilename,pdpicname) values (@refno,@vendno,@pdno,@sdate,@duedt,@batno,@odno,@partno,@partdesc,@ppartno,@pdqty,@sendqty,@nosendqty,@backqty,@isgetmat,@isnogetmat,@isnomat,@isbeyondmat,@comment,@note,@remark,@tmpcol1,@tmpcol2,@tmpcol3,@filename1,@odfilename,@pdfilename,@pdpicname)";

                                    Cmd.Parameters.Clear();

                                    AddParam(Cmd, "@refno", refno);
                                    AddParam(Cmd, "@vendno", dt.Rows[j]["vendno"].ToString().ToUpper());
                                    AddParam(Cmd, "@pdno", dt.Rows[j]["pdno"]);
                                    // Date cells go through Convert.ToDateTime, parsed with the
                                    // current culture, and are stored as yyyy-MM-dd strings, so
                                    // time of day is dropped; an empty or unparsable cell throws
                                    // and aborts the import.
                                    AddParam(Cmd, "@sdate", Convert.ToDateTime(dt.Rows[j]["sdate"]).ToString("yyyy-MM-dd"));
                                    AddParam(Cmd, "@duedt", Convert.ToDateTime(dt.Rows[j]["duedt"]).ToString("yyyy-MM-dd"));
                                    AddParam(Cmd, "@batno", dt.Rows[j]["batno"]);
                                    AddParam(Cmd, "@odno", dt.Rows[j]["odno"]);
                                    AddParam(Cmd, "@partno", dt.Rows[j]["partno"]);
                                    AddParam(Cmd, "@partdesc", dt.Rows[j]["partdesc"]);
                                    AddParam(Cmd, "@ppartno", dt.Rows[j]["ppartno"]);
                                    AddParam(Cmd, "@pdqty", TypeCheck.ToDouble(dt.Rows[j]["pdqty"]));
                                    AddParam(Cmd, "@sendqty", TypeCheck.ToDouble(dt.Rows[j]["sendqty"]));
                                    AddParam(Cmd, "@nosendqty", TypeCheck.ToDouble(dt.Rows[j]["nosendqty"]));
                                    AddParam(Cmd, "@backqty", TypeCheck.ToDouble(dt.Rows[j]["backqty"]));
                                    AddParam(Cmd, "@isgetmat", dt.Rows[j]["isgetmat"]);
                                    AddParam(Cmd, "@isnogetmat", dt.Rows[j]["isnogetmat"]);
                                    AddParam(Cmd, "@isnomat", dt.Rows[j]["isnomat"]);
                                    AddParam(Cmd, "@isbeyondmat", dt.Rows[j]["isbeyondmat"]);
                                    AddParam(Cmd, "@comment", dt.Rows[j]["comment"]);
                                    AddParam(Cmd, "@note", dt.Rows[j]["note"]);
                                    AddParam(Cmd, "@remark", dt.Rows[j]["remark"]);
                                    // The sheet's ppartdesc, psizes and vendname are kept in
                                    // tmpcol1 to tmpcol3, which the imported-data select later
                                    // returns under those same names in place of joining product
                                    // and vendor tables.
                                    AddParam(Cmd, "@tmpcol1", dt.Rows[j]["ppartdesc"]);
                                    AddParam(Cmd, "@tmpcol2", dt.Rows[j]["psizes"]);
                                    AddParam(Cmd, "@tmpcol3", dt.Rows[j]["vendname"]);
                                    // bafilename is stored as filename1, which the flag update
                                    // below turns into isbapic.
                                    AddParam(Cmd, "@filename1", dt.Rows[j]["bafilename"]);
                                    AddParam(Cmd, "@odfilename", dt.Rows[j]["odfilename"]);
                                    AddParam(Cmd, "@pdfilename", dt.Rows[j]["pdfilename"]);
                                    AddParam(Cmd, "@pdpicname", dt.Rows[j]["pdpicname"]);

                                    Cmd.ExecuteNonQuery();
                                }
                            }
                        }
                        if (excelfile.Tables[0].Rows.Count > 0)
                        {
                            // Derives four 0/1 flags from whether each file-name column is
                            // non-empty; a NULL name gives 0 as well, because NULL<>'' is not
                            // true.
                            Cmd.CommandText = "update apdscenevendInfoi set isbapic=case when filename1<>'' then 1 else 0 end,isodpic=case when odfilename<>'' then 1 else 0 end,ispdfile=case when pdfilename<>'' then 1 else 0 end,ispdpic=case when pdpicname<>'' then 1 else 0 end where refno=@refno";

                            Cmd.Parameters.Clear();

                            AddParam(Cmd, "@refno", refno);

                            Cmd.ExecuteNonQuery();
                        }
                    }
                }

                // times is the freshness window in minutes, applied to createdt below.
                times = TypeCheck.ToDouble(hostdoc.Tables[0].Rows[0]["times"]);

                // Page window example: pageno 2 and pagesize 10 select sortno above 20 and up to
                // 30; only this page's rows decide freshness. pageno and pagesize are ints joined
                // into the SQL text.
                Cmd.CommandText = "select maxdt=max(createdt),mindt=min(createdt) from  apdscenevendInfoi where refno=@refno and sortno>" + pageno * pagesize + " and sortno<=" + (pageno + 1) * pagesize;

                Cmd.CommandType = CommandType.Text;

                Cmd.Parameters.Clear();

                AddParam(Cmd, "@refno", refno);

                dsCmd = new SqlDataAdapter(Cmd);

                DataSet cdt = new DataSet();

                dsCmd.Fill(cdt);

                bool isvalid = false;

                if (cdt.Tables[0].Rows.Count > 0 && Convert.IsDBNull(cdt.Tables[0].Rows[0]["maxdt"]) == false)
                {
                    createdt = Convert.ToDateTime(cdt.Tables[0].Rows[0]["maxdt"]);

                    // Example: a newest createdt of 10:00 with times 30 keeps the page valid until
                    // 10:30. An oldest createdt in year 1900 marks rows reset by GetSearch and
                    // makes the page invalid whatever its age.
                    isvalid = createdt.AddMinutes(times) > DateTime.Now && Convert.ToDateTime(cdt.Tables[0].Rows[0]["mindt"]).Year != 1900;
                }

                // Re-analysis runs only for non-imported data; an imported page is returned as
                // stored even when stale.
                if (isvalid == false && Convert.ToBoolean(hostdoc.Tables[0].Rows[0]["isoutdata"]) == false)
                {
                    //NOT EXISTS OR TIMEOUT,RE ONCE

                    Cmd.CommandType = CommandType.StoredProcedure;

                    Cmd.CommandText = "aimscenevendanalysis_sp";

                    Cmd.Parameters.Clear();

                    Cmd.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;

                    Cmd.Parameters.Add("@pageno", SqlDbType.Int).Value = pageno;

                    Cmd.Parameters.Add("@pagesize", SqlDbType.Int).Value = pagesize;

                    Cmd.ExecuteNonQuery();

                    Cmd.CommandType = CommandType.Text;

                    Cmd.Parameters.Clear();
                }

                //***********************************分页

                Cmd.CommandText = "select count(*) from apdscenevendInfoi where refno=@refno and sortno<>0";

                Cmd.Parameters.Clear();

                AddParam(Cmd, "@refno", refno);

                result = Cmd.ExecuteScalar();

                // Clamps pageno to the last page. Example: 25 rows and pagesize 10 give a last
                // index of (25-1)/10 = 2, so pageno 3 or more becomes 2. With 0 rows, (0-1)/10
                // truncates to 0, so any page becomes 0. A pagesize of 0 throws
                // DivideByZeroException, which ends in the catch.
                if (pageno >= (Convert.ToInt32(result) - 1) / pagesize + 1)
                    pageno = (Convert.ToInt32(result) - 1) / pagesize;

                if (Convert.ToBoolean(hostdoc.Tables[0].Rows[0]["isoutdata"]) == false)
                {
                    // Live data joins the product table for part description and size and the
                    // vendor table for short name, defaulting each to ''; imported data returns
                    // tmpcol1 to tmpcol3 under the same aliases, so both shapes have the same
                    // attribute names.
                    Cmd.CommandText = "select a.*,ppartdesc=isnull(b.partdesc,''),psizes=isnull(b.sizes,''),vendname=isnull(c.shortname,'') from apdscenevendInfoi a left outer join abaproddocu b on a.ppartno=b.partno left outer join aacvend c on a.vendno=c.vendno where a.refno=@refno and a.sortno>" + pageno * pagesize + " and a.sortno<=" + (pageno + 1) * pagesize + " order by a.sortno";
                }
                else
                {
                    Cmd.CommandText = "select a.*,ppartdesc=a.tmpcol1,psizes=a.tmpcol2,vendname=a.tmpcol3 from apdscenevendInfoi a where a.refno=@refno and a.sortno>" + pageno * pagesize + " and a.sortno<=" + (pageno + 1) * pagesize + " order by a.sortno";
                }

                Cmd.CommandType = CommandType.Text;

                dsCmd = new SqlDataAdapter(Cmd);

                ds = new DataSet();

                dsCmd.Fill(ds);

                // ConvertXml.NodesToAttributes, not this class's private overload, builds the
                // document; pageinfo is then appended under its root element.
                xmldoc = ConvertXml.NodesToAttributes(ds);

                XmlElement xmlpage;

                xmlpage = xmldoc.CreateElement("pageinfo");

                xmlpage.SetAttribute("pageno", Convert.ToString(pageno));

                xmlpage.SetAttribute("recordcount", Convert.ToString(result));

                xmldoc.DocumentElement.AppendChild(xmlpage);

                // Commit follows the read, so the procedure writes and the returned page come from
                // one transaction.
                SqlHelper.SqlCommit(Cmd);

                ds.Dispose();

                strResult = xmldoc.InnerXml;
            }
            catch (Exception e)
            {
                SqlHelper.SqlRollback(Cmd);
                strResult = "error:" + e.Message;
            }

            return strResult;
        }
        #endregion

        #region 


        /// <summary>
        /// Asks a remote TPSService for pictures of the distinct parent part numbers on one page.
        /// The base address comes from asycompany.sub4, the first service argument from sub6, and
        /// the third from the user's stored password after ConvertXml.DeCode. Returns the service's
        /// XML reply, "" when the company query yields other than one table, or an exception
        /// message; the finally block ends the command on every path.
        /// </summary>
        public static string GetRemotePic(string refno, string userno, int pageno, int pagesize, string dbstr)
        {
            SqlDataAdapter ada = null;

            DataSet ds = new DataSet();

            Object ccode = null;

            XmlDocument xmldoc = new System.Xml.XmlDocument();

            xmldoc.XmlResolver = null;

            SqlCommand Cmd = SqlHelper.GetCommand1(dbstr);

            try
            {
                Cmd.CommandText = "select sub4,sub6 from asycompany";

                Cmd.CommandType = CommandType.Text;

                ada = new SqlDataAdapter(Cmd);

                ds = new DataSet();

                ada.Fill(ds);

                // A single select fills exactly one table even when it has no rows; an empty
                // company table then makes Rows[0] throw, and the message is returned.
                if (ds.Tables.Count == 1)
                {
                    string webUrl = ds.Tables[0].Rows[0][0].ToString();

                    string lnkname = ds.Tables[0].Rows[0][1].ToString();

                    Cmd.CommandText = "select [password] from asyuser where userno=@userno";

                    Cmd.Parameters.Clear();

                    AddParam(Cmd, "@userno", userno);

                    // ExecuteScalar returns null when userno has no row, so ToString throws and
                    // the exception message is returned.
                    ccode = Cmd.ExecuteScalar();

                    string hpassword = ccode.ToString();

                    hpassword = ConvertXml.DeCode(hpassword);

                    string tWebUrl = string.Empty;

                    if (webUrl != null)
                        tWebUrl = webUrl.Trim();
                    if (tWebUrl.StartsWith("/"))
                        tWebUrl = tWebUrl.Substring(1);
                    if (tWebUrl.ToLower().StartsWith("http://") == false && tWebUrl.ToLower().StartsWith("https://") == false)
                        tWebUrl = "http://" + tWebUrl;
                    if (tWebUrl.EndsWith("/"))
                        tWebUrl = tWebUrl + "services/TPSService?wsdl";
                    else
                        tWebUrl = tWebUrl + "/services/TPSService?wsdl";

                    // Uses the same sortno window as GetRpt, so the part list matches the page on
                    // screen; distinct removes repeated parent parts.
                    Cmd.CommandText = "select distinct ppartno as partno from apdscenevendInfoi where refno=@refno and sortno>" + pageno * pagesize + " and sortno<=" + (pageno + 1) * pagesize;

                    Cmd.CommandType = CommandType.Text;

                    Cmd.Parameters.Clear();

                    AddParam(Cmd, "@refno", refno);

                    ada = new SqlDataAdapter(Cmd);

                    DataSet clist = new DataSet();

                    ada.Fill(clist);

                    // Uses this class's private NodesToAttributes, giving an xml root with one row
                    // element per part; a row whose ppartno is NULL gets no partno attribute.
                    XmlDocument cxml = NodesToAttributes(clist);

                    GetoutdataXml SJService = new GetoutdataXml();

                    SJService.Url = tWebUrl;

                    // LoadXml parses the reply, so a reply that is not well-formed XML throws and
                    // its message is returned.
                    xmldoc.LoadXml(SJService.queryPartsPic(lnkname, userno, hpassword, cxml.InnerXml));

                    return xmldoc.InnerXml;

                }
                else
                {
                    return "";
                }

            }
            catch (Exception e)
            {
                return e.Message;
            }
            finally
            {
                SqlHelper.EndCommand(Cmd);
            }
        }
        #endregion

        #region 


        /// <summary>
        /// Returns the user list of refno as XML. dset1 holds a single refno row when any user row
        /// exists, and dset2 holds every user row with username taken from asyuser.lname;
        /// ConvertXml.AddChildNodes combines them. Any failure returns "error".
        /// </summary>
        public static string GetUser(string refno, string DBStr)
        {
            XmlDocument xmldoc = new System.Xml.XmlDocument();

            try
            {
                string strSql = "select top 1 refno from apdsceneInfouser where refno=@refno";

                DataSet dset1 = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, strSql, new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });

                strSql = "select a.*,b.lname as username from apdsceneInfouser a left outer join asyuser b on a.userno=b.userno  where refno=@refno";

                DataSet dset2 = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, strSql, new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });

                xmldoc = ConvertXml.AddChildNodes(dset1, dset2);

                dset1.Dispose();

                dset2.Dispose();

                return xmldoc.InnerXml;
            }
            catch
            {
                return "error";
            }
        }
        #endregion

        #region 保存

        /// <summary>
        /// Replaces the user list of refno in one transaction. The header z:row supplies refno and
        /// editmode. Existing rows are always deleted first, then each nested z:row is inserted
        /// unless editmode is "3", so mode 3 only clears the list. Returns "ok:" plus refno, or
        /// "10" after a rollback on any exception.
        /// </summary>
        public static string SaveUser(XmlDocument lDom, string DBStr)
        {
            string refno = "";

            StringBuilder oSB = new StringBuilder(lDom.InnerXml);


            // The resolver is cleared and the document is re-parsed from its own markup, so the
            // queries below run on that re-parsed content.
            lDom.XmlResolver = null;

            lDom.LoadXml(oSB.ToString());

            SqlCommand Cmd = SqlHelper.GetTranCommand1(DBStr);

            string strResult;

            try
            {
                Cmd.CommandType = CommandType.Text;

                XmlNamespaceManager xmlNamespaceMgr = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);

                XmlNodeList xmlNodes;

                XmlElement row;

                // The first z:row in document order is the header; the //z:row/z:row query below
                // matches only rows nested inside another z:row.
                row = (XmlElement)lDom.SelectSingleNode("//z:row", xmlNamespaceMgr);

                refno = row.GetAttribute("refno");

                Cmd.CommandText = "delete apdsceneInfouser where refno=@refno";

                Cmd.Parameters.Clear();

                AddParam(Cmd, "@refno", refno);

                Cmd.ExecuteNonQuery();

                xmlNodes = lDom.SelectNodes("//z:row/z:row", xmlNamespaceMgr);

                if (row.GetAttribute("editmode") != "3")
                {
                    for (int i = 0; i < xmlNodes.Count; i++)
                    {
                        row = (System.Xml.XmlElement)xmlNodes[i];

                        Cmd.CommandText = "insert apdsceneInfouser(refno,sortno,userno,display,lasteditby)values(@refno,@sortno,@userno,@display,@lasteditby)";

                        Cmd.Parameters.Clear();

                        AddParam(Cmd, "@refno", refno);

                        // sortno is taken from each row's tmpid attribute, so the stored order
                        // follows the order the caller numbered.
                        AddParam(Cmd, "@sortno", row.GetAttribute("tmpid"));

                        AddParam(Cmd, "@userno", row.GetAttribute("userno"));

                        AddParam(Cmd, "@display", row.GetAttribute("display"));

                        AddParam(Cmd, "@lasteditby", row.GetAttribute("lasteditby"));

                        Cmd.ExecuteNonQuery();
                    }
                }

                SqlHelper.SqlCommit(Cmd);

                strResult = "ok:" + refno;
            }
            catch
            {
                SqlHelper.SqlRollback(Cmd);

                strResult = "10";
            }
            return strResult;


        }
        #endregion


        #region 


        /// <summary>
        /// Checks whether userno is listed for refno with display=1: returns "one" when listed,
        /// "none" when not, and "error" on exception. A userno of "supervisor", compared after
        /// trimming and lower-casing, returns "one" without a query.
        /// </summary>
        public static string CheckUser(string refno, string userno, string DBStr)
        {
            SqlCommand Cmd = SqlHelper.GetCommand1(DBStr);

            try
            {
                // A null userno throws here, which returns "error".
                if (userno.Trim().ToLower() == "supervisor")
                {
                    return "one";
                }

                Cmd.CommandText = "select * from apdsceneInfouser where refno=@refno and userno=@userno and display=1";

                AddParam(Cmd, "@refno", refno);

                AddParam(Cmd, "@userno", userno);

                // ExecuteScalar gives null only when no row matches; a matching row whose first
                // column is NULL returns DBNull and still counts as listed.
                if (Cmd.ExecuteScalar() == null)
                {
                    return "none";
                }

                return "one";
            }
            catch
            {
                return "error";
            }
            finally
            {

                // Runs on every path, including the early "supervisor" return.
                SqlHelper.EndCommand(Cmd);
            }
        }
        #endregion

        #region 


        /// <summary>
        /// Encrypts the UTF-8 bytes of strText with DES, using the VAimsceneInfo.DesKey app setting
        /// as key and the IV below, and returns Base64; DesDecrypt reverses it with the same key
        /// and IV. The provider's defaults, CBC mode with PKCS7 padding, apply. Any failure,
        /// including a missing setting, returns the exception message instead of Base64.
        /// </summary>
        public static string DesEncrypt(string strText)
        {

            string strKey = ConfigurationManager.AppSettings["VAimsceneInfo.DesKey"];
            byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
            try
            {
                // PadLeft adds leading spaces up to 8 characters but never truncates; the UTF-8
                // key must be exactly 8 bytes, so a longer or multi-byte key makes CreateEncryptor
                // throw.
                byte[] byKey = System.Text.Encoding.UTF8.GetBytes(strKey.PadLeft(8));
                System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
                byte[] InputByteArray = System.Text.Encoding.UTF8.GetBytes(strText);

                System.IO.MemoryStream ms = new System.IO.MemoryStream();

                System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, des.CreateEncryptor(byKey, IV), System.Security.Cryptography.CryptoStreamMode.Write);

                cs.Write(InputByteArray, 0, InputByteArray.Length);

                // FlushFinalBlock writes the padded last block; without it ms would hold
                // incomplete ciphertext.
                cs.FlushFinalBlock();

                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        #endregion

        #region 


        /// <summary>
        /// Reverses DesEncrypt: Base64-decodes, decrypts with the same key and IV, and reads the
        /// bytes as UTF-8. Invalid Base64, a wrong key or bad padding each land in the catch, and
        /// the exception message is returned as the result.
        /// </summary>
        public static string DesDecrypt(string strText)
        {
            try
            {
                string strKey = ConfigurationManager.AppSettings["VAimsceneInfo.DesKey"];

                byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };

                byte[] inputByteArray = new byte[strText.Length];

                byte[] byKey = System.Text.Encoding.UTF8.GetBytes(strKey.PadLeft(8));

                System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();

                // This replaces the array created above, so its length comes from the decoded
                // Base64, not from strText.
                inputByteArray = Convert.FromBase64String(strText);

                System.IO.MemoryStream ms = new System.IO.MemoryStream();

                System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, des.CreateDecryptor(byKey, IV), System.Security.Cryptography.CryptoStreamMode.Write);

                cs.Write(inputByteArray, 0, inputByteArray.Length);

                cs.FlushFinalBlock();

                return System.Text.Encoding.UTF8.GetString(ms.ToArray());
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        #endregion

        #region 取出某項條件值唯一的數據

        /// <summary>
        /// NULL-aware equality used by SelectDistinct: two DBNull values match, a single DBNull
        /// never matches, and otherwise object.Equals decides, which for boxed values also needs
        /// the same type, so int 1 and long 1 differ.
        /// </summary>
        private static bool ColumnEqual(object objectA, object objectB)
        {
            if (objectA == DBNull.Value && objectB == DBNull.Value)
            {
                return (true);
            }
            if (objectA == DBNull.Value || objectB == DBNull.Value)
            {
                return (false);
            }
            return (objectA.Equals(objectB));
        }

        //取出某項條件值唯一的數據
        private static DataTable SelectDistinct(DataSet ds, string fieldName)
        {
            // Builds a one-column table of distinct fieldName values from the first table.
            // Select("", fieldName) sorts rows by that column, so equal values are adjacent and
            // each value is added only when it differs from the previous one. Example: A, B, A
            // sorts to A, A, B and gives A, B. lastValue starts as null, so the first row is
            // always added.
            DataTable table = new DataTable();

            table.Columns.Add(fieldName, ds.Tables[0].Columns[fieldName].DataType);
            object lastValue = null;

            foreach (DataRow dr in ds.Tables[0].Select("", fieldName))
            {
                if (lastValue == null || !(ColumnEqual(lastValue, dr[fieldName])))
                {
                    lastValue = dr[fieldName];
                    table.Rows.Add(new object[] { lastValue });
                }
            }
            return table;
        }
        #endregion

        #region xml--


        /// <summary>
        /// Wraps the DataSet in an XmlDataDocument so its rows appear as elements for the overload
        /// below.
        /// </summary>
        private static XmlDocument NodesToAttributes(DataSet ds)
        {
            return NodesToAttributes(new System.Xml.XmlDataDocument(ds));
        }


        /// <summary>
        /// Flattens each Table element into a row element under a new xml root, copying every
        /// direct child element as an attribute holding its text. Columns missing from the source
        /// XML, such as NULL values, produce no attribute.
        /// </summary>
        private static XmlDocument NodesToAttributes(XmlDocument xmldoc)
        {
            string transformData = "<xml></xml>";
            XmlNode node = null;
            XmlNode item = null;
            IEnumerator columns = null;
            XmlElement rowElement = null;

            XmlDocument newDom = new XmlDocument();
            newDom.Load(new System.IO.StringReader(transformData));

            // //Table matches only elements named exactly Table, the name a filled DataSet gives
            // its first result set; later result sets, named Table1 and up, are left out.
            XmlNodeList rowList = xmldoc.SelectNodes("//Table");
            IEnumerator rows = rowList.GetEnumerator();

            while (rows.MoveNext())
            {
                node = (XmlNode)rows.Current;
                columns = node.GetEnumerator();
                rowElement = newDom.CreateElement("row");
                while (columns.MoveNext())
                {
                    item = (XmlNode)columns.Current;
                    rowElement.SetAttribute(item.Name, item.InnerText);
                }
                newDom.DocumentElement.AppendChild(rowElement);
            }
            xmldoc = null;
            return newDom;
        }
        #endregion



        #region 


        /// <summary>
        /// Returns a production order line as XML with computed waitqty and ngqty attributes, or
        /// "10" when pdno has no apdprodh row with dook=1. Line data comes from apdprodi joined to
        /// its header, units, vendors, currency, product and personnel tables; the loop then
        /// queries per line on a separate non-transactional command. Exceptions return their
        /// message, and the command is ended in finally.
        /// </summary>
        public static string GetItemByPdno(string pdno, string pdseqno, string DBStr)
        {
            SqlCommand Cmd = SqlHelper.GetCommand1(DBStr);
            try
            {
                object pdstate = SqlHelper.ExecuteScalar(DBStr, CommandType.Text, "select pdno from apdprodh where pdno=@pdno and dook=1", new SqlParameter[] { new SqlParameter("@pdno", pdno ?? "") });

                if (pdstate == null)
                    return "10";

                // seqno is returned as text wrapped in braces, and the loop binds that same text
                // back as @seqno.
                string strSql = " select a.pdno,a.partno,a.partdesc,a.ppartno,seqno='{'+convert(varchar(38),a.seqno)+'}',a.sortno,a.pdqty,a.reqqty,a.unit,a.unitrate,a.sizes,a.finqty,a.sendqty,a.shiptono,a.openbom,a.routetype,a.finished,a.duedt,a.oprice,a.salerate,a.osum,a.psum,a.bomseqno,a.orefno,a.osortno,a.oreftype,a.oseqno,a.batno,a.tranfromno,b.pdref,b.dodt,b.doby,b.vendno,b.duedt,b.curcode,b.excrate,b.taxtype,b.taxrate,d.vendname,f.curdesc,a.remark,c.unitdesc,punitdesc=h.unitdesc,shipto=g.vendname,ppartdesc=i.partdesc,psizes=i.sizes,a.pers_no,persname=j.lastname,a.sizeof,b.pdmode from apdprodi a left outer join aacvend g on a.shiptono=g.vendno inner join apdprodh b on a.pdno=b.pdno left outer join abaunit c on a.unit=c.unitno left outer join aacvend d on b.vendno=d.vendno left outer join aaccurrency f on b.curcode=f.curcode left outer join abaproddocu i on a.ppartno=i.partno left outer join abaunit h on i.unit=h.unitno left outer join apepersdocu j on a.pers_no=j.pers_no where a.seqno=@pdseqno order by a.sortno";

                DataSet ds = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, strSql, new SqlParameter[] { new SqlParameter("@pdseqno", pdseqno ?? "") });

                XmlDocument xmldoc = new XmlDocument();

                xmldoc.LoadXml(ConvertXml.NodesToAttributes2(ds));

                XmlNamespaceManager xmlNamespaceMgr = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);

                XmlNodeList xmlNodes = xmldoc.SelectNodes("//z:row", xmlNamespaceMgr);

                XmlElement row = null;
                for (int i = 0; i < xmlNodes.Count; i++)
                {
                    row = (XmlElement)xmlNodes[i];

                    // waitqty starts at "0" and is built from four sums: the apiprodi sum replaces
                    // it, the apigeti sum (header tpichkno and tpdno empty) and the apichki sum
                    // (header tpdno empty) are added, and the apibacki sum is subtracted. Example:
                    // 50, 10, 5 and 3 give 62. A sum with no matching rows is NULL and skips its
                    // step.
                    row.SetAttribute("waitqty", "0");

                    // Parameters are cleared on each pass so @seqno is bound to the current row
                    // before its four sums run.
                    Cmd.Parameters.Clear();

                    AddParam(Cmd, "@seqno", row.GetAttribute("seqno"));

                    Cmd.CommandText = "select sum(sendqty) from apiprodi where oseqno=@seqno";

                    if (Convert.IsDBNull(Cmd.ExecuteScalar()) == false)
                    {
                        row.SetAttribute("waitqty", Convert.ToString(Cmd.ExecuteScalar()));
                    }

                    Cmd.CommandText = "select sum(a.sendqty) from apigeti a inner join apigeth b on a.pigetno=b.pigetno where a.oseqno=@seqno and b.tpichkno='' and b.tpdno=''";

                    if (Convert.IsDBNull(Cmd.ExecuteScalar()) == false)
                    {
                        row.SetAttribute("waitqty", Convert.ToString(Convert.ToDouble(Cmd.ExecuteScalar()) + Convert.ToDouble(row.GetAttribute("waitqty"))));
                    }

                    Cmd.CommandText = "select sum(a.sendqty) from apichki a inner join apichkh b on a.pichkno=b.pichkno where a.oseqno=@seqno and b.tpdno=''";

                    if (Convert.IsDBNull(Cmd.ExecuteScalar()) == false)
                    {
                        row.SetAttribute("waitqty", Convert.ToString(Convert.ToDouble(Cmd.ExecuteScalar()) + Convert.ToDouble(row.GetAttribute("waitqty"))));
                    }

                    Cmd.CommandText = "select sum(sendqty) from apibacki where oseqno=@seqno";

                    if (Convert.IsDBNull(Cmd.ExecuteScalar()) == false)
                    {
                        row.SetAttribute("waitqty", Convert.ToString(Convert.ToDouble(row.GetAttribute("waitqty")) - Convert.ToDouble(Cmd.ExecuteScalar())));
                    }
                    //查詢訂單缺料

                    row.SetAttribute("ngqty", "0");

                    // ngqty becomes "1" when any material row of this line has reqqty above recqty
                    // by more than 0.0001.
                    Cmd.CommandText = "select top 1 partno from apdprodmat where reqqty-recqty>0.0001 and pdseqno=@seqno";

                    if (Cmd.ExecuteScalar() != null)
                    {
                        row.SetAttribute("ngqty", "1");
                    }
                }

                ds.Dispose();

                return xmldoc.InnerXml;
            }
            catch (Exception e)
            {
                return e.Message;
            }
            finally
            {
                SqlHelper.EndCommand(Cmd);
            }

        }
        #endregion

        #region 


        /// <summary>
        /// Changes statemode for one detail row and its order line in one transaction. statemode
        /// "9" or "2" sets the detail to 1, the apdprodi line to 1 and its linked lines to 2, and
        /// returns "1". statemode "1" sets the detail to 9 and the line and linked lines to 0, and
        /// returns "9". Any other value changes nothing, still commits, and returns "9". Exceptions
        /// roll back and return "error".
        /// </summary>
        public static string AddState(string refno, string pdseqno, string statemode, string DBStr)
        {
            string strresult = "9";

            DataSet ds = new DataSet();

            DataSet dsd = new DataSet();

            SqlDataAdapter dsCmd = null;

            SqlCommand Cmd = SqlHelper.GetTranCommand1(DBStr);

            try
            {
                switch (statemode)
                {

                    case "9":
                    case "2":
                        Cmd.CommandText = "update apdscenevendInfoi set statemode=1 where refno=@refno and pdseqno=@pdseqno";
                        Cmd.Parameters.Clear();
                        AddParam(Cmd, "@refno", refno);
                        AddParam(Cmd, "@pdseqno", pdseqno);
                        // @refno and @pdseqno stay on the command for the next update and select;
                        // those apdprodi statements just don't reference @refno.
                        Cmd.ExecuteNonQuery();

                        Cmd.CommandText = "update apdprodi set statemode=1 where seqno=@pdseqno";
                        Cmd.ExecuteNonQuery();

                        // Linked lines are looked for only when this line has routetype '$', and
                        // only the first returned row's batno, shiptono and ppartno are used.
                        Cmd.CommandText = "select batno,shiptono,ppartno from apdprodi where seqno=@pdseqno and routetype='$'";

                        Cmd.CommandType = CommandType.Text;

                        dsCmd = new SqlDataAdapter(Cmd);

                        ds = new DataSet();

                        dsCmd.Fill(ds);

                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            // Linked lines are lines on any order whose vendor equals this line's
                            // shiptono and whose batno and ppartno match.
                            Cmd.CommandText = "select b.seqno from apdprodh a inner join apdprodi b on a.pdno=b.pdno where a.vendno=@shiptono and b.batno=@batno and b.ppartno=@ppartno";

                            Cmd.CommandType = CommandType.Text;

                            Cmd.Parameters.Clear();

                            AddParam(Cmd, "@shiptono", ds.Tables[0].Rows[0]["shiptono"]);

                            AddParam(Cmd, "@batno", ds.Tables[0].Rows[0]["batno"]);

                            AddParam(Cmd, "@ppartno", ds.Tables[0].Rows[0]["ppartno"]);

                            dsCmd = new SqlDataAdapter(Cmd);

                            dsd = new DataSet();

                            dsCmd.Fill(dsd);

                            for (int j = 0; j < dsd.Tables[0].Rows.Count; j++)
                            {
                                Cmd.CommandText = "update apdprodi set statemode=2 where seqno=@seqno";

                                Cmd.Parameters.Clear();

                                AddParam(Cmd, "@seqno", dsd.Tables[0].Rows[j][0]);

                                Cmd.ExecuteNonQuery();
                            }
                        }

                        strresult = "1";

                        break;

                    case "1":
                        Cmd.CommandText = "update apdscenevendInfoi set statemode=9 where refno=@refno and pdseqno=@pdseqno";
                        Cmd.Parameters.Clear();
                        AddParam(Cmd, "@refno", refno);
                        AddParam(Cmd, "@pdseqno", pdseqno);
                        Cmd.ExecuteNonQuery();

                        Cmd.CommandText = "update apdprodi set statemode=0 where seqno=@pdseqno";
                        Cmd.ExecuteNonQuery();

                        Cmd.CommandText = "select batno,shiptono,ppartno from apdprodi where seqno=@pdseqno and routetype='$'";

                        Cmd.CommandType = CommandType.Text;

                        dsCmd = new SqlDataAdapter(Cmd);

                        ds = new DataSet();

                        dsCmd.Fill(ds);

                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            Cmd.CommandText = "select b.seqno from apdprodh a inner join apdprodi b on a.pdno=b.pdno where a.vendno=@shiptono and b.batno=@batno and b.ppartno=@ppartno";

                            Cmd.CommandType = CommandType.Text;

                            Cmd.Parameters.Clear();

                            AddParam(Cmd, "@shiptono", ds.Tables[0].Rows[0]["shiptono"]);

                            AddParam(Cmd, "@batno", ds.Tables[0].Rows[0]["batno"]);

                            AddParam(Cmd, "@ppartno", ds.Tables[0].Rows[0]["ppartno"]);

                            dsCmd = new SqlDataAdapter(Cmd);

                            dsd = new DataSet();

                            dsCmd.Fill(dsd);

                            for (int j = 0; j < dsd.Tables[0].Rows.Count; j++)
                            {
                                Cmd.CommandText = "update apdprodi set statemode=0 where seqno=@seqno";

                                Cmd.Parameters.Clear();

                                AddParam(Cmd, "@seqno", dsd.Tables[0].Rows[j][0]);

                                Cmd.ExecuteNonQuery();
                            }
                        }
                        strresult = "9";

                        break;
                }
                // Commit also runs for an unrecognised statemode, in which nothing was written.
                SqlHelper.SqlCommit(Cmd);

                return strresult;
            }
            catch
            {
                SqlHelper.SqlRollback(Cmd);
                return "error";
            }

        }
        #endregion

        #region 


        /// <summary>
        /// Re-sorts the detail of refno through aimscenevendsort_sp with sortby, then returns one
        /// page as XML with pageinfo, as GetRpt does but with no transaction and no re-analysis.
        /// The isoutdata argument, compared case-insensitively with "true", picks between the same
        /// two select shapes as GetRpt. Errors return "error:" plus the message, and the command is
        /// ended in finally.
        /// </summary>
        public static string GetResRpt(string refno, string sortby, string isoutdata, int pageno, int pagesize, string DBStr)
        {
            XmlDocument xmldoc = new System.Xml.XmlDocument();

            SqlDataAdapter dsCmd = null;

            DataSet ds = new DataSet();

            SqlCommand Cmd = SqlHelper.GetCommand1(DBStr);

            try
            {
                Cmd.CommandType = CommandType.StoredProcedure;

                Cmd.CommandText = "aimscenevendsort_sp";

                Cmd.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;

                // sortby is a string bound to a TinyInt parameter; it is converted when the
                // command executes, so a non-numeric value throws and returns "error:".
                Cmd.Parameters.Add("@sortby", SqlDbType.TinyInt).Value = sortby;

                Cmd.Parameters.Add("@sortno", SqlDbType.Int).Value = 0;

                Cmd.ExecuteNonQuery();

                Cmd.CommandType = CommandType.Text;

                Cmd.Parameters.Clear();

                //***********************************分页

                Cmd.CommandText = "select count(*) from apdscenevendInfoi where refno=@refno and sortno<>0";

                AddParam(Cmd, "@refno", refno);

                object result = Cmd.ExecuteScalar();

                // Same clamp as GetRpt: 25 rows with pagesize 10 cap pageno at 2, and zero rows
                // give page 0.
                if (pageno >= (Convert.ToInt32(result) - 1) / pagesize + 1)
                    pageno = (Convert.ToInt32(result) - 1) / pagesize;

                // A null isoutdata throws here, which returns "error:" with the message.
                if (isoutdata.ToLower().Trim() != "true")
                {
                    Cmd.CommandText = "select a.*,ppartdesc=isnull(b.partdesc,''),psizes=isnull(b.sizes,''),vendname=isnull(c.shortname,'') from apdscenevendInfoi a left outer join abaproddocu b on a.ppartno=b.partno left outer join aacvend c on a.vendno=c.vendno where a.refno=@refno and a.sortno>" + pageno * pagesize + " and a.sortno<=" + (pageno + 1) * pagesize + " order by a.sortno";
                }
                else
                {
                    Cmd.CommandText = "select a.*,ppartdesc=a.tmpcol1,psizes=a.tmpcol2,vendname=a.tmpcol3 from apdscenevendInfoi a where a.refno=@refno and a.sortno>" + pageno * pagesize + " and a.sortno<=" + (pageno + 1) * pagesize + " order by a.sortno";
                }

                Cmd.CommandType = CommandType.Text;

                dsCmd = new SqlDataAdapter(Cmd);

                ds = new DataSet();

                dsCmd.Fill(ds);

                xmldoc = ConvertXml.NodesToAttributes(ds);

                XmlElement xmlpage;

                xmlpage = xmldoc.CreateElement("pageinfo");

                xmlpage.SetAttribute("pageno", Convert.ToString(pageno));

                xmlpage.SetAttribute("recordcount", Convert.ToString(result));

                xmldoc.DocumentElement.AppendChild(xmlpage);

                ds.Dispose();

                return xmldoc.InnerXml;
            }
            catch (Exception e)
            {
                return "error:" + e.Message;
            }
            finally
            {
                SqlHelper.EndCommand(Cmd);
            }
        }
        #endregion

        #region 


        /// <summary>
        /// Filters the detail of refno, then re-sorts, re-analyses and pages it in one transaction.
        /// All rows of refno are reset first, rows matching the given filters are marked with
        /// compid 'Y', then aimscenevendsort_sp and aimscenevendanalysis_sp run before the count,
        /// clamp and page select. Null or empty filter arguments are skipped. Returns XML, or
        /// "error:" plus the message after a rollback.
        /// </summary>
        public static string GetSearch(string refno, string sortby, string isoutdata, int pageno, int pagesize, string fbatno, string tbatno, string fdate, string tdate, string fduedt, string tduedt, string ppartno, string dbstr)
        {
            XmlDocument xmldoc = new System.Xml.XmlDocument();

            SqlDataAdapter dsCmd = null;

            DataSet ds = new DataSet();

            string condsql = "";

            SqlCommand Cmd = SqlHelper.GetTranCommand1(dbstr);

            try
            {
                // Filter parameters are bound before any statement text is set and stay on the
                // command through both updates; the reset update simply ignores the ones it
                // doesn't reference.
                if (fbatno != null && fbatno != "")
                {
                    condsql += " and batno>=@fbatno";
                    AddParam(Cmd, "@fbatno", fbatno);
                }

                if (tbatno != null && tbatno != "")
                {
                    condsql += " and batno<=@tbatno";
                    AddParam(Cmd, "@tbatno", tbatno);
                }

                if (fdate != null && fdate != "")
                {
                    // datediff(day, ...) compares calendar days, so the date bounds are inclusive
                    // and ignore time of day: a tdate still includes rows later on that same day.
                    // fduedt and tduedt work the same way on duedt.
                    condsql += " and datediff(day,@fdate,sdate)>=0";
                    AddParam(Cmd, "@fdate", fdate);
                }

                if (tdate != null && tdate != "")
                {
                    condsql += " and datediff(day,@tdate,sdate)<=0";
                    AddParam(Cmd, "@tdate", tdate);
                }

                if (fduedt != null && fduedt != "")
                {
                    condsql += " and datediff(day,@fduedt,duedt)>=0";
                    AddParam(Cmd, "@fduedt", fduedt);
                }

                if (tduedt != null && tduedt != "")
                {
                    condsql += " and datediff(day,@tduedt,duedt)<=0";
                    AddParam(Cmd, "@tduedt", tduedt);
                }

                if (ppartno != null && ppartno != "")
                {
                    // The part filter is a substring match on ppartno; % or _ in the input act as
                    // LIKE wildcards.
                    condsql += " and ppartno like '%'+@ppartno+'%'";
                    AddParam(Cmd, "@ppartno", ppartno);
                }

                AddParam(Cmd, "@refno", refno);

                // Resetting createdt to 1900-01-01 is what GetRpt's year-1900 check detects, and
                // rows left with sortno 0 fall outside the count(*) and every page window.
                Cmd.CommandText = "update apdscenevendInfoi set compid='',createdt='1900-01-01',sortno=0 where refno=@refno";

                Cmd.ExecuteNonQuery();

                Cmd.CommandText = "update apdscenevendInfoi set compid='Y' where refno=@refno" + condsql;

                Cmd.ExecuteNonQuery();

                // Filter parameters are removed before the procedures run, so each procedure gets
                // only its own parameters.
                Cmd.Parameters.Clear();

                Cmd.CommandType = CommandType.StoredProcedure;

                Cmd.CommandText = "aimscenevendsort_sp";

                Cmd.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;

                Cmd.Parameters.Add("@sortby", SqlDbType.TinyInt).Value = sortby;

                Cmd.Parameters.Add("@sortno", SqlDbType.Int).Value = 0;

                Cmd.ExecuteNonQuery();

                Cmd.CommandType = CommandType.Text;

                Cmd.Parameters.Clear();

                Cmd.CommandType = CommandType.StoredProcedure;

                Cmd.CommandText = "aimscenevendanalysis_sp";

                Cmd.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;

                Cmd.Parameters.Add("@pageno", SqlDbType.Int).Value = pageno;

                Cmd.Parameters.Add("@pagesize", SqlDbType.Int).Value = pagesize;

                Cmd.ExecuteNonQuery();

                Cmd.CommandType = CommandType.Text;

                Cmd.Parameters.Clear();

                //***********************************分页

                Cmd.CommandText = "select count(*) from apdscenevendInfoi where refno=@refno and sortno<>0";

                AddParam(Cmd, "@refno", refno);

                // Only rows with a nonzero sortno are counted, matching the page windows, which
                // start above 0.
                object result = Cmd.ExecuteScalar();

                if (pageno >= (Convert.ToInt32(result) - 1) / pagesize + 1)
                    pageno = (Convert.ToInt32(result) - 1) / pagesize;

                if (isoutdata.ToLower().Trim() != "true")
                {
                    Cmd.CommandText = "select a.*,ppartdesc=isnull(b.partdesc,''),psizes=isnull(b.sizes,''),vendname=isnull(c.shortname,'') from apdscenevendInfoi a left outer join abaproddocu b on a.ppartno=b.partno left outer join aacvend c on a.vendno=c.vendno where a.refno=@refno and a.sortno>" + pageno * pagesize + " and a.sortno<=" + (pageno + 1) * pagesize + " order by a.sortno";
                }
                else
                {
                    Cmd.CommandText = "select a.*,ppartdesc=a.tmpcol1,psizes=a.tmpcol2,vendname=a.tmpcol3 from apdscenevendInfoi a where a.refno=@refno and a.sortno>" + pageno * pagesize + " and a.sortno<=" + (pageno + 1) * pagesize + " order by a.sortno";
                }

                Cmd.CommandType = CommandType.Text;

                dsCmd = new SqlDataAdapter(Cmd);

                ds = new DataSet();

                dsCmd.Fill(ds);

                xmldoc = ConvertXml.NodesToAttributes(ds);

                XmlElement xmlpage;

                xmlpage = xmldoc.CreateElement("pageinfo");

                xmlpage.SetAttribute("pageno", Convert.ToString(pageno));

                xmlpage.SetAttribute("recordcount", Convert.ToString(result));

                xmldoc.DocumentElement.AppendChild(xmlpage);

                ds.Dispose();

                // Commit follows the read and the catch rolls back, so the reset, the marks and
                // the procedure writes are kept together or not at all.
                SqlHelper.SqlCommit(Cmd);

                return xmldoc.InnerXml;
            }
            catch (Exception e)
            {
                SqlHelper.SqlRollback(Cmd);
                return "error:" + e.Message;
            }
        }
        #endregion

        #region 參數

        //空值按空字串傳入
        private static void AddParam(SqlCommand cmd, string name, object value)
        {
            // DataRow cells arrive as DBNull when empty, so blank sheet cells and NULL columns
            // passed in from queries are stored as '' too.
            if (value == null || value == DBNull.Value)
            {
                value = "";
            }
            // AddWithValue infers the SQL type from the runtime type of the value, so a double
            // binds as float and a string as nvarchar.
            cmd.Parameters.AddWithValue(name, value);
        }
        #endregion


    }
}
