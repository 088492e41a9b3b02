/*
 * Static data-access helpers for the asgInstanth header and its related tables, returning XML
 * text, "ok:" plus a key, or an error message as a string. Save methods take an rs:data/z:row XML
 * document, double every apostrophe in it, and build SQL from row attributes. Each save runs on
 * one transactional command from SqlHelper.GetTranCommand1, commits at the end and rolls back in
 * its catch. SetItemRpt reruns asgInstantmain_sp only after the header's times interval has
 * passed, checking again under a shared static lock. The asgInstantCushh/Cushi methods number,
 * save and route those documents; Setcushno then copies their locked item values back into
 * asgInstantmaini.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.BS;
using renrato.Components.common;
using renrato.Components.SY;

namespace renrato.Components.IM
{
	/// <summary>
	/// VasgInstant 的摘要说明。
	/// </summary>
	public class VAsgInstant
	{
		/// <summary>
		/// Function code passed to DataTools.IsNoByFlow and AsyAlert.GetNextFlow; the SQL strings
		/// below repeat the same literal instead of using this constant, so a change here must be
		/// matched in those strings.
		/// </summary>
		protected const String Funcno = "IM_MANAGE_INSTANT";

		/// <summary>
		/// Every member is static, so instances carry no state.
		/// </summary>
		public VAsgInstant()
		{
		}
		/// <summary>
		/// Shared monitor for SetItemRpt; being a static field, it serializes callers within one
		/// process only.
		/// </summary>
		private static Object islock=new Object();

		/// <summary>
		/// Uses a parameter for refno, with null sent as an empty string; a failure returns the
		/// exception message, which the caller can tell from result XML only by its content.
		/// </summary>
		public static string Getitem(string refno,string dbstr)
		{
			try
			{
				string expr = "select * from asgInstanth where refno=@refno";
				DataSet ds = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, expr, new SqlParameter("@refno", refno ?? ""));
				return ConvertXml.NodesToAttributes2(ds);
			}
			catch(Exception e)
			{
				return e.Message;
			}
		}

		/// <summary>
		/// editmode "1" inserts, "2" updates and "3" deletes; any other value runs no statement but
		/// still commits and returns "ok:" plus refno.
		/// </summary>
		public static string SaveItem(XmlDocument xmldoc,string dbstr)
		{
			string sql="";
			string lockdate1="";
			string lockdate2="";
			string lockdate3="";
			string lockdate4="";
			string lockdate5="";
			string lockdate6="";
			string lockdate7="";
			string lockdate8="";
			string fdate1="";
			string fdate2="";
			string fdate3="";
			string fdate4="";
			string fdate5="";
			string fdate6="";
			string fdate7="";
			string fdate8="";
			string tdate1="";
			string tdate2="";
			string tdate3="";
			string tdate4="";
			string tdate5="";
			string tdate6="";
			string tdate7="";
			string tdate8="";
			string refno="";

			// Every statement in this method runs on this command's transaction, so a failure in
			// any of them undoes them all in the catch.
			SqlCommand command=SqlHelper.GetTranCommand1(dbstr);
			try
			{
				// 转换特殊字符
				StringBuilder FLDOM= new StringBuilder();
				// The whole InnerXml is rewritten so that an apostrophe in any attribute becomes
				// two before it is placed inside a quoted SQL literal; the caller's XmlDocument is
				// reloaded and so is changed too.
				FLDOM.Append(xmldoc.InnerXml);
				FLDOM.Replace("\'","\'\'");
				xmldoc.LoadXml(FLDOM.ToString());

				XmlNamespaceManager nsmgr=ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
				// Expects the xml/rs:data/z:row layout; if that node is missing, root is null, the
				// next GetAttribute throws, and the catch rolls back and returns the message.
				XmlElement root = (XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row",nsmgr);
				// Values longer than 10 characters keep only their first 10, so
				// "yyyy-MM-ddTHH:mm:ss" becomes "yyyy-MM-dd"; a missing attribute gives an empty
				// string, written as ''. The same rule is applied to all eight lockdate, fdate and
				// tdate values.
				if(root.GetAttribute("lockdate1").Length > 10)
				{
					lockdate1=root.GetAttribute("lockdate1").Substring(0,10);
				}
				else
				{
					lockdate1=root.GetAttribute("lockdate1");
				}
				if(root.GetAttribute("lockdate2").Length > 10)
				{
					lockdate2=root.GetAttribute("lockdate2").Substring(0,10);
				}
				else
				{
					lockdate2=root.GetAttribute("lockdate2");
				}
				if(root.GetAttribute("lockdate3").Length > 10)
				{
					lockdate3=root.GetAttribute("lockdate3").Substring(0,10);
				}
				else
				{
					lockdate3=root.GetAttribute("lockdate3");
				}
				if(root.GetAttribute("lockdate4").Length > 10)
				{
					lockdate4=root.GetAttribute("lockdate4").Substring(0,10);
				}
				else
				{
					lockdate4=root.GetAttribute("lockdate4");
				}
				if(root.GetAttribute("lockdate5").Length > 10)
				{
					lockdate5=root.GetAttribute("lockdate5").Substring(0,10);
				}
				else
				{
					lockdate5=root.GetAttribute("lockdate5");
				}
				if(root.GetAttribute("lockdate6").Length > 10)
				{
					lockdate6=root.GetAttribute("lockdate6").Substring(0,10);
				}
				else
				{
					lockdate6=root.GetAttribute("lockdate6");
				}
				if(root.GetAttribute("lockdate7").Length > 10)
				{
					lockdate7=root.GetAttribute("lockdate7").Substring(0,10);
				}
				else
				{
					lockdate7=root.GetAttribute("lockdate7");
				}
				if(root.GetAttribute("lockdate8").Length > 10)
				{
					lockdate8=root.GetAttribute("lockdate8").Substring(0,10);
				}
				else
				{
					lockdate8=root.GetAttribute("lockdate8");
				}


				if(root.GetAttribute("fdate1").Length > 10)
				{
					fdate1=root.GetAttribute("fdate1").Substring(0,10);
				}
				else
				{
					fdate1=root.GetAttribute("fdate1");
				}
				if(root.GetAttribute("fdate2").Length > 10)
				{
					fdate2=root.GetAttribute("fdate2").Substring(0,10);
				}
				else
				{
					fdate2=root.GetAttribute("fdate2");
				}
				if(root.GetAttribute("fdate3").Length > 10)
				{
					fdate3=root.GetAttribute("fdate3").Substring(0,10);
				}
				else
				{
					fdate3=root.GetAttribute("fdate3");
				}
				if(root.GetAttribute("fdate4").Length > 10)
				{
					fdate4=root.GetAttribute("fdate4").Substring(0,10);
				}
				else
				{
					fdate4=root.GetAttribute("fdate4");
				}
				if(root.GetAttribute("fdate5").Length > 10)
				{
					fdate5=root.GetAttribute("fdate5").Substring(0,10);
				}
				else
				{
					fdate5=root.GetAttribute("fdate5");
				}
				if(root.GetAttribute("fdate6").Length > 10)
				{
					fdate6=root.GetAttribute("fdate6").Substring(0,10);
				}
				else
				{
					fdate6=root.GetAttribute("fdate6");
				}
				if(root.GetAttribute("fdate7").Length > 10)
				{
					fdate7=root.GetAttribute("fdate7").Substring(0,10);
				}
				else
				{
					fdate7=root.GetAttribute("fdate7");
				}
				if(root.GetAttribute("fdate8").Length > 10)
				{
					fdate8=root.GetAttribute("fdate8").Substring(0,10);
				}
				else
				{
					fdate8=root.GetAttribute("fdate8");
				}


				if(root.GetAttribute("tdate1").Length > 10)
				{
					tdate1=root.GetAttribute("tdate1").Substring(0,10);
				}
				else
				{
					tdate1=root.GetAttribute("tdate1");
				}
				if(root.GetAttribute("tdate2").Length > 10)
				{
					tdate2=root.GetAttribute("tdate2").Substring(0,10);
				}
				else
				{
					tdate2=root.GetAttribute("tdate2");
				}
				if(root.GetAttribute("tdate3").Length > 10)
				{
					tdate3=root.GetAttribute("tdate3").Substring(0,10);
				}
				else
				{
					tdate3=root.GetAttribute("tdate3");
				}
				if(root.GetAttribute("tdate4").Length > 10)
				{
					tdate4=root.GetAttribute("tdate4").Substring(0,10);
				}
				else
				{
					tdate4=root.GetAttribute("tdate4");
				}
				if(root.GetAttribute("tdate5").Length > 10)
				{
					tdate5=root.GetAttribute("tdate5").Substring(0,10);
				}
				else
				{
					tdate5=root.GetAttribute("tdate5");
				}
				if(root.GetAttribute("tdate6").Length > 10)
				{
					tdate6=root.GetAttribute("tdate6").Substring(0,10);
				}
				else
				{
					tdate6=root.GetAttribute("tdate6");
				}
				if(root.GetAttribute("tdate7").Length > 10)
				{
					tdate7=root.GetAttribute("tdate7").Substring(0,10);
				}
				else
				{
					tdate7=root.GetAttribute("tdate7");
				}
				if(root.GetAttribute("tdate8").Length > 10)
				{
					tdate8=root.GetAttribute("tdate8").Substring(0,10);
				}
				else
				{
					tdate8=root.GetAttribute("tdate8");
				}
				// Only used for the return value; the SQL below reads the refno attribute again
				// itself.
				refno=root.GetAttribute("refno");
				//处理主档



				switch (root.GetAttribute("editmode"))
				{
					case "1":
						sql="insert into asgInstanth(refno,fpartno1,tpartno1,fseapartno1,tseapartno1,lockdate1,fdate1,tdate1,vendno1,"
							+ "fpartno2,tpartno2,fseapartno2,tseapartno2,lockdate2,fdate2,tdate2,vendno2,"
							+ "fpartno3,tpartno3,fseapartno3,tseapartno3,lockdate3,fdate3,tdate3,vendno3,fstoreno3,tstoreno3,storetype,"
							+ "fpartno4,tpartno4,fseapartno4,tseapartno4,lockdate4,fdate4,tdate4,vendno4,"
							+ "fpartno5,tpartno5,fseapartno5,tseapartno5,lockdate5,fdate5,tdate5,vendno5,"
							+ "fpartno6,tpartno6,fseapartno6,tseapartno6,lockdate6,fdate6,tdate6,vendno6,"
							+ "fseapartno7,tseapartno7,lockdate7,fdate7,tdate7,fctno7,tctno7,"
							+ "fseapartno8,tseapartno8,lockdate8,fdate8,tdate8,vendno8,"
							+"remark,createby,lasteditby,times,pagetime,isgreen,isblue,isyellow,isred,iflock,iftranvend,isoutdata) values('"
							+root.GetAttribute("refno")+"','"+root.GetAttribute("fpartno1")+"','"+root.GetAttribute("tpartno1")+"','"+root.GetAttribute("fseapartno1")+"','"+root.GetAttribute("tseapartno1")+"','"+lockdate1+"','"+fdate1+"','"+tdate1+"','"+root.GetAttribute("vendno1")+"'"
							+",'"+root.GetAttribute("fpartno2")+"','"+root.GetAttribute("tpartno2")+"','"+root.GetAttribute("fseapartno2")+"','"+root.GetAttribute("tseapartno2")+"','"+lockdate2+"','"+fdate2+"','"+tdate2+"','"+root.GetAttribute("vendno2")+"'"
							+",'"+root.GetAttribute("fpartno3")+"','"+root.GetAttribute("tpartno3")+"','"+root.GetAttribute("fseapartno3")+"','"+root.GetAttribute("tseapartno3")+"','"+lockdate3+"','"+fdate3+"','"+tdate3+"','"+root.GetAttribute("vendno3")+"','"+root.GetAttribute("fstoreno3")+"','"+root.GetAttribute("tstoreno3")+"','"+root.GetAttribute("storetype")+"'"
							+",'"+root.GetAttribute("fpartno4")+"','"+root.GetAttribute("tpartno4")+"','"+root.GetAttribute("fseapartno4")+"','"+root.GetAttribute("tseapartno4")+"','"+lockdate4+"','"+fdate4+"','"+tdate4+"','"+root.GetAttribute("vendno4")+"'"
							+",'"+root.GetAttribute("fpartno5")+"','"+root.GetAttribute("tpartno5")+"','"+root.GetAttribute("fseapartno5")+"','"+root.GetAttribute("tseapartno5")+"','"+lockdate5+"','"+fdate5+"','"+tdate5+"','"+root.GetAttribute("vendno5")+"'"
							+",'"+root.GetAttribute("fpartno6")+"','"+root.GetAttribute("tpartno6")+"','"+root.GetAttribute("fseapartno6")+"','"+root.GetAttribute("tseapartno6")+"','"+lockdate6+"','"+fdate6+"','"+tdate6+"','"+root.GetAttribute("vendno6")+"'"
							+",'"+root.GetAttribute("fseapartno7")+"','"+root.GetAttribute("tseapartno7")+"','"+lockdate7+"','"+fdate7+"','"+tdate7+"','"+root.GetAttribute("fctno7")+"','"+root.GetAttribute("tctno7")+"'"
							+",'"+root.GetAttribute("fseapartno8")+"','"+root.GetAttribute("tseapartno8")+"','"+lockdate8+"','"+fdate8+"','"+tdate8+"','"+root.GetAttribute("vendno8")+"'"
							+",N'"+root.GetAttribute("remark")+"',N'"+root.GetAttribute("createby")+"',N'"+root.GetAttribute("lasteditby")
							+"',"+TypeCheck.ToDouble(root.GetAttribute("times"))+","+TypeCheck.ToDouble(root.GetAttribute("pagetime"))+",'"+root.GetAttribute("isgreen")+"','"+root.GetAttribute("isblue")+"','"+root.GetAttribute("isyellow")+"','"+root.GetAttribute("isred")+"','"+root.GetAttribute("iflock")+"','"+root.GetAttribute("iftranvend")+"','"+root.GetAttribute("isoutdata")+"')";
						command.CommandText=sql;
						command.ExecuteNonQuery();
						break;

					// The update leaves createby unchanged and sets lasteditdt to the server time;
					// if no row has this refno, zero rows change and the method still returns
					// "ok".
					case "2":
						sql="update asgInstanth set fpartno1 = '" + root.GetAttribute("fpartno1") + "',tpartno1 = '" + root.GetAttribute("tpartno1") + "',fseapartno1 = '" + root.GetAttribute("fseapartno1") + "',tseapartno1 = '" + root.GetAttribute("tseapartno1") + "',lockdate1 = '" + lockdate1 + "',fdate1 = '" + fdate1 + "',tdate1 = '" + tdate1 + "',vendno1 = '" + root.GetAttribute("vendno1") + "'"
							+ ",fpartno2 = '" + root.GetAttribute("fpartno2") + "',tpartno2 = '" + root.GetAttribute("tpartno2") + "',fseapartno2 = '" + root.GetAttribute("fseapartno2") + "',tseapartno2 = '" + root.GetAttribute("tseapartno2") + "',lockdate2 = '" + lockdate2 + "',fdate2 = '" + fdate2 + "',tdate2 = '" + tdate2 + "',vendno2 = '" + root.GetAttribute("vendno2") + "'"
							+ ",fpartno3 = '" + root.GetAttribute("fpartno3") + "',tpartno3 = '" + root.GetAttribute("tpartno3") + "',fseapartno3 = '" + root.GetAttribute("fseapartno3") + "',tseapartno3 = '" + root.GetAttribute("tseapartno3") + "',lockdate3 = '" + lockdate3 + "',fdate3 = '" + fdate3 + "',tdate3 = '" + tdate3 + "',vendno3 = '" + root.GetAttribute("vendno3") + "',fstoreno3 = '" + root.GetAttribute("fstoreno3") + "',tstoreno3 = '" + root.GetAttribute("tstoreno3") + "',storetype = '" + root.GetAttribute("storetype") + "'"
							+",fpartno4 = '" + root.GetAttribute("fpartno4") + "',tpartno4 = '" + root.GetAttribute("tpartno4") + "',fseapartno4 = '" + root.GetAttribute("fseapartno4") + "',tseapartno4 = '" + root.GetAttribute("tseapartno4") + "',lockdate4 = '" + lockdate4 + "',fdate4 = '" + fdate4 + "',tdate4 = '" + tdate4 + "',vendno4 = '" + root.GetAttribute("vendno4") + "'"
							+",fpartno5 = '" + root.GetAttribute("fpartno5") + "',tpartno5 = '" + root.GetAttribute("tpartno5") + "',fseapartno5 = '" + root.GetAttribute("fseapartno5") + "',tseapartno5 = '" + root.GetAttribute("tseapartno5") + "',lockdate5 = '" + lockdate5 + "',fdate5 = '" + fdate5 + "',tdate5 = '" + tdate5 + "',vendno5 = '" + root.GetAttribute("vendno5") + "'"
							+",fpartno6 = '" + root.GetAttribute("fpartno6") + "',tpartno6 = '" + root.GetAttribute("tpartno6") + "',fseapartno6 = '" + root.GetAttribute("fseapartno6") + "',tseapartno6 = '" + root.GetAttribute("tseapartno6") + "',lockdate6 = '" + lockdate6 + "',fdate6 = '" + fdate6 + "',tdate6 = '" + tdate6 + "',vendno6 = '" + root.GetAttribute("vendno6") + "'"
							+",fseapartno7 = '" + root.GetAttribute("fseapartno7") + "',tseapartno7 = '" + root.GetAttribute("tseapartno7") + "',lockdate7 = '" + lockdate7 + "',fdate7 = '" + fdate7 + "',tdate7 = '" + tdate7 + "',fctno7 = '" + root.GetAttribute("fctno7") + "',tctno7 = '" + root.GetAttribute("tctno7") + "'"
							+",fseapartno8 = '" + root.GetAttribute("fseapartno8") + "',tseapartno8 = '" + root.GetAttribute("tseapartno8") + "',lockdate8 = '" + lockdate8 + "',fdate8 = '" + fdate8 + "',tdate8 = '" + tdate8 + "',vendno8 = '" + root.GetAttribute("vendno8") + "'"
							+",remark = N'" + root.GetAttribute("remark") + "',lasteditby = '" + root.GetAttribute("lasteditby") + "',lasteditdt=getdate(),times=" + TypeCheck.ToDouble(root.GetAttribute("times")) + ",pagetime=" + TypeCheck.ToDouble(root.GetAttribute("pagetime")) + ",isgreen='" + root.GetAttribute("isgreen") + "',isblue='" + root.GetAttribute("isblue") + "',isyellow='" + root.GetAttribute("isyellow") + "',isred='" + root.GetAttribute("isred") + "',iflock='" + root.GetAttribute("iflock") + "',isoutdata='" + root.GetAttribute("isoutdata") +"',iftranvend='" + root.GetAttribute("iftranvend") + "' where refno='" + root.GetAttribute("refno")+"'";
						command.CommandText=sql;
						command.ExecuteNonQuery();
						break;

					// Removes the header, this module's aimviewuserinfo rows and the
					// asginstanttype rows for the refno; because they share one transaction, a
					// failure in any delete undoes all three.
					case "3":
						command.CommandText="delete asgInstanth where refno='"+root.GetAttribute("refno")+"'";
						command.ExecuteNonQuery();

						command.CommandText="delete aimviewuserinfo where refno='"+root.GetAttribute("refno")+"' and funcno='IM_MANAGE_INSTANT'";
						command.ExecuteNonQuery();

						command.CommandText="delete asginstanttype where refno='"+root.GetAttribute("refno")+"'";
						command.ExecuteNonQuery();
						break;

				}

				// Reached only when every statement succeeded; commit happens before the success
				// string is built.
				SqlHelper.SqlCommit(command);

				return "ok:"+refno;
			}
			catch(Exception e)
			{
				SqlHelper.SqlRollback(command);
				return e.Message;
			}
		}

		public static string GetRpt(string refno,string dbstr)
		{
			SqlCommand command=SqlHelper.GetTranCommand1(dbstr);
			SqlDataAdapter adapter=null;
			try
			{
				command.CommandType=CommandType.StoredProcedure;
				command.CommandText="asgInstantmain_sp";
				command.Parameters.Add("@refno1",SqlDbType.NVarChar,20).Value=refno;
				command.Parameters.Add("@ifrun",SqlDbType.NVarChar,2).Value="yes";
				adapter=new SqlDataAdapter();
				DataSet ds=new DataSet();
				adapter.SelectCommand=command;
				adapter.Fill(ds);
				// Resets the command to text mode with no parameters before it is handed to
				// SqlCommit.
				command.CommandType=CommandType.Text;
				command.Parameters.Clear();
				SqlHelper.SqlCommit(command);
				return ConvertXml.NodesToAttributes2(ds);
			}
			catch(Exception e)
			{
				SqlHelper.SqlRollback(command);
				return e.Message;
			}
		}

		/// <summary>
		/// Reruns asgInstantmain_sp for a header at most once per times minutes, measured from the
		/// newest createdt in asgInstantmaini. With times 30 and the newest createdt at 10:00, a
		/// call at 10:20 returns early because 10:30 is later than now, while a call at 10:31 goes
		/// on.
		/// </summary>
		public static void SetItemRpt(string refno,string tdate,string dbstr)
		{
			SqlDataAdapter adapter=null;
			double dtimes=0;
			DateTime vdate=new DateTime();

			SqlCommand command=SqlHelper.GetTranCommand1(dbstr);
			try
			{

				command.CommandText="select times from asgInstanth where refno=@refno";
				command.CommandType=CommandType.Text;
				command.Parameters.AddWithValue("@refno",refno ?? "");
				adapter=new SqlDataAdapter(command);
				DataSet ds2=new DataSet();
				adapter.Fill(ds2);
				// Rows[0] throws when no header has this refno; the catch then rolls back
				// silently, so a caller of this void method sees nothing.
				dtimes= TypeCheck.ToDouble(ds2.Tables[0].Rows[0]["times"]);

				//看是否已在运行过期时间内
				command.CommandText="select max(createdt) from  asgInstantmaini where refno=@refno";
				Object maxDate=command.ExecuteScalar();
				// Over an empty table max() gives DBNull, whose ToString is empty, so a header
				// with no asgInstantmaini rows always goes on to the rerun.
				if(maxDate!=null && maxDate.ToString().TrimStart().TrimEnd()!="")
				{
					vdate=System.Convert.ToDateTime(maxDate);
					if(vdate.AddMinutes(dtimes)>System.DateTime.Now)
					{
						// Commits the read-only transaction before the early return so the command
						// is still closed out.
						SqlHelper.SqlCommit(command);
						return;
					}
				}


				// The check outside the lock lets most calls return without waiting; it is
				// repeated inside because another caller may have run the procedure while this one
				// waited for the lock.
				lock(islock)
				{
					maxDate=null;
					dtimes= TypeCheck.ToDouble(ds2.Tables[0].Rows[0]["times"]);

					//看是否已在运行过期时间内
					command.CommandText="select max(createdt) from  asgInstantmaini where refno=@refno";
					maxDate=command.ExecuteScalar();
					if(maxDate!=null && maxDate.ToString().TrimStart().TrimEnd()!="")
					{
						vdate=System.Convert.ToDateTime(maxDate);
						if(vdate.AddMinutes(dtimes)>System.DateTime.Now)
						{
							SqlHelper.SqlCommit(command);
							return;
						}
					}

					// Moves all eight tdate slots to the given value, skipping headers whose
					// iflock is 1, before the procedure runs in the same transaction and so sees
					// the new values.
					command.CommandText="update asgInstanth set tdate1=@tdate"
						+" , tdate2=@tdate , tdate3=@tdate , tdate4=@tdate , tdate5=@tdate"
						+" , tdate6=@tdate , tdate7=@tdate, tdate8=@tdate where refno=@refno "
						+" and iflock<>1";
					command.Parameters.AddWithValue("@tdate",tdate ?? "");
					command.ExecuteNonQuery();
					// The stored procedure does not declare @refno or @tdate, so these parameters
					// must be cleared before the command is reused for it.
					command.Parameters.Clear();

					command.CommandType=CommandType.StoredProcedure;
					command.CommandText="asgInstantmain_sp";
					command.Parameters.Add("@refno1",SqlDbType.NVarChar,20).Value=refno;
					// An empty @ifrun, unlike the "yes" sent by GetRpt, is what this path passes
					// to the procedure.
					command.Parameters.Add("@ifrun",SqlDbType.NVarChar,2).Value="";
					command.ExecuteNonQuery();

					command.CommandType=CommandType.Text;
					command.Parameters.Clear();
				}

				SqlHelper.SqlCommit(command);
			}
			catch
			{
				// Every exception is swallowed after rollback; nothing is returned or rethrown.
				SqlHelper.SqlRollback(command);

			}
			
		}

		/// <summary>
		/// Builds a parent set holding at most one row (top 1) and a child set with every user row
		/// plus the joined lname, then nests them with ConvertXml.AddChildNodes; any failure
		/// returns "error".
		/// </summary>
		public static string GetUser(string refno, string DBStr)
		{
			XmlDocument lDom=new XmlDocument();
			string stsql="";
			try
			{
				
				stsql="select top 1 refno from asgInstanthuser where refno=@refno";
				DataSet ds1=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,stsql,new SqlParameter("@refno",refno ?? ""));
				
				stsql="select a.*,b.lname as username from asgInstanthuser a left outer join asyuser b on a.userno=b.userno "
					+" where refno=@refno";
				DataSet ds=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,stsql,new SqlParameter("@refno",refno ?? ""));

				lDom=ConvertXml.AddChildNodes(ds1,ds);
				
				ds1.Dispose();
				ds.Dispose();
				
				return (lDom.InnerXml);

			}
			catch
			{
				return "error";
			}
		}

		/// <summary>
		/// Replaces the whole user list for a refno: all existing rows are deleted, then each
		/// nested row is inserted again, so editmode "3" amounts to clearing the list. Apostrophe
		/// doubling runs before the try, so malformed XML throws to the caller instead of returning
		/// "10".
		/// </summary>
		public static string SaveUser(XmlDocument lDom,string DBStr)
		{
			
			XmlElement root;
			XmlNodeList childnodes;
			int i;
			string refno="";


			StringBuilder FLDOM = new StringBuilder(lDom.InnerXml);
			FLDOM=FLDOM.Replace("\'","\'\'");
			lDom.LoadXml(FLDOM.ToString());

			SqlCommand command=SqlHelper.GetTranCommand1(DBStr);
			try
			{
				command.CommandType=CommandType.Text;			
				XmlNamespaceManager nsmgr = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);

				// "//z:row" returns the first z:row in document order, which is the outer header
				// row; the nested user rows are selected separately below.
				root = (XmlElement)lDom.SelectSingleNode("//z:row",nsmgr);
				refno=root.GetAttribute("refno");
				
				command.CommandText="delete asgInstanthuser where refno='"+refno+"'";
				command.ExecuteNonQuery();

				childnodes=lDom.SelectNodes("//z:row/z:row",nsmgr);  
				if(root.GetAttribute("editmode")!="3")
				{
					for (i=0;i<childnodes.Count;i++)
					{
						root=(XmlElement)childnodes[i];
						command.CommandText="insert asgInstanthuser(refno,sortno,userno,display,lasteditby)"
							+"values( '"+refno+"',N'"+root.GetAttribute("sortno")+"',N'"+root.GetAttribute("userno")+"',@display,N'"+root.GetAttribute("lasteditby")+"')";
						command.Parameters.AddWithValue("@display",TypeCheck.ToDouble(root.GetAttribute("display")));
						command.ExecuteNonQuery();
						command.Parameters.Clear();
					}
				}

				SqlHelper.SqlCommit(command);
				return "ok:"+refno;
			}
			catch(Exception e)
			{
				SqlHelper.SqlRollback(command);
				string err=e.Message;
				// Every failure returns "10", and the exception message is not passed on.
				return "10";
			}
		}



		/// <summary>
		/// Returns "one" when the user may see this refno and "none" when not; a null userno throws
		/// at Trim and yields "error". Uses a non-transactional command that is always released in
		/// the finally block.
		/// </summary>
		public static string CheckUser(string refno,string userno,string DBStr)
		{
			SqlCommand command=SqlHelper.GetCommand1(DBStr);
		
			try
			{
				// "supervisor", after trimming and ignoring case, skips the table lookup and is
				// always allowed.
				if(userno.Trim().ToLower()=="supervisor")
				{
					return "one";
				}

				command.CommandText="select * from asgInstanthuser where refno=@refno and userno=@userno and display=1";
				command.Parameters.AddWithValue("@refno",refno ?? "");
				command.Parameters.AddWithValue("@userno",userno);
				// ExecuteScalar returns null only when no row matches; any matching row with
				// display=1, even one whose first column is DBNull, counts as "one".
				if(command.ExecuteScalar()==null)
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
				SqlHelper.EndCommand(command);
			}
		}





		/// <summary>
		/// DES-encrypts UTF-8 text and returns Base64, using the VAsgInstant.DesKey app setting as
		/// key and a fixed IV that must match DesDecrypt byte for byte. A missing setting, or a key
		/// that does not come to exactly 8 UTF-8 bytes after PadLeft(8), throws, and the message is
		/// returned in place of ciphertext.
		/// </summary>
		public static string DesEncrypt(string strText)
		{
			string encryptKey=ConfigurationManager.AppSettings["VAsgInstant.DesKey"];
			byte[] Iv = {0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF};

			try
			{
				// PadLeft(8) adds leading spaces to keys shorter than 8 characters, so "abc"
				// becomes five spaces then "abc"; it never shortens longer keys.
				byte[] Key = System.Text.Encoding.UTF8.GetBytes(encryptKey.PadLeft(8));
				System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
				byte[] InputByteArray = System.Text.Encoding.UTF8.GetBytes(strText);
               
				System.IO.MemoryStream ms = new System.IO.MemoryStream();
				System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, des.CreateEncryptor(Key, Iv), System.Security.Cryptography.CryptoStreamMode.Write);
				cs.Write(InputByteArray, 0, InputByteArray.Length);
				cs.FlushFinalBlock();
                
				return System.Convert.ToBase64String(ms.ToArray());

			}
			catch(Exception e)
			{
				return e.Message;
			}		
              
		}


		/// <summary>
		/// Reverses DesEncrypt with the same key setting and IV; input that is not Base64 or was
		/// made with another key throws, and the exception message is returned as if it were the
		/// plain text.
		/// </summary>
		public static string DesDecrypt(string strText)
		{
			try
			{
				string decryptKey=ConfigurationManager.AppSettings["VAsgInstant.DesKey"];	
				byte[] Iv = {0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF};
           
				byte[] inputByteArray = new Byte[strText.Length];
				byte[] Key = System.Text.Encoding.UTF8.GetBytes(decryptKey.PadLeft(8));
				System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();

				inputByteArray = System.Convert.FromBase64String(strText);
				System.IO.MemoryStream ms = new System.IO.MemoryStream();
				System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, des.CreateDecryptor(Key, Iv), System.Security.Cryptography.CryptoStreamMode.Write);
				cs.Write(inputByteArray, 0, inputByteArray.Length);
				cs.FlushFinalBlock();
				return System.Text.Encoding.UTF8.GetString(ms.ToArray());

			}
			catch(Exception e)
			{
				return e.Message;
			}		
              
		}






		/// <summary>
		/// With a blank cushno it lists asgInstantmaini rows whose Instant is not '7', with orefno
		/// copying refno; otherwise it nests one asgInstantCushh header, with the doer's lname or
		/// '', over its asgInstantCushi items ordered by sortno. A null cushno throws at Trim and
		/// the message is returned.
		/// </summary>
		public static string GetitemXML(string cushno,string strCON,string dbstr)
		{
			string xmlstr="";
			DataSet ds=new DataSet();
			DataSet ds1=new DataSet();
			try
			{
				if (cushno.Trim()=="")
				{
					// strCON is appended verbatim between the fixed condition and ORDER BY, so it
					// must be empty or begin with a connector such as " and ".
					string expr = "select *,orefno=a.refno from asgInstantmaini a where Instant<>'7' "+strCON+" order by a.seapartno,a.instant";
					ds= SqlHelper.ExecuteDataset(dbstr,CommandType.Text,expr);
					xmlstr=ConvertXml.NodesToAttributes2(ds);
				}
				else
				{
					ds=SqlHelper.ExecuteDataset(dbstr,CommandType.Text,"select a.*,lname=isnull(b.lname,'') from asgInstantCushh a left outer join asyuser b on a.doby=b.userno where a.cushno=@cushno",new SqlParameter("@cushno",cushno));
					ds1=SqlHelper.ExecuteDataset(dbstr,CommandType.Text,"select * from asgInstantCushi where cushno=@cushno order by sortno",new SqlParameter("@cushno",cushno));

					xmlstr=ConvertXml.AddChildNodes2(ds,ds1);
				}
				return xmlstr;
			}
			catch(Exception e)
			{
				return e.Message;
			}
		}


		/// <summary>
		/// Saves one asgInstantCushh header and its nested items in one transaction, then sets up
		/// its routing. The order matters: the number is obtained first, then the header is
		/// written, then each item by its own editmode, and last the asyalert or dook step.
		/// Apostrophe doubling runs before the try, so malformed XML throws to the caller.
		/// </summary>
		public static string SaveItemXML(XmlDocument xmldoc,string dbstr)
		{
			XmlElement root,child;
			XmlNodeList childnodes;
			string sql="",lusno="",seqno="";
			bool ifsave;

			DateTime ddt=new DateTime();

			xmldoc.LoadXml(xmldoc.InnerXml.Replace("\'","\'\'"));
			renrato.Components.SY.VasySeqNo callsq =new renrato.Components.SY.VasySeqNo();
		    // The sequence generator is given the same connection string, and NextSeqno below uses
		    // this method's transactional command.
		    callsq.setDBStr=dbstr;
			SqlCommand command=SqlHelper.GetTranCommand1(dbstr);
			try
			{				
				XmlNamespaceManager nsmgr=ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);

				root=(XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row",nsmgr);
				lusno=root.GetAttribute("lasteditby");
	
				AsyAlert callalert=new AsyAlert();
				callalert.setDBStr=dbstr;

				child=root;
				if(root.GetAttribute("cushno").Trim().Length==0)
				{
					// A dodt that TypeCheck.IsDate rejects, including an empty one, falls back to
					// today's date for numbering.
					if(!TypeCheck.IsDate(root.GetAttribute("dodt")))
					{
						ddt=DateTime.Today;
					}
					else
					{
						ddt=Convert.ToDateTime(root.GetAttribute("dodt"));
					}
					// A new number is drawn only when cushno is blank; an existing cushno is
					// reused as the key for every later statement.
					seqno=callsq.NextSeqno("CUSHION",ddt,command);
				}
				else
				{
					seqno=root.GetAttribute("cushno");
				}
				switch (root.GetAttribute("editmode"))
				{
					case "1":
					
						command.CommandText="insert asgInstantCushh(cushno,dodt,doby,remark,createby,lasteditby) "
						+ "values(N'"+seqno+"',N'"+root.GetAttribute("dodt")+"',N'"+root.GetAttribute("doby")
						+ "',N'"+root.GetAttribute("remark")+ "',N'"+root.GetAttribute("createby")+ "',N'"+root.GetAttribute("lasteditby")+ "')";
						command.ExecuteNonQuery();
						break;
					case "2":
						command.CommandText="update asgInstantCushh set dodt=N'"+root.GetAttribute("dodt")
						+ "',doby=N'"+root.GetAttribute("doby")+"',remark=N'"+root.GetAttribute("remark")
						+ "',lasteditby=N'"+root.GetAttribute("lasteditby")+"',lasteditdt=getdate() where cushno='"+seqno+"'";
						command.ExecuteNonQuery();
						break;
					// Deleting the header also removes its items and asgInstantCushhist rows; the
					// routing switch below has no case "3", so no asyalert row is touched.
					case "3":
						command.CommandText="delete asgInstantCushh where cushno='"+seqno+"'";
						command.ExecuteNonQuery();
						command.CommandText="delete asgInstantCushi where cushno='"+seqno+"'";
						command.ExecuteNonQuery();
						command.CommandText="delete asgInstantCushhist where cushno='"+seqno+"'";
						command.ExecuteNonQuery();
						break;
				}
				
  				// Each nested row carries its own editmode, separate from the header's, so items
  				// can be added, changed or removed in the same save.
  				childnodes=xmldoc.SelectNodes("//z:row/z:row",nsmgr);
				for (int i=0;i<childnodes.Count;i++)
				{
					child=(XmlElement)childnodes[i];
					switch (child.GetAttribute("editmode"))
					{
						case "1":
							// oseqno is the item's seqno after TypeCheck.ChkSeqno and lockdate is
							// the first 10 characters of its dodt. Convert.ToBoolean accepts only
							// "True" or "False", ignoring case, giving 1 or 0; any other iflock
							// value, even an empty one, throws and rolls back the whole save.
							sql="insert asgInstantCushi (cushno,seapartno,seapartdesc,sortno,orefno,oseqno,lockdate,weight3,vendno,vendname,unitdesc,curdesc,remark,Instant,createby,lasteditby,iflock) values ('"
								+ seqno+"','"+child.GetAttribute("seapartno")+"',N'"+child.GetAttribute("seapartdesc")+"',@sortno"
								+ ",'"+child.GetAttribute("orefno")+"','"+TypeCheck.ChkSeqno(child.GetAttribute("seqno"))+"','"+TypeCheck.SubString(child.GetAttribute("dodt"),0,10)
								+ "',"+TypeCheck.ToDouble(child.GetAttribute("weight3"))+",'"+child.GetAttribute("vendno")+"'"+",N'"+child.GetAttribute("vendname")+"'"+",N'"+child.GetAttribute("unitdesc")+"'"+",N'"+child.GetAttribute("curdesc")+"'"+",N'"+child.GetAttribute("remark")
								+ "','"+child.GetAttribute("Instant")+"','"+child.GetAttribute("createby")+"','"+child.GetAttribute("lasteditby")+"',"+Convert.ToInt16(Convert.ToBoolean(child.GetAttribute("iflock")))+")";

							command.CommandText=sql;
							command.Parameters.AddWithValue("@sortno",TypeCheck.ToDouble(child.GetAttribute("sortno")));
							command.ExecuteNonQuery();
							command.Parameters.Clear();
							break;
						case "2":
							// Items are updated and deleted by seqno alone, without checking
							// cushno.
							sql="update asgInstantCushi set weight3="+TypeCheck.ToDouble(child.GetAttribute("weight3"))+",remark=N'"+child.GetAttribute("remark")+"',lasteditby=N'"+child.GetAttribute("lasteditby")+"',iflock="+Convert.ToInt16(Convert.ToBoolean(child.GetAttribute("iflock")))+",lasteditdt=getdate() where seqno='"+child.GetAttribute("seqno")+"'";
							command.CommandText=sql;
							command.ExecuteNonQuery();
							break;
						case "3":
							command.CommandText="delete asgInstantCushi where seqno='"+child.GetAttribute("seqno")+"'";
							command.ExecuteNonQuery();

							break;
					}
			
				}
	
					// When DataTools.IsNoByFlow returns true the header is marked dook=1 at once;
					// otherwise any earlier asyalert rows for this function and cushno are removed
					// and one new row is added with the dotype from GetNextFlow.
					switch (root.GetAttribute("editmode"))
					{
						case "1":
						
							ifsave=!DataTools.IsNoByFlow(VAsgInstant.Funcno,dbstr,"cushno='"+seqno+"'","asgInstantCushh",command);
							if(!ifsave)
							{
								command.CommandText="update asgInstantCushh set dook=1 where cushno='"+seqno+"'";
								command.ExecuteNonQuery();
							}
							else
							{
								//先删掉以前的联签
								command.CommandText="delete asyalert where funcno='IM_MANAGE_INSTANT' and refno='"+seqno+"'";
								// Deleting first leaves a single pending asyalert row per cushno
								// however many times it is saved.
								command.ExecuteNonQuery();
								//设定给自已联签
								command.CommandText="insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)"
									+ "values(N'"+seqno+"',N'IM_MANAGE_INSTANT','cushno',N'"+callalert.GetNextFlow(command,VAsgInstant.Funcno,"m")+"',N'"+lusno+"',N'"+lusno+"',N'"+ERPConfig.GetString("addno")+"')";
								command.ExecuteNonQuery();
							}
							break;
						case "2":
							ifsave=!DataTools.IsNoByFlow(VAsgInstant.Funcno,dbstr,"cushno='"+seqno+"'","asgInstantCushh",command);
							if(!ifsave)
							{
								// Two statements sent in one batch: the pending alert is cleared
								// and the header marked done together.
								command.CommandText="delete asyalert where funcno='IM_MANAGE_INSTANT' and refno='"+seqno+"';update asgInstantCushh set dook=1 where cushno='"+seqno+"'";
								command.ExecuteNonQuery();
							}
							else
							{
								//先删掉以前的联签
								command.CommandText="delete asyalert where funcno='IM_MANAGE_INSTANT' and refno='"+seqno+"'";
								command.ExecuteNonQuery();
								//设定给自已联签
								command.CommandText="insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)"
									+ "values(N'"+seqno+"',N'IM_MANAGE_INSTANT','cushno',N'"+callalert.GetNextFlow(command,VAsgInstant.Funcno,"m")+"',N'"+root.GetAttribute("lasteditby")+"',N'"+root.GetAttribute("createby")+"',N'"+root.GetAttribute("lasteditby")+ERPConfig.GetString("modifyno")+"')";
								command.ExecuteNonQuery();
							}

							break;

					}
					
						
				// Commit comes only after the header, items and routing all succeeded, so the new
				// number is returned only with its data saved.
				SqlHelper.SqlCommit(command);
				return "ok:"+seqno;
			}
			catch(Exception e)
			{
				SqlHelper.SqlRollback(command);
				return e.Message;
			}
		}
		
		

		/// <summary>
		/// For each asgInstantCushi row of this cushno with iflock not 0, copies weight3 and iflock
		/// onto the asgInstantmaini row whose seqno equals its oseqno. It also stamps user and time
		/// and writes the cushno into remark. Unlocked items are left alone, and "ok" is returned
		/// even when no row matched.
		/// </summary>
		public static string Setcushno(string cushno, string userNo,string dbstr)
		{
			SqlCommand command=SqlHelper.GetTranCommand1(dbstr);
			try
			{
				command.CommandText="UPDATE asgInstantmaini SET asgInstantmaini.weight3=b.weight3,asgInstantmaini.iflock=b.iflock,asgInstantmaini.lasteditby=@userno,asgInstantmaini.lasteditdt=getdate(),asgInstantmaini.remark=@cushno FROM asgInstantCushi b WHERE asgInstantmaini.seqno=b.oseqno and b.iflock<>0 and b.cushno=@cushno";
				command.Parameters.AddWithValue("@userno",userNo ?? "");
				command.Parameters.AddWithValue("@cushno",cushno ?? "");
				command.ExecuteNonQuery();

				SqlHelper.SqlCommit(command);

				return "ok";
			}
			catch(Exception e)
			{
				SqlHelper.SqlRollback(command);
				return e.Message;
			}
		}

	}

}
