using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace com.midarex.elvavan.DataAccessLayer
{
	/// <summary>
	/// The data access of the components: DataSets and scalars on a connection of their own, and commands on an open
	/// connection, with a transaction (GetTranCommand1, ended by SqlCommit or SqlRollback) or without (GetCommand1, ended by EndCommand).
	/// </summary>
	public sealed class SqlHelper
	{
		private SqlHelper() {}

		public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText)
		{
			return ExecuteDataset(connectionString, commandType, commandText, (SqlParameter[])null);
		}

		public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			using (SqlConnection connection = new SqlConnection(connectionString))
			{
				SqlCommand command = new SqlCommand(commandText, connection);
				command.CommandType = commandType;
				AttachParameters(command, commandParameters);
				DataSet ds = new DataSet();
				new SqlDataAdapter(command).Fill(ds);
				if (ds.Tables.Count == 0)
					ds.Tables.Add();
				command.Parameters.Clear();
				return ds;
			}
		}

		/// <summary>Runs a stored procedure with the values given to its parameters in their order.</summary>
		public static DataSet ExecuteDataset(string connectionString, string spName, params object[] parameterValues)
		{
			StringBuilder text = new StringBuilder("exec " + spName);
			SqlParameter[] parameters = new SqlParameter[parameterValues == null ? 0 : parameterValues.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				text.Append(i == 0 ? " " : ",").Append("@P" + (i + 1));
				parameters[i] = new SqlParameter("@P" + (i + 1), parameterValues[i] ?? DBNull.Value);
			}
			return ExecuteDataset(connectionString, CommandType.Text, text.ToString(), parameters);
		}

		/// <summary>The first column of the first row, or null when there is no row.</summary>
		public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			using (SqlConnection connection = new SqlConnection(connectionString))
			{
				connection.Open();
				SqlCommand command = new SqlCommand(commandText, connection);
				command.CommandType = commandType;
				AttachParameters(command, commandParameters);
				object result = command.ExecuteScalar();
				command.Parameters.Clear();
				return result;
			}
		}

		/// <summary>A command on a new open connection with a transaction begun on it.</summary>
		public static SqlCommand GetTranCommand1(string connectionString)
		{
			SqlCommand command = GetCommand1(connectionString);
			command.Transaction = command.Connection.BeginTransaction();
			return command;
		}

		/// <summary>A command on a new open connection, without a transaction.</summary>
		public static SqlCommand GetCommand1(string connectionString)
		{
			SqlConnection connection = new SqlConnection(connectionString);
			connection.Open();
			SqlCommand command = connection.CreateCommand();
			command.CommandType = CommandType.Text;
			return command;
		}

		/// <summary>Closes the command's connection; a second call does nothing.</summary>
		public static void EndCommand(SqlCommand command)
		{
			if (command == null || command.Connection == null)
				return;
			command.Connection.Dispose();
		}

		/// <summary>Commits the command's transaction and closes its connection.</summary>
		public static void SqlCommit(SqlCommand command)
		{
			command.Transaction.Commit();
			EndCommand(command);
		}

		/// <summary>Undoes the command's transaction where one is still open, and closes its connection; never throws.</summary>
		public static void SqlRollback(SqlCommand command)
		{
			try
			{
				if (command != null && command.Transaction != null && command.Transaction.Connection != null)
					command.Transaction.Rollback();
			}
			catch (Exception) {}
			try { EndCommand(command); }
			catch (Exception) {}
		}

		private static void AttachParameters(SqlCommand command, SqlParameter[] commandParameters)
		{
			if (commandParameters == null)
				return;
			foreach (SqlParameter p in commandParameters)
			{
				if (p == null)
					continue;
				if (p.Value == null && (p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput))
					p.Value = DBNull.Value;
				command.Parameters.Add(p);
			}
		}
	}
}
