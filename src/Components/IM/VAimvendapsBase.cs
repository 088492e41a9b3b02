/*
 * Serves a per-refno vendor report built on a header table (apdvendApsBaseh), a detail table
 * (apdvendApsBasei) and a user access table (apdvendApsBaseuser), and exchanges data as
 * rowset-style XML strings. SaveItem and SaveUser read rowset XML from the caller and write it
 * inside one transaction each. GetRpt rebuilds the detail rows when they are older than the
 * header's times value in minutes, either through a stored procedure or from spreadsheet files on
 * a shared directory. It then pivots the detail rows into one XML row per vendor, with numbered
 * attributes for each day. CheckUser gates access through the user table, and most methods catch
 * failures and return them as strings instead of throwing.
 */
using System;
using System.Configuration;
using System.Data;
using System.Xml;
using System.Web;
using System.Web.SessionState;
using System.Data.SqlClient;
using System.IO;
using System.Text;


using w = renrato.Components.common.ConvertXml;
using System.Security.Cryptography;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.IM
{
	///	<summary>
	///	VAimvendapsBase 的摘要说明。
	///	</summary>
	 public class VAimvendapsBase
	{	
		/// <summary>
		/// Function code for this module; the delete branch of SaveItem removes aimviewuserinfo
		/// rows that match the same literal text.
		/// </summary>
		protected const string Funcno="IM_MANAGE_VENDAPSBASE";
		/// <summary>
		/// Process-wide lock shared by every GetRpt call, so only one request at a time rebuilds
		/// detail rows; it does not coordinate separate processes.
		/// </summary>
		private static object islock = new object();
		public VAimvendapsBase()
		{}

		#region Qsp_getitem 取得單頭
		/// <summary>
		/// Loads the header row for refno with a parameterized query, where a null refno becomes an
		/// empty string, and returns it as XML from NodesToAttributes2. A failure returns the bare
		/// exception message in place of the XML.
		/// </summary>
		public static string Getitem(string refno,string dbstr)
		{	 		
			try
			{
				string SQL = "select * from apdvendApsBaseh where refno=@refno";
				DataSet ds3 = SqlHelper.ExecuteDataset(dbstr,CommandType.Text, SQL, new SqlParameter[]{new SqlParameter("@refno", refno ?? "")}); 	
				return renrato.Components.common.ConvertXml.NodesToAttributes2(ds3);
			}
			catch(Exception ex)
			{
				return ex.Message;
			}
				
			
		}
		#endregion
		

		#region 單頭存檔
		/// <summary>
		/// Applies one header change taken from the first z:row of xmldoc, chosen by its editmode
		/// attribute: 1 inserts, 2 updates, 3 deletes. Success returns "ok:" plus refno, and any
		/// exception returns its message after a rollback. An editmode outside 1 to 3 runs no
		/// statement but still commits and returns "ok:".
		/// </summary>
		public static string SaveItem(XmlDocument xmldoc,string dbstr)
		{
			string strsql="";			
			string strfrom="",strto="";
			string refno="",editmode="" ;

			// Transaction-bound command; every statement below must go through lcmd so the single
			// commit or rollback covers it.
			SqlCommand lcmd=SqlHelper.GetTranCommand1(dbstr);


			try
			{
				
				// Every apostrophe in the whole document is doubled before attributes are read,
				// because their values are spliced into single-quoted SQL literals below. The
				// caller's document is reloaded in place and keeps the doubled quotes, and the
				// refno in the "ok:" result carries them too.
				StringBuilder xmlstr = new StringBuilder(xmldoc.InnerXml);
				xmlstr = xmlstr.Replace("'","''");
				xmldoc.LoadXml(xmlstr.ToString());

				XmlNamespaceManager nsmgr=renrato.Components.common.ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
				XmlElement ele=(XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row",nsmgr);
				// Keeps only the first ten characters, the yyyy-MM-dd part of a value such as
				// yyyy-MM-ddTHH:mm:ss; shorter values pass through unchanged, and a missing
				// attribute gives an empty string.
				if(ele.GetAttribute("fromdate").Length>10)
				{
					strfrom=ele.GetAttribute("fromdate").Substring(0,10);
				}
				else
				{
					strfrom=ele.GetAttribute("fromdate");

				}
				if(ele.GetAttribute("todate").Length>10)
				{
					strto=ele.GetAttribute("todate").Substring(0,10);
				}
				else
				{
					strto=ele.GetAttribute("todate");
				}
				refno = ele.GetAttribute("refno");
				switch(ele.GetAttribute("editmode"))
				{
					case "1":
						//新增
						strsql="insert into apdvendApsBaseh(refno,fromdate,todate,remark," +
							"createby,lasteditby,times,pagetime,cwidth,pagesize,selectmode,showdays,fvendno,tvendno,isbadamount," +
							"isoutdata,hostno,docno) " +
							"values(N'"+ele.GetAttribute("refno")+"',N'"+strfrom+"',N'"+strto+"',N'"+
							ele.GetAttribute("remark")+"',N'"+ele.GetAttribute("createby")+"',N'"+ele.GetAttribute("lasteditby")+"',"
							+renrato.Components.common.TypeCheck.ToDouble(ele.GetAttribute("times"))+","+renrato.Components.common.TypeCheck.ToDouble(ele.GetAttribute("pagetime"))+","
							+renrato.Components.common.TypeCheck.ToDouble(ele.GetAttribute("cwidth"))+","+renrato.Components.common.TypeCheck.ToDouble(ele.GetAttribute("pagesize"))+",'"+ele.GetAttribute("selectmode")
							+"',"+renrato.Components.common.TypeCheck.ToDouble(ele.GetAttribute("showdays"))+",'"+ele.GetAttribute("fvendno")+"','"+ele.GetAttribute("tvendno")+"','"+ele.GetAttribute("isbadamount")+"','"
							+ele.GetAttribute("isoutdata")+"','"+ele.GetAttribute("hostno")+"','"+ele.GetAttribute("docno")+"')";
							
							lcmd.CommandText=strsql;
							lcmd.ExecuteNonQuery();

							
						break;
					// Update: besides the header, every detail row's createdt is pushed back to a
					// fixed early date. That makes max(createdt) plus times fall in the past, so
					// the next GetRpt rebuilds the details with the new settings.
					case "2":
						//修改
						strsql="update apdvendApsBaseh set fromdate=N'"+strfrom+"',todate=N'"+strto+"',"
							+"fvendno=N'"+ele.GetAttribute("fvendno")+"',tvendno='"+ele.GetAttribute("tvendno")+"',"
							+"remark=N'"+ele.GetAttribute("remark")+"',lasteditby=N'"+ele.GetAttribute("lasteditby")+"',"
							+"times="+renrato.Components.common.TypeCheck.ToDouble(ele.GetAttribute("times"))+",pagetime="+renrato.Components.common.TypeCheck.ToDouble(ele.GetAttribute("pagetime"))+",cwidth="+renrato.Components.common.TypeCheck.ToDouble(ele.GetAttribute("cwidth"))+","
							+"selectmode = '"+ele.GetAttribute("selectmode")+"',pagesize="+renrato.Components.common.TypeCheck.ToDouble(ele.GetAttribute("pagesize"))+",showdays="+renrato.Components.common.TypeCheck.ToDouble(ele.GetAttribute("showdays"))+",isbadamount = '"+ele.GetAttribute("isbadamount")+"',"
							+"isoutdata='"+ele.GetAttribute("isoutdata")+"',hostno='"+ele.GetAttribute("hostno")+"',docno='"+ele.GetAttribute("docno")+"',lasteditdt=getdate() where refno='"+ele.GetAttribute("refno")+"'";

						lcmd.CommandText=strsql ;
						lcmd.ExecuteNonQuery();

						lcmd.CommandText="update apdvendApsBasei set createdt='1900-01-01' where refno='"+ele.GetAttribute("refno")+"'";
						lcmd.ExecuteNonQuery();
						
						break;
					// Delete: removes the header, its detail rows and the aimviewuserinfo rows
					// filed under this module's function code, all in the same transaction.
					case "3":
						//刪除
						lcmd.CommandText="delete apdvendApsBaseh where refno='"+ele.GetAttribute("refno")+"'";
						lcmd.ExecuteNonQuery();

						lcmd.CommandText="delete apdvendApsBasei where refno='"+ele.GetAttribute("refno")+"'";
						lcmd.ExecuteNonQuery();
						
						
						lcmd.CommandText="delete aimviewuserinfo where refno='"+ele.GetAttribute("refno")+"' and funcno='IM_MANAGE_VENDAPSBASE'";
						lcmd.ExecuteNonQuery();
						

						break;
				}
				
				// Reached only after every statement of the chosen branch succeeded; the rollback
				// in the catch undoes partial work.
				SqlHelper.SqlCommit(lcmd);
				
				return "ok:"+refno;
				
						
			}
			catch(Exception e)
			{
				SqlHelper.SqlRollback(lcmd);
				return e.Message;

			}
		}

		#endregion

		
		#region//get report

		/// <summary>
		/// Builds the report for refno: refreshes stale detail rows, reads them back and pivots
		/// them per vendor. With selectmode "0" the window runs from the first day of todate's
		/// month to todate, and those dates are stored on the header; any other selectmode uses
		/// fromdate to todate. An isoutdata of "true" (trimmed, any case) imports from
		/// spreadsheets, and anything else runs the stored procedure. Returns the pivot XML, an
		/// empty string when no detail rows exist, or text prefixed "error:".
		/// </summary>
		public static string GetRpt(string refno,string fromdate,string todate,string selectmode,string isoutdata,string dbstr)
		{
			SqlDataAdapter da=null;
			DataSet ds =new DataSet();
			XmlDocument xml = new XmlDocument();
			XmlDocument vend_xml = new XmlDocument();
			
			XmlElement tmp_ele1,tmp_ele2 ;
			XmlNodeList tmp_nodelist = null;
			XmlNode tmp_node1 = null;
			double times =0; 
			DateTime createdt;
			createdt=new DateTime();
			object scalar = null;

			// All reads and writes share this one transactional command, so the @refno parameter
			// added next stays attached to every later statement, the stored procedure call
			// included.
			SqlCommand lcmd=SqlHelper.GetTranCommand1(dbstr);

			try
			{
				lcmd.Parameters.AddWithValue("@refno", refno);

				//先取得要查詢的差異時間，小于重新匯入，大于時直接撈資料出來..
				lcmd.CommandText="select hostno,docno,times from apdvendApsBaseh where refno=@refno";
				lcmd.CommandType = CommandType.Text;		

				
				da = new SqlDataAdapter(lcmd);
				DataSet ds_dirhd = new DataSet();
				da.Fill(ds_dirhd); 

				// Rows[0] throws when no header exists for refno, and the catch turns that into an
				// "error:" result.
				times = renrato.Components.common.TypeCheck.ToDouble(ds_dirhd.Tables[0].Rows[0]["times"]);
				lcmd.CommandText = "select max(createdt) from  apdvendApsBasei where refno=@refno";
				scalar = lcmd.ExecuteScalar();
				
				// Cached details are reused while their newest createdt plus times minutes is
				// still in the future; for example, newest createdt 10:00 with times 30 keeps them
				// until 10:30. With an empty detail table, max returns DBNull, whose text is
				// empty, and a rebuild follows.
				if(scalar!=null && scalar.ToString().TrimStart(null).TrimEnd(null)!= "" && Convert.ToDateTime(scalar).AddMinutes(times)>System.DateTime.Now)
				{
					
				}
				else
				{
					// Double-checked: the age test is repeated after taking the lock, because
					// another request may have rebuilt the details while this one waited.
					lock(islock)
					{
						scalar = null;
						times = renrato.Components.common.TypeCheck.ToDouble(ds_dirhd.Tables[0].Rows[0]["times"]);
						lcmd.CommandText = "select max(createdt) from  apdvendApsBasei where refno=@refno";
						scalar = lcmd.ExecuteScalar();
						if(scalar!=null && scalar.ToString().TrimStart(null).TrimEnd(null)!= "" && Convert.ToDateTime(scalar).AddMinutes(times)>System.DateTime.Now)
						{
					
						}
						else
						{
							// In recent mode the caller's dates are stored on the header first;
							// the temporary parameters are then removed so later commands do not
							// carry them.
							if(selectmode=="0")
							{
								lcmd.CommandText="update apdvendApsBaseh set fromdate=@fromdate,todate=@todate  where refno=@refno";
								lcmd.Parameters.AddWithValue("@fromdate", fromdate);
								lcmd.Parameters.AddWithValue("@todate", todate);
								lcmd.ExecuteNonQuery();
								lcmd.Parameters.RemoveAt("@fromdate");
								lcmd.Parameters.RemoveAt("@todate");
							}

							// The stored procedure receives only the parameters currently on the
							// command, which at this point is just @refno.
							if(isoutdata.ToLower().Trim()!="true")//從app取資料
							{
								lcmd.CommandType=CommandType.StoredProcedure;
								lcmd.CommandText="apdvendApsBase_sp";

								lcmd.ExecuteNonQuery();
								lcmd.CommandType = CommandType.Text;
							}
							else
							{
								// hostno and docno must both be set on the header; each missing
								// value rolls back and returns a message without touching the
								// detail rows.
								if(ds_dirhd.Tables[0].Rows.Count>0 && ds_dirhd.Tables[0].Rows[0]["hostno"].ToString()=="")
								{
									SqlHelper.SqlRollback(lcmd);
									return"error:請先選擇共享目錄!";
								}
								if(ds_dirhd.Tables[0].Rows.Count>0 && ds_dirhd.Tables[0].Rows[0]["docno"].ToString()=="")
								{
									SqlHelper.SqlRollback(lcmd);
									return"error:請先選擇數據文檔!";
								}


								if(ds_dirhd.Tables[0].Rows.Count>0)
								{
									//取共享目錄的根目錄
									lcmd.CommandText="select hostname,directorydesc from aimdirsharedh where directoryno=@hostno";
									// The hostname and directorydesc of the matching share row
									// form the root path built below; no matching row ends the
									// call with an error.
									lcmd.Parameters.AddWithValue("@hostno", ds_dirhd.Tables[0].Rows[0]["hostno"].ToString());
									lcmd.CommandType = CommandType.Text;		

									
									da = new SqlDataAdapter(lcmd);
									DataSet ds_dir = new DataSet();
									da.Fill(ds_dir); 
								
								
										
									if(ds_dir.Tables[0].Rows.Count==0)
									{
										SqlHelper.SqlRollback(lcmd);
										return"error:共享目錄信息不存在!";
									}
									//取對應的工作簿
									lcmd.CommandText="select b.style,b.filename,b.workbook from aimdatadocseth a inner join aimdatadocseti b on a.docno=b.docno where a.docno=@docno order by b.style";
									// Lists the document's workbook entries ordered by style; the
									// loop below imports only entries whose style is "0".
									lcmd.Parameters.AddWithValue("@docno", ds_dirhd.Tables[0].Rows[0]["docno"].ToString());
									lcmd.CommandType = CommandType.Text;		
									
									da = new SqlDataAdapter(lcmd);
									DataSet ds_dir2 = new DataSet();
									da.Fill(ds_dir2); 

									if(ds_dir2.Tables[0].Rows.Count==0)
									{
										SqlHelper.SqlRollback(lcmd);
										return"error:數據文檔信息不存在";
									}

									//清空明細表數據
									lcmd.CommandText = "delete apdvendApsBasei where refno=@refno";
									// Existing detail rows are deleted only after both lookups
									// have succeeded, so a missing share or document leaves them
									// in place.
									lcmd.ExecuteNonQuery();

									// Root path has the form \\hostname/directorydesc, and
									// Path.Combine appends each entry's file name to it.
									string baseDirectory = @"\\"+ds_dir.Tables[0].Rows[0][0].ToString()+"/"+ds_dir.Tables[0].Rows[0][1].ToString();
									string fimp = string.Empty;
									DataTable dt = new DataTable();
									
											
									for(int x=0;x<ds_dir2.Tables[0].Rows.Count;x++)
									{
										if(ds_dir2.Tables[0].Rows[x][0].ToString()=="0")
										{
											fimp = Path.Combine(baseDirectory, ds_dir2.Tables[0].Rows[x][1].ToString());
											// ExcelHelper.Query reads the file using the entry's
											// workbook value. The result must contain every column
											// name read below, or the row access throws and the
											// whole transaction rolls back.
											dt =ExcelHelper.Query(fimp, ds_dir2.Tables[0].Rows[x][2].ToString());
											for(int i=0;i<dt.Rows.Count;i++)
											{
												lcmd.CommandText="insert into apdvendApsBasei(refno,vendno,"
													+"dodt,apsqty,sendqty,backqty,sendrate,badrate,vendname,"
													+"sumapsqty,sumsendqty,sumbackqty,sumsendrate,sumbadrate,"
													+"aveapsqty,avesendqty,avebackqty,avesendrate,avebadrate,badamount,sumbadamount,avebadamount"
													+") values (@refno,@vendno,@dodt,"
													+renrato.Components.common.TypeCheck.ToDouble(dt.Rows[i]["apsqty"])+","
													+renrato.Components.common.TypeCheck.ToDouble(dt.Rows[i]["sendqty"])+","
													+renrato.Components.common.TypeCheck.ToDouble(dt.Rows[i]["backqty"])+","
													+renrato.Components.common.TypeCheck.ToDouble(dt.Rows[i]["sendrate"])+","
													+renrato.Components.common.TypeCheck.ToDouble(dt.Rows[i]["badrate"])+",@vendname,"
													+renrato.Components.common.TypeCheck.ToDouble(dt.Rows[i]["sumapsqty"])+","
													+renrato.Components.common.TypeCheck.ToDouble(dt.Rows[i]["sumsendqty"])+","
													+renrato.Components.common.TypeCheck.ToDouble(dt.Rows[i]["sumbackqty"])+","
													+renrato.Components.common.TypeCheck.ToDouble(dt.Rows[i]["sumsendrate"])+","
													+renrato.Components.common.TypeCheck.ToDouble(dt.Rows[i]["sumbadrate"])+","
													+renrato.Components.common.TypeCheck.ToDouble(dt.Rows[i]["aveapsqty"])+","
													+renrato.Components.common.TypeCheck.ToDouble(dt.Rows[i]["avesendqty"])+","
													+renrato.Components.common.TypeCheck.ToDouble(dt.Rows[i]["avebackqty"])+","
													+renrato.Components.common.TypeCheck.ToDouble(dt.Rows[i]["avesendrate"])+","
													+renrato.Components.common.TypeCheck.ToDouble(dt.Rows[i]["avebadrate"])+","
													+renrato.Components.common.TypeCheck.ToDouble(dt.Rows[i]["badamount"])+","
													+renrato.Components.common.TypeCheck.ToDouble(dt.Rows[i]["sumbadamount"])+","
													+renrato.Components.common.TypeCheck.ToDouble(dt.Rows[i]["avebadamount"])+")";
												lcmd.Parameters.AddWithValue("@vendno", dt.Rows[i]["vendno"].ToString().ToUpper());
												lcmd.Parameters.AddWithValue("@dodt", Convert.ToDateTime(dt.Rows[i]["dodt"]).ToString("yyyy-MM-dd"));
												lcmd.Parameters.AddWithValue("@vendname", dt.Rows[i]["vendname"].ToString());
												lcmd.ExecuteNonQuery();
												lcmd.Parameters.RemoveAt("@vendno");
												lcmd.Parameters.RemoveAt("@dodt");
												lcmd.Parameters.RemoveAt("@vendname");
                                            }
										}
									}
								}
							}
							
						}
					}
				}
				


				// Whether or not a rebuild ran, the report is read from the detail table inside
				// the same transaction, so freshly inserted rows are visible here.
				lcmd.CommandText = "select * from apdvendApsBasei where refno=@refno";
				lcmd.CommandType = CommandType.Text;		

				da = new SqlDataAdapter(lcmd);
				ds=new DataSet();
				da.Fill(ds); 

				
				// vend_xml holds one z:row per detail row and is searched below by vendno and by
				// vendno plus dodt.
				vend_xml=renrato.Components.common.ConvertXml.NodesToAttributes(ds);

				//加載日期，製作列數據
				if( ds!=null  && ds.Tables[0].Rows.Count > 0 ) 
				{

					// SelectDistinct yields each vendor number once, in ascending order. Adding
					// the unnamed table to a new DataSet gives it the default name Table1, which
					// the local NodesToAttributes selects.
					DataTable bq_dt = SelectDistinct(ds,"vendno");
					DataSet dtSet1 = new DataSet();
					dtSet1.Tables.Add(bq_dt);
					xml =NodesToAttributes(dtSet1);

					int colindex = 1;

					tmp_nodelist =xml.SelectNodes("//z:row",renrato.Components.common.ConvertXml.getNamespaceManager_rsz(xml.NameTable));

					for(int x=0;x<tmp_nodelist.Count;x++)
					{
						tmp_ele1=(XmlElement)tmp_nodelist[x];
						// Summary and average columns come from the first detail row found for the
						// vendor; values on its other rows are ignored.
						tmp_node1 = vend_xml.SelectSingleNode("//rs:data/z:row[@vendno='"+tmp_ele1.GetAttribute("vendno")+"']",renrato.Components.common.ConvertXml.getNamespaceManager_rsz(vend_xml.NameTable));

						tmp_ele2=(XmlElement)tmp_node1;

						tmp_ele1.SetAttribute("vendname",tmp_ele2.GetAttribute("vendname"));
						tmp_ele1.SetAttribute("sumapsqty",tmp_ele2.GetAttribute("sumapsqty"));
						tmp_ele1.SetAttribute("sumsendqty",tmp_ele2.GetAttribute("sumsendqty"));
						tmp_ele1.SetAttribute("sumbackqty",tmp_ele2.GetAttribute("sumbackqty"));
						tmp_ele1.SetAttribute("sumsendrate",tmp_ele2.GetAttribute("sumsendrate"));
						tmp_ele1.SetAttribute("sumbadrate",tmp_ele2.GetAttribute("sumbadrate"));
						tmp_ele1.SetAttribute("sumbadamount",tmp_ele2.GetAttribute("sumbadamount"));
						tmp_ele1.SetAttribute("aveapsqty",tmp_ele2.GetAttribute("aveapsqty"));
						tmp_ele1.SetAttribute("avesendqty",tmp_ele2.GetAttribute("avesendqty"));
						tmp_ele1.SetAttribute("avebackqty",tmp_ele2.GetAttribute("avebackqty"));
						tmp_ele1.SetAttribute("avesendrate",tmp_ele2.GetAttribute("avesendrate"));
						tmp_ele1.SetAttribute("avebadrate",tmp_ele2.GetAttribute("avebadrate"));
						tmp_ele1.SetAttribute("avebadamount",tmp_ele2.GetAttribute("avebadamount"));


						DateTime startdt;
						if(selectmode=="0")
						{
							// Recent mode starts on day 1 of todate's month; for example, a todate
							// on the 10th gives columns numbered 1 to 10.
							startdt = Convert.ToDateTime(Convert.ToDateTime(todate).ToString("yyyy")+"-"+Convert.ToDateTime(todate).ToString("MM")+"-01");
						}
						else
						{
							startdt = Convert.ToDateTime(fromdate);
						}

						DateTime enddt = Convert.ToDateTime(todate);
						
						// colindex restarts for every vendor, so all vendor rows get the same
						// numbered columns. After the loop it is one more than the number of days.
						colindex = 1;

						// Each day of the window becomes a numbered set of attributes. Days
						// without a detail row get zeros but keep their calendar date, so the
						// columns line up across vendors, and every column starts visible.
						while(startdt<=enddt)
						{

							//取對應這個供應商、這個日期的差異率
							tmp_node1 = vend_xml.SelectSingleNode("//rs:data/z:row[@vendno='"+tmp_ele1.GetAttribute("vendno")+"' and @dodt='"+startdt.ToString("yyyy-MM-dd")+"']",renrato.Components.common.ConvertXml.getNamespaceManager_rsz(vend_xml.NameTable));

							tmp_ele2=(XmlElement)tmp_node1;
							if(tmp_node1!=null)
							{
								tmp_ele1.SetAttribute("dodt_"+colindex,Convert.ToDateTime(tmp_ele2.GetAttribute("dodt")).ToString("yyyy-MM-dd"));
								tmp_ele1.SetAttribute("apsqty_"+colindex,tmp_ele2.GetAttribute("apsqty"));
								tmp_ele1.SetAttribute("sendqty_"+colindex,tmp_ele2.GetAttribute("sendqty"));
								tmp_ele1.SetAttribute("sendrate_"+colindex,tmp_ele2.GetAttribute("sendrate"));
								tmp_ele1.SetAttribute("backqty_"+colindex,tmp_ele2.GetAttribute("backqty"));
								tmp_ele1.SetAttribute("badrate_"+colindex,tmp_ele2.GetAttribute("badrate"));
								tmp_ele1.SetAttribute("badamount_"+colindex,tmp_ele2.GetAttribute("badamount"));
								tmp_ele1.SetAttribute("isshow_"+colindex,"1");
								
							}
							else
							{
								tmp_ele1.SetAttribute("dodt_"+colindex,startdt.ToString("yyyy-MM-dd"));
								tmp_ele1.SetAttribute("apsqty_"+colindex,"0");
								tmp_ele1.SetAttribute("sendqty_"+colindex,"0");
								tmp_ele1.SetAttribute("sendrate_"+colindex,"0");
								tmp_ele1.SetAttribute("backqty_"+colindex,"0");
								tmp_ele1.SetAttribute("badrate_"+colindex,"0");
								tmp_ele1.SetAttribute("badamount_"+colindex,"0");

								tmp_ele1.SetAttribute("isshow_"+colindex,"1");
							}

							startdt = startdt.AddDays(1);
							
							colindex = colindex+1;
						}
						
					}

					// Recent mode hides the oldest columns beyond showdays. With colindex 11 after
					// ten days and showdays 7, hidecount is 4, so columns 1 to 3 get isshow_ "0"
					// and columns 4 to 10 stay visible.
					if(selectmode=="0")//近期
					{
						//依照表內的showdays欄位來顯示.
						lcmd.CommandText="select showdays from apdvendApsBaseh where refno=@refno";
						// scalar starts at 0 in case the query returns no row; in that case every
						// column would be hidden.
						scalar =0;
						if(lcmd.ExecuteScalar()!=null)
						{
							 scalar = lcmd.ExecuteScalar();
						}
						int hidecount =0;
						// (int)scalar unboxes the stored showdays value directly, so that column
						// must hold an int.
						if(colindex>(int)scalar)
						{
							
							for(int x=0;x<tmp_nodelist.Count;x++)
							{
								tmp_ele1=(XmlElement)tmp_nodelist[x];
								hidecount = colindex-(int)scalar;
								for (int i=1;i<hidecount;i++)
								{

									tmp_ele1.SetAttribute("isshow_"+i,"0");
								}
							}
							
						}
					}

					
				}

				// The commit also covers the read-only path, ending the transaction opened by
				// GetTranCommand1.
				SqlHelper.SqlCommit(lcmd);

				// When no detail rows exist, xml is still the empty document created above, and
				// its InnerXml is an empty string.
				return xml.InnerXml;
			}
			catch(Exception e)
			{
				SqlHelper.SqlRollback(lcmd);
				ds = null;
				return  "error:"+ e.Message;
			}
		}

		#endregion



		#region Get User
		/// <summary>
		/// Returns the access list for refno. dsH supplies at most one parent row, and dsD supplies
		/// every user row plus its display name from asyuser (null when no user matches);
		/// AddChildNodes nests them into one XML document. Any failure returns the literal "error".
		/// </summary>
		public static string GetUser(string refno, string DBStr)
		{
			XmlDocument xmlDoc = new XmlDocument();	
			try
			{
				string strSql;
				DataSet dsH, dsD;					
				
				strSql = "select top 1 refno from apdvendApsBaseuser where refno=@refno";
				dsH = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, strSql, new SqlParameter[]{new SqlParameter("@refno", refno ?? "")});  
						
				strSql= "select a.*,b.lname as username from apdvendApsBaseuser a "+
					"left outer join asyuser b on a.userno=b.userno " +
					" where refno=@refno";
				dsD = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, strSql, new SqlParameter[]{new SqlParameter("@refno", refno ?? "")}); 														

				xmlDoc = w.AddChildNodes(dsH, dsD);
				dsH.Dispose();
				dsD.Dispose();
				return xmlDoc.InnerXml;						
			}
			catch
			{
				return "error";
			}	
		}
		#endregion	
			
		#region Save User 	
		public static string SaveUser(XmlDocument  lDom, string DBStr)
		{
			XmlElement ele ;
			string refno = "";
			// Apostrophes are doubled because attribute values are spliced into single-quoted SQL
			// literals. This runs before the try, so a failure here reaches the caller as an
			// exception.
			StringBuilder xmlstr = new StringBuilder(lDom.InnerXml);
			xmlstr = xmlstr.Replace("'", "''");
			lDom.LoadXml(xmlstr.ToString()); 
			SqlCommand lcmd=SqlHelper.GetTranCommand1(DBStr);
			
			try
			{
				lcmd.CommandType = CommandType.Text;			
				
				XmlNamespaceManager nsmgr;			
						
				nsmgr=renrato.Components.common.ConvertXml.getNamespaceManager_rsz(lDom.NameTable);			
				ele=(XmlElement)lDom.SelectSingleNode("//z:row",nsmgr); 	
			
				refno = ele.GetAttribute("refno");
		
								
				// Deleting first turns the save into a full replace: an empty nested list leaves
				// refno with no users.
				lcmd.CommandText = "delete apdvendApsBaseuser where refno='" + refno + "'";	
				lcmd.ExecuteNonQuery();
				XmlNodeList nodelist=lDom.SelectNodes("//z:row/z:row",nsmgr);

				
				if ( ele.GetAttribute("editmode") != "3" )
				{
					for(int j=0;j<nodelist.Count;j++)
					{														
						ele=(XmlElement)nodelist[j];
						lcmd.CommandText="insert apdvendApsBaseuser(refno,sortno,userno,display,lasteditby)"+
							"values( '"+refno+"',N'"+ele.GetAttribute("tmpid")+"',N'"+ele.GetAttribute("userno")+"',"+renrato.Components.common.TypeCheck.ToDouble(ele.GetAttribute("display"))+",N'"+
							ele.GetAttribute("lasteditby")+"')";
						lcmd.ExecuteNonQuery();
					}
				}

				SqlHelper.SqlCommit(lcmd);
				
				return "ok:"+refno;
				
			}
			catch(Exception ex)
			{
				SqlHelper.SqlRollback(lcmd);
				string strTmp = ex.Message;
				return "10";
			}
			
		}
		#endregion	

		#region 身份驗證
		/// <summary>
		/// Returns "one" when the user may open refno, "none" when not, and "error" on any failure,
		/// a null userno included. "supervisor", compared after trimming and lower-casing, passes
		/// without a query. Any other user needs a row in apdvendApsBaseuser with display = 1;
		/// ExecuteScalar returns null when no row matches, which selects "none". The command is
		/// released in finally on every path.
		/// </summary>
		public static string CheckUser(string refno,string userno,string DBStr)
		{
			SqlCommand cmd=SqlHelper.GetCommand1(DBStr);
			string result;
			try 
			{

				if(userno.Trim().ToLower()=="supervisor")
				{
					result = "one";
				}
				else
				{
					cmd.CommandText="select * from apdvendApsBaseuser where refno=@refno and userno=@userno and display=1";
					cmd.Parameters.AddWithValue("@refno", refno ?? "");
					cmd.Parameters.AddWithValue("@userno", userno);
					if(cmd.ExecuteScalar()==null)
					{
						result = "none";
					}
					else
					{
						result = "one";  
					}
				}
			}
			catch
			{
				result = "error";
			}
			finally
			{
				SqlHelper.EndCommand(cmd);
			}

			return result;
		}


		#endregion

		#region 加密法
		#region Encryption
			//加密方法
		public static string DesEncrypt(string strText) 
		{ 
			// Encrypts UTF-8 text with DES under the VAimvendapsBase.DesKey app setting and a
			// fixed IV, and returns Base64. PadLeft(8) adds leading spaces to shorter keys, but
			// DES needs exactly eight key bytes. A longer key or a missing setting therefore lands
			// in the catch, which returns the exception message instead of ciphertext.
			string m_strEncrKey=ConfigurationManager.AppSettings["VAimvendapsBase.DesKey"];
			byte[] IV={0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00};
			try 
			{ 
				byte[] byKey;		//byKey 用来存储密钥
				byKey = System.Text.Encoding.UTF8.GetBytes(m_strEncrKey.PadLeft(8));
				DESCryptoServiceProvider des=new DESCryptoServiceProvider();
				byte[] inputByteArray=Encoding.UTF8.GetBytes(strText);
				MemoryStream ms=new MemoryStream();
				CryptoStream cs=new CryptoStream(ms,des.CreateEncryptor(byKey,IV),CryptoStreamMode.Write);
				cs.Write(inputByteArray,0,inputByteArray.Length);
				cs.FlushFinalBlock();
				
				return Convert.ToBase64String(ms.ToArray());
										   
			} 
			catch(Exception ex) 
			{
				return ex.Message;
			} 
		}
		//解密方法
		public static string DesDecrypt(string strText) 
		{ 
			try 
			{ 
				// Reverses DesEncrypt with the same key setting and IV: it decodes the Base64,
				// decrypts, and reads the bytes as UTF-8. Invalid Base64, a different key or bad
				// padding lands in the catch, whose message is returned as if it were plaintext.
				string m_strEncrKey=ConfigurationManager.AppSettings["VAimvendapsBase.DesKey"];
				byte[] IV={0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00};
				byte[] byKey;		//byKey 用来存储密钥
				byte[] inputByteArray;
				inputByteArray=new byte[strText.Length];  
				byKey = System.Text.Encoding.UTF8.GetBytes(m_strEncrKey.PadLeft(8));
				DESCryptoServiceProvider des=new DESCryptoServiceProvider();
				inputByteArray=Convert.FromBase64String(strText);
				MemoryStream ms=new MemoryStream();
				CryptoStream cs=new CryptoStream(ms,des.CreateDecryptor(byKey,IV),CryptoStreamMode.Write);
				
				cs.Write(inputByteArray,0,inputByteArray.Length);
				cs.FlushFinalBlock();                       

				return Encoding.UTF8.GetString(ms.ToArray());
				
			} 
			catch(Exception ex) 
			{ 
				return ex.Message;
			} 
		}

		#endregion
		#endregion

		/// <summary>
		/// SelectDistinct uses this to detect where one run of equal, adjacent sorted values ends
		/// and the next begins.
		/// </summary>
		private static bool ColumnEqual(object objectA, object objectB) 
		{ 
		// Compares two values to see if they are equal. Also compares DBNULL.Value.
		// Note: If your DataTable contains object fields, then you must extend this 
		// function to handle them in a meaningful way if you intend to group on them.
			if (objectA == DBNull.Value && objectB == DBNull.Value) //  both are DBNull.Value
				return true; 
			if (objectA == DBNull.Value || objectB == DBNull.Value) //  only one is DBNull.Value
				return false; 
			return (objectA.Equals(objectB));  // value type standard comparison
		} 
	
		/// <summary>
		/// Returns a one-column table of the distinct fieldName values of the first table, in
		/// ascending order. Select with an empty filter and fieldName as the sort puts equal values
		/// next to each other, so a value is added only when it differs from the previous one; for
		/// example, A, B, A sorts to A, A, B and yields A, B.
		/// </summary>
		private static DataTable SelectDistinct(DataSet ds,string fieldName) 
		{ 
			// Assumes that DataSet has one table only and it is first element with subscript 0.
			DataTable t = new DataTable();
			// Create 1 column in temp DataTable
			t.Columns.Add(fieldName, ds.Tables[0].Columns[fieldName].DataType); 
			// null means no row has been seen yet. A DBNull first value is stored as DBNull.Value,
			// so later DBNull rows compare equal through ColumnEqual.
			object LastValue = null;
			foreach (DataRow dr in ds.Tables[0].Select("",fieldName)) 
			{ 
				if (LastValue == null || !(ColumnEqual(LastValue, dr[fieldName]))) 
				{ 
					LastValue = dr[fieldName];
					t.Rows.Add(new object[]{LastValue}); 
				} 
			} 
			return t; 
		} 

		#region Dataset2Xml(數據集轉xml,用于供應商單)
		/// <summary>
		/// 數據集轉xml,用于供應商單
		/// </summary>
		/// <param name="ds">數據集</param>
		private static XmlDocument NodesToAttributes(DataSet ds)
		{
			// Wraps the DataSet in an XmlDataDocument so each of its rows appears as an element
			// named after its table.
			return NodesToAttributes(new XmlDataDocument(ds));
		}

		/// <summary>
		/// Turns element-per-column rows into attribute-per-column rows. Each Table1 element
		/// becomes a z:row whose attributes are its child elements' names and text, and all of them
		/// go under one rs:data element appended to the template from ConvertXml.initData. Only
		/// elements named Table1 are picked up.
		/// </summary>
		private static XmlDocument NodesToAttributes(XmlDocument xmldoc)
		{
			XmlNode child = null;			
			XmlNode cchild = null;
			System.Collections.IEnumerator childIenum = null;
			XmlElement pparent=null;			
			XmlElement newnode=null;
			System.Xml.XmlDocument newdoc=new System.Xml.XmlDocument();
			newdoc.Load(new System.IO.StringReader(renrato.Components.common.ConvertXml.initData));
			XmlNodeList nodelist=xmldoc.SelectNodes("//Table1");

			System.Collections.IEnumerator nodeIenum= nodelist.GetEnumerator();
			pparent=newdoc.CreateElement("rs","data","urn:schemas-microsoft-com:rowset");			
			while(nodeIenum.MoveNext())
			{
				child = (XmlNode)nodeIenum.Current; 
				childIenum = child.GetEnumerator(); 
				newnode=newdoc.CreateElement("z","row","#RowsetSchema");				
				while(childIenum.MoveNext())
				{
					cchild = (XmlNode)childIenum.Current;					
					newnode.SetAttribute(cchild.Name, cchild.InnerText);					
				}
				pparent.AppendChild(newnode);
			}
			newdoc.DocumentElement.AppendChild(pparent);		
	
			xmldoc=null;

			return newdoc;
		}
		#endregion
	}
}
