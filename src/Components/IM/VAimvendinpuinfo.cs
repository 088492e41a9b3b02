/*
 * Manages report definitions keyed by refno in aimvendinpuinfoh, which hold vendor, part, batch
 * and due-date ranges, a refresh interval and display flags, together with the detail rows in
 * aimvendinpuinfoi and a per-report viewer list. SaveItem inserts, updates or deletes a definition
 * depending on editmode. On update it ages the details so that the next GetRpt rebuilds them.
 * GetRpt runs the stored procedure aimvendinpuinfo_sp when the newest detail row is older than the
 * header's times minutes, guarded by a shared lock. It then pivots the details into one XML row
 * per vendor and part, with numbered attributes for each day in the requested range. GetUser,
 * SaveUser and CheckUser keep the viewer list in aimvendinpuinfohuser, and the DES helpers read
 * their own app-setting key.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using renrato.Components.common;
using com.midarex.elvavan.DataAccessLayer;
using System.Web.SessionState;

namespace renrato.Components.IM
{
    /// <summary>
    /// All behaviour sits in static methods; the only shared state is the static lock used by
    /// GetRpt.
    /// </summary>
    public  class VAimvendinpuinfo
    {
        /// <summary>
        /// The function code for these records; SaveItem's delete writes the same value as a
        /// literal when it clears aimviewuserinfo.
        /// </summary>
        protected const string Funcno = "IM_MANAGE_VENDINPUINFO";

        public VAimvendinpuinfo()
        {

        }

        /// <summary>
        /// Returns the header row for refno as attribute-style XML from
        /// ConvertXml.NodesToAttributes2, or the exception message in place of XML if the query
        /// fails. A null refno is sent as an empty string.
        /// </summary>
        public static string Getitem(string refno ,string dbstr)
        { 
            try
            {
                DataSet rs = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, "select * from aimvendinpuinfoh where refno=@refno", new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });
                return ConvertXml.NodesToAttributes2(rs); 
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// A static lock shared by every GetRpt call in the process, whatever the refno. It
        /// serialises rebuilds within this process only.
        /// </summary>
        private static object islock = new object();

        private static void AddItemParameters(SqlCommand dbcom, XmlElement xe, string fduedt, string tduedt)
        {
            dbcom.Parameters.AddWithValue("@refno", xe.GetAttribute("refno"));
            dbcom.Parameters.AddWithValue("@fvendno", xe.GetAttribute("fvendno"));
            dbcom.Parameters.AddWithValue("@tvendno", xe.GetAttribute("tvendno"));
            dbcom.Parameters.AddWithValue("@fduedt", fduedt);
            dbcom.Parameters.AddWithValue("@tduedt", tduedt);
            dbcom.Parameters.AddWithValue("@fpartno", xe.GetAttribute("fpartno"));
            dbcom.Parameters.AddWithValue("@tpartno", xe.GetAttribute("tpartno"));
            dbcom.Parameters.AddWithValue("@fbatno", xe.GetAttribute("fbatno"));
            dbcom.Parameters.AddWithValue("@tbatno", xe.GetAttribute("tbatno"));
            dbcom.Parameters.AddWithValue("@remark", xe.GetAttribute("remark"));
            dbcom.Parameters.AddWithValue("@createby", xe.GetAttribute("createby"));
            dbcom.Parameters.AddWithValue("@lasteditby", xe.GetAttribute("lasteditby"));
            dbcom.Parameters.AddWithValue("@times", TypeCheck.ToDouble(xe.GetAttribute("times")));
            dbcom.Parameters.AddWithValue("@pagetime", TypeCheck.ToDouble(xe.GetAttribute("pagetime")));
            dbcom.Parameters.AddWithValue("@histday", TypeCheck.ToDouble(xe.GetAttribute("histday")));
            dbcom.Parameters.AddWithValue("@days", TypeCheck.ToDouble(xe.GetAttribute("days")));
            dbcom.Parameters.AddWithValue("@sortby", xe.GetAttribute("sortby"));
            dbcom.Parameters.AddWithValue("@isgreen", xe.GetAttribute("isgreen"));
            dbcom.Parameters.AddWithValue("@isblue", xe.GetAttribute("isblue"));
            dbcom.Parameters.AddWithValue("@isyellow", xe.GetAttribute("isyellow"));
            dbcom.Parameters.AddWithValue("@isred", xe.GetAttribute("isred"));
        }

        /// <summary>
        /// Saves one definition read from //xml/rs:data/z:row: editmode "1" inserts, "2" updates
        /// and "3" deletes. Any other value runs no SQL but still commits and returns "ok:" plus
        /// refno. On failure it rolls back and returns the exception message.
        /// </summary>
        public static string SaveItem(XmlDocument xmldoc, string dbstr)
        {
            string sql = "";
            string fduedt = "";
            string tduedt = "";
            string refno = "";
            SqlCommand dbcom = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                XmlNamespaceManager xmlnsManager = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);

                XmlElement xe = (XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row", xmlnsManager);



                // A due date longer than 10 characters keeps only its first 10, which cuts a
                // date-and-time string to its date when the date takes 10 characters. Shorter
                // values pass through unchanged.
                if (xe.GetAttribute("fduedt").Length > 10)
                {
                    fduedt = xe.GetAttribute("fduedt").Substring(0, 10);
                }
                else
                {
                    fduedt = xe.GetAttribute("fduedt");
                }
                if (xe.GetAttribute("tduedt").Length > 10)
                {
                    tduedt = xe.GetAttribute("tduedt").Substring(0, 10);
                }
                else
                {
                    tduedt = xe.GetAttribute("tduedt");
                }
                refno = xe.GetAttribute("refno");

                switch (xe.GetAttribute("editmode"))
                {
                    case "1":
                        sql = "insert into aimvendinpuinfoh(refno,fvendno,tvendno,fduedt,tduedt,fpartno,tpartno,fbatno,tbatno,remark,createby,lasteditby,times,pagetime,histday,days,sortby,isgreen,isblue,isyellow,isred) values(@refno,@fvendno,@tvendno,@fduedt,@tduedt,@fpartno,@tpartno,@fbatno,@tbatno,@remark,@createby,@lasteditby,@times,@pagetime,@histday,@days,@sortby,@isgreen,@isblue,@isyellow,@isred)";
                        AddItemParameters(dbcom, xe, fduedt, tduedt);
                        dbcom.CommandText = sql;
                        dbcom.ExecuteNonQuery();

                        break;
                    case "2":
                        // The update sets lasteditdt from the server clock and never changes
                        // createby.
                        sql = "update aimvendinpuinfoh set fvendno=@fvendno,tvendno=@tvendno,fduedt=@fduedt,tduedt=@tduedt,fpartno=@fpartno,tpartno=@tpartno,fbatno=@fbatno,tbatno=@tbatno,remark=@remark,lasteditby=@lasteditby,times=@times,pagetime=@pagetime,histday=@histday,days=@days,sortby = @sortby,isgreen=@isgreen,isblue=@isblue,isyellow=@isyellow,isred=@isred,lasteditdt=getdate() where refno=@refno";
                        AddItemParameters(dbcom, xe, fduedt, tduedt);
                        dbcom.CommandText = sql;
                        dbcom.ExecuteNonQuery();
                        // Gives every detail row the same far-past createdt, reusing the @refno
                        // parameter already on the command. The next GetRpt then finds the data
                        // stale and rebuilds it with the new settings.
                        dbcom.CommandText = "update aimvendinpuinfoi set createdt='1900-01-01' where refno=@refno";
                        dbcom.ExecuteNonQuery();

                        break;
                    // Deletes the header, its details and the aimviewuserinfo rows under this
                    // function code, all inside the same transaction.
                    case "3":
                        dbcom.Parameters.AddWithValue("@refno", xe.GetAttribute("refno"));
                        dbcom.CommandText = "delete aimvendinpuinfoh where refno=@refno";
                        dbcom.ExecuteNonQuery();
                        dbcom.CommandText = "delete aimvendinpuinfoi where refno=@refno";
                        dbcom.ExecuteNonQuery();
                        dbcom.CommandText = "delete aimviewuserinfo where refno=@refno and funcno='IM_MANAGE_VENDINPUINFO'";
                        dbcom.ExecuteNonQuery(); 
                        break;
                }
                SqlHelper.SqlCommit(dbcom);
                return "ok:" + refno;
            }
            catch (Exception e)
            {
                SqlHelper.SqlRollback(dbcom);
                return e.Message;
            }

        }
        
        /// <summary>
        /// Builds the report for refno over the inclusive range from fduedt to tduedt and returns
        /// XML, or "error:" plus the message after a rollback. One transactional command carries
        /// every step. When the details are stale it first stores the range on the header and runs
        /// aimvendinpuinfo_sp, and the commit at the end covers those writes.
        /// </summary>
        public static string GetRpt(string refno, string fduedt, string tduedt, string sortby, string dbstr)
        {
            SqlDataAdapter adp = null;
            string sortsql = "";
            XmlDocument mydom = new XmlDocument();
            XmlDocument hdom = new XmlDocument();
            XmlDocument idom = new XmlDocument();
            double times = 0;
            DateTime createdt;
            createdt = new DateTime();
            object o;
            SqlCommand dbcom = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                dbcom.CommandText = "select times from aimvendinpuinfoh where refno=@refno";
                dbcom.CommandType = CommandType.Text;
                dbcom.Parameters.AddWithValue("@refno", refno ?? "");
                adp = new SqlDataAdapter(dbcom);
                DataSet rs = new DataSet();
                adp.Fill(rs);
                // The interval counts in minutes. A refno with no header row makes Rows[0] throw,
                // and the caller gets the "error:" result.
                times = TypeCheck.ToDouble(rs.Tables[0].Rows[0]["times"]);

                dbcom.CommandText = "select max(createdt) from  aimvendinpuinfoi where refno=@refno";
                o = dbcom.ExecuteScalar();
                bool refresh = true;
                // max(createdt) over no rows is DBNull, whose string form is empty, so having no
                // details always triggers a rebuild. For example, with times 30 and the newest row
                // 10 minutes old, createdt plus 30 minutes is still in the future and no rebuild
                // happens.
                if (o != null && o.ToString().TrimStart().TrimEnd() != "")
                {
                    createdt = Convert.ToDateTime(o);
                    if (createdt.AddMinutes(times) > DateTime.Now)
                    {
                        refresh = false;
                    }
                }
                if (refresh)
                {
                    // The unlocked check above keeps fresh reports off the lock. This second
                    // check, inside the lock, stops a request that waited from rebuilding again
                    // after another request has just done it.
                    lock (islock)
                    {
                        o = null;
                        dbcom.CommandText = "select max(createdt) from  aimvendinpuinfoi where refno=@refno";
                        o = dbcom.ExecuteScalar();
                        bool stale = true;
                        if (o != null && o.ToString().TrimStart().TrimEnd() != "")
                        {
                            createdt = Convert.ToDateTime(o);
                            if (createdt.AddMinutes(times) > DateTime.Now)
                            {
                                stale = false;
                            }
                        }
                        if (stale)
                        {
                            dbcom.CommandText = "update aimvendinpuinfoh set fduedt=@fduedt,tduedt=@tduedt where refno=@refno";
                            dbcom.Parameters.AddWithValue("@fduedt", fduedt ?? "");
                            dbcom.Parameters.AddWithValue("@tduedt", tduedt ?? "");
                            dbcom.ExecuteNonQuery();
                            // The procedure gets only @refno, so the text parameters are dropped
                            // first. Afterwards the Text type and @refno are restored for the
                            // queries that follow.
                            dbcom.Parameters.Clear();
                            dbcom.CommandType = CommandType.StoredProcedure;
                            dbcom.CommandText = "aimvendinpuinfo_sp";
                            dbcom.Parameters.Add("@refno", SqlDbType.NVarChar, 20).Value = refno;
                            dbcom.ExecuteNonQuery();
                            dbcom.CommandType = CommandType.Text;
                            dbcom.Parameters.Clear();
                            dbcom.Parameters.AddWithValue("@refno", refno ?? "");
                        }
                    }
                }
                // Orders the vendor/part rows, and with them the rows of the result. "0" and "1"
                // sort the same way, and any other value leaves no order by clause.
                switch (sortby)
                {
                    case "0":
                        sortsql = " order by vendno,partno";
                        break;
                    case "1":
                        sortsql = " order by vendno,partno";
                        break;
                    case "2":
                        sortsql = " order by partno,vendno";
                        break;
                    case "3":
                        sortsql = " order by partno";
                        break;
                }
                // Groups the details by vendor, part and due date, with the date as yyyy-MM-dd
                // text. Style codes: 1 when sent quantity covers the ordered quantity within
                // 0.0001 and the last indate is on or before the due date; 2 when covered but
                // late; 3 when short and the due date has not passed; 4 when short and overdue; 0
                // otherwise, including a difference of exactly -0.0001.
                dbcom.CommandText = "select vendno,partno,convert(varchar(10),duedate,121) as duedate,sum(qty) as qty,sum(nosendqty) as nosendqty,style=case when sum(sendqty-qty)>-0.0001 and datediff(day,duedate,max(indate))<=0  then 1 when sum(sendqty-qty)>-0.0001 and datediff(day,duedate,max(indate))>0  then 2 when sum(sendqty-qty)<-0.0001 and datediff(day,duedate,getdate())<=0 then 3 when sum(sendqty-qty)<-0.0001 and datediff(day,duedate,getdate())>0 then 4 else 0 end from aimvendinpuinfoi where refno=@refno group by vendno,partno,duedate";
                dbcom.CommandType = CommandType.Text;
                adp = new SqlDataAdapter(dbcom);
                DataSet ders = new DataSet();
                adp.Fill(ders);
                idom = ConvertXml.NodesToAttributes(ders);

                int i = 0;//计数器
                //生成服务器端XmlDoc
                mydom.Load(new StringReader(ConvertXml.initData));

                XmlElement rowset = mydom.CreateElement("rs", "data", "urn:schemas-microsoft-com:rowset");

                if (ders != null && ders.Tables[0].Rows.Count > 0)
                {
                    // One row per vendor and part, carrying the names and sizes that head each
                    // output row.
                    dbcom.CommandText = "select vendno,max(vendname) as vendname,partno,max(partdesc) as partdesc,max(sizes) as sizes from aimvendinpuinfoi where refno=@refno group by vendno,partno " + sortsql;
                    dbcom.CommandType = CommandType.Text;
                    adp = new SqlDataAdapter(dbcom);
                    DataSet hrs = new DataSet();
                    adp.Fill(hrs);
                    hdom = ConvertXml.NodesToAttributes(hrs);
                    // tduedt is parsed only when details exist, so an unparsable end date fails
                    // only then.
                    DateTime tduedt1 = Convert.ToDateTime(tduedt);

                    XmlNamespaceManager xmlnsManager = ConvertXml.getNamespaceManager_rsz(hdom.NameTable);
                    XmlNodeList xn = hdom.SelectNodes("//rs:data/z:row", xmlnsManager);
                    //生成服务器端XmlDoc
                    for (int j = 0; j < xn.Count; j++)
                    {

                        // The counter restarts for each vendor/part row, so every row numbers its
                        // days from 0.
                        i = 0;
                        DateTime fduedt1 = Convert.ToDateTime(fduedt);
                        XmlElement xefield = mydom.CreateElement("z", "row", "#RowsetSchema");
                        XmlElement xe = (XmlElement)xn[j];
                        xefield.SetAttribute("vendno", xe.GetAttribute("vendno"));
                        xefield.SetAttribute("vendname", xe.GetAttribute("vendname"));
                        xefield.SetAttribute("partno", xe.GetAttribute("partno"));
                        xefield.SetAttribute("partdesc", xe.GetAttribute("partdesc"));
                        xefield.SetAttribute("sizes", xe.GetAttribute("sizes"));

                        // Both ends are included. For a three-day range the row gets duedate_0 to
                        // duedate_2, each paired with qty_, nosendqty_ and style_ under the same
                        // index. If fduedt is after tduedt, the row keeps only its five fixed
                        // attributes.
                        while (fduedt1 <= tduedt1)
                        {
                            xefield.SetAttribute("duedate_" + i, fduedt1.ToString("yyyy-MM-dd"));
                            // The date is formatted yyyy-MM-dd to match the convert(...,121) text
                            // in the aggregate query. The vendor, part and date values are placed
                            // into the XPath literals as they stand.
                            XmlElement xe1 = (XmlElement)idom.SelectSingleNode("//rs:data/z:row[@vendno='" + xe.GetAttribute("vendno") + "' and @partno='" + xe.GetAttribute("partno") + "' and @duedate='" + fduedt1.ToString("yyyy-MM-dd") + "']", ConvertXml.getNamespaceManager_rsz(idom.NameTable));
                            if (xe1 != null)
                            {
                                xefield.SetAttribute("qty_" + i, xe1.GetAttribute("qty"));
                                xefield.SetAttribute("nosendqty_" + i, xe1.GetAttribute("nosendqty"));
                                xefield.SetAttribute("style_" + i, xe1.GetAttribute("style"));
                            }
                            else
                            {
                                // A day with no details shows zero quantities and style 0.
                                xefield.SetAttribute("qty_" + i, "0");
                                xefield.SetAttribute("nosendqty_" + i, "0");
                                xefield.SetAttribute("style_" + i, "0");
                            }
                            i++;
                            fduedt1 = fduedt1.AddDays(1);
                        }
                        rowset.AppendChild(xefield);
                    }
                }
                mydom.DocumentElement.AppendChild(rowset);
                SqlHelper.SqlCommit(dbcom);
                return mydom.InnerXml;

            }
            catch (Exception e)
            {
                SqlHelper.SqlRollback(dbcom);
                return "error:" + e.Message;
            }
        }

        
        /// <summary>
        /// Reads the viewer list for a report from aimvendinpuinfohuser, keyed by refno alone. It
        /// returns the XML that ConvertXml.AddChildNodes builds from a top 1 row and the full list,
        /// or "error" if anything throws.
        /// </summary>
        public static string GetUser(string refno, string DBStr)
        {
            XmlDocument mydom = new XmlDocument();
            try
            {
                string sqlstr = "select top 1 refno from aimvendinpuinfohuser where refno=@refno";
                DataSet dataset1 = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, sqlstr, new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });
                sqlstr = "select a.*,b.lname as username from aimvendinpuinfohuser a left outer join asyuser b on a.userno=b.userno  where refno=@refno";
                DataSet ds = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, sqlstr, new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });
                mydom = ConvertXml.AddChildNodes(dataset1, ds);
                dataset1.Dispose(); ds.Dispose();
                return mydom.InnerXml;
            }
            catch
            {
                return "error";
            }

        }
        /// <summary>
        /// Replaces the report's viewer list in one transaction: the delete, then an insert for
        /// each nested z:row unless the outer row's editmode is "3". Returns "ok:" plus refno, or
        /// "10" after a rollback.
        /// </summary>
        public static string SaveUser(XmlDocument lDom, string DBStr)
        {
            XmlElement xe;
            string refno = "";
            SqlCommand dbcom = SqlHelper.GetTranCommand1(DBStr);
            try
            {
                dbcom.CommandType = CommandType.Text;
                XmlNamespaceManager xmlnsManager = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                xe = (XmlElement)lDom.SelectSingleNode("//z:row", xmlnsManager);

                refno = xe.GetAttribute("refno");
                dbcom.CommandText = "delete aimvendinpuinfohuser where refno=@refno";
                dbcom.Parameters.AddWithValue("@refno", refno);
                dbcom.ExecuteNonQuery();

                XmlNodeList xn = lDom.SelectNodes("//z:row/z:row", xmlnsManager);
                if (xe.GetAttribute("editmode") != "3")
                {
                    for (int i = 0; i < xn.Count; i++)
                    {
                        xe = (XmlElement)xn[i];
                        // Clearing is needed because the same command and parameter names are
                        // reused for each insert.
                        dbcom.Parameters.Clear();
                        dbcom.Parameters.AddWithValue("@refno", refno);
                        // The sortno column is filled from the row's tmpid attribute.
                        dbcom.Parameters.AddWithValue("@sortno", xe.GetAttribute("tmpid"));
                        dbcom.Parameters.AddWithValue("@userno", xe.GetAttribute("userno"));
                        dbcom.Parameters.AddWithValue("@display", xe.GetAttribute("display"));
                        dbcom.Parameters.AddWithValue("@lasteditby", xe.GetAttribute("lasteditby"));
                        dbcom.CommandText = "insert aimvendinpuinfohuser(refno,sortno,userno,display,lasteditby)values(@refno,@sortno,@userno,@display,@lasteditby)";
                        dbcom.ExecuteNonQuery();
                    }
                }
                SqlHelper.SqlCommit(dbcom);
                return "ok:" + refno;
            }
            catch (Exception e)
            {
                SqlHelper.SqlRollback(dbcom);
                string str = e.Message;
                return "10";
            }
        }
        /// <summary>
        /// 检查人员查看权限
        /// </summary>
        public static string CheckUser(string refno, string userno, string DBStr)
        {

            SqlCommand dbcom = SqlHelper.GetCommand1(DBStr);
            string str;
            try
            {
                // A user named supervisor, compared after trimming and ignoring case, is allowed
                // without a query. A null userno throws and yields "error".
                if (userno.Trim().ToLower() == "supervisor")
                {
                    return "one";//单据创建人员，查看人员，主管操作权限
                }
                else
                {

                    dbcom.CommandText = "select * from aimvendinpuinfohuser where refno=@refno and userno=@userno and display=1";
                    dbcom.Parameters.AddWithValue("@refno", refno ?? "");
                    dbcom.Parameters.AddWithValue("@userno", userno);
                    // No matching display=1 row for this refno and user gives "none".
                    if (dbcom.ExecuteScalar() == null)
                    {
                        str = "none";//没有权限
                    }
                    else
                    {
                        str = "one";//有权限                        

                    }

                    return str;

                }

            }
            catch
            {
                return "error";
            }
            finally
            {
                // Releases the command on every path, including the early supervisor return.
                SqlHelper.EndCommand(dbcom);
            }
        }
        /// <summary>
        /// The same scheme as the other DES helper, with the key read from the
        /// VAimvendinpuinfo.DesKey setting. A missing setting, or a key that is not 8 bytes once
        /// padded and encoded, returns the exception message in place of Base64 ciphertext.
        /// </summary>
        public static string DesEncrypt(string strText)
        {
            string byKey = ConfigurationManager.AppSettings["VAimvendinpuinfo.DesKey"];
            byte[] Iv = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };

            try
            {

                byte[] byKey1 = System.Text.Encoding.UTF8.GetBytes(byKey.PadLeft(8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = Encoding.UTF8.GetBytes(strText);




                MemoryStream ms = new MemoryStream();

                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(byKey1, Iv), CryptoStreamMode.Write);

                cs.Write(inputByteArray, 0, inputByteArray.Length);

                cs.FlushFinalBlock();

                return System.Convert.ToBase64String(ms.ToArray());

            }
            catch (Exception e)
            {
                return e.Message;
            }


        }

        /// <summary>
        /// Needs text made by DesEncrypt under the same setting. Bad Base64 or a wrong key returns
        /// the exception's message in place of plaintext.
        /// </summary>
        public static string DesDecrypt(string strText)
        {
            try
            {
                string byKey = ConfigurationManager.AppSettings["VAimvendinpuinfo.DesKey"];
                byte[] Iv = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
                byte[] inputByteArray = new byte[strText.Length];
                byte[] byKey1 = System.Text.Encoding.UTF8.GetBytes(byKey.PadLeft(8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();



                inputByteArray = Convert.FromBase64String(strText);

                MemoryStream ms = new MemoryStream();

                // The ciphertext is written through the decryptor, and the plaintext gathers in ms
                // once FlushFinalBlock strips the padding.
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(byKey1, Iv), CryptoStreamMode.Write);

                cs.Write(inputByteArray, 0, inputByteArray.Length);

                cs.FlushFinalBlock();

                return Encoding.UTF8.GetString(ms.ToArray());
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
    }

}
