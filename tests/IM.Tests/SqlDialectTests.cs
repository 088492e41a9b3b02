using System;
using System.Data;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;
using Xunit;

namespace IM.Tests
{
	/// <summary>SqlHelper's rules and the T-SQL dialect of the components, through SqlClient against the started database
	/// (the SQL Server replacement). Every test undoes what it writes.</summary>
	public class SqlDialectTests
	{
		static string Cs { get { return Host.DBStr; } }

		static SqlCommand Cmd(SqlCommand tx, string sql, params object[] nameValues)
		{
			SqlCommand c = new SqlCommand(sql, tx.Connection, tx.Transaction);
			for (int i = 0; i < nameValues.Length; i += 2)
				c.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
			return c;
		}

		static DataTable Fill(SqlCommand c)
		{
			DataSet ds = new DataSet();
			new SqlDataAdapter(c).Fill(ds);
			return ds.Tables[0];
		}

		[Fact]
		public void ExecuteDatasetAlwaysHasATableAndExecuteScalarGivesNullForNoRow()
		{
			DataSet ds = SqlHelper.ExecuteDataset(Cs, CommandType.Text, "select * from asyuser where userno=@u", new SqlParameter("@u", "nobody"));
			Assert.Single(ds.Tables);
			Assert.Equal(0, ds.Tables[0].Rows.Count);
			Assert.Null(SqlHelper.ExecuteScalar(Cs, CommandType.Text, "select top 1 userno from asyuser where userno=@u", new SqlParameter("@u", "nobody")));
			Assert.IsType<int>(SqlHelper.ExecuteScalar(Cs, CommandType.Text, "select count(*) from asyuser"));
			Assert.Equal(DBNull.Value, SqlHelper.ExecuteScalar(Cs, CommandType.Text, "select max(createdt) from aimorderotinfoi where refno=@r", new SqlParameter("@r", "nobody")));
			// case-insensitive text comparison, as SQL Server's default collation
			Assert.NotNull(SqlHelper.ExecuteScalar(Cs, CommandType.Text, "select [password], userno from asyuser where userno=@u", new SqlParameter("@u", "SUPERVISOR")));
		}

		[Fact]
		public void CommitKeepsAndRollbackUndoes()
		{
			SqlCommand cmd = SqlHelper.GetTranCommand1(Cs);
			cmd.CommandText = "insert aimviewuserinfo(funcno,refno,sortno,userno,display,lasteditby)values(@f,@r,@s,@u,@d,@l)";
			cmd.Parameters.AddWithValue("@f", "IM_TEST");
			cmd.Parameters.AddWithValue("@r", "TSQL-C");
			cmd.Parameters.AddWithValue("@s", "1");
			cmd.Parameters.AddWithValue("@u", "supervisor");
			cmd.Parameters.AddWithValue("@d", 1.0);
			cmd.Parameters.AddWithValue("@l", "t");
			Assert.Equal(1, cmd.ExecuteNonQuery());
			SqlHelper.SqlCommit(cmd);
			SqlHelper.SqlRollback(cmd);
			string count = "select count(*) from aimviewuserinfo where refno='TSQL-C' and display=1";
			Assert.Equal(1, SqlHelper.ExecuteScalar(Cs, CommandType.Text, count));

			cmd = SqlHelper.GetTranCommand1(Cs);
			cmd.CommandText = "delete aimviewuserinfo where refno='TSQL-C'";
			Assert.Equal(1, cmd.ExecuteNonQuery());
			SqlHelper.SqlRollback(cmd);
			Assert.Equal(1, SqlHelper.ExecuteScalar(Cs, CommandType.Text, count));

			// a failing statement leaves the transaction usable, as in SQL Server
			cmd = SqlHelper.GetTranCommand1(Cs);
			cmd.CommandText = "select nosuchcolumn from aimviewuserinfo";
			Assert.Throws<SqlException>(() => cmd.ExecuteScalar());
			cmd.CommandText = "delete aimviewuserinfo where refno='TSQL-C'";
			Assert.Equal(1, cmd.ExecuteNonQuery());
			SqlHelper.SqlCommit(cmd);
			Assert.Equal(0, SqlHelper.ExecuteScalar(Cs, CommandType.Text, count));

			SqlCommand plain = SqlHelper.GetCommand1(Cs);
			plain.CommandText = "select count(*) from asyuser";
			Assert.True((int)plain.ExecuteScalar() >= 1);
			SqlHelper.SqlRollback(plain);
			SqlHelper.EndCommand(plain);
			SqlHelper.EndCommand(plain);
		}

		[Fact]
		public void DialectOfTheComponents()
		{
			SqlCommand tx = SqlHelper.GetTranCommand1(Cs);
			try
			{
				Guid g = Guid.NewGuid();
				Cmd(tx, "insert asgInstantmaini(refno,seqno,Instant,seapartno,weight3,iflock,dodt)values(N'TSQL',@s,'1','SP1',1.5,'false','')", "@s", g).ExecuteNonQuery();
				Cmd(tx, "insert into asgInstantmaini (refno,Instant,seapartno,weight3,iflock) values ('TSQL','7','SP2',2,0)").ExecuteNonQuery();
				Cmd(tx, "insert asgInstantCushi(cushno,oseqno,weight3,iflock)values('TC1',@o,9.5,'1')", "@o", "{" + g.ToString().ToUpper() + "}").ExecuteNonQuery();

				DataTable t = Fill(Cmd(tx, "select *,orefno=a.refno from asgInstantmaini a where Instant<>'7' and a.refno='tsql' order by a.seapartno,a.instant"));
				Assert.Equal(1, t.Rows.Count);
				Assert.True(t.Columns.Contains("Instant"));
				Assert.Equal("Instant", t.Columns["Instant"].ColumnName);
				Assert.Equal(typeof(bool), t.Columns["iflock"].DataType);
				Assert.Equal(new DateTime(1900, 1, 1), t.Rows[0]["dodt"]);
				Assert.Equal("TSQL", t.Rows[0]["orefno"]);

				Assert.Equal("{" + g.ToString().ToUpper() + "}", Cmd(tx, "select '{'+convert(varchar(39),seqno)+'}' from asgInstantmaini where seqno=@s", "@s", g.ToString()).ExecuteScalar());
				Assert.Equal(1, Cmd(tx, "select count(*) from asgInstantmaini a where a.refno='TSQL' and exists(select oseqno from asgInstantCushi where '{'+convert(varchar(38),a.seqno)+'}'=oseqno)").ExecuteScalar());

				Assert.Equal(1, Cmd(tx, "UPDATE asgInstantmaini SET asgInstantmaini.weight3=b.weight3,asgInstantmaini.iflock=b.iflock,asgInstantmaini.remark=@cushno FROM asgInstantCushi b WHERE asgInstantmaini.seqno=b.oseqno and b.iflock<>0 and b.cushno=@cushno", "@cushno", "tc1").ExecuteNonQuery());
				t = Fill(Cmd(tx, "select weight3,iflock,remark,lname=isnull(remark,'') from asgInstantmaini where refno='TSQL' and iflock=1"));
				Assert.Equal(9.5, t.Rows[0]["weight3"]);
				Assert.Equal(true, t.Rows[0]["iflock"]);

				Assert.Equal(2, Cmd(tx, "update asgInstantmaini set iflock=case when weight3>5 then 1 else 0 end where refno='TSQL'").ExecuteNonQuery());
				Cmd(tx, "delete asgInstantCushi where cushno='TC1';update asgInstantmaini set iflock=0 where refno='TSQL' and Instant='7'").ExecuteNonQuery();
				Assert.Equal(0, Cmd(tx, "select count(*) from asgInstantCushi where cushno='TC1'").ExecuteScalar());

				t = Fill(Cmd(tx, "select a.seapartno,a.weight3,b.weight3,x=a.seapartno+'-'+a.Instant,n=1+2 from asgInstantmaini a left outer join asgInstantmaini b on a.seqno=b.seqno where a.refno='TSQL' and a.seapartno like '%' + @p + '%' order by a.seapartno", "@p", "sp"));
				Assert.Equal(2, t.Rows.Count);
				Assert.Equal("weight31", t.Columns[2].ColumnName);
				Assert.Equal("SP1-1", t.Rows[0]["x"]);
				Assert.Equal(3, t.Rows[0]["n"]);

				t = Fill(Cmd(tx, "select d=convert(varchar(10),dateadd(m,2-1,'2024-5-1'),121),w=datepart(dw,'2024-05-05'),m=month('2024-05-05'),dd=datediff(day,'2024-05-01','2024-05-05'),r=round(2.567,1),s=ltrim(rtrim('  a  '))"));
				Assert.Equal("2024-06-01", t.Rows[0]["d"]);
				Assert.Equal(1, t.Rows[0]["w"]);
				Assert.Equal(5, t.Rows[0]["m"]);
				Assert.Equal(4, t.Rows[0]["dd"]);
				Assert.Equal(2.6, Convert.ToDouble(t.Rows[0]["r"]), 6);
				Assert.Equal("a", t.Rows[0]["s"]);
			}
			finally
			{
				SqlHelper.SqlRollback(tx);
			}
			Assert.Equal(0, SqlHelper.ExecuteScalar(Cs, CommandType.Text, "select count(*) from asgInstantmaini where refno='TSQL'"));
		}
	}
}
