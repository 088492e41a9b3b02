/*
 * Keeps a header record keyed by refno in aimpuindatainfoh, its cached detail rows in
 * aimpuindatainfoi, and a per-refno user list in aimpuindatainfouser, and it has DES helpers for
 * strings. SaveItem reads an XML rowset and inserts, updates or deletes the header. An update also
 * backdates the detail rows, so the next GetRpt treats them as stale. GetRpt rebuilds the detail
 * rows when the newest createdt plus "times" minutes has passed, either through a stored procedure
 * or from Excel sheets on a shared directory, and then returns the rows sorted. GetUser, SaveUser
 * and CheckUser read, replace and test the user list. Every method reports through its string
 * result ("ok:" plus refno, XML, or an error text) rather than by throwing.
 */
using System;
using System.Configuration;
using System.Data;
using System.Xml;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Data.SqlClient;

using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;


namespace renrato.Components.IM
{
	public class VAimpuindatainfo 
	{
		/// <summary>
		/// Function code for this module; the delete of aimviewuserinfo rows in SaveItem filters on
		/// the same literal text.
		/// </summary>
		protected const string Funcno = "IM_MANAGE_PUINDATAINFO";
	
		public VAimpuindatainfo()
		{
		}
		
		/// <summary>
		/// Returns the header rows for refno as XML through ConvertXml. A null refno is queried as
		/// an empty string, and any exception's message is returned in place of XML.
		/// </summary>
		public static string Getitem(string refno, string dbstr)
		{
			try
			{
				DataSet pDs = SqlHelper.ExecuteDataset(dbstr,CommandType.Text,"select * from aimpuindatainfoh where refno=@refno", new SqlParameter("@refno", refno ?? ""));
				return ConvertXml.NodesToAttributes2(pDs);
			}
			catch(Exception er)
			{
				return er.Message;
			}
		}
		
		/// <summary>
		/// Writes the header from the first z:row of an rs/z rowset, choosing the action from its
		/// editmode attribute. All statements run on one transactional command, which is committed
		/// through SqlCommit or rolled back through SqlRollback on any exception; the result is
		/// "ok:" plus refno, or the exception message.
		/// </summary>
		public static string SaveItem(XmlDocument xmldoc, string dbstr)
		{
			string retstr = "";
			string fduedt="",tduedt="",refno="";
			SqlCommand thecmd = SqlHelper.GetTranCommand1(dbstr);
			try
			{
				XmlNamespaceManager myNsmang = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);     
				XmlElement el;
				el = (XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row", myNsmang); 
				// Only the first 10 characters of the date attributes are kept, so a value that
				// has a time part after the date stores just the date part.
				if(el.GetAttribute("fduedt").Length>10)
				{
					fduedt = el.GetAttribute("fduedt").Substring(0,10);
				}
				else
				{
					fduedt = el.GetAttribute("fduedt");
				}
				if(el.GetAttribute("tduedt").Length>10)
				{
					tduedt = el.GetAttribute("tduedt").Substring(0,10);
				}
				else
				{
					tduedt = el.GetAttribute("tduedt");
				}
				refno = el.GetAttribute("refno");
				// @refno is added before the switch because every branch, including the delete
				// statements, filters on it.
				thecmd.Parameters.AddWithValue("@refno", refno);
				switch (el.GetAttribute("editmode"))
				{
					// Insert also sets createby; the update branch leaves createby unchanged and
					// stamps lasteditdt with getdate() instead.
					case "1":
						retstr = "insert into aimpuindatainfoh(refno,fvendno,tvendno,fduedt,tduedt,fpartno,tpartno,fbatno,tbatno,remark,createby,lasteditby,times,pagetime,days,sortby,isgreen,isblue,isyellow,isred,isoutdata,hostno,docno) "
							+ "values(@refno,@fvendno,@tvendno,@fduedt,@tduedt,@fpartno,@tpartno,@fbatno,@tbatno,@remark,@createby,@lasteditby,@times,@pagetime,@days,@sortby,@isgreen,@isblue,@isyellow,@isred,@isoutdata,@hostno,@docno)";
						AddAttributeParameters(thecmd, el, "fvendno", "tvendno", "fpartno", "tpartno", "fbatno", "tbatno", "remark", "createby", "lasteditby", "sortby", "isgreen", "isblue", "isyellow", "isred", "isoutdata", "hostno", "docno");
						thecmd.Parameters.AddWithValue("@fduedt", fduedt);
						thecmd.Parameters.AddWithValue("@tduedt", tduedt);
						thecmd.Parameters.AddWithValue("@times", TypeCheck.ToDouble(el.GetAttribute("times")));
						thecmd.Parameters.AddWithValue("@pagetime", TypeCheck.ToDouble(el.GetAttribute("pagetime")));
						thecmd.Parameters.AddWithValue("@days", TypeCheck.ToDouble(el.GetAttribute("days")));
						thecmd.CommandText =retstr;
						thecmd.ExecuteNonQuery();
						break;
					case "2":
						retstr = "update aimpuindatainfoh set fvendno=@fvendno,tvendno=@tvendno,fduedt=@fduedt,tduedt=@tduedt,fpartno=@fpartno,tpartno=@tpartno"
							+ ",fbatno=@fbatno,tbatno=@tbatno,remark=@remark,lasteditby=@lasteditby,times=@times,pagetime=@pagetime,days=@days,sortby = @sortby,isgreen=@isgreen,isblue=@isblue,isyellow=@isyellow,isred=@isred,isoutdata=@isoutdata,hostno=@hostno,docno=@docno,lasteditdt=getdate() where refno=@refno";
						AddAttributeParameters(thecmd, el, "fvendno", "tvendno", "fpartno", "tpartno", "fbatno", "tbatno", "remark", "lasteditby", "sortby", "isgreen", "isblue", "isyellow", "isred", "isoutdata", "hostno", "docno");
						thecmd.Parameters.AddWithValue("@fduedt", fduedt);
						thecmd.Parameters.AddWithValue("@tduedt", tduedt);
						thecmd.Parameters.AddWithValue("@times", TypeCheck.ToDouble(el.GetAttribute("times")));
						thecmd.Parameters.AddWithValue("@pagetime", TypeCheck.ToDouble(el.GetAttribute("pagetime")));
						thecmd.Parameters.AddWithValue("@days", TypeCheck.ToDouble(el.GetAttribute("days")));
						thecmd.CommandText =retstr;
						thecmd.ExecuteNonQuery();

						// Setting createdt to 1900-01-01 makes max(createdt) plus "times" minutes
						// fall in the past, so the next GetRpt for this refno rebuilds the detail
						// rows with the new settings.
						thecmd.CommandText = "update aimpuindatainfoi set createdt='1900-01-01' where refno=@refno";
						thecmd.ExecuteNonQuery();						
						break;
					// Delete removes the header, its detail rows and the aimviewuserinfo rows for
					// this function. An editmode other than "1", "2" or "3" runs no statement but
					// still commits and returns "ok:" plus refno.
					case "3":
						thecmd.CommandText = "delete aimpuindatainfoh where refno=@refno";
						thecmd.ExecuteNonQuery();
						thecmd.CommandText = "delete aimpuindatainfoi where refno=@refno";
						thecmd.ExecuteNonQuery();
						thecmd.CommandText = "delete aimviewuserinfo where refno=@refno and funcno='IM_MANAGE_PUINDATAINFO'";
						thecmd.ExecuteNonQuery();
						break;
				}
								
				SqlHelper.SqlCommit(thecmd);
				retstr = "ok:" + refno;
			}
			catch(Exception er)
			{
				SqlHelper.SqlRollback(thecmd);
				retstr = er.Message;
			}
			return retstr;
		}

		private static void AddAttributeParameters(SqlCommand cmd, XmlElement el, params string[] names)
		{
			foreach (string name in names)
			{
				cmd.Parameters.AddWithValue("@" + name, el.GetAttribute(name));
			}
		}

		/// <summary>
		/// Process-wide lock object that serializes the rebuild section of GetRpt across all
		/// callers in this process.
		/// </summary>
		static private Object islock = new Object(); 

		/// <summary>
		/// Returns the detail rows for refno as XML, first rebuilding them when they are stale.
		/// Freshness comes from the header's "times" minutes: if times is 30 and the newest
		/// createdt is 10:00, a call at 10:20 finds 10:30 &gt; 10:20 and reuses the rows, while a
		/// call at 10:40 rebuilds them. Errors are returned as "error:" plus the message, after
		/// rollback.
		/// </summary>
		public static string GetRpt(string refno, string fduedt, string tduedt, string sortby, string isoutdata,string dbstr)
		{
			SqlDataAdapter thead = null;
			string str="";
			double times=0;
			DateTime tm;
			object recdt=null;
			bool uptodate = false;
			SqlCommand thecmd = SqlHelper.GetTranCommand1(dbstr);
			try
			{
				thecmd.Parameters.AddWithValue("@refno", refno ?? "");
				thecmd.CommandText = "select hostno,docno,times from aimpuindatainfoh where refno=@refno";
				thecmd.CommandType = CommandType.Text;
				thead = new SqlDataAdapter(thecmd);
				DataSet headDs = new DataSet();
				thead.Fill(headDs);
				// Rows[0] is read without a count check, so a refno with no header row throws here
				// and ends in the "error:" result.
				times = TypeCheck.ToDouble(headDs.Tables[0].Rows[0]["times"]);

				thecmd.CommandText = "select max(createdt) from  aimpuindatainfoi where refno=@refno";
				recdt = thecmd.ExecuteScalar();
				// With no detail rows, max(createdt) returns DBNull, whose string form is empty,
				// so uptodate stays false and a rebuild follows.
				if(recdt!=null && recdt.ToString().TrimStart().TrimEnd()!="")
				{
					tm = Convert.ToDateTime(recdt);
					if(tm.AddMinutes(times)>DateTime.Now) uptodate = true;
				}

				if(!uptodate)
				{
					// The freshness check is repeated while holding islock, so a caller that
					// waited on the lock tests the rows again before starting its own rebuild.
					lock(islock) 
					{
						recdt = null;
						thecmd.CommandText = "select max(createdt) from  aimpuindatainfoi where refno=@refno";
						recdt = thecmd.ExecuteScalar();
						if (recdt != null && recdt.ToString().TrimStart().TrimEnd() != "")
						{
							tm = Convert.ToDateTime(recdt);
							if (tm.AddMinutes(times) > DateTime.Now) uptodate = true;
						}

						if (!uptodate)
						{
							// The requested date range is saved on the header before the rebuild,
							// so the stored procedure or the Excel import reads the new range from
							// aimpuindatainfoh.
							thecmd.CommandText = "update aimpuindatainfoh set fduedt=@fduedt,tduedt=@tduedt where refno=@refno";
							thecmd.Parameters.AddWithValue("@fduedt", fduedt ?? "");
							thecmd.Parameters.AddWithValue("@tduedt", tduedt ?? "");
							thecmd.ExecuteNonQuery();

							// Any isoutdata other than "true" (case- and space-insensitive)
							// rebuilds through aimpuindatainfo_sp. A null isoutdata throws here.
							if (isoutdata.ToLower().Trim() != "true")
							{
								thecmd.CommandType = CommandType.StoredProcedure;
								thecmd.CommandText = "aimpuindatainfo_sp";
								thecmd.Parameters.Clear();
								thecmd.Parameters.Add("@refno", SqlDbType.NVarChar, 20).Value = refno;
								thecmd.ExecuteNonQuery();
								thecmd.CommandType = CommandType.Text;
								// Parameters are cleared for the procedure's typed @refno and then
								// @refno is re-added as text, because the final report query still
								// needs it.
								thecmd.Parameters.Clear();
								thecmd.Parameters.AddWithValue("@refno", refno ?? "");
							}
							else
							{
								//以下是读 EXCEL的数据
								if (headDs.Tables[0].Rows.Count > 0 && headDs.Tables[0].Rows[0]["hostno"].ToString() == "")
								{
									// A header without a shared directory or a data document rolls
									// back and returns a prompt message instead of report XML.
									SqlHelper.SqlRollback(thecmd);
									str = "請先選擇共享目錄!";
									return str;
								}

								if (headDs.Tables[0].Rows.Count > 0 && headDs.Tables[0].Rows[0]["docno"].ToString() == "")
								{
									SqlHelper.SqlRollback(thecmd);
									str = "請先選擇數據文檔!";
									return str;
								}

								if (headDs.Tables[0].Rows.Count > 0)
								{
									thecmd.CommandText = "select hostname,directorydesc from aimdirsharedh where directoryno=@hostno";
									thecmd.Parameters.AddWithValue("@hostno", headDs.Tables[0].Rows[0]["hostno"]);
									thecmd.CommandType = CommandType.Text;
									thead = new SqlDataAdapter(thecmd);
									DataSet hostDs = new DataSet();
									thead.Fill(hostDs);
									if (hostDs.Tables[0].Rows.Count == 0)
									{
										SqlHelper.SqlRollback(thecmd);
										str = "共享目錄信息不存在!";
										return str;
									}

									// Sheet entries for the document, ordered by style; the loop
									// below imports only entries whose style is "0".
									thecmd.CommandText = "select b.style,b.filename,b.workbook from aimdatadocseth a inner join aimdatadocseti b on a.docno=b.docno where a.docno=@docno order by b.style";
									thecmd.Parameters.AddWithValue("@docno", headDs.Tables[0].Rows[0]["docno"]);
									thecmd.CommandType = CommandType.Text;
									thead = new SqlDataAdapter(thecmd);
									DataSet docDs = new DataSet();
									thead.Fill(docDs);
									if (docDs.Tables[0].Rows.Count == 0)
									{
										SqlHelper.SqlRollback(thecmd);
										str = "數據文檔信息不存在";
										return str;
									}

									//删除
									thecmd.CommandText = "delete aimpuindatainfoi where refno=@refno";
									thecmd.ExecuteNonQuery();

									// UNC-style folder built from the directory row's hostname and
									// directorydesc; each sheet entry's filename is combined onto
									// it.
									string dirpath = @"\\" + hostDs.Tables[0].Rows[0][0].ToString() + "/" + hostDs.Tables[0].Rows[0][1].ToString();

									string filepath = string.Empty;
									for (int i = 0; i < docDs.Tables[0].Rows.Count; i++)
									{
										if (docDs.Tables[0].Rows[i][0].ToString() == "0")
										{
											filepath = Path.Combine(dirpath, docDs.Tables[0].Rows[i][1].ToString());
											// Reads the workbook entry of the file through
											// ExcelHelper. The sheet needs columns named like the
											// ones indexed below, otherwise the row lookup throws
											// and the whole rebuild rolls back.
											DataTable dt = ExcelHelper.Query(filepath, docDs.Tables[0].Rows[i][2].ToString());
											for (int dd = 0; dd < dt.Rows.Count; dd++)
											{
												DataRow row = dt.Rows[dd];
												thecmd.CommandText = "insert into aimpuindatainfoi(refno,puno,partno,partdesc,sizes,pudate,puqty,batno,ingetdate,ingetqty,inchkdate,inchkqty,instodate,instoqty,ingettype,inchktype,instotype,shiptoname) values "
													+ "(@refno,@puno,@partno,@partdesc,@sizes,@pudate,@puqty,@batno,@ingetdate,@ingetqty,@inchkdate,@inchkqty,@instodate,@instoqty,@ingettype,@inchktype,@instotype,@shiptoname)";
												SqlParameter[] rowpars = {
													new SqlParameter("@puno", row["puno"].ToString()),
													new SqlParameter("@partno", row["partno"].ToString()),
													new SqlParameter("@partdesc", row["partdesc"].ToString()),
													new SqlParameter("@sizes", row["sizes"].ToString()),
													new SqlParameter("@pudate", row["pudate"] == DBNull.Value ? (object)DBNull.Value : Convert.ToDateTime(row["pudate"]).ToString("yyyy-MM-dd")),
													new SqlParameter("@puqty", TypeCheck.ToDouble(row["puqty"])),
													new SqlParameter("@batno", row["batno"].ToString()),
													new SqlParameter("@ingetdate", row["ingetdate"] == DBNull.Value ? (object)DBNull.Value : Convert.ToDateTime(row["ingetdate"]).ToString("yyyy-MM-dd")),
													new SqlParameter("@ingetqty", TypeCheck.ToDouble(row["ingetqty"])),
													new SqlParameter("@inchkdate", row["inchkdate"] == DBNull.Value ? (object)DBNull.Value : Convert.ToDateTime(row["inchkdate"]).ToString("yyyy-MM-dd")),
													new SqlParameter("@inchkqty", TypeCheck.ToDouble(row["inchkqty"])),
													new SqlParameter("@instodate", row["instodate"] == DBNull.Value ? (object)DBNull.Value : Convert.ToDateTime(row["instodate"]).ToString("yyyy-MM-dd")),
													new SqlParameter("@instoqty", TypeCheck.ToDouble(row["instoqty"])),
													new SqlParameter("@ingettype", TypeCheck.ToDouble(row["ingettype"])),
													new SqlParameter("@inchktype", TypeCheck.ToDouble(row["inchktype"])),
													new SqlParameter("@instotype", TypeCheck.ToDouble(row["instotype"])),
													new SqlParameter("@shiptoname", row["shiptoname"].ToString())
												};
												thecmd.Parameters.AddRange(rowpars);
												thecmd.ExecuteNonQuery();
												foreach (SqlParameter rowpar in rowpars)
												{
													// Removing this row's parameters lets the next row
													// add the same names again; leaving them would give
													// duplicate parameter names on the command.
													thecmd.Parameters.Remove(rowpar);
												}
											}
										}
									}
								}
							}
						}
					}
				}

				string strsql="";
				// Sort code from the caller: "1" to "5" pick a fixed ORDER BY on the detail alias
				// a, while "0" or any other value leaves the order to the database.
				switch(sortby)
				{
					case "0":
						strsql="";
						break;
					case "1":
						strsql=" order by a.puno,a.partno,a.pudate";
						break;
					case "2":
						strsql=" order by a.puno,a.pudate,a.partno";
						break;
					case "3":
						strsql=" order by a.puno,a.partno,a.batno";
						break;
					case "4":
						strsql=" order by a.partno,a.pudate";
						break;
					case "5":
						strsql=" order by a.partno,a.batno";
						break;

				}
				thecmd.CommandText = "select a.* from aimpuindatainfoi a where a.refno=@refno" + strsql;
				thecmd.CommandType = CommandType.Text;
				thead = new SqlDataAdapter(thecmd);
				DataSet rptDs = new DataSet();
				thead.Fill(rptDs);
				// The commit comes after the report is read, so the rebuild and the read share one
				// transaction.
				SqlHelper.SqlCommit(thecmd);
				str=ConvertXml.NodesToAttributes2(rptDs);
			}
			catch(Exception er)
			{
				SqlHelper.SqlRollback(thecmd);
				str = "error:" + er.Message;
			}
			return str;
		}

		/// <summary>
		/// Builds XML from a single refno row with the user rows, and the user names joined from
		/// asyuser, as children. Any exception gives "error".
		/// </summary>
		public static string GetUser(string refno, string DBStr)
		{
			XmlDocument pDom = new XmlDocument();
			try
			{
				DataSet pDs = SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select top 1 refno from aimpuindatainfouser where refno=@refno", new SqlParameter("@refno", refno ?? ""));
			
				string Sql = "select a.*,b.lname as username from aimpuindatainfouser a left outer join asyuser b on a.userno=b.userno  where refno=@refno";
				DataSet userDs = SqlHelper.ExecuteDataset(DBStr,CommandType.Text,Sql, new SqlParameter("@refno", refno ?? ""));
				pDom = ConvertXml.AddChildNodes(pDs, userDs);  
				pDs.Dispose();
				userDs.Dispose();
				return pDom.InnerXml; 
			}
			catch
			{
				return "error";
			}
		}

		/// <summary>
		/// Replaces the user list for refno: it deletes every existing row, then re-inserts each
		/// nested z:row unless the outer row's editmode is "3". Failure rolls back and returns
		/// "10".
		/// </summary>
		static public string SaveUser(XmlDocument lDom, string DBStr)
		{
			XmlElement el;
			string refno="";

			SqlCommand thecmd = SqlHelper.GetTranCommand1(DBStr);
			try
			{
				thecmd.CommandType = CommandType.Text;
				XmlNamespaceManager myNsmang = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);     
				el = (XmlElement)lDom.SelectSingleNode("//z:row", myNsmang); 
				refno = el.GetAttribute("refno");
				thecmd.Parameters.AddWithValue("@refno", refno);
				thecmd.CommandText = "delete aimpuindatainfouser where refno=@refno";
				thecmd.ExecuteNonQuery();
				XmlNodeList elers = lDom.SelectNodes("//z:row/z:row", myNsmang);
				if(el.GetAttribute("editmode") != "3")
				{
					for(int il=0; il < elers.Count; il++)
					{
						el = (XmlElement)elers[il];
						// Parameters are rebuilt for each user row, so @refno is added again after
						// the clear; each row's tmpid is stored as sortno.
						thecmd.Parameters.Clear();
						thecmd.Parameters.AddWithValue("@refno", refno);
						thecmd.Parameters.AddWithValue("@sortno", el.GetAttribute("tmpid"));
						thecmd.Parameters.AddWithValue("@userno", el.GetAttribute("userno"));
						thecmd.Parameters.AddWithValue("@display", el.GetAttribute("display"));
						thecmd.Parameters.AddWithValue("@lasteditby", el.GetAttribute("lasteditby"));
						thecmd.CommandText = "insert aimpuindatainfouser(refno,sortno,userno,display,lasteditby)"
							+ "values( @refno,@sortno,@userno,@display,@lasteditby)";
						thecmd.ExecuteNonQuery();
					}
				}
				SqlHelper.SqlCommit(thecmd);
				return "ok:" + refno;
			}
			catch
			{
				SqlHelper.SqlRollback(thecmd);
				return "10";
			}
		}

		/// <summary>
		/// Answers "one" when the user may see refno and "none" when not. EndCommand in finally
		/// runs on every path, including the early supervisor return.
		/// </summary>
		public static string CheckUser(string refno, string userno, string DBStr)
		{
			SqlCommand thecmd = SqlHelper.GetCommand1(DBStr);
			try
			{
                // The name "supervisor", compared after trimming and lower-casing, gets "one"
                // without any query.
                if (userno.Trim().ToLower() == "supervisor")
                {
                    return "one";
                }

				thecmd.CommandText = "select * from aimpuindatainfouser where refno=@refno and userno=@userno and display=1";
				thecmd.Parameters.AddWithValue("@refno", refno ?? "");
				thecmd.Parameters.AddWithValue("@userno", userno);
				// ExecuteScalar returns null when no row matches, which covers an unknown user, a
				// user whose display is not 1, or an unknown refno.
				object obj = thecmd.ExecuteScalar();
				if(obj==null) return "none";
				else return "one";
			}
			catch
			{
				return "error";
			}
			finally
			{
				SqlHelper.EndCommand(thecmd);
			}
		}

		/// <summary>
		/// DES-encrypts the UTF-8 bytes of strText with the key from app settings and returns
		/// Base64; DesDecrypt reverses it with the same key and IV.
		/// </summary>
		static public string DesEncrypt(string strText)
		{
			byte[] IV = {0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00};
			string encrypt_key = ConfigurationManager.AppSettings["VAimpuindatainfo.DesKey"];//加密所用的密钥
			try
			{
				// PadLeft(8) left-pads shorter keys with spaces up to 8 characters. A key whose
				// UTF-8 form is not 8 bytes makes the key setup throw, and the exception message
				// is returned.
				byte[] byKey = System.Text.Encoding.UTF8.GetBytes(encrypt_key.PadLeft(8)); 
				DESCryptoServiceProvider des = new DESCryptoServiceProvider(); 
				byte[] inputByteArray = Encoding.UTF8.GetBytes(strText);
				MemoryStream ms = new MemoryStream(); 
				CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(byKey, IV), CryptoStreamMode.Write); 
				cs.Write(inputByteArray, 0, inputByteArray.Length); 
				cs.FlushFinalBlock();
				return Convert.ToBase64String(ms.ToArray()); 
			}
			catch(Exception err)
			{
				return err.Message;
			}
		}

		/// <summary>
		/// Base64-decodes strText, decrypts it with the same key and IV as DesEncrypt, and returns
		/// the UTF-8 text. Bad Base64, a wrong key or bad padding returns the exception message.
		/// </summary>
		static public string DesDecrypt(string strText)
		{
			string encrypt_key = ConfigurationManager.AppSettings["VAimpuindatainfo.DesKey"];
			byte[] IV = {0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00};

			try 
			{
				
				byte[] inputByteArray = new byte[strText.Length]; 
				byte[] byKey = System.Text.Encoding.UTF8.GetBytes(encrypt_key.PadLeft(8)); 
				DESCryptoServiceProvider des = new DESCryptoServiceProvider(); 
				inputByteArray=Convert.FromBase64String(strText); 
				MemoryStream ms=new MemoryStream(); 
				CryptoStream cs=new CryptoStream(ms,des.CreateDecryptor(byKey,IV),CryptoStreamMode.Write); 
				cs.Write(inputByteArray,0,inputByteArray.Length); 
				cs.FlushFinalBlock(); 
				return System.Text.Encoding.UTF8.GetString(ms.ToArray()); 
			}
			catch(Exception err )
			{
				return err.Message;
			}
		}

	} 




}
