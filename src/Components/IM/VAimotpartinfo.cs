/*
 * Keeps a header row in aimotpartinfoh keyed by refno, the detail rows in aimotpartinfoi built
 * from it, and a per-refno user list in aimotpartinfouser, and passes results back as strings
 * instead of throwing. Readers return XML made by ConvertXml. Writers take an XML row document,
 * run all their statements on one transactional command, and either commit and return "ok:" plus
 * the refno or roll back and return error text. GetRpt moves the header's date window, rebuilds
 * the detail rows when they are older than the header's times minutes, and then returns them
 * sorted. The two DES helpers stand apart and share only a configured key and an IV literal.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.IO;
using System.Data.Sql;
using System.Data.OleDb;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;
using System.Text;
using System.Security.Cryptography;
namespace renrato.Components.IM
{
    /// <summary>
    /// Every member is static and no instance state exists, so the empty constructor has nothing to
    /// set up.
    /// </summary>
    public class VAimotpartinfo
    {
        /// <summary>
        /// Static lock shared by all GetRpt calls in this process, so only one thread at a time can
        /// rebuild detail rows. It does not coordinate separate processes or servers.
        /// </summary>
        private static object islock = new object();
        #region Group Function No
        /// <summary>
        /// Used only by SaveItem's delete branch, so that only aimviewuserinfo rows tagged with
        /// this function number are removed for the refno.
        /// </summary>
        protected const string Funcno = "IM_MANAGE_OTPARTINFO";
        #endregion 
        public VAimotpartinfo()
        {
        }
        //读取
        public static string Getitem(string refno, string dbstr)
        {
            // Returns the header row or rows for refno as XML. A null refno is bound as an empty
            // string. On any exception the bare exception message comes back with no "error:"
            // prefix, in the same string slot as the XML.
            try
            {
               
                DataSet lds =  SqlHelper.ExecuteDataset(dbstr, 
                    CommandType.Text,  
                    @"select * from aimotpartinfoh where refno=@refno",
                    new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });
                return ConvertXml.NodesToAttributes2(lds);
        
            }
            catch (Exception ex)
            {
                return ex.Message; ;
            }
        }
        //存储
        public static string SaveItem(XmlDocument xmldoc, string dbstr)
        {
            // Reads the first z:row under //xml/rs:data and binds every column before the switch,
            // because the insert, update and delete branches all draw on the same parameter set.
            // The value of editmode picks the branch: "1" inserts, "2" updates, "3" deletes. Any
            // other value runs no statement, yet still commits and returns "ok:" with the refno.
            string mysql = "";
            string fduedt, tduedt,refno;
            // The command carries an open transaction, so each exit must end in SqlCommit or
            // SqlRollback on it.
            SqlCommand ltc = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                System.Xml.XmlNamespaceManager myManager = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
                // If no row matches the XPath, itemrow is null and the next GetAttribute throws.
                // The catch then rolls back and returns the exception message.
                XmlElement itemrow = (XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row", myManager);
                // Date attributes longer than ten characters are cut to their first ten, so a
                // value shaped "yyyy-MM-ddThh:mm:ss" is stored as "yyyy-MM-dd". A missing
                // attribute reads as "" and passes through as it is.
                if (itemrow.GetAttribute("fduedt").Length > 10)
                {
                    fduedt = itemrow.GetAttribute("fduedt").Substring(0, 10);
                }
                else
                {
                    fduedt = itemrow.GetAttribute("fduedt");
                }
                if (itemrow.GetAttribute("tduedt").Length > 10)
                {
                    tduedt = itemrow.GetAttribute("tduedt").Substring(0, 10);
                }
                else
                {
                    tduedt = itemrow.GetAttribute("tduedt");
                }
                refno = itemrow.GetAttribute("refno");
                ltc.Parameters.AddWithValue("@refno", refno);
                ltc.Parameters.AddWithValue("@fcustno", itemrow.GetAttribute("fcustno"));
                ltc.Parameters.AddWithValue("@tcustno", itemrow.GetAttribute("tcustno"));
                ltc.Parameters.AddWithValue("@fduedt", fduedt);
                ltc.Parameters.AddWithValue("@tduedt", tduedt);
                ltc.Parameters.AddWithValue("@fpartno", itemrow.GetAttribute("fpartno"));
                ltc.Parameters.AddWithValue("@tpartno", itemrow.GetAttribute("tpartno"));
                ltc.Parameters.AddWithValue("@fbatno", itemrow.GetAttribute("fbatno"));
                ltc.Parameters.AddWithValue("@tbatno", itemrow.GetAttribute("tbatno"));
                ltc.Parameters.AddWithValue("@remark", itemrow.GetAttribute("remark"));
                ltc.Parameters.AddWithValue("@createby", itemrow.GetAttribute("createby"));
                ltc.Parameters.AddWithValue("@lasteditby", itemrow.GetAttribute("lasteditby"));
                ltc.Parameters.AddWithValue("@times", TypeCheck.ToDouble(itemrow.GetAttribute("times")));
                ltc.Parameters.AddWithValue("@pagetime", TypeCheck.ToDouble(itemrow.GetAttribute("pagetime")));
                ltc.Parameters.AddWithValue("@days", TypeCheck.ToDouble(itemrow.GetAttribute("days")));
                ltc.Parameters.AddWithValue("@histday", TypeCheck.ToDouble(itemrow.GetAttribute("histday")));
                ltc.Parameters.AddWithValue("@sortby", itemrow.GetAttribute("sortby"));
                ltc.Parameters.AddWithValue("@isoutdata", itemrow.GetAttribute("isoutdata"));
                ltc.Parameters.AddWithValue("@hostno", itemrow.GetAttribute("hostno"));
                ltc.Parameters.AddWithValue("@docno", itemrow.GetAttribute("docno"));
                ltc.Parameters.AddWithValue("@isbom", itemrow.GetAttribute("isbom"));
                ltc.Parameters.AddWithValue("@isord", itemrow.GetAttribute("isord"));
                ltc.Parameters.AddWithValue("@isgreen", itemrow.GetAttribute("isgreen"));
                ltc.Parameters.AddWithValue("@isblue", itemrow.GetAttribute("isblue"));
                ltc.Parameters.AddWithValue("@isyellow", itemrow.GetAttribute("isyellow"));
                ltc.Parameters.AddWithValue("@isred", itemrow.GetAttribute("isred"));
                ltc.Parameters.AddWithValue("@picno", TypeCheck.ToDouble(itemrow.GetAttribute("picno")));
                ltc.Parameters.AddWithValue("@cwidth", TypeCheck.ToDouble(itemrow.GetAttribute("cwidth")));
                ltc.Parameters.AddWithValue("@pagesize", TypeCheck.ToDouble(itemrow.GetAttribute("pagesize")));
                switch (itemrow.GetAttribute("editmode"))
                {
                    // The insert writes all 29 header columns, including createby. Refno must not
                    // already exist if the table keys on it, or the failure rolls back.
                    case "1"://insert
                        mysql = @"insert into aimotpartinfoh(refno,fcustno,tcustno,fduedt,tduedt,fpartno,tpartno,fbatno,tbatno,
                                remark,createby,lasteditby,times,pagetime,days,histday,sortby,isoutdata,hostno,docno,isbom,isord,isgreen,isblue,isyellow,isred,picno,cwidth,pagesize) 
										values(@refno,@fcustno,@tcustno,@fduedt,
                                        @tduedt,@fpartno,@tpartno,@fbatno,@tbatno,
                                        @remark,@createby,@lasteditby,@times,@pagetime,
                                        @days,@histday,@sortby,@isoutdata,@hostno,
@docno,@isbom,@isord,@isgreen,@isblue,@isyellow,@isred,
@picno,@cwidth,@pagesize)";
                        ltc.CommandText = mysql;
                        ltc.ExecuteNonQuery();
                        break;
                    // The update leaves refno and createby as they are and stamps lasteditdt with
                    // the server clock. It also resets the createdt of the detail rows, covered at
                    // 126.
                    case "2"://modify
                        mysql = @"update aimotpartinfoh set fcustno=@fcustno,tcustno=@tcustno,
                                        fduedt=@fduedt,tduedt=@tduedt,fpartno=@fpartno,tpartno=@tpartno,
                                        remark=@remark,lasteditby=@lasteditby,
                                        times=@times,pagetime=@pagetime,days=@days,
histday=@histday,sortby = @sortby,
isoutdata=@isoutdata,hostno=@hostno,docno=@docno,
fbatno=@fbatno,tbatno=@tbatno,isbom=@isbom,isord=@isord,
isgreen=@isgreen,isblue=@isblue,isyellow=@isyellow,isred=@isred,
picno=@picno,cwidth=@cwidth,pagesize=@pagesize,lasteditdt=getdate() 
                                        where refno=@refno";
                        ltc.CommandText = mysql;
                        ltc.ExecuteNonQuery();
                        // Setting createdt to a fixed early date makes GetRpt's freshness test
                        // fail on the next call, so changed header settings force the detail rows
                        // to be rebuilt.
                        ltc.CommandText = "update aimotpartinfoi set createdt='1900-01-01' where refno=@refno";
                        ltc.ExecuteNonQuery();
                        break;
                    case "3"://delete
                        // Delete removes the header, its detail rows and its aimviewuserinfo
                        // entries in one transaction. The aimotpartinfouser rows are not touched
                        // here; SaveUser handles them.
                        ltc.CommandText = "delete aimotpartinfoh where refno=@refno";
                        ltc.ExecuteNonQuery();
                        ltc.CommandText = "delete aimotpartinfoi where refno=@refno";
                        ltc.ExecuteNonQuery();
                        ltc.CommandText = "delete aimviewuserinfo where refno=@refno and funcno='" + Funcno + "'";
                        ltc.ExecuteNonQuery();
                        break;
                }
                SqlHelper.SqlCommit(ltc);
                return "ok:" + refno;
            }
            catch (Exception ex)
            {
                // Rolling back undoes every statement already run in this call. For example, if
                // the second delete fails, the header row is restored.
                SqlHelper.SqlRollback(ltc);
                return ex.Message;
            }

        }
        //获取出货信息
        public static string GetRpt(string refno,string sortby, string dbstr)
        {
            // Everything runs on one transactional command. The method loads the header settings,
            // rewrites the date window relative to now, checks freshness, rebuilds under the lock
            // if needed, then selects the sorted detail rows and commits. It returns XML on
            // success and text prefixed "error:" on failure.
            SqlDataAdapter ltda = null;
            string sqlorder = "";
            double times = 0;
            DateTime ld;
            object obj = null;
            SqlCommand lcm = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                // @refno stays bound for every statement in the method, including both
                // aimotpartinfo_sp calls. @hostno and @docno are added and removed around their
                // single queries, so the stored procedure calls receive @refno alone.
                lcm.Parameters.AddWithValue("@refno", refno ?? "");
                lcm.CommandText = "select isoutdata,times,days,histday from aimotpartinfoh where refno=@refno";
                lcm.CommandType = CommandType.Text;
                ltda = new SqlDataAdapter(lcm);
                DataSet ltda_ds = new DataSet();
                ltda.Fill(ltda_ds);
                // Rows[0] throws when refno has no header row, which lands in the catch. The
                // window runs from today minus histday to today plus days. For example, histday 30
                // and days 7 give fduedt 30 days back and tduedt 7 days ahead, both as yyyy-MM-dd.
                int frday = Convert.ToInt32(ltda_ds.Tables[0].Rows[0]["histday"]);//查询开始日期
                lcm.CommandText = "update aimotpartinfoh set fduedt='" + DateTime.Now.AddDays(-frday).ToString("yyyy-MM-dd") + "',tduedt='" + DateTime.Now.AddDays(Convert.ToInt32(ltda_ds.Tables[0].Rows[0]["days"])).ToString("yyyy-MM-dd") + "'  where refno=@refno";
                // The window is written before the freshness check, so it moves on every call,
                // even when cached rows are returned. A later rollback on an error path undoes it.
                lcm.ExecuteNonQuery();
                // times is a number of minutes. If the newest createdt plus times is still in the
                // future, the cached rows are used. For example, with createdt at 10:00 and times
                // 15, rows stay fresh until 10:15.
                times = TypeCheck.ToDouble(ltda_ds.Tables[0].Rows[0]["times"]);
                lcm.CommandText = "select max(createdt) from  aimotpartinfoi where refno=@refno";
                obj = lcm.ExecuteScalar();
                // When there are no detail rows, MAX returns DBNull, whose ToString is empty. That
                // skips the date parse and forces a rebuild.
                if (obj != null && obj.ToString().TrimStart().TrimEnd() != "")
                {
                    ld = Convert.ToDateTime(obj);
                    if (ld.AddMinutes(times) > System.DateTime.Now)
                        goto A;
                }
                // Double-checked: the check is repeated under the lock because another thread may
                // have rebuilt the rows while this one waited. The first check lets fresh calls
                // skip the lock entirely.
                lock (islock)
                {
                    obj = null;
                    times = TypeCheck.ToDouble(ltda_ds.Tables[0].Rows[0]["times"]);
                    lcm.CommandText = "select max(createdt) from  aimotpartinfoi where refno=@refno";
                    obj = lcm.ExecuteScalar();
                    if (obj != null && obj.ToString().TrimStart().TrimEnd() != "")
                    {
                        ld = Convert.ToDateTime(obj);
                        if (ld.AddMinutes(times) > System.DateTime.Now)
                            goto A;
                    }

                    // When isoutdata is false, the detail rows are produced by aimotpartinfo_sp
                    // alone. A DBNull isoutdata makes Convert.ToBoolean throw into the catch.
                    if (!Convert.ToBoolean(ltda_ds.Tables[0].Rows[0]["isoutdata"]))
                    {
                        lcm.CommandType = CommandType.StoredProcedure;
                        lcm.CommandText = "aimotpartinfo_sp";
                        lcm.ExecuteNonQuery();
                        lcm.CommandType = CommandType.Text;
                    }
                    else
                    {
                        // The isoutdata=1 condition repeats the header flag. If this returns no
                        // rows, every guarded block is skipped and control falls through to the
                        // final select without a rebuild.
                        lcm.CommandText = "select hostno,docno from aimotpartinfoh where refno=@refno and isoutdata=1";
                        lcm.CommandType = CommandType.Text;
                        ltda = new SqlDataAdapter(lcm);
                        DataSet ltda_f = new DataSet();
                        ltda.Fill(ltda_f);
                        // A blank hostno or docno rolls back, which also reverts the date window,
                        // and returns a fixed error message before any file is read.
                        if (ltda_f.Tables[0].Rows.Count > 0 && ltda_f.Tables[0].Rows[0]["hostno"].ToString() == "")
                        {
                            SqlHelper.SqlRollback(lcm);
                            return "error:請先選擇共享目錄!";
                        }
                        if (ltda_f.Tables[0].Rows.Count > 0 && ltda_f.Tables[0].Rows[0]["docno"].ToString() == "")
                        {
                            SqlHelper.SqlRollback(lcm);
                            return "error:請先選擇數據文檔!";
                        }
                        if (ltda_f.Tables[0].Rows.Count > 0)
                        {
                            // The directory row supplies the host name (column 0) and share path
                            // (column 1) used to build the network path at 242.
                            lcm.CommandText = "select hostname,directorydesc from aimdirsharedh where directoryno=@hostno";
                            lcm.CommandType = CommandType.Text;
                            lcm.Parameters.AddWithValue("@hostno", ltda_f.Tables[0].Rows[0]["hostno"]);
                            ltda = new SqlDataAdapter(lcm);
                            DataSet ltda_host = new DataSet();
                            ltda.Fill(ltda_host);
                            lcm.Parameters.RemoveAt("@hostno");
                            if (ltda_host.Tables[0].Rows.Count == 0)
                            {
                                SqlHelper.SqlRollback(lcm);
                                return "error:共享目錄信息不存在!";
                            }
                            // The document set lists one row per file, with style, file name and
                            // workbook, ordered by style. An empty set rolls back with an error.
                            lcm.CommandText = "select b.style,b.filename,b.workbook from aimdatadocseth a inner join aimdatadocseti b on a.docno=b.docno where a.docno=@docno order by b.style";
                            lcm.CommandType = CommandType.Text;
                            lcm.Parameters.AddWithValue("@docno", ltda_f.Tables[0].Rows[0]["docno"]);
                            ltda = new SqlDataAdapter(lcm);
                            DataSet ltda_doc = new DataSet();
                            ltda.Fill(ltda_doc);
                            lcm.Parameters.RemoveAt("@docno");
                            if (ltda_doc.Tables[0].Rows.Count == 0)
                            {
                                SqlHelper.SqlRollback(lcm);
                                return "error:數據文檔信息不存在";
                            }
                            // Existing detail rows are deleted before the import, so a rebuild
                            // replaces them instead of appending. Because this runs inside the
                            // transaction, a failing file read rolls back to the old rows.
                            lcm.CommandText = "delete aimotpartinfoi where refno=@refno";
                            lcm.ExecuteNonQuery();
                            // Builds "\\" + host + "/" + share. For example, host "srv" and share
                            // "data" give "\\srv/data", and Path.Combine then appends each file
                            // name to it.
                            string path = @"\\" + ltda_host.Tables[0].Rows[0][0].ToString() + @"/" + ltda_host.Tables[0].Rows[0][1].ToString();
                            string file = string.Empty;

                            DataTable dt = new DataTable();
                            for (int i = 0; i < ltda_doc.Tables[0].Rows.Count; i++)
                            {
                                // Only document rows whose style is "0" are imported; rows with
                                // any other style are skipped.
                                if (ltda_doc.Tables[0].Rows[i][0].ToString() == "0")
                                {
                                    file = Path.Combine(path, ltda_doc.Tables[0].Rows[i][1].ToString());
                                    // The sheet must expose every column named below. A missing
                                    // column makes the DataRow indexer throw ArgumentException,
                                    // and the whole rebuild rolls back.
                                    dt = ExcelHelper.Query(file, ltda_doc.Tables[0].Rows[i][2].ToString());
                                    for (int j = 0; j < dt.Rows.Count; j++)
                                    {
                                        // Each row gets its own command on lcm's connection and
                                        // transaction, so the inserts commit or roll back together
                                        // with the rest of GetRpt.
                                        SqlCommand icm = new SqlCommand("insert into aimotpartinfoi(refno,custno,custname,partno,partdesc,sizes,otnoteno,senddate,odno,batno,qty,unitdesc,flowstate,flowdate,comment,note,remark,goodqty,bafilename,odfilename,pdfilename,pdpicname) values (@refno,@custno,@custname,@partno,@partdesc,@sizes,@otnoteno,@senddate,@odno,@batno,@qty,@unitdesc,@flowstate,@flowdate,@comment,@note,@remark,@goodqty,@bafilename,@odfilename,@pdfilename,@pdpicname)", lcm.Connection, lcm.Transaction);
                                        icm.CommandType = CommandType.Text;
                                        icm.Parameters.AddWithValue("@refno", refno ?? "");
                                        icm.Parameters.AddWithValue("@custno", dt.Rows[j]["custno"].ToString());
                                        icm.Parameters.AddWithValue("@custname", dt.Rows[j]["custname"].ToString());
                                        icm.Parameters.AddWithValue("@partno", dt.Rows[j]["partno"].ToString());
                                        icm.Parameters.AddWithValue("@partdesc", dt.Rows[j]["partdesc"].ToString());
                                        icm.Parameters.AddWithValue("@sizes", dt.Rows[j]["sizes"].ToString());
                                        icm.Parameters.AddWithValue("@otnoteno", dt.Rows[j]["otnoteno"].ToString());
                                        // An empty cell stays NULL. Any other value is parsed as a
                                        // date and bound as yyyy-MM-dd text, and unparseable text
                                        // throws into the catch. flowdate at 269 follows the same
                                        // rule.
                                        icm.Parameters.AddWithValue("@senddate", dt.Rows[j]["senddate"] == DBNull.Value ? (object)DBNull.Value : Convert.ToDateTime(dt.Rows[j]["senddate"]).ToString("yyyy-MM-dd"));
                                        icm.Parameters.AddWithValue("@odno", dt.Rows[j]["odno"].ToString());
                                        icm.Parameters.AddWithValue("@batno", dt.Rows[j]["batno"].ToString());
                                        icm.Parameters.AddWithValue("@qty", TypeCheck.ToDouble(dt.Rows[j]["qty"]));
                                        icm.Parameters.AddWithValue("@unitdesc", dt.Rows[j]["unitdesc"].ToString());
                                        icm.Parameters.AddWithValue("@flowstate", dt.Rows[j]["flowstate"].ToString());
                                        icm.Parameters.AddWithValue("@flowdate", dt.Rows[j]["flowdate"] == DBNull.Value ? (object)DBNull.Value : Convert.ToDateTime(dt.Rows[j]["flowdate"]).ToString("yyyy-MM-dd"));
                                        icm.Parameters.AddWithValue("@comment", dt.Rows[j]["comment"].ToString());
                                        icm.Parameters.AddWithValue("@note", dt.Rows[j]["note"].ToString());
                                        icm.Parameters.AddWithValue("@remark", dt.Rows[j]["remark"].ToString());
                                        icm.Parameters.AddWithValue("@goodqty", TypeCheck.ToDouble(dt.Rows[j]["goodqty"]));
                                        icm.Parameters.AddWithValue("@bafilename", dt.Rows[j]["bafilename"].ToString());
                                        icm.Parameters.AddWithValue("@odfilename", dt.Rows[j]["odfilename"].ToString());
                                        icm.Parameters.AddWithValue("@pdfilename", dt.Rows[j]["pdfilename"].ToString());
                                        icm.Parameters.AddWithValue("@pdpicname", dt.Rows[j]["pdpicname"].ToString());
                                        icm.ExecuteNonQuery();
                                    }
                                }
                            }
                            // This is always true here, because an empty document set has already
                            // returned. Each flag becomes 1 only for a non-empty file name; a NULL
                            // name makes the comparison unknown, so the flag falls to 0.
                            if (ltda_doc.Tables[0].Rows.Count > 0)
                            {
                                lcm.CommandText = "update aimotpartinfoi set isbapic=case when bafilename<>'' then 1 else 0 end,isodpic=case when odfilename<>'' then 1 else 0 end,ispdfile=case when pdfilename<>'' then 1 else 0 end,ispdpic=case when pdpicname<>'' then 1 else 0 end where refno=@refno";
                                lcm.ExecuteNonQuery();
                                // After the import, the same stored procedure as the non-file
                                // branch runs, with @refno as its only parameter.
                                lcm.CommandType = CommandType.StoredProcedure;
                                lcm.CommandText = "aimotpartinfo_sp";
                                lcm.ExecuteNonQuery();
                                lcm.CommandType = CommandType.Text;
                            }
                        }
                    }
                }
            // Both the fresh-cache jumps and the completed rebuild meet here.
            A:
                switch (sortby)
                { 
                    case "0":
                        sqlorder = " order by a.batno";
                        break;
                    case "1":
                        sqlorder = " order by a.batno,a.senddate";
                        break;
                    case "2"://按客编
                        sqlorder = " order by a.partno,a.senddate";
                        break;
                    case "3":
                        sqlorder = " order by a.senddate";
                        break;
                }
                lcm.CommandText = "select a.* from aimotpartinfoi a where a.refno=@refno" + sqlorder;
                lcm.CommandType = CommandType.Text;
                ltda = new SqlDataAdapter(lcm);
                DataSet lds = new DataSet();
                ltda.Fill(lds);
                // The commit comes after the final select, so the window update and any rebuild
                // become durable together, and only when the read succeeds.
                SqlHelper.SqlCommit(lcm);
                return ConvertXml.NodesToAttributes2(lds);
            }
            catch (Exception ex)
            {
                // Rolls back everything done since the command was created, including the date
                // window and any partial import.
                SqlHelper.SqlRollback(lcm);
                return "error:" + ex.Message;
            }

        }
        /// <summary>
        /// Runs two queries with the same refno. The first returns at most one row as the head set;
        /// the second returns every user row, joined to asyuser for lname as username. The left
        /// join keeps users that have no asyuser row, with a null name. AddChildNodes merges both
        /// sets into one document. Any exception yields the plain string "error".
        /// </summary>
        public static string GetUser(string refno, string DBStr)
        {
            System.Xml.XmlDocument myDoc = new System.Xml.XmlDocument();
            try
            {
                string mysql;
                DataSet myheadSet;
                //检查审核人员
                mysql = "select top 1 refno from aimotpartinfouser where refno=@refno";
                myheadSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, mysql,
                    new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });
                mysql = "select a.*,b.lname as username from aimotpartinfouser a left outer join asyuser b on a.userno=b.userno " +
                   " where refno=@refno";
                DataSet mydataSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, mysql,
                    new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });
                myDoc = ConvertXml.AddChildNodes(myheadSet, mydataSet);
                myheadSet.Dispose();
                mydataSet.Dispose();
                return myDoc.InnerXml;
            }
            catch
            {
                return "error";
            }
        }

        /// <summary>
        /// Replaces the whole user list for a refno: all existing rows are deleted, then the nested
        /// rows are inserted. With editmode "3" only the delete runs. Any failure rolls back and
        /// returns "10".
        /// </summary>
        public static String SaveUser(System.Xml.XmlDocument lDom, string DBStr)
        {
            string lsrefno = "";
            SqlCommand cmd = SqlHelper.GetTranCommand1(DBStr);

            try
            {
                cmd.CommandType = CommandType.Text;
                System.Xml.XmlNamespaceManager myManager = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                // //z:row returns nodes in document order, so this is the outer row. Its nested
                // rows, picked up at 365, come after it.
                System.Xml.XmlElement itemrow = (XmlElement)lDom.SelectSingleNode("//z:row", myManager);
                lsrefno = itemrow.GetAttribute("refno");
                cmd.Parameters.AddWithValue("@refno", lsrefno);
                cmd.CommandText = "delete aimotpartinfouser where refno=@refno";
                cmd.ExecuteNonQuery();
                System.Xml.XmlNodeList itemrowlist = lDom.SelectNodes("//z:row/z:row", myManager);
                // This if has no braces and governs only the for loop. The delete above runs in
                // every mode.
                if (itemrow.GetAttribute("editmode") != "3")
                    for (int i = 0; i < itemrowlist.Count; i++)
                    {
                        itemrow = (XmlElement)itemrowlist[i];
                        // Clearing before each row keeps exactly one binding per parameter name.
                        // @refno has to be added back because Clear removes it too.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@refno", lsrefno);
                        cmd.Parameters.AddWithValue("@sortno", itemrow.GetAttribute("sortno"));
                        cmd.Parameters.AddWithValue("@userno", itemrow.GetAttribute("userno"));
                        cmd.Parameters.AddWithValue("@display", itemrow.GetAttribute("display"));
                        cmd.Parameters.AddWithValue("@lasteditby", itemrow.GetAttribute("lasteditby"));
                        cmd.CommandText = "insert aimotpartinfouser(refno,sortno,userno,display,lasteditby)" +
                            "values(@refno,@sortno,@userno,@display,@lasteditby)";
                        cmd.ExecuteNonQuery();

                    }

                SqlHelper.SqlCommit(cmd);
                return "ok:" + lsrefno;
            }
            catch
            {
                SqlHelper.SqlRollback(cmd);
                return "10";
            }
        }


        /// <summary>
        /// A userno of "supervisor", in any case and with surrounding spaces, returns "one" without
        /// a query. Otherwise it returns "one" when a row with display=1 exists for the refno and
        /// user, and "none" when there is none. A null userno throws at Trim and returns "error".
        /// EndCommand in finally runs on every exit, including the early "one".
        /// </summary>
        public static string CheckUser(string refno, string userno, string DBStr)
        {
            SqlCommand myCommand = SqlHelper.GetCommand1(DBStr);
            try
            {
                if (userno.Trim().ToLower() == "supervisor")
                    return "one";
                else
                {
                    myCommand.Parameters.AddWithValue("@refno", refno ?? "");
                    myCommand.Parameters.AddWithValue("@userno", userno);
                    myCommand.CommandText = "select * from aimotpartinfouser where refno=@refno and userno=@userno and display=1";
                    // ExecuteScalar gives null only when no row matches. A matching row whose
                    // first column is NULL returns DBNull, which still counts as "one".
                    if (myCommand.ExecuteScalar() == null)
                        return "none";
                    else
                        return "one";
                }
            }
            catch
            {
                return "error";
            }
            finally
            {
                SqlHelper.EndCommand(myCommand);
            }
        }

        /// <summary> 
        /// DES加密字符串 
        /// </summary> 
        /// <param name="strText">待加密的字符串</param> 
        /// <returns></returns> 
        public static string DesEncrypt(string strText)
        {
            // The key comes from the appSettings entry VAimotpartinfo.DesKey. A missing entry
            // makes PadLeft throw inside the try, so the exception message is returned.
            string encryptKey = ConfigurationManager.AppSettings["VAimotpartinfo.DesKey"];
            // The IV literal must stay byte-for-byte identical to the one in DesDecrypt, or text
            // encrypted here cannot be decrypted there.
            byte[] rgbIV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
            try
            {
                // PadLeft(8) adds leading spaces only up to eight characters; for example, a
                // 5-character setting gets three. DES needs exactly 8 key bytes, so a longer
                // setting, or characters that encode to several UTF-8 bytes, makes CreateEncryptor
                // throw, and the message is returned.
                byte[] key = System.Text.Encoding.UTF8.GetBytes(encryptKey.PadLeft(8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                //待加密的字符串 
                byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(strText);
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, des.CreateEncryptor(key, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                // DES uses 8-byte blocks with CBC mode and PKCS7 padding by default. A 5-byte
                // input becomes 8 cipher bytes and then 12 Base64 characters.
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch (Exception error)
            {
                // Failures return the exception message in place of ciphertext, with no prefix
                // marking it as an error.
                return error.Message;
            }
        }

        /// <summary> 
        /// DES解密字符串 
        /// </summary> 
        /// <param name="strText">要解密的字符串</param> 
        /// <returns></returns> 
        public static string DesDecrypt(string strText)
        {
            // Reverses DesEncrypt with the same key rule and IV. Input that is not Base64 throws
            // FormatException. Ciphertext made with another key usually fails the padding check
            // with CryptographicException. In both cases the message is returned as if it were
            // plaintext.
            try
            {
                string decryptKey = ConfigurationManager.AppSettings["VAimotpartinfo.DesKey"];
                byte[] rgbIV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
                byte[] inputByteArray = new byte[strText.Length];
                byte[] key = System.Text.Encoding.UTF8.GetBytes(decryptKey.PadLeft(8)); DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                inputByteArray = Convert.FromBase64String(strText);
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, des.CreateDecryptor(key, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                // The decrypted bytes are read back as UTF-8, matching the encoding DesEncrypt
                // used for its input.
                return System.Text.Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch (Exception error)
            {
                return error.Message;
            }
        }
    }



    
}
