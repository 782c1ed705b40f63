// Stand-in for Jet/Access (Microsoft.Jet.OLEDB.4.0): Mono's System.Data.OleDb throws "OleDb is not
// implemented", and Jet cannot be had here. This replacement holds only the members that the PELVAZA
// code calls and hands them on to SQLite through Mono.Data.Sqlite. The .mdb file is an SQLite
// database made from "Patent Classification Database.sql". It is compiled into each project that
// uses OleDb, so that its types stand before System.Data's (CS0436 is silenced).
namespace System.Data.OleDb
{
	using System.Collections.Generic;
	using System.IO;
	using Mono.Data.Sqlite;

	public class OleDbConnection
	{
		private string			strConnectionString;
		internal SqliteConnection	connection = null;

		public OleDbConnection() : this("")
		{
		}

		public OleDbConnection(string strConnectionString)
		{
			this.strConnectionString = strConnectionString;
		}

		public ConnectionState State
		{
			get { return connection == null ? ConnectionState.Closed : connection.State; }
		}

		public void Open()
		{
			string				strFile = "";

			// Only the Data Source is read from the Jet connection string; backslashes become "/".
			foreach (string strPart in strConnectionString.Split(';'))
			{
				if (strPart.Trim().StartsWith("Data Source=", StringComparison.OrdinalIgnoreCase))
				{
					strFile = strPart.Substring(strPart.IndexOf("=") + 1).Trim().Replace("\\", "/");
				}
			}

			// Jet refuses a missing file, where SQLite would make a new one.
			if (! File.Exists(strFile))
			{
				throw new FileNotFoundException("Could not find file '" + strFile + "'.", strFile);
			}

			SqliteConnection	sqliteConnection = new SqliteConnection("Data Source=" + strFile + ";Default Timeout=30");

			// As with Jet, a file that is not a database fails to open and leaves the connection closed.
			sqliteConnection.Open();
			connection = sqliteConnection;
		}

		public void Close()
		{
			if (connection != null)
			{
				connection.Close();
			}
		}
	}

	public class OleDbParameter
	{
		internal object			value;

		/// <summary>
		/// The name is a label only: OLE DB binds the ? marks by position.
		/// </summary>
		public OleDbParameter(string strName, object value)
		{
			this.value = value;
		}
	}

	public class OleDbParameterCollection : List<OleDbParameter>
	{
		public OleDbParameter AddWithValue(string strName, object value)
		{
			OleDbParameter		parameter = new OleDbParameter(strName, value);

			Add(parameter);
			return parameter;
		}
	}

	public class OleDbCommand
	{
		private string			strSQL;
		private OleDbConnection	connection;
		public OleDbParameterCollection	Parameters = new OleDbParameterCollection();

		public OleDbCommand(string strSQL, OleDbConnection connection)
		{
			this.strSQL = strSQL;
			this.connection = connection;
		}

		private SqliteCommand CreateCommand()
		{
			SqliteCommand		command = new SqliteCommand(strSQL, connection.connection);

			// Unnamed SQLite parameters fill the ? marks in order, as OLE DB does.
			foreach (OleDbParameter parameter in Parameters)
			{
				SqliteParameter		sqliteParameter = new SqliteParameter();

				sqliteParameter.Value = parameter.value;
				command.Parameters.Add(sqliteParameter);
			}

			return command;
		}

		public object ExecuteScalar()
		{
			return CreateCommand().ExecuteScalar();
		}

		public int ExecuteNonQuery()
		{
			return CreateCommand().ExecuteNonQuery();
		}

		public OleDbDataReader ExecuteReader()
		{
			return new OleDbDataReader(CreateCommand().ExecuteReader());
		}
	}

	public class OleDbDataReader
	{
		private SqliteDataReader	reader;

		internal OleDbDataReader(SqliteDataReader reader)
		{
			this.reader = reader;
		}

		public bool Read()
		{
			return reader.Read();
		}

		public void Close()
		{
			reader.Close();
		}

		public string GetString(int i)
		{
			return reader.GetString(i);
		}

		public int GetInt32(int i)
		{
			return reader.GetInt32(i);
		}
	}
}
