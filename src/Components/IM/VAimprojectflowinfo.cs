/*
 * Reads, saves and reports on project-flow records kept in a header table, aimprojectflowinfoh,
 * and an item table, aimprojectflowinfoi. Getitem returns one header as XML. SaveItem turns one
 * XML row into an insert, update or delete. GetRpt returns one page of items and reruns stored
 * procedures to refresh them when needed. The two writing methods send every statement through a
 * single command from GetTranCommand1 and finish with SqlCommit, or with SqlRollback when anything
 * throws. No exception escapes any method: failures come back as strings, so callers must inspect
 * the returned text.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Xml;

namespace renrato.Components.IM
{
	/// <summary>
	/// Holds only static methods and shares no state between calls; each call works from the
	/// connection string it is given.
	/// </summary>
	public class VAimprojectflowinfo
	{
		/// <summary>
		/// Has the same value as the funcno literal that the delete branch of SaveItem uses to
		/// filter aimviewuserinfo rows.
		/// </summary>
		protected const string Funcno = "IM_MANAGE_PROJECTFLOWINFO";
		public VAimprojectflowinfo()
		{
		}

        /// <summary>
        /// Selects every column of the header rows matching refno, sending a null refno as an empty
        /// string, and converts the DataSet to an XML string with NodesToAttributes2. On any
        /// exception it returns the bare exception message with no prefix, so only the content of
        /// the string tells an error from data.
        /// </summary>
        public static string Getitem(string refno,string dbstr)
        {
            try
            {
                DataSet ds=com.midarex.elvavan.DataAccessLayer.SqlHelper.ExecuteDataset(dbstr, CommandType.Text, "select * from aimprojectflowinfoh where refno=@refno", new SqlParameter("@refno", refno ?? ""));
                return renrato.Components.common.ConvertXml.NodesToAttributes2(ds);
            }
            catch (Exception xe)
            {
                return xe.Message;
            }

        }

        /// <summary>
        /// Applies one rs:data/z:row element to the header table, choosing the statement by its
        /// editmode attribute: 1 inserts, 2 updates, 3 deletes. On success it returns "ok:"
        /// followed by the row's refno. On failure it rolls back and returns the bare exception
        /// message.
        /// </summary>
        public static string SaveItem(System.Xml.XmlDocument xmldoc,string dbstr)
        {
            string strsql="";
            string fduedt = "";
            string tduedt="";
            string strrefno="";
            // Every statement below runs on this one command, which ends with SqlCommit on success
            // or SqlRollback in the catch.
            SqlCommand cmd = com.midarex.elvavan.DataAccessLayer.SqlHelper.GetTranCommand1(dbstr);
            try
            {
                xmldoc.XmlResolver = null;
                XmlNamespaceManager mgr = renrato.Components.common.ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
                // Only the first z:row is read. If none matches, rowln is null, so the first
                // GetAttribute throws and control lands in the catch, which rolls back.
                XmlElement rowln = (XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row", mgr);
                // A date attribute longer than 10 characters keeps only its first 10, so a
                // 19-character date-time value is cut to its date part. Shorter values pass
                // through unchanged, and a missing attribute gives an empty string.
                if (rowln.GetAttribute("fduedt").Length > 10)
                {
                    fduedt = rowln.GetAttribute("fduedt").Substring(0, 10);
                }
                else
                {
                    fduedt = rowln.GetAttribute("fduedt");
                }
                if (rowln.GetAttribute("tduedt").Length > 10)
                {
                    tduedt = rowln.GetAttribute("tduedt").Substring(0, 10);
                }
                else
                {
                    tduedt = rowln.GetAttribute("tduedt");
                }
                // Read outside the switch so that the return value carries the refno whichever
                // branch runs.
                strrefno = rowln.GetAttribute("refno");

                // An editmode other than 1, 2 or 3 runs no statement, yet the call still commits
                // and returns ok with the refno.
                switch(rowln.GetAttribute("editmode"))
                {
                    case "1":
                        strsql = "insert into aimprojectflowinfoh(refno,fduedt,tduedt,fpartno,tpartno,fbatno,tbatno,remark,createby,lasteditby,times,pagetime,histday,days,sortby,isgreen,isblue,isyellow,isred) values(@refno,@fduedt,@tduedt,@fpartno,@tpartno,@fbatno,@tbatno,@remark,@createby,@lasteditby,@times,@pagetime,@histday,@days,@sortby,@isgreen,@isblue,@isyellow,@isred)";
                        cmd.CommandText = strsql;
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@refno", rowln.GetAttribute("refno"));
                        cmd.Parameters.AddWithValue("@fduedt", fduedt);
                        cmd.Parameters.AddWithValue("@tduedt", tduedt);
                        cmd.Parameters.AddWithValue("@fpartno", rowln.GetAttribute("fpartno"));
                        cmd.Parameters.AddWithValue("@tpartno", rowln.GetAttribute("tpartno"));
                        cmd.Parameters.AddWithValue("@fbatno", rowln.GetAttribute("fbatno"));
                        cmd.Parameters.AddWithValue("@tbatno", rowln.GetAttribute("tbatno"));
                        cmd.Parameters.AddWithValue("@remark", rowln.GetAttribute("remark"));
                        cmd.Parameters.AddWithValue("@createby", rowln.GetAttribute("createby"));
                        cmd.Parameters.AddWithValue("@lasteditby", rowln.GetAttribute("lasteditby"));
                        cmd.Parameters.AddWithValue("@times", renrato.Components.common.TypeCheck.ToDouble(rowln.GetAttribute("times")));
                        cmd.Parameters.AddWithValue("@pagetime", renrato.Components.common.TypeCheck.ToDouble(rowln.GetAttribute("pagetime")));
                        cmd.Parameters.AddWithValue("@histday", renrato.Components.common.TypeCheck.ToDouble(rowln.GetAttribute("histday")));
                        cmd.Parameters.AddWithValue("@days", renrato.Components.common.TypeCheck.ToDouble(rowln.GetAttribute("days")));
                        cmd.Parameters.AddWithValue("@sortby", rowln.GetAttribute("sortby"));
                        cmd.Parameters.AddWithValue("@isgreen", rowln.GetAttribute("isgreen"));
                        cmd.Parameters.AddWithValue("@isblue", rowln.GetAttribute("isblue"));
                        cmd.Parameters.AddWithValue("@isyellow", rowln.GetAttribute("isyellow"));
                        cmd.Parameters.AddWithValue("@isred", rowln.GetAttribute("isred"));
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                        break;
                    case "2":
                        // Updates every editable column except refno and createby, and sets
                        // lasteditdt from the server clock rather than from the XML.
                        strsql = "update aimprojectflowinfoh set fduedt=@fduedt,tduedt=@tduedt,fpartno=@fpartno,tpartno=@tpartno,fbatno=@fbatno,tbatno=@tbatno,remark=@remark,lasteditby=@lasteditby,times=@times,pagetime=@pagetime,histday=@histday,days=@days"
                        + ",sortby = @sortby,isgreen=@isgreen,isblue=@isblue,isyellow=@isyellow,isred=@isred"
                        + ",lasteditdt=getdate() where refno=@refno";
                        cmd.CommandText = strsql;
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@fduedt", fduedt);
                        cmd.Parameters.AddWithValue("@tduedt", tduedt);
                        cmd.Parameters.AddWithValue("@fpartno", rowln.GetAttribute("fpartno"));
                        cmd.Parameters.AddWithValue("@tpartno", rowln.GetAttribute("tpartno"));
                        cmd.Parameters.AddWithValue("@fbatno", rowln.GetAttribute("fbatno"));
                        cmd.Parameters.AddWithValue("@tbatno", rowln.GetAttribute("tbatno"));
                        cmd.Parameters.AddWithValue("@remark", rowln.GetAttribute("remark"));
                        cmd.Parameters.AddWithValue("@lasteditby", rowln.GetAttribute("lasteditby"));
                        cmd.Parameters.AddWithValue("@times", renrato.Components.common.TypeCheck.ToDouble(rowln.GetAttribute("times")));
                        cmd.Parameters.AddWithValue("@pagetime", renrato.Components.common.TypeCheck.ToDouble(rowln.GetAttribute("pagetime")));
                        cmd.Parameters.AddWithValue("@histday", renrato.Components.common.TypeCheck.ToDouble(rowln.GetAttribute("histday")));
                        cmd.Parameters.AddWithValue("@days", renrato.Components.common.TypeCheck.ToDouble(rowln.GetAttribute("days")));
                        cmd.Parameters.AddWithValue("@sortby", rowln.GetAttribute("sortby"));
                        cmd.Parameters.AddWithValue("@isgreen", rowln.GetAttribute("isgreen"));
                        cmd.Parameters.AddWithValue("@isblue", rowln.GetAttribute("isblue"));
                        cmd.Parameters.AddWithValue("@isyellow", rowln.GetAttribute("isyellow"));
                        cmd.Parameters.AddWithValue("@isred", rowln.GetAttribute("isred"));
                        cmd.Parameters.AddWithValue("@refno", rowln.GetAttribute("refno"));
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                        break;
                    // The single @refno parameter is bound once and serves all three deletes,
                    // because only CommandText changes between them. The header, its items and its
                    // view-user rows are all deleted before the one commit.
                    case "3":
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@refno", rowln.GetAttribute("refno"));
                        cmd.CommandText = "delete aimprojectflowinfoh where refno=@refno";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "delete aimprojectflowinfoi where refno=@refno";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "delete aimviewuserinfo where refno=@refno and funcno='IM_MANAGE_PROJECTFLOWINFO'";
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                        break;
                }

                 com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlCommit(cmd);
                 return "ok:" + strrefno;
            }
            catch (Exception xe)
            {
                com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlRollback(cmd);
                return xe.Message;
            }

        }

        /// <summary>
        /// Returns one page of item rows for refno as XML, plus a pageinfo element giving the page
        /// actually shown and the total record count. pageno is zero-based and selects sortno
        /// values above pageno*pagesize and up to (pageno+1)*pagesize, so pageno 2 with pagesize 20
        /// covers sortno 41 to 60. Failures roll back and return "error:" followed by the message.
        /// </summary>
        public static string GetRpt(string refno,string fduedt,string tduedt,int pageno,int pagesize,string analysistype,string dbstr)
        {
            XmlDocument xmldoc = new XmlDocument();
            SqlDataAdapter da = null;
            DataSet ds;
            SqlCommand cmd = com.midarex.elvavan.DataAccessLayer.SqlHelper.GetTranCommand1(dbstr);
            try
            {
                // Reads times, which is used below as a number of minutes. If refno has no header
                // row, Rows[0] throws and the call ends in the error path.
                cmd.CommandText = "select times,sortby from aimprojectflowinfoh where refno=@refno";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add("@refno", SqlDbType.NVarChar, 20).Value = refno ?? "";
                da = new SqlDataAdapter(cmd);
                DataSet dsinfoh = new DataSet();
                da.Fill(dsinfoh);
                cmd.Parameters.Clear();
                // Only analysistype "0" stores the requested date range on the header and reruns
                // aimprojectflowinfo_sp before paging. Any other value reports on the items that
                // already exist.
                if (analysistype == "0")
                {
                    cmd.CommandText = "update aimprojectflowinfoh set fduedt=@fduedt,tduedt=@tduedt  where refno=@refno";
                    cmd.Parameters.Add("@refno", SqlDbType.NVarChar, 20).Value = refno ?? "";
                    cmd.Parameters.AddWithValue("@fduedt", fduedt ?? "");
                    cmd.Parameters.AddWithValue("@tduedt", tduedt ?? "");
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "aimprojectflowinfo_sp";
                    cmd.Parameters.Add("@refno", SqlDbType.NVarChar, 20).Value = refno;
                    cmd.ExecuteNonQuery();
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Clear();
                }
                double times = renrato.Components.common.TypeCheck.ToDouble(dsinfoh.Tables[0].Rows[0]["times"]);
                // The page bounds are ints concatenated into the text rather than bound as
                // parameters. The query finds the newest and oldest createdt on the requested
                // page.
                cmd.CommandText = "select maxdt=max(createdt),mindt=min(createdt) from  aimprojectflowinfoi where refno=@refno and sortno>" + pageno * pagesize + " and sortno<=" + (pageno + 1) * pagesize;
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add("@refno", SqlDbType.NVarChar, 20).Value = refno ?? "";
                da = new SqlDataAdapter(cmd);
                DataSet ds1 = new DataSet();
                da.Fill(ds1);
                cmd.Parameters.Clear();
                // The page is rebuilt by aimprojectflowanalysis_sp when it has no dated rows, when
                // its newest row is at least times minutes old, or when its oldest createdt has
                // year 1900. Example: with maxdt 10:00 and times 30, the page is rebuilt from
                // 10:30 on.
                if (ds1.Tables[0].Rows.Count == 0 || Convert.IsDBNull(ds1.Tables[0].Rows[0]["maxdt"])
                    || Convert.ToDateTime(ds1.Tables[0].Rows[0]["maxdt"]).AddMinutes(times) <= DateTime.Now || Convert.ToDateTime(ds1.Tables[0].Rows[0]["mindt"]).Year == 1900)
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "aimprojectflowanalysis_sp";
                    cmd.Parameters.Add("@refno", SqlDbType.NVarChar, 20).Value = refno;
                    cmd.Parameters.Add("@pageno", SqlDbType.Int).Value = pageno;
                    cmd.Parameters.Add("@pagesize", SqlDbType.Int).Value = pagesize;
                    cmd.ExecuteNonQuery();
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Clear();
                }
                cmd.CommandText = "select count(*) from aimprojectflowinfoi where refno=@refno";
                cmd.Parameters.Add("@refno", SqlDbType.NVarChar, 20).Value = refno ?? "";
                object recordcount = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                // Pulls an out-of-range page back to the last page. Integer division gives
                // (recordcount - 1) / pagesize + 1 pages. For 45 rows with pagesize 20 that is
                // 44/20 + 1 = 3 pages, numbered 0 to 2, so a pageno of 5 becomes 2. That page is
                // then rebuilt and the count read again before the test repeats. A pagesize of 0
                // throws here and returns an error.
                while(pageno >= ((Convert.ToInt32(recordcount) - 1) / pagesize + 1))
                {
                    pageno = ((Convert.ToInt32(recordcount) - 1) / pagesize);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "aimprojectflowanalysis_sp";
                    cmd.Parameters.Add("@refno", SqlDbType.NVarChar, 20).Value = refno;
                    cmd.Parameters.Add("@pageno", SqlDbType.Int).Value = pageno;
                    cmd.Parameters.Add("@pagesize", SqlDbType.Int).Value = pagesize;
                    cmd.ExecuteNonQuery();
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Clear();
                    cmd.CommandText = "select count(*) from aimprojectflowinfoi where refno=@refno";
                    cmd.Parameters.Add("@refno", SqlDbType.NVarChar, 20).Value = refno ?? "";
                    recordcount =  cmd.ExecuteScalar();
                    cmd.Parameters.Clear();
                }
                // Reads the page with the final pageno, ordered by sortno, so the rows match the
                // pageinfo attributes added next.
                cmd.CommandText = "select a.* from aimprojectflowinfoi a where a.refno=@refno and sortno>" + pageno * pagesize + " and sortno<=" + (pageno + 1) * pagesize +" order by sortno";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add("@refno", SqlDbType.NVarChar, 20).Value = refno ?? "";
                da = new SqlDataAdapter(cmd);
                ds = new DataSet();
                da.Fill(ds);
                xmldoc = renrato.Components.common.ConvertXml.NodesToAttributes(ds);
                XmlElement pageinfo = xmldoc.CreateElement("pageinfo");
                pageinfo.SetAttribute("pageno", Convert.ToString(pageno));
                pageinfo.SetAttribute("recordcount", Convert.ToString(recordcount));
                // pageinfo goes under the document element produced by NodesToAttributes,
                // alongside the row data.
                xmldoc.DocumentElement.AppendChild(pageinfo);
 
                // Commit follows the last query; any exception raised before this point goes to
                // SqlRollback instead.
                com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlCommit(cmd);
                ds.Dispose();
                return xmldoc.InnerXml;
            }
            catch (Exception xe)
            {
                com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlRollback(cmd);
                return "error:" + xe.Message;
            }
        }

    }
}
