/*
 * Reads and writes a header record in aimsetfieldh together with its detail rows in aimsetfieldi,
 * both keyed by refno. Getitem runs two parameterized queries and passes both result sets to
 * ConvertXml.AddChildNodes2, whose string it returns. SaveItem takes an XML document whose first
 * z:row element describes the header and whose nested z:row elements describe details. It applies
 * each row's editmode on one transaction command, then commits at the end or rolls back on
 * failure. Both methods report errors by returning the exception message instead of throwing.
 */
using System;
using System.Data ;
using System.Data.SqlClient;
using System.Xml;
using System.Linq ;
using renrato.Components.common;


namespace renrato.Components.IM
{
        public class VAimsetfields
    {
        public VAimsetfields()
        {
        }


        /// <summary>
        /// Returns the string built from the header query and the detail query for refno; a null
        /// refno is sent as an empty string, so both queries then look for refno = ''.
        /// </summary>
        public static string Getitem(string refno,string dbstr)
        {
                    try
                    {
                        string sqlstr = "select * from aimsetfieldh where refno=@refno"  ;
                        DataSet ds01 =    com.midarex.elvavan.DataAccessLayer.SqlHelper.ExecuteDataset(  dbstr     , CommandType.Text, sqlstr, new SqlParameter("@refno", refno ?? "") ) ;

                        // Details come back ordered by sortno, so the combined result lists fields
                        // in that order.
                        sqlstr =   "select * from aimsetfieldi where refno=@refno order by sortno"  ;
                         DataSet ds02 =     com.midarex.elvavan.DataAccessLayer.SqlHelper.ExecuteDataset(   dbstr   , CommandType.Text, sqlstr, new SqlParameter("@refno", refno ?? "")  ) ;
                         
                        return ConvertXml.AddChildNodes2(ds01, ds02 ); 
                    }
                    catch (Exception ex)
                    {
                        // Any failure, from either query or the conversion, comes back as the bare
                        // exception message in place of the normal result.
                        return ex.Message  ;
                    }

        }
        


        /// <summary>
        /// Saves one header and its details from xmldoc using the transaction command from
        /// GetTranCommand1. It returns "20" when the header has no refno, "ok:" plus the refno
        /// after commit, or the exception message after rollback. Example: a header with refno A1
        /// and editmode 2, plus two child rows with editmode 1 and 3, updates the header, inserts
        /// one detail under A1, deletes the other by seqno, commits and returns "ok:A1".
        /// </summary>
        public static string  SaveItem( XmlDocument  xmldoc ,string dbstr)
        {
            System.Data.SqlClient.SqlCommand   cmd = com.midarex.elvavan.DataAccessLayer.SqlHelper.GetTranCommand1(    dbstr    );

            try
            {
                XmlNamespaceManager nm = ConvertXml.getNamespaceManager(xmldoc.NameTable);
                // "//z:row" finds the first z:row in document order, which is the outer header
                // row; nested detail rows are selected later with a separate path.
                XmlElement xe = (XmlElement)xmldoc.SelectSingleNode("//z:row", nm);

                string refno = xe.GetAttribute("refno");

                string returnstr = "10";
                // GetAttribute gives an empty string for a missing attribute, so a header without
                // refno ends here; the transaction is rolled back before returning even though no
                // statement has run yet.
                if (refno == "" || refno == null)
                {
                    returnstr = "20";
                    com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlRollback (cmd  );
                    return returnstr;
                }
                else
                {             
                    string editmode = "";
                    string sqlstr = "";
                     
                    XmlNodeList xl;
                    editmode = xe.GetAttribute("editmode");
                    // editmode 1 inserts, 2 updates and 3 deletes; any other value, including a
                    // missing attribute, leaves the header unchanged but still lets the detail
                    // rows below be processed.
                    switch (editmode)
                    {
                        case "1":
                            sqlstr = "insert aimsetfieldh(refno,refdesc,remark,createby,lasteditby) values(@refno,@refdesc,@remark,@createby,@lasteditby)";
                            cmd.CommandText = sqlstr;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@refno", refno);
                            cmd.Parameters.AddWithValue("@refdesc", xe.GetAttribute("refdesc"));
                            cmd.Parameters.AddWithValue("@remark", xe.GetAttribute("remark"));
                            cmd.Parameters.AddWithValue("@createby", xe.GetAttribute("createby"));
                            cmd.Parameters.AddWithValue("@lasteditby", xe.GetAttribute("lasteditby"));
                            cmd.ExecuteNonQuery();
                            break;
                        case "2":
                            sqlstr = "update aimsetfieldh set " +
                                " refdesc=@refdesc" +
                                ",remark=@remark" +
                                    ",lasteditby=@lasteditby" +
                                ",lasteditdt=getdate()" +
                            " where refno=@refno";
                            cmd.CommandText = sqlstr;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@refdesc", xe.GetAttribute("refdesc"));
                            cmd.Parameters.AddWithValue("@remark", xe.GetAttribute("remark"));
                            cmd.Parameters.AddWithValue("@lasteditby", xe.GetAttribute("lasteditby"));
                            cmd.Parameters.AddWithValue("@refno", refno);
                            cmd.ExecuteNonQuery();
                            break;
                        case "3":
                            cmd.CommandText = "delete aimsetfieldh where refno=@refno";
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@refno", refno);
                            cmd.ExecuteNonQuery();

                            // The parameters are not cleared here, so @refno from the header
                            // delete is reused to remove every detail row with the same refno.
                            cmd.CommandText = "delete aimsetfieldi where refno=@refno";
                            cmd.ExecuteNonQuery();
                            break;
                    }
                    // After a delete the nested rows are skipped, since all details were already
                    // removed along with the header.
                    if (editmode != "3")
                    {
                    xl = xmldoc.SelectNodes("//z:row/z:row", nm);
                    // Each nested row is applied in document order on the same command, so all
                    // detail changes share the header's transaction.
                    for (int i = 0; i < xl.Count; i++)
                    {
                        xe = (System.Xml.XmlElement)xl[i];
                 
                        editmode = xe.GetAttribute("editmode");
                        switch (editmode)
                        {
                            case "1":

                                    sqlstr = "insert aimsetfieldi(refno,sortno,fieldno,fielddesc,fieldlen,remark,createby,lasteditby)  values(@refno,@sortno,@fieldno,@fielddesc,@fieldlen,@remark,@createby,@lasteditby)";
                                    cmd.CommandText = sqlstr;
                                    cmd.Parameters.Clear();
                                    // New details take refno from the header row, not from the
                                    // nested row's own attributes.
                                    cmd.Parameters.AddWithValue("@refno", refno);
                                    cmd.Parameters.AddWithValue("@sortno", xe.GetAttribute("sortno"));
                                    cmd.Parameters.AddWithValue("@fieldno", xe.GetAttribute("fieldno"));
                                    cmd.Parameters.AddWithValue("@fielddesc", xe.GetAttribute("fielddesc"));
                                    cmd.Parameters.AddWithValue("@fieldlen", TypeCheck.ToDouble(xe.GetAttribute("fieldlen")));
                                    cmd.Parameters.AddWithValue("@remark", xe.GetAttribute("remark"));
                                    cmd.Parameters.AddWithValue("@createby", xe.GetAttribute("createby"));
                                    cmd.Parameters.AddWithValue("@lasteditby", xe.GetAttribute("lasteditby"));
                                    cmd.ExecuteNonQuery();
                                    break;
                            case "2":
                                // Detail updates and deletes are keyed by seqno, so a nested row
                                // with editmode 2 or 3 needs its seqno attribute; the header refno
                                // is not part of these statements.
                                sqlstr = "update aimsetfieldi set " +
                                        " fieldno=@fieldno" +
                                        ",fielddesc=@fielddesc" +
                                        ",fieldlen=@fieldlen" +
                                        ",sortno=@sortno" +
                                        ",remark=@remark" +
                                        ",lasteditby=@lasteditby" +
                                        ",lasteditdt=getdate() " +
                                        "where seqno=@seqno";
                                    cmd.CommandText = sqlstr;
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.AddWithValue("@fieldno", xe.GetAttribute("fieldno"));
                                    cmd.Parameters.AddWithValue("@fielddesc", xe.GetAttribute("fielddesc"));
                                    cmd.Parameters.AddWithValue("@fieldlen", TypeCheck.ToDouble(xe.GetAttribute("fieldlen")));
                                    cmd.Parameters.AddWithValue("@sortno", xe.GetAttribute("sortno"));
                                    cmd.Parameters.AddWithValue("@remark", xe.GetAttribute("remark"));
                                    cmd.Parameters.AddWithValue("@lasteditby", xe.GetAttribute("lasteditby"));
                                    cmd.Parameters.AddWithValue("@seqno", xe.GetAttribute("seqno"));
                                    cmd.ExecuteNonQuery();
                                    break;
                            case "3":
                                    cmd.CommandText = "delete aimsetfieldi where seqno=@seqno";
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.AddWithValue("@seqno", xe.GetAttribute("seqno"));
                                cmd.ExecuteNonQuery();
                                break;
                        }
                         
                    }
                    }
                }
                     // Commit runs only after every statement has succeeded, and it is reached
                     // from the insert, update, delete and unmatched editmode paths alike.
                     com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlCommit (cmd  );
                    return   returnstr = "ok:" + refno  ;
            }


            catch (Exception ex)
            {
                // Any exception from reading the XML, from a statement or from the commit rolls
                // back all statements run on this command, and the message is returned as the
                // result.
                com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlRollback(cmd );
               return ex.Message ;
            }


        }
        
      

    }

        
  }
