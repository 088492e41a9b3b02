/*
 * Manages quality-report definitions in aimqualityinfoh, their detail rows in aimqualityinfoi, and
 * the users allowed to view them. Every public method takes a connection string and returns XML or
 * a status string instead of throwing. SaveItem and SaveUser read an rs:data/z:row document, run
 * their statements on one transactional command, and then commit or roll back. GetRpt refreshes
 * the detail rows once the stored interval has passed, either through a stored procedure or by
 * importing Excel files from a shared directory, and then returns them sorted. GetRemotePic sends
 * the report's part numbers to a remote web service, CheckUser gates access per user, and a static
 * lock serializes the refresh across concurrent GetRpt calls.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections;
using System.Text;
using System.Security.Cryptography;
using System.Web;
using System.Xml.XPath;
using System.Web.Caching;
using renrato.Components.common;
using System.Data.SqlTypes;
using System.IO.Compression;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Xsl;
using Microsoft.Win32;
using renrato.Components;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.IM
{
	public class VAimqualityinfo
	{ 
  
    /// <summary>
    /// Same value as the funcno literal that SaveItem uses when it deletes view-user rows for a
    /// report.
    /// </summary>
    protected const string Funcno = "IM_MANAGE_QUALITY";

	/// <summary>
	/// The class keeps no instance state; every other member is static.
	/// </summary>
	public VAimqualityinfo()
    {
	      }

	/// <summary>
	/// Reads the header row for refno with a parameterized query, sending a null refno as an empty
	/// string. On an exception the bare exception message is returned in place of the XML, with no
	/// "error:" prefix as in GetRpt.
	/// </summary>
	public static string Getitem(string refno,string dbstr)
	{
		//0:成功 1:失敗
		string lStr="";
		try
		{
		    DataSet l1= SqlHelper.ExecuteDataset(dbstr,CommandType.Text,"select * from aimqualityinfoh where refno=@refno",new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });
	        lStr= ConvertXml.NodesToAttributes2(l1);		
	        return lStr;
		}	
		catch(Exception ex) 
		{
			lStr=ex.Message;
			return lStr;
		}
		
	}
	
	/// <summary>
	/// Applies one header change, chosen by the row's editmode attribute ("1" insert, "2" update,
	/// "3" delete), inside a transaction. It returns "ok:" plus refno after commit, or the
	/// exception message after rollback. Any other editmode runs no statement but still commits and
	/// returns "ok:".
	/// </summary>
	public static string SaveItem(XmlDocument xmldoc,string dbstr)
	{
		string lStr="";
		string refno="";
		// This one command and its transaction carry every statement below, so they commit or roll
		// back together.
		SqlCommand cmd=SqlHelper.GetTranCommand1(dbstr);//返回一個在編寫或整理操作時使用的新 Command 對象
		
		try
		{   			
	 
            // Doubling every apostrophe in the whole document lets attribute values sit between
            // single quotes in the SQL text below. For example, O'Neil becomes O''Neil and is
            // stored as O'Neil. This changes the caller's xmldoc in place.
            xmldoc.LoadXml(xmldoc.InnerXml.Replace("'","''"));
    	    XmlNamespaceManager ns = renrato.Components.common.ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
			// If the document has no such row, el1 is null and GetAttribute throws, which the
			// catch turns into a rollback and the exception message.
			XmlElement el1=(XmlElement)(xmldoc.SelectSingleNode("//xml/rs:data/z:row",ns));  
			refno=el1.GetAttribute("refno");
			switch(el1.GetAttribute("editmode"))
			{
				case "1": //新增
					lStr="insert into aimqualityinfoh(refno,fvendno,tvendno,remark,createby,lasteditby,times,pagetime,sortby,isbom,isord,cwidth,pagesize,picno,isoutdata,hostno,docno,isrehost,rehostno) values("
						+"N'"+el1.GetAttribute("refno")+"'"
						+",N'"+el1.GetAttribute("fvendno")+"'"
						+",N'"+el1.GetAttribute("tvendno")+"'"
						+",N'"+el1.GetAttribute("remark")+"'"
						+",N'"+el1.GetAttribute("createby")+"'"
						+",N'"+el1.GetAttribute("lasteditby")+"'"
						+","+renrato.Components.common.TypeCheck.ToDouble(el1.GetAttribute("times"))
						+","+renrato.Components.common.TypeCheck.ToDouble(el1.GetAttribute("pagetime"))
						+",'"+el1.GetAttribute("sortby")+"'"
						+",'"+el1.GetAttribute("isbom")+"'"
						+",'"+el1.GetAttribute("isord")+"'"
						+","+renrato.Components.common.TypeCheck.ToDouble(el1.GetAttribute("cwidth"))
						+","+renrato.Components.common.TypeCheck.ToDouble(el1.GetAttribute("pagesize"))
						+","+renrato.Components.common.TypeCheck.ToDouble(el1.GetAttribute("picno"))
						+",'"+el1.GetAttribute("isoutdata")+"'"
						+",'"+el1.GetAttribute("hostno")+"'"
						+",'"+el1.GetAttribute("docno")+"'"
						+",'"+el1.GetAttribute("isrehost")+"'"
						+",'"+el1.GetAttribute("rehostno")+"')";				
					
	    			cmd.CommandText=lStr;
                    cmd.ExecuteNonQuery();  

					break;
				// The update leaves refno and createby unchanged and stamps lasteditdt with the
				// server's current time.
				case "2": //編輯
				    lStr="update aimqualityinfoh set"
						+" fvendno=N'"+el1.GetAttribute("fvendno")+"'"
						+",tvendno=N'"+el1.GetAttribute("tvendno")+"'"
						+",remark=N'"+el1.GetAttribute("remark")+"'"
					    +",lasteditby=N'"+el1.GetAttribute("lasteditby")+"'"
						+",times="+renrato.Components.common.TypeCheck.ToDouble(el1.GetAttribute("times"))
						+",pagetime="+renrato.Components.common.TypeCheck.ToDouble(el1.GetAttribute("pagetime"))
						+",sortby='"+el1.GetAttribute("sortby")+"'"
						+",isbom='"+el1.GetAttribute("isbom")+"'"
						+",isord='"+el1.GetAttribute("isord")+"'"
						+",cwidth="+renrato.Components.common.TypeCheck.ToDouble(el1.GetAttribute("cwidth"))
						+",pagesize="+renrato.Components.common.TypeCheck.ToDouble(el1.GetAttribute("pagesize"))
						+",picno="+renrato.Components.common.TypeCheck.ToDouble(el1.GetAttribute("picno"))
						+",isoutdata='"+el1.GetAttribute("isoutdata")+"'"
						+",hostno='"+el1.GetAttribute("hostno")+"'"
						+",docno='"+el1.GetAttribute("docno")+"'"
						+",isrehost='"+el1.GetAttribute("isrehost")+"'"
						+",rehostno='"+el1.GetAttribute("rehostno")+"'"
						+",lasteditdt=getdate()"
					    +" where refno='"+el1.GetAttribute("refno")+"'"; 
				
	    			cmd.CommandText=lStr;
                    cmd.ExecuteNonQuery();  

					// Backdating createdt on all detail rows puts GetRpt's max(createdt) plus
					// interval before now, so the next report call re-imports with the new
					// settings.
					cmd.CommandText="update aimqualityinfoi set createdt='1900-01-01' where refno='"+el1.GetAttribute("refno")+"'"; 
                    cmd.ExecuteNonQuery(); 
					break;
				// Removes the header, its detail rows and the view-user rows registered under
				// IM_MANAGE_QUALITY for this refno, all in the same transaction.
				case "3":  //刪除 
					cmd.CommandText="delete aimqualityinfoh where refno='"+el1.GetAttribute("refno")+"'"; 
				    cmd.ExecuteNonQuery();  
                    cmd.CommandText="delete aimqualityinfoi where refno='"+el1.GetAttribute("refno")+"'"; 
				    cmd.ExecuteNonQuery();  
					cmd.CommandText="delete aimviewuserinfo where refno='"+el1.GetAttribute("refno")+"' and funcno='IM_MANAGE_QUALITY'"; 
				    cmd.ExecuteNonQuery(); 
					break;
			} 
			SqlHelper.SqlCommit(cmd);//利用事务来保证数据的一致性
            lStr="ok:"+refno;	
	        return lStr;
		}	
		catch(Exception ex) 
		{ 
			SqlHelper.SqlRollback(cmd);//出現錯誤則回滾
		 	lStr=ex.Message;
            return lStr;
		}
	}
    /// <summary>
    /// Returns one report's detail rows as XML. It first refreshes them when nothing has been
    /// imported yet or when the header's times interval, in minutes, has passed since the latest
    /// createdt. Errors roll back and return "error:" plus a message.
    /// </summary>
    public static string GetRpt(string refno, string fvendno, string tvendno, string sortby, string isoutdata, string dbstr)
    {
        SqlDataAdapter tmpda = null;
        string sortbystr = "";
        double times = 0;
        bool needimport = true;
       
        DateTime oldtimes = new DateTime();        
        object tmpol;
        tmpol=null;
        // All queries, the refresh and the final select share this one transactional command.
        // Parameters added with SetParameter stay on it, so the @refno set here is reused by every
        // later statement.
        SqlCommand cmd = SqlHelper.GetTranCommand1(dbstr);//返回一個在編寫或整理操作時使用的新 Command 對象
        try
        {

            cmd.CommandText = "select hostno,docno,times from aimqualityinfoh where refno=@refno";
            cmd.CommandType = CommandType.Text;
            SetParameter(cmd, "@refno", refno);
            tmpda = new SqlDataAdapter(cmd);
            DataSet tmpds = new DataSet();
            tmpda.Fill(tmpds);
            // Rows[0] throws when refno has no header row, which lands in the catch with an
            // "error:" result.
            times = renrato.Components.common.TypeCheck.ToDouble(tmpds.Tables[0].Rows[0]["times"]);
            //首次打開此界面和查詢快照間隔頻率分鐘內需要導入
            cmd.CommandText = "select max(createdt) from  aimqualityinfoi where refno=@refno";
            // max over no rows yields DBNull, whose ToString is empty, so needimport stays true
            // and the first call always imports.
            tmpol = cmd.ExecuteScalar();//最后导入过的时间

            if (tmpol != null && tmpol.ToString().TrimStart().TrimEnd() != "")
            {
                oldtimes = Convert.ToDateTime(tmpol);
                // For example, times 30 with latest createdt 10:00 gives 10:30, so at 10:20 no
                // import is needed and at 10:45 one is.
                needimport = oldtimes.AddMinutes(times) <= System.DateTime.Now;//如未導入或在一定时间内需要导入
            }

            if (needimport)
            {
                // The check is repeated inside the lock so that a caller who waited while another
                // thread imported sees the fresh createdt and skips a second import.
                lock (islock)//锁定代码块中的共享资源，以实现线程同步
                {
                    tmpol = null;
                    needimport = true;
                    //取時間 ,時間是有效期,過期就需要重新更新數據
                    times = renrato.Components.common.TypeCheck.ToDouble(tmpds.Tables[0].Rows[0]["times"]);

                    //首次打開此界面和查詢快照間隔時間拌需要導入
                    cmd.CommandText = "select max(createdt) from  aimqualityinfoi where refno=@refno";//检索建立时间
                    tmpol = cmd.ExecuteScalar();//最后导入过的时间

                    if (tmpol != null && tmpol.ToString().TrimStart().TrimEnd() != "")
                    {
                        oldtimes = Convert.ToDateTime(tmpol);
                        needimport = oldtimes.AddMinutes(times) <= System.DateTime.Now;//如未導入或在一定时间内需要导入
                    }

                    if (needimport)
                    {
                        if (isoutdata.ToLower().Trim() != "true")//如不是外部數據
                        {
                            // cmd still carries @refno, so the procedure is called with that
                            // single parameter.
                            cmd.CommandType = CommandType.StoredProcedure;//设置為存儲過程
                            cmd.CommandText = "aimqualityinfo_sp";
                            cmd.ExecuteNonQuery();

                            // Switches back to text so the later queries on this command run as
                            // plain SQL.
                            cmd.CommandType = CommandType.Text;
                        }
                        else//如是外部導入
                        {
                            //取路徑
                            if (tmpds.Tables[0].Rows.Count > 0 && tmpds.Tables[0].Rows[0]["hostno"].ToString() == "")
                            {
                                SqlHelper.SqlRollback(cmd);
                                sortbystr = "error:請先選擇共享目錄!";

                                return sortbystr;
                            }

                            if (tmpds.Tables[0].Rows.Count > 0 && tmpds.Tables[0].Rows[0]["docno"].ToString() == "")
                            {
                                SqlHelper.SqlRollback(cmd);
                                sortbystr = "error:請先選擇數據文檔!";

                                return sortbystr;
                            }

                            if (tmpds.Tables[0].Rows.Count > 0)
                            {
                                cmd.CommandText = "select hostname,directorydesc from aimdirsharedh where directoryno=@hostno";
                                cmd.CommandType = CommandType.Text;
                                SetParameter(cmd, "@hostno", tmpds.Tables[0].Rows[0]["hostno"].ToString());
                                tmpda = new SqlDataAdapter(cmd);
                                DataSet hostds = new DataSet();
                                tmpda.Fill(hostds);

                                if (hostds.Tables[0].Rows.Count == 0)
                                {
                                    SqlHelper.SqlRollback(cmd);
                                    sortbystr = "error:共享目錄信息不存在!";

                                    return sortbystr;
                                }

                                cmd.CommandText = "select b.style,b.filename,b.workbook from aimdatadocseth a inner join aimdatadocseti b on a.docno=b.docno where a.docno=@docno order by b.style";
                                cmd.CommandType = CommandType.Text;
                                SetParameter(cmd, "@docno", tmpds.Tables[0].Rows[0]["docno"].ToString());
                                tmpda = new SqlDataAdapter(cmd);
                                DataSet docds = new DataSet();
                                tmpda.Fill(docds);

                                if (docds.Tables[0].Rows.Count == 0)
                                {
                                    SqlHelper.SqlRollback(cmd);
                                    sortbystr = "error:數據文檔信息不存在";

                                    return sortbystr;
                                }

                                // Existing detail rows are deleted first so the import replaces
                                // them instead of appending. The delete rolls back with everything
                                // else if a file cannot be read.
                                cmd.CommandText = "delete aimqualityinfoi where refno=@refno";
                                cmd.ExecuteNonQuery();

                                // For example, hostname srv and directorydesc share give
                                // \\srv/share, and Path.Combine then appends each file name.
                                string tmppath = @"\\" + hostds.Tables[0].Rows[0][0].ToString() + @"/" + hostds.Tables[0].Rows[0][1].ToString();
                                string tmppathstore = string.Empty;

                                for (int i = 0; i < docds.Tables[0].Rows.Count; i++)
                                {
                                    // Only document lines whose style is "0" are imported. The
                                    // workbook value (third column) is passed to ExcelHelper.Query
                                    // together with the file path.
                                    if (docds.Tables[0].Rows[i][0].ToString() == "0")
                                    {
                                        tmppathstore = System.IO.Path.Combine(tmppath, docds.Tables[0].Rows[i][1].ToString());
                                        DataTable dt = ExcelHelper.Query(tmppathstore, docds.Tables[0].Rows[i][2].ToString());

                                        for (int j = 0; j < dt.Rows.Count; j++)
                                        {
                                            // Resetting the text on every row is harmless because
                                            // SetParameter updates the existing parameters in
                                            // place. vendno and billnotype are upper-cased so
                                            // later comparisons such as billnotype='OQC' match.
                                            cmd.CommandText = "insert into aimqualityinfoi(refno,vendno,billno,billnotype,batno,odno,partno,partdesc,ppartno,qty,comment,note,remark,tmpcol1,tmpcol2,tmpcol3) values (@refno,@vendno,@billno,@billnotype,@batno,@odno,@partno,@partdesc,@ppartno,@qty,@comment,@note,@remark,@tmpcol1,@tmpcol2,@tmpcol3)";
                                            SetParameter(cmd, "@vendno", dt.Rows[j]["vendno"].ToString().ToUpper());
                                            SetParameter(cmd, "@billno", dt.Rows[j]["billno"].ToString());
                                            SetParameter(cmd, "@billnotype", dt.Rows[j]["billnotype"].ToString().ToUpper());
                                            SetParameter(cmd, "@batno", dt.Rows[j]["batno"].ToString());
                                            SetParameter(cmd, "@odno", dt.Rows[j]["odno"].ToString());
                                            SetParameter(cmd, "@partno", dt.Rows[j]["partno"].ToString());
                                            SetParameter(cmd, "@partdesc", dt.Rows[j]["partdesc"].ToString());
                                            SetParameter(cmd, "@ppartno", dt.Rows[j]["ppartno"].ToString());
                                            SetParameter(cmd, "@qty", renrato.Components.common.TypeCheck.ToDouble(dt.Rows[j]["qty"]));
                                            SetParameter(cmd, "@comment", dt.Rows[j]["comment"].ToString());
                                            SetParameter(cmd, "@note", dt.Rows[j]["note"].ToString());
                                            SetParameter(cmd, "@remark", dt.Rows[j]["remark"].ToString());
                                            // The sheet's description, size and name columns are
                                            // kept in tmpcol1 to tmpcol3, which the external-data
                                            // select below reads back as ppartdesc, psizes and
                                            // vendname.
                                            SetParameter(cmd, "@tmpcol1", dt.Rows[j]["ppartdesc"].ToString());
                                            SetParameter(cmd, "@tmpcol2", dt.Rows[j]["psizes"].ToString());
                                            SetParameter(cmd, "@tmpcol3", dt.Rows[j]["vendname"].ToString());

                                            cmd.ExecuteNonQuery();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }//结束锁定
            }

            // Any sortby other than "0", "1" or "2" leaves sortbystr empty, so the rows come back
            // with no ORDER BY.
            switch (sortby)
            {
                case "0"://按批次排序
                    sortbystr = " order by a.batno";
                    break;

                case "1"://按客戶.批次排序
                    sortbystr = " order by a.vendno,a.batno";
                    break;

                case "2"://按客戶.批次.款號.成品款號排序
                    sortbystr = " order by a.vendno,a.batno,a.partno,a.ppartno";
                    break;
            }
            if (isoutdata.ToLower().Trim() != "true")
            {
                // For internal data, the product description is looked up by partno for IQC and
                // OQC bills and by ppartno otherwise. The short name comes from aaccust for OQC
                // and from aacvend for every other bill type.
                cmd.CommandText = "select a.*,ppartdesc=isnull(b.partdesc,''),psizes=isnull(b.sizes,''),"
                    + "vendname=isnull(case when a.billnotype='OQC' then (select top 1 shortname from aaccust where custno=a.vendno) else (select top 1 shortname from aacvend where vendno=a.vendno) end,'')"
                    + " from aimqualityinfoi a left outer join abaproddocu b on case when a.billnotype='IQC' or a.billnotype='OQC' then a.partno else a.ppartno end=b.partno where a.refno=@refno"
                    + sortbystr;
            }
            else
            {
                cmd.CommandText = "select a.*,ppartdesc=a.tmpcol1,psizes=a.tmpcol2,vendname=a.tmpcol3"
                    + " from aimqualityinfoi a  where a.refno=@refno"
                    + sortbystr;
            }

            cmd.CommandType = CommandType.Text;

            tmpda = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            tmpda.Fill(ds);

            // The commit also ends the transaction held through the refresh, making any imported
            // rows permanent.
            SqlHelper.SqlCommit(cmd);
            return ConvertXml.NodesToAttributes2(ds);
        }
        catch (Exception ex)
        {
            SqlHelper.SqlRollback(cmd);
            return "error:" + ex.Message;

        }

    }
        


    /// <summary>
    /// Asks a remote SOAP service for pictures of the parts used by one report, authenticating with
    /// the company's configured name and the user's stored password. It returns the service's XML
    /// or an exception message. No transaction is opened, and the command is released in finally.
    /// </summary>
    public static string GetRemotePic(string refno, string userno,string dbstr)
    {
        SqlDataAdapter tmpda = null;
        DataSet tmpds=new DataSet();
        object tmpol = null;
        XmlDocument xmldoc = new XmlDocument();
        SqlCommand cmd = SqlHelper.GetCommand1(dbstr);
      
        try
        {
            //api & pass
            cmd.CommandText = "select sub4,sub6 from asycompany";
            cmd.CommandType = CommandType.Text;

            tmpda = new SqlDataAdapter(cmd);
            tmpds = new DataSet();
            tmpda.Fill(tmpds);

            // Rows[0] below throws when asycompany has no row, which ends in the catch.
            if (tmpds.Tables.Count == 1)
            {
                string apistr = tmpds.Tables[0].Rows[0][0].ToString();
                string dbname = tmpds.Tables[0].Rows[0][1].ToString();

                cmd.CommandText = "select password from asyuser where userno=@userno";
                SetParameter(cmd, "@userno", userno);

                // An unknown userno makes ExecuteScalar return null, and tmpol.ToString() then
                // throws into the catch.
                tmpol = cmd.ExecuteScalar();

                string passwordstr = tmpol.ToString();
                passwordstr = renrato.Components.common.ConvertXml.DeCode(passwordstr);

                string apiwebString=string.Empty;

                if (apistr != null)
                    apiwebString = apistr.Trim();


                if (apiwebString.StartsWith("/"))
                    apiwebString = apiwebString.Substring(1);


                if (!apiwebString.ToLower().StartsWith("http://") && !apiwebString.ToLower().StartsWith("https://"))
                    apiwebString = "http://" + apiwebString;


                if (apiwebString.EndsWith("/"))
                    apiwebString = apiwebString + "services/TPSService?wsdl";
                else
                    apiwebString = apiwebString + "/services/TPSService?wsdl";




                // INPQC and OUTPQC bills contribute ppartno and all others contribute partno, with
                // duplicates removed, all under the column name partno.
                cmd.CommandText = "select distinct case when billnotype='INPQC' or billnotype='OUTPQC' then ppartno else partno end as partno from aimqualityinfoi where refno=@refno";
                cmd.CommandType = CommandType.Text;
                SetParameter(cmd, "@refno", refno);

                tmpda = new SqlDataAdapter(cmd);
                DataSet partds = new DataSet();
                tmpda.Fill(partds);

                // Produces <xml><row partno="..."/>...</xml>, which is the string sent to
                // queryPartsPic.
                XmlDocument partxmldoc1 = NodesToAttributes(partds);

                GetoutdataXml aimboxws = new GetoutdataXml();
                aimboxws.Url = apiwebString;
                // A reply that is not well-formed XML makes LoadXml throw, and the caller gets the
                // exception message.
                xmldoc.LoadXml(aimboxws.queryPartsPic(dbname, userno, passwordstr, partxmldoc1.InnerXml));

                return xmldoc.InnerXml;
            }
            else
            {
                return "";
            }
        }   
        catch(Exception ex) 
        {
            return ex.Message;
        }
        finally
        {
            SqlHelper.EndCommand(cmd);
        }
    }

    /// <summary>
    /// Builds the report's user list from two queries: one returning at most one refno row, and one
    /// returning the assigned users joined to asyuser for their names. ConvertXml.AddChildNodes
    /// merges the two. Any failure returns the plain string "error".
    /// </summary>
    public static string GetUser(string refno, string DBStr)
    {
        XmlDocument lDom = new XmlDocument();

        try
        {
            string strSQL = "select top 1 refno from aimqualityinfouser where refno=@refno";
            DataSet nDs1 = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, strSQL, new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });
            strSQL = "select a.*,b.lname as username from aimqualityinfouser a left outer join asyuser b on a.userno=b.userno  where refno=@refno";
            DataSet nDs2 = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, strSQL, new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });
            lDom = ConvertXml.AddChildNodes(nDs1, nDs2);
            nDs1.Dispose();
            nDs2.Dispose();

            return lDom.InnerXml;
        }
        catch
        {
            return "error";
        }
    }

    /// <summary>
    /// Replaces the whole user list of one report in a transaction. It deletes the existing rows
    /// and then, unless editmode is "3", inserts one row per nested z:row. Success returns "ok:"
    /// plus refno; any failure rolls back and returns "10" without the exception text.
    /// </summary>
    public static string SaveUser(XmlDocument lDom, string DBStr)
    {
        XmlElement nEl;
        string strRefno="";
        StringBuilder lStr = new StringBuilder(lDom.InnerXml);
        // Apostrophes are doubled for the same reason as in SaveItem, because the values below are
        // concatenated between single quotes.
        lStr = lStr.Replace("'", "''");
        lDom.LoadXml(lStr.ToString());
        SqlCommand cmd = SqlHelper.GetTranCommand1(DBStr);
        
        try
        {
            cmd.CommandType = CommandType.Text;
            XmlNamespaceManager manager2 = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
            // The first z:row is the header. Its nested z:row children, selected just below, are
            // the users, and each one's tmpid is stored as sortno.
            nEl = (XmlElement)lDom.SelectSingleNode("//z:row", manager2);
            strRefno = nEl.GetAttribute("refno");
            cmd.CommandText = "delete aimqualityinfouser where refno='" + strRefno + "'";
            cmd.ExecuteNonQuery();
            XmlNodeList nNodes = lDom.SelectNodes("//z:row/z:row", manager2);
            if (nEl.GetAttribute("editmode") != "3")
                for (int i = 0; i < nNodes.Count; i++)
                {
                    nEl = (XmlElement)nNodes[i];
                    cmd.CommandText = "insert aimqualityinfouser(refno,sortno,userno,display,lasteditby)values( '" + strRefno + "',N'" + nEl.GetAttribute("tmpid") + "',N'" + nEl.GetAttribute("userno") + "','" +
                                       nEl.GetAttribute("display") + "',N'" + nEl.GetAttribute("lasteditby") + "')";
                    cmd.ExecuteNonQuery();
                }

            SqlHelper.SqlCommit(cmd);
            return "ok:" + strRefno;
        }
        catch (Exception ex)
        {
            SqlHelper.SqlRollback(cmd);
            string msg = ex.Message;
            return "10";//系统错误
        }
    }

    /// <summary>
    /// Returns "one" when the user may view the report and "none" otherwise. "supervisor", in any
    /// letter case and with surrounding spaces, passes without a query. Only rows with display=1
    /// count, and errors return "error".
    /// </summary>
    public static string CheckUser(string refno, string userno, string DBStr)
    {
        SqlCommand cmd = SqlHelper.GetCommand1(DBStr);
        try
        {
            if (userno.Trim().ToLower() == "supervisor")
                return "one";

            cmd.CommandText = "select * from aimqualityinfouser where refno=@refno and userno=@userno and display=1";
            SetParameter(cmd, "@refno", refno);
            SetParameter(cmd, "@userno", userno);
            // ExecuteScalar gives null when no row matches and the first column's value otherwise,
            // which is enough to tell the two cases apart.
            if (cmd.ExecuteScalar() == null)
                return "none";
            else
                return "one";
        }
        catch
        {
            return "error";
        }
        finally
        {
            SqlHelper.EndCommand(cmd);
        }
    }
 
    #region 移動到common
#region 編碼
    /// <summary>
    /// Encrypts UTF-8 text with DES, using the key from the VAimqualityinfo.DesKey app setting and
    /// a fixed eight-byte IV, and returns Base64. DES needs exactly eight key bytes, but PadLeft
    /// only pads shorter keys with leading spaces. A longer key or a missing setting therefore
    /// throws, and the exception message is returned instead.
    /// </summary>
    public static string DesEncrypt(string strText)
    {
        string k = ConfigurationManager.AppSettings["VAimqualityinfo.DesKey"];
        byte[] iv ={ 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        try
        {
            byte[] key = Encoding.UTF8.GetBytes(k.PadLeft(8));
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] inputByteArray = Encoding.UTF8.GetBytes(strText);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(key, iv), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();
            return Convert.ToBase64String(ms.ToArray());
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }
#endregion
#region 解密
    //解密的密码和编码的一样
    public static string DesDecrypt(string strText)
    {
        // Reverses DesEncrypt with the same key and IV: Base64 decoding, then DES decryption, then
        // UTF-8 decoding. Input that is not valid Base64 throws, and any exception's message is
        // returned in place of the plain text.
        try
        {
            string k = ConfigurationManager.AppSettings["VAimqualityinfo.DesKey"];
            byte[] iv ={ 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] s_Byte;

            byte[] Final_Byte = new byte[strText.Length];
            byte[] key = Encoding.UTF8.GetBytes(k.PadLeft(8));
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            s_Byte = Convert.FromBase64String(strText);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(key, iv), CryptoStreamMode.Write);
            cs.Write(s_Byte, 0, s_Byte.Length);
            cs.FlushFinalBlock();
            return System.Text.Encoding.UTF8.GetString(ms.ToArray());
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }
#endregion

    //用於去掉重複日期 
    static bool ColumnEqual(object objectA, object objectB)
    {
        // Two DBNull values count as equal, and DBNull never equals a real value. Other values
        // compare with Equals, so a boxed int 1 and a boxed double 1.0 are unequal.
        if (objectA == DBNull.Value && objectB == DBNull.Value)
            return true;

        if (objectA == DBNull.Value || objectB == DBNull.Value)
            return false;

        return (objectA.Equals(objectB));
    }
    //獲取不重複數據表
    static DataTable SelectDistinct(DataSet ds, string fieldName)
    {
        // Builds a one-column table holding each distinct value of fieldName from the first table
        // of ds, typed like the source column.
        DataTable dataTable = new DataTable();
        dataTable.Columns.Add(fieldName, ds.Tables[0].Columns[fieldName].DataType);
        object objectA = null;

        // Sorting by fieldName puts equal values next to each other, so comparing each row only
        // with the last kept value removes every duplicate. For example, b, a, b sorts to a, b, b
        // and yields a, b.
        DataRow[] foundDataRows = ds.Tables[0].Select("", fieldName);

        foreach (DataRow myRow in foundDataRows)
        {
            // objectA is null only before the first row. A DBNull value is stored as DBNull.Value,
            // so later DBNulls are skipped as duplicates.
            if (objectA == null || !(ColumnEqual(objectA, myRow[fieldName])))
            {
                objectA = myRow[fieldName];
                dataTable.Rows.Add(new object[] { objectA });
            }
        }
        return dataTable;//結束SelectDistinct方法
    }
    private static XmlDocument NodesToAttributes(DataSet ds)
    {
        // Wrapping the DataSet in an XmlDataDocument exposes its rows as Table elements, the
        // default name a SqlDataAdapter gives its first table.
        XmlDataDocument xmldoc = new XmlDataDocument(ds);

        return NodesToAttributes(xmldoc);
    }
    private static XmlDocument NodesToAttributes(XmlDocument xmldoc)
    {

        // Flattens each Table element into a row element whose attributes are the child elements'
        // names and texts. For example, <Table><partno>A1</partno></Table> becomes <row
        // partno="A1"/> under the <xml> root.
        string strxml = "<xml></xml>";
        XmlNode node = null;
        XmlNode node1 = null;
        IEnumerator xmlEnum = null;
        XmlElement el = null;

        //将目标模板的文档装入XmlDocument文档类中。
        XmlDocument targetdoc = new XmlDocument();
        targetdoc.Load(new StringReader(strxml));

        XmlNodeList nodeList = xmldoc.SelectNodes("//Table");


        IEnumerator ienum = nodeList.GetEnumerator();
        while (ienum.MoveNext())
        {
            node = (XmlNode)ienum.Current;
            xmlEnum = node.GetEnumerator();
            //创建行
            el = targetdoc.CreateElement("row");

            while (xmlEnum.MoveNext())
            {
                node1 = (XmlNode)xmlEnum.Current;
                el.SetAttribute(node1.Name, node1.InnerText);
            }
            targetdoc.DocumentElement.AppendChild(el);
        }
        xmldoc = null;
        return targetdoc;
    }
    //設置命令參數,已存在則更新其值
    private static void SetParameter(SqlCommand cmd, string name, object value)
    {
        // Lets one command be reused across statements: an existing name gets its value replaced,
        // a new name is added, and null becomes an empty string.
        if (cmd.Parameters.Contains(name))
            cmd.Parameters[name].Value = value ?? "";
        else
            cmd.Parameters.AddWithValue(name, value ?? "");
    }
    /// <summary>
    /// Being static, this one lock is shared by every GetRpt call in the process, whatever the
    /// report or database.
    /// </summary>
    private static readonly object islock = new object();
    #endregion
}
}
