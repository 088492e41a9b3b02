/*
 * Reads and saves a position layout, a grid of cells stored as one header row in aimposlayouth and
 * one detail row per cell in aimposlayouti. Getitem loads both tables, turns them into rowset XML
 * through ConvertXml, and builds one nested z:row per grid row, with cell values in attributes
 * suffixed by column index. SaveItem takes XML in that same shape, writes the header and then
 * rebuilds every cell inside a single transaction. The posindex format "column,row" and the _N
 * attribute suffixes are the contract shared by both methods.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using renrato.Components.common;
using com.midarex.elvavan.DataAccessLayer;
using System.Xml;

namespace renrato.Components.IM
{
    public class VAimposlayout
    {
        public VAimposlayout() { }

        /// <summary>
        /// Returns the header XML with one generated child row per grid row, or the exception
        /// message if any step fails, so callers must tell the two apart by content.
        /// </summary>
        public static string Getitem(string layoutno, string dbstr)
        {
            SqlDataAdapter dAdapter = null;
            XmlDocument XmlDoc1 = new XmlDocument();
            XmlDocument XmlDoc2 = new XmlDocument();
            XmlElement NewNode, NNode;
            XmlNode myNode;
            // The command comes from SqlHelper.GetCommand1, and SqlHelper.EndCommand in the
            // finally block releases it on both success and failure.
            SqlCommand myCommand = SqlHelper.GetCommand1(dbstr);
            DataSet dSet1, dSet2;
            XmlNamespaceManager nsmgr;

            int i, j;
            string result; 

            try
            {
                myCommand.CommandText = "select * from aimposlayouth where layoutno=@layoutno";
                myCommand.CommandType = CommandType.Text;
                // A null layoutno is sent as an empty string rather than DBNull.
                myCommand.Parameters.AddWithValue("@layoutno", layoutno ?? "");
                dAdapter = new SqlDataAdapter(myCommand);
                dSet1 = new DataSet();
                dAdapter.Fill(dSet1);
                XmlDoc1 = ConvertXml.NodesToAttributes(dSet1);
                nsmgr = ConvertXml.getNamespaceManager_rsz(XmlDoc1.NameTable);
                // myNode is the first header row, and each generated grid row is appended under
                // it, so the output nests the grid inside the header element.
                myNode = XmlDoc1.SelectSingleNode("//rs:data/z:row", nsmgr);

                // The @layoutno parameter added for the header query stays on the command and is
                // reused here.
                myCommand.CommandText = "select * from aimposlayouti where layoutno=@layoutno order by posindex";
                myCommand.CommandType = CommandType.Text;
                dAdapter = new SqlDataAdapter(myCommand);
                dSet2 = new DataSet();
                dAdapter.Fill(dSet2);
                XmlDoc2 = ConvertXml.NodesToAttributes(dSet2);
                nsmgr = ConvertXml.getNamespaceManager_rsz(XmlDoc2.NameTable);
                XmlNodeList myNodeList = XmlDoc2.SelectNodes("//rs:data/z:row", nsmgr);

                // Rows[0] throws when no header row exists, and the catch then returns that
                // message. Grid rows run from 1 to cellrow and columns from 0 to cellcolumn - 1,
                // so cellrow=2 and cellcolumn=3 give two rows, each with the suffixes _0, _1 and
                // _2.
                for (i = 1; i <= Convert.ToInt32(dSet1.Tables[0].Rows[0]["cellrow"]); i++) // 总行数
                {
                    NewNode = XmlDoc1.CreateElement("z", "row", "#RowsetSchema");
   
                    for (j = 0; j < Convert.ToInt32(dSet1.Tables[0].Rows[0]["cellcolumn"]); j++)  // 总列数
                    {
                        NewNode.SetAttribute("layoutno", layoutno);
                        NewNode.SetAttribute("sortno", i.ToString());         //  行序号 

                        // Cells are found by posindex written as column then row, so column 2 of
                        // row 3 matches posindex='2,3'. Stored detail rows must use this exact
                        // format or they show up as empty cells.
                        NNode = (XmlElement)XmlDoc2.SelectSingleNode("//rs:data/z:row[@posindex='" + j + "," + i + "']", nsmgr);
                        if (NNode != null)
                        {
                            NewNode.SetAttribute("fposid_" + j, NNode.GetAttribute("fposid"));
                            NewNode.SetAttribute("tposid_" + j, NNode.GetAttribute("tposid"));
                            NewNode.SetAttribute("posdesc_" + j, NNode.GetAttribute("posdesc"));
                            NewNode.SetAttribute("posindex_" + j, j + "," + i);
                        }
                        else
                        {
                            // Empty cells still get every suffixed attribute, so each row carries
                            // a full set for SaveItem to read back.
                            NewNode.SetAttribute("fposid_" + j, "");
                            NewNode.SetAttribute("tposid_" + j, "");
                            NewNode.SetAttribute("posdesc_" + j, "");
                            NewNode.SetAttribute("posindex_" + j, j + "," + i);
                        }
                    }
                    myNode.AppendChild(NewNode);
                }

                result = XmlDoc1.InnerXml;
            }
            catch (Exception ex) { result = ex.Message; }
            finally
            {
                SqlHelper.EndCommand(myCommand);
            }
            return result;
        }

        /// <summary>
        /// Saves a layout from XML with a header z:row holding nested z:row grid rows. It returns
        /// "20" when layoutno is empty, "ok:" plus the layoutno after a commit, or the exception
        /// message after a rollback.
        /// </summary>
        public static string SaveItem(XmlDocument xmldoc, string dbstr)
        {
            XmlElement NNode;
            string sSql, returnvalue, returnvalue2;
            int rows = 0, cols = 0;
            // Every statement runs in one transaction, and each path ends in either
            // SqlHelper.SqlCommit or SqlHelper.SqlRollback.
            SqlCommand myCommand = SqlHelper.GetTranCommand1(dbstr);
            XmlNamespaceManager nsmgr;
            XmlNodeList myNodeList;
            int i, j;
            string editmode;

            try
            {
                nsmgr = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
                NNode = (XmlElement)xmldoc.SelectSingleNode("//z:row", nsmgr);
                returnvalue = NNode.GetAttribute("layoutno");
                // Convert.ToInt32 throws on a missing or non-numeric cellcolumn or cellrow. The
                // catch then rolls back and returns the message.
                cols = Convert.ToInt32(NNode.GetAttribute("cellcolumn"));
                rows = Convert.ToInt32(NNode.GetAttribute("cellrow"));
                returnvalue2 = "10";

                // An empty layoutno writes nothing and returns "20".
                if ((returnvalue == "") || (returnvalue == null))
                {
                    returnvalue2 = "20";
                    SqlHelper.SqlRollback(myCommand);
                }
                else
                {
                    editmode = NNode.GetAttribute("editmode");
                    // editmode "1" inserts the header, "2" updates it and "3" deletes the layout.
                    // Any other value leaves the header unchanged but still rebuilds the grid
                    // below.
                    switch (editmode)
                    {
                        case "1":
                            sSql = "insert aimposlayouth(layoutno,layoutdesc,cellrow,cellcolumn,remark,createby,lasteditby) values(@layoutno,@layoutdesc,@cellrow,@cellcolumn,@remark,@createby,@lasteditby)";
                            myCommand.CommandText = sSql;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@layoutno", returnvalue);
                            myCommand.Parameters.AddWithValue("@layoutdesc", NNode.GetAttribute("layoutdesc"));
                            myCommand.Parameters.AddWithValue("@cellrow", rows);
                            myCommand.Parameters.AddWithValue("@cellcolumn", cols);
                            myCommand.Parameters.AddWithValue("@remark", NNode.GetAttribute("remark"));
                            myCommand.Parameters.AddWithValue("@createby", NNode.GetAttribute("createby"));
                            myCommand.Parameters.AddWithValue("@lasteditby", NNode.GetAttribute("lasteditby"));
                            myCommand.ExecuteNonQuery();
                            break;
                        case "2":
                            sSql = "update aimposlayouth set layoutdesc=@layoutdesc,cellrow=@cellrow,cellcolumn=@cellcolumn,remark=@remark,lasteditby=@lasteditby,lasteditdt=getdate() where layoutno=@layoutno";
                            myCommand.CommandText = sSql;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@layoutno", returnvalue);
                            myCommand.Parameters.AddWithValue("@layoutdesc", NNode.GetAttribute("layoutdesc"));
                            myCommand.Parameters.AddWithValue("@cellrow", rows);
                            myCommand.Parameters.AddWithValue("@cellcolumn", cols);
                            myCommand.Parameters.AddWithValue("@remark", NNode.GetAttribute("remark"));
                            myCommand.Parameters.AddWithValue("@lasteditby", NNode.GetAttribute("lasteditby"));
                            myCommand.ExecuteNonQuery();
                            break;
                        case "3":
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@layoutno", returnvalue);
                            // Deleting the layout also removes all its cells, in the same
                            // transaction.
                            myCommand.CommandText = "delete aimposlayouth where layoutno=@layoutno";
                            myCommand.ExecuteNonQuery();
                            myCommand.CommandText = "delete aimposlayouti where layoutno=@layoutno";
                            myCommand.ExecuteNonQuery();
                            break;
                    }

                    // The grid is replaced as a whole: every existing cell is deleted, then all
                    // cells are inserted again from the XML.
                    if (editmode != "3")
                    {
                        myCommand.Parameters.Clear();
                        myCommand.Parameters.AddWithValue("@layoutno", returnvalue);
                        myCommand.CommandText = "delete aimposlayouti where layoutno=@layoutno";
                        myCommand.ExecuteNonQuery();
                        // Each nested row gives cols inserts, empty cells included, so 2 rows with
                        // cols=3 give 6 inserts. Attributes with a suffix of cols or higher are
                        // ignored.
                        myNodeList = xmldoc.SelectNodes("//z:row/z:row", nsmgr);
                        for (i = 0; i < myNodeList.Count; i++)
                        {
                            NNode = (XmlElement)myNodeList[i];
                            for (j = 0; j < cols; j++)
                            {
                                sSql = "insert aimposlayouti(layoutno,fposid,tposid,posdesc,posindex,createby,lasteditby)";
                                sSql += " values (@layoutno,@fposid,@tposid,@posdesc,@posindex,@createby,@lasteditby)";
                                myCommand.CommandText = sSql;
                                myCommand.Parameters.Clear();
                                myCommand.Parameters.AddWithValue("@layoutno", returnvalue);
                                myCommand.Parameters.AddWithValue("@fposid", NNode.GetAttribute("fposid_" + j));
                                myCommand.Parameters.AddWithValue("@tposid", NNode.GetAttribute("tposid_" + j));
                                myCommand.Parameters.AddWithValue("@posdesc", NNode.GetAttribute("posdesc_" + j));
                                myCommand.Parameters.AddWithValue("@posindex", NNode.GetAttribute("posindex_" + j));
                                // createby and lasteditby come from each grid row, not from the
                                // header.
                                myCommand.Parameters.AddWithValue("@createby", NNode.GetAttribute("createby"));
                                myCommand.Parameters.AddWithValue("@lasteditby", NNode.GetAttribute("lasteditby"));
                                myCommand.ExecuteNonQuery();
                            }
                        }
                    }
                    // The commit runs only after the header and all cell statements have
                    // succeeded.
                    SqlHelper.SqlCommit(myCommand);
                    returnvalue2 = "ok:" + returnvalue;
                }
            }
            catch (Exception ex)
            {
                SqlHelper.SqlRollback(myCommand);
                returnvalue2 = ex.Message;
            }

            return returnvalue2;
        }
    }
}
