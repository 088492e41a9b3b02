/*
 * Stores and reports a vendor supply-plan setting: one header row in apdvendApsInfoh keyed by
 * refno, its detail rows in apdvendApsInfoi, and the users allowed to see it in
 * apdvendApsInfouser. SaveItem and SaveUser read an rs:data/z:row XML document and write it in one
 * transaction. Getitem and GetUser read the same tables back as XML. GetRpt rebuilds the detail
 * rows when they are older than the header's times minutes, either through a stored procedure or
 * by reading spreadsheet files from a shared directory, and then pivots them into one element per
 * vendor with numbered per-day attributes. CheckUser decides access, DesEncrypt and DesDecrypt
 * handle DES text encryption, and the catch blocks turn failures into returned strings whose form
 * differs per method.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.IO;

using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;
using System.Security.Cryptography;

namespace renrato.Components.IM
{
    /// <summary>
    /// 廠商對供貨計劃
    /// </summary>
    public class VAimvendapsInfo
    {  
       
        /// <summary>
        /// Scopes the aimviewuserinfo rows that SaveItem removes when a setting is deleted, so rows
        /// kept for other function numbers under the same refno stay.
        /// </summary>
        protected const string Funcno = "IM_MANAGE_VENDAPSINFO";
	  
        /// <summary>
        /// Every member is static, so an instance holds no state.
        /// </summary>
        public VAimvendapsInfo()
        {
        }
        /// <summary>
        /// Reads the header row for refno and converts it with ConvertXml.NodesToAttributes2. A
        /// null refno is sent as an empty string. On failure the bare exception message is
        /// returned, with no prefix to tell it apart from XML.
        /// </summary>
        public static string Getitem(string refno, string dbstr)
        {
            try
            {
                // The refno is bound as a parameter, so any value only selects rows and is never
                // run as SQL.
                DataSet lDs = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, @"select * from apdvendApsInfoh where refno=@refno", new SqlParameter("@refno", refno ?? ""));                
                return ConvertXml.NodesToAttributes2(lDs);                
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }


         /// <summary>
         /// Applies the first z:row of the posted document to the header, with editmode choosing
         /// the statement. Every statement runs on one transactional command: success commits and
         /// returns "ok:" plus the refno, and any exception rolls back and returns the exception
         /// message.
         /// </summary>
         public static string SaveItem(XmlDocument xmldoc, string dbstr)
        {
            // editmode 1:add 2:edit 3:delete
            string lReturn = "", refno = "", lFromDate = "", lToDate = "";
         
            // The command carries the transaction, and parameters added to it build up, so @refno
            // is added once here and serves every statement in whichever branch runs.
            SqlCommand sqlCmd = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                XmlNamespaceManager nsmgr = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
                XmlElement ll_e;
                
          
                // With no matching row, ll_e is null and the next GetAttribute throws; the catch
                // then rolls back and returns that message.
                ll_e = (System.Xml.XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row", nsmgr);

                // A date value longer than ten characters keeps only its first ten, so a
                // 19-character date-time string becomes its yyyy-MM-dd prefix, and a shorter value
                // is stored as given.
                if (ll_e.GetAttribute("fromdate").Length > 10)
                {
                    lFromDate = ll_e.GetAttribute("fromdate").Substring(0,10);
                }
                else
                {
                    lFromDate = ll_e.GetAttribute("fromdate");
                }

                if (ll_e.GetAttribute("todate").Length > 10)
                {
                    lToDate = ll_e.GetAttribute("todate").Substring(0, 10);
                }
                else
                {
                    lToDate = ll_e.GetAttribute("todate");
                }

                

                refno = ll_e.GetAttribute("refno");
                sqlCmd.Parameters.AddWithValue("@refno", refno);

                // An editmode other than "1", "2" or "3" runs no statement, yet still falls
                // through to the commit and the "ok:" return.
                switch (ll_e.GetAttribute("editmode"))
                {
                    #region insert
                    case "1":
                        lReturn = "insert into apdvendApsInfoh(refno," +
                            @"fromdate," +
                            @"todate," +
                            @"remark," +
                            @"createby," +
                            @"lasteditby," +
                            @"times," +
                            @"pagetime," +
                            @"cwidth," +
                            @"pagesize," +
                            @"selectmode,"+
                            @"showdays,"+
                            @"fvendno,"+
                            @"tvendno,"+
                            @"isbadamount,"+
                            @"isoutdata,"+
                            @"hostno,"+
                            @"docno) values(@refno,@fromdate,@todate,@remark,@createby,@lasteditby,@times,@pagetime,@cwidth,@pagesize,@selectmode,@showdays,@fvendno,@tvendno,@isbadamount,@isoutdata,@hostno,@docno)";

                        sqlCmd.Parameters.AddWithValue("@fromdate", lFromDate);
                        sqlCmd.Parameters.AddWithValue("@todate", lToDate);
                        sqlCmd.Parameters.AddWithValue("@remark", ll_e.GetAttribute("remark"));
                        sqlCmd.Parameters.AddWithValue("@createby", ll_e.GetAttribute("createby"));
                        sqlCmd.Parameters.AddWithValue("@lasteditby", ll_e.GetAttribute("lasteditby"));
                        sqlCmd.Parameters.AddWithValue("@times", TypeCheck.ToDouble(ll_e.GetAttribute("times")));
                        sqlCmd.Parameters.AddWithValue("@pagetime", TypeCheck.ToDouble(ll_e.GetAttribute("pagetime")));
                        sqlCmd.Parameters.AddWithValue("@cwidth", TypeCheck.ToDouble(ll_e.GetAttribute("cwidth")));
                        sqlCmd.Parameters.AddWithValue("@pagesize", TypeCheck.ToDouble(ll_e.GetAttribute("pagesize")));
                        sqlCmd.Parameters.AddWithValue("@selectmode", ll_e.GetAttribute("selectmode"));
                        sqlCmd.Parameters.AddWithValue("@showdays", TypeCheck.ToDouble(ll_e.GetAttribute("showdays")));
                        sqlCmd.Parameters.AddWithValue("@fvendno", ll_e.GetAttribute("fvendno"));
                        sqlCmd.Parameters.AddWithValue("@tvendno", ll_e.GetAttribute("tvendno"));
                        sqlCmd.Parameters.AddWithValue("@isbadamount", ll_e.GetAttribute("isbadamount"));
                        sqlCmd.Parameters.AddWithValue("@isoutdata", ll_e.GetAttribute("isoutdata"));
                        sqlCmd.Parameters.AddWithValue("@hostno", ll_e.GetAttribute("hostno"));
                        sqlCmd.Parameters.AddWithValue("@docno", ll_e.GetAttribute("docno"));

                        sqlCmd.CommandText = lReturn;
                        sqlCmd.ExecuteNonQuery();
                      
                        break;
                    #endregion
                    #region update
                    case "2":
                        
                        // Unlike the insert, createby is left untouched, and lasteditdt is stamped
                        // with the database server's clock through getdate().
                        lReturn = "update apdvendApsInfoh set "
                            + @"fromdate=@fromdate,"
                            + @"todate=@todate,"       
                            + "fvendno=@fvendno,"
                            + "tvendno=@tvendno,"
                            + @"remark=@remark," 
                            + @"lasteditby=@lasteditby," 
                            + @"times=@times," 
                            + @"pagetime=@pagetime," 
                            + @"cwidth=@cwidth," 
                            + "selectmode = @selectmode,"
                            + @"pagesize=@pagesize," 
                            + @"showdays=@showdays,"
                            + "isbadamount = @isbadamount," 
                            + @"isoutdata=@isoutdata,"
                            + @"hostno=@hostno,"
                            + @"docno=@docno,"
                            + @"lasteditdt=getdate()" 
                            + @" where refno=@refno";
                        sqlCmd.Parameters.AddWithValue("@fromdate", lFromDate);
                        sqlCmd.Parameters.AddWithValue("@todate", lToDate);
                        sqlCmd.Parameters.AddWithValue("@fvendno", ll_e.GetAttribute("fvendno"));
                        sqlCmd.Parameters.AddWithValue("@tvendno", ll_e.GetAttribute("tvendno"));
                        sqlCmd.Parameters.AddWithValue("@remark", ll_e.GetAttribute("remark"));
                        sqlCmd.Parameters.AddWithValue("@lasteditby", ll_e.GetAttribute("lasteditby"));
                        sqlCmd.Parameters.AddWithValue("@times", TypeCheck.ToDouble(ll_e.GetAttribute("times")));
                        sqlCmd.Parameters.AddWithValue("@pagetime", TypeCheck.ToDouble(ll_e.GetAttribute("pagetime")));
                        sqlCmd.Parameters.AddWithValue("@cwidth", TypeCheck.ToDouble(ll_e.GetAttribute("cwidth")));
                        sqlCmd.Parameters.AddWithValue("@selectmode", ll_e.GetAttribute("selectmode"));
                        sqlCmd.Parameters.AddWithValue("@pagesize", TypeCheck.ToDouble(ll_e.GetAttribute("pagesize")));
                        sqlCmd.Parameters.AddWithValue("@showdays", TypeCheck.ToDouble(ll_e.GetAttribute("showdays")));
                        sqlCmd.Parameters.AddWithValue("@isbadamount", ll_e.GetAttribute("isbadamount"));
                        sqlCmd.Parameters.AddWithValue("@isoutdata", ll_e.GetAttribute("isoutdata"));
                        sqlCmd.Parameters.AddWithValue("@hostno", ll_e.GetAttribute("hostno"));
                        sqlCmd.Parameters.AddWithValue("@docno", ll_e.GetAttribute("docno"));
                        sqlCmd.CommandText = lReturn ;
                        sqlCmd.ExecuteNonQuery();
                        //強制讓數據重新讀取
                        sqlCmd.CommandText = "update apdvendApsInfoi set createdt='1900-01-01' where refno=@refno" ;
                        // Moving every detail row's createdt back that far makes max(createdt)
                        // plus times fall before now in GetRpt, so its next call rebuilds the
                        // details under the new dates, vendors or source.
                        sqlCmd.ExecuteNonQuery();
                        break;
                    #endregion
                    #region delete
                    case "3":
                        //--刪除異動的記錄
                        sqlCmd.CommandText = "delete apdvendApsInfoh where refno=@refno";
                        // The header, its details and the matching view rows all go in the same
                        // transaction, so a failure in any of the three deletes restores all of
                        // them.
                        sqlCmd.ExecuteNonQuery();
                        sqlCmd.CommandText = "delete apdvendApsInfoi where refno=@refno";
                        sqlCmd.ExecuteNonQuery();

                        sqlCmd.CommandText = @"delete aimviewuserinfo where refno=@refno and funcno='" + Funcno + "'";
                        sqlCmd.ExecuteNonQuery();

                        
                        break;
                        #endregion
                }

                // The commit sits after the switch, so it covers whichever branch ran, including
                // the case where none matched.
                SqlHelper.SqlCommit(sqlCmd); 
                // For example, a refno of "R01" gives "ok:R01".
                lReturn = "ok"+":"+refno;
            }
            catch (Exception e)
            {
                SqlHelper.SqlRollback(sqlCmd);
                lReturn = e.Message;
            }
            return lReturn;
        }
           /// <summary>
           /// Builds a per-vendor, per-day report for refno and returns its XML, or "error:" plus a
           /// message. It first decides whether the detail rows are fresh. If they are not, it
           /// rebuilds them under a process-wide lock: for selectmode "0" it first stores the given
           /// dates in the header, then it runs the stored procedure when isoutdata is not "true",
           /// or otherwise reloads the rows from spreadsheet files. It then pivots the details into
           /// one z:row per vendor and, for selectmode "0", hides the leading days. Everything runs
           /// in one transaction that commits only when no exception occurs.
           /// </summary>
           public static string GetRpt(string refno, string fromdate, string todate, string selectmode, string isoutdata, string dbstr)
        {
            SqlDataAdapter adapter = null;
             XmlDocument lxmldoc = new XmlDocument();
            XmlDocument lxmldoc1 = new XmlDocument();
           
            XmlElement l_ele;
            XmlElement l_ele1;
            XmlNode lnode;
            XmlNodeList list;
          
            
            DataSet lDs = new DataSet();
            double lTimes=0;
             DateTime l_lastdt;
            string lReturn;
            //數據是否仍在更新間隔內
            bool lIsNew = false;

            // Holds the scalar from the freshness query, so it can be null or DBNull.
            object lValue = null;
            SqlCommand sqlCmd = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                // Added once and shared by every query, update, stored procedure call and insert
                // that follows on this command.
                sqlCmd.Parameters.AddWithValue("@refno", refno ?? "");

                sqlCmd.CommandText = @"select hostno,docno,times from apdvendApsInfoh where refno=@refno";
                sqlCmd.CommandType = CommandType.Text;
                adapter = new SqlDataAdapter(sqlCmd);
                DataSet lDs1 = new DataSet();
                adapter.Fill(lDs1);
                // Indexing Rows[0] throws when no header exists for refno, which ends the call
                // through the catch with an "error:" result.
                lTimes=TypeCheck.ToDouble(lDs1.Tables[0].Rows[0]["times"]);
                //--判斷上次更新數據的時間做更新控制

                sqlCmd.CommandText = "select max(createdt) from  apdvendApsInfoi where refno=@refno";
                // max over no rows gives DBNull, whose string is empty, so a refno with no details
                // counts as stale. Otherwise, with a newest createdt of 10:00 and times of 30, the
                // data is fresh until 10:30, and a call at 10:40 rebuilds it.
                lValue=sqlCmd.ExecuteScalar();

                if (lValue != null && lValue.ToString().TrimStart().TrimEnd() != "")
                {
                    l_lastdt = Convert.ToDateTime(lValue);
                    if (l_lastdt.AddMinutes(lTimes) > System.DateTime.Now)
                        lIsNew = true;
                }

                // The check outside the lock lets fresh data skip the wait. The repeat inside the
                // lock matters because a caller that waited while another thread rebuilt the same
                // refno then sees the new createdt and does not rebuild again.
                if (!lIsNew)
                {
                // islock is static, so rebuilds of every refno in this process run one at a time,
                // not only rebuilds of the same refno.
                lock (islock)
                {
                    lValue = null;
                    lTimes=TypeCheck.ToDouble(lDs1.Tables[0].Rows[0]["times"]);
                    sqlCmd.CommandText = "select max(createdt) from  apdvendApsInfoi where refno=@refno";
                    lValue=sqlCmd.ExecuteScalar();
                    if (lValue != null && lValue.ToString().TrimStart().TrimEnd() != "")
                    {
                        l_lastdt = Convert.ToDateTime(lValue);
                        if (l_lastdt.AddMinutes(lTimes) > System.DateTime.Now)
                            lIsNew = true;
                    }
                    if (!lIsNew)
                    {
                    // For selectmode "0" the passed dates are written to the header before the
                    // rebuild. Null dates are stored as empty strings.
                    if (selectmode == "0")
                    {
                        sqlCmd.CommandText="update apdvendApsInfoh set fromdate=@fromdate,todate=@todate  where refno=@refno";
                        sqlCmd.Parameters.AddWithValue("@fromdate", fromdate ?? "");
                        sqlCmd.Parameters.AddWithValue("@todate", todate ?? "");
                        sqlCmd.ExecuteNonQuery();
                    }
                    // The stored procedure receives every parameter the command holds at that
                    // point: @refno, plus @fromdate and @todate when selectmode is "0".
                    // CommandType is set back to Text afterwards because the later statements
                    // reuse this command. A null isoutdata throws here, which ends in the catch.
                    if (isoutdata.ToLower().Trim() != "true")
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.CommandText = "apdvendApsInfo_sp";
                        sqlCmd.ExecuteNonQuery();
                        sqlCmd.CommandType = CommandType.Text;
                    }
                    else
                    {
                    // Returning from inside the lock still releases it, and the rollback undoes
                    // the date update made just above.
                    if (lDs1.Tables[0].Rows.Count > 0 && lDs1.Tables[0].Rows[0]["hostno"].ToString() == "")
                    {
                        SqlHelper.SqlRollback(sqlCmd);
                        return "error:請先選擇共享目錄!";
                    }

                    if (lDs1.Tables[0].Rows.Count > 0 && lDs1.Tables[0].Rows[0]["docno"].ToString() == "")
                    {
                        SqlHelper.SqlRollback(sqlCmd);
                        return "error:請先選擇數據文檔!";
                    }

                    if (lDs1.Tables[0].Rows.Count > 0)
                    {
                        #region 獲取共享目錄
                        // Looks up the host name and directory description that make up the share
                        // path.
                        sqlCmd.CommandText = "select hostname,directorydesc from aimdirsharedh where directoryno=@hostno";
                        sqlCmd.Parameters.AddWithValue("@hostno", lDs1.Tables[0].Rows[0]["hostno"].ToString());
                        sqlCmd.CommandType = CommandType.Text;
                        adapter = new SqlDataAdapter(sqlCmd);
                        DataSet lDs2 = new DataSet();
                        adapter.Fill(lDs2);
                        if(lDs2.Tables[0].Rows.Count==0)
                        {
                            SqlHelper.SqlRollback(sqlCmd);
                            return "error:共享目錄信息不存在!";
                        }
                        #endregion
                       
                        #region 獲取數據文檔
                        // Only rows whose style is "0" are read further down. The order by only
                        // decides the order in which those files are loaded.
                        sqlCmd.CommandText = "select b.style,b.filename,b.workbook from aimdatadocseth a inner join aimdatadocseti b on a.docno=b.docno where a.docno=@docno order by b.style";
                        sqlCmd.Parameters.AddWithValue("@docno", lDs1.Tables[0].Rows[0]["docno"].ToString());
                        sqlCmd.CommandType = CommandType.Text;
                        adapter = new SqlDataAdapter(sqlCmd);
                        DataSet lDs3 = new DataSet();
                        adapter.Fill(lDs3);
                        if (lDs3.Tables[0].Rows.Count == 0)
                        {
                            SqlHelper.SqlRollback(sqlCmd);
                            return "error:數據文檔信息不存在";
                        }
                        #endregion

                        #region 刪除明細信息
                        // The old details are removed before reloading. Because this runs in the
                        // same transaction, a failure while reading any file rolls back and brings
                        // them back.
                        sqlCmd.CommandText = "delete apdvendApsInfoi where refno=@refno";
                        sqlCmd.ExecuteNonQuery();
                        #endregion

                        #region 讀取數據文檔
                        // Builds a path of the form \\hostname/directorydesc, to which each file
                        // name is then joined.
                        string lDirectory = @"\\" + lDs2.Tables[0].Rows[0][0].ToString() + @"/" + lDs2.Tables[0].Rows[0][1].ToString();
                        string lFileFullName = string.Empty;
                        for (int i = 0; i < lDs3.Tables[0].Rows.Count;i++)
                        {
                            if (lDs3.Tables[0].Rows[i][0].ToString() == "0")
                            {
                                lFileFullName = Path.Combine(lDirectory, lDs3.Tables[0].Rows[i][1].ToString());
                                // ExcelHelper.Query gets the full file path and the row's workbook
                                // value, and returns a table whose column names must match those
                                // read below. A missing column throws and rolls back the whole
                                // rebuild.
                                DataTable dt = ExcelHelper.Query(lFileFullName,lDs3.Tables[0].Rows[i][2].ToString());
                                for (int j = 0; j < dt.Rows.Count; j++)
                                {
                                    sqlCmd.CommandText = "insert into apdvendApsInfoi(refno,vendno,dodt,apsqty,sendqty,backqty,sendrate,badrate,vendname,sumapsqty,sumsendqty,sumbackqty,sumsendrate,sumbadrate,aveapsqty,avesendqty,avebackqty,avesendrate,avebadrate,badamount,sumbadamount,avebadamount) values ("
                                    + "@refno,"
                                    + "@vendno,'"
                                    + Convert.ToDateTime(dt.Rows[j]["dodt"]).ToString("yyyy-MM-dd") + @"',"
                                    + TypeCheck.ToDouble(dt.Rows[j]["apsqty"]) + ","
                                    + TypeCheck.ToDouble(dt.Rows[j]["sendqty"]) + ","
                                    + TypeCheck.ToDouble(dt.Rows[j]["backqty"]) + ","
                                    + TypeCheck.ToDouble(dt.Rows[j]["sendrate"]) + ","
                                    + TypeCheck.ToDouble(dt.Rows[j]["badrate"]) + ","
                                    + "@vendname,"
                                    + TypeCheck.ToDouble(dt.Rows[j]["sumapsqty"]) + ","
                                    + TypeCheck.ToDouble(dt.Rows[j]["sumsendqty"]) + ","
                                    + TypeCheck.ToDouble(dt.Rows[j]["sumbackqty"]) + ","
                                    + TypeCheck.ToDouble(dt.Rows[j]["sumsendrate"]) + ","
                                    + TypeCheck.ToDouble(dt.Rows[j]["sumbadrate"]) + ","
                                    + TypeCheck.ToDouble(dt.Rows[j]["aveapsqty"]) + ","
                                    + TypeCheck.ToDouble(dt.Rows[j]["avesendqty"]) + ","
                                    + TypeCheck.ToDouble(dt.Rows[j]["avebackqty"]) + ","
                                    + TypeCheck.ToDouble(dt.Rows[j]["avesendrate"]) + ","
                                    + TypeCheck.ToDouble(dt.Rows[j]["avebadrate"]) + ","
                                    + TypeCheck.ToDouble(dt.Rows[j]["badamount"]) + ","
                                    + TypeCheck.ToDouble(dt.Rows[j]["sumbadamount"]) + ","
                                    + TypeCheck.ToDouble(dt.Rows[j]["avebadamount"]) +")"; 
                                    sqlCmd.Parameters.AddWithValue("@vendno", dt.Rows[j]["vendno"].ToString().ToUpper());
                                    sqlCmd.Parameters.AddWithValue("@vendname", dt.Rows[j]["vendname"].ToString());
                                   
                                    sqlCmd.ExecuteNonQuery();
                                    // Removing the two per-row parameters lets the next row add
                                    // them again; otherwise the command would hold the same names
                                    // twice.
                                    sqlCmd.Parameters.RemoveAt("@vendno");
                                    sqlCmd.Parameters.RemoveAt("@vendname");
                                }

                                
                            }
                        }
                        #endregion
                    }
                    }
                    }
                  
                } 
                }
                
                // This runs whether or not a rebuild happened, so fresh data is served from the
                // stored rows.
                sqlCmd.CommandText = "select * from apdvendApsInfoi where refno=@refno";
                sqlCmd.CommandType = CommandType.Text;
                adapter = new SqlDataAdapter(sqlCmd);
                lDs = new DataSet();
                adapter.Fill(lDs);

                // Keeps every detail row as a z:row element. It is searched by vendno and dodt
                // during the pivot.
                lxmldoc1 = ConvertXml.NodesToAttributes(lDs);

                // When there are no detail rows, lxmldoc stays an empty document and the method
                // returns an empty string.
                if (lDs != null && lDs.Tables[0].Rows.Count > 0)
                {
                    // Gives one row per distinct vendno in sorted order. Each of these rows
                    // becomes one output element.
                    DataTable dt = SelectDistinct(lDs, "vendno");
                    DataSet ds = new DataSet();
                    ds.Tables.Add(dt);
                    // The table added to the new DataSet without a name is named "Table1", which
                    // is the element name the local NodesToAttributes looks for.
                    lxmldoc = NodesToAttributes(ds);
                    int iCount = 1;
                    list = lxmldoc.SelectNodes(@"//z:row", ConvertXml.getNamespaceManager_rsz(lxmldoc.NameTable));
                    for (int i = 0; i < list.Count; i++)
                    {
                        l_ele = (XmlElement)list[i];
                        // The vendor name and the sum and average fields are copied from the first
                        // detail row of that vendor in document order. Each day's own figures are
                        // looked up separately below.
                        lnode = lxmldoc1.SelectSingleNode("//rs:data/z:row[@vendno='" + l_ele.GetAttribute("vendno") + "']", ConvertXml.getNamespaceManager_rsz(lxmldoc1.NameTable));
                        l_ele1 = (XmlElement)lnode;
                        l_ele.SetAttribute("vendname", l_ele1.GetAttribute("vendname"));
                        l_ele.SetAttribute("sumapsqty", l_ele1.GetAttribute("sumapsqty"));
                        l_ele.SetAttribute("sumsendqty", l_ele1.GetAttribute("sumsendqty"));
                        l_ele.SetAttribute("sumbackqty", l_ele1.GetAttribute("sumbackqty"));
                        l_ele.SetAttribute("sumsendrate", l_ele1.GetAttribute("sumsendrate"));
                        l_ele.SetAttribute("sumbadrate", l_ele1.GetAttribute("sumbadrate"));
                        l_ele.SetAttribute("sumbadamount", l_ele1.GetAttribute("sumbadamount"));
                        l_ele.SetAttribute("aveapsqty", l_ele1.GetAttribute("aveapsqty"));
                        l_ele.SetAttribute("avesendqty", l_ele1.GetAttribute("avesendqty"));
                        l_ele.SetAttribute("avebackqty", l_ele1.GetAttribute("avebackqty"));
                        l_ele.SetAttribute("avesendrate", l_ele1.GetAttribute("avesendrate"));
                        l_ele.SetAttribute("avebadrate", l_ele1.GetAttribute("avebadrate"));
                        l_ele.SetAttribute("avebadamount", l_ele1.GetAttribute("avebadamount"));
                        //生成的日期
                        DateTime lNewdodt; 
                        // For selectmode "0" the columns start on the first day of todate's month,
                        // so a todate on the 17th gives 17 days. Otherwise they run from fromdate
                        // to todate, both days included.
                        if (selectmode == "0")
                        {
                            lNewdodt = (Convert.ToDateTime(Convert.ToDateTime(todate).ToString("yyyy") + "-" + Convert.ToDateTime(todate).ToString("MM") + "-01"));
                        }
                        else
                        {
                            lNewdodt = Convert.ToDateTime(fromdate);

                        }
                        DateTime ldt2 = Convert.ToDateTime(todate);
                       
                        iCount = 1;      
                        // Each day adds one numbered set of attributes starting at 1. For 17 days
                        // the sets run from dodt_1 to dodt_17, and iCount ends at 18.
                        while (lNewdodt <= ldt2)
                        {
                            //判斷是否存在
                           lnode = lxmldoc1.SelectSingleNode("//rs:data/z:row[@vendno='" + l_ele.GetAttribute("vendno") + "' and @dodt='" + lNewdodt.ToString("yyyy-MM-dd") + "']",
                                                               ConvertXml.getNamespaceManager_rsz(lxmldoc1.NameTable));
                            l_ele1 = (XmlElement)lnode;
                            // The match compares the dodt attribute as text with a yyyy-MM-dd
                            // string, so a day only counts as present when the converted attribute
                            // has exactly that form.
                            if (lnode != null)
                            {
                                l_ele.SetAttribute("dodt_" + iCount.ToString(), Convert.ToDateTime(l_ele1.GetAttribute("dodt")).ToString("yyyy-MM-dd"));
                                l_ele.SetAttribute("apsqty_" + iCount.ToString(), l_ele1.GetAttribute("apsqty"));
                                l_ele.SetAttribute("sendqty_" + iCount.ToString(), l_ele1.GetAttribute("sendqty"));
                                l_ele.SetAttribute("sendrate_" + iCount.ToString(), l_ele1.GetAttribute("sendrate"));
                                l_ele.SetAttribute("backqty_" + iCount.ToString(), l_ele1.GetAttribute("backqty"));
                                l_ele.SetAttribute("badrate_" + iCount.ToString(), l_ele1.GetAttribute("badrate"));
                                l_ele.SetAttribute("badamount_" + iCount.ToString(), l_ele1.GetAttribute("badamount"));
                                l_ele.SetAttribute("isshow_" + iCount.ToString(), "1");
                            }
                            else
                            {
                                // Days without a detail row are filled with zeros. That way every
                                // vendor carries the same numbered columns for the whole range.
                                l_ele.SetAttribute("dodt_" + iCount.ToString(), lNewdodt.ToString("yyyy-MM-dd"));
                                l_ele.SetAttribute("apsqty_" + iCount.ToString(), "0");
                                l_ele.SetAttribute("sendqty_" + iCount.ToString(), "0");
                                l_ele.SetAttribute("sendrate_" + iCount.ToString(), "0");
                                l_ele.SetAttribute("backqty_" + iCount.ToString(), "0");
                                l_ele.SetAttribute("badrate_" + iCount.ToString(), "0");
                                l_ele.SetAttribute("badamount_" + iCount.ToString(), "0");
                                l_ele.SetAttribute("isshow_" + iCount.ToString(), "1");
                            }
                            lNewdodt = lNewdodt.AddDays(1);
                            iCount = iCount + 1;
                        }
                    } 
                    // Marks the leading days hidden so that only the last showdays days stay
                    // visible. For example, iCount 18 (17 days) with showdays 7 gives iCount1 11,
                    // so days 1 to 10 get isshow 0 and days 11 to 17 stay shown.
                    if (selectmode == "0")
                    {
                        sqlCmd.CommandText = "select showdays from apdvendApsInfoh where refno=@refno";
                        object lShowdays = 0;
                        // The query runs once to test for a value and again to read it. When no
                        // header row exists, lShowdays stays the boxed 0.
                        if(sqlCmd.ExecuteScalar() != null)
                        {
                          lShowdays=  sqlCmd.ExecuteScalar();
                        }
                             
                        //需要隱藏的天數
                        int iCount1=0;
                        // The cast unboxes the scalar, so it needs the column's value to come back
                        // as an int.
                        if (iCount > (int)lShowdays)
                        {
                            for (int i = 0; i < list.Count; i++)
                            {
                                l_ele = (XmlElement)list[i];
                                // iCount is left over from the last vendor's loop. Every vendor
                                // walks the same date range, so the value fits all of them.
                                iCount1 = iCount - (int)lShowdays;
                                for (int j = 1; j < iCount1; j++)
                                {
                                    l_ele.SetAttribute("isshow_" + j.ToString(), "0");
                                }
                            }
                        }
                    }
                   
                }             
                // The commit covers the header date update and the rebuilt details, as well as the
                // reads.
                SqlHelper.SqlCommit(sqlCmd);

                lReturn = lxmldoc.InnerXml;
            }
            catch (Exception e)
            {
                // Undoes any partial rebuild and prefixes the message with "error:", which callers
                // can test for.
                SqlHelper.SqlRollback(sqlCmd);
                lReturn = "error:" + e.Message;
            }
            return lReturn;
        }
           /// <summary>
           /// Treats two DBNull values as equal and DBNull against any value as unequal; otherwise
           /// it uses the value's own Equals.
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
           /// Returns a one-column table holding each distinct value of fieldName in ascending
           /// order. Select("", fieldName) sorts the rows, so equal values sit next to each other
           /// and only the first of each run is kept. For example, B, A, B sorts to A, B, B and
           /// yields A, B. LastValue starts null, so the first row is always taken.
           /// </summary>
           private static DataTable SelectDistinct(DataSet ds, string fieldName)
           {
               DataTable lDt = new DataTable();

               lDt.Columns.Add(fieldName, ds.Tables[0].Columns[fieldName].DataType);

               object LastValue = null;

               foreach (DataRow dr in ds.Tables[0].Select("", fieldName))
               {
                   if (LastValue == null || !(ColumnEqual(LastValue, dr[fieldName])))
                   {
                       LastValue = dr[fieldName];
                       lDt.Rows.Add(new object[] { LastValue });
                   }
               }

               return lDt;
           }
           private static XmlDocument NodesToAttributes(DataSet ds)
           {
               // XmlDataDocument gives the DataSet an XML view in which each row is an element
               // named after its table, with one child element per column.
               return NodesToAttributes(new XmlDataDocument(ds));
           }
           /// <summary>
           /// Flattens each Table1 element into a z:row in the rowset namespace, with one attribute
           /// per child element carrying its text. All rows go under a single rs:data element that
           /// is appended to the document element of the ConvertXml.initData template.
           /// </summary>
           private static XmlDocument NodesToAttributes(XmlDocument xmldoc)
           {
               XmlNode lrow;
               XmlNode ls;
               IEnumerator ienum;
               IEnumerator ienumld;
               XmlElement myelement;
               XmlElement myelement1=null;

               XmlDocument xmldata = new XmlDocument();
               // The template must load with a document element, because rs:data is appended to it
               // at the end.
               xmldata.Load(new System.IO.StringReader(renrato.Components.common.ConvertXml.initData));

               XmlNodeList nodelist = xmldoc.SelectNodes("//Table1");
               ienum = nodelist.GetEnumerator();
               myelement = xmldata.CreateElement("rs", "data", "urn:schemas-microsoft-com:rowset"); 
               while (ienum.MoveNext())
               {
                   lrow = (XmlNode)ienum.Current;
                   ienumld = lrow.GetEnumerator();
                   myelement1 = xmldata.CreateElement("z", "row", "#RowsetSchema"); 
                   while (ienumld.MoveNext())
                   {
                       ls = (XmlNode)ienumld.Current;
                       // Child elements with the same name would land on one attribute, with the
                       // last one winning.
                       myelement1.SetAttribute(ls.Name,ls.InnerText);
                   }
                   myelement.AppendChild(myelement1);
               }
               xmldata.DocumentElement.AppendChild(myelement);
               xmldoc = null;
               return xmldata;
           }
        /// <summary>
        /// Shared by every GetRpt call in this process and guards the check-and-rebuild of the
        /// detail rows.
        /// </summary>
        private static Object islock = new Object();

        /// <summary>
        /// Returns the user list for refno as XML, or "error" on any failure. The first query holds
        /// at most one row, which shows whether the setting has users. The second query lists those
        /// users with their names. ConvertXml.AddChildNodes joins the two result sets into one
        /// document.
        /// </summary>
        public static string GetUser(string refno, string DBStr)
        {
            XmlDocument lDomlv = new XmlDocument();
            try
            {

                string sqlstr;
                sqlstr = "select top 1 refno from apdvendApsInfouser where refno=@refno";
                DataSet lDshlp = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, sqlstr, new SqlParameter("@refno", refno ?? ""));

                // The left join keeps a user row even when the user number has no match in
                // asyuser, in which case username comes back null.
                sqlstr = @"select a.*,b.lname as username from apdvendApsInfouser a left outer join asyuser b 
                on a.userno=b.userno  where refno=@refno";//被選中的記錄
                DataSet lDs = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, sqlstr, new SqlParameter("@refno", refno ?? ""));

                lDomlv = ConvertXml.AddChildNodes(lDshlp, lDs);
                lDshlp.Dispose();
                lDs.Dispose();
                return lDomlv.InnerXml;
            }
            catch
            {
                return "error";
            }

        }

        /// <summary>
        /// Replaces the whole user list for the refno on the first z:row. It deletes every existing
        /// row, then inserts one row per nested z:row unless editmode is "3", in which case the
        /// list is left empty. It returns "ok:" plus the refno, or "10" after a rollback.
        /// </summary>
        public static string SaveUser(XmlDocument lDom, string DBStr)
        {

            XmlElement l_ele;
            string refno = "";
            SqlCommand sqlCmd = SqlHelper.GetTranCommand1(DBStr);
            try
            {
                sqlCmd.CommandType = CommandType.Text;

                XmlNamespaceManager nsmgr = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                l_ele = (XmlElement)lDom.SelectSingleNode("//z:row", nsmgr);
                refno = l_ele.GetAttribute("refno");
                sqlCmd.CommandText = "delete apdvendApsInfouser where refno=@refno";
                // This @refno is cleared inside the loop, so each insert adds it again together
                // with its own values.
                sqlCmd.Parameters.AddWithValue("@refno", refno);
                sqlCmd.ExecuteNonQuery();
                XmlNodeList nodelist = lDom.SelectNodes("//z:row/z:row", nsmgr);
                if (l_ele.GetAttribute("editmode") != "3")
                {
                    for (int k = 0; k < nodelist.Count; k++)
                    {
                        l_ele = (XmlElement)nodelist[k];

                        sqlCmd.CommandText = @"insert apdvendApsInfouser(refno,sortno,userno,display,lasteditby)values(@refno,@sortno,@userno,@display,@lasteditby)";
                        sqlCmd.Parameters.Clear();
                        sqlCmd.Parameters.AddWithValue("@refno", refno);
                        // The row's tmpid attribute is stored as the sort number, which keeps the
                        // order in which the rows were posted.
                        sqlCmd.Parameters.AddWithValue("@sortno", l_ele.GetAttribute("tmpid"));
                        sqlCmd.Parameters.AddWithValue("@userno", l_ele.GetAttribute("userno"));
                        sqlCmd.Parameters.AddWithValue("@display", TypeCheck.ToDouble(l_ele.GetAttribute("display")));
                        sqlCmd.Parameters.AddWithValue("@lasteditby", l_ele.GetAttribute("lasteditby"));
                        sqlCmd.ExecuteNonQuery();
                    }
                }
                SqlHelper.SqlCommit(sqlCmd);
                return "ok:" + refno;
            }
            catch (Exception ex)
            {
                SqlHelper.SqlRollback(sqlCmd);
                string err = ex.Message;
                return "10";
            }
        }

        /// <summary>
        /// Returns "one" when the user may see the setting, "none" when they may not, and "error"
        /// when the check fails. A user number of supervisor, matched after trimming and ignoring
        /// case, is let through before any query runs. Otherwise a user row with display 1 is
        /// required.
        /// </summary>
        public static string CheckUser(string refno, string userno, string DBStr)
        {
            SqlCommand sqlCmd1 = SqlHelper.GetCommand1(DBStr);
            try
            {
                if (userno.Trim().ToLower() == "supervisor")
                {
                    return "one";
                }

                sqlCmd1.CommandText = "select * from apdvendApsInfouser where refno=@refno" +
                    " and userno=@userno and display=1";
                sqlCmd1.Parameters.AddWithValue("@refno", refno ?? "");
                sqlCmd1.Parameters.AddWithValue("@userno", userno);

                // ExecuteScalar returns null only when no row matches, so any matching row counts
                // as access.
                if (sqlCmd1.ExecuteScalar() == null)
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
                // Runs on every path, including the early supervisor return and the error path.
                SqlHelper.EndCommand(sqlCmd1);
            }


        }

        /// <summary>
        /// Encrypts the UTF-8 bytes of strText with DES in the provider's default mode and returns
        /// Base64 text. The key comes from the VAimvendapsInfo.DesKey app setting. On failure the
        /// exception message is returned in place of ciphertext.
        /// </summary>
        public static string DesEncrypt(string strText)
        {
            string encryptKey = ConfigurationManager.AppSettings["VAimvendapsInfo.DesKey"];
            byte[] rgbIV = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            try
            {
                // PadLeft adds leading spaces up to eight characters, so "abc" becomes five spaces
                // followed by abc. DES accepts only an 8-byte key, so a longer setting, or one
                // with multi-byte characters, makes CreateEncryptor throw.
                byte[] key = System.Text.Encoding.UTF8.GetBytes(encryptKey.PadLeft(8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = Encoding.UTF8.GetBytes(strText);
                MemoryStream mStream = new MemoryStream();
                // Writing through a CryptoStream in Write mode sends the ciphertext into mStream.
                // FlushFinalBlock adds the padding of the last block, and without it the output
                // would be cut short.
                CryptoStream cStream = new CryptoStream(mStream, des.CreateEncryptor(key, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }


        /// <summary>
        /// Reverses DesEncrypt. It must derive the key from the same setting with the same padding
        /// and use the same IV, or decryption fails or returns other text. Input that is not
        /// Base64, or that was encrypted with another key, ends in the catch and returns the
        /// exception message.
        /// </summary>
        public static string DesDecrypt(string strText)
        {
            try
            {
                string encryptKey = ConfigurationManager.AppSettings["VAimvendapsInfo.DesKey"];
                byte[] rgbIV = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                byte[] inputByteArray = new byte[strText.Length];
                byte[] key = Encoding.UTF8.GetBytes(encryptKey.PadLeft(8));

                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                // Replaces the array allocated above with the decoded ciphertext bytes.
                inputByteArray = Convert.FromBase64String(strText);
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, des.CreateDecryptor(key, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                // Only text produced by DesEncrypt decodes back here, because the plaintext was
                // encoded as UTF-8.
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
    }              
}
