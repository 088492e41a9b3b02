/*
 * Stores, rebuilds and pages a progress report keyed by refno. A header row in apdProcessInfoh
 * holds the filters, colour flags, refresh interval and paging settings; apdProcessInfoi holds the
 * report items; apdProcessInfoii holds detail rows linked to items through oseqno. SaveItem writes
 * or deletes the header and marks items stale, which makes the next GetRpt call re-analyse them;
 * GetRpt can also rebuild items through a stored procedure or from spreadsheet files, then
 * flattens each item's visible details into numbered attributes. GetbRptSub does the same
 * flattening for one item, while GetUser, SaveUser and CheckUser maintain and test the per-report
 * user list. SaveItem, GetRpt and SaveUser run on a command from GetTranCommand1 and end in
 * SqlCommit or SqlRollback; most methods report failure as a returned string rather than an
 * exception.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Data.Common ;
using System.IO ;
using renrato.Components.common;
using com.midarex.elvavan.DataAccessLayer;
using System.Security.Cryptography;
using System.Text;
using System.Collections ;


namespace renrato.Components.IM
{
	/// <summary>
	/// VAimProcessInfo 的摘要说明
	/// </summary>
    public class VAimProcessInfo
    {
        /// <summary>
        /// Function code that scopes this report's rows in aimviewuserinfo. It is read only by the
        /// delete branch of SaveItem, so view settings stored under other function codes for the
        /// same refno are left alone.
        /// </summary>
        protected const string Funcno = "IM_MANAGE_PROCESSINFO";
		public VAimProcessInfo()
		{
		}

        /// <summary>
        /// Makes a value fit inside a single-quoted SQL literal by doubling each quote, so a'b
        /// becomes a''b, and turns null into an empty string so concatenation never meets null.
        /// GetRpt applies it to refno and the date filters it splices into query text; typed
        /// stored-procedure parameters receive the raw refno instead, because parameters need no
        /// quote doubling.
        /// </summary>
        private static string SqlStr(string value)
        {
            if (value == null)
            {
                return "";
            }
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Reads the whole header row for one report through a parameterized query, so refno needs
        /// no escaping here, and renders the result with ConvertXml.NodesToAttributes2. An
        /// exception comes back as its bare message through the same string the XML uses, so
        /// callers must check the content to tell the two apart.
        /// </summary>
        public static string Getitem(string refno, string dbstr)
        {
            try
            {
                DataSet ds = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, "select * from apdProcessInfoh where refno=@refno", new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });
                return ConvertXml.NodesToAttributes2(ds);
            }
            catch (Exception err)
            {
                return err.Message;
            }
        }

        /// <summary>
        /// 保存進度報表設定
        /// </summary>
        /// <param name="xmldoc"></param>
        /// <param name="dbstr"></param>
        /// <returns></returns>
        public static string SaveItem(XmlDocument xmldoc, string dbstr)
        {
            // SaveItem handles one header row whose editmode attribute picks the action: 1
            // inserts, 2 updates and marks the items stale, 3 deletes the report with its items,
            // detail rows and view settings. It returns ok: followed by the refno on success, and
            // the bare exception message after a rollback.
            string strSql = "";
            string refno = "";
            string strd1 = "";
            string strd2 = "";
            string strd3 = "";
            string strd4 = "";

            // Every statement below runs through this one command. Each path must end in SqlCommit
            // or SqlRollback, so any early return added later needs one of those calls first.
            SqlCommand objCommand = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                // Doubling every quote in the serialized XML and then reloading it means each
                // attribute read below already has its quotes doubled. Placed between quotes in
                // the SQL text, such a value reads back on the server as the original. The reload
                // is needed because the replacement works on text, not on the DOM.
                StringBuilder strxmldoc = new StringBuilder(xmldoc.InnerXml);
                strxmldoc = strxmldoc.Replace("'", "''");
                xmldoc.LoadXml(strxmldoc.ToString());
                XmlNamespaceManager mgr = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
                // Only the first z:row under rs:data is saved. If there is none, Item is null and
                // the first GetAttribute throws, which leads to the rollback and a returned
                // exception message.
                XmlElement Item = (XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row", mgr);
                // Each date filter keeps at most its first ten characters, so a value shaped like
                // yyyy-MM-ddTHH:mm:ss is stored as yyyy-MM-dd. Values of ten characters or fewer,
                // empty ones included, pass through unchanged. strd1 to strd4 feed both the insert
                // and the update.
                if (Item.GetAttribute("fromdate").Length > 10)
                    strd1 = Item.GetAttribute("fromdate").Substring(0, 10);
                else
                    strd1 = Item.GetAttribute("fromdate");

                if (Item.GetAttribute("todate").Length > 10)
                    strd2 = Item.GetAttribute("todate").Substring(0, 10);
                else
                    strd2 = Item.GetAttribute("todate");

                if (Item.GetAttribute("fromduedt").Length > 10)
                    strd3 = Item.GetAttribute("fromduedt").Substring(0, 10);
                else
                    strd3 = Item.GetAttribute("fromduedt");

                if (Item.GetAttribute("toduedt").Length > 10)
                    strd4 = Item.GetAttribute("toduedt").Substring(0, 10);
                else
                    strd4 = Item.GetAttribute("toduedt");

                // refno is kept separately so the success text can echo it, even when editmode
                // matches no case below.
                refno = Item.GetAttribute("refno");
            //儲存表頭信息
                switch (Item.GetAttribute("editmode"))
                {
                    case "1": //新增
                        strSql = "insert into apdProcessInfoh(refno,fromcustno,tocustno,fromdate,todate,fromduedt,toduedt,frompartno,topartno,remark,createby,lasteditby,times,pagetime,days,histday,"
                            + "sortby,isgreen,isblue,isyellow,isred,frombatno,tobatno,cwidth,ranks,ifshowppartno,levs,routetype1,routetype2,pagesize,ifshowpdqty,ifshownoqty,iscustname,"
                            + "isodref,isoutdata,hostseqno,docno,fvendno,tvendno,isordoutqty) "
                            + "values(N'" + Item.GetAttribute("refno")
                            + "',N'" + Item.GetAttribute("fromcustno")
                            + "',N'" + Item.GetAttribute("tocustno")
                            + "',N'" + strd1
                            + "',N'" + strd2
                            + "',N'" + strd3
                            + "',N'" + strd4
                            + "',N'" + Item.GetAttribute("frompartno")
                            + "',N'" + Item.GetAttribute("topartno")
                            + "',N'" + Item.GetAttribute("remark")
                            + "',N'" + Item.GetAttribute("createby")
                            + "',N'" + Item.GetAttribute("lasteditby")
                            + "'," + TypeCheck.ToDouble(Item.GetAttribute("times"))
                            + "," + TypeCheck.ToDouble(Item.GetAttribute("pagetime"))
                            + "," + TypeCheck.ToDouble(Item.GetAttribute("days"))
                            + "," + TypeCheck.ToDouble(Item.GetAttribute("histday"))
                            + ",'" + Item.GetAttribute("lsortby")
                            + "','" + Item.GetAttribute("isgreen")
                            + "','" + Item.GetAttribute("isblue")
                            + "','" + Item.GetAttribute("isyellow")
                            + "','" + Item.GetAttribute("isred")
                            + "','" + Item.GetAttribute("frombatno")
                            + "','" + Item.GetAttribute("tobatno")
                            + "'," + TypeCheck.ToDouble(Item.GetAttribute("cwidth"))
                            + "," + TypeCheck.ToDouble(Item.GetAttribute("ranks"))
                            + ",'" + Item.GetAttribute("ifshowppartno")
                            + "'," + TypeCheck.ToDouble(Item.GetAttribute("levs"))
                            + ",'" + Item.GetAttribute("routetype1")
                            + "','" + Item.GetAttribute("routetype2")
                            + "'," + TypeCheck.ToDouble(Item.GetAttribute("pagesize"))
                            + ",'" + Item.GetAttribute("ifshowpdqty")
                            + "','" + Item.GetAttribute("ifshownoqty")
                            + "','" + Item.GetAttribute("iscustname")
                            + "','" + Item.GetAttribute("isodref")
                            + "','" + Item.GetAttribute("isoutdata")
                            + "','" + Item.GetAttribute("hostseqno")
                            + "','" + Item.GetAttribute("docno")
                            + "','" + Item.GetAttribute("fvendno")
                            + "','" + Item.GetAttribute("tvendno")
                            + "'," + TypeCheck.ToDouble(Item.GetAttribute("isordoutqty"))
                            + ")";

                        objCommand.CommandText = strSql;
                        objCommand.ExecuteNonQuery();
                        break;
                    // Edit mode 2 rewrites every setting of the header matched by refno and stamps
                    // lasteditdt with the server clock, leaving createby untouched. If no header
                    // matches, nothing is updated but the transaction still commits and returns
                    // ok.
                    case "2": //修改
                        strSql = "update apdProcessInfoh set fromcustno=N'" + Item.GetAttribute("fromcustno")
                            + "',tocustno=N'" + Item.GetAttribute("tocustno")
                            + "',fromdate=N'" + strd1
                            + "',todate=N'" + strd2
                            + "',fromduedt=N'" + strd3
                            + "',toduedt=N'" + strd4
                            + "',frompartno=N'" + Item.GetAttribute("frompartno")
                            + "',topartno=N'" + Item.GetAttribute("topartno")
                            + "',remark=N'" + Item.GetAttribute("remark")
                            + "',lasteditby=N'" + Item.GetAttribute("lasteditby")
                            + "',times=" + TypeCheck.ToDouble(Item.GetAttribute("times"))
                            + ",pagetime=" + TypeCheck.ToDouble(Item.GetAttribute("pagetime"))
                            + ",days=" + TypeCheck.ToDouble(Item.GetAttribute("days"))
                            + ",sortby = '" + Item.GetAttribute("lsortby")
                            + "',histday=" + TypeCheck.ToDouble(Item.GetAttribute("histday"))
                            + ",isgreen='" + Item.GetAttribute("isgreen")
                            + "',isblue='" + Item.GetAttribute("isblue")
                            + "',isyellow='" + Item.GetAttribute("isyellow")
                            + "',isred='" + Item.GetAttribute("isred")
                            + "',frombatno='" + Item.GetAttribute("frombatno")
                            + "',tobatno='" + Item.GetAttribute("tobatno")
                            + "',cwidth=" + TypeCheck.ToDouble(Item.GetAttribute("cwidth"))
                            + ",ranks=" + TypeCheck.ToDouble(Item.GetAttribute("ranks"))
                            + ",ifshowppartno='" + Item.GetAttribute("ifshowppartno")
                            + "',levs=" + TypeCheck.ToDouble(Item.GetAttribute("levs"))
                            + ",routetype1='" + Item.GetAttribute("routetype1")
                            + "',routetype2='" + Item.GetAttribute("routetype2")
                            + "',pagesize=" + TypeCheck.ToDouble(Item.GetAttribute("pagesize"))
                            + ",ifshowpdqty='" + Item.GetAttribute("ifshowpdqty")
                            + "',ifshownoqty='" + Item.GetAttribute("ifshownoqty")
                            + "',iscustname='" + Item.GetAttribute("iscustname")
                            + "',isodref='" + Item.GetAttribute("isodref")
                            + "',isoutdata='" + Item.GetAttribute("isoutdata")
                            + "',hostseqno='" + Item.GetAttribute("hostseqno")
                            + "',docno='" + Item.GetAttribute("docno")
                            + "',fvendno='" + Item.GetAttribute("fvendno")
                            + "',tvendno='" + Item.GetAttribute("tvendno")
                            + "',isordoutqty=" + TypeCheck.ToDouble(Item.GetAttribute("isordoutqty"))
                            + ",lasteditdt=getdate() where refno='" + Item.GetAttribute("refno") + "'";
                        objCommand.CommandText = strSql;
                        objCommand.ExecuteNonQuery();

                        // Setting createdt to the year-1900 marker on every item of the report
                        // makes them stale. GetRpt skips re-analysis only when the oldest createdt
                        // in its page window is not in year 1900, so after a settings change the
                        // next report request recomputes the rows.
                        objCommand.CommandText = "update apdProcessInfoi set createdt='1900-01-01' where refno='" + Item.GetAttribute("refno") + "'";
                        objCommand.ExecuteNonQuery();
                        break;
                    // Edit mode 3 removes the header, its items, their detail rows and this
                    // function's view settings in one transaction, so a failure in any of the four
                    // deletes rolls all of them back.
                    case "3": //刪除
                        objCommand.CommandText = "delete apdProcessInfoh where refno='" + Item.GetAttribute("refno") + "'";
                        objCommand.ExecuteNonQuery();

                        objCommand.CommandText = "delete apdProcessInfoi where refno='" + Item.GetAttribute("refno") + "'";
                        objCommand.ExecuteNonQuery();

                        objCommand.CommandText = "delete apdProcessInfoii where refno='" + Item.GetAttribute("refno") + "'";
                        objCommand.ExecuteNonQuery();

                        objCommand.CommandText = "delete aimviewuserinfo where refno='" + Item.GetAttribute("refno") + "' and funcno='" + Funcno + "'";
                        objCommand.ExecuteNonQuery();
                        break;
                }

                // An editmode outside 1 to 3 runs no statement but still reaches the commit and
                // reports success.
                SqlHelper.SqlCommit(objCommand);
                return "ok:" + refno;
            }
            catch (Exception err)
            {
                // Failure text is the bare exception message with no prefix, so callers detect
                // success by the ok: prefix.
                SqlHelper.SqlRollback(objCommand);
                return err.Message; ;
            }
        }

        /// <summary>
        /// 進度報表,數據產生
        /// </summary>
        /// <param name="refno"></param>
        /// <param name="dbstr"></param>
        /// <returns></returns>
        public static string GetRpt(string refno, string fromdate, string todate, string fromduedt, string toduedt, string sortby, string isoutdata, int pageno, int pagesize, string analysistype, string dbstr)
        {
            // GetRpt builds one page of the report. The header row read first supplies times,
            // ranks, the colour flags, isoutdata and sortby for every later step. When
            // analysistype is 0 the items are rebuilt first. The page window is then re-analysed
            // if stale, pageno is moved back when it lies past the end, and the page's items come
            // back as XML with their visible details flattened into numbered attributes and a
            // pageinfo element added.
            SqlDataAdapter objDataAdapter = null;
            XmlDocument XmlDoc = new XmlDocument();
            XmlDocument XmlDoc1 = new XmlDocument();
            XmlElement ele;
            XmlElement ele1;
            XmlNodeList nodelistr;
            Double times = 0;
            DateTime dt;
            Object resultobj = null;
            // lrefno is the quote-doubled form used inside query text; the raw refno goes only
            // into typed parameters.
            string lrefno = SqlStr(refno);

            // All reads, writes and procedure calls of this method share this command. It is
            // passed to SqlRollback on every early return and in the catch, and to SqlCommit at
            // the end.
            SqlCommand TranCommand = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                //讀取參數
                TranCommand.CommandText = "select hostseqno,docno,times,ranks,isgreen,isblue,isyellow,isred,isoutdata,sortby from apdProcessInfoh where refno='" + lrefno + "'";
                TranCommand.CommandType = CommandType.Text;

                objDataAdapter = new SqlDataAdapter(TranCommand);
                DataSet dsh = new DataSet();
                // dsh holds the header settings. Its first row is consulted for each later
                // decision, including after a rebuild.
                objDataAdapter.Fill(dsh);

                // Rebuild mode first stores the caller's date range on the header. The procedure
                // call below passes refno alone, so this saved header is the only route by which
                // the new range accompanies that call.
                if (analysistype == "0")
                {
                    TranCommand.CommandText = "update apdProcessInfoh set fromdate='" + SqlStr(fromdate)
                        + "',fromduedt='" + SqlStr(fromduedt)
                        + "',todate='" + SqlStr(todate)
                        + "',toduedt='" + SqlStr(toduedt)
                        + "'  where refno='" + lrefno + "'";
                    TranCommand.ExecuteNonQuery();

                    // When isoutdata on the header is false, aimProcessInfo_sp rebuilds the items
                    // inside the database. When it is true, they are imported from spreadsheet
                    // files. After every procedure call the parameters are cleared and CommandType
                    // is set back to Text, so the next text query does not carry stale parameters.
                    if (Convert.ToBoolean(dsh.Tables[0].Rows[0]["isoutdata"]) == false)
                    {
                        TranCommand.CommandType = CommandType.StoredProcedure;
                        TranCommand.CommandText = "aimProcessInfo_sp";
                        TranCommand.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
                        TranCommand.ExecuteNonQuery();
                        TranCommand.CommandType = CommandType.Text;
                        TranCommand.Parameters.Clear();
                    }
                    else
                    {
                        // The import needs both a shared directory and a data document set on the
                        // header. If either is blank the method rolls back, which also undoes the
                        // date update, and returns a message instead of XML.
                        if (dsh.Tables[0].Rows.Count > 0 && dsh.Tables[0].Rows[0]["hostseqno"].ToString() == "")
                        {
                            SqlHelper.SqlRollback(TranCommand);
                            return "請先選擇共享目錄!";
                        }
                        if (dsh.Tables[0].Rows.Count > 0 && dsh.Tables[0].Rows[0]["docno"].ToString() == "")
                        {
                            SqlHelper.SqlRollback(TranCommand);
                            return "請先選擇數據文檔!";
                        }

                        // The host name and directory description of the shared directory form the
                        // file root below. If no row is found, the import is aborted.
                        TranCommand.CommandText = "select hostname,directorydesc from aimdirsharedh where directoryno='" + dsh.Tables[0].Rows[0]["hostseqno"] + "'";
                        TranCommand.CommandType = CommandType.Text;
                        objDataAdapter = new SqlDataAdapter(TranCommand);
                        DataSet dsh1 = new DataSet();
                        objDataAdapter.Fill(dsh1);
                        if (dsh1.Tables[0].Rows.Count == 0)
                        {
                            SqlHelper.SqlRollback(TranCommand);
                            return "共享目錄信息不存在!";
                        }

                        // The data document lists its files with a style code and a workbook
                        // value, ordered by style. If the document has no files, the import is
                        // aborted.
                        TranCommand.CommandText = "select b.style,b.filename,b.workbook from aimdatadocseth a inner join aimdatadocseti b on a.docno=b.docno where a.docno='" + dsh.Tables[0].Rows[0]["docno"] + "' order by b.style";
                        TranCommand.CommandType = CommandType.Text;
                        objDataAdapter = new SqlDataAdapter(TranCommand);
                        DataSet dso = new DataSet();
                        objDataAdapter.Fill(dso);
                        if (dso.Tables[0].Rows.Count == 0)
                        {
                            SqlHelper.SqlRollback(TranCommand);
                            return "數據文檔信息不存在";
                        }

                        // Existing items and detail rows for the report are deleted first, so the
                        // import replaces them instead of appending to them.
                        TranCommand.CommandText = "delete apdProcessInfoi where refno='" + lrefno + "'";
                        TranCommand.ExecuteNonQuery();

                        TranCommand.CommandText = "delete apdProcessInfoii where refno='" + lrefno + "'";
                        TranCommand.ExecuteNonQuery();

                        //開始插入數據
                        string gs_glServerName, tabstr, markstr;
                        // Column 0 (the host name) and column 1 (the directory description) are
                        // joined as two leading backslashes, the host, a forward slash and the
                        // description. Path.Combine then appends each file name to that root.
                        gs_glServerName = "\\\\" + dsh1.Tables[0].Rows[0][0].ToString() + "/" + dsh1.Tables[0].Rows[0][1].ToString();
                        tabstr = string.Empty;
                        // ht maps each imported order row's own seqno cell to the new Guid string
                        // generated for it. The detail pass uses it to turn spreadsheet links into
                        // item keys.
                        Hashtable ht = new Hashtable();
                        // The first pass reads only style 0 files, the order rows. It must finish
                        // before the second pass so every order seqno is in ht by the time detail
                        // rows are matched, whatever the file order.
                        for (int i = 0; i < dso.Tables[0].Rows.Count; i++)
                        {
                            if (dso.Tables[0].Rows[i][0].ToString() == "0")
                            {
                                tabstr = System.IO.Path.Combine(gs_glServerName, dso.Tables[0].Rows[i][1].ToString());
                                markstr = dso.Tables[0].Rows[i][2].ToString();

                                // The returned table must have every column named below. A DataRow
                                // indexer given an unknown column name throws, which rolls back
                                // the whole rebuild.
                                DataTable ordwt1 = ExcelHelper.Query(tabstr, markstr);
                                for (int j = 0; j < ordwt1.Rows.Count; j++)
                                {
                                    // Each imported row gets a fresh Guid as its item seqno, so
                                    // re-importing the same file yields new keys every time.
                                    System.Guid seqno = System.Guid.NewGuid();
                                    string seqnostr = seqno.ToString();

                                    TranCommand.CommandText = "insert into apdProcessInfoi(refno,custno,odno,batno,partno,ordqty,duedt,odref,seqno,custname,partdesc,sizes) values (@refno,@custno,@odno,@batno,@partno,@ordqty,@duedt,@odref,@seqno,@custname,@partdesc,@sizes)";
                                    TranCommand.Parameters.Clear();
                                    TranCommand.Parameters.AddWithValue("@refno", refno ?? "");
                                    TranCommand.Parameters.AddWithValue("@custno", ordwt1.Rows[j]["custno"].ToString());
                                    TranCommand.Parameters.AddWithValue("@odno", ordwt1.Rows[j]["odno"].ToString());
                                    TranCommand.Parameters.AddWithValue("@batno", ordwt1.Rows[j]["batno"].ToString());
                                    TranCommand.Parameters.AddWithValue("@partno", ordwt1.Rows[j]["partno"].ToString());
                                    TranCommand.Parameters.AddWithValue("@ordqty", TypeCheck.ToDouble(ordwt1.Rows[j]["ordqty"]));
                                    // duedt is converted with Convert.ToDateTime and stored as
                                    // yyyy-MM-dd text. An empty or unparseable cell throws and
                                    // aborts the rebuild.
                                    TranCommand.Parameters.AddWithValue("@duedt", Convert.ToDateTime(ordwt1.Rows[j]["duedt"]).ToString("yyyy-MM-dd"));
                                    TranCommand.Parameters.AddWithValue("@odref", ordwt1.Rows[j]["odref"].ToString());
                                    TranCommand.Parameters.AddWithValue("@seqno", seqnostr);
                                    TranCommand.Parameters.AddWithValue("@custname", ordwt1.Rows[j]["custname"].ToString());
                                    TranCommand.Parameters.AddWithValue("@partdesc", ordwt1.Rows[j]["partdesc"].ToString());
                                    TranCommand.Parameters.AddWithValue("@sizes", ordwt1.Rows[j]["sizes"].ToString());
                                    TranCommand.ExecuteNonQuery();
                                    TranCommand.Parameters.Clear();

                                    // Hashtable.Add throws on a duplicate key, so two order rows
                                    // with the same seqno cell abort the import. Keys are the raw
                                    // cell objects, so a later lookup matches only a cell whose
                                    // value is equal and of the same type.
                                    ht.Add(ordwt1.Rows[j]["seqno"], seqnostr);
                                }
                            }
                        }

                        // The second pass reads style 1 files, the detail rows. A detail row is
                        // kept only when its oseqno cell matches an order seqno from the first
                        // pass; other rows are dropped without notice.
                        for (int i = 0; i < dso.Tables[0].Rows.Count; i++)
                        {
                            if (dso.Tables[0].Rows[i][0].ToString() == "1")
                            {
                                tabstr = System.IO.Path.Combine(gs_glServerName, dso.Tables[0].Rows[i][1].ToString());
                                markstr = dso.Tables[0].Rows[i][2].ToString();
                                DataTable bomwt2 = ExcelHelper.Query(tabstr, markstr);
                                for (int j = 0; j < bomwt2.Rows.Count; j++)
                                {
                                    if (ht.ContainsKey(bomwt2.Rows[j]["oseqno"]))
                                    {
                                        TranCommand.CommandText = "insert into apdProcessInfoii(refno,sortno,curlevel,ppartno,cpartno,cpartdesc,routetype,oseqno,duedt,qty,style,dook,pdqty) values (@refno,@sortno,@curlevel,@ppartno,@cpartno,@cpartdesc,@routetype,@oseqno,@duedt,@qty,@style,@dook,@pdqty)";
                                        TranCommand.Parameters.Clear();
                                        TranCommand.Parameters.AddWithValue("@refno", refno ?? "");
                                        TranCommand.Parameters.AddWithValue("@sortno", bomwt2.Rows[j]["sortno"]);
                                        TranCommand.Parameters.AddWithValue("@curlevel", bomwt2.Rows[j]["curlevel"]);
                                        TranCommand.Parameters.AddWithValue("@ppartno", bomwt2.Rows[j]["ppartno"].ToString());
                                        TranCommand.Parameters.AddWithValue("@cpartno", bomwt2.Rows[j]["cpartno"].ToString());
                                        TranCommand.Parameters.AddWithValue("@cpartdesc", bomwt2.Rows[j]["cpartdesc"].ToString());
                                        TranCommand.Parameters.AddWithValue("@routetype", bomwt2.Rows[j]["routetype"].ToString());
                                        // oseqno is stored as ChkSeqno applied to the mapped Guid
                                        // string. The page query and GetbRptSub match details to
                                        // items through the same ChkSeqno form, so both sides must
                                        // change together.
                                        TranCommand.Parameters.AddWithValue("@oseqno", TypeCheck.ChkSeqno(ht[bomwt2.Rows[j]["oseqno"]].ToString()) ?? "");
                                        TranCommand.Parameters.AddWithValue("@duedt", Convert.ToDateTime(bomwt2.Rows[j]["duedt"]).ToString("yyyy-MM-dd"));
                                        TranCommand.Parameters.AddWithValue("@qty", TypeCheck.ToDouble(bomwt2.Rows[j]["qty"]));
                                        TranCommand.Parameters.AddWithValue("@style", bomwt2.Rows[j]["style"].ToString());
                                        TranCommand.Parameters.AddWithValue("@dook", bomwt2.Rows[j]["dook"].ToString());
                                        TranCommand.Parameters.AddWithValue("@pdqty", TypeCheck.ToDouble(bomwt2.Rows[j]["pdqty"]));
                                        TranCommand.ExecuteNonQuery();
                                        TranCommand.Parameters.Clear();
                                    }
                                }
                            }
                        }

                        // The sort procedure runs only on the import path, after both passes. It
                        // receives the header's sortby and a starting sortno of 0.
                        TranCommand.CommandType = CommandType.StoredProcedure;
                        TranCommand.CommandText = "aimProcessInfosort_sp";
                        TranCommand.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
                        TranCommand.Parameters.Add("@sortby", SqlDbType.SmallInt).Value = Convert.ToInt16( dsh.Tables[0].Rows[0]["sortby"]);
                        TranCommand.Parameters.Add("@sortno", SqlDbType.Int).Value = 0;
                        TranCommand.ExecuteNonQuery();
                        TranCommand.CommandType = CommandType.Text;
                        TranCommand.Parameters.Clear();
                    }
                }

                // times is a number of minutes that the code adds to the newest createdt in the
                // page window to decide whether the cached rows are still current.
                times = TypeCheck.ToDouble(dsh.Tables[0].Rows[0]["times"]);
                // Pages are numbered from 0: page p covers sortno p*pagesize+1 through
                // (p+1)*pagesize, so pageno 2 with pagesize 10 covers sortno 21 to 30. The same
                // bounds appear again in the page query and the detail query and must stay in
                // step.
                TranCommand.CommandText = "select maxdt=max(createdt),mindt=min(createdt) from  apdProcessInfoi where refno='" + lrefno + "'"
                    + " and sortno>" + (pageno * pagesize) + " and sortno<=" + ((pageno + 1) * pagesize);
                TranCommand.CommandType = CommandType.Text;

                objDataAdapter = new SqlDataAdapter(TranCommand);
                DataSet dsp = new DataSet();
                objDataAdapter.Fill(dsp);
                // Analysis is skipped only when the window has rows, its newest createdt plus
                // times minutes is still in the future, and its oldest createdt is not the
                // year-1900 marker. With times 30 and the newest row created 10 minutes ago, the
                // cache is used. An empty window always triggers analysis.
                bool needanalysis = true;
                if (dsp.Tables[0].Rows.Count > 0 && !Convert.IsDBNull(dsp.Tables[0].Rows[0]["maxdt"]))
                {
                    dt = Convert.ToDateTime(dsp.Tables[0].Rows[0]["maxdt"]);
                    if (dt.AddMinutes(times) > DateTime.Now && Convert.ToDateTime(dsp.Tables[0].Rows[0]["mindt"]).Year != 1900)
                    {
                        needanalysis = false;
                    }
                }
                // Only items built by the stored procedure are re-analysed here; imported items
                // keep their rows unless the loop below runs.
                if (needanalysis && Convert.ToBoolean(dsh.Tables[0].Rows[0]["isoutdata"]) == false)
                {
                    TranCommand.CommandType = CommandType.StoredProcedure;
                    TranCommand.CommandText = "aimProcessanalysis_sp";
                    TranCommand.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
                    TranCommand.Parameters.Add("@pageno", SqlDbType.Int).Value = pageno;
                    TranCommand.Parameters.Add("@pagesize", SqlDbType.Int).Value = pagesize;
                    TranCommand.ExecuteNonQuery();
                    TranCommand.CommandType = CommandType.Text;
                    TranCommand.Parameters.Clear();
                }

                // This counts every item of the report, not just the window. The count decides the
                // last valid page and is reported as recordcount.
                TranCommand.CommandText = "select count(*) from apdProcessInfoi where refno='" + lrefno + "'";
                resultobj = TranCommand.ExecuteScalar();
                // Moves a pageno that lies past the end back to the last page and re-analyses that
                // page. With integer division the page count is (count-1)/pagesize+1: count 25 and
                // pagesize 10 give 3 pages, so pageno 3 becomes 2. With count 0 the expression is
                // 1, so any pageno above 0 becomes 0. The loop repeats only if the recount drops
                // again. A pagesize of 0 throws DivideByZeroException, which is rolled back and
                // reported.
                while (pageno >= (Convert.ToInt32(resultobj) - 1) / pagesize + 1)
                {
                    pageno = (Convert.ToInt32(resultobj) - 1) / pagesize;
                    TranCommand.CommandType = CommandType.StoredProcedure;
                    TranCommand.CommandText = "aimProcessanalysis_sp";
                    TranCommand.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
                    TranCommand.Parameters.Add("@pageno", SqlDbType.Int).Value = pageno;
                    TranCommand.Parameters.Add("@pagesize", SqlDbType.Int).Value = pagesize;
                    TranCommand.ExecuteNonQuery();
                    TranCommand.CommandType = CommandType.Text;
                    TranCommand.Parameters.Clear();
                    TranCommand.CommandText = "select count(*) from apdProcessInfoi where refno='" + lrefno + "'";
                    resultobj = TranCommand.ExecuteScalar();
                }

                // The page's items are returned ordered by sortno.
                TranCommand.CommandText = "select a.* from apdProcessInfoi a where a.refno='" + lrefno + "'"
                    + " and a.sortno>" + (pageno * pagesize) + " and a.sortno<=" + ((pageno + 1) * pagesize) + " order by a.sortno";
                TranCommand.CommandType = CommandType.Text;

                objDataAdapter = new SqlDataAdapter(TranCommand);
                DataSet ds2 = new DataSet();
                objDataAdapter.Fill(ds2);
                XmlDoc = ConvertXml.NodesToAttributes(ds2);

                // nodelist holds the page's item elements inside XmlDoc, the document that is
                // returned, so attributes set on them below go straight into the result.
                XmlNodeList nodelist = XmlDoc.SelectNodes("//rs:data/z:row", ConvertXml.getNamespaceManager_rsz(XmlDoc.NameTable));
                // One query fetches the details for the whole page. It keeps only rows with
                // non-zero dook whose oseqno equals the brace-wrapped seqno of an item in the same
                // window, ordered by oseqno and then sortno, so each item's details arrive in
                // sortno order.
                TranCommand.CommandText = "select sortno,curlevel,ppartno,cpartno,cpartdesc,duedt,qty,style,pdqty,oseqno from apdProcessInfoii a where a.refno='" + lrefno + "' and a.dook<>0"
                    + " and exists(select seqno from apdProcessInfoi where refno='" + lrefno + "' and sortno>" + (pageno * pagesize) + " and sortno<=" + ((pageno + 1) * pagesize)
                    + " and '{'+convert(varchar(39),seqno)+'}'=a.oseqno) order by a.oseqno,a.sortno";
                TranCommand.CommandType = CommandType.Text;

                objDataAdapter = new SqlDataAdapter(TranCommand);
                DataSet ds1 = new DataSet();
                objDataAdapter.Fill(ds1);
                XmlDoc1 = ConvertXml.NodesToAttributes(ds1);
                for (int i = 0; i < nodelist.Count; i++)
                {
                    ele = (XmlElement)nodelist[i];
                    // Picks this item's details out of the batch by matching oseqno to ChkSeqno of
                    // the item's seqno.
                    nodelistr = XmlDoc1.SelectNodes("//z:row[@oseqno='" + TypeCheck.ChkSeqno(ele.GetAttribute("seqno")) + "']", ConvertXml.getNamespaceManager_rsz(XmlDoc1.NameTable));
                    // g counts the detail slots written so far on this item, which makes the
                    // attribute suffixes start at 1. numorder is the smaller of ranks and the
                    // item's detail count. numorder1 counts how many leading style-1 details have
                    // been trimmed.
                    int g = 0;
                    int numorder = 0;
                    int numorder1 = 0;
                    if (nodelistr.Count >= Convert.ToInt16(dsh.Tables[0].Rows[0]["ranks"]))
                    {
                        numorder = Convert.ToInt16(dsh.Tables[0].Rows[0]["ranks"]);
                    }
                    else
                    {
                        numorder = nodelistr.Count;
                    }

                    for (int j = 0; j < nodelistr.Count; j++)
                    {
                        ele1 = (XmlElement)nodelistr[j];

                        // A leading run of style-1 details is trimmed so that the last numorder of
                        // them are kept. Trace: five style-1 details with ranks 2 give numorder 2;
                        // j=0, 1 and 2 are skipped because 4, 3 and 2 details remain after each;
                        // j=3 and j=4 fill slots 1 and 2 if isgreen is set. The first detail that
                        // is not style 1 ends trimming, because numorder1 then stays behind j.
                        if (ele1.GetAttribute("style") == "1" && nodelistr.Count - (j + 1) >= numorder && numorder1 == j)
                        {
                            g = 0;
                            numorder1 = numorder1 + 1;
                        }
                        else if (Convert.ToBoolean(dsh.Tables[0].Rows[0]["isgreen"]) && (ele1.GetAttribute("style") == "1"))
                        {
                            // A shown detail copies its fields under suffix _n. cpartdesc gets
                            // [position/total], which counts all of the item's details including
                            // trimmed ones, for example [4/5]. duedt is reformatted as yyyy-MM-dd.
                            // nosendqty is pdqty minus qty, so pdqty 80 and qty 100 give -20.
                            ele.SetAttribute("sortno_" + (g + 1), ele1.GetAttribute("sortno"));
                            ele.SetAttribute("curlevel_" + (g + 1), ele1.GetAttribute("curlevel"));
                            ele.SetAttribute("ppartno_" + (g + 1), ele1.GetAttribute("ppartno"));
                            ele.SetAttribute("cpartno_" + (g + 1), ele1.GetAttribute("cpartno"));
                            ele.SetAttribute("cpartdesc_" + (g + 1), ele1.GetAttribute("cpartdesc") + "[" + (j + 1) + "/" + nodelistr.Count + "]");
                            ele.SetAttribute("duedt_" + (g + 1), Convert.ToDateTime(ele1.GetAttribute("duedt")).ToString("yyyy-MM-dd"));
                            ele.SetAttribute("qty_" + (g + 1), ele1.GetAttribute("qty"));
                            ele.SetAttribute("style_" + (g + 1), ele1.GetAttribute("style"));
                            ele.SetAttribute("pdqty_" + (g + 1), ele1.GetAttribute("pdqty"));
                            ele.SetAttribute("nosendqty_" + (g + 1), Convert.ToString(TypeCheck.ToDouble(ele1.GetAttribute("pdqty")) - TypeCheck.ToDouble(ele1.GetAttribute("qty"))));
                            g = g + 1;
                        }
                        else if (Convert.ToBoolean(dsh.Tables[0].Rows[0]["isyellow"]) && (ele1.GetAttribute("style") == "2"))
                        {
                            // The four branches differ only in their flag and style code: isgreen
                            // with 1, isyellow with 2, isblue with 3, isred with 4. A field added
                            // to one must be added to all four. A detail whose flag is off, or
                            // whose style is none of these, gets no slot.
                            ele.SetAttribute("sortno_" + (g + 1), ele1.GetAttribute("sortno"));
                            ele.SetAttribute("curlevel_" + (g + 1), ele1.GetAttribute("curlevel"));
                            ele.SetAttribute("ppartno_" + (g + 1), ele1.GetAttribute("ppartno"));
                            ele.SetAttribute("cpartno_" + (g + 1), ele1.GetAttribute("cpartno"));
                            ele.SetAttribute("cpartdesc_" + (g + 1), ele1.GetAttribute("cpartdesc") + "[" + (j + 1) + "/" + nodelistr.Count + "]");
                            ele.SetAttribute("duedt_" + (g + 1), Convert.ToDateTime(ele1.GetAttribute("duedt")).ToString("yyyy-MM-dd"));
                            ele.SetAttribute("qty_" + (g + 1), ele1.GetAttribute("qty"));
                            ele.SetAttribute("style_" + (g + 1), ele1.GetAttribute("style"));
                            ele.SetAttribute("pdqty_" + (g + 1), ele1.GetAttribute("pdqty"));
                            ele.SetAttribute("nosendqty_" + (g + 1), Convert.ToString(TypeCheck.ToDouble(ele1.GetAttribute("pdqty")) - TypeCheck.ToDouble(ele1.GetAttribute("qty"))));
                            g = g + 1;
                        }
                        else if (Convert.ToBoolean(dsh.Tables[0].Rows[0]["isblue"]) && (ele1.GetAttribute("style") == "3"))
                        {
                            ele.SetAttribute("sortno_" + (g + 1), ele1.GetAttribute("sortno"));
                            ele.SetAttribute("curlevel_" + (g + 1), ele1.GetAttribute("curlevel"));
                            ele.SetAttribute("ppartno_" + (g + 1), ele1.GetAttribute("ppartno"));
                            ele.SetAttribute("cpartno_" + (g + 1), ele1.GetAttribute("cpartno"));
                            ele.SetAttribute("cpartdesc_" + (g + 1), ele1.GetAttribute("cpartdesc") + "[" + (j + 1) + "/" + nodelistr.Count + "]");
                            ele.SetAttribute("duedt_" + (g + 1), Convert.ToDateTime(ele1.GetAttribute("duedt")).ToString("yyyy-MM-dd"));
                            ele.SetAttribute("qty_" + (g + 1), ele1.GetAttribute("qty"));
                            ele.SetAttribute("style_" + (g + 1), ele1.GetAttribute("style"));
                            ele.SetAttribute("pdqty_" + (g + 1), ele1.GetAttribute("pdqty"));
                            ele.SetAttribute("nosendqty_" + (g + 1), Convert.ToString(TypeCheck.ToDouble(ele1.GetAttribute("pdqty")) - TypeCheck.ToDouble(ele1.GetAttribute("qty"))));
                            g = g + 1;
                        }
                        else if (Convert.ToBoolean(dsh.Tables[0].Rows[0]["isred"]) && (ele1.GetAttribute("style") == "4"))
                        {
                            ele.SetAttribute("sortno_" + (g + 1), ele1.GetAttribute("sortno"));
                            ele.SetAttribute("curlevel_" + (g + 1), ele1.GetAttribute("curlevel"));
                            ele.SetAttribute("ppartno_" + (g + 1), ele1.GetAttribute("ppartno"));
                            ele.SetAttribute("cpartno_" + (g + 1), ele1.GetAttribute("cpartno"));
                            ele.SetAttribute("cpartdesc_" + (g + 1), ele1.GetAttribute("cpartdesc") + "[" + (j + 1) + "/" + nodelistr.Count + "]");
                            ele.SetAttribute("duedt_" + (g + 1), Convert.ToDateTime(ele1.GetAttribute("duedt")).ToString("yyyy-MM-dd"));
                            ele.SetAttribute("qty_" + (g + 1), ele1.GetAttribute("qty"));
                            ele.SetAttribute("style_" + (g + 1), ele1.GetAttribute("style"));
                            ele.SetAttribute("pdqty_" + (g + 1), ele1.GetAttribute("pdqty"));
                            ele.SetAttribute("nosendqty_" + (g + 1), Convert.ToString(TypeCheck.ToDouble(ele1.GetAttribute("pdqty")) - TypeCheck.ToDouble(ele1.GetAttribute("qty"))));
                            g = g + 1;
                        }
                    }
                }

                // pageinfo carries the pageno actually served, which may have been moved back to
                // the last page, and the total item count, so the client can correct its pager.
                ele1 = XmlDoc.CreateElement("pageinfo");
                ele1.SetAttribute("pageno", Convert.ToString(pageno));
                ele1.SetAttribute("recordcount", Convert.ToString(resultobj));
                XmlDoc.DocumentElement.AppendChild(ele1);

                // A single commit covers the saved date range, any rebuild and any analysis run in
                // this call.
                SqlHelper.SqlCommit(TranCommand);
                return XmlDoc.InnerXml;
            }
            catch (Exception err)
            {
                SqlHelper.SqlRollback(TranCommand);
                // Failures carry the error: prefix, while the validation aborts above return bare
                // messages; a successful call returns XML.
                return "error:" + err.Message;
            }
        }

        /// <summary>
        /// 進度報表,平釐圖
        /// </summary>
        /// <param name="refno"></param>
        /// <param name="dbstr"></param>
        /// <returns></returns>
        public static string GetbRptSub(string refno, string seqno, string dbstr)
        {
            // GetbRptSub builds the detail view for one item: the item row with every visible
            // detail flattened into numbered attributes, plus a maxcols attribute on rs:data. It
            // runs without the transactional command and releases its command in finally. Unlike
            // GetRpt, it trims no leading style-1 details, so every dook detail whose style is
            // enabled gets a slot.
            SqlDataAdapter objDataAdapter = null;
            XmlDocument XmlDoc = new XmlDocument();
            XmlDocument XmlDoc1 = new XmlDocument();
            XmlElement ele;
            XmlElement ele1;
            XmlNode rootnode;
            XmlNodeList nodelistr1;
            DataSet ds = null;
            SqlCommand objCommand = SqlHelper.GetCommand1(dbstr);
            try
            {
                // The three parameters are bound once and reused by every query below. @oseqno is
                // ChkSeqno of seqno, the same form the detail rows store in oseqno.
                objCommand.Parameters.AddWithValue("@refno", refno ?? "");
                objCommand.Parameters.AddWithValue("@seqno", seqno ?? "");
                objCommand.Parameters.AddWithValue("@oseqno", TypeCheck.ChkSeqno(seqno) ?? "");

                objCommand.CommandText = "select refno,seqno from apdProcessInfoi "
                    + " where refno=@refno and seqno=@seqno";
                objCommand.CommandType = CommandType.Text;
                objDataAdapter = new SqlDataAdapter(objCommand);
                DataSet ds2 = new DataSet();
                objDataAdapter.Fill(ds2);
                XmlDoc = ConvertXml.NodesToAttributes(ds2);
                rootnode = XmlDoc.SelectSingleNode("//rs:data", ConvertXml.getNamespaceManager_rsz(XmlDoc.NameTable));
                XmlNodeList nodelist = XmlDoc.SelectNodes("//rs:data/z:row", ConvertXml.getNamespaceManager_rsz(XmlDoc.NameTable));
                // Only the colour flags from this header row decide which details are shown.
                objCommand.CommandText = "select top 1 ranks,isgreen,isblue,isyellow,isred from apdProcessInfoh where refno=@refno";
                objCommand.CommandType = CommandType.Text;
                objDataAdapter.SelectCommand = objCommand;
                DataSet dsh = new DataSet();
                objDataAdapter.Fill(dsh);

                // maxcols counts all of the item's detail rows regardless of dook and style, so it
                // can exceed numorder: six details with four shown give maxcols 6 and numorder 4.
                objCommand.CommandText = "select count(*) from apdProcessInfoii where refno=@refno and oseqno=@oseqno";
                Object resultobj = objCommand.ExecuteScalar();
                ele = (XmlElement)rootnode;
                if (resultobj != null)
                {
                    ele.SetAttribute("maxcols", resultobj.ToString());
                }
                else
                {
                    ele.SetAttribute("maxcols", "0");
                }
                // Every row in nodelist shares the same refno and seqno, so each pass of this loop
                // reads the same detail set.
                for (int j = 0; j < nodelist.Count; j++)
                {
                    ele = (XmlElement)nodelist[j];

                    objCommand.CommandText = "select * from apdProcessInfoii where refno=@refno and oseqno=@oseqno order by sortno";
                    objCommand.CommandType = CommandType.Text;
                    objDataAdapter = new SqlDataAdapter(objCommand);
                    ds = new DataSet();
                    objDataAdapter.Fill(ds);
                    XmlDoc1 = ConvertXml.NodesToAttributes(ds);
                    //取行次
                    nodelistr1 = XmlDoc1.SelectNodes("//z:row", ConvertXml.getNamespaceManager_rsz(XmlDoc1.NameTable));
                    int x = 0;
                    for (int g = 0; g < nodelistr1.Count; g++)
                    {
                        ele1 = (XmlElement)nodelistr1[g];
                        // dook is parsed from attribute text with Convert.ToBoolean. Only rows it
                        // reads as true can get a slot, and text it cannot parse throws into the
                        // catch.
                        if (Convert.ToBoolean(ele1.GetAttribute("dook")))
                        {
                            if (Convert.ToBoolean(dsh.Tables[0].Rows[0]["isgreen"]) && (ele1.GetAttribute("style") == "1"))
                            {
                                ele.SetAttribute("sortno_" + (x + 1), ele1.GetAttribute("sortno"));
                                ele.SetAttribute("curlevel_" + (x + 1), ele1.GetAttribute("curlevel"));
                                ele.SetAttribute("ppartno_" + (x + 1), ele1.GetAttribute("ppartno"));
                                ele.SetAttribute("cpartno_" + (x + 1), ele1.GetAttribute("cpartno"));
                                // The [position/total] marker counts all of the item's details,
                                // including hidden ones, so gaps in the numbering show which
                                // details were skipped.
                                ele.SetAttribute("cpartdesc_" + (x + 1), ele1.GetAttribute("cpartdesc") + "[" + (g + 1) + "/" + nodelistr1.Count + "]");
                                ele.SetAttribute("duedt_" + (x + 1), Convert.ToDateTime(ele1.GetAttribute("duedt")).ToString("yyyy-MM-dd"));
                                ele.SetAttribute("qty_" + (x + 1), ele1.GetAttribute("qty"));
                                ele.SetAttribute("style_" + (x + 1), ele1.GetAttribute("style"));
                                ele.SetAttribute("pdqty_" + (x + 1), ele1.GetAttribute("pdqty"));
                                ele.SetAttribute("nosendqty_" + (x + 1), Convert.ToString(TypeCheck.ToDouble(ele1.GetAttribute("pdqty")) - TypeCheck.ToDouble(ele1.GetAttribute("qty"))));
                                x = x + 1;
                            }
                            else if (Convert.ToBoolean(dsh.Tables[0].Rows[0]["isyellow"]) && (ele1.GetAttribute("style") == "2"))
                            {
                                ele.SetAttribute("sortno_" + (x + 1), ele1.GetAttribute("sortno"));
                                ele.SetAttribute("curlevel_" + (x + 1), ele1.GetAttribute("curlevel"));
                                ele.SetAttribute("ppartno_" + (x + 1), ele1.GetAttribute("ppartno"));
                                ele.SetAttribute("cpartno_" + (x + 1), ele1.GetAttribute("cpartno"));
                                ele.SetAttribute("cpartdesc_" + (x + 1), ele1.GetAttribute("cpartdesc") + "[" + (g + 1) + "/" + nodelistr1.Count + "]");
                                ele.SetAttribute("duedt_" + (x + 1), Convert.ToDateTime(ele1.GetAttribute("duedt")).ToString("yyyy-MM-dd"));
                                ele.SetAttribute("qty_" + (x + 1), ele1.GetAttribute("qty"));
                                ele.SetAttribute("style_" + (x + 1), ele1.GetAttribute("style"));
                                ele.SetAttribute("pdqty_" + (x + 1), ele1.GetAttribute("pdqty"));
                                ele.SetAttribute("nosendqty_" + (x + 1), Convert.ToString(TypeCheck.ToDouble(ele1.GetAttribute("pdqty")) - TypeCheck.ToDouble(ele1.GetAttribute("qty"))));
                                x = x + 1;
                            }
                            else if (Convert.ToBoolean(dsh.Tables[0].Rows[0]["isblue"]) && (ele1.GetAttribute("style") == "3"))
                            {
                                ele.SetAttribute("sortno_" + (x + 1), ele1.GetAttribute("sortno"));
                                ele.SetAttribute("curlevel_" + (x + 1), ele1.GetAttribute("curlevel"));
                                ele.SetAttribute("ppartno_" + (x + 1), ele1.GetAttribute("ppartno"));
                                ele.SetAttribute("cpartno_" + (x + 1), ele1.GetAttribute("cpartno"));
                                ele.SetAttribute("cpartdesc_" + (x + 1), ele1.GetAttribute("cpartdesc") + "[" + (g + 1) + "/" + nodelistr1.Count + "]");
                                ele.SetAttribute("duedt_" + (x + 1), Convert.ToDateTime(ele1.GetAttribute("duedt")).ToString("yyyy-MM-dd"));
                                ele.SetAttribute("qty_" + (x + 1), ele1.GetAttribute("qty"));
                                ele.SetAttribute("style_" + (x + 1), ele1.GetAttribute("style"));
                                ele.SetAttribute("pdqty_" + (x + 1), ele1.GetAttribute("pdqty"));
                                ele.SetAttribute("nosendqty_" + (x + 1), Convert.ToString(TypeCheck.ToDouble(ele1.GetAttribute("pdqty")) - TypeCheck.ToDouble(ele1.GetAttribute("qty"))));
                                x = x + 1;
                            }
                            else if (Convert.ToBoolean(dsh.Tables[0].Rows[0]["isred"]) && (ele1.GetAttribute("style") == "4"))
                            {
                              ele.SetAttribute("sortno_" + (x + 1), ele1.GetAttribute("sortno"));
                              ele.SetAttribute("curlevel_" + (x + 1), ele1.GetAttribute("curlevel"));
                              ele.SetAttribute("ppartno_" + (x + 1), ele1.GetAttribute("ppartno"));
                              ele.SetAttribute("cpartno_" + (x + 1), ele1.GetAttribute("cpartno"));
                              ele.SetAttribute("cpartdesc_" + (x + 1), ele1.GetAttribute("cpartdesc") + "[" + (g + 1) + "/" + nodelistr1.Count + "]");
                              ele.SetAttribute("duedt_" + (x + 1), Convert.ToDateTime(ele1.GetAttribute("duedt")).ToString("yyyy-MM-dd"));
                              ele.SetAttribute("qty_" + (x + 1), ele1.GetAttribute("qty"));
                              ele.SetAttribute("style_" + (x + 1), ele1.GetAttribute("style"));
                              ele.SetAttribute("pdqty_" + (x + 1), ele1.GetAttribute("pdqty"));
                              ele.SetAttribute("nosendqty_" + (x + 1), Convert.ToString(TypeCheck.ToDouble(ele1.GetAttribute("pdqty")) - TypeCheck.ToDouble(ele1.GetAttribute("qty"))));
                              x = x + 1;
                            }
                        }
                    }
                    // numorder records how many slots were written for the item.
                    ele.SetAttribute("numorder", x.ToString());
                }
                // Items without a sortno_1 attribute had no visible detail and are removed. The
                // result may then hold an empty rs:data that still carries maxcols.
                for (int i = 0; i < nodelist.Count; i++)
                {
                    ele = (XmlElement)nodelist[i];
                    if (!ele.HasAttribute("sortno_1"))
                    {
                        rootnode.RemoveChild(ele);
                    }
                }
                return XmlDoc.InnerXml;
            }
            catch (Exception err)
            {
                // Errors return the bare message. The finally block releases the command on this
                // path and on the normal return.
                return err.Message;
            }
            finally
            {
                SqlHelper.EndCommand(objCommand);
            }
        }

        /// <summary>
        /// 通過Web Service讀取外部數據庫數據
        /// </summary>
        /// <param name="strurl">數據庫服務器url地址</param>
        /// <param name="hostid">連接SQL服務器權限編號</param>
        /// <param name="hostdb">數據庫名</param>
        /// <param name="cursql">數據庫查詢語句</param>
        /// <returns>xml數據串</returns>
        public static string GetOutDataXml(string strurl, string hostid, string hostdb, string cursql)
        {
            string strservice = string.Empty;
            try
            {
                if (strurl != null)
                {
                    strservice  = strurl.Trim();
                }
                if (strservice.StartsWith("/"))
                {
                    strservice = strservice.Substring(1);
                }

                if (!strservice.ToLower().StartsWith("http://") && !strservice.ToLower().StartsWith("https://"))
                {
                    strservice = "http://" + strservice;
                }

                if (strservice.EndsWith("/"))
                {
                    strservice += "services/TPSService?wsdl";
                }
                else
                {
                    strservice += "/services/TPSService?wsdl";
                }

                GetoutdataXml o = new GetoutdataXml();
                o.Url = strservice;
                // Every quote in the returned text is doubled, matching the literal escaping used
                // elsewhere in this class; callers that use the text in any other way will see the
                // doubled quotes.
                return o.queryDataFromSP(hostdb, hostid, "cli_atoinfo_sp", cursql).Replace("'", "''");
            }
            catch (Exception err)
            {
                // Only the message survives this rethrow; the original exception type and stack
                // trace are not kept.
                throw new Exception(err.Message);
            }
        }

        /// <summary>
        /// 讀取查詢人員
        /// </summary>
        /// <param name="DBStr"></param>
        /// <returns></returns>
        public static string GetUser(string refno, string DBStr)
        {
            // GetUser returns the user list for one report. The first query yields at most one
            // header row. The second lists every user row, with lname from asyuser as username
            // through a left join, so users without a matching account keep a null name.
            // ConvertXml.AddChildNodes combines both sets, and any failure returns the word error.
            XmlDocument xmldoc = new XmlDocument();
            try
            {
                DataSet ds;
                DataSet Records;
                string strSql = "select top 1 refno from apdProcessInfouser where refno=@refno";
                ds = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, strSql, new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });
                strSql = "select a.*,b.lname as username from apdProcessInfouser a left outer join asyuser b on a.userno=b.userno  where refno=@refno";
                Records = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, strSql, new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });

                xmldoc = ConvertXml.AddChildNodes(ds, Records);
                ds.Dispose();
                Records.Dispose();
                return xmldoc.InnerXml;
            }
            catch
            {
                return "error";
            }
        }

        /// <summary>
        /// 保存查詢人員
        /// </summary>
        /// <param name="lDom"></param>
        /// <param name="DBStr"></param>
        /// <returns></returns>
        public static string SaveUser(XmlDocument lDom, string DBStr)
        {
            string strSql;
            string refno = "";
            string returnvalue;
            XmlElement header;

            // This quote doubling runs before the try, so malformed XML throws to the caller
            // instead of returning the failure code. After the reload, attribute values can be
            // placed inside quoted SQL literals as they are.
            StringBuilder strxmldoc = new StringBuilder(lDom.InnerXml);
            strxmldoc = strxmldoc.Replace("'", "''");
            lDom.LoadXml(strxmldoc.ToString());

            SqlCommand objCommand = SqlHelper.GetTranCommand1(DBStr);
            try
            {
                objCommand.CommandType = CommandType.Text;

                XmlNamespaceManager mgr = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                // The first z:row is the header whose refno and editmode drive the save; the
                // nested z:row/z:row elements are the user lines.
                header = (XmlElement)lDom.SelectSingleNode("//z:row", mgr);
                refno = header.GetAttribute("refno");

                // All user rows for the report are deleted and then reinserted, so the saved list
                // replaces the old one. Editmode 3, or a header with no nested rows, leaves the
                // list empty.
                objCommand.CommandText = "delete apdProcessInfouser where refno='" + refno + "'";
                objCommand.ExecuteNonQuery();

                XmlNodeList nodelist = lDom.SelectNodes("//z:row/z:row", mgr);
                if (header.GetAttribute("editmode") != "3")
                {
                    for (int i = 0; i < nodelist.Count; i++)
                    {
                        header = (XmlElement)nodelist[i];
                        strSql = "insert apdProcessInfouser(refno,sortno,userno,display,lasteditby)"
                            + "values( '" + refno + "',N'" + header.GetAttribute("tmpid") + "',N'" + header.GetAttribute("userno") + "'," + TypeCheck.ToDouble(header.GetAttribute("display")) + ",N'" + header.GetAttribute("lasteditby") + "')";
                        objCommand.CommandText = strSql;
                        objCommand.ExecuteNonQuery();
                    }
                }
                // returnvalue is set before the commit. If SqlCommit throws, the catch rolls back
                // and overwrites it with the failure code.
                returnvalue = "ok:" + refno;
                SqlHelper.SqlCommit(objCommand);
            }
            catch (Exception)
            {
                SqlHelper.SqlRollback(objCommand);
                // Failure is reported as the fixed code 10 rather than a message, unlike the other
                // save method.
                returnvalue = "10";
            }
            return returnvalue;
        }

        /// <summary>
        /// 檢查用戶是否有查詢權限
        /// </summary>
        /// <param name="refno"></param>
        /// <param name="userno"></param>
        /// <param name="DBStr"></param>
        /// <returns></returns>
        public static string CheckUser(string refno, string userno, string DBStr)
        {            
            // CheckUser returns one when access is granted, none when no row matches, and error on
            // any exception, including a null userno. The supervisor check trims and lowercases
            // first, so a value such as " Supervisor " is granted without a query.
            SqlCommand objCommand = SqlHelper.GetCommand1(DBStr);
            try
            {
                if (userno.Trim().ToLower() == "supervisor")
                {
                    return "one";
                }
                      
                objCommand.CommandText = "select * from apdProcessInfouser where refno=@refno and userno=@userno and display=1";
                objCommand.Parameters.AddWithValue("@refno", refno ?? "");
                objCommand.Parameters.AddWithValue("@userno", userno);
                // ExecuteScalar returns null only when the query yields no rows, so a user saved
                // with a display other than 1 is refused.
                if (objCommand.ExecuteScalar() == null)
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
                // The finally block releases the command even after the early supervisor return.
                SqlHelper.EndCommand(objCommand);
            }
        }

        /// <summary>
        /// DesEncrypt reads the key from the VAimProcessInfo.DesKey app setting and pads it on the
        /// left with spaces to at least eight characters, so abc becomes five spaces followed by
        /// abc. DES needs exactly eight key bytes, so a longer key or multibyte characters make
        /// CreateEncryptor throw. If the setting is absent, PadLeft throws inside the try. Either
        /// way the error message is returned in place of ciphertext, which is otherwise Base64
        /// text.
        /// </summary>
        public static string DesEncrypt(string strText)
        {
            string lMyKey = ConfigurationManager.AppSettings["VAimProcessInfo.DesKey"];
            byte[] lMyIv = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
            try
            {
                byte[] lMykeyByte = System.Text.Encoding.UTF8.GetBytes(lMyKey.PadLeft(8));
                DESCryptoServiceProvider lDes = new DESCryptoServiceProvider();
                Byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(strText);
                MemoryStream lMs = new MemoryStream();
                CryptoStream lCs = new CryptoStream(lMs, lDes.CreateEncryptor(lMykeyByte, lMyIv), CryptoStreamMode.Write);
                lCs.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock writes the final padded block into lMs; without it the
                // ciphertext read from lMs would be incomplete.
                lCs.FlushFinalBlock();
                return Convert.ToBase64String(lMs.ToArray());
            }
            catch (Exception err)
            {
                return err.Message;
            }
        }

        /// <summary>
        /// DesDecrypt reverses DesEncrypt and needs the same setting and IV. Invalid Base64 or a
        /// key that does not match typically throws, and the exception message is returned where
        /// plaintext would be, so callers cannot tell the two apart by type.
        /// </summary>
        public static string DesDecrypt(string strText)
        {
            try
            {
                string lMyKey = ConfigurationManager.AppSettings["VAimProcessInfo.DesKey"];
                byte[] lMyIv = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
                byte[] inputByteArray = new Byte[strText.Length];
                byte[] lMykeyByte = System.Text.Encoding.UTF8.GetBytes(lMyKey.PadLeft(8));
                DESCryptoServiceProvider lDes = new DESCryptoServiceProvider();
                inputByteArray = Convert.FromBase64String(strText);
                MemoryStream lMs = new MemoryStream();
                CryptoStream lCs = new CryptoStream(lMs, lDes.CreateDecryptor(lMykeyByte, lMyIv), CryptoStreamMode.Write);
                lCs.Write(inputByteArray, 0, inputByteArray.Length);
                lCs.FlushFinalBlock();
                // The decrypted bytes are decoded as UTF-8 to mirror the encoding used before
                // encryption.
                return System.Text.Encoding.UTF8.GetString(lMs.ToArray());
            }
            catch (Exception err)
            {
                return err.Message;
            }
        }

    }
}
