/*
 * Serves a vendor arrival statistics report: its settings in apdApsvendBaseh, its cached rows per
 * vendor and day in apdApsvendBasei, and its viewers in apdApsvendBaseuser. SaveItem and SaveUser
 * each apply a posted rowset document in one transaction, and editing a header ages the cached
 * rows. GetRpt checks the rows' age with IsCurrent and rebuilds them under a lock, through
 * apdApsvendBase_sp or from the workbooks via ReadExcel. The rebuild runs on one transaction
 * command whose @refno parameter the helpers rely on. GetRpt then pivots the rows into one XML row
 * per vendor with numbered day columns.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using System.Collections;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;

namespace renrato.Components.IM
{
    /// <summary>
    /// 供应商到货基础统计 (the twin of VAimpsvendInfo on the tables apdApsvendBaseh / apdApsvendBasei / apdApsvendBaseuser)
    /// </summary>
    public class VAimpsvendBase
    {
        /// <summary>
        /// GetRpt checks the cache age both before and after taking this lock. Callers that waited
        /// while another call rebuilt the rows therefore serve those rows instead of rebuilding
        /// them again.
        /// </summary>
        static object islock = new object();
        /// <summary>
        /// 作用：獲取供应商到貨基础統計的設定
        /// </summary>
        /// <param name="refno">供应商到貨基础統計標识</param>
        /// <param name="dbstr">連接參數串</param>
        /// <returns></returns>
        public static string Getitem(string refno, string dbstr)
        {
            // A null refno is queried as an empty string. Any failure returns the bare exception
            // message in place of the XML.
            try
            {
                string strSql;
                strSql = "select * from apdApsvendBaseh where refno=@refno";
                DataSet ds = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, strSql, new SqlParameter[] { new SqlParameter("@refno", refno ?? string.Empty) });
                return ConvertXml.NodesToAttributes2(ds);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 作用：儲存供应商到貨基础統計的設定: editmode 1 新增, 2 修改 (the cached rows expire), 3 删除 (with its rows and viewers)
        /// </summary>
        /// <param name="xmldoc">xml文件</param>
        /// <param name="dbstr">連接參數串</param>
        /// <returns></returns>
        public static string SaveItem(XmlDocument xmldoc, string dbstr)
        {
            string vrefno = "";
            // Opened before the try, so a connection failure reaches the caller as an exception.
            // Inside the try, a document without xml/rs:data/z:row makes dom null and throws, and
            // that is rolled back and returned as the message.
            SqlCommand hCmd = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                //取得命名空間
                XmlNamespaceManager nms = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
                XmlElement dom;
                dom = (XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row", nms);
                vrefno = dom.GetAttribute("refno");
                hCmd.Parameters.AddWithValue("@refno", vrefno);
                // The insert and the update share these parameters. The insert also binds
                // @createby, while the update leaves createby alone and stamps lasteditdt. An
                // editmode other than 1, 2 or 3 runs nothing and still returns ok:refno.
                if (dom.GetAttribute("editmode") == "1" || dom.GetAttribute("editmode") == "2")
                {
                    hCmd.Parameters.AddWithValue("@fromdate", TypeCheck.SubString(dom.GetAttribute("fromdate"), 0, 10));
                    hCmd.Parameters.AddWithValue("@todate", TypeCheck.SubString(dom.GetAttribute("todate"), 0, 10));
                    hCmd.Parameters.AddWithValue("@fduedt", TypeCheck.SubString(dom.GetAttribute("fduedt"), 0, 10));
                    hCmd.Parameters.AddWithValue("@tduedt", TypeCheck.SubString(dom.GetAttribute("tduedt"), 0, 10));
                    hCmd.Parameters.AddWithValue("@fdodt", TypeCheck.SubString(dom.GetAttribute("fdodt"), 0, 10));
                    hCmd.Parameters.AddWithValue("@tdodt", TypeCheck.SubString(dom.GetAttribute("tdodt"), 0, 10));
                    hCmd.Parameters.AddWithValue("@remark", dom.GetAttribute("remark"));
                    hCmd.Parameters.AddWithValue("@lasteditby", dom.GetAttribute("lasteditby"));
                    hCmd.Parameters.AddWithValue("@times", TypeCheck.ToDouble(dom.GetAttribute("times")));
                    hCmd.Parameters.AddWithValue("@pagetime", TypeCheck.ToDouble(dom.GetAttribute("pagetime")));
                    hCmd.Parameters.AddWithValue("@cwidth", TypeCheck.ToDouble(dom.GetAttribute("cwidth")));
                    hCmd.Parameters.AddWithValue("@pagesize", TypeCheck.ToDouble(dom.GetAttribute("pagesize")));
                    hCmd.Parameters.AddWithValue("@selectmode", dom.GetAttribute("selectmode"));
                    hCmd.Parameters.AddWithValue("@showdays", TypeCheck.ToDouble(dom.GetAttribute("showdays")));
                    hCmd.Parameters.AddWithValue("@fvendno", dom.GetAttribute("fvendno"));
                    hCmd.Parameters.AddWithValue("@tvendno", dom.GetAttribute("tvendno"));
                    hCmd.Parameters.AddWithValue("@isbadamount", dom.GetAttribute("isbadamount"));
                    hCmd.Parameters.AddWithValue("@isoutdata", dom.GetAttribute("isoutdata"));
                    hCmd.Parameters.AddWithValue("@hostno", dom.GetAttribute("hostno"));
                    hCmd.Parameters.AddWithValue("@docno", dom.GetAttribute("docno"));
                }
                switch (dom.GetAttribute("editmode"))
                {
                    case "1": //新增
                        {
                            hCmd.Parameters.AddWithValue("@createby", dom.GetAttribute("createby"));
                            hCmd.CommandText = "insert into apdApsvendBaseh" +
                                   "(refno,fromdate,todate,fduedt,tduedt,fdodt,tdodt,remark,createby,lasteditby,times,pagetime,cwidth,pagesize,selectmode,showdays,fvendno,tvendno,isbadamount,isoutdata,hostno,docno)" +
                                   " values(@refno,@fromdate,@todate,@fduedt,@tduedt,@fdodt,@tdodt,@remark,@createby,@lasteditby,@times,@pagetime,@cwidth,@pagesize,@selectmode,@showdays,@fvendno,@tvendno,@isbadamount,@isoutdata,@hostno,@docno)";
                            hCmd.ExecuteNonQuery();
                            break;
                        }
                    case "2": //修改
                        {
                            hCmd.CommandText = "update apdApsvendBaseh set fromdate=@fromdate,todate=@todate,fduedt=@fduedt,tduedt=@tduedt,fdodt=@fdodt,tdodt=@tdodt"
                                   + ",fvendno=@fvendno,tvendno=@tvendno,remark=@remark,lasteditby=@lasteditby,times=@times,pagetime=@pagetime,cwidth=@cwidth"
                                   + ",selectmode=@selectmode,pagesize=@pagesize,showdays=@showdays,isbadamount=@isbadamount,isoutdata=@isoutdata,hostno=@hostno,docno=@docno"
                                   + ",lasteditdt=getdate() where refno=@refno";
                            hCmd.ExecuteNonQuery();

                            // IsCurrent compares max(createdt) plus times minutes with now.
                            // Backdating every cached row therefore makes the next GetRpt rebuild
                            // them under the new settings.
                            hCmd.CommandText = "update apdApsvendBasei set createdt='1900-01-01' where refno=@refno";
                            hCmd.ExecuteNonQuery();
                            break;
                        }
                    case "3": //删除
                        {
                            // A failure in any of the three deletes rolls back all of them.
                            hCmd.CommandText = "delete apdApsvendBaseh where refno=@refno";
                            hCmd.ExecuteNonQuery();
                            hCmd.CommandText = "delete apdApsvendBasei where refno=@refno";
                            hCmd.ExecuteNonQuery();
                            hCmd.CommandText = "delete apdApsvendBaseuser where refno=@refno";
                            hCmd.ExecuteNonQuery();
                            break;
                        }
                }

                SqlHelper.SqlCommit(hCmd);
                return ("ok:" + vrefno);
            }
            catch (Exception ex)
            {
                // SqlRollback swallows its own errors, so the original message is returned.
                SqlHelper.SqlRollback(hCmd);
                return ex.Message;
            }
        }

        /// <summary>
        /// 作用：獲取供应商到货基础统计报表: one row per vendor with its totals and, for each day from fdodt (补拉) or the first
        /// of tdodt's month (日常拉) to tdodt, its values _1, _2 ...; the rows are made again after times minutes.
        /// </summary>
        /// <param name="refno">供应商到货基础統計標识</param>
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
            XmlElement data;
            Hashtable found = new Hashtable();
            ArrayList vendors = new ArrayList();
            DateTime dt;
            DateTime tt;
            int i;
            int hidden = 0;
            // One transaction holds the header read, the age checks, any rebuild and the final
            // select. Every exit commits or rolls back, which also closes the connection.
            SqlCommand hCmd = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                hCmd.Parameters.AddWithValue("@refno", refno ?? string.Empty);
                hCmd.CommandText = "select hostno,docno,times,showdays from apdApsvendBaseh where refno=@refno";
                hCmd.CommandType = CommandType.Text;
                hAdapter = new SqlDataAdapter(hCmd);
                DataSet headSet = new DataSet();
                hAdapter.Fill(headSet);
                // A refno without a header throws here and is returned as error: text. head
                // supplies hostno, docno, times and showdays to IsCurrent, ReadExcel and the
                // hidden-day count.
                DataRow head = headSet.Tables[0].Rows[0];

                // When the rows are fresh, the lock is skipped. The second check inside the lock
                // catches rows that another caller rebuilt while this one waited. Both checks run
                // on this transaction's command.
                if (!IsCurrent(hCmd, head))
                {
                    lock (islock)
                    {
                        if (!IsCurrent(hCmd, head))
                        {
                            //selectmode   0，日常拉报表: the dashboard's ranges become the configuration's
                            if (selectmode == "0")
                            {
                                // Only daily mode stores the requested ranges on the header; any
                                // other mode rebuilds with the ranges already saved. The procedure
                                // is passed only @refno.
                                hCmd.Parameters.AddWithValue("@fromdate", fromdate ?? string.Empty);
                                hCmd.Parameters.AddWithValue("@todate", todate ?? string.Empty);
                                hCmd.Parameters.AddWithValue("@fduedt", fduedt ?? string.Empty);
                                hCmd.Parameters.AddWithValue("@tduedt", tduedt ?? string.Empty);
                                hCmd.Parameters.AddWithValue("@fdodt", fdodt ?? string.Empty);
                                hCmd.Parameters.AddWithValue("@tdodt", tdodt ?? string.Empty);
                                hCmd.CommandText = "update apdApsvendBaseh set fromdate=@fromdate,todate=@todate,fduedt=@fduedt,tduedt=@tduedt,fdodt=@fdodt,tdodt=@tdodt where refno=@refno";
                                hCmd.ExecuteNonQuery();
                            }

                            // The source is chosen by the isoutdata argument, not by the header.
                            // Only the text true, in any case and with spaces trimmed, reads
                            // workbooks; anything else, null included, runs the procedure.
                            if ((isoutdata ?? "").ToLower().Trim() != "true")
                            {
                                hCmd.Parameters.Clear();
                                hCmd.CommandType = CommandType.StoredProcedure;
                                hCmd.CommandText = "apdApsvendBase_sp";
                                // The procedure gets a list holding just @refno. Afterwards the
                                // command goes back to a text command with @refno alone, which the
                                // final select needs.
                                hCmd.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
                                hCmd.ExecuteNonQuery();
                                hCmd.CommandType = CommandType.Text;
                                hCmd.Parameters.Clear();
                                hCmd.Parameters.AddWithValue("@refno", refno ?? string.Empty);
                            }
                            //从共享目錄的數據文檔读取数据
                            else
                            {
                                // ReadExcel returns null on success or error: text on failure. On
                                // failure, the rollback also undoes the range update and any rows
                                // deleted or inserted.
                                string error = ReadExcel(hCmd, head, refno);
                                if (error != null)
                                {
                                    SqlHelper.SqlRollback(hCmd);
                                    return error;
                                }
                            }
                        }
                    }//线程锁
                }

                // The result is a new document: an rs:data element under the document element
                // loaded from ConvertXml.initData, with z:row children in the #RowsetSchema
                // namespace.
                xmllist.LoadXml(ConvertXml.initData);
                data = xmllist.CreateElement("rs", "data", "urn:schemas-microsoft-com:rowset");
                xmllist.DocumentElement.AppendChild(data);
                // Ordered by vendno, so the vendors list below comes out in vendno order.
                hCmd.CommandText = "select * from apdApsvendBasei where refno=@refno order by vendno";
                hCmd.CommandType = CommandType.Text;
                hAdapter = new SqlDataAdapter(hCmd);
                hSet = new DataSet();
                hAdapter.Fill(hSet);
                HXmlDoc = ConvertXml.NodesToAttributes(hSet);
                //每个供应商的第一行 (its totals) 与每天的行
                foreach (XmlElement row in HXmlDoc.SelectNodes("//rs:data/z:row", ConvertXml.getNamespaceManager_rsz(HXmlDoc.NameTable)))
                {
                    // found holds two kinds of key. vendno alone maps to the vendor's first row,
                    // which supplies the totals. vendno|dodt maps to that day's row, and a later
                    // row with the same pair replaces an earlier one.
                    if (!found.ContainsKey(row.GetAttribute("vendno")))
                    {
                        found[row.GetAttribute("vendno")] = row;
                        vendors.Add(row.GetAttribute("vendno"));
                    }
                    found[row.GetAttribute("vendno") + "|" + row.GetAttribute("dodt")] = row;
                }

                if (vendors.Count > 0)
                {
                    // Day columns are built only when there are rows. An unparseable tdodt or
                    // fdodt throws and is returned as error: text.
                    tt = Convert.ToDateTime(tdodt);
                    if (selectmode == "0")
                    {
                        // Daily mode starts on the first of tdodt's month, and any other mode on
                        // fdodt. A start after tdodt gives no day columns.
                        dt = new DateTime(tt.Year, tt.Month, 1);
                    }
                    else
                    {
                        dt = Convert.ToDateTime(fdodt);
                    }
                    //隐含不显示的列: in selectmode 0 the days before the last showdays
                    if (selectmode == "0")
                    {
                        // The number of days from the start to tdodt, inclusive, minus showdays
                        // gives the count of leading columns hidden. From the 1st to the 20th with
                        // showdays 7, that is 20 - 7 = 13, so columns 1 to 13 get isshow 0 and 14
                        // to 20 get isshow 1. Zero or less hides nothing, and other modes keep
                        // hidden at 0.
                        hidden = (int)(tt - dt).TotalDays + 1 - Convert.ToInt32(TypeCheck.ToDouble(head["showdays"]));
                    }
                    foreach (string vendno in vendors)
                    {
                        // The totals come from the first row the query gave for this vendor and
                        // are copied as they stand.
                        dom1 = (XmlElement)found[vendno];
                        dom = xmllist.CreateElement("z", "row", "#RowsetSchema");
                        data.AppendChild(dom);
                        dom.SetAttribute("vendno", vendno);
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
                        // i restarts at 1 for each vendor, so a given suffix names the same day on
                        // every vendor row.
                        i = 1;
                        for (DateTime day = dt; day <= tt; day = day.AddDays(1))
                        {
                            // A day's row is found only when its dodt attribute text equals the
                            // day in yyyy-MM-dd form. Days without a matching row get zeros below.
                            dom1 = (XmlElement)found[vendno + "|" + day.ToString("yyyy-MM-dd")];
                            dom.SetAttribute("dodt_" + i, day.ToString("yyyy-MM-dd"));
                            if (dom1 != null)
                            {
                                dom.SetAttribute("apsqty_" + i, dom1.GetAttribute("apsqty"));
                                dom.SetAttribute("allocationqty_" + i, dom1.GetAttribute("allocationqty"));
                                dom.SetAttribute("sendqty_" + i, dom1.GetAttribute("sendqty"));
                                dom.SetAttribute("sendrate_" + i, dom1.GetAttribute("sendrate"));
                                dom.SetAttribute("backqty_" + i, dom1.GetAttribute("backqty"));
                                dom.SetAttribute("badamount_" + i, dom1.GetAttribute("badamount"));
                                dom.SetAttribute("style_" + i, dom1.GetAttribute("style"));
                            }
                            else
                            {
                                dom.SetAttribute("apsqty_" + i, "0");
                                dom.SetAttribute("allocationqty_" + i, "0");
                                dom.SetAttribute("sendqty_" + i, "0");
                                dom.SetAttribute("sendrate_" + i, "0");
                                dom.SetAttribute("backqty_" + i, "0");
                                dom.SetAttribute("badamount_" + i, "0");
                                dom.SetAttribute("style_" + i, "0");
                            }
                            dom.SetAttribute("isshow_" + i, i <= hidden ? "0" : "1");
                            i++;
                        }
                    }
                }
                // The commit comes after the XML is built, and the whole rowset document is
                // returned as text.
                SqlHelper.SqlCommit(hCmd);
                return xmllist.InnerXml;
            }
            catch (Exception ex)
            {
                SqlHelper.SqlRollback(hCmd);
                return "error:" + ex.Message;
            }
        }

        /// <summary>
        /// 作用：獲取供应商到貨基础統計的人員資料
        /// </summary>
        /// <param name="refno">供应商到貨基础統計標识</param>
        /// <param name="DBStr">連接參數串</param>
        /// <returns></returns>
        public static string GetUser(string refno, string DBStr)
        {
            // The parent is at most one apdApsvendBaseuser row of refno, taken with top 1. The
            // children are all its viewers, with username from asyuser.lname. Each query runs on
            // its own connection, the two are joined by ConvertXml.AddChildNodes2, and any failure
            // returns just error.
            try
            {
                string cmdText = "select top 1 refno from apdApsvendBaseuser where refno=@refno";
                DataSet lSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, cmdText, new SqlParameter[] { new SqlParameter("@refno", refno ?? string.Empty) });
                cmdText = "select a.*,b.lname as username from apdApsvendBaseuser a left outer join asyuser b on a.userno=b.userno  where refno=@refno";
                DataSet rSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, cmdText, new SqlParameter[] { new SqlParameter("@refno", refno ?? string.Empty) });
                return ConvertXml.AddChildNodes2(lSet, rSet);
            }
            catch
            {
                return "error";
            }
        }

        /// <summary>
        /// 作用：儲存供应商到貨基础統計的人員資料 (the child rows replace the viewers; tmpid is the sort number)
        /// </summary>
        /// <param name="lDom">xml文件</param>
        /// <param name="DBStr">連接參數串</param>
        /// <returns></returns>
        public static string SaveUser(XmlDocument lDom, string DBStr)
        {
            XmlElement dom;
            string refno = "";
            SqlCommand hCmd = SqlHelper.GetTranCommand1(DBStr);
            try
            {
                hCmd.CommandType = CommandType.Text;
                //取得命名空間
                XmlNamespaceManager nms = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                //取得單頭資料
                dom = (XmlElement)lDom.SelectSingleNode("//z:row", nms);
                // The first z:row in the document carries refno and editmode, and its child z:row
                // elements are the viewers.
                refno = dom.GetAttribute("refno");
                hCmd.Parameters.AddWithValue("@refno", refno);
                // Every viewer of refno is deleted first, so the posted list replaces the old one.
                // Editmode 3 stops after this delete, leaving the list empty.
                hCmd.CommandText = "delete apdApsvendBaseuser where refno=@refno";
                hCmd.ExecuteNonQuery();
                if (dom.GetAttribute("editmode") != "3")
                {
                    hCmd.CommandText = "insert apdApsvendBaseuser(refno,sortno,userno,display,lasteditby) values(@refno,@sortno,@userno,@display,@lasteditby)";
                    foreach (XmlElement line in lDom.SelectNodes("//z:row/z:row", nms))
                    {
                        // The parameters are rebuilt for each viewer so that none carry over from
                        // the previous line.
                        hCmd.Parameters.Clear();
                        hCmd.Parameters.AddWithValue("@refno", refno);
                        hCmd.Parameters.AddWithValue("@sortno", line.GetAttribute("tmpid"));
                        hCmd.Parameters.AddWithValue("@userno", line.GetAttribute("userno"));
                        hCmd.Parameters.AddWithValue("@display", line.GetAttribute("display"));
                        hCmd.Parameters.AddWithValue("@lasteditby", line.GetAttribute("lasteditby"));
                        hCmd.ExecuteNonQuery();
                    }
                }
                SqlHelper.SqlCommit(hCmd);
                return "ok:" + refno;
            }
            catch (Exception)
            {
                // A failure also rolls back the delete, so the old viewers remain. The code 10 is
                // returned without the message.
                SqlHelper.SqlRollback(hCmd);
                return "10";
            }
        }

        /// <summary>
        /// 作用：檢查供应商到貨基础統計的人員資料
        /// </summary>
        /// <param name="refno">供应商到貨基础統計標识</param>
        /// <param name="userno">用戶編號</param>
        /// <param name="DBStr">連接參數串</param>
        /// <returns></returns>
        public static string CheckUser(string refno, string userno, string DBStr)
        {
            try
            {
                // supervisor, in any case and with spaces trimmed, gets one without a query. A
                // null userno throws at Trim and returns error.
                if (userno.Trim().ToLower() == "supervisor")
                {
                    return ("one");
                }
                string cmdText = "select * from apdApsvendBaseuser where refno=@refno and userno=@userno and display=1";
                // ExecuteScalar gives null when no row matches. A user counts only with a row for
                // this refno that has display 1.
                if (SqlHelper.ExecuteScalar(DBStr, CommandType.Text, cmdText, new SqlParameter[] { new SqlParameter("@refno", refno ?? string.Empty), new SqlParameter("@userno", userno) }) == null)
                {
                    return ("none");
                }
                return ("one");
            }
            catch
            {
                return ("error");
            }
        }

        /// <summary>
        /// 作用：  加密 (the DES pair of VAimpsvendInfo)
        /// </summary>
        /// <param name="strText"></param>
        /// <returns></returns>
        public static string DesEncrypt(string strText)
        {
            return VAimpsvendInfo.DesEncrypt(strText);
        }

        /// <summary>
        /// 作用：  解密 (the DES pair of VAimpsvendInfo)
        /// </summary>
        /// <param name="strText"></param>
        /// <returns></returns>
        public static string DesDecrypt(string strText)
        {
            return VAimpsvendInfo.DesDecrypt(strText);
        }

        #region 报表

        // 判断缓存时间: whether the rows were made less than times minutes ago
        private static bool IsCurrent(SqlCommand hCmd, DataRow head)
        {
            // Uses the caller's command and its @refno parameter, so it must run on the command
            // GetRpt prepared. With no rows, max gives DBNull, whose text is empty, so the result
            // is false and a rebuild follows. With times 30, rows made at 10:00 are current up to
            // just before 10:30 and stale from 10:30.
            object scalarResult;
            hCmd.CommandType = CommandType.Text;
            hCmd.CommandText = "select max(createdt) from  apdApsvendBasei where refno=@refno";
            scalarResult = hCmd.ExecuteScalar();
            if (scalarResult != null && scalarResult.ToString().Trim() != "")
            {
                return Convert.ToDateTime(scalarResult).AddMinutes(TypeCheck.ToDouble(head["times"])) > DateTime.Now;
            }
            return false;
        }

        //从共享目錄的數據文檔读取数据 (the sheets of style 0), then 判断是否异常 实交数量是否大于应交数量
        private static string ReadExcel(SqlCommand hCmd, DataRow head, string refno)
        {
            // Expects hCmd to carry @refno. If host or document settings are missing, error text
            // is returned before anything changes. Otherwise the old cached rows are deleted and
            // each style-0 workbook of the data document is loaded into apdApsvendBasei.
            SqlDataAdapter hAdapter;
            if (head["hostno"].ToString() == "")
            {
                return "error:請先選擇共享目錄!";
            }
            if (head["docno"].ToString() == "")
            {
                return "error:請先選擇數據文檔!";
            }
            // @hostno and @docno join @refno in the same list. The first Clear in the row loop
            // drops them.
            hCmd.Parameters.AddWithValue("@hostno", head["hostno"].ToString());
            hCmd.CommandText = "select hostname,directorydesc from aimdirsharedh where directoryno=@hostno";
            hAdapter = new SqlDataAdapter(hCmd);
            DataSet hdirectory = new DataSet();
            hAdapter.Fill(hdirectory);
            if (hdirectory.Tables[0].Rows.Count == 0)
            {
                return "error:共享目錄信息不存在!";
            }
            hCmd.Parameters.AddWithValue("@docno", head["docno"].ToString());
            hCmd.CommandText = "select b.style,b.filename,b.workbook from aimdatadocseth a inner join aimdatadocseti b on a.docno=b.docno where a.docno=@docno order by b.style";
            hAdapter = new SqlDataAdapter(hCmd);
            DataSet hdat = new DataSet();
            hAdapter.Fill(hdat);
            if (hdat.Tables[0].Rows.Count == 0)
            {
                return "error:數據文檔信息不存在";
            }
            hCmd.CommandText = "delete apdApsvendBasei where refno=@refno";
            hCmd.ExecuteNonQuery();
            // The share path is \\hostname/directorydesc, and ExcelHelper.Query adapts it to the
            // local file system.
            string strpath = @"\\" + hdirectory.Tables[0].Rows[0][0].ToString() + "/" + hdirectory.Tables[0].Rows[0][1].ToString();
            for (int k = 0; k < hdat.Tables[0].Rows.Count; k++)
            {
                //0：excel拉报表
                if (hdat.Tables[0].Rows[k][0].ToString() != "0")
                {
                    // Only lines of style 0 are workbooks to read; all other lines are passed
                    // over.
                    continue;
                }
                // A missing file or sheet throws. GetRpt's catch then rolls back, which restores
                // the deleted rows.
                DataTable myDt = ExcelHelper.Query(Path.Combine(strpath, hdat.Tables[0].Rows[k][1].ToString()), hdat.Tables[0].Rows[k][2].ToString());
                hCmd.CommandText = "insert into apdApsvendBasei" +
                    "(refno,vendno,dodt,apsqty,allocationqty,sendqty,backqty,sendrate," +
                    "vendname,sumapsqty,sumallocationqty,sumsendqty,sumbackqty,sumsendrate," +
                    "aveapsqty,aveallocationqty,avesendqty,avebackqty," +
                    "avesendrate,badamount,sumbadamount,avebadamount)" +
                    " values (@refno,@vendno,@dodt,@apsqty,@allocationqty,@sendqty,@backqty,@sendrate," +
                    "@vendname,@sumapsqty,@sumallocationqty,@sumsendqty,@sumbackqty,@sumsendrate," +
                    "@aveapsqty,@aveallocationqty,@avesendqty,@avebackqty," +
                    "@avesendrate,@badamount,@sumbadamount,@avebadamount)";
                // Each sheet needs every column named in the parameters below. A missing one
                // throws from the DataRow indexer and aborts the whole rebuild.
                for (int j = 0; j < myDt.Rows.Count; j++)
                {
                    hCmd.Parameters.Clear();
                    hCmd.Parameters.AddWithValue("@refno", refno ?? string.Empty);
                    // Upper-cased so that vendor numbers differing only in case share one key in
                    // GetRpt's case-sensitive Hashtable.
                    hCmd.Parameters.AddWithValue("@vendno", myDt.Rows[j]["vendno"].ToString().ToUpper());
                    // An empty dodt cell is DBNull, which Convert.ToDateTime rejects. A parsed
                    // value is stored as yyyy-MM-dd text.
                    hCmd.Parameters.AddWithValue("@dodt", Convert.ToDateTime(myDt.Rows[j]["dodt"]).ToString("yyyy-MM-dd"));
                    hCmd.Parameters.AddWithValue("@apsqty", TypeCheck.ToDouble(myDt.Rows[j]["apsqty"]));
                    hCmd.Parameters.AddWithValue("@allocationqty", TypeCheck.ToDouble(myDt.Rows[j]["allocationqty"]));
                    hCmd.Parameters.AddWithValue("@sendqty", TypeCheck.ToDouble(myDt.Rows[j]["sendqty"]));
                    hCmd.Parameters.AddWithValue("@backqty", TypeCheck.ToDouble(myDt.Rows[j]["backqty"]));
                    hCmd.Parameters.AddWithValue("@sendrate", TypeCheck.ToDouble(myDt.Rows[j]["sendrate"]));
                    hCmd.Parameters.AddWithValue("@vendname", myDt.Rows[j]["vendname"].ToString());
                    hCmd.Parameters.AddWithValue("@sumapsqty", TypeCheck.ToDouble(myDt.Rows[j]["sumapsqty"]));
                    hCmd.Parameters.AddWithValue("@sumallocationqty", TypeCheck.ToDouble(myDt.Rows[j]["sumallocationqty"]));
                    hCmd.Parameters.AddWithValue("@sumsendqty", TypeCheck.ToDouble(myDt.Rows[j]["sumsendqty"]));
                    hCmd.Parameters.AddWithValue("@sumbackqty", TypeCheck.ToDouble(myDt.Rows[j]["sumbackqty"]));
                    hCmd.Parameters.AddWithValue("@sumsendrate", TypeCheck.ToDouble(myDt.Rows[j]["sumsendrate"]));
                    hCmd.Parameters.AddWithValue("@aveapsqty", TypeCheck.ToDouble(myDt.Rows[j]["aveapsqty"]));
                    hCmd.Parameters.AddWithValue("@aveallocationqty", TypeCheck.ToDouble(myDt.Rows[j]["aveallocationqty"]));
                    hCmd.Parameters.AddWithValue("@avesendqty", TypeCheck.ToDouble(myDt.Rows[j]["avesendqty"]));
                    hCmd.Parameters.AddWithValue("@avebackqty", TypeCheck.ToDouble(myDt.Rows[j]["avebackqty"]));
                    hCmd.Parameters.AddWithValue("@avesendrate", TypeCheck.ToDouble(myDt.Rows[j]["avesendrate"]));
                    hCmd.Parameters.AddWithValue("@badamount", TypeCheck.ToDouble(myDt.Rows[j]["badamount"]));
                    hCmd.Parameters.AddWithValue("@sumbadamount", TypeCheck.ToDouble(myDt.Rows[j]["sumbadamount"]));
                    hCmd.Parameters.AddWithValue("@avebadamount", TypeCheck.ToDouble(myDt.Rows[j]["avebadamount"]));
                    hCmd.ExecuteNonQuery();
                }
            }
            // Reset to @refno alone, even when no sheet was read.
            hCmd.Parameters.Clear();
            hCmd.Parameters.AddWithValue("@refno", refno ?? string.Empty);
            // Flags each row whose allocationqty exceeds apsqty: apsqty 100 with allocationqty 120
            // gives style 1, and with allocationqty 100 gives 0.
            hCmd.CommandText = "update apdApsvendBasei set style=case when allocationqty>apsqty then 1 else 0 end  where refno=@refno";
            hCmd.ExecuteNonQuery();
            // null tells GetRpt that the read succeeded.
            return null;
        }

        #endregion
    }
}
