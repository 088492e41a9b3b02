/*
 * Manages a report-store feature in SQL Server. The header table apdrepstoreinfoh holds each
 * report's settings, keyed by refno, and apdrepstoreinfoi holds that report's item rows. SaveItem
 * maintains the header. GetRpt fills item rows, either through stored procedures or by importing
 * worksheet files from a shared directory, and GetSearch marks the rows that match filters and
 * re-sorts them; both then return one page of rows as rowset-style XML with a pageinfo element
 * added. GetUser, SaveUser and CheckUser maintain and test the per-user access list for a refno.
 * The public methods report failures as returned strings rather than exceptions.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Web;
using System.Data;
using System.Xml;
using System.Data.SqlClient;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;

namespace renrato.Components.IM
{
    public class VAimrepstoreinfo
    {
        /// <summary>
        /// Function code written into the aimviewuserinfo delete when SaveItem removes a report, so
        /// only that report's field-permission rows for this function are removed.
        /// </summary>
        protected const string Funcno = "IM_MANAGE_REPSTOREINFO";

        public VAimrepstoreinfo()
        {

        }

        /// <summary>
        /// Builds a string parameter and turns a null value into an empty string. Callers therefore
        /// always send '' rather than DBNull, and SQL comparisons such as refno='' behave
        /// consistently.
        /// </summary>
        private static SqlParameter Param(string name, string value)
        {
            return new SqlParameter(name, value ?? "");
        }

        private static void ResetParameters(SqlCommand cmd, string refno)
        {
            cmd.Parameters.Clear();
            cmd.Parameters.Add(Param("@refno", refno));
        }

        /// <summary>
        /// Reads the header row for one refno and returns it as XML. On any exception it returns
        /// the exception text instead of XML, so callers can only tell the two apart by content.
        /// </summary>
        public static string Getitem(string refno, string dbstr)
        {
            try
            {
                string strSql = "select * from apdrepstoreinfoh where refno=@refno";
                DataSet ds = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, strSql, new SqlParameter[] { Param("@refno", refno) });
                return ConvertXml.NodesToAttributes2(ds);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Inserts, updates or deletes one report header, depending on the editmode attribute of
        /// the first z:row in the posted rowset XML. Every change runs on one transactional
        /// command, so a failure rolls back the whole operation. Returns "ok:" plus refno on
        /// success, or the exception message on failure.
        /// </summary>
        public static string SaveItem(XmlDocument xmldoc, string dbstr)
        {
            string strMsg = "";
            string refno = "";
            SqlCommand cmd = SqlHelper.GetTranCommand1(dbstr);

            try
            {
                XmlNamespaceManager nsmgr = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
                // If the document has no matching row, thisnode is null and the next line throws;
                // the catch then rolls back and returns the message.
                XmlElement thisnode = (XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row", nsmgr);
                refno = thisnode.GetAttribute("refno");

                // All 16 text attributes become parameters whatever the mode. An attribute the row
                // lacks reads as an empty string, and the statements chosen below simply ignore
                // the parameters they don't use.
                string[] textFields = { "refno", "fvendno", "tvendno", "remark", "createby", "lasteditby", "sortby", "isbom", "isord", "planmater", "isgetmat", "issendmat", "isoutdata", "hostno", "docno", "ispuship" };
                foreach (string field in textFields)
                {
                    cmd.Parameters.Add(Param("@" + field, thisnode.GetAttribute(field)));
                }
                string[] numberFields = { "times", "pagetime", "fdatedays", "tdatedays", "cwidth", "pagesize", "picno" };
                foreach (string field in numberFields)
                {
                    cmd.Parameters.AddWithValue("@" + field, TypeCheck.ToDouble(thisnode.GetAttribute(field)));
                }

                // Only "1", "2" and "3" run a statement. Any other editmode executes nothing but
                // still commits and returns "ok:" plus refno.
                switch (thisnode.GetAttribute("editmode"))
                {
                    //新增
                    case "1":
                        strMsg = "insert into apdrepstoreinfoh(refno,fvendno,tvendno,remark,createby,lasteditby,times,pagetime,fdatedays,tdatedays,sortby,isbom,isord,cwidth,pagesize,picno,planmater,isgetmat,issendmat,isoutdata,hostno,docno,ispuship) "
                                + "values(@refno,@fvendno,@tvendno,@remark,@createby,@lasteditby,@times,@pagetime,@fdatedays,@tdatedays,@sortby,@isbom,@isord,@cwidth,@pagesize,@picno,"
                                + "@planmater,@isgetmat,@issendmat,@isoutdata,@hostno,@docno,@ispuship)";

                        cmd.CommandText = strMsg;
                        cmd.ExecuteNonQuery();
                        break;
                    //修改
                    case "2":
                        // The update never touches createby and stamps lasteditdt with the
                        // server's current time.
                        strMsg = "update apdrepstoreinfoh set fvendno=@fvendno,tvendno=@tvendno,"
                                + "remark=@remark,lasteditby=@lasteditby,times=@times,"
                                + "pagetime=@pagetime,fdatedays=@fdatedays,tdatedays=@tdatedays,"
                                + "sortby=@sortby,isbom=@isbom,isord=@isord,cwidth=@cwidth,"
                                + "pagesize=@pagesize,picno=@picno,planmater=@planmater,isgetmat=@isgetmat,"
                                + "issendmat=@issendmat,isoutdata=@isoutdata,hostno=@hostno,docno=@docno,ispuship=@ispuship,lasteditdt=getdate() "
                                + "where refno=@refno";
                        cmd.CommandText = strMsg;
                        cmd.ExecuteNonQuery();
                        break;
                    //删除
                    case "3":
                        // Deleting a report removes its header, all of its item rows and its
                        // field-permission rows, in the same transaction.
                        cmd.CommandText = "delete apdrepstoreinfoh where refno=@refno";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "delete apdrepstoreinfoi where refno=@refno";
                        cmd.ExecuteNonQuery();

                        //删除字段权限
                        cmd.CommandText = "delete aimviewuserinfo where refno=@refno and funcno='" + Funcno + "'";
                        cmd.ExecuteNonQuery();
                        break;
                }

                // The commit is reached only if every statement succeeded; an exception jumps to
                // the rollback instead.
                SqlHelper.SqlCommit(cmd);
                strMsg = "ok:" + refno;
            }
            catch (Exception ex)
            {
                SqlHelper.SqlRollback(cmd);
                strMsg = ex.Message;
            }

            return strMsg;
        }

        /// <summary>
        /// Returns one page of a report's item rows as XML. When analysistype is "0", it first
        /// rebuilds the rows: through aimrepstoreInfo_sp when the header's isoutdata flag is false,
        /// or otherwise by importing worksheets from the shared directory and data document named
        /// in the header. It then reruns aimrepstoreanalysis_sp only if the page is not recent
        /// enough, counts the sorted rows, clamps pageno and selects the page. Errors come back
        /// prefixed with "error:".
        /// </summary>
        public static string GetRpt(string refno, string fvendno, string tvendno,string sortby,string isoutdata, int pageno, int pagesize,string analysistype, string dbstr)
        {
            XmlDocument Xmldoc = new XmlDocument();
            SqlDataAdapter adapter = null;
            DataSet ds = new DataSet();
            double times = 0;
            // Placeholder date, overwritten only when the page has a createdt to read.
            DateTime maxdt=Convert.ToDateTime("1900-01-01");
            object obj = "";
            SqlCommand cmd1 = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                // The header row supplies hostno, docno, the cache lifetime (times) and isoutdata.
                // Later steps read Rows[0] directly, so a missing header throws and ends in the
                // catch.
                cmd1.CommandText = "select hostno,docno,times,isoutdata from apdrepstoreinfoh where refno=@refno";
                cmd1.CommandType = CommandType.Text;
                ResetParameters(cmd1, refno);
                adapter = new SqlDataAdapter(cmd1);
                DataSet dshost = new DataSet();
                adapter.Fill(dshost);
                if (analysistype == "0")
                {
                    // isoutdata false means the item rows come from the database through a stored
                    // procedure; true means they are imported from worksheet files.
                    if (!System.Convert.ToBoolean(dshost.Tables[0].Rows[0]["isoutdata"]))
                    {
                        cmd1.CommandType = CommandType.StoredProcedure;
                        cmd1.CommandText = "aimrepstoreInfo_sp";
                        cmd1.Parameters.Clear();
                        // The stored-procedure call gets a fresh parameter list with a typed
                        // @refno. Parameters are cleared again afterwards so the text commands
                        // that follow start from a clean state.
                        cmd1.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
                        cmd1.ExecuteNonQuery();
                        cmd1.CommandType = CommandType.Text;
                        cmd1.Parameters.Clear();
                    }
                    else
                    {
                        // Both the share and the document must be chosen in the header before an
                        // import can run; an empty value rolls back and returns an error message.
                        if (dshost.Tables[0].Rows.Count > 0 && dshost.Tables[0].Rows[0]["hostno"].ToString() == "")
                        {
                            SqlHelper.SqlRollback(cmd1);
                            return "error:請先選擇共享目錄!";
                        }
                        if (dshost.Tables[0].Rows.Count > 0 && dshost.Tables[0].Rows[0]["docno"].ToString() == "")
                        {
                            SqlHelper.SqlRollback(cmd1);
                            return "error:請先選擇數據文檔!";
                        }
                        cmd1.CommandText = "select hostname,directorydesc from aimdirsharedh where directoryno=@hostno";
                        cmd1.CommandType = CommandType.Text;
                        // @hostno is added beside the @refno still on the command. It stays there
                        // through the following queries, because only the row loop resets the
                        // parameters.
                        cmd1.Parameters.Add(Param("@hostno", Convert.ToString(dshost.Tables[0].Rows[0]["hostno"])));
                        adapter = new SqlDataAdapter(cmd1);
                        DataSet dscomp = new DataSet();
                        adapter.Fill(dscomp);
                        if (dscomp.Tables[0].Rows.Count == 0)
                        {
                            SqlHelper.SqlRollback(cmd1);
                            return "error:共享目錄信息不存在!";
                        }

                        // Loads the data document's file entries, ordered by style. Only entries
                        // with style "0" are imported below.
                        cmd1.CommandText = "select b.style,b.filename,b.workbook from aimdatadocseth a inner join aimdatadocseti b on a.docno=b.docno where a.docno=@docno order by b.style";
                        cmd1.CommandType = CommandType.Text;
                        cmd1.Parameters.Add(Param("@docno", Convert.ToString(dshost.Tables[0].Rows[0]["docno"])));
                        adapter = new SqlDataAdapter(cmd1);
                        DataSet ds2dc = new DataSet();
                        adapter.Fill(ds2dc);
                        if (ds2dc.Tables[0].Rows.Count == 0)
                        {
                            SqlHelper.SqlRollback(cmd1);
                            return "error:數據文檔信息不存在";
                        }
                        // Existing item rows for this refno are removed before the import, so a
                        // rerun replaces the rows instead of duplicating them. Because this runs
                        // in the transaction, a failed import also restores the old rows.
                        cmd1.CommandText = "delete apdrepstoreinfoi where refno=@refno";
                        cmd1.ExecuteNonQuery();
                        // The directory path is built as two leading backslashes, then the
                        // hostname column, a slash and the directorydesc column. For example, host
                        // "srv" and desc "data" give \\srv/data, and each file name is then
                        // combined onto that path.
                        string strCompname = "\\\\" + dscomp.Tables[0].Rows[0][0].ToString() + "/" + dscomp.Tables[0].Rows[0][1].ToString();
                        string filepath = string.Empty;
                        for (int fi = 0; fi < ds2dc.Tables[0].Rows.Count; fi++)
                        {
                            if (ds2dc.Tables[0].Rows[fi][0].ToString() == "0")
                            {
                                filepath = System.IO.Path.Combine(strCompname, ds2dc.Tables[0].Rows[fi][1].ToString());
                                // Reads the worksheet named in the workbook column from that file.
                                // Each of its rows becomes one apdrepstoreinfoi row.
                                DataTable dt = ExcelHelper.Query(filepath, ds2dc.Tables[0].Rows[fi][2].ToString());

                                for (int i = 0; i < dt.Rows.Count; i++)
                                {
                                    cmd1.CommandText = "insert into apdrepstoreinfoi(refno,vendno,pdno,sdate,duedt,batno,odno,partno,partdesc,ppartno,ispremat,isnogetmat,isnomat,isbeyondmat,comment,note,remark,tmpcol1,tmpcol2,tmpcol3,bafilename,odfilename,pdfilename,pdpicname) "
                                                     + "values (@refno,@vendno,@pdno,@sdate,@duedt,@batno,@odno,@partno,@partdesc,@ppartno,@ispremat,@isnogetmat,@isnomat,@isbeyondmat,"
                                                     + "@comment,@note,@remark,@tmpcol1,@tmpcol2,@tmpcol3,@bafilename,@odfilename,@pdfilename,@pdpicname)";
                                    // Parameters are reset on every row, so each insert carries
                                    // exactly one set of values.
                                    ResetParameters(cmd1, refno);
                                    // Vendor numbers are upper-cased before they are stored.
                                    cmd1.Parameters.Add(Param("@vendno", dt.Rows[i]["vendno"].ToString().ToUpper()));
                                    cmd1.Parameters.Add(Param("@pdno", Convert.ToString(dt.Rows[i]["pdno"])));
                                    // Both dates are stored as yyyy-MM-dd strings. A cell that
                                    // cannot convert to a date throws, which rolls back the whole
                                    // import.
                                    cmd1.Parameters.Add(Param("@sdate", Convert.ToDateTime(dt.Rows[i]["sdate"]).ToString("yyyy-MM-dd")));
                                    cmd1.Parameters.Add(Param("@duedt", Convert.ToDateTime(dt.Rows[i]["duedt"]).ToString("yyyy-MM-dd")));
                                    cmd1.Parameters.Add(Param("@batno", Convert.ToString(dt.Rows[i]["batno"])));
                                    cmd1.Parameters.Add(Param("@odno", Convert.ToString(dt.Rows[i]["odno"])));
                                    cmd1.Parameters.Add(Param("@partno", Convert.ToString(dt.Rows[i]["partno"])));
                                    cmd1.Parameters.Add(Param("@partdesc", Convert.ToString(dt.Rows[i]["partdesc"])));
                                    cmd1.Parameters.Add(Param("@ppartno", Convert.ToString(dt.Rows[i]["ppartno"])));
                                    cmd1.Parameters.Add(Param("@ispremat", Convert.ToString(dt.Rows[i]["ispremat"])));
                                    cmd1.Parameters.Add(Param("@isnogetmat", Convert.ToString(dt.Rows[i]["isnogetmat"])));
                                    cmd1.Parameters.Add(Param("@isnomat", Convert.ToString(dt.Rows[i]["isnomat"])));
                                    cmd1.Parameters.Add(Param("@isbeyondmat", Convert.ToString(dt.Rows[i]["isbeyondmat"])));
                                    cmd1.Parameters.Add(Param("@comment", Convert.ToString(dt.Rows[i]["comment"])));
                                    cmd1.Parameters.Add(Param("@note", Convert.ToString(dt.Rows[i]["note"])));
                                    cmd1.Parameters.Add(Param("@remark", Convert.ToString(dt.Rows[i]["remark"])));
                                    // The worksheet's ppartdesc, psizes and vendname values are
                                    // kept in tmpcol1..3. The isoutdata page query later reads
                                    // them back under those names, in place of the joins used for
                                    // database rows.
                                    cmd1.Parameters.Add(Param("@tmpcol1", Convert.ToString(dt.Rows[i]["ppartdesc"])));
                                    cmd1.Parameters.Add(Param("@tmpcol2", Convert.ToString(dt.Rows[i]["psizes"])));
                                    cmd1.Parameters.Add(Param("@tmpcol3", Convert.ToString(dt.Rows[i]["vendname"])));
                                    cmd1.Parameters.Add(Param("@bafilename", Convert.ToString(dt.Rows[i]["bafilename"])));
                                    cmd1.Parameters.Add(Param("@odfilename", Convert.ToString(dt.Rows[i]["odfilename"])));
                                    cmd1.Parameters.Add(Param("@pdfilename", Convert.ToString(dt.Rows[i]["pdfilename"])));
                                    cmd1.Parameters.Add(Param("@pdpicname", Convert.ToString(dt.Rows[i]["pdpicname"])));
                                    cmd1.ExecuteNonQuery();
                                }
                            }
                        }
                        if (ds2dc.Tables[0].Rows.Count > 0)
                        {
                            // Sets each picture or file flag to 1 when its file-name column is
                            // non-empty, and to 0 otherwise, for every row of this refno.
                            cmd1.CommandText = "update apdrepstoreinfoi set isbapic=case when bafilename<>'' then 1 else 0 end,isodpic=case when odfilename<>'' then 1 else 0 end,ispdfile=case when pdfilename<>'' then 1 else 0 end,ispdpic=case when pdpicname<>'' then 1 else 0 end where refno=@refno";
                            ResetParameters(cmd1, refno);
                            cmd1.ExecuteNonQuery();
                        }
                    }
                }
                // times is the cache lifetime in minutes. It is compared against the newest
                // createdt on the requested page.
                times = TypeCheck.ToDouble(dshost.Tables[0].Rows[0]["times"]);
                // The page window is sortno in (pageno*pagesize, (pageno+1)*pagesize]. For
                // example, pageno 2 with pagesize 20 covers sortno 21 through 40. The numbers are
                // concatenated in; refno stays a parameter.
                cmd1.CommandText = "select maxdt=max(createdt),mindt=min(createdt) from  apdrepstoreinfoi where refno=@refno and sortno>" + pageno * pagesize + " and sortno<=" + (pageno + 1) * pagesize;
                cmd1.CommandType = CommandType.Text;
                ResetParameters(cmd1, refno);
                adapter = new SqlDataAdapter(cmd1);
                DataSet dsmaxdt = new DataSet();
                adapter.Fill(dsmaxdt);
                bool isCached = false;
                if (dsmaxdt.Tables[0].Rows.Count > 0 && !Convert.IsDBNull(dsmaxdt.Tables[0].Rows[0]["maxdt"]))
                {
                    maxdt = Convert.ToDateTime(dsmaxdt.Tables[0].Rows[0]["maxdt"]);
                    // The page counts as cached when its newest createdt plus times minutes is
                    // still in the future and no row on it has the 1900 createdt that GetSearch
                    // writes when it resets rows. For example, maxdt 10:00 with times 30 stays
                    // cached until 10:30.
                    if (maxdt.AddMinutes(times) > DateTime.Now )
                    {
                        if(Convert.ToDateTime(dsmaxdt.Tables[0].Rows[0]["mindt"]).Year != 1900)
                        isCached = true;
                    }
                }

                // Analysis reruns only for database-sourced reports whose page is not cached.
                // Imported reports never reach this procedure here.
                if (!isCached && !System.Convert.ToBoolean(dshost.Tables[0].Rows[0]["isoutdata"]))
                {
                    cmd1.CommandType = CommandType.StoredProcedure;
                    cmd1.CommandText = "aimrepstoreanalysis_sp";
                    cmd1.Parameters.Clear();
                    cmd1.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
                    cmd1.Parameters.Add("@pageno", SqlDbType.Int).Value = pageno;
                    cmd1.Parameters.Add("@pagesize", SqlDbType.Int).Value = pagesize;
                    cmd1.ExecuteNonQuery();
                    cmd1.CommandType = CommandType.Text;
                    cmd1.Parameters.Clear();

                }
                // Rows with sortno 0 are left out of the count; GetSearch sets every row to 0
                // before re-sorting.
                cmd1.CommandText = "select count(*) from apdrepstoreinfoi where refno=@refno and sortno<>0";
                ResetParameters(cmd1, refno);
                obj = cmd1.ExecuteScalar();

                // Clamps pageno to the last page using integer division. For example, a count of
                // 45 with pagesize 20 gives 44/20+1 = 3 pages, so pageno 5 becomes 2. A count of 0
                // gives pageno 0. A pagesize of 0 throws and ends in the catch.
                if(pageno>=(Convert.ToInt32(obj)-1)/pagesize+1)
                {
                    pageno = (Convert.ToInt32(obj) - 1) / pagesize;
                }

                if (!System.Convert.ToBoolean(dshost.Tables[0].Rows[0]["isoutdata"]))
                {
                    // Database-sourced rows take their part description, sizes and vendor short
                    // name from joins, with '' when there is no match.
                    cmd1.CommandText = "select a.*,ppartdesc=isnull(b.partdesc,''),psizes=isnull(b.sizes,''),vendname=isnull(c.shortname,'') from apdrepstoreinfoi a left outer join abaproddocu b on a.ppartno=b.partno left outer join aacvend c on a.vendno=c.vendno where a.refno=@refno and a.sortno>" + pageno * pagesize + " and a.sortno<=" + (pageno + 1) * pagesize + " order by a.sortno";
                }
                else
                {
                    cmd1.CommandText = "select a.*,ppartdesc=a.tmpcol1,psizes=a.tmpcol2,vendname=a.tmpcol3 from apdrepstoreinfoi a where a.refno=@refno and a.sortno>" + pageno * pagesize + " and a.sortno<=" + (pageno + 1) * pagesize + " order by a.sortno";
                }
                cmd1.CommandType = CommandType.Text;
                adapter = new SqlDataAdapter(cmd1);
                ds = new DataSet();
                adapter.Fill(ds);
                Xmldoc = ConvertXml.NodesToAttributes(ds);
                // A pageinfo element records the page actually returned, possibly clamped, and the
                // total number of sorted rows, so the caller can page correctly.
                XmlElement te = Xmldoc.CreateElement("pageinfo");
                te.SetAttribute("pageno", Convert.ToString(pageno));
                te.SetAttribute("recordcount", Convert.ToString(obj));
                Xmldoc.DocumentElement.AppendChild(te);
                SqlHelper.SqlCommit(cmd1);
                ds.Dispose();
                return Xmldoc.InnerXml;
            }
            catch (System.Exception ex)
            {
                SqlHelper.SqlRollback(cmd1);
                return "error:" + ex.Message;
            }
        }

        /// <summary>
        /// Runs apdrepstoremat_sp for a refno and seqno on a transactional command, fills a DataSet
        /// from its result and returns that as XML. Any changes the procedure makes are committed
        /// only after the fill succeeds. On failure it rolls back and returns the exception
        /// message.
        /// </summary>
        public static string GetMatList(string refno,string seqno,string dbstr)
        {
            SqlDataAdapter adapter = null;
            SqlCommand cmd1 = SqlHelper.GetTranCommand1(dbstr);

            try
            {
                cmd1.CommandType = CommandType.StoredProcedure;
                cmd1.CommandText = "apdrepstoremat_sp";
                cmd1.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
                cmd1.Parameters.Add("@seqno", SqlDbType.VarChar, 39).Value = seqno;
                adapter = new SqlDataAdapter();
                DataSet ds = new DataSet();
                adapter.SelectCommand = cmd1;
                adapter.Fill(ds);
                cmd1.CommandType = CommandType.Text;
                cmd1.Parameters.Clear();

                SqlHelper.SqlCommit(cmd1);
                return ConvertXml.NodesToAttributes2(ds);
            }
            catch (Exception ex)
            {
                SqlHelper.SqlRollback(cmd1);
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the item lines for one pdno and batno as XML, each annotated with waitqty and
        /// ngqty. It returns "10" when no header with that pdno and dook=1 exists, and the
        /// exception message on any other failure. The per-line queries run on a separate command
        /// that is ended in finally, including after the early return.
        /// </summary>
        public static string GetItemByPdno(string pdno,string batno,string DBStr)
        {
            SqlCommand cmd = SqlHelper.GetCommand1(DBStr);
            try
            {
                object objcount = SqlHelper.ExecuteScalar(DBStr, CommandType.Text, "select pdno from apdprodh where pdno=@pdno and dook=1", new SqlParameter[] { Param("@pdno", pdno) });
                // ExecuteScalar yields null when the query returns no row, which is how a missing
                // or unconfirmed header is detected.
                if (objcount == null)
                {
                    return "10";
                }
                // seqno is wrapped in braces as a 38-character string. That braced value is what
                // the loop below passes as @seqno.
                string sql = " select a.pdno,a.partno,a.partdesc,a.ppartno,seqno='{'+convert(varchar(38),a.seqno)+'}',a.sortno,a.pdqty,a.reqqty,a.unit,a.unitrate,a.sizes,a.finqty,a.sendqty,"
                    + "a.shiptono,a.openbom,a.routetype,a.finished,a.duedt,a.oprice,a.salerate,a.osum,a.psum,a.bomseqno,a.orefno,a.osortno,a.oreftype,a.oseqno,a.batno,a.tranfromno,"
                    + "b.pdref,b.dodt,b.doby,b.vendno,b.duedt,b.curcode,b.excrate,b.taxtype,b.taxrate,d.vendname,f.curdesc,a.remark,c.unitdesc,punitdesc=h.unitdesc,shipto=g.vendname,"
                    + "ppartdesc=i.partdesc,psizes=i.sizes,a.pers_no,persname=j.lastname,a.sizeof,b.pdmode "
                    + "from apdprodi a left outer join aacvend g on a.shiptono=g.vendno inner join apdprodh b on a.pdno=b.pdno left outer join abaunit c on a.unit=c.unitno "
                    + "left outer join aacvend d on b.vendno=d.vendno left outer join aaccurrency f on b.curcode=f.curcode left outer join abaproddocu i on a.ppartno=i.partno "
                    + "left outer join abaunit h on i.unit=h.unitno left outer join apepersdocu j on a.pers_no=j.pers_no "
                    + "where a.pdno=@pdno and a.batno=@batno order by a.sortno";
                DataSet ds = null;
                ds = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, sql, new SqlParameter[] { Param("@pdno", pdno), Param("@batno", batno) });
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(ConvertXml.NodesToAttributes2(ds));
                XmlNamespaceManager nsmgr = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
                XmlNodeList xln = xmldoc.SelectNodes("//z:row", nsmgr);
                XmlElement ele = null;
                // For each line, waitqty sums sendqty from apiprodi, from apigeti rows whose
                // header has empty tpichkno and tpdno, and from apichki rows whose header has
                // empty tpdno, then subtracts apibacki. For example, 10 + 3 + 2 - 1 = 14. A sum
                // that is NULL because no rows matched is skipped, leaving the running value
                // unchanged.
                for (int i = 0; i < xln.Count; i++)
                {
                    ele = (XmlElement)xln[i];
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(Param("@seqno", ele.GetAttribute("seqno")));
                    ele.SetAttribute("waitqty", "0");
                    // Each sum query runs twice, once for the DBNull test and once to read the
                    // value.
                    cmd.CommandText = "select sum(sendqty) from apiprodi where oseqno=@seqno";
                    if (!Convert.IsDBNull(cmd.ExecuteScalar()))
                    {
                        ele.SetAttribute("waitqty", Convert.ToString(cmd.ExecuteScalar()));
                    }
                    cmd.CommandText = "select sum(a.sendqty) from apigeti a inner join apigeth b on a.pigetno=b.pigetno where a.oseqno=@seqno and b.tpichkno='' and b.tpdno=''";
                    if (!Convert.IsDBNull(cmd.ExecuteScalar()))
                    {
                        ele.SetAttribute("waitqty", Convert.ToString(Convert.ToDouble(cmd.ExecuteScalar()) + Convert.ToDouble(ele.GetAttribute("waitqty"))));
                    }
                    cmd.CommandText = "select sum(a.sendqty) from apichki a inner join apichkh b on a.pichkno=b.pichkno where a.oseqno=@seqno and b.tpdno=''";
                    if (!Convert.IsDBNull(cmd.ExecuteScalar()))
                    {
                        ele.SetAttribute("waitqty", Convert.ToString(Convert.ToDouble(cmd.ExecuteScalar()) + Convert.ToDouble(ele.GetAttribute("waitqty"))));
                    }
                    cmd.CommandText = "select sum(sendqty) from apibacki where oseqno=@seqno";
                    if (!Convert.IsDBNull(cmd.ExecuteScalar()))
                    {
                        ele.SetAttribute("waitqty", Convert.ToString(Convert.ToDouble(ele.GetAttribute("waitqty")) - Convert.ToDouble(cmd.ExecuteScalar())));
                    }

                    ele.SetAttribute("ngqty", "0");
                    // ngqty is "1" when any material row for this line still needs more than
                    // 0.0001 beyond what has been received, and "0" otherwise.
                    cmd.CommandText = "select top 1 partno from apdprodmat where reqqty-recqty>0.0001 and pdseqno=@seqno";
                    if (cmd.ExecuteScalar() != null)
                    {
                        ele.SetAttribute("ngqty", "1");
                    }

                }
                ds.Dispose();
                return xmldoc.InnerXml;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                SqlHelper.EndCommand(cmd);
            }
        }

        /// <summary>
        /// 得到人员列表，并标记某些人员已被选中
        /// </summary>
        /// <param name="refno">打印编码</param>
        /// <param name="DBStr">数据链接</param>
        /// <returns></returns>
        public static string GetUser(string refno, string DBStr)
        {
            // Returns the access list for a refno. dsPrint holds at most one row, which is present
            // only when the refno has users, and ds holds every user row with its display name
            // from asyuser. ConvertXml.AddChildNodes combines the two into the returned document.
            // Any failure returns "error".
            XmlDocument Xmldoc = new XmlDocument();
            try
            {
                string strSql = "select top 1 refno from apdrepstoreinfouser where refno=@refno";
                DataSet dsPrint = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, strSql, new SqlParameter[] { Param("@refno", refno) });

                strSql = "select a.*,b.lname as username from apdrepstoreinfouser a left outer join asyuser b on a.userno=b.userno " +
                    " where refno=@refno";
                DataSet ds = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, strSql, new SqlParameter[] { Param("@refno", refno) });
                Xmldoc = ConvertXml.AddChildNodes(dsPrint, ds);
                dsPrint.Dispose();
                ds.Dispose();
                return Xmldoc.InnerXml;
            }
            catch
            {
                return "error";
            }
        }

        /// <summary>
        /// 保存打印对象人员
        /// </summary>
        /// <param name="lDom">打印人员XML</param>
        /// <param name="DBStr">数据库链接</param>
        public static string SaveUser(XmlDocument lDom, string DBStr)
        {
            // Replaces a refno's user list. The first z:row supplies refno and editmode, and its
            // nested z:row elements are the users. Existing rows are always deleted first, so
            // editmode "3" leaves the list empty and any other mode rewrites it. Any failure rolls
            // back and returns "10" instead of the message.
            string refno = "";
            SqlCommand cmd = SqlHelper.GetTranCommand1(DBStr);
            try
            {
                cmd.CommandType = CommandType.Text;
                //第一行
                XmlNamespaceManager ns = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                XmlElement ele = (XmlElement)lDom.SelectSingleNode("//z:row", ns);
                refno = ele.GetAttribute("refno");
                // The delete runs before the editmode check, so an empty nested list also clears
                // the users.
                cmd.CommandText = "delete apdrepstoreinfouser where refno=@refno";
                ResetParameters(cmd, refno);
                cmd.ExecuteNonQuery();

                //row 下所有行
                XmlNodeList xln = lDom.SelectNodes("//z:row/z:row", ns);
                if (ele.GetAttribute("editmode") != "3")
                {
                    for (int i = 0; i < xln.Count; i++)
                    {
                        ele = (XmlElement)xln[i];
                        cmd.CommandText = "insert apdrepstoreinfouser(refno,sortno,userno,display,lasteditby)" +
                            "values( @refno,@sortno,@userno,@display,@lasteditby)";
                        ResetParameters(cmd, refno);
                        // The client's tmpid attribute becomes the stored sortno.
                        cmd.Parameters.Add(Param("@sortno", ele.GetAttribute("tmpid")));
                        cmd.Parameters.Add(Param("@userno", ele.GetAttribute("userno")));
                        cmd.Parameters.Add(Param("@display", ele.GetAttribute("display")));
                        cmd.Parameters.Add(Param("@lasteditby", ele.GetAttribute("lasteditby")));
                        cmd.ExecuteNonQuery();
                    }
                }
                SqlHelper.SqlCommit(cmd);
                return "ok:" + refno;
            }
            catch (Exception ex)
            {
                SqlHelper.SqlRollback(cmd);
                string a = ex.Message;
                return "10";
            }
        }

        /// <summary>
        /// 检查用户是否能打印
        /// </summary>
        /// <param name="refno">打印编码</param>
        /// <param name="userno">用户ID</param>
        /// <param name="DBStr">数据库链接</param>
        /// <returns></returns>
        public static string CheckUser(string refno, string userno, string DBStr)
        {
            SqlCommand cmd = SqlHelper.GetCommand1(DBStr);
            try
            {
                // The user name "supervisor", in any case and with surrounding spaces, is allowed
                // without a database lookup.
                if (userno.Trim().ToLower() == "supervisor")
                {
                    return "one";
                }
                else
                {
                    // A user may print only when a row exists for this refno and userno with
                    // display=1. ExecuteScalar returns null when there is no such row, which
                    // yields "none". A null userno throws on Trim and returns "error".
                    cmd.CommandText = "select * from apdrepstoreinfouser where refno=@refno and userno=@userno and display=1";
                    cmd.Parameters.Add(Param("@refno", refno));
                    cmd.Parameters.Add(Param("@userno", userno));
                    object obj = cmd.ExecuteScalar();
                    if (obj == null)
                    {
                        return "none";
                    }
                    else
                    {
                        return "one";
                    }
                }
            }
            catch
            {
                return "error";
            }
            finally
            {
                SqlHelper.EndCommand(cmd);
            }
        }

        //加密
        public static string DesEncrypt(string strText)
        {
            // The key comes from the VAimrepstoreinfo.DesKey app setting. If the setting is
            // missing, PadLeft throws inside the try and the exception message is returned.
            string strEncrKey = ConfigurationManager.AppSettings["VAimrepstoreinfo.DesKey"];
            byte[] iv = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
            try
            {
                // PadLeft(8) adds leading spaces to shorter keys. For example, "abc" becomes five
                // spaces plus "abc", which is 8 bytes. DES needs exactly 8 key bytes, so a longer
                // key or multi-byte characters make CreateEncryptor throw.
                byte[] key = Encoding.UTF8.GetBytes(strEncrKey.PadLeft(8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = Encoding.UTF8.GetBytes(strText);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(key, iv), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                // The ciphertext is returned as Base64, the form DesDecrypt expects. On failure
                // the exception message is returned in its place.
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }

        //解密
        public static string DesDecrypt(string strText)
        {
            try
            {
                // Must use the same setting, padding and IV as DesEncrypt, or decryption fails
                // with a padding or format error whose message is returned.
                string strEncrKey = ConfigurationManager.AppSettings["VAimrepstoreinfo.DesKey"];
                byte[] iv = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
                byte[] inputByteArray = new byte[strText.Length];
                byte[] key = Encoding.UTF8.GetBytes(strEncrKey.PadLeft(8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                inputByteArray = Convert.FromBase64String(strText);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(key, iv), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                return Encoding.UTF8.GetString(ms.ToArray());
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Compares two cell values: two DBNull values count as equal, exactly one DBNull as
        /// unequal, and anything else goes to Equals. Equals compares type as well as value, so an
        /// int 1 and a long 1 differ.
        /// </summary>
        private static bool ColumnEqual(object objectA, object objectB)
        {

            if (objectA == DBNull.Value && objectB == DBNull.Value) //  both are DBNull.Value
                return true;
            if (objectA == DBNull.Value || objectB == DBNull.Value)  //  only one is DBNull.Value
                return false;
            return (objectA.Equals(objectB));  // value type standard comparison
        }

        //查找按字段分类显示
        private static DataTable SelectDistinct(DataSet ds, string fieldName)
        {
            DataTable tbl = new DataTable();
            //添加字段
            tbl.Columns.Add(fieldName, ds.Tables[0].Columns[fieldName].DataType);
            object lastValue = null;
            foreach (DataRow dr in ds.Tables[0].Select("", fieldName))
            {
                // lastValue starts as null rather than DBNull, so the first row is always added.
                if (lastValue == null || !(ColumnEqual(lastValue, dr[fieldName])))
                {
                    lastValue = dr[fieldName];
                    tbl.Rows.Add(new object[] { lastValue });
                }
            }
            return tbl;
        }

        /// <summary>
        /// Wraps the DataSet in an XmlDataDocument so its rows can be read as XML elements, then
        /// reshapes them with the overload below.
        /// </summary>
        private static XmlDocument NodesToAttributes(DataSet ds)
        {
            XmlDataDocument xmldoc = new XmlDataDocument(ds);
            return NodesToAttributes(xmldoc);
        }

        /// <summary>
        /// Copies the ConvertXml.initData template and adds one rs:data element. For each element
        /// named Table1, it appends a z:row whose attributes are that element's child names and
        /// their text. For example, &lt;Table1&gt;&lt;refno&gt;A1&lt;/refno&gt;&lt;/Table1&gt;
        /// becomes a z:row with refno="A1". Elements named differently are not copied.
        /// </summary>
        private static XmlDocument NodesToAttributes(XmlDocument xmldoc)
        {
            XmlNode ss = null;
            XmlNode s = null;
            IEnumerator ilist = null;
            XmlElement ele = null;
            XmlElement row = null;

            XmlDocument newxmldoc = new XmlDocument();
            newxmldoc.Load(new StringReader(ConvertXml.initData));
            //改资料结构
            XmlNodeList xmlnodelist = xmldoc.SelectNodes("//Table1");
            IEnumerator xmlnodelistenum = xmlnodelist.GetEnumerator();
            ele = newxmldoc.CreateElement("rs", "data", "urn:schemas-microsoft-com:rowset");
            while (xmlnodelistenum.MoveNext())
            {
                ss = (XmlNode)xmlnodelistenum.Current;
                ilist = ss.GetEnumerator();
                row = newxmldoc.CreateElement("z", "row", "#RowsetSchema");
                while (ilist.MoveNext())
                {
                    s = (XmlNode)ilist.Current;
                    row.SetAttribute(s.Name, s.InnerText);

                }
                ele.AppendChild(row);
            }
            newxmldoc.DocumentElement.AppendChild(ele);
            xmldoc = null;
            return newxmldoc;

        }


        #region 查询
        /// <summary>
        /// Filters and re-sorts a report's item rows, then returns one page as XML, like GetRpt.
        /// Every row is first reset (compid '', createdt 1900-01-01, sortno 0) and matching rows
        /// are marked compid='Y'. aimrepstoresort_sp and aimrepstoreanalysis_sp then run, and the
        /// page is counted, clamped and selected within one transaction.
        /// </summary>
        public static string GetSearch(string refno, string sortby, string isoutdata, int pageno, int pagesize, string fbatno, string tbatno, 
            string fdate, string tdate, string fduedt, string tduedt, string ppartno, string dbstr)
        {
            XmlDocument Xmldoc = new XmlDocument();
            SqlDataAdapter adapter = null;
            DataSet ds = new DataSet();
            string swhere = "";
            SqlCommand cmd1 = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                // @refno goes on first so that the optional filter parameters below are added
                // beside it.
                ResetParameters(cmd1, refno);
                // Each non-empty filter adds one clause together with its parameter. Empty or null
                // values add nothing, so with no filters every row of the refno is marked.
                if (fbatno != null && fbatno != "")
                {
                    swhere = swhere + " and batno>=@fbatno";
                    cmd1.Parameters.Add(Param("@fbatno", fbatno));
                }
                if (tbatno != null && tbatno != "")
                {
                    swhere = swhere + " and batno<=@tbatno";
                    cmd1.Parameters.Add(Param("@tbatno", tbatno));
                }
                if (fdate != null && fdate != "")
                {
                    // The datediff tests compare whole calendar days. sdate must fall on or after
                    // fdate and on or before tdate, and duedt is bounded the same way.
                    swhere = swhere + " and datediff(day,@fdate,sdate)>=0";
                    cmd1.Parameters.Add(Param("@fdate", fdate));
                }
                if (tdate != null && tdate != "")
                {
                    swhere = swhere + " and datediff(day,@tdate,sdate)<=0";
                    cmd1.Parameters.Add(Param("@tdate", tdate));
                }
                if (fduedt != null && fduedt != "")
                {
                    swhere = swhere + " and datediff(day,@fduedt,duedt)>=0";
                    cmd1.Parameters.Add(Param("@fduedt", fduedt));
                }
                if (tduedt != null && tduedt != "")
                {
                    swhere = swhere + " and datediff(day,@tduedt,duedt)<=0";
                    cmd1.Parameters.Add(Param("@tduedt", tduedt));
                }
                if (ppartno != null && ppartno != "")
                {
                    // Matches any ppartno that contains the value.
                    swhere = swhere + " and ppartno like '%' + @ppartno + '%'";
                    cmd1.Parameters.Add(Param("@ppartno", ppartno));
                }
                // The 1900 createdt written here makes GetRpt treat these rows as not cached until
                // they are dated again.
                cmd1.CommandText = "update apdrepstoreinfoi set compid='',createdt='1900-01-01',sortno=0 where refno=@refno";
                cmd1.ExecuteNonQuery();
                cmd1.CommandText = "update apdrepstoreinfoi set compid='Y' where refno=@refno"+swhere;
                cmd1.ExecuteNonQuery();

                cmd1.CommandType = CommandType.StoredProcedure;
                cmd1.CommandText = "aimrepstoresort_sp";
                cmd1.Parameters.Clear();
                cmd1.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
                // sortby arrives as a string. It is converted to TinyInt when the command runs,
                // and a non-numeric value throws into the catch.
                cmd1.Parameters.Add("@sortby", SqlDbType.TinyInt).Value = sortby;
                cmd1.Parameters.Add("@sortno", SqlDbType.Int).Value = 0;
                cmd1.ExecuteNonQuery();
                cmd1.CommandType = CommandType.Text;
                cmd1.Parameters.Clear();

                // Parameters were cleared just before, so the analysis call carries only its own
                // three values.
                cmd1.CommandType = CommandType.StoredProcedure;
                cmd1.CommandText = "aimrepstoreanalysis_sp";
                cmd1.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
                cmd1.Parameters.Add("@pageno", SqlDbType.Int).Value = pageno;
                cmd1.Parameters.Add("@pagesize", SqlDbType.Int).Value = pagesize;
                cmd1.ExecuteNonQuery();
                cmd1.CommandType = CommandType.Text;
                cmd1.Parameters.Clear();

                cmd1.CommandText = "select count(*) from apdrepstoreinfoi where refno=@refno and sortno<>0";
                ResetParameters(cmd1, refno);
                object obj = cmd1.ExecuteScalar();

                if (pageno >= (Convert.ToInt32(obj) - 1) / pagesize + 1)
                {
                    pageno = (Convert.ToInt32(obj) - 1) / pagesize;
                }

                // Here the data source comes from the isoutdata argument, "true" in any case and
                // ignoring spaces, not from the header. Either query then selects the same page
                // window as in GetRpt.
                if (isoutdata.ToLower().Trim() != "true")
                {
                    cmd1.CommandText = "select a.*,ppartdesc=isnull(b.partdesc,''),psizes=isnull(b.sizes,''),vendname=isnull(c.shortname,'') from apdrepstoreinfoi a left outer join abaproddocu b on a.ppartno=b.partno left outer join aacvend c on a.vendno=c.vendno where a.refno=@refno and a.sortno>" + pageno * pagesize + " and a.sortno<=" + (pageno + 1) * pagesize + " order by a.sortno";
                }
                else
                {
                    cmd1.CommandText = "select a.*,ppartdesc=a.tmpcol1,psizes=a.tmpcol2,vendname=a.tmpcol3 from apdrepstoreinfoi a where a.refno=@refno and a.sortno>" + pageno * pagesize + " and a.sortno<=" + (pageno + 1) * pagesize + " order by a.sortno";
                }
                cmd1.CommandType = CommandType.Text;
                adapter = new SqlDataAdapter(cmd1);
                ds = new DataSet();
                adapter.Fill(ds);
                Xmldoc = ConvertXml.NodesToAttributes(ds);
                XmlElement te = Xmldoc.CreateElement("pageinfo");
                te.SetAttribute("pageno", Convert.ToString(pageno));
                te.SetAttribute("recordcount", Convert.ToString(obj));
                Xmldoc.DocumentElement.AppendChild(te);
                ds.Dispose();
                // The commit comes after the XML is built, so a failure while converting also
                // rolls back the resets and marks.
                SqlHelper.SqlCommit(cmd1);
                return Xmldoc.InnerXml;
            }
            catch (Exception ex)
            {
                SqlHelper.SqlRollback(cmd1);
                return "error:" + ex.Message;
            }
        }
        #endregion
    }
}
