// Stand-in for System.Data.OleDb with the Jet "dBASE IV" driver: Mono does not implement OLE DB
// and there is no Jet here. It reads the dBASE files of the folder that the connection's Data
// Source names and runs the SELECT statements that src builds. It compiles into the add-in's
// assembly, where its types take the place of System.Data's (see README).
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
	public enum OleDbType
	{
		VarWChar = 202
	}

	public class OleDbException : DbException
	{
		public OleDbException(string message) : base(message)
		{
		}
	}

	public class OleDbParameter
	{
		private object mValue;

		public object Value
		{
			get { return mValue; }
			set { mValue = value; }
		}
	}

	/// <summary>
	/// The parameters of a command, bound by position whatever their names.
	/// </summary>
	public class OleDbParameterCollection : List<OleDbParameter>
	{
		public OleDbParameter Add(string name, OleDbType type, int size)
		{
			return Add(name, type);
		}

		public OleDbParameter Add(string name, OleDbType type)
		{
			OleDbParameter parameter = new OleDbParameter();
			Add(parameter);
			return parameter;
		}
	}

	public class OleDbConnection
	{
		private string mConnectionString;

		public OleDbConnection(string connectionString)
		{
			mConnectionString = connectionString;
		}

		public string ConnectionString
		{
			get { return mConnectionString; }
			set { mConnectionString = value; }
		}

		/// <summary>
		/// The folder of dBASE files that Data Source names.
		/// </summary>
		internal string DataSource
		{
			get
			{
				DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
				builder.ConnectionString = mConnectionString;
				object dataSource;
				return builder.TryGetValue("Data Source", out dataSource) ? (string)dataSource : "";
			}
		}

		/// <summary>
		/// Nothing is held open; this checks that the folder can be read.
		/// </summary>
		public void Open()
		{
			if (!Directory.Exists(DataSource))
				throw new OleDbException("'" + DataSource + "' is not a valid path.");
		}
	}

	/// <summary>
	/// A statement of the form SELECT col [AS alias], ... FROM table [alias] [WHERE condition],
	/// where a condition joins col op value (op one of =, &gt;=, &lt;=) and col IN (value, ...)
	/// with AND, OR and parentheses, and a value is a quoted text or a parameter (? or @Name).
	/// </summary>
	public class OleDbCommand
	{
		private static readonly Regex sToken = new Regex(@"`[^`]*`|\[[^\]]*\]|'(?:[^']|'')*'|@\w+|\?|>=|<=|[=(),.]|\w+");

		private string mCommandText;
		private OleDbConnection mConnection;
		private OleDbParameterCollection mParameters = new OleDbParameterCollection();

		private List<string> mTokens;
		private int mPos;
		private int mParam;
		private DataRow mRow;

		public OleDbCommand(string commandText, OleDbConnection connection)
		{
			mCommandText = commandText;
			mConnection = connection;
		}

		public OleDbParameterCollection Parameters
		{
			get { return mParameters; }
		}

		public IDataReader ExecuteReader()
		{
			mTokens = new List<string>();
			foreach (Match match in sToken.Matches(mCommandText))
				mTokens.Add(match.Value);
			mPos = 0;
			Expect("SELECT");
			List<string> columns = new List<string>();
			List<string> aliases = new List<string>();
			do
			{
				columns.Add(Name());
				aliases.Add(Accept("AS") ? Name() : columns[columns.Count - 1]);
			} while (Accept(","));
			Expect("FROM");
			DataTable file = ReadTable(Name());
			if (mPos < mTokens.Count && !Is("WHERE"))
				Name();
			int where = Accept("WHERE") ? mPos : -1;

			DataTable result = new DataTable();
			for (int c = 0; c < columns.Count; c++)
				result.Columns.Add(aliases[c], file.Columns[Column(file, columns[c])].DataType);
			foreach (DataRow row in file.Rows)
			{
				mRow = row;
				mPos = where;
				mParam = 0;
				if (where < 0 || Or())
				{
					DataRow resultRow = result.NewRow();
					for (int c = 0; c < columns.Count; c++)
						resultRow[c] = row[Column(file, columns[c])];
					result.Rows.Add(resultRow);
				}
			}
			return new DataTableReader(result);
		}

		#region Parsing and evaluation
		private bool Is(string keyword)
		{
			return mPos < mTokens.Count && string.Equals(mTokens[mPos], keyword, StringComparison.OrdinalIgnoreCase);
		}

		private bool Accept(string keyword)
		{
			if (!Is(keyword))
				return false;
			mPos++;
			return true;
		}

		private void Expect(string keyword)
		{
			if (!Accept(keyword))
				throw new OleDbException("Syntax error: '" + keyword + "' expected in " + mCommandText);
		}

		private string Next()
		{
			if (mPos >= mTokens.Count)
				throw new OleDbException("Syntax error: unexpected end of " + mCommandText);
			return mTokens[mPos++];
		}

		/// <summary>
		/// A name, with its quotes taken off and any table alias in front of it dropped.
		/// </summary>
		private string Name()
		{
			string name = Next().Trim('`', '[', ']');
			return Accept(".") ? Name() : name;
		}

		private static int Column(DataTable table, string name)
		{
			int column = table.Columns.IndexOf(name);
			if (column < 0)
				throw new OleDbException("No value given for one or more required parameters: " + name);
			return column;
		}

		private bool Or()
		{
			bool result = And();
			while (Accept("OR"))
				result = And() | result;
			return result;
		}

		private bool And()
		{
			bool result = Condition();
			while (Accept("AND"))
				result = Condition() & result;
			return result;
		}

		private bool Condition()
		{
			if (Accept("("))
			{
				bool inner = Or();
				Expect(")");
				return inner;
			}
			object field = mRow[Column(mRow.Table, Name())];
			if (Accept("IN"))
			{
				Expect("(");
				bool found = false;
				do
					found = Compare(field, Value()) == 0 | found;
				while (Accept(","));
				Expect(")");
				return found;
			}
			string op = Next();
			int? order = Compare(field, Value());
			switch (op)
			{
				case "=":
					return order == 0;
				case ">=":
					return order >= 0;
				case "<=":
					return order <= 0;
			}
			throw new OleDbException("Syntax error: unknown operator '" + op + "' in " + mCommandText);
		}

		/// <summary>
		/// A quoted text, or the value of the next parameter in order.
		/// </summary>
		private object Value()
		{
			string token = Next();
			if (token.StartsWith("'"))
				return token.Substring(1, token.Length - 2).Replace("''", "'");
			if (token != "?" && !token.StartsWith("@"))
				throw new OleDbException("Syntax error: value expected at '" + token + "' in " + mCommandText);
			if (mParam >= mParameters.Count)
				throw new OleDbException("No value given for one or more required parameters.");
			return mParameters[mParam++].Value;
		}

		/// <summary>
		/// Compares as numbers where the field is numeric, else as text ignoring case, as Jet does;
		/// null where either side is null.
		/// </summary>
		private static int? Compare(object field, object value)
		{
			if (field == DBNull.Value || field == null || value == DBNull.Value || value == null)
				return null;
			if (field is double)
				return ((double)field).CompareTo(Convert.ToDouble(value, CultureInfo.InvariantCulture));
			return string.Compare(field.ToString(), value.ToString(), StringComparison.OrdinalIgnoreCase);
		}
		#endregion

		#region dBASE file
		/// <summary>
		/// Reads the dBASE file of the named table: character fields as text without trailing
		/// blanks, numeric and float fields as double, blank fields as null, deleted records left out.
		/// </summary>
		private DataTable ReadTable(string tableName)
		{
			string folder = mConnection.DataSource;
			string path = null;
			if (Directory.Exists(folder))
				foreach (string file in Directory.GetFiles(folder))
					if (string.Equals(Path.GetFileName(file), tableName + ".dbf", StringComparison.OrdinalIgnoreCase))
						path = file;
			if (path == null)
				throw new OleDbException("The Microsoft Jet database engine could not find the object '" + tableName + "'.");

			byte[] data = File.ReadAllBytes(path);
			Encoding encoding = Encoding.GetEncoding("iso-8859-1");
			int recordCount = BitConverter.ToInt32(data, 4);
			int headerLength = BitConverter.ToInt16(data, 8);
			int recordLength = BitConverter.ToInt16(data, 10);
			DataTable table = new DataTable(tableName);
			List<int> widths = new List<int>();
			for (int field = 32; data[field] != 0x0D; field += 32)
			{
				string name = encoding.GetString(data, field, 11);
				char type = (char)data[field + 11];
				table.Columns.Add(name.Substring(0, name.IndexOf('\0')), type == 'N' || type == 'F' ? typeof(double) : typeof(string));
				widths.Add(data[field + 16]);
			}
			for (int record = 0; record < recordCount; record++)
			{
				int at = headerLength + record * recordLength;
				if (data[at++] == '*')
					continue;
				DataRow row = table.NewRow();
				for (int c = 0; c < widths.Count; at += widths[c], c++)
				{
					string text = encoding.GetString(data, at, widths[c]).TrimEnd();
					if (text.Trim().Length == 0)
						row[c] = DBNull.Value;
					else if (table.Columns[c].DataType == typeof(double))
						row[c] = double.Parse(text, CultureInfo.InvariantCulture);
					else
						row[c] = text;
				}
				table.Rows.Add(row);
			}
			return table;
		}
		#endregion
	}
}
