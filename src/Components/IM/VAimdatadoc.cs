/*
 * Reads and writes a data document's setup: one header row in aimdatadocseth keyed by docno, plus
 * its ordered detail rows in aimdatadocseti. Getitem runs two parameterised queries and passes
 * both DataSets to common.ConvertXml.AddChildNodes2, which builds a single XML string. SaveItem
 * works the other way. It treats the first z:row of a rowset XML document as the header and the
 * nested z:row elements as details, applying each one according to its own editmode attribute
 * inside one transaction command. Neither method throws; each returns the exception message as
 * text, so callers must tell success from failure by the returned string.
 */
using System;
using System.Data;
using System.Xml;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.IM
{
    public class VAimdatadoc
    {
        
        /// <summary>
        /// No instance state exists and every member is static, so the constructor does nothing.
        /// </summary>
        public VAimdatadoc()
		{
		}

        #region 资料文档设置明细

        /// <summary>
        /// A null docno is sent as an empty string so the parameter always carries a value. Details
        /// are ordered by sortno so the child nodes come out in that order. Any failure returns the
        /// exception text in place of XML.
        /// </summary>
        public static string Getitem(string docno,string dbstr)
        {
            try
            {
                DataSet SrcDs = SqlHelper.ExecuteDataset(dbstr,CommandType.Text,"select * from aimdatadocseth where docno=@docno",
                    new SqlParameter[] { new SqlParameter("@docno", docno ?? "") });
                DataSet SrcDs1 = SqlHelper.ExecuteDataset(dbstr,CommandType.Text,"select * from aimdatadocseti where docno=@docno order by sortno",
                    new SqlParameter[] { new SqlParameter("@docno", docno ?? "") });
                return common.ConvertXml.AddChildNodes2(SrcDs,SrcDs1);
            }
            catch(Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// Returns "20" when the header has no docno, after a rollback with nothing written.
        /// Returns "ok:" plus docno after a commit. Returns the exception message after a rollback.
        /// </summary>
        public static string SaveItem(System.Xml.XmlDocument xmldoc,string dbstr)
        {
            XmlNamespaceManager nsManager;
            XmlElement childnode;
            XmlNodeList nodelist;

            string docno,strsql,ReturnValue = "10";
            
            // The same command object is reused for every statement below, and every exit path
            // ends with SqlCommit or SqlRollback on it.
            SqlCommand cmd = SqlHelper.GetTranCommand1(dbstr);

            try
            {
                nsManager = common.ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
                //通过SelectSingleNode以"//"形式选择单个节点集，前面实用XmlNamespaceManager,是因为可能有命名空间所以实用它选择无命名空间的节点
                childnode = (XmlElement)xmldoc.SelectSingleNode("//z:row",nsManager);
            
                // If the document has no z:row, SelectSingleNode yields null and this call throws,
                // which lands in the catch and rolls back.
                docno = childnode.GetAttribute("docno");
                // GetAttribute returns an empty string for a missing attribute, so the empty test
                // covers both an absent and a blank docno.
                if (docno=="" || docno==null)
                {
                    SqlHelper.SqlRollback(cmd);
                    ReturnValue = "20";
                }
                else
                {
                    // editmode 1 inserts, 2 updates and 3 deletes. Any other value changes no
                    // header row but still runs the detail loop and the commit.
                    switch(childnode.GetAttribute("editmode"))
                    {
                        case "1":
                            strsql = "insert aimdatadocseth(docno,docname,remark,createby,lasteditby) "
                                + "values(@docno,@docname,@remark,@createby,@lasteditby)";
                            // Parameters are cleared before each statement because the shared
                            // command would otherwise keep the previous statement's parameters.
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@docno", docno);
                            cmd.Parameters.AddWithValue("@docname", childnode.GetAttribute("docname"));
                            cmd.Parameters.AddWithValue("@remark", childnode.GetAttribute("remark"));
                            cmd.Parameters.AddWithValue("@createby", childnode.GetAttribute("createby"));
                            cmd.Parameters.AddWithValue("@lasteditby", childnode.GetAttribute("lasteditby"));
                            cmd.CommandText = strsql;
                            cmd.ExecuteNonQuery();
                            break;
                        case "2":
                            // The update never touches createby, and it stamps lasteditdt from the
                            // database server clock with getdate().
                            strsql = "update aimdatadocseth set docname=@docname,remark=@remark,lasteditby=@lasteditby,"
                                + "lasteditdt=getdate() where docno=@docno";
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@docname", childnode.GetAttribute("docname"));
                            cmd.Parameters.AddWithValue("@remark", childnode.GetAttribute("remark"));
                            cmd.Parameters.AddWithValue("@lasteditby", childnode.GetAttribute("lasteditby"));
                            cmd.Parameters.AddWithValue("@docno", docno);
                            cmd.CommandText = strsql;
                            cmd.ExecuteNonQuery();
                            break;
                        case "3":
                            //缺省清除相对应的数据
                            cmd.Parameters.Clear();
                            // Both deletes use the single @docno parameter added here; only
                            // CommandText changes between them.
                            cmd.Parameters.AddWithValue("@docno", docno);
                            cmd.CommandText = "delete aimdatadocseth where docno=@docno";
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = "delete aimdatadocseti where docno=@docno";
                            cmd.ExecuteNonQuery();
                            break;
                    }
                    //看明细数据是否有变化
                    if (childnode.GetAttribute("editmode") != "3")
                    {
                        // Nested z:row elements are the detail lines. Each carries its own
                        // editmode, independent of the header's mode.
                        nodelist = xmldoc.SelectNodes("//z:row/z:row",nsManager);
                        for(int i = 0; i<nodelist.Count;i++)
                        {
                            childnode = (XmlElement)nodelist[i];

                            switch(childnode.GetAttribute("editmode"))
                            {
                                case "1":
                                    strsql = "insert aimdatadocseti(docno,sortno,funcno,funcdesc,style,styledesc,filename,workbook,createby,lasteditby) "
                                        + " values(@docno,@sortno,@funcno,@funcdesc,@style,@styledesc,@filename,@workbook,@createby,@lasteditby)";
                                    cmd.Parameters.Clear();
                                    // New detail lines take the header's docno, not any docno
                                    // attribute on the child, so they always attach to the header
                                    // being saved.
                                    cmd.Parameters.AddWithValue("@docno", docno);
                                    cmd.Parameters.AddWithValue("@sortno", childnode.GetAttribute("sortno"));
                                    cmd.Parameters.AddWithValue("@funcno", childnode.GetAttribute("funcno"));
                                    cmd.Parameters.AddWithValue("@funcdesc", childnode.GetAttribute("funcdesc"));
                                    cmd.Parameters.AddWithValue("@style", childnode.GetAttribute("style"));
                                    cmd.Parameters.AddWithValue("@styledesc", childnode.GetAttribute("styledesc"));
                                    cmd.Parameters.AddWithValue("@filename", childnode.GetAttribute("filename"));
                                    cmd.Parameters.AddWithValue("@workbook", childnode.GetAttribute("workbook"));
                                    cmd.Parameters.AddWithValue("@createby", childnode.GetAttribute("createby"));
                                    cmd.Parameters.AddWithValue("@lasteditby", childnode.GetAttribute("lasteditby"));
                                    cmd.CommandText = strsql;
                                    cmd.ExecuteNonQuery();
                                break;
                                case "2":
                                    // Existing detail lines are addressed by seqno, and an update
                                    // leaves docno and sortno unchanged.
                                    strsql = "update aimdatadocseti set funcno=@funcno,funcdesc=@funcdesc,style=@style,"
                                        + "styledesc=@styledesc,filename=@filename,workbook=@workbook,lasteditby=@lasteditby,"
                                        + "lasteditdt=getdate() where seqno=@seqno";
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.AddWithValue("@funcno", childnode.GetAttribute("funcno"));
                                    cmd.Parameters.AddWithValue("@funcdesc", childnode.GetAttribute("funcdesc"));
                                    cmd.Parameters.AddWithValue("@style", childnode.GetAttribute("style"));
                                    cmd.Parameters.AddWithValue("@styledesc", childnode.GetAttribute("styledesc"));
                                    cmd.Parameters.AddWithValue("@filename", childnode.GetAttribute("filename"));
                                    cmd.Parameters.AddWithValue("@workbook", childnode.GetAttribute("workbook"));
                                    cmd.Parameters.AddWithValue("@lasteditby", childnode.GetAttribute("lasteditby"));
                                    cmd.Parameters.AddWithValue("@seqno", childnode.GetAttribute("seqno"));
                                    cmd.CommandText = strsql;
                                    cmd.ExecuteNonQuery();
                                break;
                                case "3":
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.AddWithValue("@seqno", childnode.GetAttribute("seqno"));
                                    // A detail delete removes only the line with the given seqno;
                                    // other lines of the document stay.
                                    cmd.CommandText = "delete aimdatadocseti where seqno=@seqno";
                                    cmd.ExecuteNonQuery();
                                break;
                            }
                        }
                    }
                    // The commit is reached only after the header and every detail statement
                    // succeed. An exception from any of them skips it, and the catch rolls the
                    // whole batch back.
                    SqlHelper.SqlCommit(cmd);

                    ReturnValue = "ok:" + docno;
                }
                
            }
            catch(Exception e)
            {
                SqlHelper.SqlRollback(cmd);
                ReturnValue = e.Message;
            }

            return ReturnValue;
        }
        #endregion
        
    }


}
