/*
 * Stores and reports capacity-analysis settings: a header row in aimpscapacityh keyed by refno,
 * per-day detail rows in aimpscapacityi, and a per-refno user list in aimpscapacityuser. SaveItem
 * writes the header and, on edit, marks the detail rows stale. GetRpt treats those detail rows as
 * a cache that lives for the header's times minutes, refilling them through a stored procedure or
 * from Excel sheets on a shared directory. It then pivots them into one XML row per type per
 * ten-day span. GetUser, SaveUser and CheckUser manage who may view a refno, and DesEncrypt and
 * DesDecrypt are a matched pair keyed from application settings; most failures inside them are
 * caught and returned as text rather than thrown.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using renrato.Components.common;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.IM
{
	/// <summary>
	/// Summary description for VAimcapacityinfo.
	/// </summary>
	public class VAimcapacityinfo
	{
        /// <summary>
        /// Identifies this function; the delete in SaveItem filters aimviewuserinfo rows on this
        /// same text.
        /// </summary>
        protected const string Funcno = "IM_MANAGE_CAPACITY";
        /// <summary>
        /// One static lock for the whole process, so only one GetRpt rebuild of detail rows runs at
        /// a time, across all refnos.
        /// </summary>
        private static object islock = new object();
		public VAimcapacityinfo()
		{
		}
        /// <summary>
        /// Reads the header row for refno and returns it as rowset XML built by
        /// ConvertXml.NodesToAttributes2. A null refno is sent as an empty string, and any
        /// exception yields its bare message instead of XML.
        /// </summary>
        public static string Getitem(string refno, string dbstr)
        {
            try
            {
                string sSql = "select * from aimpscapacityh where refno=@refno";
                DataSet ds = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, sSql, new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });
                return ConvertXml.NodesToAttributes2(ds);
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// Applies one header change inside a transaction, taken from the first rs:data/z:row of
        /// xmldoc, and chooses the action by its editmode attribute. 1 inserts; 2 updates and
        /// expires the cached details; 3 deletes the header, its details and its aimviewuserinfo
        /// rows. Any other editmode runs no statement but still commits and returns "ok:" with the
        /// refno. A missing row element throws inside the try, so the transaction is rolled back
        /// and the exception message is returned.
        /// </summary>
        public static string SaveItem(XmlDocument xmldoc, string dbstr)
        {
            string cmdText = "";
            string refno = "";
            SqlCommand lCommand = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                XmlNamespaceManager xmlns = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
                XmlElement ele = (XmlElement)xmldoc.SelectSingleNode("//" + "xml/rs:data/z:row", xmlns);
                refno = ele.GetAttribute("refno");
                // Clearing first matters because @refno is added once here for every branch, and
                // AddItemParameters then adds the rest to the same collection.
                lCommand.Parameters.Clear();
                lCommand.Parameters.AddWithValue("@refno", ele.GetAttribute("refno"));
                switch (ele.GetAttribute("editmode"))
                {
                    case "1":
                        AddItemParameters(lCommand, ele);
                        // Only the insert sets createby; the update leaves it alone and stamps
                        // lasteditdt with the server time instead.
                        lCommand.Parameters.AddWithValue("@createby", ele.GetAttribute("createby"));
                        cmdText = "insert into aimpscapacityh(refno,fmonth,tmonth,apstype,isloadcapacity,isloadorders,isstandardaps,isscheduledaps,isnotrankedaps,remark,createby,lasteditby,times,pagetime,isoutdata,cwidth,pagesize,hostno,docno) values("
                            + "@refno,@fmonth,@tmonth,@apstype,@isloadcapacity,@isloadorders,@isstandardaps,@isscheduledaps,@isnotrankedaps,"
                            + "@remark,@createby,@lasteditby,@times,@pagetime,@isoutdata,@cwidth,@pagesize,@hostno,@docno)";
                        lCommand.CommandText = cmdText;
                        lCommand.ExecuteNonQuery();
                        break;
                    case "2":
                        AddItemParameters(lCommand, ele);
                        cmdText = "update aimpscapacityh set apstype=@apstype,fmonth=@fmonth,tmonth=@tmonth,isloadcapacity=@isloadcapacity,"
                            + "isloadorders=@isloadorders,isstandardaps=@isstandardaps,isscheduledaps=@isscheduledaps,isnotrankedaps=@isnotrankedaps,"
                            + "remark=@remark,lasteditby=@lasteditby,times=@times,pagetime=@pagetime,isoutdata=@isoutdata,cwidth=@cwidth,"
                            + "pagesize=@pagesize,hostno=@hostno,docno=@docno,lasteditdt=getdate() where refno=@refno";
                        lCommand.CommandText = cmdText;
                        lCommand.ExecuteNonQuery();
                        //使之前的缓存数据过期
                        lCommand.CommandText = "update aimpscapacityi set createdt='1900-01-01' where refno=@refno";
                        // Setting createdt to the 1900 date puts max(createdt) plus times minutes
                        // in the past, so the next GetRpt call rebuilds the detail rows instead of
                        // serving them.
                        lCommand.ExecuteNonQuery();
                        break;
                    case "3":
                        // The three deletes share the transaction, so if any of them fails the
                        // rollback leaves the header, details and user-view rows all in place.
                        lCommand.CommandText = "delete aimpscapacityh where refno=@refno";
                        lCommand.ExecuteNonQuery();
                        lCommand.CommandText = "delete aimpscapacityi where refno=@refno";
                        lCommand.ExecuteNonQuery();
                        lCommand.CommandText = "delete aimviewuserinfo where refno=@refno and funcno='IM_MANAGE_CAPACITY'";
                        lCommand.ExecuteNonQuery();
                        break;
                }
                SqlHelper.SqlCommit(lCommand);
                return "ok:" + refno;
            }
            catch (Exception e)
            {
                SqlHelper.SqlRollback(lCommand);
                return e.Message;
            }
        }
        /// <summary>
        /// Builds the capacity report for refno as rowset XML. Header flags pick which measures
        /// appear. Detail rows are reused while their newest createdt is younger than the header's
        /// times minutes, and are otherwise rebuilt under islock. The result has one z:row per
        /// apstype per ten-day span of each month, with columns numbered by day within the span;
        /// errors come back as "error:" text.
        /// </summary>
        public static string GetRpt(string refno, string dbstr)
        {
            SqlCommand l_Command;
            SqlDataAdapter l_Adapter = null;
            XmlDocument xmldoc = new XmlDocument();
            XmlDocument doc1 = new XmlDocument();
            XmlElement ele;
            XmlElement newrow;
            XmlNode targetNode;
            DataSet result1 = new DataSet();
            DateTime sdt1, edt1, updt;
            double times = 0;
            l_Command = SqlHelper.GetCommand1(dbstr);
            try
            {
                l_Command.Parameters.AddWithValue("@refno", refno ?? "");
                // fduedt and tduedt are the first day of the current month shifted by fmonth-1 and
                // tmonth-1 months. For example, fmonth 1 and tmonth 3 give the first of this month
                // and the first of the month two ahead; these bound the report when the data is
                // not external.
                l_Command.CommandText = "select fmonth,tmonth,isloadcapacity,isloadorders,isstandardaps,isscheduledaps,isnotrankedaps,isoutdata,fduedt=dateadd(m,fmonth-1,'" + System.DateTime.Now.Year + "-" + System.DateTime.Now.Month + "-1')" +
                    ",tduedt=dateadd(m,tmonth-1,'" + System.DateTime.Now.Year + "-" + System.DateTime.Now.Month + "-1')" +
                    ",times from aimpscapacityh where refno=@refno";
                l_Command.CommandType = CommandType.Text;
                l_Adapter = new SqlDataAdapter(l_Command);
                result1 = new DataSet();
                l_Adapter.Fill(result1);
                // An empty DataSet gives an XML shell with an empty rs:data element, which the
                // pivot loop below fills.
                xmldoc = ConvertXml.NodesToAttributes(new DataSet());//base名称
                // 判断缓存时间
                times = TypeCheck.ToDouble(result1.Tables[0].Rows[0]["times"]);
                l_Command.CommandText = "select max(createdt) from  aimpscapacityi where refno=@refno";
                object ob = l_Command.ExecuteScalar();
                // With times 30 and a newest createdt 10 minutes old, the cache is fresh and
                // control jumps straight to sqlLoad. With no detail rows, max returns DBNull,
                // whose text is empty, so the rebuild runs.
                if ((ob != null) && (ob.ToString().TrimStart().TrimEnd() != ""))
                {
                    updt = Convert.ToDateTime(ob);
                    if (updt.AddMinutes(times) > System.DateTime.Now) goto sqlLoad;
                }

                // The freshness check is repeated after taking the lock, so a thread that waited
                // while another rebuilt the data sees the new createdt and skips a second rebuild.
                lock (islock)
                {
                    ob = null;
                    times = TypeCheck.ToDouble(result1.Tables[0].Rows[0]["times"]);
                    l_Command.CommandText = "select max(createdt) from  aimpscapacityi where refno=@refno";
                    ob = l_Command.ExecuteScalar();
                    if ((ob != null) && (ob.ToString().TrimStart().TrimEnd() != ""))
                    {
                        updt = Convert.ToDateTime(ob);
                        if (updt.AddMinutes(times) > System.DateTime.Now) goto sqlLoad;
                    }
                    // isoutdata false means the data comes from the stored procedure; true means
                    // it is read from Excel sheets on a shared directory.
                    if (Convert.ToBoolean(result1.Tables[0].Rows[0]["isoutdata"]) == false)
                    {
                        //执行新时间
                        l_Command.CommandType = CommandType.StoredProcedure;
                        l_Command.CommandText = "aimpscapacityinfo_sp";
                        // @year is the year, a dash and the unpadded month number. It is removed
                        // afterwards and the command type reset, so the later text queries on the
                        // same command don't carry it.
                        l_Command.Parameters.Add("@year", SqlDbType.NVarChar, 7).Value = System.DateTime.Now.Year + "-" + System.DateTime.Now.Month;
                        l_Command.ExecuteNonQuery();
                        l_Command.CommandType = CommandType.Text;
                        l_Command.Parameters.RemoveAt("@year");
                    }
                    else
                    {
                        //读取文档生成的缓存数据
                        l_Command.CommandText = "select hostno,docno from aimpscapacityh where refno=@refno and isoutdata=1";
                        l_Command.CommandType = CommandType.Text;
                        l_Adapter = new SqlDataAdapter(l_Command);
                        DataSet result2 = new DataSet();
                        l_Adapter.Fill(result2);
                        // These checks only fire when the header has isoutdata 1. If this query
                        // returns no row, the whole Excel branch is skipped and the existing
                        // details are kept.
                        if (result2.Tables[0].Rows.Count > 0 && result2.Tables[0].Rows[0]["hostno"].ToString() == "")
                        {
                            SqlHelper.SqlRollback(l_Command);
                            return "error:請先選擇共享目錄!";
                        }
                        if (result2.Tables[0].Rows.Count > 0 && result2.Tables[0].Rows[0]["docno"].ToString() == "")
                        {
                            SqlHelper.SqlRollback(l_Command);
                            return "error:請先選擇數據文檔!";
                        }
                        if (result2.Tables[0].Rows.Count > 0)
                        {
                            //获取文件共享IP地址
                            l_Command.Parameters.AddWithValue("@hostno", result2.Tables[0].Rows[0][0].ToString());
                            // Column 0 of result2 is hostno and column 1 is docno, following the
                            // select order.
                            l_Command.CommandText = "select hostname,directorydesc from aimdirsharedh where directoryno=@hostno";
                            l_Command.CommandType = CommandType.Text;
                            l_Adapter = new SqlDataAdapter(l_Command);
                            DataSet result3 = new DataSet();
                            l_Adapter.Fill(result3);
                            if (result3.Tables[0].Rows.Count == 0)
                            {
                                SqlHelper.SqlRollback(l_Command);
                                return "error:共享目錄信息不存在!";
                            }
                            //获取共享文档工作表
                            l_Command.Parameters.AddWithValue("@docno", result2.Tables[0].Rows[0][1].ToString());
                            l_Command.CommandText = "select b.style,b.filename,b.workbook from aimdatadocseth a inner join aimdatadocseti b on a.docno=b.docno where a.docno=@docno order by b.style";
                            l_Command.CommandType = CommandType.Text;
                            l_Adapter = new SqlDataAdapter(l_Command);
                            DataSet result4 = new DataSet();
                            l_Adapter.Fill(result4);
                            if (result4.Tables[0].Rows.Count == 0)
                            {
                                SqlHelper.SqlRollback(l_Command);
                                return "error:數據文檔信息不存在";
                            }
                            //读取excel中数据
                            l_Command.CommandText = "delete aimpscapacityi where refno=@refno";
                            // The old details are deleted only after both lookups succeed, so the
                            // earlier error returns leave them untouched.
                            l_Command.ExecuteNonQuery();
                            // The share root is two backslashes, the host name, a slash and
                            // directorydesc; each sheet's file name is combined onto it below.
                            string file = @"\\" + result3.Tables[0].Rows[0][0].ToString() + "/" + result3.Tables[0].Rows[0][1].ToString();
                            var file2 = string.Empty;
                            for (int i = 0; i < result4.Tables[0].Rows.Count; i++)
                            {
                                // Only sheet entries whose style is "0" are read; the others are
                                // skipped.
                                if (result4.Tables[0].Rows[i][0].ToString() == "0")
                                {
                                    file2 = Path.Combine(file, result4.Tables[0].Rows[i][1].ToString());
                                    // Each returned row must carry duedt, apstype, apsdesc and the
                                    // five measure columns, because they are read by name below.
                                    DataTable dt = ExcelHelper.Query(file2, result4.Tables[0].Rows[i][2].ToString());
                                    for (int j = 0; j < dt.Rows.Count; j++)
                                    {
                                        l_Command.CommandText = "insert into aimpscapacityi(refno,apstype,apsdesc,duedt,loadcapacity,loadorders,standardaps,scheduledaps,notrankedaps) values (@refno,@apstype,@apsdesc,'"
                                            + Convert.ToDateTime(dt.Rows[j]["duedt"]).ToString("yyyy-MM-dd") + "',"
                                            + TypeCheck.ToDouble(dt.Rows[j]["loadcapacity"]) + ","
                                            + TypeCheck.ToDouble(dt.Rows[j]["loadorders"]) + ","
                                            + TypeCheck.ToDouble(dt.Rows[j]["standardaps"]) + ","
                                            + TypeCheck.ToDouble(dt.Rows[j]["scheduledaps"]) + ","
                                            + TypeCheck.ToDouble(dt.Rows[j]["notrankedaps"]) + ")";
                                        l_Command.Parameters.AddWithValue("@apstype", dt.Rows[j]["apstype"].ToString());
                                        l_Command.Parameters.AddWithValue("@apsdesc", dt.Rows[j]["apsdesc"].ToString());
                                        l_Command.ExecuteNonQuery();
                                        // Both parameters are removed after each insert so the
                                        // next spreadsheet row can add them afresh with its own
                                        // values.
                                        l_Command.Parameters.RemoveAt("@apstype");
                                        l_Command.Parameters.RemoveAt("@apsdesc");
                                    }
                                }
                            }
                        }
                    }
                }
                // Both the cache hit and the rebuild arrive here. curdate is the yyyy-mm-dd text
                // of duedt, weektype is datepart(dw), and color1 and color2 flag capacity or
                // orders above 100; rows are ordered by apstype, then duedt.
                sqlLoad:
                l_Command.CommandText = "select "
                    + "*,curmonth=month(duedt),curdate=convert(varchar(10),duedt,121),weektype=datepart(dw,duedt),color1=case when loadcapacity>100 then 1 else 0 end,color2=case when loadorders>100 then 1 else 0 end" +
                    " from aimpscapacityi where refno=@refno  order by apstype,duedt";
                l_Command.CommandType = CommandType.Text;
                l_Adapter = new SqlDataAdapter(l_Command);
                DataSet result = new DataSet();
                l_Adapter.Fill(result);

                // doc1 is searched by XPath below to find the detail row for each type and day.
                doc1 = ConvertXml.NodesToAttributes(result);
                if (result != null && result.Tables[0].Rows.Count > 0)
                {
                    // Gives the distinct apstype values in sorted order; each becomes its own band
                    // of output rows.
                    DataTable dt1 = SelectDistinct(result, "apstype");
                    DataSet dsdist = new DataSet();
                    dsdist.Tables.Add(dt1);
                    DateTime bgdate = new DateTime(), eddate = new DateTime();
                    // For stored-procedure data the span runs from fduedt to tduedt. For Excel
                    // data it runs from the first of the month of the earliest duedt to the latest
                    // duedt.
                    if (Convert.ToBoolean(result1.Tables[0].Rows[0]["isoutdata"]) == false)
                    {
                        bgdate = Convert.ToDateTime(result1.Tables[0].Rows[0]["fduedt"]);
                        eddate = Convert.ToDateTime(result1.Tables[0].Rows[0]["tduedt"]);
                    }
                    else
                    {
                        l_Command.CommandText = "select mindt=min(duedt),maxdt=max(duedt) from aimpscapacityi where refno=@refno";
                        l_Command.CommandType = CommandType.Text;
                        l_Adapter = new SqlDataAdapter(l_Command);
                        DataSet result2 = new DataSet();
                        l_Adapter.Fill(result2);
                        if (result2 != null && result2.Tables[0].Rows.Count > 0)
                        {
                            bgdate = Convert.ToDateTime(result2.Tables[0].Rows[0]["mindt"]);
                            eddate = Convert.ToDateTime(result2.Tables[0].Rows[0]["maxdt"]);
                        }
                        else
                        {
                            bgdate = System.DateTime.Now; eddate = bgdate;
                        }
                        // Moving bgdate to day 1 keeps each step of the month loop at a month
                        // start, so the loop's <= test against eddate still includes the month of
                        // the latest duedt.
                        bgdate = new DateTime(bgdate.Year, bgdate.Month, 1);
                    }

                    // nn numbers the day columns within the current output row and restarts at 1
                    // after each flush.
                    int nn = 1;
                    string apsdesc = "";
                    for (int m = 0; m < dsdist.Tables[0].Rows.Count; m++)
                    {
                        // This is the first detail row of this type; its apsdesc is kept for days
                        // that have no data.
                        ele = (XmlElement)doc1.SelectSingleNode("//rs:data/z:row[@apstype='" + dsdist.Tables[0].Rows[m][0] + "']", ConvertXml.getNamespaceManager_rsz(doc1.NameTable));
                        apsdesc = ele.GetAttribute("apsdesc");
                        // With fmonth 1 and tmonth 2 this runs twice: once for this month and once
                        // for the next.
                        for (sdt1 = bgdate; sdt1 <= eddate; sdt1 = sdt1.AddMonths(1))
                        {
                            newrow = xmldoc.CreateElement("z", "row", "#RowsetSchema");
                            // Every day of the month is visited, with or without data, so each
                            // output row has a column for each of its days.
                            int daysinMonth = System.DateTime.DaysInMonth(sdt1.Year, sdt1.Month);
                            for (int k = 1; k <= daysinMonth; k++)
                            {
                                edt1 = Convert.ToDateTime(sdt1.Year + "-" + sdt1.Month + "-" + k);
                                string refdate = edt1.ToString("yyyy-MM-dd");
                                int curmonth = sdt1.Month;
                                // refdate is compared with curdate, so its yyyy-MM-dd form must
                                // match the text that SQL style 121 yields.
                                ele = (XmlElement)doc1.SelectSingleNode("//rs:data/z:row[@curmonth='"
                                     + sdt1.Month + "' and @apstype='"
                                     + dsdist.Tables[0].Rows[m][0] + "' and @curdate='"
                                     + refdate + "']", ConvertXml.getNamespaceManager_rsz(doc1.NameTable));

                                if (ele != null)
                                {
                                    // duedt_n holds month and day without the year; for example,
                                    // the fifteenth of March gives "3-15".
                                    newrow.SetAttribute("duedt_" + nn, curmonth + "-" + k);
                                    newrow.SetAttribute("weektype_" + nn, ele.GetAttribute("weektype"));
                                    // Each measure column, together with its color flag, appears
                                    // only when the header enables that measure.
                                    if (Convert.ToBoolean(result1.Tables[0].Rows[0]["isloadcapacity"]))
                                    {
                                        newrow.SetAttribute("loadcapacity_" + nn, ele.GetAttribute("loadcapacity"));
                                        newrow.SetAttribute("color1_" + nn, ele.GetAttribute("color1"));
                                    }
                                    if (Convert.ToBoolean(result1.Tables[0].Rows[0]["isloadorders"]))
                                    {
                                        newrow.SetAttribute("loadorders_" + nn, ele.GetAttribute("loadorders"));
                                        newrow.SetAttribute("color2_" + nn, ele.GetAttribute("color2"));
                                    }
                                    if (Convert.ToBoolean(result1.Tables[0].Rows[0]["isstandardaps"]))
                                    {
                                        newrow.SetAttribute("standardaps_" + nn, ele.GetAttribute("standardaps"));
                                    }
                                    if (Convert.ToBoolean(result1.Tables[0].Rows[0]["isscheduledaps"]))
                                    {
                                        newrow.SetAttribute("scheduledaps_" + nn, ele.GetAttribute("scheduledaps"));
                                    }
                                    if (Convert.ToBoolean(result1.Tables[0].Rows[0]["isnotrankedaps"]))
                                    {
                                        newrow.SetAttribute("notrankedaps_" + nn, ele.GetAttribute("notrankedaps"));
                                    }
                                    nn += 1;
                                    // Rows are flushed after days 10 and 20 and at month end. A
                                    // 31-day month therefore gives rows of 10, 10 and 11 day
                                    // columns, and a 28-day February gives 10, 10 and 8.
                                    if (k == 10 || k == 20 || k == daysinMonth)
                                    {
                                        newrow.SetAttribute("apstype", ele.GetAttribute("apstype"));
                                        newrow.SetAttribute("apsdesc", ele.GetAttribute("apsdesc"));
                                        targetNode = xmldoc.SelectSingleNode("//rs:data", ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable));
                                        targetNode.AppendChild(xmldoc.ImportNode(newrow, true));
                                        // A new element is started because ImportNode appended a
                                        // copy, and the next span must not reuse these attributes.
                                        newrow = xmldoc.CreateElement("z", "row", "#RowsetSchema");
                                        nn = 1;
                                    }
                                }
                                else
                                {
                                    newrow.SetAttribute("duedt_" + nn, curmonth + "-" + k);
                                    // Days without data still get a weektype: DayOfWeek plus one
                                    // gives 1 for Sunday through 7 for Saturday, matching
                                    // datepart(dw) under a Sunday week start. Measure columns are
                                    // left out for these days.
                                    newrow.SetAttribute("weektype_" + nn, Convert.ToString(Convert.ToInt32(Convert.ToDateTime(refdate).DayOfWeek) + 1));
                                    nn += 1;
                                    if (k == 10 || k == 20 || k == daysinMonth)
                                    {
                                        // With no detail row to copy from, the type comes from the
                                        // distinct list and the description from the first row
                                        // found for that type.
                                        newrow.SetAttribute("apstype", dsdist.Tables[0].Rows[m][0].ToString());
                                        newrow.SetAttribute("apsdesc", apsdesc);
                                        targetNode = xmldoc.SelectSingleNode("//rs:data", ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable));
                                        targetNode.AppendChild(xmldoc.ImportNode(newrow, true));
                                        newrow = xmldoc.CreateElement("z", "row", "#RowsetSchema");
                                        nn = 1;
                                    }
                                }
                            }
                        }
                    }
                }
                // If no detail rows exist, this is the empty shell built from the empty DataSet.
                return xmldoc.InnerXml;
            }
            catch (Exception e)
            {
                return "error:" + e.Message;
            }
            finally
            {
                SqlHelper.EndCommand(l_Command);
            }
        }
        /// <summary>
        /// Returns the user list for refno as XML merged by ConvertXml.AddChildNodes. The first
        /// query yields at most one row holding refno. The second yields all user rows, with
        /// username taken from asyuser's lname; it is left-joined, so users without an asyuser
        /// match still appear. Any failure returns "error".
        /// </summary>
        public static string GetUser(string refno, string DBStr)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                String strSql = "select top 1 refno from aimpscapacityuser where refno=@refno";
                DataSet existNames = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, strSql, new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });

                strSql = "select a.*,b.lname as username from aimpscapacityuser a left outer join asyuser b on a.userno=b.userno  where refno=@refno";
                DataSet names = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, strSql, new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });
                doc = ConvertXml.AddChildNodes(existNames, names);
                existNames.Dispose();
                names.Dispose();
                return doc.InnerXml;
            }
            catch
            {
                return "error";
            }
        }
        /// <summary>
        /// Replaces the user list for a refno within one transaction: all its rows are deleted,
        /// then each nested z:row is inserted again unless the header's editmode is 3. sortno comes
        /// from the tmpid attribute. Success returns "ok:" with the refno; failure rolls back and
        /// returns "10".
        /// </summary>
        public static string SaveUser(XmlDocument lDom, string DBStr)
        {
            XmlElement ele;
            String refno = "";
            SqlCommand tmpCmd = SqlHelper.GetTranCommand1(DBStr);
            try
            {
                tmpCmd.CommandType = System.Data.CommandType.Text;
                var l_Ns = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                // The first z:row is the header carrying refno and editmode; its nested z:row
                // children, selected below, are the users.
                ele = (XmlElement)lDom.SelectSingleNode("//z:row", l_Ns);
                refno = ele.GetAttribute("refno");
                tmpCmd.Parameters.Clear();
                tmpCmd.Parameters.AddWithValue("@refno", refno);
                tmpCmd.CommandText = "delete aimpscapacityuser where refno=@refno";
                tmpCmd.ExecuteNonQuery();
                //保存明细
                XmlNodeList listItems = lDom.SelectNodes("//z:row/z:row", l_Ns);
                // With editmode 3 only the delete above runs, which clears all users for the
                // refno.
                if (ele.GetAttribute("editmode") != "3")
                {
                    for (int nn = 0; nn < listItems.Count; nn++)
                    {
                        ele = (XmlElement)listItems[nn];
                        tmpCmd.CommandText = "insert aimpscapacityuser(refno,sortno,userno,display,lasteditby)"
                            + "values(@refno,@sortno,@userno,@display,@lasteditby)";
                        // Parameters are cleared for each row, which is why refno is added again
                        // along with the per-user values.
                        tmpCmd.Parameters.Clear();
                        tmpCmd.Parameters.AddWithValue("@refno", refno);
                        tmpCmd.Parameters.AddWithValue("@sortno", ele.GetAttribute("tmpid"));
                        tmpCmd.Parameters.AddWithValue("@userno", ele.GetAttribute("userno"));
                        tmpCmd.Parameters.AddWithValue("@display", ele.GetAttribute("display"));
                        tmpCmd.Parameters.AddWithValue("@lasteditby", ele.GetAttribute("lasteditby"));
                        tmpCmd.ExecuteNonQuery();
                    }
                }
                SqlHelper.SqlCommit(tmpCmd);
                return "ok" + ":" + refno;
            }
            catch (Exception e1)
            {
                SqlHelper.SqlRollback(tmpCmd);
                string msg = e1.Message;
                return "10";
            }
        }
        /// <summary>
        /// Returns "one" when userno may view refno and "none" otherwise. A userno of supervisor,
        /// in any letter case and with surrounding spaces, passes without a query. Only rows with
        /// display=1 count. A null userno or a database error gives "error".
        /// </summary>
        public static string CheckUser(string refno, string userno, string DBStr)
        {
            SqlCommand lcSqlComm = SqlHelper.GetCommand1(DBStr);
            try
            {
                if (userno.Trim().ToLower() == "supervisor") return "one";
                lcSqlComm.CommandText = "select * from aimpscapacityuser where refno=@refno and userno=@userno and display=1";
                lcSqlComm.Parameters.AddWithValue("@refno", refno ?? "");
                lcSqlComm.Parameters.AddWithValue("@userno", userno);
                // ExecuteScalar returns null when no row matches, and that is the only test made.
                if (lcSqlComm.ExecuteScalar() == null)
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
            finally
            {
                SqlHelper.EndCommand(lcSqlComm);
            }
        }
        /// <summary>
        /// Encrypts UTF-8 text with DES, using the key from the VAimcapacityinfo.DesKey app setting
        /// and the same IV as DesDecrypt, and returns Base64. Failures inside the try return the
        /// exception message in place of the result.
        /// </summary>
        public static string DesEncrypt(string strText)
        {
            string sKey = ConfigurationManager.AppSettings["VAimcapacityinfo.DesKey"];
            byte[] Iv = new byte[8] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
            try
            {
                // PadLeft pads only keys shorter than 8 characters, adding leading spaces. DES
                // takes an 8-byte key, so a key whose UTF-8 form is not 8 bytes fails when the
                // encryptor is created. A missing setting leaves sKey null, so PadLeft throws
                // inside the try.
                byte[] rgbKey = Encoding.UTF8.GetBytes(sKey.PadLeft(8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = Encoding.UTF8.GetBytes(strText);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(rgbKey, Iv), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock writes the padded last block; without it the stream would lack
                // the final bytes of the ciphertext.
                cs.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (System.Exception error)
            {
                return error.Message;
            }
        }
        /// <summary>
        /// Reverses DesEncrypt: the Base64 input is decoded, decrypted with the same key setting
        /// and IV, and the bytes are read as UTF-8. Bad Base64, a different key or a padding
        /// mismatch return the exception message.
        /// </summary>
        public static string DesDecrypt(string strText)
        {
            try
            {
                string sKey = ConfigurationManager.AppSettings["VAimcapacityinfo.DesKey"];
                byte[] Iv = new byte[8] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
                Byte[] inputByteArray = new Byte[strText.Length];
                byte[] rgbKey = Encoding.UTF8.GetBytes(sKey.PadLeft(8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                inputByteArray = Convert.FromBase64String(strText);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(rgbKey, Iv), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                return Encoding.UTF8.GetString(ms.ToArray());
            }
            catch (System.Exception error)
            {
                return error.Message;
            }
        }
        #region 私有方法
        private static void AddItemParameters(SqlCommand cmd, XmlElement ele)
        {
            cmd.Parameters.AddWithValue("@fmonth", ele.GetAttribute("fmonth"));
            cmd.Parameters.AddWithValue("@tmonth", ele.GetAttribute("tmonth"));
            cmd.Parameters.AddWithValue("@apstype", ele.GetAttribute("apstype"));
            cmd.Parameters.AddWithValue("@isloadcapacity", ele.GetAttribute("isloadcapacity"));
            cmd.Parameters.AddWithValue("@isloadorders", ele.GetAttribute("isloadorders"));
            cmd.Parameters.AddWithValue("@isstandardaps", ele.GetAttribute("isstandardaps"));
            cmd.Parameters.AddWithValue("@isscheduledaps", ele.GetAttribute("isscheduledaps"));
            cmd.Parameters.AddWithValue("@isnotrankedaps", ele.GetAttribute("isnotrankedaps"));
            cmd.Parameters.AddWithValue("@remark", ele.GetAttribute("remark"));
            cmd.Parameters.AddWithValue("@lasteditby", ele.GetAttribute("lasteditby"));
            cmd.Parameters.AddWithValue("@times", TypeCheck.ToDouble(ele.GetAttribute("times")));
            cmd.Parameters.AddWithValue("@pagetime", TypeCheck.ToDouble(ele.GetAttribute("pagetime")));
            cmd.Parameters.AddWithValue("@isoutdata", ele.GetAttribute("isoutdata"));
            cmd.Parameters.AddWithValue("@cwidth", TypeCheck.ToDouble(ele.GetAttribute("cwidth")));
            cmd.Parameters.AddWithValue("@pagesize", TypeCheck.ToDouble(ele.GetAttribute("pagesize")));
            cmd.Parameters.AddWithValue("@hostno", ele.GetAttribute("hostno"));
            cmd.Parameters.AddWithValue("@docno", ele.GetAttribute("docno"));
        }
        /// <summary>
        /// Treats two DBNull values as equal and DBNull against a value as unequal; any other pair
        /// is compared with Equals on the boxed values.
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
        /// Returns one column of distinct fieldName values from the first table. Rows are sorted by
        /// that field through Select, and a value is kept only when it differs from the one before,
        /// so sorted duplicates collapse; for example, B, A, B gives A, B. A null lastValue marks
        /// the first row.
        /// </summary>
        private static DataTable SelectDistinct(DataSet ds, string fieldName)
        {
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

        /// <summary>
        /// Wraps the DataSet in an XmlDataDocument so its rows can be walked as XML elements.
        /// </summary>
        private static XmlDocument NodesToAttributes(DataSet ds)
        {
            XmlDataDocument doc = new XmlDataDocument(ds);
            return NodesToAttributes(doc);
        }
        /// <summary>
        /// Flattens DataSet XML into rowset form: each Table1 element becomes one z:row whose
        /// attributes are its child elements' names and text. All of them go under a new rs:data
        /// element appended to the document loaded from ConvertXml.initData. Elements not named
        /// Table1 are ignored.
        /// </summary>
        private static XmlDocument NodesToAttributes(XmlDocument xmldoc)
        {
            XmlNode tableNode = null;
            XmlNode fieldNode = null;
            IEnumerator tableWalker = null;
            XmlElement root = null;
            XmlElement node = null;
            XmlDocument returnDoc = new XmlDocument();
            returnDoc.Load(new StringReader(ConvertXml.initData));

            XmlNodeList tableList = xmldoc.SelectNodes("//Table1");
            IEnumerator tableEnum = tableList.GetEnumerator();
            root = returnDoc.CreateElement("rs", "data", "urn:schemas-microsoft-com:rowset");
            while (tableEnum.MoveNext())
            {
                tableNode = (XmlNode)tableEnum.Current;
                tableWalker = tableNode.GetEnumerator();
                node = returnDoc.CreateElement("z", "row", "#RowsetSchema");
                while (tableWalker.MoveNext())
                {
                    fieldNode = (XmlNode)tableWalker.Current;
                    node.SetAttribute(fieldNode.Name, fieldNode.InnerText);
                }
                root.AppendChild(node);
            }
            returnDoc.DocumentElement.AppendChild(root);
            xmldoc = null;
            return returnDoc;
        }
        #endregion
	}
}
