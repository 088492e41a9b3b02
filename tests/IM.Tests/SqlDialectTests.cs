/*
 * Checks, through SqlClient, the behaviour the application relies on from SqlHelper: one empty
 * table for no rows, null versus DBNull scalars, case-insensitive comparison, and commit and
 * rollback. The second test inserts one aimviewuserinfo row, keeps it through a commit, restores
 * it after a rolled-back delete and finally deletes it for good, so its steps depend on each other
 * in order.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;
using Xunit;

namespace IM.Tests
{
	/// <summary>SqlHelper's rules, through SqlClient against the started database
	/// (the SQL Server replacement). Every test undoes what it writes.</summary>
	public class SqlDialectTests
	{
		static string Cs { get { return Host.DBStr; } }

		/// <summary>
		/// Builds a command on the connection and transaction of tx, reading parameters as
		/// alternating name, value pairs.
		/// </summary>
		static SqlCommand Cmd(SqlCommand tx, string sql, params object[] nameValues)
		{
			SqlCommand c = new SqlCommand(sql, tx.Connection, tx.Transaction);
			for (int i = 0; i < nameValues.Length; i += 2)
				c.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
			return c;
		}

		/// <summary>
		/// Fills a new DataSet and returns its first table.
		/// </summary>
		static DataTable Fill(SqlCommand c)
		{
			DataSet ds = new DataSet();
			new SqlDataAdapter(c).Fill(ds);
			return ds.Tables[0];
		}

		[Fact]
		public void ExecuteDatasetAlwaysHasATableAndExecuteScalarGivesNullForNoRow()
		{
			// Even with no matching user, the dataset holds exactly one table, and it is empty.
			DataSet ds = SqlHelper.ExecuteDataset(Cs, CommandType.Text, "select * from asyuser where userno=@u", new SqlParameter("@u", "nobody"));
			Assert.Single(ds.Tables);
			Assert.Equal(0, ds.Tables[0].Rows.Count);
			// No row gives null, while an aggregate over no rows gives one row holding DBNull.
			Assert.Null(SqlHelper.ExecuteScalar(Cs, CommandType.Text, "select top 1 userno from asyuser where userno=@u", new SqlParameter("@u", "nobody")));
			// count(*) comes back as int, so a cast to int on it is valid.
			Assert.IsType<int>(SqlHelper.ExecuteScalar(Cs, CommandType.Text, "select count(*) from asyuser"));
			Assert.Equal(DBNull.Value, SqlHelper.ExecuteScalar(Cs, CommandType.Text, "select max(createdt) from aimorderotinfoi where refno=@r", new SqlParameter("@r", "nobody")));
			// case-insensitive text comparison, as SQL Server's default collation
			Assert.NotNull(SqlHelper.ExecuteScalar(Cs, CommandType.Text, "select [password], userno from asyuser where userno=@u", new SqlParameter("@u", "SUPERVISOR")));
		}

		[Fact]
		public void CommitKeepsAndRollbackUndoes()
		{
			// GetTranCommand1 returns a command already bound to an open transaction.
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
			// A rollback after the commit has nothing left to undo, so the row stays.
			SqlHelper.SqlRollback(cmd);
			string count = "select count(*) from aimviewuserinfo where refno='TSQL-C' and display=1";
			Assert.Equal(1, SqlHelper.ExecuteScalar(Cs, CommandType.Text, count));

			cmd = SqlHelper.GetTranCommand1(Cs);
			cmd.CommandText = "delete aimviewuserinfo where refno='TSQL-C'";
			// The delete reports one row, but the rollback restores it, so the count stays 1.
			Assert.Equal(1, cmd.ExecuteNonQuery());
			SqlHelper.SqlRollback(cmd);
			Assert.Equal(1, SqlHelper.ExecuteScalar(Cs, CommandType.Text, count));

			// a failing statement leaves the transaction usable, as in SQL Server
			cmd = SqlHelper.GetTranCommand1(Cs);
			cmd.CommandText = "select nosuchcolumn from aimviewuserinfo";
			// The failing statement throws. The same command and transaction then still run the
			// delete and commit, leaving 0 rows.
			Assert.Throws<SqlException>(() => cmd.ExecuteScalar());
			cmd.CommandText = "delete aimviewuserinfo where refno='TSQL-C'";
			Assert.Equal(1, cmd.ExecuteNonQuery());
			SqlHelper.SqlCommit(cmd);
			Assert.Equal(0, SqlHelper.ExecuteScalar(Cs, CommandType.Text, count));

			// GetCommand1 gives a command without a transaction. A rollback on it and a second
			// EndCommand are expected not to throw.
			SqlCommand plain = SqlHelper.GetCommand1(Cs);
			plain.CommandText = "select count(*) from asyuser";
			Assert.True((int)plain.ExecuteScalar() >= 1);
			SqlHelper.SqlRollback(plain);
			SqlHelper.EndCommand(plain);
			SqlHelper.EndCommand(plain);
		}
	}
}
