/*
 * Stores and reports one process-ability header record keyed by refno, using the tables
 * aimpdabilityinfoh (header), aimpdabilityinfoi (detail lines) and aimviewuserinfo. Getitem reads
 * a header as XML. SaveItem applies an add, edit or delete described by one XML row inside a
 * single transaction. GetRpt may first store the requested date range on the header, then runs
 * aimpdabilityinfo_sp, then reads the detail table in three shapes and joins them into one
 * document with a graph per part and check item. Exceptions inside each method's main block are
 * returned as text rather than thrown, so callers must inspect the returned string.
 */
using renrato.Components.common;
using com.midarex.elvavan.DataAccessLayer;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;


namespace renrato.Components.IM
{
	/// <summary>
	/// VAimPDAbilityinfo 的摘要描述
	/// </summary>
	public class VAimpdabilityinfo
	{
   #region 權限控制代號宣告
   /// <summary>
   /// Function code stored with rows in aimviewuserinfo; the delete branch of SaveItem removes only
   /// the rows carrying this code for the refno.
   /// </summary>
   protected const string Funcno="IM_MANAGE_PDABILITYINFO";//Program Function Number
   #endregion
       
   /// <summary>
   /// Holds no instance state; all work is done by the static methods.
   /// </summary>
   public VAimpdabilityinfo()
    {
    }
    /// <summary>
    /// 抓取單筆資料
    /// </summary>
    /// <param name="refno">單號</param>
    /// <returns></returns>
    public static string Getitem(string refno,string dbstr)
    {
        // Any failure returns the exception message in place of the XML, so the result cannot be
        // told apart by its type.
        try
        {
            // A null refno is sent as an empty string, so it matches only a header whose refno is
            // empty.
            DataSet ds = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, "select * from aimpdabilityinfoh where refno=@refno", new SqlParameter("@refno", refno ?? ""));
            return ConvertXml.NodesToAttributes2(ds);
        }
        catch (Exception e1)
        {
            return e1.Message;
        }
    }
    /// <summary>
    /// 單頭存檔 (add、edit、delete)
    /// </summary>
    /// <param name="xmldoc"></param>
    /// <returns></returns>
    public static string SaveItem(XmlDocument xmldoc, string dbstr)
    {
            #region Init()
        string strSQL;
        string fchkdate,tchkdate,refnostr;
        fchkdate = "";tchkdate = "" ; refnostr = "" ;
        // The command is created outside the try block, so a failure here reaches the caller as an
        // exception. Every statement below reuses it, and SqlCommit or SqlRollback at the end
        // decides them as one unit.
        SqlCommand tranCommand = SqlHelper.GetTranCommand1(dbstr);
        try
        {
            // Every apostrophe in the whole document text is doubled before any attribute is read,
            // because values are later placed inside single-quoted SQL literals; a remark a'b
            // reaches SQL as a''b. Values read from the row, including the refno echoed in the
            // reply, carry the doubled form.
            xmldoc.LoadXml(xmldoc.InnerXml.Replace("'", "''"));
            XmlNamespaceManager nsmgr = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
            XmlElement rowHeadData;
            // Only the first z:row under rs:data is used. If none exists, rowHeadData is null, the
            // next GetAttribute throws, and the catch rolls back and returns the message.
            rowHeadData = (XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row", nsmgr);
            // Keeps at most the first 10 characters, so a date followed by a time part loses the
            // time. A missing attribute yields an empty string, which is written as '' into the
            // date column.
            if (rowHeadData.GetAttribute("fchkdate").Length > 10)
                fchkdate = rowHeadData.GetAttribute("fchkdate").Substring(0, 10);
            else
                fchkdate = rowHeadData.GetAttribute("fchkdate");
            if (rowHeadData.GetAttribute("tchkdate").Length > 10)
                tchkdate = rowHeadData.GetAttribute("tchkdate").Substring(0, 10);
            else
                tchkdate = rowHeadData.GetAttribute("tchkdate");  
            // Kept apart so the success reply can echo the key for every edit mode, including
            // delete.
            refnostr = rowHeadData.GetAttribute("refno");
            #endregion
            // editmode chooses the statement: "1" insert, "2" update, "3" delete. Any other value
            // runs nothing, yet the commit and the "ok:" reply below still happen.
            switch (rowHeadData.GetAttribute("editmode"))
            {
                case "1":
                    #region add
                    //master業務邏輯
                    strSQL = "insert into aimpdabilityinfoh(refno,fvendno,tvendno,fpartno,tpartno,remark,createby,lasteditby,times,pagetime,pagesize,ranks,fchkdate,tchkdate,selectmode,chkmode,analysistype,numsheets,showdays,isremovelusl)" +
                    " values(N'" + rowHeadData.GetAttribute("refno") + "','" + rowHeadData.GetAttribute("fvendno") + "','" +
                    rowHeadData.GetAttribute("tvendno") + "','" + rowHeadData.GetAttribute("fpartno") + "','" + rowHeadData.GetAttribute("tpartno") + "'," +
                    "N'" + rowHeadData.GetAttribute("remark") + "','" + rowHeadData.GetAttribute("createby") + "','" + rowHeadData.GetAttribute("lasteditby") + "'," +
                    TypeCheck.ToDouble(rowHeadData.GetAttribute("times")) + "," + TypeCheck.ToDouble(rowHeadData.GetAttribute("pagetime")) + "," + TypeCheck.ToDouble(rowHeadData.GetAttribute("pagesize")) + "," +
                    TypeCheck.ToDouble(rowHeadData.GetAttribute("ranks")) + ",'" + fchkdate + "','" + tchkdate + "'," + TypeCheck.ToDouble(rowHeadData.GetAttribute("selectmode")) + "," + TypeCheck.ToDouble(rowHeadData.GetAttribute("chkmode")) + "," +
                    TypeCheck.ToDouble(rowHeadData.GetAttribute("analysistype")) + "," + TypeCheck.ToDouble(rowHeadData.GetAttribute("numsheets")) + "," + TypeCheck.ToDouble(rowHeadData.GetAttribute("showdays")) + "," + TypeCheck.ToDouble(rowHeadData.GetAttribute("isremovelusl")) + ")";
                    
                    //執行SQL
                    tranCommand.CommandText = strSQL;
                    // Runs inside the transaction; a key or type error thrown here is undone by
                    // the rollback in the catch.
                    tranCommand.ExecuteNonQuery();
                    #endregion
                    break;
                case "2":
                    #region edit
                    // Updates the editable columns of the header matched by refno, leaves refno
                    // and createby untouched, and stamps lasteditdt with the server clock through
                    // getdate(). If no header matches, zero rows change and the method still
                    // reports ok.
                    strSQL = "update aimpdabilityinfoh set fvendno='" + rowHeadData.GetAttribute("fvendno") + "',tvendno='" + rowHeadData.GetAttribute("tvendno") + "'" +
                    ",fpartno='" + rowHeadData.GetAttribute("fpartno") + "',tpartno='" + rowHeadData.GetAttribute("tpartno") + "',remark=N'" + rowHeadData.GetAttribute("remark") + "'"+
                    ",lasteditby=N'" + rowHeadData.GetAttribute("lasteditby") + "',times=" + TypeCheck.ToDouble(rowHeadData.GetAttribute("times")) + ",pagetime=" + TypeCheck.ToDouble(rowHeadData.GetAttribute("pagetime")) + ",pagesize=" + TypeCheck.ToDouble(rowHeadData.GetAttribute("pagesize")) +
                    ",fchkdate='" + fchkdate + "',tchkdate='" + tchkdate + "',selectmode = " + TypeCheck.ToDouble(rowHeadData.GetAttribute("selectmode")) + ",chkmode=" + TypeCheck.ToDouble(rowHeadData.GetAttribute("chkmode")) +
                    ",analysistype=" + TypeCheck.ToDouble(rowHeadData.GetAttribute("analysistype")) + ",numsheets=" + TypeCheck.ToDouble(rowHeadData.GetAttribute("numsheets")) + ",showdays=" + TypeCheck.ToDouble(rowHeadData.GetAttribute("showdays")) + ",ranks=" + TypeCheck.ToDouble(rowHeadData.GetAttribute("ranks")) + ",isremovelusl=" + TypeCheck.ToDouble(rowHeadData.GetAttribute("isremovelusl")) + 
                    ",lasteditdt=getdate() where refno='" + rowHeadData.GetAttribute("refno") + "'";
                    tranCommand.CommandText = strSQL;
                    tranCommand.ExecuteNonQuery();
                    #endregion
                    break;
                case "3":
                    #region delete
                    // Deletes the header first, then its detail lines in aimpdabilityinfoi, then
                    // this function's view-user rows. All three run in one transaction, so a
                    // failure in any of them undoes the others.
                    tranCommand.CommandText = "delete aimpdabilityinfoh where refno='" + rowHeadData.GetAttribute("refno") + "'";//刪單頭
                    tranCommand.ExecuteNonQuery();
                    tranCommand.CommandText = "delete aimpdabilityinfoi where refno='" + rowHeadData.GetAttribute("refno") + "'";//刪單身
                    tranCommand.ExecuteNonQuery();
                    // Only rows whose funcno equals Funcno are removed; entries for the same refno
                    // under other function codes remain.
                    tranCommand.CommandText = "delete aimviewuserinfo where refno='" + rowHeadData.GetAttribute("refno") + "' and funcno='" + Funcno + "'";//刪userinfo
                    tranCommand.ExecuteNonQuery();
                    #endregion
                    break;
            }

            // Makes every statement of the chosen branch permanent together.
            SqlHelper.SqlCommit(tranCommand);
            // Success is signalled by the "ok:" prefix followed by the refno as read from the
            // quote-doubled XML. Errors return the bare exception message with no prefix.
            return "ok:" + refnostr;
        }
        catch (Exception e1)
        {
            // Undoes any statement already executed in this call, for example the header delete if
            // the detail delete then failed.
            SqlHelper.SqlRollback(tranCommand);
            return e1.Message;
        }      
    }

     #region 報表
    /// <summary>
    /// The reply is the part list; each part row holds one child per check item, and each of those
    /// carries a graph element with categories and three datasets. On failure the text starts with
    /// "error:".
    /// </summary>
    public static string GetRpt(string refno, string fchkdate, string tchkdate,string dbstr)
    {
        // rptXml holds the part list and becomes the reply. backDocPartno holds per-check limits
        // and axis range, backDocAvg holds every detail row, and chartDocXml holds one graph at a
        // time.
        XmlDocument rptXml = new XmlDocument();//暫存圖表
        XmlDocument backDocPartno = new XmlDocument();//料號
        XmlDocument backDocAvg = new XmlDocument();//均值        
        XmlDocument chartDocXml = new XmlDocument();//暫存圖表
        System.Data.SqlClient.SqlDataAdapter myadapter = null;
        DataSet ds = new DataSet();
        XmlElement ele,ele2, ele3, ele4, ele5;
        XmlNode graphNode;
        XmlNodeList cpknodes, valuenodes, valuenodes2;

        // All queries, the header update and the procedure run on this one command, so they share
        // its transaction and later reads see earlier writes. Nothing is kept until SqlCommit at
        // the end.
        SqlCommand myCommand = SqlHelper.GetTranCommand1(dbstr);
        int k1, k2, k3;
        try
        {
            #region 選取區間
            myCommand.Parameters.AddWithValue("@refno", refno ?? "");
            myCommand.CommandText = "select selectmode,chkmode,analysistype,numsheets from aimpdabilityinfoh where refno=@refno";
            myCommand.CommandType = CommandType.Text;
            myadapter = new SqlDataAdapter(myCommand);
            DataSet dsDateRange = new DataSet();
            myadapter.Fill(dsDateRange);
            // Rows[0] assumes the header exists; a missing refno throws here and ends in the
            // rollback and an "error:" reply. Only selectmode "0" overwrites the stored range with
            // the caller's dates; other modes keep the stored range.
            if (dsDateRange.Tables[0].Rows[0]["selectmode"].ToString() == "0")
            {
                myCommand.CommandText = "update aimpdabilityinfoh set fchkdate=@fchkdate,tchkdate=@tchkdate where refno=@refno";
                myCommand.Parameters.AddWithValue("@fchkdate", fchkdate ?? "");
                myCommand.Parameters.AddWithValue("@tchkdate", tchkdate ?? "");
                myCommand.ExecuteNonQuery();
            }
        
            #endregion
            #region 先執行計算儲存程序
            // Clearing is needed because the procedure gets its own typed @refno (NVarChar 20);
            // otherwise the leftover @fchkdate and @tchkdate would be sent to it too.
            myCommand.Parameters.Clear();
            myCommand.CommandType = CommandType.StoredProcedure;
            myCommand.CommandText = "aimpdabilityinfo_sp";
            myCommand.Parameters.Add(new SqlParameter("@refno", SqlDbType.NVarChar, 20)).Value = refno;
            myCommand.ExecuteNonQuery();
            #endregion
            myCommand.CommandType = CommandType.Text;
            // Switches back to text commands with only @refno, which the next three queries share.
            myCommand.Parameters.Clear();
            myCommand.Parameters.AddWithValue("@refno", refno ?? "");
            #region 料號
            // One row per partno and ppartno pair. Descriptions and sizes are taken with max, so
            // differing values within a pair collapse to the largest.
            myCommand.CommandText = "select partno,partdesc=max(partdesc),ppartno,ppartdesc=max(ppartdesc),sizes=max(sizes) from aimpdabilityinfoi where refno=@refno group by partno,ppartno";
            myCommand.CommandType = CommandType.Text;
            myadapter = new SqlDataAdapter(myCommand);
            ds = new DataSet();
            myadapter.Fill(ds);            
            rptXml = ConvertXml.NodesToAttributes(ds);
            #endregion
            #region 圖表標題-最大/最小值等

            // Per part, ppartno and chkdesc: lowest dvalue, highest uvalue and a padded axis
            // range. Example: min dvalue 10, max dvalue 12, max uvalue 20 gives
            // round((20-12)/4,0)=2, so minvalue 8 and maxvalue 22.
            myCommand.CommandText = "select partno,ppartno,chkdesc,min(dvalue) as dvalue,max(uvalue) as uvalue,minvalue=min(dvalue)-round((max(uvalue)-max(dvalue))/4,0),maxvalue=max(uvalue)+round((max(uvalue)-max(dvalue))/4,0) from aimpdabilityinfoi where refno=@refno group by partno,ppartno,chkdesc";
            myCommand.CommandType = CommandType.Text;
            myadapter = new SqlDataAdapter(myCommand);
            ds = new DataSet();
            myadapter.Fill(ds);
            backDocPartno = ConvertXml.NodesToAttributes(ds);
            #endregion
            #region 均值
            // Every detail row, ordered by part, check item and date, so the avevalue points later
            // picked per chart come out in date order.
            myCommand.CommandText = "select convert(varchar(10),chkdate,121) as chkdt,* from aimpdabilityinfoi where refno=@refno order by partno,ppartno,chkdesc,chkdate";
            myCommand.CommandType = CommandType.Text;
            myadapter = new SqlDataAdapter(myCommand);
            ds = new DataSet();
            myadapter.Fill(ds);            
            backDocAvg = ConvertXml.NodesToAttributes(ds);            
            #endregion

            #region 先填充料號
            // Part rows are found as z:row under rs:data through the rs/z namespace manager.
            cpknodes = rptXml.SelectNodes("//rs:data/z:row", ConvertXml.getNamespaceManager_rsz(rptXml.NameTable));
            k1 = 0;
            for (k2 = 0; k2 < cpknodes.Count; k2++)//依料號作圖表
            {
                ele4 = (XmlElement)cpknodes[k2];
                k1 = k2 + 1;
                // sortno is 1-based: the first part row gets 1, the second 2, and so on.
                ele4.SetAttribute("sortno", k1.ToString());
                //多圖表
                valuenodes = backDocPartno.SelectNodes("//rs:data/z:row[@partno=" + ConvertXml.XPathStr(ele4.GetAttribute("partno")) + " and @ppartno=" + ConvertXml.XPathStr(ele4.GetAttribute("ppartno")) + "]", ConvertXml.getNamespaceManager_rsz(backDocPartno.NameTable));//搜尋行數，依料號
                for (k3 = 0; k3 < valuenodes.Count; k3++)//多圖表
                {
                    ele5 = (XmlElement)valuenodes[k3];
                    // Reloading replaces the previous chart, so chartDocXml holds only the current
                    // one. The caption is XML-escaped; the axis bounds are copied as text.
                    chartDocXml.LoadXml("<graph caption=\"" + System.Security.SecurityElement.Escape(ele5.GetAttribute("chkdesc")) + "\" yaxisminvalue=\"" + ele5.GetAttribute("minvalue") + "\" yaxismaxvalue=\"" + ele5.GetAttribute("maxvalue") + "\" />");
                
                    //建立 category 節點
                    ele = chartDocXml.CreateElement("categories");
                    chartDocXml.DocumentElement.AppendChild(ele);
                    //找出 imaport日期
                    graphNode = chartDocXml.SelectSingleNode("//graph/categories");
                    // The shared command still carries earlier parameters, so they are cleared and
                    // the four filters are re-added for each chart.
                    myCommand.Parameters.Clear();
                    myCommand.Parameters.AddWithValue("@refno", refno ?? "");
                    myCommand.Parameters.AddWithValue("@partno", ele5.GetAttribute("partno"));
                    myCommand.Parameters.AddWithValue("@ppartno", ele5.GetAttribute("ppartno"));
                    myCommand.Parameters.AddWithValue("@chkdesc", ele5.GetAttribute("chkdesc"));
                    // Distinct dates for this chart; their count n sets the number of categories
                    // and the number of points in each limit line.
                    myCommand.CommandText = "select distinct convert(varchar(10),chkdate,121) as chkdate from aimpdabilityinfoi where refno=@refno and partno=@partno and ppartno=@ppartno and chkdesc=@chkdesc";
                    myCommand.CommandType = CommandType.Text;
                    myadapter = new SqlDataAdapter(myCommand);
                    DataSet ds3 = new DataSet();
                    myadapter.Fill(ds3);
                    //傳進 category 節點中
                    for (k1 = 0; k1 < ds3.Tables[0].Rows.Count; k1++)
                    {
                        ele = chartDocXml.CreateElement("category");
                        // The label is month/day without zero padding, parsed back from the
                        // yyyy-mm-dd text produced by style 121.
                        ele.SetAttribute("name", System.Convert.ToDateTime(ds3.Tables[0].Rows[k1]["chkdate"]).Month.ToString() + "/" + System.Convert.ToDateTime(ds3.Tables[0].Rows[k1]["chkdate"]).Day.ToString());
                        graphNode.AppendChild(ele);
                    }
                    //建立規格下限值 dataset
                    graphNode = chartDocXml.SelectSingleNode("//graph");
                    ele = chartDocXml.CreateElement("dataset");
                    ele.SetAttribute("seriesName", "下限值");
                    ele.SetAttribute("color", "F1683C");
                    ele.SetAttribute("anchorBorderColor", "F1683C");
                    graphNode.AppendChild(ele);
                    // Lower-limit line: the same dvalue repeated n times, so it plots flat across
                    // every category.
                    for (k1 = 0; k1 < ds3.Tables[0].Rows.Count; k1++)
                    {
                        ele2 = chartDocXml.CreateElement("set");
                        ele2.SetAttribute("value", ele5.GetAttribute("dvalue"));
                        ele.AppendChild(ele2);
                    }
                    //建立規格上限值 dataset
                    graphNode = chartDocXml.SelectSingleNode("//graph");
                    ele = chartDocXml.CreateElement("dataset");
                    ele.SetAttribute("seriesName", "上限值");
                    ele.SetAttribute("color", "F1683C");
                    ele.SetAttribute("anchorBorderColor", "F1683C");
                    graphNode.AppendChild(ele);
                    // Upper-limit line: uvalue repeated n times in the same way.
                    for (k1 = 0; k1 < ds3.Tables[0].Rows.Count; k1++)
                    {
                        ele2 = chartDocXml.CreateElement("set");
                        ele2.SetAttribute("value", ele5.GetAttribute("uvalue"));
                        ele.AppendChild(ele2);
                    }
                    //建立avg值 dataset
                    graphNode = chartDocXml.SelectSingleNode("//graph");
                    ele = chartDocXml.CreateElement("dataset");
                    ele.SetAttribute("seriesName", "均值");
                    // The average series is written with empty color attributes.
                    ele.SetAttribute("color", "");//均值顏色
                    ele.SetAttribute("anchorBorderColor", "");//均值顏色
                    graphNode.AppendChild(ele);
                    // One point per matching detail row, in date order. If a date has several
                    // rows, this series has more points than there are categories.
                    valuenodes2 = backDocAvg.SelectNodes("//z:row[@partno=" + ConvertXml.XPathStr(ele5.GetAttribute("partno")) + " and @ppartno=" + ConvertXml.XPathStr(ele5.GetAttribute("ppartno")) + " and @chkdesc=" + ConvertXml.XPathStr(ele5.GetAttribute("chkdesc")) + "]", ConvertXml.getNamespaceManager_rsz(backDocAvg.NameTable));//搜尋行數，依料號
                    for (k1 = 0; k1 < valuenodes2.Count; k1++)
                    {
                        ele3 = (XmlElement)valuenodes2[k1];
                        ele2 = chartDocXml.CreateElement("set");
                        ele2.SetAttribute("value", ele3.GetAttribute("avevalue"));//均值
                        ele.AppendChild(ele2);                       
                    }
                    //把chartDocXml的node轉入xmldoc並串在一起
                    ele5.AppendChild(backDocPartno.ImportNode(graphNode, true));

                    // ele5, now holding its graph, is deep-copied into rptXml under the part row,
                    // giving part, then check item, then graph.
                    ele4.AppendChild(rptXml.ImportNode(ele5, true));
                }    
            }
            #endregion                     
            // The date update and the procedure's work become permanent only here, after the whole
            // report was built.
            SqlHelper.SqlCommit(myCommand);            
            return rptXml.InnerXml;
        }
        catch (Exception e1)
        {
        	SqlHelper.SqlRollback(myCommand);
            // The "error:" prefix lets callers tell a failure from the XML reply.
            return "error:" + e1.Message;
        } 
    }
    #endregion
	}
}
