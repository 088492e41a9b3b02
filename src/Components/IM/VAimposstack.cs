/*
 * Reads and saves a position stack, a header row in aimposstackh with detail rows in aimposstacki
 * keyed by posid. Getitem runs two parameterized queries and hands both datasets to
 * ConvertXml.AddChildNodes2 for the XML it returns. SaveItem reads a header z:row with nested
 * z:row detail rows and applies the header change and each detail row's own edit mode inside one
 * transaction. Both methods return the exception message instead of throwing, so callers check the
 * returned text.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using renrato.Components.common;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.IM
{
    public class VAimposstack
    {
        public VAimposstack()
        { }

        public static string Getitem(string posid, string dbstr)
        {
            try
            {
                // A null posid is sent as an empty string rather than DBNull.
                DataSet dSet1 = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, "select * from aimposstackh where posid=@posid", new SqlParameter[] { new SqlParameter("@posid", posid ?? "") });
                // Detail rows come back ordered by sortno.
                DataSet dSet2 = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, "select * from aimposstacki where posid=@posid order by sortno", new SqlParameter[] { new SqlParameter("@posid", posid ?? "") });

                return ConvertXml.AddChildNodes2(dSet1, dSet2);
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Returns "20" when posid is empty, "ok:" plus the posid after a commit, or the exception
        /// message after a rollback.
        /// </summary>
        public static string SaveItem(XmlDocument xmldoc, string dbstr)
        {
            XmlElement NNode;
            string sSql, returnvalue, returnvalue2;
            // All inserts, updates and deletes share one transaction, ending in either
            // SqlHelper.SqlCommit or SqlHelper.SqlRollback.
            SqlCommand myCommand = SqlHelper.GetTranCommand1(dbstr);
            XmlNamespaceManager nsmgr;
            XmlNodeList myNodeList;
            int i;
            string editmode;

            try
            {
                nsmgr = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
                NNode = (XmlElement)xmldoc.SelectSingleNode("//z:row", nsmgr);
                returnvalue = NNode.GetAttribute("posid");
                returnvalue2 = "10";

                // An empty posid writes nothing and returns "20".
                if ((returnvalue == "") || (returnvalue == null))
                {
                    returnvalue2 = "20";
                    SqlHelper.SqlRollback(myCommand);
                }
                else
                {
                    editmode = NNode.GetAttribute("editmode");
                    // editmode "1" inserts the header, "2" updates it and "3" deletes it with all
                    // its details. Any other value leaves the header unchanged but still processes
                    // the detail rows.
                    switch (editmode)
                    {
                        case "1":
                            sSql = "insert aimposstackh(posid,posdesc,remark,createby,lasteditby) values(@posid,@posdesc,@remark,@createby,@lasteditby)";
                            myCommand.CommandText = sSql;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@posid", returnvalue);
                            myCommand.Parameters.AddWithValue("@posdesc", NNode.GetAttribute("posdesc"));
                            myCommand.Parameters.AddWithValue("@remark", NNode.GetAttribute("remark"));
                            myCommand.Parameters.AddWithValue("@createby", NNode.GetAttribute("createby"));
                            myCommand.Parameters.AddWithValue("@lasteditby", NNode.GetAttribute("lasteditby"));
                            myCommand.ExecuteNonQuery();
                            break;
                        case "2":
                            sSql = "update aimposstackh set posdesc=@posdesc,remark=@remark,lasteditby=@lasteditby,lasteditdt=getdate() where posid=@posid";
                            myCommand.CommandText = sSql;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@posid", returnvalue);
                            myCommand.Parameters.AddWithValue("@posdesc", NNode.GetAttribute("posdesc"));
                            myCommand.Parameters.AddWithValue("@remark", NNode.GetAttribute("remark"));
                            myCommand.Parameters.AddWithValue("@lasteditby", NNode.GetAttribute("lasteditby"));
                            myCommand.ExecuteNonQuery();
                            break;
                        case "3":
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@posid", returnvalue);
                            myCommand.CommandText = "delete aimposstackh where posid=@posid";
                            myCommand.ExecuteNonQuery();
                            myCommand.CommandText = "delete aimposstacki where posid=@posid";
                            myCommand.ExecuteNonQuery();
                            break;
                    }

                    // Unlike the layout grid, detail rows are not wiped first: each one is changed
                    // only as its own editmode says. A header delete skips them, since all details
                    // are already gone.
                    if (editmode != "3")
                    {
                        myNodeList = xmldoc.SelectNodes("//z:row/z:row", nsmgr);
                        for (i = 0; i < myNodeList.Count; i++)
                        {
                            NNode = (XmlElement)myNodeList[i];

                            switch (NNode.GetAttribute("editmode"))
                            {
                                case "1":
                                    sSql = "insert aimposstacki(posid,sortno,stackqty,poscolor,remark,createby,lasteditby)  values(@posid,@sortno,@stackqty,@poscolor,@remark,@createby,@lasteditby)";
                                    myCommand.CommandText = sSql;
                                    myCommand.Parameters.Clear();
                                    // Inserted rows take posid from the header, not from the
                                    // detail row.
                                    myCommand.Parameters.AddWithValue("@posid", returnvalue);
                                    myCommand.Parameters.AddWithValue("@sortno", NNode.GetAttribute("sortno"));
                                    myCommand.Parameters.AddWithValue("@stackqty", TypeCheck.ToDouble(NNode.GetAttribute("stackqty")));
                                    myCommand.Parameters.AddWithValue("@poscolor", NNode.GetAttribute("poscolor"));
                                    myCommand.Parameters.AddWithValue("@remark", NNode.GetAttribute("remark"));
                                    myCommand.Parameters.AddWithValue("@createby", NNode.GetAttribute("createby"));
                                    myCommand.Parameters.AddWithValue("@lasteditby", NNode.GetAttribute("lasteditby"));
                                    myCommand.ExecuteNonQuery();
                                    break;
                                case "2":
                                    // Updates are keyed by seqno, and posid is taken from the
                                    // detail row's own attribute, so that attribute decides which
                                    // stack the row belongs to afterward.
                                    sSql = "update aimposstacki set posid=@posid,poscolor=@poscolor,stackqty=@stackqty,sortno=@sortno,remark=@remark,lasteditby=@lasteditby,lasteditdt=getdate() where seqno=@seqno";
                                    myCommand.CommandText = sSql;
                                    myCommand.Parameters.Clear();
                                    myCommand.Parameters.AddWithValue("@posid", NNode.GetAttribute("posid"));
                                    myCommand.Parameters.AddWithValue("@poscolor", NNode.GetAttribute("poscolor"));
                                    myCommand.Parameters.AddWithValue("@stackqty", TypeCheck.ToDouble(NNode.GetAttribute("stackqty")));
                                    myCommand.Parameters.AddWithValue("@sortno", NNode.GetAttribute("sortno"));
                                    myCommand.Parameters.AddWithValue("@remark", NNode.GetAttribute("remark"));
                                    myCommand.Parameters.AddWithValue("@lasteditby", NNode.GetAttribute("lasteditby"));
                                    myCommand.Parameters.AddWithValue("@seqno", NNode.GetAttribute("seqno"));
                                    myCommand.ExecuteNonQuery();
                                    break;
                                case "3":
                                    myCommand.Parameters.Clear();
                                    myCommand.Parameters.AddWithValue("@seqno", NNode.GetAttribute("seqno"));
                                    // Deletes match only seqno, so a detail row without seqno
                                    // removes nothing.
                                    myCommand.CommandText = "delete aimposstacki where seqno=@seqno";
                                    myCommand.ExecuteNonQuery();
                                    break;
                                // Rows with no editmode or an unknown one are left untouched, and
                                // continue moves on to the next row.
                                default:
                                    continue;
                            }
                        }
                    }

                    // The commit runs only after every header and detail statement has succeeded.
                    SqlHelper.SqlCommit(myCommand);
                    returnvalue2 = "ok:" + returnvalue;
                }

            }
            catch (Exception ex)
            {
                // Any failure, including a failing detail statement, rolls back the header change
                // as well.
                SqlHelper.SqlRollback(myCommand);
                returnvalue2 = ex.Message;
            }

            return returnvalue2;
        }
    }
}
