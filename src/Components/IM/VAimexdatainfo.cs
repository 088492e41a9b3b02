/*
 * Manages report definitions in aimexdatainfoh, each linking a shared directory (hostno), a data
 * document (docno) and a field-mapping style (styleno), plus per-user access rows in
 * aimexdatainfouser. GetRpt reads those links and opens every file the data document lists on the
 * shared directory's UNC path through Excel automation. It queries each file with
 * ExcelHelper.Query, merges the tables and turns them into rowset XML whose rs:data element also
 * carries field captions, lengths and remarks. Excel work is serialised on islock, and the static
 * beforeTime/afterTime window set there is what KillExcelProcess reads to pick the processes it
 * ends. Save methods parse rowset XML, run their statements on one transaction command, and return
 * "ok:" plus the key or an error value.
 */
using System;
using System.Configuration;
using System.Data;
using System.Xml;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;
using System.IO;
using System.Diagnostics;
using Excel;
using System.Reflection;
using System.Text;
using System.Security.Cryptography;

namespace renrato.Components.IM
{
	public class VAimexdatainfo
	{
        /// <summary>
        /// Scopes the aimviewuserinfo rows that SaveItem deletes; being a constant, it is
        /// concatenated straight into that SQL text.
        /// </summary>
        protected const string Funcno = "IM_MANAGE_EXDATAINFO";

		#region 构造函数。

		public VAimexdatainfo()
		{
		}

		#endregion
        /// <summary>
        /// Shared by all GetRpt calls, so only one thread at a time creates Excel and writes the
        /// beforeTime/afterTime window.
        /// </summary>
        private static object islock = new object();
        #region 文件明细

        /// <summary>
        /// Returns the single header row as attribute-style rowset XML, or the exception message on
        /// failure. A null refno is sent as an empty string.
        /// </summary>
        public static string Getitem(string refno,string dbstr)
        {
            try
            {
                DataSet SrcDs = SqlHelper.ExecuteDataset(dbstr,CommandType.Text,"select * from aimexdatainfoh where refno=@refno",
                    new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });

                return common.ConvertXml.NodesToAttributes2(SrcDs);
            }
            catch(Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// Handles one header row found under //xml/rs:data/z:row, with no detail lines. Returns
        /// "ok:" plus refno after a commit, or the exception message after a rollback. An editmode
        /// other than 1, 2 or 3 writes nothing but still commits and returns "ok:".
        /// </summary>
        public static string SaveItem(System.Xml.XmlDocument xmldoc,string dbstr)
        {
            XmlNamespaceManager nsManager;
            XmlElement childnode;

            string refno = "",strsql,ReturnValue = "";
            
            SqlCommand cmd = SqlHelper.GetTranCommand1(dbstr);

            try
            {
                nsManager = common.ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
                //通过SelectSingleNode以"//"形式选择单个节点集，前面实用XmlNamespaceManager,是因为可能有命名空间所以实用它选择无命名空间的节点
                childnode = (XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row",nsManager);
                refno = childnode.GetAttribute("refno");

                switch(childnode.GetAttribute("editmode"))
                {
                    case "1":
                        strsql = "insert into aimexdatainfoh(refno,refdesc,remark,createby,lasteditby,times,pagetime,hostno,docno,styleno,isxlechange) values("
                            + "@refno,@refdesc,@remark,@createby,@lasteditby,@times,@pagetime,@hostno,@docno,@styleno,@isxlechange)";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@refno", childnode.GetAttribute("refno"));
                        cmd.Parameters.AddWithValue("@refdesc", childnode.GetAttribute("refdesc"));
                        cmd.Parameters.AddWithValue("@remark", childnode.GetAttribute("remark"));
                        cmd.Parameters.AddWithValue("@createby", childnode.GetAttribute("createby"));
                        cmd.Parameters.AddWithValue("@lasteditby", childnode.GetAttribute("lasteditby"));
                        cmd.Parameters.AddWithValue("@times", common.TypeCheck.ToDouble(childnode.GetAttribute("times")));
                        cmd.Parameters.AddWithValue("@pagetime", common.TypeCheck.ToDouble(childnode.GetAttribute("pagetime")));
                        cmd.Parameters.AddWithValue("@hostno", childnode.GetAttribute("hostno"));
                        cmd.Parameters.AddWithValue("@docno", childnode.GetAttribute("docno"));
                        cmd.Parameters.AddWithValue("@styleno", childnode.GetAttribute("styleno"));
                        cmd.Parameters.AddWithValue("@isxlechange", childnode.GetAttribute("isxlechange"));
                        cmd.CommandText = strsql;
                        cmd.ExecuteNonQuery();
                        break;
                    case "2":
                        // Rows are matched on refno, which itself is never changed by an update.
                        strsql = "update aimexdatainfoh set refdesc=@refdesc,remark=@remark,lasteditby=@lasteditby,"
                            + "times=@times,pagetime=@pagetime,hostno=@hostno,docno=@docno,styleno=@styleno,isxlechange=@isxlechange,"
                            + "lasteditdt=getdate() where refno=@refno";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@refdesc", childnode.GetAttribute("refdesc"));
                        cmd.Parameters.AddWithValue("@remark", childnode.GetAttribute("remark"));
                        cmd.Parameters.AddWithValue("@lasteditby", childnode.GetAttribute("lasteditby"));
                        cmd.Parameters.AddWithValue("@times", common.TypeCheck.ToDouble(childnode.GetAttribute("times")));
                        cmd.Parameters.AddWithValue("@pagetime", common.TypeCheck.ToDouble(childnode.GetAttribute("pagetime")));
                        cmd.Parameters.AddWithValue("@hostno", childnode.GetAttribute("hostno"));
                        cmd.Parameters.AddWithValue("@docno", childnode.GetAttribute("docno"));
                        cmd.Parameters.AddWithValue("@styleno", childnode.GetAttribute("styleno"));
                        cmd.Parameters.AddWithValue("@isxlechange", childnode.GetAttribute("isxlechange"));
                        cmd.Parameters.AddWithValue("@refno", childnode.GetAttribute("refno"));
                        cmd.CommandText = strsql;
                        cmd.ExecuteNonQuery();
                        break;
                    case "3":
                        //缺省清除相对应的数据
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@refno", childnode.GetAttribute("refno"));
                        // Deleting a definition also removes this module's aimviewuserinfo entries
                        // for the same refno, inside the same transaction.
                        cmd.CommandText = "delete aimexdatainfoh where refno=@refno";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "delete aimviewuserinfo where refno=@refno and funcno='" + Funcno + "'";
                        cmd.ExecuteNonQuery();
                        break;
                }
               
                SqlHelper.SqlCommit(cmd);
                ReturnValue = "ok:" + refno;

            }
            catch(Exception e)
            {
                SqlHelper.SqlRollback(cmd);
                ReturnValue = e.Message;
            }

            return ReturnValue;
        }
        /// <summary>
        /// Returns rowset XML on success, or text starting with "error:". The transaction command
        /// is only used for SELECTs here, yet every return path still ends with SqlCommit or
        /// SqlRollback. When refno matches no header, the whole block is skipped and the empty
        /// InnerXml of a new XmlDocument is returned.
        /// </summary>
        public static string GetRpt(string refno,string dbstr)
        {
            SqlDataAdapter da = null;
            DataSet myds = new DataSet();
            DataTable mydt = new DataTable();

            XmlDocument xmldoc = new XmlDocument ();
            XmlElement node;

            SqlCommand cmd = SqlHelper.GetTranCommand1(dbstr);

            try
            {
                //找到文件报表组的信息 判断是否想过共享目录与文件报表的组的选择
                cmd.CommandText = "select hostno,docno,styleno,isxlechange from aimexdatainfoh where refno=@refno";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@refno", refno ?? "");
                da = new SqlDataAdapter(cmd);
                DataSet lds = new DataSet();
                da.Fill(lds);
                
                // hostno is checked before docno, so a row missing both reports the
                // shared-directory message.
                if(lds.Tables[0].Rows.Count>0 && lds.Tables[0].Rows[0]["hostno"].ToString()=="")
                {
                    SqlHelper.SqlRollback(cmd);
                    return "error:請先選擇共享目錄!";
                }
                else if(lds.Tables[0].Rows.Count>0 && lds.Tables[0].Rows[0]["docno"].ToString()=="")
                {
                    SqlHelper.SqlRollback(cmd);
                    return "error:請先選擇數據文檔!";
                }

               
                //找到共享目录信息
                if(lds.Tables[0].Rows.Count>0)
                {

                    // Host name and directory description from aimdirsharedh, columns 0 and 1, are
                    // later joined into the UNC path.
                    cmd.CommandText = "select hostname,directorydesc from aimdirsharedh where directoryno=@hostno";
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@hostno", lds.Tables[0].Rows[0]["hostno"].ToString());
                    da = new SqlDataAdapter(cmd);
                    DataSet Hostds = new DataSet();
                    da.Fill(Hostds);
                    if(Hostds.Tables[0].Rows.Count==0)
                    {
                        SqlHelper.SqlRollback(cmd);
                        return "error:共享目錄信息不存在!";
                    }

                    //选择取得的文档信息
                    cmd.CommandText = "select b.style,b.filename,b.workbook from aimdatadocseth a inner join aimdatadocseti b on a.docno=b.docno where a.docno=@docno"
                            + " order by b.style";
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@docno", lds.Tables[0].Rows[0]["docno"].ToString());
                    da = new SqlDataAdapter(cmd);
                    DataSet Docds = new DataSet();
                    da.Fill(Docds);
                    if(Docds.Tables[0].Rows.Count==0)
                    {
                        SqlHelper.SqlRollback(cmd);
                        return "error:數據文檔信息不存在";
                    }
 
                    // Field settings are found in aimsetfieldi by matching its refno against the
                    // header's styleno, in sortno order.
                    cmd.CommandText = "select fieldno,fielddesc,fieldlen,remark from aimsetfieldi where refno=@styleno"
                            + " order by sortno";
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@styleno", lds.Tables[0].Rows[0]["styleno"].ToString());
                    da = new SqlDataAdapter(cmd);
                    DataSet Setds = new DataSet();
                    da.Fill(Setds);
                    if(Setds.Tables[0].Rows.Count==0)
                    {
                        SqlHelper.SqlRollback(cmd);
                        return "error:欄位對應設置信息不存在";
                    }

                    // For hostname srv01 and directorydesc reports this gives \\srv01\reports, and
                    // each filename is combined onto it.
                    string MyPathName = @"\\" + Hostds.Tables[0].Rows[0][0].ToString() + @"\" 
                        + Hostds.Tables[0].Rows[0][1].ToString();

                    string Filename = string.Empty;

                    lock (islock)
                    {
                        // beforeTime and afterTime bracket the creation of this Excel instance,
                        // and KillExcelProcess later ends Excel processes started inside that
                        // window. Setting them inside the lock keeps a concurrent call from moving
                        // the window.
                        beforeTime = DateTime.Now;
                        _Application excelApp = new Excel.ApplicationClass();            
                        afterTime = DateTime.Now;
                        try
                        {
                            for(int i = 0; i<Docds.Tables[0].Rows.Count;i++)
                            {
                                Filename = Path.Combine(MyPathName,Docds.Tables[0].Rows[i][1].ToString());

                                // When isxlechange is true, the first sheet is re-saved as a
                                // timestamped xlExcel7 copy, which is queried and then deleted;
                                // otherwise the original file is queried directly. A NULL
                                // isxlechange makes Convert.ToBoolean throw into the catch below.
                                if(Convert.ToBoolean(lds.Tables[0].Rows[0]["isxlechange"]))
                                {
                                    // Resetting to Normal clears any read-only or other attributes
                                    // on the source before Excel opens it.
                                    File.SetAttributes(Filename,FileAttributes.Normal);
                                    excelApp.Workbooks.Open( Filename, Missing.Value, Missing.Value, 
                                        Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, 
                                        Missing.Value, Missing.Value, Missing.Value, Missing.Value, 
                                        Missing.Value, Missing.Value, Missing.Value);

                                    
                                    // Only sheet 1 is saved to the new file, and alerts are
                                    // switched off so SaveAs does not stop on a prompt.
                                    _Worksheet eSheet = (_Worksheet)excelApp.Sheets[1];
                                    excelApp.DisplayAlerts = false;
                                    // The Ticks suffix makes each copy's name distinct; a workbook
                                    // value of sales gives sales_<ticks>.xls in the same shared
                                    // directory.
                                    Filename = Path.Combine(MyPathName,Docds.Tables[0].Rows[i][2].ToString() + "_" + DateTime.Now.Ticks.ToString() + ".xls");
                                    eSheet.SaveAs( Filename, XlFileFormat.xlExcel7, Missing.Value,
                                        Missing.Value, Missing.Value, Missing.Value, Missing.Value, 
                                        Missing.Value, Missing.Value, Missing.Value);

                                    // All workbooks are closed before the copy is read and
                                    // deleted, so Excel no longer has it open.
                                    excelApp.Workbooks.Close();
                                    mydt = ExcelHelper.Query(Filename,Docds.Tables[0].Rows[i][2].ToString());
                                    // Merge adds each table to myds, folding it into an existing
                                    // table of the same name if there is one.
                                    myds.Merge(mydt);
                                    File.Delete(Filename);
                                }
                                else
                                {
                                    mydt = ExcelHelper.Query(Filename,Docds.Tables[0].Rows[i][2].ToString());
                                    myds.Merge(mydt);
                                }
                            }
                            // Excel is ended on success and in the catch. The rethrow adds a
                            // prefix, so the outer catch rolls back and returns "error:" plus that
                            // message.
                            KillExcelProcess();
                        }
                        catch(Exception e)
                        {
                            KillExcelProcess();
                            throw  new Exception("EXCEL轉換失敗! "+ e.Message);
                        }
                    }
                    // Rows of every merged table become z:row siblings under one rs:data element.
                    xmldoc = NodesToAttributes(myds);

                    node = (XmlElement)xmldoc.SelectSingleNode("//xml/rs:data",common.ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable));

                    // Each field setting adds three attributes to rs:data, keyed by fieldno
                    // lower-cased and trimmed. For example, fieldno " Qty " with fielddesc
                    // Quantity gives qty="Quantity", plus qty_len with fieldlen and qty_js with
                    // remark.
                    for(int i = 0;i<Setds.Tables[0].Rows.Count;i++)
                    {
                        node.SetAttribute(Setds.Tables[0].Rows[i][0].ToString().ToLower().Trim(),Setds.Tables[0].Rows[i][1].ToString().Trim());

                        node.SetAttribute(Setds.Tables[0].Rows[i][0].ToString().ToLower().Trim() + "_len",Setds.Tables[0].Rows[i][2].ToString().Trim());

                        node.SetAttribute(Setds.Tables[0].Rows[i][0].ToString().ToLower().Trim() + "_js",Setds.Tables[0].Rows[i][3].ToString().Trim());


                    }

                }


                SqlHelper.SqlCommit(cmd);

                return xmldoc.InnerXml;

            }
            catch(Exception e)
            {
                SqlHelper.SqlRollback(cmd);
                
                return "error:" +  e.Message;
            }

        }



        /// <summary>
        /// Static and shared across all calls; GetRpt writes both only while holding islock.
        /// </summary>
        private static DateTime beforeTime;  //Excel启动之前时间  
        private static DateTime afterTime;   //Excel启动之后时间
        //杀掉进程
        public static void KillExcelProcess()
        {
            Process[] myProcesses;
            DateTime startTime;
            myProcesses = Process.GetProcessesByName("Excel");

            //得不到Excel进程ID，暂时只能判断进程启动时间
            foreach (Process myProcess in myProcesses)
            {
                // The window is inclusive at both ends, so a process started exactly at beforeTime
                // or afterTime is ended as well.
                startTime = myProcess.StartTime;
                if (startTime >= beforeTime && startTime <= afterTime)
                {
                    myProcess.Kill();
                }
            }
        }

        #endregion

        #region 文件授权
        //获得文件授权
        public static string GetUser(string refno,string DBStr)
        {
            XmlDocument xmldoc = new XmlDocument();

            try
            {
                // myds1 holds at most one row and shows whether any permission exists for refno.
                // myds2 holds every permission row, with the user's lname from asyuser as
                // username. The left join keeps rows whose user is missing from asyuser.
                string strsql = "select top 1 refno from aimexdatainfouser where refno=@refno";
                DataSet myds1 = SqlHelper.ExecuteDataset(DBStr,CommandType.Text,strsql,
                    new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });

                strsql = "select a.*,b.lname as username from aimexdatainfouser a left outer join asyuser b on a.userno=b.userno "
                    + " where refno=@refno";
                DataSet myds2 = SqlHelper.ExecuteDataset(DBStr,CommandType.Text,strsql,
                    new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });
                xmldoc = common.ConvertXml.AddChildNodes(myds1, myds2);
                myds1.Dispose();
                myds2.Dispose();

                return xmldoc.InnerXml;
            }
            catch
            {
                // Any failure collapses to the bare string "error" with no detail.
                return "error";
            }
        }


        //保存文件授权
        public static string SaveUser(XmlDocument lDom,string DBStr)
        {
            // Returns "ok:" plus refno after a commit, or "10" after a rollback on any exception.
            string refno = "",ReturnValue;
            XmlElement xnode;

            SqlCommand lcmd = SqlHelper.GetTranCommand1(DBStr);
            try
            {
                lcmd.CommandType = CommandType.Text;
                XmlNamespaceManager nsManager = common.ConvertXml.getNamespaceManager_rsz(
                    lDom.NameTable);
                xnode = (XmlElement)lDom.SelectSingleNode("//z:row",nsManager);
                refno = xnode.GetAttribute("refno");

                // The permission list is replaced wholesale: every row for refno is deleted first,
                // then the nested rows are inserted again. With editmode 3, only the delete
                // happens.
                lcmd.CommandText = "delete aimexdatainfouser where refno=@refno";
                lcmd.Parameters.Clear();
                lcmd.Parameters.AddWithValue("@refno", refno);
                lcmd.ExecuteNonQuery();

                XmlNodeList node_List = lDom.SelectNodes("//z:row/z:row",nsManager);
                if (xnode.GetAttribute("editmode") != "3")
                {
                    for (int i = 0; i < node_List.Count; i++)
                    {
                        xnode = (XmlElement)node_List[i];
                        lcmd.CommandText = "insert aimexdatainfouser(refno,sortno,userno,display,lasteditby)"
                            + "values(@refno,@sortno,@userno,@display,@lasteditby)";
                        lcmd.Parameters.Clear();
                        lcmd.Parameters.AddWithValue("@refno", refno);
                        // sortno is taken from the row's tmpid attribute, not from a sortno
                        // attribute.
                        lcmd.Parameters.AddWithValue("@sortno", xnode.GetAttribute("tmpid"));
                        lcmd.Parameters.AddWithValue("@userno", xnode.GetAttribute("userno"));
                        lcmd.Parameters.AddWithValue("@display", xnode.GetAttribute("display"));
                        lcmd.Parameters.AddWithValue("@lasteditby", xnode.GetAttribute("lasteditby"));
                        lcmd.ExecuteNonQuery();
                    }
                }

                SqlHelper.SqlCommit(lcmd);

                ReturnValue = "ok:" + refno;

            }
            catch(Exception)
            {
                SqlHelper.SqlRollback(lcmd);
                
                ReturnValue = "10";
            }

            return ReturnValue;
        }
        public static string CheckUser(string refno,string userno,string DBStr)
        {
            // Returns "one" when the user may see refno, "none" when not, and "error" on any
            // exception, including a null userno failing at Trim.
            SqlCommand cmd  = SqlHelper.GetCommand1(DBStr);
            try
            {
                // supervisor, in any letter case and with surrounding spaces trimmed, skips the
                // lookup. The finally block still ends the command on this early return.
                if (userno.Trim().ToLower()=="supervisor")                
                    return "one";
                cmd.CommandText =  "select * from aimexdatainfouser where refno=@refno and userno=@userno and display=1";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@refno", refno ?? "");
                cmd.Parameters.AddWithValue("@userno", userno);
                // Only rows with display=1 grant access. ExecuteScalar yields null when no row
                // matches, which maps to "none".
                if (cmd.ExecuteScalar()==null)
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
        #endregion

        #region 加密算法
        /// <summary>
        /// 加密算法
        /// DES加密字符串
        /// </summary>
        /// <param name="strText">待加密的字符串</param>
        /// <returns>加密成功返回加密后的字符串，失败返回错误信息</returns>
        public static string DesEncrypt(string strText)
        {
            string encryptKey = ConfigurationManager.AppSettings["VAimexdatainfo.DesKey"];

            byte[] IV = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
            try
            {
                // The key is left-padded with spaces to at least 8 characters. DES needs exactly 8
                // key bytes, so a key whose UTF-8 form is longer makes CreateEncryptor throw, and
                // its message is returned. For example, a 6-letter ASCII key becomes two spaces
                // plus the key.
                byte[] mBytes = System.Text.Encoding.UTF8.GetBytes(encryptKey.PadLeft(8));
                DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
                byte[] Buffer = System.Text.Encoding.UTF8.GetBytes(strText);
                MemoryStream ms = new MemoryStream();
                CryptoStream encStream = new CryptoStream(ms, DES.CreateEncryptor(mBytes, IV), CryptoStreamMode.Write);
                encStream.Write(Buffer, 0, Buffer.Length);
                encStream.FlushFinalBlock();
                // The Base64 ciphertext is what DesDecrypt expects as input.
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (System.Exception err)
            {
                // Errors, including a missing DesKey setting, come back as message text in the
                // same string slot as a result.
                return err.Message;
            }
        }

        /// <summary>
        /// DES解密字符串
        /// </summary>
        /// <param name="strText">待解密的字符串</param>
        /// <returns>解密成功返回解密后的字符串，失败返回错误信息</returns>
        public static string DesDecrypt(string strText)
        {
            try
            {
                
                string encryptKey = ConfigurationManager.AppSettings["VAimexdatainfo.DesKey"];
                byte[] IV = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
                byte[] buffer = new byte[strText.Length];
                byte[] mBytes = System.Text.Encoding.UTF8.GetBytes(encryptKey.PadLeft(8));
                DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
                // This replaces the buffer allocated above. Input that is not valid Base64 throws
                // a FormatException, whose message is returned.
                buffer = Convert.FromBase64String(strText);
                MemoryStream ms = new MemoryStream();
                CryptoStream decStream = new CryptoStream(ms, DES.CreateDecryptor(mBytes, IV), CryptoStreamMode.Write);
                decStream.Write(buffer, 0, buffer.Length);
                decStream.FlushFinalBlock();
                // Decryption must use the same key setting and IV as DesEncrypt; a mismatch
                // usually fails padding in FlushFinalBlock and returns that error message.
                return System.Text.Encoding.UTF8.GetString(ms.ToArray());
            }
            catch (System.Exception err)
            {
                return err.Message;
            }
        }
        #endregion

        #region 私有过程和方法
        // 比较值
        private static bool ColumnEqual(object objectA, object objectB)
        {
            // Two DBNull values count as equal. Otherwise Object.Equals is used, so boxed values
            // of different types, such as int 1 and long 1, are unequal.
            if (objectA == System.DBNull.Value && objectB == System.DBNull.Value) //两者都是 DBNull.Value
                return true;
            if (objectA == System.DBNull.Value || objectB == System.DBNull.Value ) //只有一方是 DBNull.Value
                return false;
            return objectA.Equals(objectB);                                        // value type standard comparison
        }

        //数据集SelectDistinct
        private static DataTable SelectDistinct(DataSet ds, string fieldName)
        {
            // Create Empty Table
            DataTable table = new DataTable();
            // Use passed fieldName as the table columns name. Use DataSet table shema to determ the field type.
            table.Columns.Add(fieldName, ds.Tables[0].Columns[fieldName].DataType);

            // Holds DISTINCT field value
            object lastValue = null;

            // Loop through all the DataSet table records sorted by fieldName.
            foreach (DataRow dataRow in ds.Tables[0].Select("", fieldName))
            {
                // If lastValue variable holds null or it doesn't value not match the field value  
                // save the field value to the Datatable
                if (lastValue == null || !(ColumnEqual(lastValue, dataRow[fieldName])))
                {
                    // Rows come from Select sorted by fieldName, so equal values sit together and
                    // comparing with the last kept value is enough; A,A,B,C,C yields A,B,C.
                    lastValue = dataRow[fieldName];
                    table.Rows.Add(new object[] { lastValue });
                }
            }
            return table;
        }

        /// <summary>
        /// 把数据集DataSet转化为XML文件。//数据集组装
        /// </summary> 
        /// <param name="ds">参数：数据集</param> 
        private static XmlDocument NodesToAttributes(DataSet ds)
        {
            // XmlDataDocument exposes the DataSet's rows as XML elements under its root, which the
            // overload below walks.
            XmlDataDocument xmldoc = new XmlDataDocument(ds);
            //返回一新的转换后的xmldoc
            return NodesToAttributes(xmldoc);
        }

        /// <summary>
        /// 把数据集DataSet转化为XML文件，//数据集组装
        /// </summary> 
        /// <param name="xmldoc">参数：xmldoc</param> 
        private static XmlDocument NodesToAttributes(XmlDocument xmldoc)
        {
            XmlNode node = null;
            XmlNode xnode = null;
            System.Collections.IEnumerator ienum = null;
            XmlElement pnode = null;
            XmlElement childnode = null;
            XmlDocument rsdoc = new XmlDocument();

            //初始化返回的XML文档

            //导入XML文件框架
            rsdoc.Load(new StringReader(renrato.Components.common.ConvertXml.initData));
            // The rs:data element collects every row and is attached to the loaded frame only
            // after all rows are built.
            pnode = rsdoc.CreateElement("rs", "data", "urn:schemas-microsoft-com:rowset");

            //获取XML文档根节点的所有子节点
            XmlNodeList nodeList = xmldoc.DocumentElement.ChildNodes;
            // Each child of the root is one row element, and that element's children are its
            // column elements.
            System.Collections.IEnumerator ienum3 = nodeList.GetEnumerator();
            while (ienum3.MoveNext())
            {
                node = (XmlNode)ienum3.Current; //第一个节点
                ienum = node.GetEnumerator();//属性信息
                childnode = rsdoc.CreateElement("z", "row", "#RowsetSchema");//构造row节点
                while (ienum.MoveNext())
                {
                    xnode = (XmlNode)ienum.Current;
                    // Each column becomes an attribute named by its lower-cased, trimmed element
                    // name and holding its text, so rows from different tables can carry different
                    // attribute sets.
                    childnode.SetAttribute(xnode.Name.ToLower().Trim(), xnode.InnerText);
                }
                pnode.AppendChild(childnode);
            }
            rsdoc.DocumentElement.AppendChild(pnode);
            xmldoc = null; //释放数据集
            return rsdoc;  //返回XML
        }
        #endregion
    }
}
