using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;

namespace renrato.Components.IM
{
    /// <summary>
    /// 供应商到货基础统计: the twin of VAimpsvendInfo (same configuration, same report) on the tables
    /// apdApsvendBaseh / apdApsvendBasei / apdApsvendBaseuser, for the pages aimpsvendBase*.
    /// </summary>
    public class VAimpsvendBase
    {
        protected const string Funcno = "IM_MANAGE_APSVENDBASE";
        static object islock = new object();
        static readonly string[] Dates = { "fromdate", "todate", "fduedt", "tduedt", "fdodt", "tdodt" };
        static readonly string[] Numbers = { "times", "pagetime", "cwidth", "pagesize", "showdays" };
        static readonly string[] Texts = { "remark", "lasteditby", "selectmode", "fvendno", "tvendno", "isbadamount", "isoutdata", "hostno", "docno" };
        // the values of a vendor and day in the report (and the columns of the workbook rows), then its totals
        static readonly string[] DayValues = { "apsqty", "allocationqty", "sendqty", "sendrate", "backqty", "badamount" };
        static readonly string[] Totals = { "vendname", "sumapsqty", "sumallocationqty", "sumsendqty", "sumbackqty", "sumsendrate", "sumbadamount",
            "aveapsqty", "aveallocationqty", "avesendqty", "avebackqty", "avesendrate", "avebadamount" };

        public VAimpsvendBase() { }

        /// <summary>
        /// 作用：獲取供应商到貨基础統計的設定
        /// </summary>
        public static string Getitem(string refno, string dbstr)
        {
            try
            {
                DataSet ds = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, "select * from apdApsvendBaseh where refno=@refno", new SqlParameter("@refno", refno ?? string.Empty));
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
        public static string SaveItem(XmlDocument xmldoc, string dbstr)
        {
            SqlCommand hCmd = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                XmlElement dom = (XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row", ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable));
                string vrefno = dom.GetAttribute("refno");
                hCmd.Parameters.AddWithValue("@refno", vrefno);
                if (dom.GetAttribute("editmode") == "3")
                {
                    hCmd.CommandText = "delete apdApsvendBaseh where refno=@refno;delete apdApsvendBasei where refno=@refno;delete apdApsvendBaseuser where refno=@refno";
                    hCmd.ExecuteNonQuery();
                }
                else if (dom.GetAttribute("editmode") == "1" || dom.GetAttribute("editmode") == "2")
                {
                    foreach (string f in Dates)
                        hCmd.Parameters.AddWithValue("@" + f, TypeCheck.SubString(dom.GetAttribute(f), 0, 10));
                    foreach (string f in Numbers)
                        hCmd.Parameters.AddWithValue("@" + f, TypeCheck.ToDouble(dom.GetAttribute(f)));
                    foreach (string f in Texts)
                        hCmd.Parameters.AddWithValue("@" + f, dom.GetAttribute(f));
                    string[] cols = Dates.Concat(Numbers).Concat(Texts).ToArray();
                    if (dom.GetAttribute("editmode") == "1")
                    {
                        hCmd.Parameters.AddWithValue("@createby", dom.GetAttribute("createby"));
                        hCmd.CommandText = "insert into apdApsvendBaseh(refno,createby," + string.Join(",", cols) + ") values(@refno,@createby,@" + string.Join(",@", cols) + ")";
                    }
                    else
                        hCmd.CommandText = "update apdApsvendBaseh set lasteditdt=getdate()," + string.Join(",", cols.Select(f => f + "=@" + f))
                            + " where refno=@refno;update apdApsvendBasei set createdt='1900-01-01' where refno=@refno";
                    hCmd.ExecuteNonQuery();
                }
                SqlHelper.SqlCommit(hCmd);
                return "ok:" + vrefno;
            }
            catch (Exception ex)
            {
                SqlHelper.SqlRollback(hCmd);
                return ex.Message;
            }
        }

        /// <summary>
        /// 作用：獲取供应商到货基础统计报表: one row per vendor with its totals and, for each day from fdodt (selectmode 1, 补拉)
        /// or the first of tdodt's month (selectmode 0, 日常拉) to tdodt, its values _1, _2 ...; in selectmode 0 only the
        /// last showdays days are shown (isshow_n). The rows are regenerated after times minutes, by apdApsvendBase_sp or,
        /// when isoutdata is true, from the data document of the shared directory.
        /// </summary>
        public static string GetRpt(string refno, string fromdate, string todate, string fduedt, string tduedt, string fdodt, string tdodt, string selectmode, string isoutdata, string dbstr)
        {
            SqlCommand hCmd = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                hCmd.Parameters.AddWithValue("@refno", refno ?? string.Empty);
                DataRow head = Fill(hCmd, "select hostno,docno,times,showdays from apdApsvendBaseh where refno=@refno").Rows[0];
                if (!IsCurrent(hCmd, head))
                {
                    lock (islock)
                    {
                        if (!IsCurrent(hCmd, head))
                        {
                            //selectmode   0，日常拉报表: the dashboard's ranges become the configuration's
                            if (selectmode == "0")
                            {
                                string[] values = { fromdate, todate, fduedt, tduedt, fdodt, tdodt };
                                for (int k = 0; k < Dates.Length; k++)
                                    hCmd.Parameters.AddWithValue("@" + Dates[k], values[k] ?? string.Empty);
                                hCmd.CommandText = "update apdApsvendBaseh set " + string.Join(",", Dates.Select(f => f + "=@" + f)) + " where refno=@refno";
                                hCmd.ExecuteNonQuery();
                            }
                            string error = (isoutdata ?? "").ToLower().Trim() != "true" ? RunProcedure(hCmd, refno) : ReadExcel(hCmd, head, refno);
                            if (error != null)
                            {
                                SqlHelper.SqlRollback(hCmd);
                                return error;
                            }
                        }
                    }
                }

                XmlDocument xmllist = new XmlDocument();
                xmllist.LoadXml(ConvertXml.initData);
                XmlElement data = (XmlElement)xmllist.DocumentElement.AppendChild(xmllist.CreateElement("rs", "data", ConvertXml.RowsetUri));
                XmlDocument rows = ConvertXml.NodesToAttributes(Fill(hCmd, "select * from apdApsvendBasei where refno=@refno order by vendno").DataSet);
                Dictionary<string, XmlElement> found = new Dictionary<string, XmlElement>();
                List<string> vendors = new List<string>();
                foreach (XmlElement row in rows.SelectNodes("//rs:data/z:row", ConvertXml.getNamespaceManager_rsz(rows.NameTable)))
                {
                    if (!found.ContainsKey(row.GetAttribute("vendno")))
                    {
                        found[row.GetAttribute("vendno")] = row;
                        vendors.Add(row.GetAttribute("vendno"));
                    }
                    found[row.GetAttribute("vendno") + "|" + row.GetAttribute("dodt")] = row;
                }
                if (vendors.Count == 0)
                {
                    SqlHelper.SqlCommit(hCmd);
                    return xmllist.InnerXml;
                }
                DateTime last = Convert.ToDateTime(tdodt), first = selectmode == "0" ? new DateTime(last.Year, last.Month, 1) : Convert.ToDateTime(fdodt);
                int days = (int)(last - first).TotalDays + 1;
                //隐含不显示的列: in selectmode 0 the days before the last showdays
                int hidden = selectmode == "0" ? Math.Max(0, days - Convert.ToInt32(head["showdays"] == DBNull.Value ? 0 : head["showdays"])) : 0;
                foreach (string vendno in vendors)
                {
                    XmlElement dom = (XmlElement)data.AppendChild(xmllist.CreateElement("z", "row", ConvertXml.RowUri));
                    dom.SetAttribute("vendno", vendno);
                    foreach (string f in Totals)
                        dom.SetAttribute(f, found[vendno].GetAttribute(f));
                    for (int i = 1; i <= days; i++)
                    {
                        string day = first.AddDays(i - 1).ToString("yyyy-MM-dd");
                        XmlElement dom1;
                        found.TryGetValue(vendno + "|" + day, out dom1);
                        dom.SetAttribute("dodt_" + i, day);
                        foreach (string f in DayValues)
                            dom.SetAttribute(f + "_" + i, dom1 == null ? "0" : dom1.GetAttribute(f));
                        dom.SetAttribute("style_" + i, dom1 == null ? "0" : dom1.GetAttribute("style"));
                        dom.SetAttribute("isshow_" + i, i <= hidden ? "0" : "1");
                    }
                }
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
        /// 作用：獲取供应商到貨基础統計的人員資料 (the configuration with its viewers as child rows)
        /// </summary>
        public static string GetUser(string refno, string DBStr)
        {
            try
            {
                DataSet lSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select top 1 refno from apdApsvendBaseuser where refno=@refno", new SqlParameter("@refno", refno ?? string.Empty));
                DataSet rSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select a.*,b.lname as username from apdApsvendBaseuser a left outer join asyuser b on a.userno=b.userno  where refno=@refno", new SqlParameter("@refno", refno ?? string.Empty));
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
        public static string SaveUser(XmlDocument lDom, string DBStr)
        {
            SqlCommand hCmd = SqlHelper.GetTranCommand1(DBStr);
            try
            {
                XmlNamespaceManager nms = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                XmlElement dom = (XmlElement)lDom.SelectSingleNode("//z:row", nms);
                string refno = dom.GetAttribute("refno");
                hCmd.Parameters.AddWithValue("@refno", refno);
                hCmd.CommandText = "delete apdApsvendBaseuser where refno=@refno";
                hCmd.ExecuteNonQuery();
                if (dom.GetAttribute("editmode") != "3")
                {
                    hCmd.CommandText = "insert apdApsvendBaseuser(refno,sortno,userno,display,lasteditby) values(@refno,@sortno,@userno,@display,@lasteditby)";
                    foreach (XmlElement line in lDom.SelectNodes("//z:row/z:row", nms))
                    {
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
                SqlHelper.SqlRollback(hCmd);
                return "10";
            }
        }

        /// <summary>
        /// 作用：檢查供应商到貨基础統計的人員: one (supervisor拥有全部权限, or a viewer shown), none or error
        /// </summary>
        public static string CheckUser(string refno, string userno, string DBStr)
        {
            try
            {
                if (userno.Trim().ToLower() == "supervisor")
                    return "one";
                object found = SqlHelper.ExecuteScalar(DBStr, CommandType.Text, "select * from apdApsvendBaseuser where refno=@refno and userno=@userno and display=1",
                    new SqlParameter("@refno", refno ?? string.Empty), new SqlParameter("@userno", userno));
                return found == null ? "none" : "one";
            }
            catch
            {
                return "error";
            }
        }

        /// <summary>作用：加密 (the DES pair of VAimpsvendInfo)</summary>
        public static string DesEncrypt(string strText)
        {
            return VAimpsvendInfo.DesEncrypt(strText);
        }

        /// <summary>作用：解密 (the DES pair of VAimpsvendInfo)</summary>
        public static string DesDecrypt(string strText)
        {
            return VAimpsvendInfo.DesDecrypt(strText);
        }

        static DataTable Fill(SqlCommand hCmd, string sql)
        {
            hCmd.CommandType = CommandType.Text;
            hCmd.CommandText = sql;
            DataSet ds = new DataSet();
            new SqlDataAdapter(hCmd).Fill(ds);
            return ds.Tables[0];
        }

        // 判断缓存时间: whether the rows were made less than times minutes ago
        static bool IsCurrent(SqlCommand hCmd, DataRow head)
        {
            hCmd.CommandType = CommandType.Text;
            hCmd.CommandText = "select max(createdt) from apdApsvendBasei where refno=@refno";
            object last = hCmd.ExecuteScalar();
            return last != null && last != DBNull.Value && Convert.ToDateTime(last).AddMinutes(TypeCheck.ToDouble(head["times"])) > DateTime.Now;
        }

        static string RunProcedure(SqlCommand hCmd, string refno)
        {
            hCmd.Parameters.Clear();
            hCmd.CommandType = CommandType.StoredProcedure;
            hCmd.CommandText = "apdApsvendBase_sp";
            hCmd.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
            hCmd.ExecuteNonQuery();
            hCmd.CommandType = CommandType.Text;
            return null;
        }

        //从共享目錄的數據文檔读取数据 (the sheets of style 0), then 判断是否异常: style 1 when allocationqty > apsqty
        static string ReadExcel(SqlCommand hCmd, DataRow head, string refno)
        {
            if (head["hostno"].ToString() == "")
                return "error:請先選擇共享目錄!";
            if (head["docno"].ToString() == "")
                return "error:請先選擇數據文檔!";
            hCmd.Parameters.AddWithValue("@hostno", head["hostno"].ToString());
            hCmd.Parameters.AddWithValue("@docno", head["docno"].ToString());
            DataTable dir = Fill(hCmd, "select hostname,directorydesc from aimdirsharedh where directoryno=@hostno");
            if (dir.Rows.Count == 0)
                return "error:共享目錄信息不存在!";
            DataTable docs = Fill(hCmd, "select b.style,b.filename,b.workbook from aimdatadocseth a inner join aimdatadocseti b on a.docno=b.docno where a.docno=@docno order by b.style");
            if (docs.Rows.Count == 0)
                return "error:數據文檔信息不存在";
            hCmd.CommandText = "delete apdApsvendBasei where refno=@refno";
            hCmd.ExecuteNonQuery();
            string[] cols = DayValues.Concat(Totals).ToArray();
            hCmd.CommandText = "insert into apdApsvendBasei(refno,vendno,dodt," + string.Join(",", cols) + ") values(@refno,@vendno,@dodt,@" + string.Join(",@", cols) + ")";
            foreach (DataRow doc in docs.Rows)
            {
                if (doc["style"].ToString() != "0")
                    continue;
                foreach (DataRow r in ExcelHelper.Query(Path.Combine(@"\\" + dir.Rows[0][0] + "/" + dir.Rows[0][1], doc["filename"].ToString()), doc["workbook"].ToString()).Rows)
                {
                    hCmd.Parameters.Clear();
                    hCmd.Parameters.AddWithValue("@refno", refno);
                    hCmd.Parameters.AddWithValue("@vendno", r["vendno"].ToString().ToUpper());
                    hCmd.Parameters.AddWithValue("@dodt", Convert.ToDateTime(r["dodt"]).ToString("yyyy-MM-dd"));
                    foreach (string f in cols)
                        hCmd.Parameters.AddWithValue("@" + f, f == "vendname" ? (object)r[f].ToString() : TypeCheck.ToDouble(r[f]));
                    hCmd.ExecuteNonQuery();
                }
            }
            hCmd.CommandText = "update apdApsvendBasei set style=case when allocationqty>apsqty then 1 else 0 end where refno=@refno";
            hCmd.ExecuteNonQuery();
            return null;
        }
    }
}
