/*
 * Keeps a header row in aimotqualityinfoh, its cached detail rows in aimotqualityinfoi and its
 * user list in aimotqualityinfouser, and moves data in and out as XML strings. SaveItem and
 * SaveUser read a z:row element from an incoming XML document and make their changes through one
 * transactional command, committing on success and rolling back on an exception. GetRpt compares
 * the newest detail createdt plus the header's times value in minutes with the current time, and
 * rebuilds stale detail rows either through a stored procedure or from spreadsheets on a shared
 * directory before returning them sorted. SaveItem's edit branch pushes createdt into the past so
 * that the next GetRpt call rebuilds. GetRemotePic sends the detail part numbers to a remote web
 * service, CheckUser answers a visibility check, and DesEncrypt and DesDecrypt are an inverse pair
 * under one configured key.
 */
using System;
using System.Configuration;
using System.Text;
using System.Data;
using System.Data.SqlClient;
namespace renrato.Components.IM
{
	/// <summary>
	/// VAimotqualityinfo 的摘要说明。
	/// </summary>
	public class VAimotqualityinfo
	{
		/// <summary>
		/// Marks this module's rows in aimviewuserinfo; SaveItem's delete branch appends it to the
		/// SQL text as a quoted literal rather than as a parameter.
		/// </summary>
		protected const string Funcno="IM_MANAGE_OTQUALITY";

		/// <summary>
		/// Every member of the class is static, so an instance holds no state.
		/// </summary>
		public VAimotqualityinfo()
		{
			
		}

		#region Getitem(string refno, string dbstr)
		/// <summary>
		/// A null refno is sent as an empty string, so the query then matches only rows whose refno
		/// is empty. Success returns the DataSet as XML from ConvertXml.NodesToAttributes2. Failure
		/// returns the bare exception message with no "error:" prefix, so callers must tell it
		/// apart from XML by its content.
		/// </summary>
		public static string Getitem(string refno, string dbstr)
        {
            string sql;
            try
            {
                sql = "select * from aimotqualityinfoh where refno=@refno";
                DataSet clsDataSet = com.midarex.elvavan.DataAccessLayer.SqlHelper.ExecuteDataset(dbstr, CommandType.Text, sql, new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });
                return renrato.Components.common.ConvertXml.NodesToAttributes2(clsDataSet);
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
		#endregion

		#region SaveItem(string xmlstr,string DBStr)
		/// <summary>
		/// The row is looked up at //xml/rs:data/z:row with the rs/z namespace manager. Its
		/// editmode attribute picks the action: "1" inserts, "2" updates and invalidates the cache,
		/// and "3" deletes. Any other value runs no statement but still commits and returns "ok:"
		/// plus refno. If the row is missing, _node is null and the NullReferenceException ends up
		/// in the catch, which rolls back.
		/// </summary>
		public static string SaveItem(System.Xml.XmlDocument xmldoc, string dbstr)
        {
            string sql = "";
            string refno = "";

            // The command is created before the try block so that the catch can still roll back
            // its transaction.
            SqlCommand sqlCommand = com.midarex.elvavan.DataAccessLayer.SqlHelper.GetTranCommand1(dbstr);
            try
            {
                System.Xml.XmlNamespaceManager _xmlNamespaceManager = renrato.Components.common.ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);

                System.Xml.XmlElement _node = (System.Xml.XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row", _xmlNamespaceManager);
                refno = _node.GetAttribute("refno");
                // @refno is added once here and is shared by every branch, including the createdt
                // reset in mode 2 and all three deletes in mode 3. Later branches only add further
                // parameters.
                sqlCommand.Parameters.Clear();
                sqlCommand.Parameters.AddWithValue("@refno", _node.GetAttribute("refno"));
                switch (_node.GetAttribute("editmode"))
                {
                    case "1"://add
                        // The insert sets createby and lasteditby from the XML. It sets no date
                        // columns, unlike the update, which stamps lasteditdt.
                        sql = "insert into aimotqualityinfoh(refno,fcustno,tcustno,remark,createby,lasteditby,times,pagetime,sortby,"
                          + "isbom,isord,cwidth,pagesize,picno,isoutdata,hostno,docno,isrehost,rehostno) values("
                          + "@refno,@fcustno,@tcustno,@remark,@createby,@lasteditby,@times,@pagetime,@sortby,"
                          + "@isbom,@isord,@cwidth,@pagesize,@picno,@isoutdata,@hostno,@docno,@isrehost,@rehostno)";
                        // XmlElement.GetAttribute returns an empty string for an absent attribute,
                        // so missing text fields are stored as '' and not as NULL.
                        sqlCommand.Parameters.AddWithValue("@fcustno", _node.GetAttribute("fcustno"));
                        sqlCommand.Parameters.AddWithValue("@tcustno", _node.GetAttribute("tcustno"));
                        sqlCommand.Parameters.AddWithValue("@remark", _node.GetAttribute("remark"));
                        sqlCommand.Parameters.AddWithValue("@createby", _node.GetAttribute("createby"));
                        sqlCommand.Parameters.AddWithValue("@lasteditby", _node.GetAttribute("lasteditby"));
                        sqlCommand.Parameters.AddWithValue("@times", renrato.Components.common.TypeCheck.ToDouble(_node.GetAttribute("times")));
                        sqlCommand.Parameters.AddWithValue("@pagetime", renrato.Components.common.TypeCheck.ToDouble(_node.GetAttribute("pagetime")));
                        sqlCommand.Parameters.AddWithValue("@sortby", _node.GetAttribute("sortby"));
                        sqlCommand.Parameters.AddWithValue("@isbom", _node.GetAttribute("isbom"));
                        sqlCommand.Parameters.AddWithValue("@isord", _node.GetAttribute("isord"));
                        sqlCommand.Parameters.AddWithValue("@cwidth", renrato.Components.common.TypeCheck.ToDouble(_node.GetAttribute("cwidth")));
                        sqlCommand.Parameters.AddWithValue("@pagesize", renrato.Components.common.TypeCheck.ToDouble(_node.GetAttribute("pagesize")));
                        sqlCommand.Parameters.AddWithValue("@picno", renrato.Components.common.TypeCheck.ToDouble(_node.GetAttribute("picno")));
                        sqlCommand.Parameters.AddWithValue("@isoutdata", _node.GetAttribute("isoutdata"));
                        sqlCommand.Parameters.AddWithValue("@hostno", _node.GetAttribute("hostno"));
                        sqlCommand.Parameters.AddWithValue("@docno", _node.GetAttribute("docno"));
                        sqlCommand.Parameters.AddWithValue("@isrehost", _node.GetAttribute("isrehost"));
                        sqlCommand.Parameters.AddWithValue("@rehostno", _node.GetAttribute("rehostno"));

                        sqlCommand.CommandText = sql;
                        sqlCommand.ExecuteNonQuery();
                        break;
                    case "2"://edit
                        // The update leaves createby unchanged and sets lasteditdt from the server
                        // clock with getdate(). The WHERE clause relies on the shared @refno added
                        // before the switch.
                        sql = "update aimotqualityinfoh set fcustno=@fcustno"
                            + ",tcustno=@tcustno"
                            + ",remark=@remark"
                            + ",lasteditby=@lasteditby"
                            + ",times=@times"
                            + ",pagetime=@pagetime"
                            + ",sortby=@sortby"
                            + ",isbom=@isbom"
                            + ",isord=@isord"
                            + ",cwidth=@cwidth"
                            + ",pagesize=@pagesize"
                            + ",picno=@picno"
                            + ",isoutdata=@isoutdata"
                            + ",hostno=@hostno"
                            + ",docno=@docno"
                            + ",isrehost=@isrehost"
                            + ",rehostno=@rehostno"
                            + ",lasteditdt=getdate() where refno=@refno";
                        sqlCommand.Parameters.AddWithValue("@fcustno", _node.GetAttribute("fcustno"));
                        sqlCommand.Parameters.AddWithValue("@tcustno", _node.GetAttribute("tcustno"));
                        sqlCommand.Parameters.AddWithValue("@remark", _node.GetAttribute("remark"));
                        sqlCommand.Parameters.AddWithValue("@lasteditby", _node.GetAttribute("lasteditby"));
                        sqlCommand.Parameters.AddWithValue("@times", renrato.Components.common.TypeCheck.ToDouble(_node.GetAttribute("times")));
                        sqlCommand.Parameters.AddWithValue("@pagetime", renrato.Components.common.TypeCheck.ToDouble(_node.GetAttribute("pagetime")));
                        sqlCommand.Parameters.AddWithValue("@sortby", _node.GetAttribute("sortby"));
                        sqlCommand.Parameters.AddWithValue("@isbom", _node.GetAttribute("isbom"));
                        sqlCommand.Parameters.AddWithValue("@isord", _node.GetAttribute("isord"));
                        sqlCommand.Parameters.AddWithValue("@cwidth", renrato.Components.common.TypeCheck.ToDouble(_node.GetAttribute("cwidth")));
                        sqlCommand.Parameters.AddWithValue("@pagesize", renrato.Components.common.TypeCheck.ToDouble(_node.GetAttribute("pagesize")));
                        sqlCommand.Parameters.AddWithValue("@picno", renrato.Components.common.TypeCheck.ToDouble(_node.GetAttribute("picno")));
                        sqlCommand.Parameters.AddWithValue("@isoutdata", _node.GetAttribute("isoutdata"));
                        sqlCommand.Parameters.AddWithValue("@hostno", _node.GetAttribute("hostno"));
                        sqlCommand.Parameters.AddWithValue("@docno", _node.GetAttribute("docno"));
                        sqlCommand.Parameters.AddWithValue("@isrehost", _node.GetAttribute("isrehost"));
                        sqlCommand.Parameters.AddWithValue("@rehostno", _node.GetAttribute("rehostno"));
                        sqlCommand.CommandText = sql;
                        sqlCommand.ExecuteNonQuery();

                        //故意将数据拉取的创建时间改成过去时间
                        //主要是方便刷新数据,确保数据的重新拉取
                        sqlCommand.CommandText = "update aimotqualityinfoi set createdt='1900-01-01' where refno=@refno";
                        // GetRpt rebuilds when max(createdt) plus times minutes is at or before
                        // now. Moving every detail row back to a fixed old date makes that sum lie
                        // in the past for any realistic times, so the next read reloads. If refno
                        // has no detail rows, nothing changes, and GetRpt already treats an empty
                        // max as expired.
                        sqlCommand.ExecuteNonQuery();

                        break;
                    case "3"://delete
                        // The header, detail and view-user deletes run in one transaction, so an
                        // exception in any of them rolls back all three.
                        sqlCommand.CommandText = "delete aimotqualityinfoh where refno=@refno";
                        sqlCommand.ExecuteNonQuery();

                        sqlCommand.CommandText = "delete aimotqualityinfoi where refno=@refno";
                        sqlCommand.ExecuteNonQuery();

                        sqlCommand.CommandText = "delete aimviewuserinfo where refno=@refno"
                            + " and funcno='" + Funcno + "'";
                        sqlCommand.ExecuteNonQuery();
                        break;
                }
                // This is reached only when every statement in the chosen branch has succeeded.
                com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlCommit(sqlCommand);
                return "ok:" + refno;
            }
            catch (Exception e)
            {
                com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlRollback(sqlCommand);
                return e.Message;
            }
        }
		#endregion

		#region GetRpt(string refno,string sortby,string DBStr)
		/// <summary>
		/// Returns the detail rows for refno as XML and rebuilds them first when they are stale.
		/// The header read, optional rebuild and final select all share one transactional command
		/// and commit together. Validation failures return messages starting with "error:" after a
		/// rollback, and exceptions return "error:" plus the message.
		/// </summary>
		public static string GetRpt(string refno, string sortby, string dbstr)
        {
            SqlDataAdapter clsDataAdapter = null;
            string _sortby = "";
            double _times = 0;
            DateTime _maxdate = new DateTime();
            object maxdate = null;
            bool expired;

            SqlCommand sqlCommand = com.midarex.elvavan.DataAccessLayer.SqlHelper.GetTranCommand1(dbstr);
            try
            {
                // @refno stays in the parameter collection and is reused by the following queries
                // until the collection is cleared.
                sqlCommand.Parameters.AddWithValue("@refno", refno ?? "");
                sqlCommand.CommandText = "select isoutdata,hostno,docno,times from aimotqualityinfoh where refno=@refno";
                sqlCommand.CommandType = CommandType.Text;
                clsDataAdapter = new SqlDataAdapter(sqlCommand);
                DataSet clsDataSets = new DataSet();
                clsDataAdapter.Fill(clsDataSets);
                // Rows[0] throws when refno has no header row; the catch then rolls back and
                // returns the message with the "error:" prefix.
                _times = renrato.Components.common.TypeCheck.ToDouble(clsDataSets.Tables[0].Rows[0]["times"]);

                sqlCommand.CommandText = "select max(createdt) from  aimotqualityinfoi where refno=@refno";
                // max() over no rows yields DBNull.Value rather than null, and its ToString() is
                // empty, so the trimmed-empty test below leaves expired true and forces a rebuild.
                maxdate = sqlCommand.ExecuteScalar();
                expired = true;
                if (maxdate != null && maxdate.ToString().TrimStart().TrimEnd() != "")
                {
                    _maxdate = Convert.ToDateTime(maxdate);
                    // times is read as minutes. For example, a newest createdt of 10:00 with times
                    // 30 stays fresh until 10:30 and is expired from then on. With times 0 the
                    // data is expired once the current time reaches the newest createdt.
                    expired = _maxdate.AddMinutes(_times) <= DateTime.Now;
                }
                if (expired)
                {
                    // The expiry check is repeated inside the lock because another caller may have
                    // finished a rebuild while this one was waiting. islock is a single static
                    // object, so rebuilds for different refno values also wait for each other
                    // within the process.
                    lock (islock)
                    {
                        maxdate = null;
                        // times comes again from the DataSet read at the start; only max(createdt)
                        // is queried afresh.
                        _times = renrato.Components.common.TypeCheck.ToDouble(clsDataSets.Tables[0].Rows[0]["times"]);

                        sqlCommand.CommandText = "select max(createdt) from  aimotqualityinfoi where refno=@refno";
                        maxdate = sqlCommand.ExecuteScalar();
                        expired = true;
                        if (maxdate != null && maxdate.ToString().TrimStart().TrimEnd() != "")
                        {
                            _maxdate = Convert.ToDateTime(maxdate);
                            expired = _maxdate.AddMinutes(_times) <= DateTime.Now;
                        }
                        if (expired)
                        {
                            // When isoutdata is false, the stored procedure does the rebuild. A
                            // DBNull isoutdata makes Convert.ToBoolean throw, which ends in the
                            // catch.
                            if (!Convert.ToBoolean(clsDataSets.Tables[0].Rows[0]["isoutdata"]))
                            {
                                sqlCommand.CommandType = CommandType.StoredProcedure;
                                sqlCommand.CommandText = "aimotqualityinfo_sp";
                                // The procedure gets its own @refno typed as VarChar(20). The
                                // text-form @refno is then restored so that the sort query at the
                                // end still binds.
                                sqlCommand.Parameters.Clear();
                                sqlCommand.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
                                sqlCommand.ExecuteNonQuery();
                                sqlCommand.CommandType = CommandType.Text;
                                sqlCommand.Parameters.Clear();
                                sqlCommand.Parameters.AddWithValue("@refno", refno ?? "");
                            }
                            else
                            {
                                // Without a shared directory number or a document number there is
                                // nothing to import. The transaction is rolled back before any
                                // detail row is touched.
                                if (clsDataSets.Tables[0].Rows.Count > 0 && clsDataSets.Tables[0].Rows[0]["hostno"].ToString() == "")
                                {
                                    com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlRollback(sqlCommand);
                                    return "error:請先選擇共享目錄!";
                                }
                                if (clsDataSets.Tables[0].Rows.Count > 0 && clsDataSets.Tables[0].Rows[0]["docno"].ToString() == "")
                                {
                                    com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlRollback(sqlCommand);
                                    return "error:請先選擇數據文檔!";
                                }
                                if (clsDataSets.Tables[0].Rows.Count > 0)
                                {
                                    // @hostno is added next to @refno, so the later delete on
                                    // @refno still finds its parameter.
                                    sqlCommand.Parameters.AddWithValue("@hostno", clsDataSets.Tables[0].Rows[0]["hostno"].ToString());
                                    sqlCommand.CommandText = "select hostname,directorydesc from aimdirsharedh where directoryno=@hostno";
                                    sqlCommand.CommandType = CommandType.Text;
                                    clsDataAdapter = new SqlDataAdapter(sqlCommand);
                                    DataSet clsSqlDataSet1 = new DataSet();
                                    clsDataAdapter.Fill(clsSqlDataSet1);

                                    // An unknown directory number ends the rebuild with an error
                                    // and leaves the old cache unchanged.
                                    if (clsSqlDataSet1.Tables[0].Rows.Count == 0)
                                    {
                                        com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlRollback(sqlCommand);
                                        return "error:共享目錄信息不存在!";
                                    }

                                    sqlCommand.Parameters.AddWithValue("@docno", clsDataSets.Tables[0].Rows[0]["docno"].ToString());
                                    // Document lines are read ordered by style, and only style "0"
                                    // lines are imported below.
                                    sqlCommand.CommandText = "select b.style,b.filename,b.workbook from aimdatadocseth a inner join aimdatadocseti b on a.docno=b.docno where a.docno=@docno order by b.style";
                                    sqlCommand.CommandType = CommandType.Text;
                                    clsDataAdapter = new SqlDataAdapter(sqlCommand);
                                    DataSet clsSqlDataSet2 = new DataSet();
                                    clsDataAdapter.Fill(clsSqlDataSet2);

                                    // A document set with no lines is reported as an error rather
                                    // than clearing the cache.
                                    if (clsSqlDataSet2.Tables[0].Rows.Count == 0)
                                    {
                                        com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlRollback(sqlCommand);
                                        return "error:數據文檔信息不存在";
                                    }


                                    // Old rows are deleted only after both lookups succeed. If a
                                    // later spreadsheet read fails, the rollback brings them back.
                                    sqlCommand.CommandText = "delete aimotqualityinfoi where refno=@refno";
                                    sqlCommand.ExecuteNonQuery();

                                    // The UNC root is built from the first row's first two
                                    // columns, the host name and the directory description. For
                                    // example, host "srv1" and description "data" give
                                    // \\srv1/data, and Path.Combine then appends the file name
                                    // with the platform separator.
                                    string strSharePath = "\\\\" + clsSqlDataSet1.Tables[0].Rows[0][0].ToString() + "/" + clsSqlDataSet1.Tables[0].Rows[0][1].ToString();

                                    string strPath1 = string.Empty;
                                    for (int k = 0; k < clsSqlDataSet2.Tables[0].Rows.Count; k++)
                                    {
                                        // Lines whose style is not "0" are skipped, so their files
                                        // are never opened.
                                        if (clsSqlDataSet2.Tables[0].Rows[k][0].ToString() == "0")
                                        {
                                            strPath1 = System.IO.Path.Combine(strSharePath, clsSqlDataSet2.Tables[0].Rows[k][1].ToString());
                                            // The third document column is passed to
                                            // ExcelHelper.Query together with the path. Every
                                            // column read by name below must exist in the returned
                                            // table, otherwise the indexer throws and the whole
                                            // rebuild is rolled back.
                                            DataTable blllist = ExcelHelper.Query(strPath1, clsSqlDataSet2.Tables[0].Rows[k][2].ToString());
                                            for (int i = 0; i < blllist.Rows.Count; i++)
                                            {

                                                sqlCommand.CommandText = "insert into aimotqualityinfoi(refno,custno,custname,billno,billnotype,batno,odno,partno,partdesc,sizes,qty,unitdesc,comment,note,remark,bafilename,odfilename,pdfilename,pdpicname) values (@refno,@custno,@custname,@billno,@billnotype,"
                                                    + "@batno,@odno,@partno,@partdesc,@sizes,@qty,"
                                                    + "@unitdesc,@comment,@note,@remark,"
                                                    + "@bafilename,@odfilename,@pdfilename,@pdpicname)";
                                                // Clearing for each row drops @hostno and @docno,
                                                // and @refno is re-added straight away. This leaves
                                                // @refno in place for the flag update and the final
                                                // select.
                                                sqlCommand.Parameters.Clear();
                                                sqlCommand.Parameters.AddWithValue("@refno", refno ?? "");
                                                // custno and billnotype are stored in upper case;
                                                // the other text columns are copied as read.
                                                sqlCommand.Parameters.AddWithValue("@custno", blllist.Rows[i]["custno"].ToString().ToUpper());
                                                sqlCommand.Parameters.AddWithValue("@custname", blllist.Rows[i]["custname"].ToString());
                                                sqlCommand.Parameters.AddWithValue("@billno", blllist.Rows[i]["billno"].ToString());
                                                sqlCommand.Parameters.AddWithValue("@billnotype", blllist.Rows[i]["billnotype"].ToString().ToUpper());
                                                sqlCommand.Parameters.AddWithValue("@batno", blllist.Rows[i]["batno"].ToString());
                                                sqlCommand.Parameters.AddWithValue("@odno", blllist.Rows[i]["odno"].ToString());
                                                sqlCommand.Parameters.AddWithValue("@partno", blllist.Rows[i]["partno"].ToString());
                                                sqlCommand.Parameters.AddWithValue("@partdesc", blllist.Rows[i]["partdesc"].ToString());
                                                sqlCommand.Parameters.AddWithValue("@sizes", blllist.Rows[i]["sizes"].ToString());
                                                // qty is the only imported column converted to a
                                                // number.
                                                sqlCommand.Parameters.AddWithValue("@qty", renrato.Components.common.TypeCheck.ToDouble(blllist.Rows[i]["qty"]));
                                                sqlCommand.Parameters.AddWithValue("@unitdesc", blllist.Rows[i]["unitdesc"].ToString());
                                                sqlCommand.Parameters.AddWithValue("@comment", blllist.Rows[i]["comment"].ToString());
                                                sqlCommand.Parameters.AddWithValue("@note", blllist.Rows[i]["note"].ToString());
                                                sqlCommand.Parameters.AddWithValue("@remark", blllist.Rows[i]["remark"].ToString());
                                                sqlCommand.Parameters.AddWithValue("@bafilename", blllist.Rows[i]["bafilename"].ToString());
                                                sqlCommand.Parameters.AddWithValue("@odfilename", blllist.Rows[i]["odfilename"].ToString());
                                                sqlCommand.Parameters.AddWithValue("@pdfilename", blllist.Rows[i]["pdfilename"].ToString());
                                                sqlCommand.Parameters.AddWithValue("@pdpicname", blllist.Rows[i]["pdpicname"].ToString());
                                                sqlCommand.ExecuteNonQuery();
                                            }
                                        }
                                    }

                                    if (clsSqlDataSet2.Tables[0].Rows.Count > 0)
                                    {
                                        // Each flag becomes 1 when its file name column is
                                        // non-empty. A NULL name gives 0, because NULL<>'' is not
                                        // true and the CASE falls to else.
                                        sqlCommand.CommandText = "update aimotqualityinfoi set isbapic=case when bafilename<>'' then 1 else 0 end,isodpic=case when odfilename<>'' then 1 else 0 end,ispdfile=case when pdfilename<>'' then 1 else 0 end,ispdpic=case when pdpicname<>'' then 1 else 0 end where refno=@refno";
                                        sqlCommand.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                    }
                }

                // Only "0", "1" and "2" add an ORDER BY. Any other value, or null, leaves _sortby
                // empty and the rows come back in no defined order. Only fixed text is appended,
                // never sortby itself.
                switch (sortby)
                {
                    case "0":
                        _sortby = " order by a.batno";
                        break;
                    case "1":
                        _sortby = " order by a.custno,a.batno";
                        break;
                    case "2":
                        _sortby = " order by a.custno,a.batno,a.partno";
                        break;
                }

                // This runs whether or not a rebuild happened, using the @refno left in the
                // parameter collection.
                sqlCommand.CommandText = "select a.* from aimotqualityinfoi a where a.refno=@refno" + _sortby;
                sqlCommand.CommandType = CommandType.Text;
                clsDataAdapter = new SqlDataAdapter(sqlCommand);
                DataSet clsDataSet = new DataSet();
                clsDataAdapter.Fill(clsDataSet);

                // The commit follows the final read, so the rebuilt rows and the returned rows
                // come from the same transaction.
                com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlCommit(sqlCommand);
                return renrato.Components.common.ConvertXml.NodesToAttributes2(clsDataSet);
            }
            catch (Exception e)
            {
                com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlRollback(sqlCommand);
                return "error:" + e.Message;
            }
        }
		#endregion

		#region GetRemotePic(string refno, string userno, string dbstr)
		/// <summary>
		/// Reads sub4 and sub6 from the first asycompany row and the user's stored password,
		/// decoded with ConvertXml.DeCode. It then builds a service URL from sub4 and sends the
		/// distinct part numbers of refno to queryPartsPic. The response is re-parsed and returned
		/// as XML text. Any exception, including an empty asycompany table or an unknown user,
		/// returns the bare message. The finally block releases the non-transactional command in
		/// every case.
		/// </summary>
		public static string GetRemotePic(string refno, string userno, string dbstr)
        {
            SqlDataAdapter clsDataAdapter = null;
            DataSet clsOutDataSet = new DataSet();
            object UserPassword = null;
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            SqlCommand sqlCommand = com.midarex.elvavan.DataAccessLayer.SqlHelper.GetCommand1(dbstr);
            try
            {
                sqlCommand.CommandText = "select sub4,sub6 from asycompany";
                sqlCommand.CommandType = CommandType.Text;
                clsDataAdapter = new SqlDataAdapter(sqlCommand);
                clsOutDataSet = new DataSet();
                clsDataAdapter.Fill(clsOutDataSet);

                if (clsOutDataSet.Tables.Count == 1)
                {
                    string sub4 = clsOutDataSet.Tables[0].Rows[0][0].ToString();
                    string sub6 = clsOutDataSet.Tables[0].Rows[0][1].ToString();

                    sqlCommand.Parameters.AddWithValue("@userno", userno ?? "");
                    sqlCommand.CommandText = "select password from asyuser where userno=@userno";
                    // For an unknown userno, ExecuteScalar returns null and the next line's
                    // ToString throws, which ends in the catch.
                    UserPassword = sqlCommand.ExecuteScalar();
                    string USERPASSWORD = UserPassword.ToString();
                    USERPASSWORD = renrato.Components.common.ConvertXml.DeCode(USERPASSWORD);

                    string sUrl = string.Empty;
                    if (sub4 != null)
                    {
                        sUrl = sub4.Trim();
                    }
                    if (sUrl.StartsWith("/"))
                    {
                        sUrl = sUrl.Substring(1);
                    }
                    if (!(sUrl.ToLower().StartsWith("http://") || sUrl.ToLower().StartsWith("https://")))
                    {
                        sUrl = "http://" + sUrl;
                    }
                    if (sUrl.EndsWith("/"))
                    {
                        sUrl = sUrl + "services/TPSService?wsdl";
                    }
                    else
                    {
                        sUrl = sUrl + "/services/TPSService?wsdl";
                    }

                    // @userno stays in the collection next to @refno; only @refno is used by this
                    // query.
                    sqlCommand.Parameters.AddWithValue("@refno", refno ?? "");
                    sqlCommand.CommandText = "select distinct partno from aimotqualityinfoi where refno=@refno";
                    sqlCommand.CommandType = CommandType.Text;
                    clsDataAdapter = new SqlDataAdapter(sqlCommand);
                    DataSet clsDataSet = new DataSet();
                    clsDataAdapter.Fill(clsDataSet);
                    // The result becomes an <xml> element with one <row partno="..."/> per
                    // distinct part number.
                    System.Xml.XmlDocument xmlPartNo = NodesToAttributes(clsDataSet);

                    GetoutdataXml objwsdl = new GetoutdataXml();
                    objwsdl.Url = sUrl;

                    // If the service reply is not well-formed XML, LoadXml throws and the message
                    // is returned in place of XML.
                    xmlDoc.LoadXml(objwsdl.queryPartsPic(sub6, userno, USERPASSWORD, xmlPartNo.InnerXml));

                    return xmlDoc.InnerXml;
                }
                else
                {
                    return "";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            finally
            {
                com.midarex.elvavan.DataAccessLayer.SqlHelper.EndCommand(sqlCommand);
            }
        }
		#endregion

        /// <summary>
        /// Two reads feed ConvertXml.AddChildNodes: a single refno row as the parent, and every
        /// user row for refno with its lname from asyuser as username. The left join keeps users
        /// that are missing from asyuser, with a null username. Any exception returns the literal
        /// "error".
        /// </summary>
        public static string GetUser(string refno, string DBStr)
        {

            System.Xml.XmlDocument clsXml = new System.Xml.XmlDocument();
            try
            {
                string sqlstr = "select top 1 refno from aimotqualityinfouser where refno=@refno";
                DataSet clsDataSet1 = com.midarex.elvavan.DataAccessLayer.SqlHelper.ExecuteDataset(DBStr, CommandType.Text, sqlstr, new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });
                sqlstr = "select a.*,b.lname as username from aimotqualityinfouser a left outer join asyuser b on a.userno=b.userno "
                  + " where refno=@refno";
                DataSet clsDataSet2 = com.midarex.elvavan.DataAccessLayer.SqlHelper.ExecuteDataset(DBStr, CommandType.Text, sqlstr, new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });
                clsXml = renrato.Components.common.ConvertXml.AddChildNodes(clsDataSet1, clsDataSet2);
                clsDataSet1.Dispose();
                clsDataSet2.Dispose();
                return clsXml.InnerXml;
            }
            catch
            {
                return "error";
            }
        }

        /// <summary>
        /// Replaces the whole user list of refno: all existing rows are deleted, then each nested
        /// z:row is inserted. When the outer row's editmode is "3", only the delete runs. Success
        /// returns "ok:" plus refno; failure rolls back and returns "10".
        /// </summary>
        public static string SaveUser(System.Xml.XmlDocument lDom, string DBStr)
        {
            System.Xml.XmlElement clsXmlElement;
            string refno = "";
            SqlCommand sqlCommand = com.midarex.elvavan.DataAccessLayer.SqlHelper.GetTranCommand1(DBStr);
            try
            {
                sqlCommand.CommandType = CommandType.Text;
                System.Xml.XmlNamespaceManager _xmlNamespaceManager = renrato.Components.common.ConvertXml.getNamespaceManager_rsz(lDom.NameTable);

                // The first z:row in document order is taken as the outer row that carries refno
                // and editmode. The user rows are the z:row elements nested inside a z:row.
                clsXmlElement = (System.Xml.XmlElement)lDom.SelectSingleNode("//z:row", _xmlNamespaceManager);
                refno = clsXmlElement.GetAttribute("refno");

                sqlCommand.Parameters.Clear();
                sqlCommand.Parameters.AddWithValue("@refno", refno);
                sqlCommand.CommandText = "delete aimotqualityinfouser where refno=@refno";
                sqlCommand.ExecuteNonQuery();

                System.Xml.XmlNodeList userlist = lDom.SelectNodes("//z:row/z:row", _xmlNamespaceManager);
                // editmode is read here, before the loop reassigns clsXmlElement to each user row.
                if (clsXmlElement.GetAttribute("editmode") != "3")
                {
                    for (int i = 0; i < userlist.Count; i++)
                    {
                        clsXmlElement = (System.Xml.XmlElement)userlist[i];
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.AddWithValue("@refno", refno);
                        // sortno is taken from the row's tmpid attribute, so the list order comes
                        // from the client.
                        sqlCommand.Parameters.AddWithValue("@sortno", clsXmlElement.GetAttribute("tmpid"));
                        sqlCommand.Parameters.AddWithValue("@userno", clsXmlElement.GetAttribute("userno"));
                        sqlCommand.Parameters.AddWithValue("@display", clsXmlElement.GetAttribute("display"));
                        sqlCommand.Parameters.AddWithValue("@lasteditby", clsXmlElement.GetAttribute("lasteditby"));
                        sqlCommand.CommandText = "insert aimotqualityinfouser(refno,sortno,userno,display,lasteditby)values(@refno,@sortno,@userno,@display,@lasteditby)";
                        sqlCommand.ExecuteNonQuery();
                    }
                }

                com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlCommit(sqlCommand);
                return "ok:" + refno;
            }
            catch (Exception)
            {
                com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlRollback(sqlCommand);
                return "10";
            }
        }

        /// <summary>
        /// Returns "one" when the user may see refno, "none" when not, and "error" on an exception,
        /// including a null userno failing at Trim. "supervisor", in any letter case and with
        /// surrounding spaces, passes without a query. Other users need a row with display=1. The
        /// finally block releases the command even on the early return.
        /// </summary>
        public static string CheckUser(string refno, string userno, string DBStr)
        {
            SqlCommand sqlCommand = com.midarex.elvavan.DataAccessLayer.SqlHelper.GetCommand1(DBStr);
            try
            {
                if (userno.Trim().ToLower() == "supervisor")
                {
                    return "one";
                }
                else
                {
                    sqlCommand.Parameters.AddWithValue("@refno", refno ?? "");
                    sqlCommand.Parameters.AddWithValue("@userno", userno);
                    sqlCommand.CommandText = "select * from aimotqualityinfouser where refno=@refno and userno=@userno and display=1";
                    // ExecuteScalar returns null only when no row matches; any matching row,
                    // whatever its first column holds, counts as visible.
                    if (sqlCommand.ExecuteScalar() == null)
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
                com.midarex.elvavan.DataAccessLayer.SqlHelper.EndCommand(sqlCommand);
            }
        }

        #region ###########加密和解密############
        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="strText">需要加密的字符</param>
        /// <returns>加密后的字符</returns>
        public static string DesEncrypt(string strText)
        {
            // A missing setting makes strEncrKey null; the PadLeft call then throws and the
            // message is returned in place of ciphertext.
            string strEncrKey = ConfigurationManager.AppSettings["VAimotqualityinfo.DesKey"];
            byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
            try
            {
                // DES needs an 8-byte key. PadLeft adds leading spaces up to 8 characters, so
                // "abc" becomes five spaces followed by "abc". A longer key, or multibyte UTF-8
                // characters, gives more than 8 bytes, and CreateEncryptor then throws into the
                // catch.
                byte[] rgbKey = Encoding.UTF8.GetBytes(strEncrKey.PadLeft(8));
                System.Security.Cryptography.DESCryptoServiceProvider DES = new System.Security.Cryptography.DESCryptoServiceProvider();
                byte[] inputByteArray = Encoding.UTF8.GetBytes(strText);
                System.IO.MemoryStream mStream = new System.IO.MemoryStream();
                System.Security.Cryptography.CryptoStream cStream = new System.Security.Cryptography.CryptoStream(mStream, DES.CreateEncryptor(rgbKey, IV), System.Security.Cryptography.CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                // The ciphertext is returned as Base64, which is the form DesDecrypt expects.
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="strText">需要解密的字符</param>
        /// <returns>解密后的字符</returns>
        public static string DesDecrypt(string strText)
        {
            try
            {
                // Decryption succeeds only with the same configured key and the same IV bytes as
                // DesEncrypt. With a different key or damaged input, FlushFinalBlock or
                // FromBase64String throws, and the exception message is returned as if it were
                // plaintext.
                string strEncrKey = ConfigurationManager.AppSettings["VAimotqualityinfo.DesKey"];
                byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
                byte[] inputByteArray = new byte[strText.Length];
                byte[] rgbKey = Encoding.UTF8.GetBytes(strEncrKey.PadLeft(8));
                System.Security.Cryptography.DESCryptoServiceProvider DES = new System.Security.Cryptography.DESCryptoServiceProvider();
                inputByteArray = Convert.FromBase64String(strText);
                System.IO.MemoryStream mStream = new System.IO.MemoryStream();
                System.Security.Cryptography.CryptoStream cStream = new System.Security.Cryptography.CryptoStream(mStream, DES.CreateDecryptor(rgbKey, IV), System.Security.Cryptography.CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        #endregion

        /// <summary>
        /// Two DBNull values count as equal, a single DBNull never equals a value, and otherwise
        /// object.Equals decides, so boxed values of different types do not match.
        /// </summary>
        private static bool ColumnEqual(object objectA, object objectB)
        {
            if (objectA == DBNull.Value && objectB == DBNull.Value)
                return true;
            if (objectA == DBNull.Value || objectB == DBNull.Value)
                return false;
            return (objectA.Equals(objectB));
        }

        /// <summary>
        /// Builds a one-column table of the distinct values of fieldName from the first table.
        /// Select("", fieldName) sorts the rows so equal values sit next to each other, and a value
        /// is kept only when it differs from the previous one. For example, 3, 1, 3 sorts to 1, 3,
        /// 3 and yields 1, 3. Because lastValue starts as null, the first row is always added.
        /// </summary>
        private static DataTable SelectDistinct(DataSet ds, string fieldName)
        {
            DataTable resultTable = new DataTable();
            resultTable.Columns.Add(fieldName, ds.Tables[0].Columns[fieldName].DataType);
            object lastValue = null;
            foreach (DataRow dr in ds.Tables[0].Select("", fieldName))
            {
                if (lastValue == null || !(ColumnEqual(lastValue, dr[fieldName])))
                {
                    lastValue = dr[fieldName];
                    resultTable.Rows.Add(new object[] { lastValue });
                }
            }
            return resultTable;
        }

        /// <summary>
        /// A DataSet filled by a SqlDataAdapter names its first table "Table", so each of its rows
        /// appears as a Table element in the XmlDataDocument view that the overload below reads.
        /// </summary>
        private static System.Xml.XmlDocument NodesToAttributes(DataSet ds)
        {
            System.Xml.XmlDataDocument xmldoc = new System.Xml.XmlDataDocument(ds);

            return NodesToAttributes(xmldoc);
        }

        /// <summary>
        /// Turns each Table element into a &lt;row&gt; under a new &lt;xml&gt; root, with one
        /// attribute per child element. For example,
        /// &lt;Table&gt;&lt;partno&gt;P1&lt;/partno&gt;&lt;/Table&gt; becomes &lt;row
        /// partno="P1"/&gt;. Columns that are null produce no child element and so no attribute. If
        /// two children share a name, the later one overwrites the earlier.
        /// </summary>
        private static System.Xml.XmlDocument NodesToAttributes(System.Xml.XmlDocument xmldoc)
        {
            string xmlstr = "<xml></xml>";
            System.Xml.XmlNode xn = null;
            System.Xml.XmlNode xtmp = null;
            System.Collections.IEnumerator ienum = null;
            System.Xml.XmlElement xe = null;
            System.Xml.XmlDocument xmlnew = new System.Xml.XmlDocument();
            xmlnew.Load(new System.IO.StringReader(xmlstr));
            System.Xml.XmlNodeList nl = xmldoc.SelectNodes("//Table");
            System.Collections.IEnumerator inum = nl.GetEnumerator();
            while (inum.MoveNext())
            {
                xn = (System.Xml.XmlNode)inum.Current;
                ienum = xn.GetEnumerator();
                xe = xmlnew.CreateElement("row");
                while (ienum.MoveNext())
                {
                    xtmp = (System.Xml.XmlNode)ienum.Current;
                    xe.SetAttribute(xtmp.Name, xtmp.InnerText);
                }
                xmlnew.DocumentElement.AppendChild(xe);
            }
            xmldoc = null;
            return xmlnew;
        }

        /// <summary>
        /// GetRpt's rebuild lock; it is shared by every refno and every caller in the process.
        /// </summary>
        private static object islock = new object();
    }
}
