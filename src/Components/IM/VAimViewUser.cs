/*
 * Keeps, per record identified by a function code and reference number, the list of users allowed
 * to view it in the aimviewuserinfo table. GetUser reads one header row and all user rows for the
 * pair and returns the XML that ConvertXml.AddChildNodes builds from them. SaveUser takes that
 * shape back: the first z:row supplies the key, and its nested z:row elements become the new list,
 * written in one transaction. CheckUser answers whether a user may view the record. DesEncrypt and
 * DesDecrypt are a matching DES pair that share a configured key and a fixed IV and pass Base64
 * text between them.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using System.Web.SessionState;
using renrato.Components.common;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.IM
{
    /// <summary>
    /// All members are static and the class holds no state, so every call gets its connection from
    /// the DBStr it is passed.
    /// </summary>
    public class VAimViewUser
    {
        public VAimViewUser()
        {
        }

        
        /// <summary>
        /// Returns the XML text, or the word "error" if any step throws. A null funcno or refno is
        /// sent as an empty string, which matches no rows rather than failing.
        /// </summary>
        public static string GetUser(string funcno, string refno, string DBStr)
        {
            XmlDocument mydom = new XmlDocument();
            try
            {
                // The top 1 row is passed first to ConvertXml.AddChildNodes and the full user list
                // second. When nothing matches, both tables are empty.
                string sqlstr = "select top 1 funcno,refno from aimviewuserinfo where funcno=@funcno and refno=@refno";
                DataSet dataset1 = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, sqlstr, new SqlParameter[] { new SqlParameter("@funcno", funcno ?? ""), new SqlParameter("@refno", refno ?? "") });

                // The left outer join keeps user rows whose userno has no asyuser entry; their
                // username comes back null.
                sqlstr = "select a.*,b.lname as username from aimviewuserinfo a left outer join asyuser b on a.userno=b.userno  where funcno=@funcno and refno=@refno";
                DataSet ds = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, sqlstr, new SqlParameter[] { new SqlParameter("@funcno", funcno ?? ""), new SqlParameter("@refno", refno ?? "") });
                mydom = ConvertXml.AddChildNodes(dataset1, ds);
                dataset1.Dispose(); ds.Dispose();
                return mydom.InnerXml;
            }
            catch
            {
                return "error";
            }

        }
        /// <summary>
        /// Replaces the whole viewer list for one funcno/refno pair: it deletes the old rows, then
        /// inserts one row per nested z:row. Returns "ok:" plus refno, or "10" after a rollback on
        /// any exception, including a document with no z:row.
        /// </summary>
        public static string SaveUser(XmlDocument lDom, string DBStr)
        {
            XmlElement xe;
            string refno = "";
            string funcno = "";
            SqlCommand dbcom = SqlHelper.GetTranCommand1(DBStr);
            try
            {
                dbcom.CommandType = CommandType.Text;
                XmlNamespaceManager xmlnsManager = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                xe = (XmlElement)lDom.SelectSingleNode("//z:row", xmlnsManager);

                refno = xe.GetAttribute("refno");
                funcno = xe.GetAttribute("funcno");
                // The delete runs whatever the editmode is, so editmode "3" leaves the pair with
                // no viewers at all.
                dbcom.CommandText = "delete aimviewuserinfo where funcno=@funcno and refno=@refno";
                dbcom.Parameters.AddWithValue("@funcno", funcno);
                dbcom.Parameters.AddWithValue("@refno", refno);
                dbcom.ExecuteNonQuery();

                // The pattern matches only z:row elements whose parent is a z:row, so the outer
                // header row is never inserted as a user.
                XmlNodeList xn = lDom.SelectNodes("//z:row/z:row", xmlnsManager);
                if (xe.GetAttribute("editmode") != "3")
                {
                    for (int i = 0; i < xn.Count; i++)
                    {
                        xe = (XmlElement)xn[i];
                        // The same command is reused for every insert, so its parameters must be
                        // cleared first. Otherwise AddWithValue would add a second @funcno and the
                        // command would fail.
                        dbcom.Parameters.Clear();
                        dbcom.Parameters.AddWithValue("@funcno", funcno);
                        dbcom.Parameters.AddWithValue("@refno", refno);
                        dbcom.Parameters.AddWithValue("@sortno", xe.GetAttribute("sortno"));
                        dbcom.Parameters.AddWithValue("@userno", xe.GetAttribute("userno"));
                        dbcom.Parameters.AddWithValue("@display", xe.GetAttribute("display"));
                        dbcom.Parameters.AddWithValue("@lasteditby", xe.GetAttribute("lasteditby"));
                        dbcom.CommandText = "insert aimviewuserinfo(funcno,refno,sortno,userno,display,lasteditby)values(@funcno,@refno,@sortno,@userno,@display,@lasteditby)";
                        dbcom.ExecuteNonQuery();
                    }
                }
                // The commit comes only after every insert, so a failure partway also rolls back
                // the delete and the old list survives.
                SqlHelper.SqlCommit(dbcom);
                return "ok:" + refno;
            }
            catch (Exception e)
            {
                SqlHelper.SqlRollback(dbcom);
                string str = e.Message;
                return "10";
            }
        }
        /// <summary>
        /// 检查人员查看权限
        /// </summary>
        public static string CheckUser(string funcno, string refno, string userno, string DBStr)
        {

            SqlCommand dbcom = SqlHelper.GetCommand1(DBStr);
            string str;
            try
            {
                // A user named supervisor, compared after trimming and ignoring case, is allowed
                // without a query. A null userno throws here and yields "error".
                if (userno.Trim().ToLower() == "supervisor")
                {
                    return "one";//单据创建人员，查看人员，主管操作权限
                }
                else
                {

                    dbcom.CommandText = "select * from aimviewuserinfo where funcno=@funcno and refno=@refno and userno=@userno and display=1";
                    dbcom.Parameters.AddWithValue("@funcno", funcno ?? "");
                    dbcom.Parameters.AddWithValue("@refno", refno ?? "");
                    dbcom.Parameters.AddWithValue("@userno", userno);
                    // ExecuteScalar gives null only when no row matches, so a user with no
                    // display=1 row for this pair gets "none".
                    if (dbcom.ExecuteScalar() == null)
                    {
                        str = "none";//没有权限
                    }
                    else
                    {
                        str = "one";//有权限                        

                    }

                    return str;

                }

            }
            catch
            {
                return "error";
            }
            finally
            {
                // Runs on every path, the early supervisor return included, so the command is
                // always handed back to SqlHelper.
                SqlHelper.EndCommand(dbcom);
            }
        }
        /// <summary>
        /// The key comes from the VAimViewUser.DesKey app setting and is left-padded with spaces to
        /// 8 characters; DES accepts only an 8-byte key. A missing setting, or a key whose UTF-8
        /// form is not 8 bytes, throws, and the exception message is returned in place of
        /// ciphertext.
        /// </summary>
        public static string DesEncrypt(string strText)
        {
            string byKey = ConfigurationManager.AppSettings["VAimViewUser.DesKey"];
            // The IV is fixed, so the same text and key always give the same output. DesDecrypt
            // uses the same bytes.
            byte[] Iv = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };

            try
            {

                byte[] byKey1 = System.Text.Encoding.UTF8.GetBytes(byKey.PadLeft(8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = Encoding.UTF8.GetBytes(strText);




                MemoryStream ms = new MemoryStream();

                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(byKey1, Iv), CryptoStreamMode.Write);

                cs.Write(inputByteArray, 0, inputByteArray.Length);

                // FlushFinalBlock pads and writes the last block. Without it, ms would lack the
                // final 8 bytes of ciphertext.
                cs.FlushFinalBlock();

                return System.Convert.ToBase64String(ms.ToArray());

            }
            catch (Exception e)
            {
                return e.Message;
            }


        }

        /// <summary>
        /// Reverses DesEncrypt and needs the same app-setting key. Text that is not Base64, or was
        /// encrypted with another key, throws, and the exception's message is returned.
        /// </summary>
        public static string DesDecrypt(string strText)
        {
            try
            {
                string byKey = ConfigurationManager.AppSettings["VAimViewUser.DesKey"];
                byte[] Iv = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
                byte[] inputByteArray = new byte[strText.Length];
                byte[] byKey1 = System.Text.Encoding.UTF8.GetBytes(byKey.PadLeft(8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();



                inputByteArray = Convert.FromBase64String(strText);

                MemoryStream ms = new MemoryStream();

                // In write mode the ciphertext is pushed through the decryptor and the plaintext
                // collects in ms.
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(byKey1, Iv), CryptoStreamMode.Write);

                cs.Write(inputByteArray, 0, inputByteArray.Length);

                cs.FlushFinalBlock();

                return Encoding.UTF8.GetString(ms.ToArray());
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
    }
}
