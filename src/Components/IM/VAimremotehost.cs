/*
 * Static helpers for remote host records kept in a header table and a detail table keyed by
 * hostno. They load a host and its ordered details as XML, save XML edits in one transaction,
 * fetch data from a host's web service, and test write access to a network share. Each method
 * catches its own exceptions and returns the exception message as its result. Callers must
 * therefore tell success strings ("ok", "ok:hostno", XML) apart from error text.
 */
using System;
using System.Xml;
using System.Web;
using System.Web.Services;
using System.Text;
namespace renrato.Components.IM
{	
	public class VAimremotehost
	{
		/// <summary>
		/// Nothing to set up, since every member is static.
		/// </summary>
		public VAimremotehost()
		{
			
		}

		/// <summary>
		/// Reads the header row and then its detail rows, sorted by sortno, as two separate
		/// datasets, and lets AddChildNodes2 combine them in that order into one XML string.
		/// </summary>
		public static string Getitem(string hostno,string dbstr)
		{
			try
			{
				// A null hostno is sent as an empty string, so the parameter always has a value.
				System.Data.DataSet ds = com.midarex.elvavan.DataAccessLayer.SqlHelper.ExecuteDataset(dbstr,System.Data.CommandType.Text,"select * from aimremotehosth where hostno=@hostno",new System.Data.SqlClient.SqlParameter[] { new System.Data.SqlClient.SqlParameter("@hostno", hostno ?? string.Empty) });
				System.Data.DataSet ds1 = com.midarex.elvavan.DataAccessLayer.SqlHelper.ExecuteDataset(dbstr,System.Data.CommandType.Text,"select * from aimremotehosti where hostno=@hostno order by sortno",new System.Data.SqlClient.SqlParameter[] { new System.Data.SqlClient.SqlParameter("@hostno", hostno ?? string.Empty) });
				return renrato.Components.common.ConvertXml.AddChildNodes2(ds,ds1);
			}
			catch(Exception exp)
			{
				return exp.Message;
			}
		}

		public static string Recitem(string hostip)
		{
			string ls_wsdl = string.Empty;

			try
			{
				if(hostip != null)
				{
					ls_wsdl = hostip.Trim();
				}
				
				if(ls_wsdl.StartsWith("/"))
				{
					ls_wsdl = ls_wsdl.Substring(1);
				}

				if(!ls_wsdl.ToLower().StartsWith("http://") && !ls_wsdl.ToLower().StartsWith("https://"))
				{
					ls_wsdl = "http://" + ls_wsdl;
				}

				// A trailing slash is kept and only the path is added, so the URL never gets a
				// doubled slash.
				if(ls_wsdl.EndsWith("/"))
				{
					ls_wsdl += "services/TPSService?wsdl";
				}
				else
				{
					ls_wsdl += "/services/TPSService?wsdl";
				}

				renrato.Components.IM.GetoutdataXml oGetoutdataXml = new GetoutdataXml();
				oGetoutdataXml.Url = ls_wsdl;
				// Timeout is set to 10000 before the call.
				oGetoutdataXml.Timeout = 10000;
				
				return oGetoutdataXml.queryDBList();
			}
			catch(Exception exp)
			{
				return exp.Message;
			}
		}

		/// <summary>
		/// The first z:row is the header, and its hostno keys every statement. All statements run
		/// on one transactional command that is committed at the end or rolled back on any
		/// exception. The result is "20" when hostno is missing and "ok:hostno" on success.
		/// </summary>
		public static string SaveItem(System.Xml.XmlDocument xmldoc, string dbstr)
		{           
			System.Xml.XmlElement oElement;
			string editmode;
			string ls_hostno,ls_result;
			string sqlstr="";
			bool lb_deleted = false;

            // The command is created before the try block so the catch can roll it back.
            System.Data.SqlClient.SqlCommand cmd1 = com.midarex.elvavan.DataAccessLayer.SqlHelper.GetTranCommand1(dbstr);
			try
			{
				System.Xml.XmlNamespaceManager oNamespaceManager = renrato.Components.common.ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);

				//保存aimhost
				oElement = (System.Xml.XmlElement)xmldoc.SelectSingleNode("//z:row",oNamespaceManager);
				// If no z:row exists, oElement is null and this throws, which leads to a rollback
				// and the exception message being returned.
				ls_hostno = oElement.GetAttribute("hostno");

				ls_result = "10";
				if (ls_hostno == "" || ls_hostno == null)
				{ 
					ls_result = "20";

					com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlRollback(cmd1);

					return ls_result;
				}

                // GetAttribute returns an empty string for a missing attribute. A missing or
                // unlisted editmode therefore matches no case, and the header is left unchanged.
                if ((editmode = oElement.GetAttribute("editmode")) != null)
				{
					
					switch(editmode)
					{
						case "1": 
							sqlstr =  @"insert aimremotehosth(hostno,hostdesc,hostip,remark,createby,lasteditby,loginuserno,loginpw) " + 
							" values(@hostno,@hostdesc,@hostip,@remark,@createby,@lasteditby,@loginuserno,@loginpw)";

							// The command is reused for each statement, so old parameters are
							// cleared before new ones are added.
							cmd1.Parameters.Clear();
							cmd1.Parameters.AddWithValue("@hostno", ls_hostno);
							cmd1.Parameters.AddWithValue("@hostdesc", oElement.GetAttribute("hostdesc"));
							cmd1.Parameters.AddWithValue("@hostip", oElement.GetAttribute("hostip"));
							cmd1.Parameters.AddWithValue("@remark", oElement.GetAttribute("remark"));
							cmd1.Parameters.AddWithValue("@createby", oElement.GetAttribute("createby"));
							cmd1.Parameters.AddWithValue("@lasteditby", oElement.GetAttribute("lasteditby"));
							cmd1.Parameters.AddWithValue("@loginuserno", oElement.GetAttribute("loginuserno"));
							cmd1.Parameters.AddWithValue("@loginpw", oElement.GetAttribute("loginpw"));

							cmd1.CommandText = sqlstr;
							cmd1.ExecuteNonQuery();
							break;
						case "2":
							// lasteditdt is set by the server's getdate() rather than taken from
							// the XML.
							sqlstr = @"update aimremotehosth set " +
								"hostdesc=@hostdesc," +
								"hostip=@hostip," +
								"remark=@remark," +
								"lasteditby=@lasteditby," +
								"loginuserno=@loginuserno," +
								"loginpw=@loginpw," +
								"lasteditdt=getdate()" +
								" where hostno=@hostno";

							cmd1.Parameters.Clear();
							cmd1.Parameters.AddWithValue("@hostdesc", oElement.GetAttribute("hostdesc"));
							cmd1.Parameters.AddWithValue("@hostip", oElement.GetAttribute("hostip"));
							cmd1.Parameters.AddWithValue("@remark", oElement.GetAttribute("remark"));
							cmd1.Parameters.AddWithValue("@lasteditby", oElement.GetAttribute("lasteditby"));
							cmd1.Parameters.AddWithValue("@loginuserno", oElement.GetAttribute("loginuserno"));
							cmd1.Parameters.AddWithValue("@loginpw", oElement.GetAttribute("loginpw"));
							cmd1.Parameters.AddWithValue("@hostno", ls_hostno);

							cmd1.CommandText = sqlstr ;
							cmd1.ExecuteNonQuery();
							break;
						case "3":
							cmd1.Parameters.Clear();
							cmd1.Parameters.AddWithValue("@hostno", ls_hostno);

							cmd1.CommandText = "delete aimremotehosth where hostno=@hostno";
							cmd1.ExecuteNonQuery();
                            
							// Reuses the @hostno parameter still bound from the header delete, so
							// the details go with their header in the same transaction.
							cmd1.CommandText = "delete aimremotehosti where hostno=@hostno";
							cmd1.ExecuteNonQuery();

							// Marks the host as deleted so the detail loop is skipped.
							lb_deleted = true;
							break;
					}
				}


				if(!lb_deleted)
				{
					//保存aimhosti
					System.Xml.XmlNodeList list_hosti = xmldoc.SelectNodes("//z:row/z:row",oNamespaceManager);
				
					for (int i=0; i<list_hosti.Count;i++)
					{
						oElement = (System.Xml.XmlElement)list_hosti[i];

						if((editmode = oElement.GetAttribute("editmode")) != null)
						{
							switch(editmode)
							{
								// New detail rows take the header's hostno, not any hostno
								// attribute of their own.
								case "1": 
									sqlstr = "insert aimremotehosti(hostno,sortno,compno,compdesc,hostid,dbno,dbdesc,createby,lasteditby) " +
										" values(@hostno,@sortno,@compno,@compdesc,@hostid,@dbno,@dbdesc,@createby,@lasteditby)";

									cmd1.Parameters.Clear();
									cmd1.Parameters.AddWithValue("@hostno", ls_hostno);
									cmd1.Parameters.AddWithValue("@sortno", oElement.GetAttribute("sortno"));
									cmd1.Parameters.AddWithValue("@compno", oElement.GetAttribute("compno"));
									cmd1.Parameters.AddWithValue("@compdesc", oElement.GetAttribute("compdesc"));
									cmd1.Parameters.AddWithValue("@hostid", oElement.GetAttribute("hostid"));
									cmd1.Parameters.AddWithValue("@dbno", oElement.GetAttribute("dbno"));
									cmd1.Parameters.AddWithValue("@dbdesc", oElement.GetAttribute("dbdesc"));
									cmd1.Parameters.AddWithValue("@createby", oElement.GetAttribute("createby"));
									cmd1.Parameters.AddWithValue("@lasteditby", oElement.GetAttribute("lasteditby"));

									cmd1.CommandText = sqlstr ;
									cmd1.ExecuteNonQuery();
									break;
								case "3":
									// A detail row is deleted by its seqno, and only when a seqno
									// is given; rows without one are ignored.
									if(oElement.GetAttribute("seqno") != "" && oElement.GetAttribute("seqno") != null)
									{
										cmd1.Parameters.Clear();
										cmd1.Parameters.AddWithValue("@seqno", oElement.GetAttribute("seqno"));

										cmd1.CommandText = "delete aimremotehosti where seqno=@seqno";
										cmd1.ExecuteNonQuery();
									}
									break;
							}
						}
					}
				}
				
				//提交事务
				com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlCommit(cmd1);

				ls_result = "ok" + ":" + ls_hostno;

                return ls_result;
			}
			catch(Exception exp)
			{
				//报错回滚交易
				com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlRollback(cmd1);

				return exp.Message;
			}	
		}

		/// <summary>
		/// Tests write access to the share \\servername\directoryname by creating and then deleting
		/// a test file. "ok" means both steps worked.
		/// </summary>
		public static string CheckDir(string servername,string directoryname)
		{
			string ls_dir = string.Empty;

			try
			{
				ls_dir = @"\\" + servername + @"\" + directoryname;

				// The current tick count in the name keeps the test file from clashing with an
				// existing one.
				string str = "test" + System.DateTime.Now.Ticks + ".txt";

				string fullPath = System.IO.Path.Combine(ls_dir, str);


				System.IO.StreamWriter sw = new System.IO.StreamWriter(fullPath, false, System.Text.Encoding.Unicode);
				sw.WriteLine("test!!!");
				sw.Flush();
				sw.Close();

				System.IO.File.Delete(fullPath);

				return "ok";
			}
			catch(Exception exp)
			{
				return exp.Message;
			}
		}
	}
}
