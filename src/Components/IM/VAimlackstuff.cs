/*
 * Keeps the settings of a material-shortage report in apdpdlackstuffh and its generated rows in
 * apdpdlackstuffi, and returns both as rowset XML strings. Getitem reads one header, and SaveItem
 * inserts, updates or deletes one in a single transaction. GetRpt rebuilds the rows under a
 * process-wide lock once they are older than the header's times minutes, either through
 * aimpdlackstuff_sp or from a data document's workbooks, and then returns them sorted. Failures
 * inside the work come back as message text.
 */
using System;
using System.Data;
using System.Xml;
using System.IO;
using System.Data.SqlClient;

using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;


namespace renrato.Components.IM
{
	/// <summary>Production material shortage (缺料): the materials production orders still wait for.</summary>
	public class VAimlackstuff
	{
		/// <summary>
		/// A delete removes only the aimviewuserinfo rows of this refno that carry this function
		/// number.
		/// </summary>
		protected const string Funcno = "IM_MANAGE_LACKSTUFF";

		public VAimlackstuff()
		{
		}

		/// <summary>
		/// A null refno is queried as an empty string. Any failure returns the bare exception
		/// message, with no error: prefix, in place of the XML.
		/// </summary>
		public static string Getitem(string refno, string dbstr)
		{
			try
			{
				DataSet pDs = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, "select * from apdpdlackstuffh where refno=@refno", new SqlParameter("@refno", refno ?? ""));
				return ConvertXml.NodesToAttributes2(pDs);
			}
			catch (Exception er)
			{
				return er.Message;
			}
		}

		/// <summary>
		/// Reads the first z:row under xml/rs:data. Editmode 1 inserts, 2 updates, and 3 deletes
		/// the header together with its rows and viewers. Any other editmode runs no statement but
		/// still commits and returns ok:refno. If the row is absent, el is null, so GetAttribute
		/// throws and the message is returned after a rollback.
		/// </summary>
		public static string SaveItem(XmlDocument xmldoc, string dbstr)
		{
			string retstr = "";
			string refno = "";
			// Opened before the try, so a failure to connect or to begin the transaction reaches
			// the caller as an exception.
			SqlCommand thecmd = SqlHelper.GetTranCommand1(dbstr);
			try
			{
				xmldoc.XmlResolver = null;
				XmlNamespaceManager myNsmang = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
				XmlElement el = (XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row", myNsmang);
				refno = el.GetAttribute("refno");
				thecmd.Parameters.AddWithValue("@refno", refno);
				switch (el.GetAttribute("editmode"))
				{
					case "1":
					case "2":
						if (el.GetAttribute("editmode") == "1")
							thecmd.CommandText = "insert into apdpdlackstuffh(refno,fromdate,todate,frompartno,topartno,remark,createby,lasteditby,times,pagetime,days,sortby,isoutdata,hostno,docno) "
								+ "values(@refno,@fromdate,@todate,@frompartno,@topartno,@remark,@createby,@lasteditby,@times,@pagetime,@days,@sortby,@isoutdata,@hostno,@docno)";
						else
							thecmd.CommandText = "update apdpdlackstuffh set fromdate=@fromdate,todate=@todate,frompartno=@frompartno,topartno=@topartno,remark=@remark,lasteditby=@lasteditby,"
								+ "times=@times,pagetime=@pagetime,days=@days,sortby=@sortby,isoutdata=@isoutdata,hostno=@hostno,docno=@docno,lasteditdt=getdate() where refno=@refno";
						// The update binds createby but does not set it, so an existing header
						// keeps its creator.
						foreach (string name in new string[] { "frompartno", "topartno", "remark", "createby", "lasteditby", "sortby", "isoutdata", "hostno", "docno" })
							thecmd.Parameters.AddWithValue("@" + name, el.GetAttribute(name));
						// Only the first ten characters of a date are kept: a value in
						// yyyy-MM-ddTHH:mm:ss form is stored as its yyyy-MM-dd part, and shorter
						// text passes unchanged.
						foreach (string name in new string[] { "fromdate", "todate" })
							thecmd.Parameters.AddWithValue("@" + name, el.GetAttribute(name).Length > 10 ? el.GetAttribute(name).Substring(0, 10) : el.GetAttribute(name));
						foreach (string name in new string[] { "times", "pagetime", "days" })
							thecmd.Parameters.AddWithValue("@" + name, TypeCheck.ToDouble(el.GetAttribute(name)));
						thecmd.ExecuteNonQuery();

						//故意将数据拉取的创建时间改成过去时间，确保数据的重新拉取
						thecmd.CommandText = "update apdpdlackstuffi set createdt='1900-01-01' where refno=@refno";
						// GetRpt rebuilds once max(createdt) plus times minutes is not after now.
						// Backdating every row therefore forces a rebuild under the new settings
						// on the next read, however large times is.
						thecmd.ExecuteNonQuery();
						break;
					case "3":
						thecmd.CommandText = "delete apdpdlackstuffh where refno=@refno";
						thecmd.ExecuteNonQuery();
						thecmd.CommandText = "delete apdpdlackstuffi where refno=@refno";
						thecmd.ExecuteNonQuery();
						thecmd.CommandText = "delete aimviewuserinfo where refno=@refno and funcno='" + Funcno + "'";
						thecmd.ExecuteNonQuery();
						break;
				}

				SqlHelper.SqlCommit(thecmd);
				retstr = "ok:" + refno;
			}
			catch (Exception er)
			{
				// SqlRollback swallows its own errors, so the original exception's message is the
				// one returned.
				SqlHelper.SqlRollback(thecmd);
				retstr = er.Message;
			}
			return retstr;
		}

		/// <summary>
		/// Shared by every GetRpt call in this process. It stops one call's age check and
		/// delete-and-refill of apdpdlackstuffi from interleaving with another call's.
		/// </summary>
		static private Object islock = new Object();

		/// <summary>
		/// The shortage rows of the configuration in the sortby order (1 due date, 2 material, 3 order, 4 vendor), regenerated
		/// for the given date and part ranges when older than `times` minutes: by aimpdlackstuff_sp, or from the workbook
		/// of the data document when isoutdata.
		/// </summary>
		public static string GetRpt(string refno, string fromdate, string todate, string frompartno, string topartno, string sortby, string dbstr)
		{
			// One transaction covers the header read, any rebuild and the final select. Every exit
			// commits or rolls back, which also closes the connection.
			SqlDataAdapter thead = null;
			string str = "";
			object recdt = null;
			SqlCommand thecmd = SqlHelper.GetTranCommand1(dbstr);
			try
			{
				thecmd.Parameters.AddWithValue("@refno", refno ?? "");
				thecmd.CommandText = "select hostno,docno,times,isoutdata from apdpdlackstuffh where refno=@refno";
				thead = new SqlDataAdapter(thecmd);
				DataSet headDs = new DataSet();
				thead.Fill(headDs);
				// A refno without a header makes Rows[0] throw, and the catch turns that into
				// error: text.
				double times = TypeCheck.ToDouble(headDs.Tables[0].Rows[0]["times"]);

				lock (islock)
				{
					thecmd.CommandText = "select max(createdt) from apdpdlackstuffi where refno=@refno";
					recdt = thecmd.ExecuteScalar();
					// Rebuilds when there are no rows (max gives DBNull) or when they are at least
					// times minutes old. With times 30, rows made at 10:00 are served as they are
					// at 10:29 and rebuilt from 10:30; times 0 rebuilds on every call.
					if (recdt == null || recdt == DBNull.Value || Convert.ToDateTime(recdt).AddMinutes(times) <= DateTime.Now)
					{
						// The stored procedure is given only @refno, so the requested date and
						// part ranges are written to the header first.
						thecmd.CommandText = "update apdpdlackstuffh set fromdate=@fromdate,todate=@todate,frompartno=@frompartno,topartno=@topartno where refno=@refno";
						thecmd.Parameters.AddWithValue("@fromdate", fromdate ?? "");
						thecmd.Parameters.AddWithValue("@todate", todate ?? "");
						thecmd.Parameters.AddWithValue("@frompartno", frompartno ?? "");
						thecmd.Parameters.AddWithValue("@topartno", topartno ?? "");
						thecmd.ExecuteNonQuery();
						thecmd.Parameters.Clear();

						if (headDs.Tables[0].Rows[0]["isoutdata"] == DBNull.Value || !Convert.ToBoolean(headDs.Tables[0].Rows[0]["isoutdata"]))
						{
							thecmd.CommandType = CommandType.StoredProcedure;
							thecmd.CommandText = "aimpdlackstuff_sp";
							thecmd.Parameters.Add("@refno", SqlDbType.VarChar, 20).Value = refno;
							thecmd.ExecuteNonQuery();
							thecmd.CommandType = CommandType.Text;
						}
						else
						{
							//以下是读 EXCEL的数据
							if (headDs.Tables[0].Rows[0]["hostno"].ToString() == "")
							{
								// This rollback also undoes the header update above. The error
								// text is returned in place of the report.
								SqlHelper.SqlRollback(thecmd);
								return "error:請先選擇共享目錄!";
							}
							if (headDs.Tables[0].Rows[0]["docno"].ToString() == "")
							{
								SqlHelper.SqlRollback(thecmd);
								return "error:請先選擇數據文檔!";
							}
							thecmd.CommandText = "select hostname,directorydesc from aimdirsharedh where directoryno=@hostno";
							thecmd.Parameters.AddWithValue("@hostno", headDs.Tables[0].Rows[0]["hostno"]);
							DataSet hostDs = new DataSet();
							new SqlDataAdapter(thecmd).Fill(hostDs);
							if (hostDs.Tables[0].Rows.Count == 0)
							{
								SqlHelper.SqlRollback(thecmd);
								return "error:共享目錄信息不存在!";
							}
							thecmd.CommandText = "select b.style,b.filename,b.workbook from aimdatadocseth a inner join aimdatadocseti b on a.docno=b.docno where a.docno=@docno order by b.style";
							thecmd.Parameters.AddWithValue("@docno", headDs.Tables[0].Rows[0]["docno"]);
							DataSet docDs = new DataSet();
							new SqlDataAdapter(thecmd).Fill(docDs);
							if (docDs.Tables[0].Rows.Count == 0)
							{
								SqlHelper.SqlRollback(thecmd);
								return "error:數據文檔信息不存在";
							}

							thecmd.Parameters.Clear();
							thecmd.Parameters.AddWithValue("@refno", refno);
							thecmd.CommandText = "delete apdpdlackstuffi where refno=@refno";
							thecmd.ExecuteNonQuery();
							string dirpath = @"\\" + hostDs.Tables[0].Rows[0][0].ToString() + "/" + hostDs.Tables[0].Rows[0][1].ToString();
							for (int i = 0; i < docDs.Tables[0].Rows.Count; i++)
							{
								// Only document lines of style 0 are read as workbooks.
								if (docDs.Tables[0].Rows[i][0].ToString() != "0")
									continue;
								// A missing file or sheet throws. The rollback then restores the
								// rows deleted above, so the old rows survive a failed read.
								DataTable dt = ExcelHelper.Query(Path.Combine(dirpath, docDs.Tables[0].Rows[i][1].ToString()), docDs.Tables[0].Rows[i][2].ToString());
								thecmd.CommandText = "insert into apdpdlackstuffi(refno,pdno,batno,vendno,duedt,ppartno,partno,partdesc,sizes,reqqty,recqty,lackqty,style,createdt) "
									+ "values(@refno,@pdno,@batno,@vendno,@duedt,@ppartno,@partno,@partdesc,@sizes,@reqqty,@recqty,@lackqty,@style,getdate())";
								// Each sheet needs the columns named below. A missing one throws
								// from the DataRow indexer, and an empty duedt cell (DBNull) fails
								// Convert.ToDateTime; either case rolls back the whole rebuild.
								foreach (DataRow row in dt.Rows)
								{
									thecmd.Parameters.Clear();
									thecmd.Parameters.AddWithValue("@refno", refno);
									foreach (string name in new string[] { "pdno", "batno", "vendno", "ppartno", "partno", "partdesc", "sizes" })
										thecmd.Parameters.AddWithValue("@" + name, row[name].ToString());
									thecmd.Parameters.AddWithValue("@duedt", Convert.ToDateTime(row["duedt"]).ToString("yyyy-MM-dd"));
									foreach (string name in new string[] { "reqqty", "recqty", "lackqty", "style" })
										thecmd.Parameters.AddWithValue("@" + name, TypeCheck.ToDouble(row[name]));
									thecmd.ExecuteNonQuery();
								}
							}
						}
					}
				}

				// Any sortby other than 2, 3 or 4, null included, sorts by due date, order and
				// material.
				string strsql = " order by a.duedt,a.pdno,a.partno";
				switch (sortby)
				{
					case "2":
						strsql = " order by a.partno,a.duedt,a.pdno";
						break;
					case "3":
						strsql = " order by a.pdno,a.batno,a.partno";
						break;
					case "4":
						strsql = " order by a.vendno,a.duedt,a.pdno";
						break;
				}
				thecmd.Parameters.Clear();
				thecmd.Parameters.AddWithValue("@refno", refno ?? "");
				thecmd.CommandText = "select a.*,vendname=isnull(b.shortname,'') from apdpdlackstuffi a left outer join aacvend b on a.vendno=b.vendno where a.refno=@refno" + strsql;
				thead = new SqlDataAdapter(thecmd);
				DataSet rptDs = new DataSet();
				thead.Fill(rptDs);
				// After the commit, a failure in the conversion below still returns error: text,
				// but the rollback has nothing left to undo.
				SqlHelper.SqlCommit(thecmd);
				str = ConvertXml.NodesToAttributes2(rptDs);
			}
			catch (Exception er)
			{
				SqlHelper.SqlRollback(thecmd);
				str = "error:" + er.Message;
			}
			return str;
		}

		// dbstr1 of the dashboard link, in the same DES pair (key and IV) as the stock watch's
		public static string DesDecrypt(string strText)
		{
			return VAimstowatch.DesDecrypt(strText);
		}
	}
}
