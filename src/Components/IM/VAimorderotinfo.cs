/*
 * Stores and serves records for an order delivery report keyed by refno: header rows in
 * aimorderotinfoh, generated detail rows in aimorderotinfoi, and per-report user lists in
 * aimorderotinfohuser. The save methods read rowset XML (rs:data/z:row), run all their SQL on one
 * transactional command, then either commit and return "ok:"+refno or roll back and return error
 * text. GetRpt regenerates the detail rows through a stored procedure once the newest createdt is
 * older than the header's times minutes. It then pivots the per-customer/part rows into one XML
 * row per pair, with a numbered column group for each day. CheckUser decides access, and
 * DesEncrypt/DesDecrypt convert text with DES using a key from app settings.
 */
using System;
using System.Configuration;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Web;
using System.Web.Services;
using System.Text;
using System.Security.Cryptography;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;

namespace renrato.Components.IM 
{
	/// <summary>
	/// Stateless static methods; failures come back as return strings rather than exceptions, so
	/// callers must inspect the text they get.
	/// </summary>
	public class VAimorderotinfo
	{
		/// <summary>
		/// Function code that scopes the aimviewuserinfo delete in SaveItem to this report's rows.
		/// </summary>
		protected const string Funcno="IM_MANAGE_ORDEROTINFO";
		//生产订单查询记录信息
		public static string Getitem(string refno,string dbstr)
		{
			try
			{
				// A null refno is sent as an empty string, so the query then matches only rows
				// whose refno is ''. On any failure the exception message is returned in place of
				// XML.
				DataSet ds=SqlHelper.ExecuteDataset(dbstr, CommandType.Text,
					"select * from aimorderotinfoh where refno=@refno",new SqlParameter("@refno",refno??""));   
					return ConvertXml.NodesToAttributes2(ds);
				}
			catch(Exception ex)
			{return ex.Message;}
			finally{}
		}
		//生产订单查询记录保存
		public static string SaveItem(XmlDocument xmldoc,string dbstr)
		{
			string strsql="";
			string fduedt="",tduedt="",strrefno="";
			// Transactional command shared by every statement below; each path ends in SqlCommit
			// or SqlRollback.
			SqlCommand cmd= SqlHelper.GetTranCommand1(dbstr);
			try
			{
				XmlNamespaceManager nsmgr =ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);   
				// Only the first row is read. If no row matches, ele is null, GetAttribute throws,
				// and the catch rolls back.
				XmlElement ele=(XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row",nsmgr);
				//判断日期
				if(ele.GetAttribute("fduedt").Length>10)
				{
					fduedt=ele.GetAttribute("fduedt").Substring(0,10);
				}
				else
				{
					fduedt=ele.GetAttribute("fduedt");
				}
				if(ele.GetAttribute("tduedt").Length>10)
				{
					tduedt=ele.GetAttribute("tduedt").Substring(0,10);
				}
				else
				{
					tduedt=ele.GetAttribute("tduedt");
				}
				strrefno=ele.GetAttribute("refno");
				// editmode "1" inserts, "2" updates and "3" deletes. Any other value runs no SQL
				// but still commits and returns "ok:".
				switch (ele.GetAttribute("editmode")) 
				{
					case "1":
						strsql="insert into aimorderotinfoh(refno,fcustno,tcustno,fduedt,tduedt,fpartno,tpartno,fbatno,tbatno,remark,createby,lasteditby,times,pagetime,histday,days,sortby,isgreen,isblue,isyellow,isred) values(@refno,@fcustno,@tcustno,@fduedt,@tduedt,@fpartno,@tpartno,@fbatno,@tbatno,@remark,@createby,@lasteditby,@times,@pagetime,@histday,@days,@sortby,@isgreen,@isblue,@isyellow,@isred)";
						cmd.CommandText=strsql;
						cmd.Parameters.Clear();
						cmd.Parameters.Add("@refno",SqlDbType.NVarChar).Value=ele.GetAttribute("refno");
						cmd.Parameters.Add("@fcustno",SqlDbType.NVarChar).Value=ele.GetAttribute("fcustno");
						cmd.Parameters.Add("@tcustno",SqlDbType.NVarChar).Value=ele.GetAttribute("tcustno");
						cmd.Parameters.Add("@fduedt",SqlDbType.NVarChar).Value=fduedt;
						cmd.Parameters.Add("@tduedt",SqlDbType.NVarChar).Value=tduedt;
						cmd.Parameters.Add("@fpartno",SqlDbType.NVarChar).Value=ele.GetAttribute("fpartno");
						cmd.Parameters.Add("@tpartno",SqlDbType.NVarChar).Value=ele.GetAttribute("tpartno");
						cmd.Parameters.Add("@fbatno",SqlDbType.VarChar).Value=ele.GetAttribute("fbatno");
						cmd.Parameters.Add("@tbatno",SqlDbType.VarChar).Value=ele.GetAttribute("tbatno");
						cmd.Parameters.Add("@remark",SqlDbType.NVarChar).Value=ele.GetAttribute("remark");
						cmd.Parameters.Add("@createby",SqlDbType.NVarChar).Value=ele.GetAttribute("createby");
						cmd.Parameters.Add("@lasteditby",SqlDbType.NVarChar).Value=ele.GetAttribute("lasteditby");
						cmd.Parameters.Add("@times",SqlDbType.Float).Value=TypeCheck.ToDouble(ele.GetAttribute("times"));
						cmd.Parameters.Add("@pagetime",SqlDbType.Float).Value=TypeCheck.ToDouble(ele.GetAttribute("pagetime"));
						cmd.Parameters.Add("@histday",SqlDbType.Float).Value=TypeCheck.ToDouble(ele.GetAttribute("histday"));
						cmd.Parameters.Add("@days",SqlDbType.Float).Value=TypeCheck.ToDouble(ele.GetAttribute("days"));
						cmd.Parameters.Add("@sortby",SqlDbType.VarChar).Value=ele.GetAttribute("sortby");
						cmd.Parameters.Add("@isgreen",SqlDbType.VarChar).Value=ele.GetAttribute("isgreen");
						cmd.Parameters.Add("@isblue",SqlDbType.VarChar).Value=ele.GetAttribute("isblue");
						cmd.Parameters.Add("@isyellow",SqlDbType.VarChar).Value=ele.GetAttribute("isyellow");
						cmd.Parameters.Add("@isred",SqlDbType.VarChar).Value=ele.GetAttribute("isred");
						cmd.ExecuteNonQuery();
						break;
					case "2":
						// createby is not touched by an update, and lasteditdt is set from the
						// server clock.
						strsql="update aimorderotinfoh set fcustno=@fcustno,tcustno=@tcustno,fduedt=@fduedt,tduedt=@tduedt,fpartno=@fpartno,tpartno=@tpartno,fbatno=@fbatno,tbatno=@tbatno,remark=@remark,lasteditby=@lasteditby,times=@times,pagetime=@pagetime,histday=@histday,days=@days,sortby = @sortby,isgreen=@isgreen,isblue=@isblue,isyellow=@isyellow,isred=@isred,lasteditdt=getdate() where refno=@refno";
						cmd.CommandText=strsql;
						cmd.Parameters.Clear();
						cmd.Parameters.Add("@fcustno",SqlDbType.NVarChar).Value=ele.GetAttribute("fcustno");
						cmd.Parameters.Add("@tcustno",SqlDbType.NVarChar).Value=ele.GetAttribute("tcustno");
						cmd.Parameters.Add("@fduedt",SqlDbType.NVarChar).Value=fduedt;
						cmd.Parameters.Add("@tduedt",SqlDbType.NVarChar).Value=tduedt;
						cmd.Parameters.Add("@fpartno",SqlDbType.NVarChar).Value=ele.GetAttribute("fpartno");
						cmd.Parameters.Add("@tpartno",SqlDbType.NVarChar).Value=ele.GetAttribute("tpartno");
						cmd.Parameters.Add("@fbatno",SqlDbType.NVarChar).Value=ele.GetAttribute("fbatno");
						cmd.Parameters.Add("@tbatno",SqlDbType.NVarChar).Value=ele.GetAttribute("tbatno");
						cmd.Parameters.Add("@remark",SqlDbType.NVarChar).Value=ele.GetAttribute("remark");
						cmd.Parameters.Add("@lasteditby",SqlDbType.NVarChar).Value=ele.GetAttribute("lasteditby");
						cmd.Parameters.Add("@times",SqlDbType.Float).Value=TypeCheck.ToDouble(ele.GetAttribute("times"));
						cmd.Parameters.Add("@pagetime",SqlDbType.Float).Value=TypeCheck.ToDouble(ele.GetAttribute("pagetime"));
						cmd.Parameters.Add("@histday",SqlDbType.Float).Value=TypeCheck.ToDouble(ele.GetAttribute("histday"));
						cmd.Parameters.Add("@days",SqlDbType.Float).Value=TypeCheck.ToDouble(ele.GetAttribute("days"));
						cmd.Parameters.Add("@sortby",SqlDbType.VarChar).Value=ele.GetAttribute("sortby");
						cmd.Parameters.Add("@isgreen",SqlDbType.VarChar).Value=ele.GetAttribute("isgreen");
						cmd.Parameters.Add("@isblue",SqlDbType.VarChar).Value=ele.GetAttribute("isblue");
						cmd.Parameters.Add("@isyellow",SqlDbType.VarChar).Value=ele.GetAttribute("isyellow");
						cmd.Parameters.Add("@isred",SqlDbType.VarChar).Value=ele.GetAttribute("isred");
						cmd.Parameters.Add("@refno",SqlDbType.VarChar).Value=ele.GetAttribute("refno");
						cmd.ExecuteNonQuery();
						// The earlier parameters are cleared so that only @refno is bound for the
						// detail-row statement.
						cmd.Parameters.Clear();
						cmd.Parameters.Add("@refno",SqlDbType.VarChar).Value=ele.GetAttribute("refno");
						// Resetting createdt marks the cached detail rows as stale. max(createdt)
						// plus times minutes is then far in the past, so GetRpt's expiry test is
						// true and it regenerates on its next call.
						cmd.CommandText="update aimorderotinfoi set createdt='1900-01-01' where refno=@refno";
						cmd.ExecuteNonQuery();
						break;
					case "3":
						// The single @refno parameter is reused by all three deletes; @funcno is
						// added only before the third, which is the only one that refers to it.
						cmd.Parameters.Clear();
						cmd.Parameters.Add("@refno",SqlDbType.VarChar).Value=ele.GetAttribute("refno");
						cmd.CommandText="delete aimorderotinfoh where refno=@refno";
						cmd.ExecuteNonQuery();

						cmd.CommandText="delete aimorderotinfoi where refno=@refno";
						cmd.ExecuteNonQuery();

						cmd.Parameters.Add("@funcno",SqlDbType.VarChar).Value=Funcno;
						cmd.CommandText="delete aimviewuserinfo where refno=@refno and funcno=@funcno";
						cmd.ExecuteNonQuery();
						break;
					default:
						break;
				}
				SqlHelper.SqlCommit(cmd);
				// strrefno was read before the switch, so a delete also reports the refno it
				// removed.
				return "ok:"+strrefno;
			}
			catch(Exception e)
			{
				SqlHelper.SqlRollback(cmd);
				return e.Message;
			}
			finally
			{
			}
		}
		/// <summary>
		/// Process-wide lock shared by every GetRpt call, so only one thread at a time can
		/// regenerate detail rows.
		/// </summary>
		private static object islock = new Object();
		//返回交期达成率
		public static string GetRpt(string refno,string fduedt,string tduedt,string sortby,string dbstr)
		{
			SqlDataAdapter adapter=null;
			string strorderby="";
			//原始日期
			XmlDocument doc2= new XmlDocument();
			XmlDocument doc3= new XmlDocument();
			XmlDocument doc4= new XmlDocument();
			double times=0;
			DateTime createdt=new DateTime();
			object r=null;
			bool expired;
			SqlCommand cmd= SqlHelper.GetTranCommand1(dbstr);
			try
			{
				//取时间间隔分钟
				cmd.CommandText="select times from aimorderotinfoh where refno=@refno";
				cmd.CommandType=CommandType.Text;
				cmd.Parameters.Add("@refno",SqlDbType.NVarChar).Value=refno??"";
				adapter=new SqlDataAdapter(cmd);
				DataSet ds=new DataSet();
				adapter.Fill(ds);
				// Rows[0] throws when no header exists for refno; the catch turns that into
				// "error:"+message.
				times=TypeCheck.ToDouble(ds.Tables[0].Rows[0]["times"]);
				//取已生成资料的时间
				cmd.CommandText="select max(createdt) from  aimorderotinfoi where refno=@refno";
				r= cmd.ExecuteScalar();
				// With no detail rows, max(createdt) comes back empty and the data counts as
				// expired. Example: createdt 10:00 with times 30 expires at 10:30, so a call at
				// 10:20 reuses the existing rows.
				expired=true;
				if(r!=null&&r.ToString().TrimStart().TrimEnd()!="")
				{
					createdt=System.Convert.ToDateTime(r);
					expired=createdt.AddMinutes(times)<=DateTime.Now;
				}
				if(expired)
				{
					// The expiry test is repeated inside the lock. A thread that waited while
					// another regenerated then sees the fresh createdt and skips a second
					// regeneration.
					lock(islock)
					{
						r=null;
						cmd.CommandText="select max(createdt) from  aimorderotinfoi where refno=@refno";
						r= cmd.ExecuteScalar();
						expired=true;
						if(r!=null&&r.ToString().TrimStart().TrimEnd()!="")
						{
							createdt=System.Convert.ToDateTime(r);
							expired=createdt.AddMinutes(times)<=DateTime.Now;
						}
						if(expired)
						{
							//重新生成资料
							cmd.CommandText="update aimorderotinfoh set fduedt=@fduedt,tduedt=@tduedt where refno=@refno";
							cmd.Parameters.Add("@fduedt",SqlDbType.NVarChar).Value=fduedt??"";
							cmd.Parameters.Add("@tduedt",SqlDbType.NVarChar).Value=tduedt??"";
							cmd.ExecuteNonQuery();
							// Clear also drops @refno, so after the procedure it is re-added for
							// the text queries that follow.
							cmd.Parameters.Clear();
							cmd.CommandType=CommandType.StoredProcedure;
							cmd.CommandText="aimorderotinfo_sp";
							cmd.Parameters.Add("@refno",SqlDbType.VarChar,20).Value=refno;
							cmd.ExecuteNonQuery();
							cmd.CommandType=CommandType.Text;
							cmd.Parameters.Clear();
							cmd.Parameters.Add("@refno",SqlDbType.NVarChar).Value=refno??"";
						}
					}
				}
				// "0" and "1" give the same order. Any other value leaves strorderby empty, so the
				// per-pair query has no ORDER BY.
				switch (sortby) 
				{
					case "0":
						strorderby=" order by custno,partno";
						break;
					case "1":
						strorderby=" order by custno,partno";
						break;
					case "2":
						strorderby=" order by partno,custno";
						break;
					case "3":
						strorderby=" order by partno";
						break;
				}
				
				//取原始主表资料
				cmd.CommandText="select custno,partno,convert(varchar(10),duedate,121) as duedate,sum(qty) as qty,sum(nosendqty) as nosendqty,"+
					"style=case when sum(sendqty-qty)>-0.0001 and datediff(day,duedate,max(otdate))<=0  then 1 "+
					"when sum(sendqty-qty)>-0.0001 and datediff(day,duedate,max(otdate))>0  then 2 "+
					"when sum(sendqty-qty)<-0.0001 and datediff(day,duedate,getdate())<=0 then 3 "+
					"when sum(sendqty-qty)<-0.0001 and datediff(day,duedate,getdate())>0 then 4 "+
					"else 0 end from aimorderotinfoi where refno=@refno group by custno,partno,duedate";
				cmd.CommandType=CommandType.Text;
				adapter=new SqlDataAdapter(cmd);
				DataSet ds2=new DataSet();
				adapter.Fill(ds2);
				// doc2 serves as the lookup table for the daily cells; its duedate is text shaped
				// yyyy-MM-dd from convert style 121.
				doc2=ConvertXml.NodesToAttributes(ds2);
				int rsrow=0;
				//加载标准资料
				doc3.Load(new StringReader(ConvertXml.initData));
				//根节点
				XmlElement root3=doc3.CreateElement("rs","data","urn:schemas-microsoft-com:rowset");  
			
				// With no detail rows, the result still contains an empty rs:data element.
				if(ds2!=null&&ds2.Tables[0].Rows.Count>0)
				{
					cmd.CommandText="select custno,max(custname) as custname,partno,max(partdesc) as partdesc,max(sizes) as sizes from aimorderotinfoi where refno=@refno group by custno,partno "+strorderby;
					cmd.CommandType=CommandType.Text;
					adapter=new SqlDataAdapter(cmd);
					DataSet ds4=new DataSet();
					adapter.Fill(ds4);
					doc4=ConvertXml.NodesToAttributes(ds4);

					//按订单循环计算日期范围内的资料
					DateTime f_date;
					// An unparsable tduedt throws here and is reported through the catch.
					DateTime t_date=System.Convert.ToDateTime(tduedt);
					//行节点
					XmlElement node,node2,node3;
					XmlNodeList list3=doc4.SelectNodes("//rs:data/z:row",ConvertXml.getNamespaceManager_rsz(doc4.NameTable));
				
					// One output row for each customer/part pair, in the order of the ds4 query.
					for(int i=0;i<list3.Count;i++)
					{
						rsrow=0;
						//循环每一料号
						f_date=System.Convert.ToDateTime(fduedt);//第一天日期
						node3=doc3.CreateElement("z","row","#RowsetSchema");
						node=(XmlElement)list3[i];
						node3.SetAttribute("custno",node.GetAttribute("custno"));
						node3.SetAttribute("custname",node.GetAttribute("custname"));
						node3.SetAttribute("partno",node.GetAttribute("partno"));
						node3.SetAttribute("partdesc",node.GetAttribute("partdesc"));
						node3.SetAttribute("sizes",node.GetAttribute("sizes"));
						for(;f_date<=t_date;f_date=f_date.AddDays(1))
						{
							node3.SetAttribute("duedate_"+rsrow,f_date.ToString("yyyy-MM-dd"));
							// The lookup matches doc2's string duedate against the same yyyy-MM-dd
							// format; XPathStr wraps the customer and part values for use in the
							// predicate.
							node2=(XmlElement)doc2.SelectSingleNode("//rs:data/z:row[@custno="+ConvertXml.XPathStr(node.GetAttribute("custno"))+" and @partno="+ConvertXml.XPathStr(node.GetAttribute("partno"))+" and @duedate='"+f_date.ToString("yyyy-MM-dd")+"']",ConvertXml.getNamespaceManager_rsz(doc2.NameTable));
							if(node2!=null)
							{
								node3.SetAttribute("qty_"+rsrow,node2.GetAttribute("qty"));
								node3.SetAttribute("nosendqty_"+rsrow,node2.GetAttribute("nosendqty"));
								node3.SetAttribute("style_"+rsrow,node2.GetAttribute("style"));
							}
							else
							{
								// Days with no detail row are filled with zeros, so every index
								// has a value.
								node3.SetAttribute("qty_"+rsrow,"0");
								node3.SetAttribute("nosendqty_"+rsrow,"0");
								node3.SetAttribute("style_"+rsrow,"0");
							}
							rsrow=rsrow+1;
						}
						root3.AppendChild(node3);//行节点
					}
				}
				doc3.DocumentElement.AppendChild(root3);
				// The commit is needed because regeneration may have written to both tables in
				// this transaction.
				SqlHelper.SqlCommit(cmd);
				return doc3.InnerXml;
			}
			catch(Exception e)
			{
				SqlHelper.SqlRollback(cmd);
				return "error:"+e.Message;
			}
			finally
			{
			}
		}
		//返回资料权限人员
		public static string GetUser(string refno,string DBStr)
		{   
			XmlDocument lDoc= new XmlDocument();
			try
			{
				
				// ds1 gives one refno row and ds2 the user rows with their lname; AddChildNodes
				// combines both into a single document.
				string strsql="select top 1 refno from aimorderotinfohuser where refno=@refno";
				DataSet ds1,ds2;
				ds1=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,strsql,new SqlParameter("@refno",refno??""));
				strsql="select a.*,b.lname as username from aimorderotinfohuser a left outer join asyuser b on a.userno=b.userno  where refno=@refno";
				ds2=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,strsql,new SqlParameter("@refno",refno??""));
				lDoc=ConvertXml.AddChildNodes(ds1,ds2);
				ds1.Dispose();
				ds2.Dispose();
				return lDoc.InnerXml;
			}
			catch
			{
				// Any failure returns the bare text "error" with no detail.
				return "error";
			}
			finally
			{}
		}
		public static string SaveUser(XmlDocument lDom,string DBStr)
		{

			XmlElement lRow;
			string strrefno="0";
			SqlCommand cmd=SqlHelper.GetTranCommand1(DBStr);
			try
			{
				cmd.CommandType=CommandType.Text;
				XmlNamespaceManager nsmgr=ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
				// The first z:row carries refno and editmode; the nested z:row/z:row elements are
				// the user lines.
				lRow= (XmlElement)lDom.SelectSingleNode("//z:row",nsmgr);
				strrefno=lRow.GetAttribute("refno");
				// The whole user list is replaced. Existing rows are deleted first, and editmode
				// "3" stops after the delete, leaving the list empty.
				cmd.CommandText="delete aimorderotinfohuser where refno=@refno";
				cmd.Parameters.Clear();
				cmd.Parameters.Add("@refno",SqlDbType.VarChar).Value=strrefno;
				cmd.ExecuteNonQuery();
				XmlNodeList nd=lDom.SelectNodes("//z:row/z:row",nsmgr);
				if (lRow.GetAttribute("editmode")!="3")
				{
					for (int i=0;i<nd.Count;i++)
					{
						lRow=(XmlElement)nd[i];
						cmd.CommandText="insert aimorderotinfohuser(refno,sortno,userno,display,lasteditby)"+ "values( @refno,@sortno,@userno,@display,@lasteditby)";
						cmd.Parameters.Clear();
						cmd.Parameters.Add("@refno",SqlDbType.VarChar).Value=strrefno;
						// The row's tmpid attribute becomes sortno.
						cmd.Parameters.Add("@sortno",SqlDbType.NVarChar).Value=lRow.GetAttribute("tmpid");
						cmd.Parameters.Add("@userno",SqlDbType.NVarChar).Value=lRow.GetAttribute("userno");
						cmd.Parameters.Add("@display",SqlDbType.Float).Value=TypeCheck.ToDouble(lRow.GetAttribute("display"));
						cmd.Parameters.Add("@lasteditby",SqlDbType.NVarChar).Value=lRow.GetAttribute("lasteditby");
						cmd.ExecuteNonQuery();				
					}
				}
				SqlHelper.SqlCommit(cmd);
				return "ok:"+strrefno;
			}
			catch (Exception)
			{
				SqlHelper.SqlRollback(cmd);
				// Failure is reported as the fixed string "10" after rollback.
				return "10";
			}
			finally
			{}
		}
		//检查权限
		public static string CheckUser(string refno,string userno,string DBStr)
		{
			SqlCommand command = SqlHelper.GetCommand1(DBStr);
			try
			{
				string lResult;
				//supervisor拥有全部权限	
				if(userno.Trim().ToLower()=="supervisor")
				{
					lResult="one";
				}
				else
				{
					// Only rows with display=1 grant access.
					command.CommandText="select * from aimorderotinfohuser where refno=@refno and userno=@userno and display=1";
					command.Parameters.Add("@refno",SqlDbType.NVarChar).Value=refno??"";
					command.Parameters.Add("@userno",SqlDbType.NVarChar).Value=userno;
					// ExecuteScalar returns null when no row matches, which maps to "none".
					object obj=command.ExecuteScalar();//null:无权限
					if(obj==null)
					{
						lResult="none";
					}
					else
					{
						lResult="one";
					}
				}
				return lResult;
			}
			catch {return "error";}
			finally
			{
				// Runs on every path, including the supervisor shortcut that never uses the
				// command.
				SqlHelper.EndCommand(command);
			}
		}
		public static string DesEncrypt(string strText)
		{
			// A missing setting yields null; the PadLeft call inside the try then throws and the
			// message is returned.
			string KEY_64 = ConfigurationManager.AppSettings["VAimorderotinfo.DesKey"];
			byte[] rgbIV = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
			try
			{
				// DES needs an 8-byte key. PadLeft only lengthens, so a key whose UTF-8 form is
				// longer than 8 bytes makes CreateEncryptor throw, and that message is returned.
				byte[] rgbKey = System.Text.Encoding.UTF8.GetBytes(KEY_64.PadLeft(8));
				DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
				byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(strText);
				System.IO.MemoryStream mStream = new System.IO.MemoryStream();
				CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV),CryptoStreamMode.Write);
				cStream.Write(inputByteArray, 0, inputByteArray.Length);
				cStream.FlushFinalBlock();
				// The ciphertext is returned as Base64, which DesDecrypt expects as its input.
				return Convert.ToBase64String(mStream.ToArray());
			}
			catch (Exception e)
			{
				return e.Message;
			}
		}
		public static string DesDecrypt(string strText)
		{
			try
			{
				string KEY_64 = ConfigurationManager.AppSettings["VAimorderotinfo.DesKey"];
				byte[] rgbIV = {0x01,0x02,0x03,0x04,0x05,0x06,0x07,0x08};
				byte[] inputByteArray=new byte[strText.Length];

				byte[] rgbKey = System.Text.Encoding.UTF8.GetBytes(KEY_64.PadLeft(8));
				DESCryptoServiceProvider DCSP=new DESCryptoServiceProvider();
				// Input that is not valid Base64 throws here, and the exception message is
				// returned.
				inputByteArray=Convert.FromBase64String(strText);
				System.IO.MemoryStream mStream=new System.IO.MemoryStream();
				// Decryption uses the same configured key and the same IV bytes as DesEncrypt;
				// both must match for FlushFinalBlock to succeed.
				CryptoStream cStream=new CryptoStream(mStream,DCSP.CreateDecryptor(rgbKey,rgbIV),CryptoStreamMode.Write);
				cStream.Write(inputByteArray,0,inputByteArray.Length);
				cStream.FlushFinalBlock();
				return System.Text.Encoding.UTF8.GetString(mStream.ToArray());
			}
			catch(Exception e)
			{
				return e.Message;
			}

		}
	}
}
