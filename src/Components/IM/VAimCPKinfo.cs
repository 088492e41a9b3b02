/*
 * Reads, saves and reports on header rows of the aimcpkinfoh table, keyed by refno. Getitem
 * returns one header as attribute-style XML. SaveItem takes the first z:row of an rs/z XML
 * document and inserts, updates or deletes according to its editmode, all on one command from
 * SqlHelper.GetTranCommand1; it commits at the end and rolls back on an exception. GetRpt reads
 * the header's modes, may rewrite its date range, runs aimcpkinfo_sp on that same command, then
 * reads aimcpkinfoi rows three ways to build nested chart XML. Every method returns a string on
 * failure instead of throwing, so callers must tell a result from error text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;
namespace renrato.Components.IM
{
	public class VAimCPKinfo
	{
		/// <summary>
		/// Used only by the delete branch of SaveItem, which removes aimviewuserinfo rows matching
		/// both this function code and the refno.
		/// </summary>
		protected const string Funcno="IM_MANAGE_CPKINFO";

		public VAimCPKinfo()
		{
		}
		#region getItem 取得数据
		/// <summary>
		/// 取得数据
		/// </summary>
		public static string Getitem(string refno,string dbstr)
		{
			try
			{
				// A null refno is sent as DBNull.Value rather than as a missing parameter, so the
				// query still runs.
				DataSet ds=SqlHelper.ExecuteDataset(dbstr,CommandType.Text,"select * from aimcpkinfoh where refno=@refno",
					new SqlParameter[]{new SqlParameter("@refno",(object)refno??DBNull.Value)});
				return ConvertXml.NodesToAttributes2(ds);
			}
			catch(Exception ex)
			{
				// On failure the caller gets the exception text in place of XML, with no prefix to
				// mark it as an error.
				return ex.Message;
			}
		}
		#endregion

		#region SaveItem 保存数据
		/// <summary>
		/// 保存数据
		/// </summary>
		public static string SaveItem(XmlDocument xmldoc,string dbstr)
		{
			//定义变量
			string mysql="";
			// These hold the trimmed date range and the refno that is echoed back; they are shared
			// by the insert and update branches.
			string fchkdate="";
			string tchkdate="";
			string refnoa="";
			//获取数据库连接对象
			SqlCommand cmd=SqlHelper.GetTranCommand1(dbstr);
			try
			{
				//获取xml内容
				XmlNamespaceManager xmlnsm=ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
				//取得第一个子节点(因为只有一个子节点)
				XmlElement mynode=(XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row",xmlnsm);
				//获取检验日期范围
				if(mynode.GetAttribute("fchkdate").Length>10)
				{
					// Only the first ten characters are kept, so a 19-character value is cut to
					// 10. A value of 10 characters or fewer passes unchanged, and a missing
					// attribute gives "".
					fchkdate=mynode.GetAttribute("fchkdate").Substring(0,10);
				}
				else
				{
					fchkdate=mynode.GetAttribute("fchkdate");
				}
				if(mynode.GetAttribute("tchkdate").Length>10)
				{
					tchkdate=mynode.GetAttribute("tchkdate").Substring(0,10);
				}
				else
				{
					tchkdate=mynode.GetAttribute("tchkdate");
				}
				refnoa=mynode.GetAttribute("refno");
				// Only "1", "2" and "3" run a statement. Any other value, including a missing
				// attribute read as "", runs nothing yet still commits and returns "ok:" plus the
				// refno.
				switch (mynode.GetAttribute("editmode"))
				{
						//新增
					case "1":
					
						// Insert is the only branch that writes createby; lasteditdt is not set
						// here.
						mysql="insert into aimcpkinfoh(refno,fvendno,tvendno,fpartno,tpartno,remark,createby,lasteditby," +
							"times,pagetime,pagesize,ranks,fchkdate,tchkdate,selectmode,chkmode,analysistype,numsheets,showdays)" +
							" values(@refno,@fvendno,@tvendno,@fpartno,@tpartno,@remark,@createby,@lasteditby," +
							"@times,@pagetime,@pagesize,@ranks,@fchkdate,@tchkdate,@selectmode,@chkmode,@analysistype,@numsheets,@showdays)";
						cmd.CommandText=mysql;
						cmd.Parameters.Clear();
						cmd.Parameters.AddWithValue("@refno",mynode.GetAttribute("refno"));
						cmd.Parameters.AddWithValue("@fvendno",mynode.GetAttribute("fvendno"));
						cmd.Parameters.AddWithValue("@tvendno",mynode.GetAttribute("tvendno"));
						cmd.Parameters.AddWithValue("@fpartno",mynode.GetAttribute("fpartno"));
						cmd.Parameters.AddWithValue("@tpartno",mynode.GetAttribute("tpartno"));
						cmd.Parameters.AddWithValue("@remark",mynode.GetAttribute("remark"));
						cmd.Parameters.AddWithValue("@createby",mynode.GetAttribute("createby"));
						cmd.Parameters.AddWithValue("@lasteditby",mynode.GetAttribute("lasteditby"));
						cmd.Parameters.AddWithValue("@times",TypeCheck.ToDouble(mynode.GetAttribute("times")));
						cmd.Parameters.AddWithValue("@pagetime",TypeCheck.ToDouble(mynode.GetAttribute("pagetime")));
						cmd.Parameters.AddWithValue("@pagesize",TypeCheck.ToDouble(mynode.GetAttribute("pagesize")));
						cmd.Parameters.AddWithValue("@ranks",TypeCheck.ToDouble(mynode.GetAttribute("ranks")));
						cmd.Parameters.AddWithValue("@fchkdate",fchkdate);
						cmd.Parameters.AddWithValue("@tchkdate",tchkdate);
						cmd.Parameters.AddWithValue("@selectmode",TypeCheck.ToDouble(mynode.GetAttribute("selectmode")));
						cmd.Parameters.AddWithValue("@chkmode",TypeCheck.ToDouble(mynode.GetAttribute("chkmode")));
						cmd.Parameters.AddWithValue("@analysistype",TypeCheck.ToDouble(mynode.GetAttribute("analysistype")));
						cmd.Parameters.AddWithValue("@numsheets",TypeCheck.ToDouble(mynode.GetAttribute("numsheets")));
						cmd.Parameters.AddWithValue("@showdays",TypeCheck.ToDouble(mynode.GetAttribute("showdays")));
						cmd.ExecuteNonQuery();
						break;
						//修改
					case "2":
						// The update sets lasteditdt on the server with getdate(), never changes
						// refno or createby, and only touches the row whose refno matches.
						mysql="update aimcpkinfoh set fvendno=@fvendno,tvendno=@tvendno" +
							",fpartno=@fpartno,tpartno=@tpartno" +
							",remark=@remark,lasteditby=@lasteditby" +
							",times=@times"
							+",pagetime=@pagetime"
							+",pagesize=@pagesize"
							+",fchkdate=@fchkdate"
							+",tchkdate=@tchkdate"
							+",selectmode = @selectmode"
							+",chkmode=@chkmode"
							+",analysistype=@analysistype"
							+",numsheets=@numsheets"
							+",showdays=@showdays"
							+",ranks=@ranks"
							+",lasteditdt=getdate() where refno=@refno";
						cmd.CommandText=mysql;
						cmd.Parameters.Clear();
						cmd.Parameters.AddWithValue("@fvendno",mynode.GetAttribute("fvendno"));
						cmd.Parameters.AddWithValue("@tvendno",mynode.GetAttribute("tvendno"));
						cmd.Parameters.AddWithValue("@fpartno",mynode.GetAttribute("fpartno"));
						cmd.Parameters.AddWithValue("@tpartno",mynode.GetAttribute("tpartno"));
						cmd.Parameters.AddWithValue("@remark",mynode.GetAttribute("remark"));
						cmd.Parameters.AddWithValue("@lasteditby",mynode.GetAttribute("lasteditby"));
						cmd.Parameters.AddWithValue("@times",TypeCheck.ToDouble(mynode.GetAttribute("times")));
						cmd.Parameters.AddWithValue("@pagetime",TypeCheck.ToDouble(mynode.GetAttribute("pagetime")));
						cmd.Parameters.AddWithValue("@pagesize",TypeCheck.ToDouble(mynode.GetAttribute("pagesize")));
						cmd.Parameters.AddWithValue("@fchkdate",fchkdate);
						cmd.Parameters.AddWithValue("@tchkdate",tchkdate);
						cmd.Parameters.AddWithValue("@selectmode",TypeCheck.ToDouble(mynode.GetAttribute("selectmode")));
						cmd.Parameters.AddWithValue("@chkmode",TypeCheck.ToDouble(mynode.GetAttribute("chkmode")));
						cmd.Parameters.AddWithValue("@analysistype",TypeCheck.ToDouble(mynode.GetAttribute("analysistype")));
						cmd.Parameters.AddWithValue("@numsheets",TypeCheck.ToDouble(mynode.GetAttribute("numsheets")));
						cmd.Parameters.AddWithValue("@showdays",TypeCheck.ToDouble(mynode.GetAttribute("showdays")));
						cmd.Parameters.AddWithValue("@ranks",TypeCheck.ToDouble(mynode.GetAttribute("ranks")));
						cmd.Parameters.AddWithValue("@refno",mynode.GetAttribute("refno"));
						cmd.ExecuteNonQuery();
						break;
						//删除
					case "3":
						// Both parameters are added once before the three deletes because all
						// three reuse this collection. They remove the header, its aimcpkinfoi
						// rows and its view-user rows for this function. A refno with no rows
						// deletes nothing and still reports ok.
						cmd.Parameters.Clear();
						cmd.Parameters.AddWithValue("@refno",mynode.GetAttribute("refno"));
						cmd.Parameters.AddWithValue("@funcno",Funcno);
						cmd.CommandText="delete aimcpkinfoh where refno=@refno";
						cmd.ExecuteNonQuery();
						cmd.CommandText="delete aimcpkinfoi where refno=@refno";
						cmd.ExecuteNonQuery();
						cmd.CommandText="delete aimviewuserinfo where refno=@refno and funcno=@funcno";
						cmd.ExecuteNonQuery();
						break;
				}
				SqlHelper.SqlCommit(cmd);
				// For example, a refno attribute of X1 yields "ok:X1".
				return "ok"+":"+refnoa;
			}
			catch(Exception ex)
			{
				// When the document has no z:row, mynode is null, so the first GetAttribute call
				// throws and control ends up here.
				SqlHelper.SqlRollback(cmd);
				return ex.Message;
			}
		}
		#endregion
		#region GetRpt 查看报表
		/// <summary>
		/// 查看报表
		/// </summary>
		/// <param name="refno">base单号</param>
		/// <param name="fchkdate">检验日期</param>
		/// <param name="tchkdate">检验日期</param>
		/// <param name="dbstr">数据库连接字符串</param>
		public static string GetRpt(string refno,string fchkdate,string tchkdate,string dbstr)
		{
			// s_rst collects the column rows, s_xmldap holds the item rows, s_xmldset holds every
			// detail row, and s_xmldsetchild is reloaded for each chart.
			XmlDocument s_rst=new XmlDocument();
			XmlDocument s_xmldap=new XmlDocument();
			XmlDocument s_xmldset=new XmlDocument();
			XmlDocument s_xmldsetchild=new XmlDocument();
			// The header update, the stored procedure and every read below share this one command,
			// which is committed or rolled back at the end.
			SqlCommand cmd=SqlHelper.GetTranCommand1(dbstr);
			try
			{
				XmlElement xmlelem,xmlelemp,xmlelemx,xmlelemi,xmlelemii;
				XmlNode xnode;
				XmlNodeList xnl,xnlseriesname,xnlchild;
				DateTime currentdt=new DateTime();
				object oscalar;
				DataSet ds;
				int i,j,k,n,ix,iy;
				DataSet ds2;
				int y,z;
				//取得选择模式，检验模式，统计分钟数，统计样品数，并将@refno的fchkdate，tchkdate的值和前台传入的检验日期一致
				cmd.CommandText="select selectmode,chkmode,analysistype,numsheets from aimcpkinfoh where refno=@refno";
				cmd.CommandType=CommandType.Text;
				cmd.Parameters.AddWithValue("@refno",refno);
				SqlDataAdapter sda=new SqlDataAdapter(cmd);
				ds=new DataSet();
				sda.Fill(ds);
				//如果是日期模式则更新检验日期范围
				if(ds.Tables[0].Rows[0]["selectmode"].ToString()=="0")
				{
					// The @refno parameter added earlier is still in the collection, so this
					// update reuses it; null dates are stored as "".
					cmd.CommandText="update aimcpkinfoh set fchkdate=@fchkdate,tchkdate=@tchkdate where refno=@refno";
					cmd.Parameters.AddWithValue("@fchkdate",fchkdate??"");
					cmd.Parameters.AddWithValue("@tchkdate",tchkdate??"");
					cmd.ExecuteNonQuery();
				}
				// Clearing the collection first means the procedure is called with @refno alone,
				// typed as NVarChar of length 20.
				cmd.CommandType=CommandType.StoredProcedure;
				cmd.CommandText="aimcpkinfo_sp";
				cmd.Parameters.Clear();
				cmd.Parameters.Add("@refno",SqlDbType.NVarChar,20).Value=refno;
				cmd.ExecuteNonQuery();

				// After the procedure call the command is set back to Text, and one @refno serves
				// all three detail queries.
				cmd.CommandType=CommandType.Text;
				cmd.Parameters.Clear();
				cmd.Parameters.AddWithValue("@refno",refno);
				//1.取得分栏数据
				cmd.CommandText="select convert(varchar(10),chkdate,121) as chkdate,partno,partdesc=max(partdesc),ppartno,ppartdesc=max(ppartdesc),sizes=max(sizes) "+
					" from aimcpkinfoi where refno=@refno group by chkdate,partno,ppartno";
				cmd.CommandType=CommandType.Text;
				sda= new SqlDataAdapter(cmd);
				ds =new DataSet();
				sda.Fill(ds);
				// Style 121 converted to varchar(10) keeps only the day part of chkdate. Each
				// result row is one column keyed by day, partno and ppartno.
				s_rst=ConvertXml.NodesToAttributes(ds);
				//2.取得分栏中各检验项目的图表数据
				cmd.CommandText="select convert(varchar(10),chkdate,121) as chkdate,partno,ppartno,chkdesc,min(dvalue) as dvalue,"+
					"max(uvalue) as uvalue,max(chksortno) as chksortno,min(chkvalue) as minvalue,max(chkvalue) as maxvalue from aimcpkinfoi where refno=@refno "+
					"group by chkdate,partno,ppartno,chkdesc";
				cmd.CommandType=CommandType.Text;
				sda= new SqlDataAdapter(cmd);
				ds =new DataSet();
				sda.Fill(ds);
				// One row per check item within a column: the lowest dvalue, highest uvalue,
				// highest chksortno and the chkvalue range that later bounds the y axis.
				s_xmldap=ConvertXml.NodesToAttributes(ds);
			
				//3.取得数据集
				cmd.CommandText="select convert(varchar(10),chkdate,121) as chkdt,oseqno,batno,chkvalue,lasteditdt "+
					"from aimcpkinfoi where refno=@refno order by oseqno,chksortno";
				cmd.CommandType=CommandType.Text;
				sda= new SqlDataAdapter(cmd);
				ds =new DataSet();
				sda.Fill(ds);
				// All detail rows are ordered by oseqno, then chksortno, so the values found later
				// for one batch appear in check order.
				s_xmldset=ConvertXml.NodesToAttributes(ds);

				//分栏
				xnl=s_rst.SelectNodes("//rs:data/z:row",ConvertXml.getNamespaceManager_rsz(s_rst.NameTable));
				//用于给分栏内容排序号
				int sortno2=0;
				for(i=0;i<xnl.Count;i++)
				{
					xmlelem=(XmlElement)xnl[i];
					// Columns are numbered from 1 in query order, so the third column gets sortno
					// 3.
					sortno2=i+1;
					xmlelem.SetAttribute("sortno",sortno2.ToString());
					// The filter is built by joining attribute values into an XPath string; XPathStr
					// quotes a part number that holds an apostrophe.
					xnlseriesname=s_xmldap.SelectNodes("//rs:data/z:row[@chkdate='"+xmlelem.GetAttribute("chkdate")+"' and "+
						"@partno="+ConvertXml.XPathStr(xmlelem.GetAttribute("partno"))+" and @ppartno="+ConvertXml.XPathStr(xmlelem.GetAttribute("ppartno"))+"]",
						ConvertXml.getNamespaceManager_rsz(s_xmldap.NameTable));
					//图表，用于生成图表内容
					for(n=0;n<xnlseriesname.Count;n++)
					{
						xmlelemx=(XmlElement)xnlseriesname[n];
						// LoadXml replaces the whole document, so each item starts a fresh graph.
						// Only the caption is escaped; the axis bounds are copied as they are.
						s_xmldsetchild.LoadXml("<graph caption=\""+System.Security.SecurityElement.Escape(xmlelemx.GetAttribute("chkdesc"))+"\" yaxisminvalue=\""+xmlelemx.GetAttribute("minvalue")+"\" yaxismaxvalue=\""+xmlelemx.GetAttribute("maxvalue")+"\" />");
						xmlelemp=s_xmldsetchild.CreateElement("categories");
						s_xmldsetchild.DocumentElement.AppendChild(xmlelemp);
						xnode=s_xmldsetchild.SelectSingleNode("//graph/categories");
						// The category count comes from chksortno. For example, 5 gives categories
						// named 1 to 5, and each limit series below then gets five equal sets,
						// which draws a flat line.
						ix=System.Convert.ToInt32(xmlelemx.GetAttribute("chksortno"));
						for(iy=1;iy<=ix;iy++)
						{
							xmlelemp=s_xmldsetchild.CreateElement("category");
							xmlelemp.SetAttribute("name",iy.ToString());
							xnode.AppendChild(xmlelemp);
						}
						// xnode is moved back to the graph root so the datasets become siblings of
						// categories rather than children of it.
						xnode=s_xmldsetchild.SelectSingleNode("//graph");
						//下限值 红
						xmlelemp=s_xmldsetchild.CreateElement("dataset");
						xmlelemp.SetAttribute("seriesName","下限值");
						xmlelemp.SetAttribute("color","F1683C");
						xmlelemp.SetAttribute("anchorBorderColor","F1683C");
						xnode.AppendChild(xmlelemp);
						// One set per category, each holding the same dvalue, forms the first
						// limit line; the next loop does the same with uvalue.
						for(y=1;y<=ix;y++)
						{
							xmlelemii=s_xmldsetchild.CreateElement("set");
							xmlelemii.SetAttribute("value",xmlelemx.GetAttribute("dvalue"));
							xmlelemp.AppendChild(xmlelemii);
						}
						//上限值 红
						xmlelemp=s_xmldsetchild.CreateElement("dataset");
						xmlelemp.SetAttribute("seriesName","上限值");
						xmlelemp.SetAttribute("color","F1683C");
						xmlelemp.SetAttribute("anchorBorderColor","F1683C");
						xnode.AppendChild(xmlelemp);
						for(z=1;z<=ix;z++)
						{
							xmlelemii=s_xmldsetchild.CreateElement("set");
							xmlelemii.SetAttribute("value",xmlelemx.GetAttribute("uvalue"));
							xmlelemp.AppendChild(xmlelemii);
						}
						//添加数据集
						//取得最后修改时间
						currentdt=new DateTime();
						// The same five parameters serve both the max(lasteditdt) query and the
						// distinct oseqno query below.
						cmd.Parameters.Clear();
						cmd.Parameters.AddWithValue("@refno",refno);
						cmd.Parameters.AddWithValue("@chkdate",xmlelemx.GetAttribute("chkdate"));
						cmd.Parameters.AddWithValue("@partno",xmlelemx.GetAttribute("partno"));
						cmd.Parameters.AddWithValue("@ppartno",xmlelemx.GetAttribute("ppartno"));
						cmd.Parameters.AddWithValue("@chkdesc",xmlelemx.GetAttribute("chkdesc"));
						cmd.CommandText="select lasteditdt=max(lasteditdt) from aimcpkinfoi where refno=@refno and chkdate=@chkdate"+
							" and partno=@partno and ppartno=@ppartno and chkdesc=@chkdesc";
						// max() always returns one row, so the scalar is DBNull rather than null
						// when nothing matches or no row has a lasteditdt; currentdt then stays empty.
						oscalar=cmd.ExecuteScalar();
						if(oscalar!=null&&oscalar!=DBNull.Value)
						{
							currentdt=System.Convert.ToDateTime(oscalar);
						}
						//取得批号
						cmd.CommandText="select distinct oseqno from aimcpkinfoi where refno=@refno and chkdate=@chkdate"+
							" and partno=@partno and ppartno=@ppartno and chkdesc=@chkdesc";
						cmd.CommandType=CommandType.Text;
						sda= new SqlDataAdapter(cmd);
						ds2 =new DataSet();
						sda.Fill(ds2);
						// Each distinct oseqno of this item becomes one dataset, appended after
						// the two limit datasets.
						for(j=0;j<ds2.Tables[0].Rows.Count;j++)
						{
							xmlelemii=s_xmldsetchild.CreateElement("dataset");
							// Name and colours start empty and stay empty unless a matching row
							// fills them in.
							xmlelemii.SetAttribute("seriesName","");
							xmlelemii.SetAttribute("color","");
							xmlelemii.SetAttribute("anchorBorderColor","");
							xnode.AppendChild(xmlelemii);
							// Rows are matched by oseqno and date; oseqno is bill/line/item
							// (aimcpkinfo_sp), so only this item's values of the bill come in.
							xnlchild=s_xmldset.SelectNodes("//z:row[@oseqno="+ConvertXml.XPathStr(ds2.Tables[0].Rows[j]["oseqno"].ToString())+" and @chkdt='"+xmlelemx.GetAttribute("chkdate")
								+"']",ConvertXml.getNamespaceManager_rsz(s_xmldset.NameTable));
							for(k=0;k<xnlchild.Count;k++)
							{
								xmlelemp=(XmlElement)xnlchild[k];
								// Every matching row writes its batno here, so the batno of the
								// last matching row becomes the series name.
								xmlelemii.SetAttribute("seriesName",xmlelemp.GetAttribute("batno"));
								// A batch is drawn green when one of its rows has the latest
								// lasteditdt of its item; currentdt stays at DateTime.MinValue
								// when no row matched, so nothing is highlighted; a row without
								// lasteditdt is never green.
								if(xmlelemp.GetAttribute("lasteditdt")!=""&&currentdt==System.Convert.ToDateTime(xmlelemp.GetAttribute("lasteditdt")))
								{
									xmlelemii.SetAttribute("color","008000");
									xmlelemii.SetAttribute("anchorBorderColor","008000");
								}
								// One set is added per matching detail row, in chksortno order, so
								// its position lines up with the numbered categories.
								xmlelemi=s_xmldsetchild.CreateElement("set");
								xmlelemi.SetAttribute("value",xmlelemp.GetAttribute("chkvalue"));
								xmlelemii.AppendChild(xmlelemi);
							}
							
						}

						//加图表
						// The chart belongs to s_xmldsetchild and must be imported before it can
						// join the item row; the item row is then imported again into s_rst under
						// its column row.
						xmlelemx.AppendChild(s_xmldap.ImportNode(xnode,true));
						//将图表数据加载到分栏中去
						xmlelem.AppendChild(s_rst.ImportNode(xmlelemx,true));
					}
				}
				SqlHelper.SqlCommit(cmd);
				// The result is the column rows, each with sortno, each holding copies of its item
				// rows, and each item row holding its graph.
				return s_rst.InnerXml;
			}
			catch(Exception ex)
			{
				SqlHelper.SqlRollback(cmd);
				// Unlike SaveItem, failures here carry an "error:" prefix that callers can test
				// for.
				return "error:"+ex.Message;
			}
		}
		#endregion
	}
}
