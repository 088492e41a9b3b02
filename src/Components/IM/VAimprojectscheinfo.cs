/*
 * Reads, saves and builds paged report XML for schedule records keyed by refno, which are kept in
 * the header table aimprojectscheinfoh and the detail tables aimprojectscheinfoi and
 * aimprojectscheinfoii. SaveItem takes one z:row element and, according to its editmode, inserts,
 * updates or deletes the header inside a single transaction. A delete also clears both detail
 * tables and the aimviewuserinfo rows tagged with Funcno. GetRpt reads the header settings, can
 * store new date bounds and run aimprojectscheinfo_sp, and reruns aimprojectscheanalysis_sp when
 * the cached page looks stale. It then copies each page row's matching aimprojectscheinfoii
 * entries onto that row as numbered attributes, and GetbRptSub does the same for one seqno without
 * a transaction. An exception raised inside the try block of any of the four static methods comes
 * back to the caller as message text instead of being thrown.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;

using com.midarex.elvavan.DataAccessLayer;

using renrato.Components.common;

namespace renrato.Components.IM
{
    /// <summary>
    /// The working methods are all static and share no state except the Funcno constant, so callers
    /// never need an instance.
    /// </summary>
    public class VAimprojectscheinfo
    {
        /// <summary>
        /// SaveItem's delete branch uses this value to limit which aimviewuserinfo rows it removes
        /// to those of this function; being protected, it is also visible to subclasses.
        /// </summary>
        protected const string Funcno = "IM_MANAGE_PROJECTSCHEINFO";

        /// <summary>
        /// Has nothing to initialise, because every method takes its connection string as an
        /// argument.
        /// </summary>
        public VAimprojectscheinfo()
        {
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        private static string SqlStr(string value)
        {
            // Null becomes an empty string, and each single quote is doubled so the value cannot
            // close the surrounding SQL literal early; for example a'b becomes a''b, which SQL
            // reads back as a'b. Getitem, GetRpt and GetbRptSub use this helper, while SaveItem
            // instead doubles quotes across the whole XML document.
            return value == null ? "" : value.Replace("'", "''");
        }

        #region 交期排程表

        /// <summary>
        /// Returns the header rows for refno as the XML built by ConvertXml.NodesToAttributes2; on
        /// failure it returns only the exception message, so callers must tell the two apart by
        /// content.
        /// </summary>
        public static string Getitem(string refno, string dbstr)
        {
            try
            {
                // The N prefix makes the literal Unicode, so refno values outside the code page
                // compare correctly.
                DataSet ds = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, "select * from aimprojectscheinfoh where refno=N'" + SqlStr(refno) + "'");
                return ConvertXml.NodesToAttributes2(ds);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 新增、修改或删除交期排程表
        /// </summary>
        /// <param name="xmldoc">传入相应参数</param>
        /// <param name="dbstr"></param>
        /// <returns></returns>
        public static string SaveItem(XmlDocument xmldoc, string dbstr)
        {
            string strSql = "";
            string fduedt = "";
            string tduedt = "";
            string refno = "";
            string Msg;
            // The command carries a transaction; every statement below runs on it and is either
            // committed once at the end or rolled back in the catch. Because it is created before
            // the try, a failure here propagates to the caller instead of being returned as text.
            SqlCommand SqlCmd = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                // Every ' in the serialized document is doubled and the text is reparsed into the
                // same object, so the caller's XmlDocument is changed too. Each attribute read
                // afterwards already holds doubled quotes and is placed straight inside '...'
                // literals; applying SqlStr as well would double them twice. A remark of a'b is
                // stored as a''b in the statement text and saved as a'b.
                xmldoc.LoadXml(xmldoc.InnerXml.Replace("'", "''"));
                XmlNamespaceManager manager = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
                // Only the first z:row is used. If there is none, elem is null and the next
                // GetAttribute throws; the catch then rolls back and returns the message.
                XmlElement elem = (XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row", manager);
                // A date carrying a time part, such as yyyy-MM-ddTHH:mm:ss, keeps only its first
                // 10 characters (yyyy-MM-dd). Shorter values pass through unchanged, and a missing
                // attribute gives an empty string.
                if (elem.GetAttribute("fduedt").Length > 10)
                {
                    fduedt = elem.GetAttribute("fduedt").Substring(0, 10);
                }
                else
                {
                    fduedt = elem.GetAttribute("fduedt");
                }

                // The upper date bound is truncated the same way as the lower one.
                if (elem.GetAttribute("tduedt").Length > 10 )
                {
                    tduedt = elem.GetAttribute("tduedt").Substring(0, 10);
                }
                else
                {
                    tduedt = elem.GetAttribute("tduedt");
                }
                // Held for the success message; it already contains any doubled quotes from the
                // reparse above.
                refno = elem.GetAttribute("refno");
                // 1 inserts, 2 updates and 3 deletes. Any other value runs no statement but still
                // commits and returns the ok: message.
                switch (elem.GetAttribute("editmode"))
                {
                    case "1":
                        strSql = "insert into aimprojectscheinfoh(refno,fduedt,tduedt,fpartno,tpartno,remark,createby,lasteditby,times,pagetime,days,histday,sortby,isgreen,isblue,isyellow,isred,fbatno,tbatno,cwidth,ranks,ifshowppartno,levs,routetype1,routetype2,pagesize,ifshowpdqty,ifshownoqty,fvendno,tvendno,isdeptdesc) values(N'"
                                        + elem.GetAttribute("refno") + "',N'"
                                        + fduedt + "',N'"
                                        + tduedt + "',N'"
                                        + elem.GetAttribute("fpartno") + "',N'"
                                        + elem.GetAttribute("tpartno") + "',N'"
                                        + elem.GetAttribute("remark") + "',N'"
                                        + elem.GetAttribute("createby") + "',N'"
                                        + elem.GetAttribute("lasteditby") + "',"
                                        + TypeCheck.ToDouble(elem.GetAttribute("times")) + ","
                                        + TypeCheck.ToDouble(elem.GetAttribute("pagetime")) + ","
                                        + TypeCheck.ToDouble(elem.GetAttribute("days")) + ","
                                        + TypeCheck.ToDouble(elem.GetAttribute("histday")) + ",'"
                                        + elem.GetAttribute("sortby") + "','"
                                        + elem.GetAttribute("isgreen") + "','"
                                        + elem.GetAttribute("isblue") + "','"
                                        + elem.GetAttribute("isyellow") + "','"
                                        + elem.GetAttribute("isred") + "','"
                                        + elem.GetAttribute("fbatno") + "','"
                                        + elem.GetAttribute("tbatno") + "',"
                                        + TypeCheck.ToDouble(elem.GetAttribute("cwidth")) + ","
                                        + TypeCheck.ToDouble(elem.GetAttribute("ranks")) + ",'"
                                        + elem.GetAttribute("ifshowppartno") + "',"
                                        + TypeCheck.ToDouble(elem.GetAttribute("levs")) + ",'"
                                        + elem.GetAttribute("routetype1") + "','"
                                        + elem.GetAttribute("routetype2") + "',"
                                        + TypeCheck.ToDouble(elem.GetAttribute("pagesize")) + ",'"
                                        + elem.GetAttribute("ifshowpdqty") + "','"
                                        + elem.GetAttribute("ifshownoqty") + "','"
                                        + elem.GetAttribute("fvendno") + "','"
                                        + elem.GetAttribute("tvendno") + "',"
                                        + TypeCheck.ToDouble(elem.GetAttribute("isdeptdesc")) + ")";
                        SqlCmd.CommandText = strSql;
                        SqlCmd.ExecuteNonQuery();
                        break;
                    case "2":
                        // The update leaves refno and createby untouched and stamps lasteditdt
                        // with the server's getdate(). If no header matches refno, no row changes
                        // and no error is raised.
                        strSql = "update aimprojectscheinfoh set fduedt=N'"
                                        + fduedt + "',tduedt=N'"
                                        + tduedt + "',fpartno=N'"
                                        + elem.GetAttribute("fpartno") + "',tpartno=N'"
                                        + elem.GetAttribute("tpartno") + "',remark=N'"
                                        + elem.GetAttribute("remark") + "',lasteditby=N'"
                                        + elem.GetAttribute("lasteditby") + "',times="
                                        + TypeCheck.ToDouble(elem.GetAttribute("times")) + ",pagetime="
                                        + TypeCheck.ToDouble(elem.GetAttribute("pagetime")) + ",days="
                                        + TypeCheck.ToDouble(elem.GetAttribute("days")) + ",sortby = '"
                                        + elem.GetAttribute("sortby") + "',histday="
                                        + TypeCheck.ToDouble(elem.GetAttribute("histday")) + ",isgreen='"
                                        + elem.GetAttribute("isgreen") + "',isblue='"
                                        + elem.GetAttribute("isblue") + "',isyellow='"
                                        + elem.GetAttribute("isyellow") + "',isred='"
                                        + elem.GetAttribute("isred") + "',fbatno='"
                                        + elem.GetAttribute("fbatno") + "',tbatno='"
                                        + elem.GetAttribute("tbatno") + "',cwidth="
                                        + TypeCheck.ToDouble(elem.GetAttribute("cwidth")) + ",ranks="
                                        + TypeCheck.ToDouble(elem.GetAttribute("ranks")) + ",ifshowppartno='"
                                        + elem.GetAttribute("ifshowppartno") + "',levs="
                                        + TypeCheck.ToDouble(elem.GetAttribute("levs")) + ",routetype1='"
                                        + elem.GetAttribute("routetype1") + "',routetype2='"
                                        + elem.GetAttribute("routetype2") + "',pagesize="
                                        + TypeCheck.ToDouble(elem.GetAttribute("pagesize")) + ",ifshowpdqty='"
                                        + elem.GetAttribute("ifshowpdqty") + "',ifshownoqty='"
                                        + elem.GetAttribute("ifshownoqty") + "',fvendno='"
                                        + elem.GetAttribute("fvendno") + "',tvendno='"
                                        + elem.GetAttribute("tvendno") + "',isdeptdesc="
                                        + TypeCheck.ToDouble(elem.GetAttribute("isdeptdesc")) + ",lasteditdt=getdate() where refno='"
                                        + elem.GetAttribute("refno") + "'";
                        SqlCmd.CommandText = strSql;
                        SqlCmd.ExecuteNonQuery();
                        break;
                    // The header, both detail tables and the Funcno-tagged view rows are deleted
                    // in turn on the same transaction, so a failure in any statement rolls back
                    // the earlier deletes as well.
                    case "3":
                        //删除从表
                        SqlCmd.CommandText = "delete aimprojectscheinfoh where refno='" + elem.GetAttribute("refno") + "'";
                        SqlCmd.ExecuteNonQuery();
                        SqlCmd.CommandText = "delete aimprojectscheinfoi where refno='" + elem.GetAttribute("refno") + "'";
                        SqlCmd.ExecuteNonQuery();
                        SqlCmd.CommandText = "delete aimprojectscheinfoii where refno='" + elem.GetAttribute("refno") + "'";
                        SqlCmd.ExecuteNonQuery();
                        SqlCmd.CommandText = "delete aimviewuserinfo where refno='" + elem.GetAttribute("refno") + "' and funcno='" + VAimprojectscheinfo.Funcno + "'";
                        SqlCmd.ExecuteNonQuery();
                        break;
                }

                // Reached only after the chosen branch ran without throwing, so a branch is either
                // applied in full or not at all.
                SqlHelper.SqlCommit(SqlCmd);
                // Callers detect success by the ok: prefix followed by the refno.
                Msg = "ok:" + refno;
            }
            catch (Exception ex)
            {
                // Undoes every statement run so far in this call; the returned text is the bare
                // exception message without the ok: prefix.
                SqlHelper.SqlRollback(SqlCmd);
                Msg = ex.Message;
            }
            return Msg;
        }

        /// <summary>
        /// 交期排程报表
        /// </summary>
        /// <param name="refno">转入单据号</param>
        /// <param name="pageno">当前页号</param>
        /// <param name="pagesize">当前页面大小</param>
        /// <param name="analysistype">0:重排程算;1:目前排程</param>
        /// <param name="dbstr">数据库源</param>
        /// <returns></returns>
        public static string GetRpt(string refno, string fduedt, string tduedt, string sortby, int pageno, int pagesize, string analysistype, string dbstr)
        {
            // pageno is zero-based and selects rows with sortno > pageno*pagesize and <=
            // (pageno+1)*pagesize, so pageno 2 with pagesize 20 covers sortno 21 to 40... no: 41
            // to 60. A pagesize of 0 makes the page-count division below throw, which is caught
            // and returned with the error: prefix.
            SqlDataAdapter da = null;
            XmlDocument xmldoc = new XmlDocument();
            XmlDocument rxmldoc = new XmlDocument();
            XmlElement elem, elem1;
            XmlNodeList elemList, elemList1;
            DataSet ds = null;
            double times = 0;
            DateTime dt;
            dt = new DateTime();
            Object NumObj = null;

            // A transactional command is used so that the date update and the stored procedure
            // runs persist only if the whole report is built and committed.
            SqlCommand SqlCmd = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                //取出设定,做排程尝试计算时否需要重算
                SqlCmd.CommandText = "select times,ranks,isgreen,isblue,isyellow,isred,sortby from aimprojectscheinfoh where refno='" + SqlStr(refno) + "'";
                SqlCmd.CommandType = CommandType.Text;
                da = new SqlDataAdapter(SqlCmd);
                DataSet dsh = new DataSet();
                da.Fill(dsh);
                // With analysistype "0" the new date range is saved and aimprojectscheinfo_sp
                // rebuilds the schedule; any other value goes straight to the freshness check.
                if (analysistype == "0")
                {
                    SqlCmd.CommandText = "update aimprojectscheinfoh set fduedt='" + SqlStr(fduedt) + "',tduedt='" + SqlStr(tduedt) + "'  where refno='" + SqlStr(refno) + "'";
                    SqlCmd.ExecuteNonQuery();
                    //服务器端排程整理
                    SqlCmd.CommandType = CommandType.StoredProcedure;
                    SqlCmd.CommandText = "aimprojectscheinfo_sp";
                    // After each stored procedure call the parameters are cleared, so the shared
                    // command carries no leftover parameters into the next statement; the same
                    // pattern repeats below.
                    SqlCmd.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
                    SqlCmd.ExecuteNonQuery();
                    SqlCmd.CommandType = CommandType.Text;
                    SqlCmd.Parameters.Clear();
                }
                // times is added as minutes to the latest calculation time and acts as the window
                // during which a cached page is reused.
                times = TypeCheck.ToDouble(dsh.Tables[0].Rows[0]["times"]);
                //取出最近一次排程计算的时间
                SqlCmd.CommandText = "select maxdt=max(createdt),mindt=min(createdt) from  aimprojectscheinfoi where refno='" + SqlStr(refno) + "' and sortno>" + pageno * pagesize + " and sortno<=" + (pageno + 1) * pagesize;
                SqlCmd.CommandType = CommandType.Text;
                da = new SqlDataAdapter(SqlCmd);
                DataSet ds1 = new DataSet();
                da.Fill(ds1);
                // The cached page is reused only when it has rows, its newest createdt plus times
                // minutes is still in the future, and the year of its oldest createdt is not 1900.
                // For example, with times 30 a page last calculated 10 minutes ago is reused,
                // while one calculated 40 minutes ago is recalculated.
                bool needAnalysis = true;
                if (ds1.Tables[0].Rows.Count > 0 && ds1.Tables[0].Rows[0]["maxdt"] != DBNull.Value)
                {
                    dt = Convert.ToDateTime(ds1.Tables[0].Rows[0]["maxdt"]);
                    if (dt.AddMinutes(times) > System.DateTime.Now && Convert.ToDateTime(ds1.Tables[0].Rows[0]["mindt"]).Year != 1900)
                    {
                        needAnalysis = false;
                    }
                }
                if (needAnalysis)
                {
                    //没有排程结果或超过服务器排程的设定时间则做排程分析
                    SqlCmd.CommandType = CommandType.StoredProcedure;
                    // Recalculates only the requested page, sending refno, pageno and pagesize to
                    // the procedure.
                    SqlCmd.CommandText = "aimprojectscheanalysis_sp";
                    SqlCmd.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
                    SqlCmd.Parameters.Add("@pageno", SqlDbType.Int).Value = pageno;
                    SqlCmd.Parameters.Add("@pagesize", SqlDbType.Int).Value = pagesize;
                    SqlCmd.ExecuteNonQuery();
                    SqlCmd.CommandType = CommandType.Text;
                    SqlCmd.Parameters.Clear();
                }
                // Counts every detail row for refno; the same value is reported later as
                // recordcount.
                SqlCmd.CommandText = "select count(*) from aimprojectscheinfoi where refno='" + SqlStr(refno) + "'";
                NumObj = SqlCmd.ExecuteScalar();
                // The page count is (count-1)/pagesize+1, and while pageno is not below it, pageno
                // moves to the last page and that page is recalculated and recounted. With 45 rows
                // and pagesize 20 there are 3 pages, so a request for page 5 becomes page 2. With
                // 0 rows, integer division gives (-1)/20 = 0, so the page count is 1 and page 0 is
                // kept.
                while (pageno >= ((Convert.ToInt32(NumObj) - 1) / pagesize + 1))
                {
                    pageno = ((Convert.ToInt32(NumObj) - 1) / pagesize);
                    SqlCmd.CommandType = CommandType.StoredProcedure;
                    SqlCmd.CommandText = "aimprojectscheanalysis_sp";
                    SqlCmd.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
                    SqlCmd.Parameters.Add("@pageno", SqlDbType.Int).Value = pageno;
                    SqlCmd.Parameters.Add("@pagesize", SqlDbType.Int).Value = pagesize;
                    SqlCmd.ExecuteNonQuery();
                    SqlCmd.CommandType = CommandType.Text;
                    SqlCmd.Parameters.Clear();
                    SqlCmd.CommandText = "select count(*) from aimprojectscheinfoi where refno='" + SqlStr(refno) + "'";
                    NumObj = SqlCmd.ExecuteScalar();
                }
                //取出最近一次排程计算的结果内容并整理成报表显示格式文件
                SqlCmd.CommandText = "select a.* from aimprojectscheinfoi a where a.refno='" + SqlStr(refno) + "' and a.sortno>" + pageno * pagesize + " and a.sortno<=" + (pageno + 1) * pagesize + " order by a.sortno";
                SqlCmd.CommandType = CommandType.Text;
                da = new SqlDataAdapter(SqlCmd);
                DataSet ds2 = new DataSet();
                da.Fill(ds2);
                xmldoc = ConvertXml.NodesToAttributes(ds2);
                XmlNode xn = xmldoc.SelectSingleNode("//rs:data", ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable));
                elemList = xmldoc.SelectNodes("//rs:data/z:row", ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable));

                //取出最近一次排程计算的结果内容并找到相应的生产顺序,每个品号可用机台数做为水平显示项
                SqlCmd.CommandText = "select sortno,curlevel,ppartno,cpartno,cpartdesc,duedt,qty,style,pdqty,oseqno,isprodtype from aimprojectscheinfoii a where a.refno='" + SqlStr(refno) + "' and a.dook<>0 and exists(select seqno from aimprojectscheinfoi where refno='" + SqlStr(refno) + "' and sortno>" + pageno * pagesize + " and sortno<=" + (pageno + 1) * pagesize + " and '{'+convert(varchar(39),seqno)+'}'=a.oseqno) order by a.oseqno,a.sortno";
                SqlCmd.CommandType = CommandType.Text;
                da = new SqlDataAdapter(SqlCmd);
                ds = new DataSet();
                da.Fill(ds);
                rxmldoc = ConvertXml.NodesToAttributes(ds);
                for (int i = 0; i < elemList.Count; i++)
                {
                    elem = (XmlElement)elemList[i];
                    // Gathers this page row's entries from the detail document.
                    elemList1 = rxmldoc.SelectNodes("//z:row[@oseqno='" + TypeCheck.ChkSeqno(elem.GetAttribute("seqno")) + "']", ConvertXml.getNamespaceManager_rsz(rxmldoc.NameTable));
                    int num = 0, maxnum = 0, num1 = 0;
                    // maxnum is the smaller of the entry count and the header's ranks; ranks 3
                    // with 5 entries gives 3, and ranks 3 with 2 entries gives 2.
                    if (elemList1.Count >= Convert.ToInt16(dsh.Tables[0].Rows[0]["ranks"]))
                    {
                        maxnum = Convert.ToInt16(dsh.Tables[0].Rows[0]["ranks"]);
                    }
                    else
                    {
                        maxnum = elemList1.Count;
                    }
                    for (int i1 = 0; i1 < elemList1.Count; i1++)
                    {
                        elem1 = (XmlElement)elemList1[i1];
                        // A style "1" entry is skipped while every entry before it was also
                        // skipped (num1 == i1) and at least maxnum entries follow it. With 5
                        // style-1 entries and maxnum 3, entries 1 and 2 are skipped and entries 3,
                        // 4 and 5 fill columns _1 to _3 when isgreen is on. Later entries of other
                        // styles are not limited by this rule.
                        if (elem1.GetAttribute("style") == "1" && ((elemList1.Count - (i1 + 1)) >= maxnum) && num1 == i1)
                        {
                            num = 0;
                            num1 += 1;
                        }
                        else if (Convert.ToBoolean(dsh.Tables[0].Rows[0]["isgreen"]) && elem1.GetAttribute("style") == "1")
                        {
                            // Columns are numbered from _1. cpartdesc gets "[position/total]",
                            // where position counts all entries including skipped ones, for
                            // example [3/5]. duedt is reformatted as yyyy-MM-dd, and nosendqty is
                            // pdqty minus qty, so pdqty 100 and qty 40 give 60.
                            elem.SetAttribute("sortno_" + (num + 1), elem1.GetAttribute("sortno"));
                            elem.SetAttribute("curlevel_" + (num + 1), elem1.GetAttribute("curlevel"));
                            elem.SetAttribute("ppartno_" + (num + 1), elem1.GetAttribute("ppartno"));
                            elem.SetAttribute("cpartno_" + (num + 1), elem1.GetAttribute("cpartno"));
                            elem.SetAttribute("cpartdesc_" + (num + 1), elem1.GetAttribute("cpartdesc") + "[" + (i1 + 1) + "/" + elemList1.Count + "]");
                            elem.SetAttribute("duedt_" + (num + 1), Convert.ToDateTime(elem1.GetAttribute("duedt")).ToString("yyyy-MM-dd"));
                            elem.SetAttribute("qty_" + (num + 1), elem1.GetAttribute("qty"));
                            elem.SetAttribute("style_" + (num + 1), elem1.GetAttribute("style"));
                            elem.SetAttribute("pdqty_" + (num + 1), elem1.GetAttribute("pdqty"));
                            elem.SetAttribute("nosendqty_" + (num + 1), Convert.ToString(TypeCheck.ToDouble(elem1.GetAttribute("pdqty")) - TypeCheck.ToDouble(elem1.GetAttribute("qty"))));
                            //防止点击链接时找不出排程数据
                            elem.SetAttribute("isprodtype_" + (num + 1), elem1.GetAttribute("isprodtype"));
                            num += 1;
                        }
                        else if (Convert.ToBoolean(dsh.Tables[0].Rows[0]["isyellow"]) && elem1.GetAttribute("style") == "2")
                        {
                            // Writes the same column layout as the style 1 branch; only the flag
                            // and style value that select it differ.
                            elem.SetAttribute("sortno_" + (num + 1), elem1.GetAttribute("sortno"));
                            elem.SetAttribute("curlevel_" + (num + 1), elem1.GetAttribute("curlevel"));
                            elem.SetAttribute("ppartno_" + (num + 1), elem1.GetAttribute("ppartno"));
                            elem.SetAttribute("cpartno_" + (num + 1), elem1.GetAttribute("cpartno"));
                            elem.SetAttribute("cpartdesc_" + (num + 1), elem1.GetAttribute("cpartdesc") + "[" + (i1 + 1) + "/" + elemList1.Count + "]");
                            elem.SetAttribute("duedt_" + (num + 1), Convert.ToDateTime(elem1.GetAttribute("duedt")).ToString("yyyy-MM-dd"));
                            elem.SetAttribute("qty_" + (num + 1), elem1.GetAttribute("qty"));
                            elem.SetAttribute("style_" + (num + 1), elem1.GetAttribute("style"));
                            elem.SetAttribute("pdqty_" + (num + 1), elem1.GetAttribute("pdqty"));
                            elem.SetAttribute("nosendqty_" + (num + 1), Convert.ToString(TypeCheck.ToDouble(elem1.GetAttribute("pdqty")) - TypeCheck.ToDouble(elem1.GetAttribute("qty"))));
                            //防止点击链接时找不出排程数据
                            elem.SetAttribute("isprodtype_" + (num + 1), elem1.GetAttribute("isprodtype"));
                            num += 1;
                        }
                        else if (Convert.ToBoolean(dsh.Tables[0].Rows[0]["isblue"]) && elem1.GetAttribute("style") == "3")
                        {
                            // Writes the same column layout for style 3 entries when isblue is on.
                            elem.SetAttribute("sortno_" + (num + 1), elem1.GetAttribute("sortno"));
                            elem.SetAttribute("curlevel_" + (num + 1), elem1.GetAttribute("curlevel"));
                            elem.SetAttribute("ppartno_" + (num + 1), elem1.GetAttribute("ppartno"));
                            elem.SetAttribute("cpartno_" + (num + 1), elem1.GetAttribute("cpartno"));
                            elem.SetAttribute("cpartdesc_" + (num + 1), elem1.GetAttribute("cpartdesc") + "[" + (i1 + 1) + "/" + elemList1.Count + "]");
                            elem.SetAttribute("duedt_" + (num + 1), Convert.ToDateTime(elem1.GetAttribute("duedt")).ToString("yyyy-MM-dd"));
                            elem.SetAttribute("qty_" + (num + 1), elem1.GetAttribute("qty"));
                            elem.SetAttribute("style_" + (num + 1), elem1.GetAttribute("style"));
                            elem.SetAttribute("pdqty_" + (num + 1), elem1.GetAttribute("pdqty"));
                            elem.SetAttribute("nosendqty_" + (num + 1), Convert.ToString(TypeCheck.ToDouble(elem1.GetAttribute("pdqty")) - TypeCheck.ToDouble(elem1.GetAttribute("qty"))));
                            //防止点击链接时找不出排程数据
                            elem.SetAttribute("isprodtype_" + (num + 1), elem1.GetAttribute("isprodtype"));
                            num += 1;
                        }
                        else if (Convert.ToBoolean(dsh.Tables[0].Rows[0]["isred"]) && elem1.GetAttribute("style") == "4")
                        {
                            // Writes the same column layout for style 4 entries when isred is on.
                            elem.SetAttribute("sortno_" + (num + 1), elem1.GetAttribute("sortno"));
                            elem.SetAttribute("curlevel_" + (num + 1), elem1.GetAttribute("curlevel"));
                            elem.SetAttribute("ppartno_" + (num + 1), elem1.GetAttribute("ppartno"));
                            elem.SetAttribute("cpartno_" + (num + 1), elem1.GetAttribute("cpartno"));
                            elem.SetAttribute("cpartdesc_" + (num + 1), elem1.GetAttribute("cpartdesc") + "[" + (i1 + 1) + "/" + elemList1.Count + "]");
                            elem.SetAttribute("duedt_" + (num + 1), Convert.ToDateTime(elem1.GetAttribute("duedt")).ToString("yyyy-MM-dd"));
                            elem.SetAttribute("qty_" + (num + 1), elem1.GetAttribute("qty"));
                            elem.SetAttribute("style_" + (num + 1), elem1.GetAttribute("style"));
                            elem.SetAttribute("pdqty_" + (num + 1), elem1.GetAttribute("pdqty"));
                            elem.SetAttribute("nosendqty_" + (num + 1), Convert.ToString(TypeCheck.ToDouble(elem1.GetAttribute("pdqty")) - TypeCheck.ToDouble(elem1.GetAttribute("qty"))));
                            //防止点击链接时找不出排程数据
                            elem.SetAttribute("isprodtype_" + (num + 1), elem1.GetAttribute("isprodtype"));
                            num += 1;
                        }
                    }
                }
                //添加页码统计记录
                elem = xmldoc.CreateElement("pageinfo");
                elem.SetAttribute("pageno", Convert.ToString(pageno));
                elem.SetAttribute("recordcount", Convert.ToString(NumObj));
                xmldoc.DocumentElement.AppendChild(elem);

                // Committing makes the saved date range and the procedures' results permanent
                // before the XML is returned.
                SqlHelper.SqlCommit(SqlCmd);
                return xmldoc.InnerXml;
            }
            catch (Exception ex)
            {
                // The rollback undoes the date update and any procedure work from this call; the
                // error: prefix lets callers tell this text from report XML.
                SqlHelper.SqlRollback(SqlCmd);
                return ("error:" + ex.Message);
            }
        }

        /// <summary>
        /// 子报表内容
        /// </summary>
        /// <param name="refno">排程单号</param>
        /// <param name="seqno">品号序号</param>
        /// <returns></returns>
        public static string GetbRptSub(string refno, string seqno, string dbstr)
        {
            SqlDataAdapter da = null;
            XmlDocument xmldoc = new XmlDocument();
            XmlDocument rxmldoc = new XmlDocument();
            XmlElement elem, elem1;
            XmlNode xn;
            XmlNodeList elemList, elemList1;
            DataSet ds = null;

            // This command has no transaction, and EndCommand in the finally block releases it on
            // both the success and the failure return.
            SqlCommand SqlCmd = SqlHelper.GetCommand1(dbstr);
            try
            {
                // Each row returned here receives the same columns below, because the detail query
                // inside the loop does not depend on the row.
                SqlCmd.CommandText = "select refno,seqno from aimprojectscheinfoi  where refno='" + SqlStr(refno) + "' and seqno='" + SqlStr(seqno) + "'";
                SqlCmd.CommandType = CommandType.Text;
                da = new SqlDataAdapter(SqlCmd);
                DataSet ds1 = new DataSet();
                da.Fill(ds1);
                xmldoc = ConvertXml.NodesToAttributes(ds1);
                xn = xmldoc.SelectSingleNode("//rs:data", ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable));
                elemList = xmldoc.SelectNodes("//rs:data/z:row", ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable));
                //取出相关机台设定已显示每台机台最多工作日
                SqlCmd.CommandText = "select top 1 ranks,isgreen,isblue,isyellow,isred from aimprojectscheinfoh where refno='" + SqlStr(refno) + "'";
                SqlCmd.CommandType = CommandType.Text;
                da.SelectCommand = SqlCmd;
                DataSet ds2 = new DataSet();
                da.Fill(ds2);
                // Counts every entry for this oseqno, including those with dook false, and stores
                // the count as maxcols on the rs:data node.
                SqlCmd.CommandText = "select count(*) from aimprojectscheinfoii where refno='" + SqlStr(refno) + "' and oseqno='" + SqlStr(TypeCheck.ChkSeqno(seqno)) + "'";
                Object NumObj = SqlCmd.ExecuteScalar();
                elem = (XmlElement)xn;
                if (NumObj != null)
                {
                    elem.SetAttribute("maxcols", NumObj.ToString());
                }
                else
                {
                    elem.SetAttribute("maxcols", "0");
                }
                //刷新排程数据
                for (int j = 0; j < elemList.Count; j++)
                {
                    elem = (XmlElement)elemList[j];
                    //对应顺序排程资料
                    SqlCmd.CommandText = "select * from aimprojectscheinfoii where refno='" + SqlStr(refno) + "' and oseqno='" + SqlStr(TypeCheck.ChkSeqno(seqno)) + "' order by sortno";
                    SqlCmd.CommandType = CommandType.Text;
                    da = new SqlDataAdapter(SqlCmd);
                    ds = new DataSet();
                    da.Fill(ds);
                    rxmldoc = ConvertXml.NodesToAttributes(ds);
                    elemList1 = rxmldoc.SelectNodes("//z:row", ConvertXml.getNamespaceManager_rsz(rxmldoc.NameTable));
                    int num = 0;
                    for (int i = 0; i < elemList1.Count; i++)
                    {
                        elem1 = (XmlElement)elemList1[i];
                        // Convert.ToBoolean on a string accepts only True or False in any letter
                        // case; any other attribute text throws, and the message is returned.
                        if (Convert.ToBoolean(elem1.GetAttribute("dook")))
                        {
                            // Every shown entry whose style flag is on gets the next numbered
                            // column, with the same fields and formats as in GetRpt.
                            if (Convert.ToBoolean(ds2.Tables[0].Rows[0]["isgreen"]) && elem1.GetAttribute("style") == "1")
                            {
                                elem.SetAttribute("sortno_" + (num + 1), elem1.GetAttribute("sortno"));
                                elem.SetAttribute("curlevel_" + (num + 1), elem1.GetAttribute("curlevel"));
                                elem.SetAttribute("ppartno_" + (num + 1), elem1.GetAttribute("ppartno"));
                                elem.SetAttribute("cpartno_" + (num + 1), elem1.GetAttribute("cpartno"));
                                elem.SetAttribute("cpartdesc_" + (num + 1), elem1.GetAttribute("cpartdesc") + "[" + (i + 1) + "/" + elemList1.Count + "]");
                                elem.SetAttribute("duedt_" + (num + 1), Convert.ToDateTime(elem1.GetAttribute("duedt")).ToString("yyyy-MM-dd"));
                                elem.SetAttribute("qty_" + (num + 1), elem1.GetAttribute("qty"));
                                elem.SetAttribute("style_" + (num + 1), elem1.GetAttribute("style"));
                                elem.SetAttribute("pdqty_" + (num + 1), elem1.GetAttribute("pdqty"));
                                elem.SetAttribute("nosendqty_" + (num + 1), Convert.ToString(TypeCheck.ToDouble(elem1.GetAttribute("pdqty")) - TypeCheck.ToDouble(elem1.GetAttribute("qty"))));
                                //防止点击链接时找不出排程数据
                                elem.SetAttribute("isprodtype_" + (num + 1), elem1.GetAttribute("isprodtype"));
                                num += 1;
                            }
                            else if (Convert.ToBoolean(ds2.Tables[0].Rows[0]["isyellow"]) && elem1.GetAttribute("style") == "2")
                            {
                                elem.SetAttribute("sortno_" + (num + 1), elem1.GetAttribute("sortno"));
                                elem.SetAttribute("curlevel_" + (num + 1), elem1.GetAttribute("curlevel"));
                                elem.SetAttribute("ppartno_" + (num + 1), elem1.GetAttribute("ppartno"));
                                elem.SetAttribute("cpartno_" + (num + 1), elem1.GetAttribute("cpartno"));
                                elem.SetAttribute("cpartdesc_" + (num + 1), elem1.GetAttribute("cpartdesc") + "[" + (i + 1) + "/" + elemList1.Count + "]");
                                elem.SetAttribute("duedt_" + (num + 1), Convert.ToDateTime(elem1.GetAttribute("duedt")).ToString("yyyy-MM-dd"));
                                elem.SetAttribute("qty_" + (num + 1), elem1.GetAttribute("qty"));
                                elem.SetAttribute("style_" + (num + 1), elem1.GetAttribute("style"));
                                elem.SetAttribute("pdqty_" + (num + 1), elem1.GetAttribute("pdqty"));
                                elem.SetAttribute("nosendqty_" + (num + 1), Convert.ToString(TypeCheck.ToDouble(elem1.GetAttribute("pdqty")) - TypeCheck.ToDouble(elem1.GetAttribute("qty"))));
                                //防止点击链接时找不出排程数据
                                elem.SetAttribute("isprodtype_" + (num + 1), elem1.GetAttribute("isprodtype"));
                                num += 1;
                            }
                            else if (Convert.ToBoolean(ds2.Tables[0].Rows[0]["isblue"]) && elem1.GetAttribute("style") == "3")
                            {
                                elem.SetAttribute("sortno_" + (num + 1), elem1.GetAttribute("sortno"));
                                elem.SetAttribute("curlevel_" + (num + 1), elem1.GetAttribute("curlevel"));
                                elem.SetAttribute("ppartno_" + (num + 1), elem1.GetAttribute("ppartno"));
                                elem.SetAttribute("cpartno_" + (num + 1), elem1.GetAttribute("cpartno"));
                                elem.SetAttribute("cpartdesc_" + (num + 1), elem1.GetAttribute("cpartdesc") + "[" + (i + 1) + "/" + elemList1.Count + "]");
                                elem.SetAttribute("duedt_" + (num + 1), Convert.ToDateTime(elem1.GetAttribute("duedt")).ToString("yyyy-MM-dd"));
                                elem.SetAttribute("qty_" + (num + 1), elem1.GetAttribute("qty"));
                                elem.SetAttribute("style_" + (num + 1), elem1.GetAttribute("style"));
                                elem.SetAttribute("pdqty_" + (num + 1), elem1.GetAttribute("pdqty"));
                                elem.SetAttribute("nosendqty_" + (num + 1), Convert.ToString(TypeCheck.ToDouble(elem1.GetAttribute("pdqty")) - TypeCheck.ToDouble(elem1.GetAttribute("qty"))));
                                //防止点击链接时找不出排程数据
                                elem.SetAttribute("isprodtype_" + (num + 1), elem1.GetAttribute("isprodtype"));
                                num += 1;
                            }
                            else if (Convert.ToBoolean(ds2.Tables[0].Rows[0]["isred"]) && elem1.GetAttribute("style") == "4")
                            {
                                elem.SetAttribute("sortno_" + (num + 1), elem1.GetAttribute("sortno"));
                                elem.SetAttribute("curlevel_" + (num + 1), elem1.GetAttribute("curlevel"));
                                elem.SetAttribute("ppartno_" + (num + 1), elem1.GetAttribute("ppartno"));
                                elem.SetAttribute("cpartno_" + (num + 1), elem1.GetAttribute("cpartno"));
                                elem.SetAttribute("cpartdesc_" + (num + 1), elem1.GetAttribute("cpartdesc") + "[" + (i + 1) + "/" + elemList1.Count + "]");
                                elem.SetAttribute("duedt_" + (num + 1), Convert.ToDateTime(elem1.GetAttribute("duedt")).ToString("yyyy-MM-dd"));
                                elem.SetAttribute("qty_" + (num + 1), elem1.GetAttribute("qty"));
                                elem.SetAttribute("style_" + (num + 1), elem1.GetAttribute("style"));
                                elem.SetAttribute("pdqty_" + (num + 1), elem1.GetAttribute("pdqty"));
                                elem.SetAttribute("nosendqty_" + (num + 1), Convert.ToString(TypeCheck.ToDouble(elem1.GetAttribute("pdqty")) - TypeCheck.ToDouble(elem1.GetAttribute("qty"))));
                                //防止点击链接时找不出排程数据
                                elem.SetAttribute("isprodtype_" + (num + 1), elem1.GetAttribute("isprodtype"));
                                num += 1;
                            }
                        }
                    }
                    // numorder records how many columns were added to this row, which is 0 if none
                    // qualified.
                    elem.SetAttribute("numorder", num.ToString());
                }
                //如果没有找到排程资料则不显示相应机台节点
                for (int j = 0; j < elemList.Count; j++)
                {
                    elem = (XmlElement)elemList[j];
                    if (!(elem.HasAttribute("sortno_1")))
                    {
                        xn.RemoveChild(elem);
                    }
                }
                return xmldoc.InnerXml;
            }
            catch (Exception ex)
            {
                // Unlike GetRpt, the message has no error: prefix.
                return ex.Message;
            }
            finally
            {
                // Runs after either return above.
                SqlHelper.EndCommand(SqlCmd);
            }
        }

        #endregion
    }
}
