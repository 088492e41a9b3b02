/*
 * Stores and reports supplier delivery statistics, grouped under a refno. Header settings live in
 * apdApsvendInfoh, per-vendor per-day detail rows in apdApsvendInfoi, and the users allowed to see
 * a refno in apdApsvendInfouser. The save methods read a rowset XML of rs:data/z:row elements,
 * build SQL from its attributes, and run it on one transactional command that is committed or
 * rolled back as a unit. GetRpt rebuilds the detail rows only when they are older than the
 * header's times minutes, under a static lock. It then pivots them into one XML row per vendor
 * with numbered per-day attributes. SaveItem's edit mode 2 resets detail createdt, which makes the
 * next GetRpt rebuild.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using System.Collections;
using System.Security.Cryptography;
using System.Web.UI.WebControls;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;
using renrato.Components.IM;

namespace renrato.Components.IM
{
    /// <summary>
    /// 供应商到货明细统计
    /// </summary>
    public class VAimpsvendInfo
    {
        /// <summary>
        /// Same value as the funcno literal that SaveItem uses when it deletes the aimviewuserinfo
        /// rows for a refno.
        /// </summary>
        protected const string Funcno = "IM_MANAGE_APSVENDINFO";
        /// <summary>
        /// 建構函數
        /// </summary>
        public VAimpsvendInfo() { }
        /// <summary>
        /// 作用：獲取供应商到貨明细
        /// </summary>
        /// <param name="refno">供应商到貨明细標识</param>
        /// <param name="dbstr">連接參數串</param>
        /// <returns></returns>
        public static string Getitem(string refno, string dbstr)
        {
            try
            {
                string strSql;
                strSql = "select * from apdApsvendInfoh where refno=@refno";
                // A null refno is sent as an empty string rather than as a null parameter value.
                DataSet ds = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, strSql, new SqlParameter[] { new SqlParameter("@refno", refno ?? string.Empty) });
                return ConvertXml.NodesToAttributes2(ds);
            }
            catch (Exception ex)
            {
                // On failure the bare exception message is returned in place of the XML, without
                // the "error:" prefix that GetRpt uses.
                return ex.Message;
            }

        }


        /// <summary>
        /// 作用：儲存供应商到貨明细
        /// </summary>
        /// <param name="xmldoc">xml文件</param>
        /// <param name="dbstr">連接參數串</param>
        /// <returns></returns>
        public static string SaveItem(XmlDocument xmldoc, string dbstr)
        {
            string strSql = "";
            string vfromdate = "";
            string vtodate = "";
            string vfduedt = "";
            string vtduedt = "";
            string vfdodt = "";
            string vtdodt = "";
            string vrefno = "";

            // The transactional command is created before the try so that the catch block can roll
            // it back.
            SqlCommand hCmd = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                // Every single quote in the whole XML is doubled, so attribute values can sit
                // inside the '...' and N'...' SQL literals below; for example O'Neil becomes
                // O''Neil. Because xmldoc is reloaded in place, the caller's document keeps the
                // doubled quotes afterwards.
                StringBuilder s = new StringBuilder(xmldoc.InnerXml);
                xmldoc.LoadXml(s.Replace("'", "''").ToString());
                //取得命名空間
                XmlNamespaceManager nms = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
                XmlElement dom;
                // Only the first z:row is used. If there is none, dom is null and the first
                // GetAttribute throws, so the transaction is rolled back and the exception message
                // is returned.
                dom = (XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row", nms);
                // Each date attribute is cut to its first 10 characters, so a value shaped like
                // yyyy-MM-ddTHH:mm:ss is stored as yyyy-MM-dd. Shorter values, including a missing
                // attribute (GetAttribute gives an empty value), pass through unchanged.
                if (dom.GetAttribute("fromdate").Length > 10)
                {
                    vfromdate = dom.GetAttribute("fromdate").Substring(0, 10);
                }
                else
                {
                    vfromdate = dom.GetAttribute("fromdate");
                }
                if (dom.GetAttribute("todate").Length > 10)
                {
                    vtodate = dom.GetAttribute("todate").Substring(0, 10);
                }
                else
                {
                    vtodate = dom.GetAttribute("todate");
                }
                if (dom.GetAttribute("fdodt").Length > 10)
                {
                    vfdodt = dom.GetAttribute("fdodt").Substring(0, 10);
                }
                else
                {
                    vfdodt = dom.GetAttribute("fdodt");
                }
                if (dom.GetAttribute("tdodt").Length > 10)
                {
                    vtdodt = dom.GetAttribute("tdodt").Substring(0, 10);
                }
                else
                {
                    vtdodt = dom.GetAttribute("tdodt");
                }
                if (dom.GetAttribute("fduedt").Length > 10)
                {
                    vfduedt = dom.GetAttribute("fduedt").Substring(0, 10);
                }
                else
                {
                    vfduedt = dom.GetAttribute("fduedt");
                }
                if (dom.GetAttribute("tduedt").Length > 10)
                {
                    vtduedt = dom.GetAttribute("tduedt").Substring(0, 10);
                }
                else
                {
                    vtduedt = dom.GetAttribute("tduedt");
                }
                // Kept for the "ok:" reply, which the caller can use to learn which refno was
                // saved.
                vrefno = dom.GetAttribute("refno");
                // editmode 1 inserts, 2 updates and 3 deletes. Any other value runs no SQL but
                // still commits and returns "ok:" with the refno.
                switch (dom.GetAttribute("editmode"))
                {
                    case "1": //新增
                        {

                            strSql = "insert into apdApsvendInfoh" +
                                   "(refno,fromdate,todate,fduedt,tduedt,fdodt,tdodt,remark,createby,lasteditby,times,pagetime,cwidth,pagesize,selectmode,showdays,fvendno,tvendno,isbadamount,isoutdata,hostno,docno)" +
                                   " values(N'" + dom.GetAttribute("refno")
                                   + "',N'" + vfromdate + "',N'" + vtodate
                                   + "',N'" + vfduedt + "',N'" + vtduedt
                                   + "',N'" + vfdodt + "',N'" + vtdodt + "',N'" + dom.GetAttribute("remark") + "',N'"
                                   + dom.GetAttribute("createby") + "',N'" + dom.GetAttribute("lasteditby") + "',"
                                   + TypeCheck.ToDouble(dom.GetAttribute("times")) + "," + TypeCheck.ToDouble(dom.GetAttribute("pagetime")) + "," + TypeCheck.ToDouble(dom.GetAttribute("cwidth")) + "," + TypeCheck.ToDouble(dom.GetAttribute("pagesize")) + ",'"
                                   + dom.GetAttribute("selectmode") + "'," + TypeCheck.ToDouble(dom.GetAttribute("showdays")) + ",'" + dom.GetAttribute("fvendno") + "','" + dom.GetAttribute("tvendno") + "','" +
                                   dom.GetAttribute("isbadamount") + "','" + dom.GetAttribute("isoutdata") + "','" + dom.GetAttribute("hostno") + "','" + dom.GetAttribute("docno") + "')";
                            hCmd.CommandText = strSql;
                            hCmd.ExecuteNonQuery();
                            break;
                        }
                    case "2": //修改
                        {

                            // The update leaves refno and createby untouched and stamps lasteditdt
                            // with the server time through getdate().
                            strSql = "update apdApsvendInfoh set fromdate=N'" + vfromdate + "',todate=N'" + vtodate
                                   + "',fduedt=N'" + vfduedt + "',tduedt=N'" + vtduedt
                                   + "',fdodt=N'" + vfdodt + "',tdodt=N'" + vtdodt + "',fvendno=N'" + dom.GetAttribute("fvendno") + "',tvendno='" + dom.GetAttribute("tvendno") + "',remark=N'" + dom.GetAttribute("remark") + "',lasteditby=N'"
                                   + dom.GetAttribute("lasteditby") + "',times=" + TypeCheck.ToDouble(dom.GetAttribute("times")) + ",pagetime=" + TypeCheck.ToDouble(dom.GetAttribute("pagetime")) + ",cwidth=" + TypeCheck.ToDouble(dom.GetAttribute("cwidth")) + ",selectmode = '" + dom.GetAttribute("selectmode") + "',pagesize=" + TypeCheck.ToDouble(dom.GetAttribute("pagesize")) + ",showdays=" + TypeCheck.ToDouble(dom.GetAttribute("showdays")) + ",isbadamount='" + dom.GetAttribute("isbadamount")
                                   + "',isoutdata='" + dom.GetAttribute("isoutdata") + "',hostno='" + dom.GetAttribute("hostno") + "',docno='" + dom.GetAttribute("docno") + "',lasteditdt=getdate() where refno='" + dom.GetAttribute("refno") + "'";
                            hCmd.CommandText = strSql;
                            hCmd.ExecuteNonQuery();

                            // Moving every detail createdt back to 1900-01-01 makes GetRpt's
                            // freshness test (newest createdt plus times minutes later than now)
                            // fail. The next report call therefore rebuilds the details with the
                            // new settings.
                            hCmd.CommandText = "update apdApsvendInfoi set createdt='1900-01-01' where refno='" + dom.GetAttribute("refno") + "'";
                            hCmd.ExecuteNonQuery();

                            break;
                        }
                    case "3": //删除
                        {

                            // The header, the detail rows and this function's aimviewuserinfo rows
                            // for the refno are removed in the same transaction, so either all of
                            // them go or none do.
                            hCmd.CommandText = "delete apdApsvendInfoh where refno='" + dom.GetAttribute("refno") + "'";
                            hCmd.ExecuteNonQuery();
                            hCmd.CommandText = "delete apdApsvendInfoi where refno='" + dom.GetAttribute("refno") + "'";
                            hCmd.ExecuteNonQuery();
                            hCmd.CommandText = "delete aimviewuserinfo where refno='" + dom.GetAttribute("refno") + "' and funcno='IM_MANAGE_APSVENDINFO'";
                            hCmd.ExecuteNonQuery();

                            break;
                        }
                }
               
                // The commit comes only after every statement of the chosen branch has succeeded;
                // any exception reaches the catch and rolls them all back.
                SqlHelper.SqlCommit(hCmd);
                return ("ok:" + vrefno);

            }
            catch (Exception ex)
            {
                SqlHelper.SqlRollback(hCmd);
                return ex.Message;

            }

        }
        /// <summary>
        /// 作用：獲取供应商到货明细统计报表
        /// </summary>
        /// <param name="refno">供应商到货明细標识</param>
        /// <param name="fromdate">生成报表起始时间</param>
        /// <param name="todate">生成报表结束时间</param>
        /// <param name="fduedt">到货日期起始时间</param>
        /// <param name="tduedt">到货日期结束时间</param>
        /// <param name="fdodt">报文日期起始时间</param>
        /// <param name="tdodt">报文日期结束时间</param>
        /// <param name="selectmode">拉报表方式,0:日常拉  1:补拉</param>
        /// <param name="isoutdata">true 从共享目錄的數據文檔拉取报表数据 否则由本地存储过程生成报表数据</param>
        /// <param name="dbstr">連接參數串</param>
        /// <returns></returns>
        public static string GetRpt(string refno, string fromdate, string todate, string fduedt, string tduedt, string fdodt, string tdodt, string selectmode, string isoutdata, string dbstr)
        {
            SqlDataAdapter hAdapter = null;
            DataSet hSet = new DataSet();
            XmlDocument HXmlDoc = new XmlDocument();
            XmlDocument xmllist = new XmlDocument();
            XmlElement dom;
            XmlElement dom1;
            XmlNodeList rowlist;
            XmlNode rownode;
            // Cache lifetime in minutes, read from the header's times column.
            double mytime = 0;
            DateTime dt;
            dt = new DateTime();
            object scalarResult = null;
            int i;
            // Becomes true when the stored details are recent enough to be returned without
            // rebuilding them.
            bool isCurrent = false;
            SqlCommand hCmd = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                // @refno is added once and shared by most statements on hCmd. Each later
                // Parameters.Clear must be followed by adding it again, otherwise the final select
                // fails.
                hCmd.Parameters.AddWithValue("@refno", refno ?? string.Empty);
                hCmd.CommandText = "select hostno,docno,times from apdApsvendInfoh where refno=@refno";
                hCmd.CommandType = CommandType.Text;
                hAdapter = new SqlDataAdapter(hCmd);
                DataSet headSet = new DataSet();
                hAdapter.Fill(headSet);
                // If no header row exists, Rows[0] throws, and the catch rolls back and returns
                // "error:" with the exception message.
                mytime = TypeCheck.ToDouble(headSet.Tables[0].Rows[0]["times"]);


                // Freshness test: for example, a newest createdt of 10:00 with times of 30 counts
                // as current until 10:30. When there are no detail rows, MAX yields DBNull, whose
                // text is empty, so isCurrent stays false.
                hCmd.CommandText = "select max(createdt) from  apdApsvendInfoi where refno=@refno";
                scalarResult = hCmd.ExecuteScalar();

                if (scalarResult != null && scalarResult.ToString().TrimStart().TrimEnd() != "")
                {
                    dt = Convert.ToDateTime(scalarResult);
                    if (dt.AddMinutes(mytime) > System.DateTime.Now)
                    {
                        isCurrent = true;
                    }
                }

                if (!isCurrent)
                {
                    // The static lock means only one rebuild runs at a time in the process, for
                    // any refno. The freshness test is repeated inside it because another thread
                    // may have rebuilt these details while this one was waiting.
                    lock (islock)
                    {
                        scalarResult = null;
                        mytime = TypeCheck.ToDouble(headSet.Tables[0].Rows[0]["times"]);
                        hCmd.CommandText = "select max(createdt) from  apdApsvendInfoi where refno=@refno";
                        scalarResult = hCmd.ExecuteScalar();

                        if (scalarResult != null && scalarResult.ToString().TrimStart().TrimEnd() != "")
                        {
                            dt = Convert.ToDateTime(scalarResult);
                            if (dt.AddMinutes(mytime) > System.DateTime.Now)
                            {
                                isCurrent = true;
                            }
                        }
                        if (!isCurrent)
                        {
                            //selectmode   0，日常拉报表   1，补拉报表

                            if (selectmode == "0")
                            {
                                hCmd.Parameters.AddWithValue("@fromdate", fromdate ?? string.Empty);
                                hCmd.Parameters.AddWithValue("@todate", todate ?? string.Empty);
                                hCmd.Parameters.AddWithValue("@fduedt", fduedt ?? string.Empty);
                                hCmd.Parameters.AddWithValue("@tduedt", tduedt ?? string.Empty);
                                hCmd.Parameters.AddWithValue("@fdodt", fdodt ?? string.Empty);
                                hCmd.Parameters.AddWithValue("@tdodt", tdodt ?? string.Empty);
                                hCmd.CommandText = "update apdApsvendInfoh set fromdate=@fromdate,todate=@todate"
                                       + ",fduedt=@fduedt,tduedt=@tduedt"
                                       + ",fdodt=@fdodt,tdodt=@tdodt  where refno=@refno";
                                hCmd.ExecuteNonQuery();
                            }


                            // Any isoutdata value other than "true" (case-insensitive, trimmed)
                            // rebuilds through the stored procedure. A null isoutdata throws here
                            // and is reported as an error.
                            if (isoutdata.ToLower().Trim() != "true")
                            {
                                // The collection is cleared because the procedure receives only
                                // @refno, sent as VarChar(20). The command is then put back to
                                // Text with @refno re-added for the select at the end.
                                hCmd.Parameters.Clear();
                                hCmd.CommandType = CommandType.StoredProcedure;
                                hCmd.CommandText = "apdApsvendInfo_sp";
                                hCmd.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
                                hCmd.ExecuteNonQuery();
                                hCmd.CommandType = CommandType.Text;
                                hCmd.Parameters.Clear();
                                hCmd.Parameters.AddWithValue("@refno", refno ?? string.Empty);
                            }
                            //从共享目錄的數據文檔读取数据
                            else
                            {
                                // A missing hostno or docno returns an error, and the rollback
                                // also undoes the daily-mode header update made above.
                                if (headSet.Tables[0].Rows.Count > 0 && headSet.Tables[0].Rows[0]["hostno"].ToString() == "")
                                {
                                    SqlHelper.SqlRollback(hCmd);
                                    return "error:請先選擇共享目錄!";
                                }

                                if (headSet.Tables[0].Rows.Count > 0 && headSet.Tables[0].Rows[0]["docno"].ToString() == "")
                                {
                                    SqlHelper.SqlRollback(hCmd);
                                    return "error:請先選擇數據文檔!";
                                }
                                if (headSet.Tables[0].Rows.Count > 0)
                                {
                                    hCmd.Parameters.AddWithValue("@hostno", headSet.Tables[0].Rows[0]["hostno"].ToString());
                                    // Looks up the shared directory's host name and directory
                                    // description, which together form the UNC path used below.
                                    hCmd.CommandText = "select hostname,directorydesc from aimdirsharedh where directoryno=@hostno";
                                    hCmd.CommandType = CommandType.Text;
                                    hAdapter = new SqlDataAdapter(hCmd);
                                    DataSet hdirectory = new DataSet();
                                    hAdapter.Fill(hdirectory);
                                    if (hdirectory.Tables[0].Rows.Count == 0)
                                    {
                                        SqlHelper.SqlRollback(hCmd);
                                        return "error:共享目錄信息不存在!";
                                    }
                                    hCmd.Parameters.AddWithValue("@docno", headSet.Tables[0].Rows[0]["docno"].ToString());
                                    // Reads the data document's files, ordered by style. Only rows
                                    // whose style is "0" are loaded from Excel; rows with any
                                    // other style are skipped.
                                    hCmd.CommandText = "select b.style,b.filename,b.workbook from aimdatadocseth a inner join aimdatadocseti b on a.docno=b.docno where a.docno=@docno order by b.style";
                                    hCmd.CommandType = CommandType.Text;
                                    hAdapter = new SqlDataAdapter(hCmd);
                                    DataSet hdat = new DataSet();
                                    hAdapter.Fill(hdat);
                                    if (hdat.Tables[0].Rows.Count == 0)
                                    {
                                        SqlHelper.SqlRollback(hCmd);
                                        return "error:數據文檔信息不存在";
                                    }
                                    // The old details are deleted before the reload inside the
                                    // transaction, so a failure while reading any workbook
                                    // restores the previous rows on rollback.
                                    hCmd.CommandText = "delete apdApsvendInfoi where refno=@refno";
                                    hCmd.ExecuteNonQuery();
                                    // For example, host srv and description share give
                                    // \\srv/share; Path.Combine with a file name a.xls then gives
                                    // \\srv/share\a.xls.
                                    string strpath = @"\\" + hdirectory.Tables[0].Rows[0][0].ToString() + "/" + hdirectory.Tables[0].Rows[0][1].ToString();
                                    string file = string.Empty;
                                    for (int k = 0; k < hdat.Tables[0].Rows.Count; k++)
                                    {
                                        //0：excel拉报表
                                        if (hdat.Tables[0].Rows[k][0].ToString() == "0")
                                        {
                                            file = Path.Combine(strpath, hdat.Tables[0].Rows[k][1].ToString());
                                            // The file path and the row's workbook column are
                                            // passed to ExcelHelper.Query, and every returned row
                                            // becomes one detail row.
                                            DataTable myDt = ExcelHelper.Query(file, hdat.Tables[0].Rows[k][2].ToString());
                                            for (int j = 0; j < myDt.Rows.Count; j++)
                                            {
                                                // Clearing and re-adding @refno on each row drops
                                                // @hostno, @docno and the previous row's values.
                                                // This leaves only @refno for the style update and
                                                // the final select.
                                                hCmd.Parameters.Clear();
                                                hCmd.Parameters.AddWithValue("@refno", refno ?? string.Empty);
                                                hCmd.Parameters.AddWithValue("@vendno", myDt.Rows[j]["vendno"].ToString().ToUpper());
                                                // The delivery-order date is stored as yyyy-MM-dd
                                                // text. A cell that cannot be converted throws, and
                                                // the whole reload is rolled back.
                                                hCmd.Parameters.AddWithValue("@dodt", Convert.ToDateTime(myDt.Rows[j]["dodt"]).ToString("yyyy-MM-dd"));
                                                hCmd.Parameters.AddWithValue("@vendname", myDt.Rows[j]["vendname"].ToString());
                                                hCmd.CommandText = "insert into apdApsvendInfoi" +
                                               "(refno,vendno,dodt,apsqty,allocationqty,sendqty,backqty,sendrate," +
                                               "vendname,sumapsqty,sumallocationqty,sumsendqty,sumbackqty,sumsendrate," +
                                               "aveapsqty,aveallocationqty,avesendqty,avebackqty," +
                                               "avesendrate,badamount,sumbadamount,avebadamount)" +
                                               " values (@refno,@vendno,@dodt," +
                                               TypeCheck.ToDouble(myDt.Rows[j]["apsqty"]) + "," +
                                               TypeCheck.ToDouble(myDt.Rows[j]["allocationqty"]) + "," +
                                               TypeCheck.ToDouble(myDt.Rows[j]["sendqty"]) + "," +
                                               TypeCheck.ToDouble(myDt.Rows[j]["backqty"]) + "," +
                                               TypeCheck.ToDouble(myDt.Rows[j]["sendrate"]) + ",@vendname," +
                                               TypeCheck.ToDouble(myDt.Rows[j]["sumapsqty"]) + "," +
                                               TypeCheck.ToDouble(myDt.Rows[j]["sumallocationqty"]) + "," +
                                               TypeCheck.ToDouble(myDt.Rows[j]["sumsendqty"]) + "," +
                                               TypeCheck.ToDouble(myDt.Rows[j]["sumbackqty"]) + "," +
                                               TypeCheck.ToDouble(myDt.Rows[j]["sumsendrate"]) + "," +
                                               TypeCheck.ToDouble(myDt.Rows[j]["aveapsqty"]) + "," +
                                               TypeCheck.ToDouble(myDt.Rows[j]["aveallocationqty"]) + "," +
                                               TypeCheck.ToDouble(myDt.Rows[j]["avesendqty"]) + "," +
                                               TypeCheck.ToDouble(myDt.Rows[j]["avebackqty"]) + "," +
                                               TypeCheck.ToDouble(myDt.Rows[j]["avesendrate"]) + "," +
                                               TypeCheck.ToDouble(myDt.Rows[j]["badamount"]) + "," +
                                               TypeCheck.ToDouble(myDt.Rows[j]["sumbadamount"]) + "," +
                                               TypeCheck.ToDouble(myDt.Rows[j]["avebadamount"]) + ")";
                                                hCmd.ExecuteNonQuery();
                                            }
                                        }
                                    }
                                }
                                ///// 判断是否异常 实交数量是否大于应交数量
                                hCmd.CommandText = "update apdApsvendInfoi set style=case when allocationqty>apsqty then 1 else 0 end  where refno=@refno";
                                hCmd.ExecuteNonQuery();
                            }
                        }
                    }//线程锁
                }

                // This select runs whether the details were rebuilt or reused from the cache.
                hCmd.CommandText = "select * from apdApsvendInfoi where refno=@refno";
                hCmd.CommandType = CommandType.Text;
                hAdapter = new SqlDataAdapter(hCmd);
                hSet = new DataSet();
                hAdapter.Fill(hSet);
                HXmlDoc = ConvertXml.NodesToAttributes(hSet);

                if (hSet != null && hSet.Tables[0].Rows.Count > 0)
                {


                    // Produces one entry per distinct vendno, sorted ascending. Each entry becomes
                    // one output row that collects that vendor's totals and per-day values.
                    DataTable vendDt = SelectDistinct(hSet, "vendno");
                    DataSet vendSet = new DataSet();
                    vendSet.Tables.Add(vendDt);
                    // Uses this class's own NodesToAttributes, which turns the Table1 rows into a
                    // rowset with a vendno attribute on each z:row.
                    xmllist = NodesToAttributes(vendSet);
                    i = 1;
                    rowlist = xmllist.SelectNodes("//z:row", ConvertXml.getNamespaceManager_rsz(xmllist.NameTable));
                    for (int j = 0; j < rowlist.Count; j++)
                    {
                        dom = (XmlElement)rowlist[j];
                        // The sum* and ave* values are copied from the first detail row found for
                        // the vendor. No other row of that vendor is consulted for them.
                        rownode = HXmlDoc.SelectSingleNode("//rs:data/z:row[@vendno='" + dom.GetAttribute("vendno") + "']", ConvertXml.getNamespaceManager_rsz(HXmlDoc.NameTable));
                        dom1 = (XmlElement)rownode;
                        dom.SetAttribute("vendname", dom1.GetAttribute("vendname"));
                        dom.SetAttribute("sumapsqty", dom1.GetAttribute("sumapsqty"));
                        dom.SetAttribute("sumallocationqty", dom1.GetAttribute("sumallocationqty"));
                        dom.SetAttribute("sumsendqty", dom1.GetAttribute("sumsendqty"));
                        dom.SetAttribute("sumbackqty", dom1.GetAttribute("sumbackqty"));
                        dom.SetAttribute("sumsendrate", dom1.GetAttribute("sumsendrate"));
                        dom.SetAttribute("sumbadamount", dom1.GetAttribute("sumbadamount"));
                        dom.SetAttribute("aveapsqty", dom1.GetAttribute("aveapsqty"));
                        dom.SetAttribute("aveallocationqty", dom1.GetAttribute("aveallocationqty"));
                        dom.SetAttribute("avesendqty", dom1.GetAttribute("avesendqty"));
                        dom.SetAttribute("avebackqty", dom1.GetAttribute("avebackqty"));
                        dom.SetAttribute("avesendrate", dom1.GetAttribute("avesendrate"));
                        dom.SetAttribute("avebadamount", dom1.GetAttribute("avebadamount"));

                        // In daily mode the columns start on the first day of tdodt's month;
                        // otherwise they start at fdodt. Both modes end at tdodt. For example, a
                        // daily run whose tdodt falls on the 20th gives columns 1 to 20.
                        if (selectmode == "0")
                        {
                            dt = Convert.ToDateTime(Convert.ToDateTime(tdodt).ToString("yyyy") + "-" + Convert.ToDateTime(tdodt).ToString("MM") + "-01");
                        }
                        else
                        {
                            dt = Convert.ToDateTime(fdodt);
                        }
                        DateTime tt = Convert.ToDateTime(tdodt);
                        // i is reset for each vendor, so every vendor has the same numbered
                        // columns. After the loop i equals the day count plus one.
                        i = 1;
                        while (dt <= tt)
                        {
                            // The detail row is matched on vendno and on dodt as yyyy-MM-dd text.
                            // Days with no match are filled with zeros below, so every vendor row
                            // has a complete set of columns.
                            rownode = HXmlDoc.SelectSingleNode("//rs:data/z:row[@vendno='" + dom.GetAttribute("vendno") + "' and @dodt='" + dt.ToString("yyyy-MM-dd") + "']", ConvertXml.getNamespaceManager_rsz(HXmlDoc.NameTable));
                            dom1 = (XmlElement)rownode;
                            if (rownode != null)
                            {
                                dom.SetAttribute("dodt_" + i, Convert.ToDateTime(dom1.GetAttribute("dodt")).ToString("yyyy-MM-dd"));
                                dom.SetAttribute("apsqty_" + i, dom1.GetAttribute("apsqty"));
                                dom.SetAttribute("allocationqty_" + i, dom1.GetAttribute("allocationqty"));
                                dom.SetAttribute("sendqty_" + i, dom1.GetAttribute("sendqty"));
                                dom.SetAttribute("sendrate_" + i, dom1.GetAttribute("sendrate"));
                                dom.SetAttribute("backqty_" + i, dom1.GetAttribute("backqty"));
                                dom.SetAttribute("badamount_" + i, dom1.GetAttribute("badamount"));
                                dom.SetAttribute("style_" + i, dom1.GetAttribute("style"));
                                dom.SetAttribute("isshow_" + i, "1");
                            }
                            else
                            {
                                dom.SetAttribute("dodt_" + i, dt.ToString("yyyy-MM-dd"));
                                dom.SetAttribute("apsqty_" + i, "0");
                                dom.SetAttribute("allocationqty_" + i, "0");
                                dom.SetAttribute("sendqty_" + i, "0");
                                dom.SetAttribute("sendrate_" + i, "0");
                                dom.SetAttribute("backqty_" + i, "0");
                                dom.SetAttribute("badamount_" + i, "0");
                                dom.SetAttribute("style_" + i, "0");
                                dom.SetAttribute("isshow_" + i, "1");
                            }
                            dt = dt.AddDays(1);
                            i++;
                        }
                    }
                    //隐含不显示的列
                    if (selectmode == "0")
                    {
                        // showdays controls how many of the latest day columns stay visible in
                        // daily mode. The scalar defaults to 0, and the (int) casts below throw if
                        // the column holds another type or DBNull.
                        hCmd.CommandText = "select showdays from apdApsvendInfoh where refno=@refno";
                        scalarResult = 0;
                        if (hCmd.ExecuteScalar() != null)
                        {
                            scalarResult = hCmd.ExecuteScalar();
                        }
                        int len = 0;
                        // For example, 20 day columns give i = 21. With showdays 7, len is 14, so
                        // columns 1 to 13 get isshow 0 and columns 14 to 20 stay shown.
                        if (i > (int)scalarResult)
                        {
                            for (int j = 0; j < rowlist.Count; j++)
                            {
                                dom = (XmlElement)rowlist[j];
                                len = i - (int)scalarResult;
                                for (int k = 1; k < len; k++)
                                {
                                    dom.SetAttribute("isshow_" + k, "0");
                                }
                            }
                        }
                    }

                }
                // The commit also runs when nothing was rebuilt, which ends the transaction opened
                // by GetTranCommand1.
                SqlHelper.SqlCommit(hCmd);
                // When no detail rows exist, xmllist is still the fresh XmlDocument created at the
                // start, with no content.
                return xmllist.InnerXml;

            }
            catch (Exception ex)
            {
                // Any failure in the steps above, including a rebuild, is rolled back, and the
                // message is returned with an "error:" prefix.
                SqlHelper.SqlRollback(hCmd); ;
                return "error:" + ex.Message;
            }
        }


        /// <summary>
        /// 作用：獲取供应商到貨明细人員資料
        /// </summary>
        /// <param name="refno">供应商到貨明细標识</param>
        /// <param name="DBStr">連接參數串</param>
        /// <returns></returns>
        public static string GetUser(string refno, string DBStr)
        {
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                // The first query gives the single parent row, and the second gives the user rows
                // with the user's lname as username. The left join keeps users who have no asyuser
                // match.
                string cmdText = "select top 1 refno from apdApsvendInfouser where refno=@refno";
                DataSet lSet = SqlHelper.ExecuteDataset(DBStr, System.Data.CommandType.Text, cmdText, new SqlParameter[] { new SqlParameter("@refno", refno ?? string.Empty) });
                cmdText = "select a.*,b.lname as username from apdApsvendInfouser a left outer join asyuser b on a.userno=b.userno  where refno=@refno";
                DataSet rSet = SqlHelper.ExecuteDataset(DBStr, System.Data.CommandType.Text, cmdText, new SqlParameter[] { new SqlParameter("@refno", refno ?? string.Empty) });
                // AddChildNodes combines the parent set and the user rows into one document, which
                // SaveUser reads back as z:row/z:row.
                xmlDoc = ConvertXml.AddChildNodes(lSet, rSet);
                lSet.Dispose();
                rSet.Dispose();
                return xmlDoc.InnerXml;
            }
            catch
            {
                // Every failure collapses to the plain text "error", with no detail.
                return "error";
            }
        }

        /// <summary>
        /// 作用：儲存供应商到貨明细人員資料
        /// </summary>
        /// <param name="lDom">xml文件</param>
        /// <param name="DBStr">連接參數串</param>
        /// <returns></returns>
        public static string SaveUser(XmlDocument lDom, string DBStr)
        {
            XmlElement dom;
            string refno = "";

            // Quotes are doubled before the try, so malformed XML throws to the caller instead of
            // returning "10". The caller's document keeps the doubled quotes.
            StringBuilder s = new StringBuilder(lDom.InnerXml);
            s = s.Replace("'", "''");
            lDom.LoadXml(s.ToString());

            SqlCommand hCmd = SqlHelper.GetTranCommand1(DBStr);
            try
            {
                hCmd.CommandType = CommandType.Text;
                //取得命名空間
                XmlNamespaceManager nms = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                //取得單頭資料
                dom = (XmlElement)lDom.SelectSingleNode("//z:row", nms);
                refno = dom.GetAttribute("refno");
                // The existing list is always deleted first, so a save replaces the whole list.
                // With editmode 3 it is only deleted and nothing is inserted.
                hCmd.CommandText = "delete apdApsvendInfouser where refno='" + refno + "'";
                hCmd.ExecuteNonQuery();
                XmlNodeList rowlist;
                rowlist = lDom.SelectNodes("//z:row/z:row", nms);
                if (dom.GetAttribute("editmode") != "3")
                {

                    for (int i = 0; i < rowlist.Count; i++)
                    {
                        dom = (XmlElement)rowlist[i];
                        hCmd.Parameters.Clear();
                        // display is passed as a parameter, while the other values are placed in
                        // quoted literals. tmpid is stored as sortno.
                        hCmd.Parameters.AddWithValue("@display", dom.GetAttribute("display"));
                        hCmd.CommandText = "insert apdApsvendInfouser" +
                            "(refno,sortno,userno,display,lasteditby)" +
                            "values( '" + refno +
                            "',N'" + dom.GetAttribute("tmpid") +
                            "',N'" + dom.GetAttribute("userno") +
                            "',@display" +
                            ",N'" + dom.GetAttribute("lasteditby") + "')";
                        hCmd.ExecuteNonQuery();
                    }
                }
                SqlHelper.SqlCommit(hCmd);
                return "ok:" + refno;
            }
            catch (Exception)
            {
                SqlHelper.SqlRollback(hCmd);
                // Any failure rolls back the delete and the inserts and returns the code "10".
                return "10";
            }

        }

        /// <summary>
        /// 作用：檢查供应商到貨明细人員資料
        /// </summary>
        /// <param name="refno">供应商到貨明细標识</param>
        /// <param name="userno">用戶編號</param>
        /// <param name="DBStr">連接參數串</param>
        /// <returns></returns>
        public static string CheckUser(string refno, string userno, string DBStr)
        {
            // This command is not transactional. The finally block ends it on every path,
            // including the early supervisor return and the error path.
            SqlCommand hCmd = SqlHelper.GetCommand1(DBStr);
            try
            {
                // The user named supervisor, compared trimmed and case-insensitively, is always
                // allowed. A null userno throws here and gives "error".
                if (userno.Trim().ToLower() == "supervisor")
                {
                    return ("one");
                }
                else
                {
                    hCmd.Parameters.AddWithValue("@refno", refno ?? string.Empty);
                    hCmd.Parameters.AddWithValue("@userno", userno);
                    // Only rows with display=1 grant access. ExecuteScalar returns null when no
                    // row matches, which gives "none".
                    hCmd.CommandText = "select * from apdApsvendInfouser where refno=@refno and userno=@userno and display=1";
                    if (hCmd.ExecuteScalar() == null)
                    {
                        return ("none");
                    }
                    else
                    {
                        return ("one");
                    }
                }
            }
            catch
            {
                return ("error");
            }
            finally
            {
                SqlHelper.EndCommand(hCmd);
            }
        }
        /// <summary>
        /// 作用：  加密
        /// </summary>
        /// <param name="strText"></param>
        /// <returns></returns>
        public static string DesEncrypt(string strText)
        {
            // The key comes from application settings. If the setting is missing, sKey is null,
            // the PadLeft call inside the try throws, and the exception message is returned.
            string sKey = ConfigurationManager.AppSettings["VAimpsvendInfo.DesKey"];
            // The IV is fixed and identical in DesDecrypt, so the two methods pair, and the same
            // text always encrypts to the same output.
            byte[] Iv = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            try
            {
                // PadLeft(8) pads a shorter key with leading spaces to 8 characters. A key whose
                // UTF-8 bytes are not 8 long makes CreateEncryptor throw, and the method returns
                // that message instead of ciphertext.
                byte[] key = Encoding.UTF8.GetBytes(sKey.PadLeft(8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = Encoding.UTF8.GetBytes(strText);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(key, Iv), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock writes the padded last block into ms; without it the output
                // would be cut short.
                cs.FlushFinalBlock();
                // The ciphertext is returned as Base64 text, which DesDecrypt expects as input.
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception error)
            {
                return error.Message;
            }
        }

        /// <summary>
        /// 作用：  解密
        /// </summary>
        /// <param name="strText"></param>
        /// <returns></returns>
        public static string DesDecrypt(string strText)
        {
            try
            {
                string sKey = ConfigurationManager.AppSettings["VAimpsvendInfo.DesKey"];
                byte[] Iv = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                byte[] inputByteArray = new byte[strText.Length];
                byte[] key = Encoding.UTF8.GetBytes(sKey.PadLeft(8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                // Input that is not valid Base64 throws a FormatException, and its message is
                // returned in place of plain text.
                inputByteArray = Convert.FromBase64String(strText);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(key, Iv), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                // The decrypted bytes are decoded as UTF-8, matching how DesEncrypt encoded the
                // text.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
            catch (Exception error)
            {
                return error.Message;
            }
        }
        /// <summary>
        /// One lock object is shared by every GetRpt call in the process, so all report rebuilds
        /// run one at a time.
        /// </summary>
        static object islock = new object();

        #region 报表

        /// <summary>
        /// Two DBNull values count as equal and a single DBNull as unequal. Other values are
        /// compared with Equals, so values of different types never match.
        /// </summary>
        private static bool ColumnEqual(object objectA, object objectB)
        {
            if (objectA == DBNull.Value && objectB == DBNull.Value) //  both are DBNull.Value
                return true;
            if (objectA == DBNull.Value || objectB == DBNull.Value) //  only one is DBNull.Value
                return false;
            return (objectA.Equals(objectB));  // value type standard comparison
        }
        /// <summary>
        /// Select with an empty filter and fieldName as the sort returns rows sorted by that field,
        /// so equal values sit next to each other. Comparing each value with the last kept one then
        /// drops the duplicates; for example A, A, B gives A, B, and all DBNull values collapse
        /// into one.
        /// </summary>
        private static DataTable SelectDistinct(DataSet ds, string fieldName)
        {
            DataTable dtReturn = new DataTable();
            // The output column keeps the source column's type, so ColumnEqual compares values of
            // the same type.
            dtReturn.Columns.Add(fieldName, ds.Tables[0].Columns[fieldName].DataType);
            object LastValue = null;
            foreach (DataRow dr in ds.Tables[0].Select("", fieldName))
            {
                if (LastValue == null || !(ColumnEqual(LastValue, dr[fieldName])))
                {
                    LastValue = dr[fieldName];
                    dtReturn.Rows.Add(new object[] { LastValue });
                }
            }
            return dtReturn;
        }

        /// <summary>
        /// The DataSet is wrapped in an XmlDataDocument so it can be read as XML. A table added
        /// with no name gets the default name Table1, which the overload below searches for.
        /// </summary>
        private static XmlDocument NodesToAttributes(DataSet ds)
        {
            return NodesToAttributes(new XmlDataDocument(ds));
        }

        /// <summary>
        /// Starts from the ConvertXml.initData template and turns each Table1 element into a z:row.
        /// Every child element of that Table1 becomes an attribute named after it, holding its
        /// inner text.
        /// </summary>
        private static XmlDocument NodesToAttributes(XmlDocument xmldoc)
        {
            XmlNode myrow = null;
            XmlNode myattrib = null;
            IEnumerator RowsEnumerator = null;
            XmlElement MyData = null;
            XmlElement dom = null;
            XmlDocument retXmlDoc = new XmlDocument();
            retXmlDoc.Load(new StringReader(ConvertXml.initData));
            XmlNodeList rowlist = xmldoc.SelectNodes("//" + "Table1");
            IEnumerator RownodesEnumerator = rowlist.GetEnumerator();
            // Uses the rowset namespaces that getNamespaceManager_rsz resolves for the rs and z
            // prefixes, so GetRpt's //z:row query finds these rows.
            MyData = retXmlDoc.CreateElement("rs", "data", "urn:schemas-microsoft-com:rowset");
            while (RownodesEnumerator.MoveNext())
            {
                myrow = (XmlNode)RownodesEnumerator.Current;
                RowsEnumerator = myrow.GetEnumerator();
                dom = retXmlDoc.CreateElement("z", "row", "#RowsetSchema");
                while (RowsEnumerator.MoveNext())
                {
                    myattrib = (XmlNode)RowsEnumerator.Current;
                    dom.SetAttribute(myattrib.Name, myattrib.InnerText);
                }
                MyData.AppendChild(dom);

            }
            // All rows are appended under the template's root inside one rs:data element.
            retXmlDoc.DocumentElement.AppendChild(MyData);
            xmldoc = null;
            return retXmlDoc;
        }

        #endregion
    }
}
