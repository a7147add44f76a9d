// Stand-in for the host application's Topos framework, which is not available here: only the
// members that the add-in in src/ calls, written from those calls. It compiles into the add-in's
// assembly (see README).
using System;
using System.Data;
using System.Data.OleDb;
using Sherpa.DataTierInterface;

namespace Topos.SwissMine.Layout
{
}

namespace Topos.DatabaseTypes
{
	/// <summary>
	/// The kinds of storage a Provider can be registered against.
	/// </summary>
	public enum ProviderType
	{
		File
	}
}

namespace Topos.ToposExceptions
{
	/// <summary>
	/// Raised by a BS tier to the host.
	/// </summary>
	public class BSTierException : Exception
	{
		public BSTierException(string message) : base(message)
		{
		}

		/// <summary>
		/// The flag is accepted as the host's callers pass it; the stand-in keeps only the message.
		/// </summary>
		public BSTierException(string message, bool flag) : base(message)
		{
		}

		public BSTierException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}

namespace Topos.Utility
{
	public class Utils
	{
		/// <summary>
		/// Rounds a value to the given number of significant figures, keeping trailing zeros.
		/// </summary>
		public static string FormatDoubleSigFigs(double value, int sigFigs)
		{
			int decimals = sigFigs - 1 - (int)Math.Floor(Math.Log10(Math.Abs(value)));
			if (decimals >= 0)
				return value.ToString("F" + decimals);
			double scale = Math.Pow(10, -decimals);
			return (Math.Round(value / scale) * scale).ToString();
		}
	}
}

namespace Topos.TPDBConnection
{
	/// <summary>
	/// Marks a connection whose registered location the user may override.
	/// </summary>
	public interface IUserConOverride
	{
	}

	/// <summary>
	/// A registered Database Authority.
	/// </summary>
	public abstract class DBConnection
	{
		public abstract string ConnectionString { get; }
	}

	/// <summary>
	/// A Jet connection to a dBASE file, whose path and file name the user may override.
	/// </summary>
	public class DBConAccess : DBConnection, IUserConOverride
	{
		private string mPath;
		private string mFilename;
		private bool mIsPathUserOverride;
		private bool mIsFilenameUserOverride;
		private string mPathUser;
		private string mFilenameUser;

		public DBConAccess(string path, string filename, bool isPathUserOverride, bool isFilenameUserOverride)
		{
			mPath = path;
			mFilename = filename;
			mIsPathUserOverride = isPathUserOverride;
			mIsFilenameUserOverride = isFilenameUserOverride;
		}

		public string Path
		{
			get { return mPath; }
		}

		public string Filename
		{
			get { return mFilename; }
		}

		public bool IsPathUserOverride
		{
			get { return mIsPathUserOverride; }
		}

		public bool IsFilenameUserOverride
		{
			get { return mIsFilenameUserOverride; }
		}

		public string PathUser
		{
			get { return mPathUser; }
			set { mPathUser = value; }
		}

		public string FilenameUser
		{
			get { return mFilenameUser; }
			set { mFilenameUser = value; }
		}

		/// <summary>
		/// Names the .dbf file, taking the user's path and file name where they are set.
		/// </summary>
		public override string ConnectionString
		{
			get
			{
				string file = System.IO.Path.Combine(mPathUser ?? mPath, (mFilenameUser ?? mFilename) + ".dbf");
				return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + file + ";Persist Security Info=False";
			}
		}
	}
}

namespace Topos.TPDataTier
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ToposDataTierProviderAttribute : Attribute
	{
		public ToposDataTierProviderAttribute(string description)
		{
		}
	}

	public class DataTierException : Exception
	{
		public DataTierException(string message) : base(message)
		{
		}

		public DataTierException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	/// <summary>
	/// The readers and writers a Provider hands out.
	/// </summary>
	public interface ITopos
	{
		IGetData GetSample();
		IGetData GetElements();
		IGetData GetRepeats();
		IGetData GetData21CFR();
		ICFR21 Get21CFR();
		IGetData GetDataJournal();
		IJournal GetJournal();
		IUser GetUser();
		IGenPurpose GetGenPurpose();
	}

	/// <summary>
	/// The storage format of a session.
	/// </summary>
	public abstract class Provider
	{
	}

	/// <summary>
	/// A Provider over an OLE DB connection, which the host sets from the registered DBConnection.
	/// </summary>
	public class ProviderAccess : Provider
	{
		private OleDbConnection mConnection;
		private bool mIsCriticalEncryption;

		public OleDbConnection Connection
		{
			get { return mConnection; }
			set { mConnection = value; }
		}

		public bool IsCriticalEncryption
		{
			get { return mIsCriticalEncryption; }
			set { mIsCriticalEncryption = value; }
		}
	}

	/// <summary>
	/// Loads the results of an OLE DB command into the table named TableName.
	/// </summary>
	public class MSAccessOLE
	{
		private OleDbConnection mConnection;
		private string mTableName;
		private string mPrimaryKey;
		private bool mRestrictConnectionErrorMsg;

		public MSAccessOLE(OleDbConnection connection)
		{
			mConnection = connection;
		}

		public OleDbConnection Connection
		{
			get { return mConnection; }
		}

		public string TableName
		{
			get { return mTableName; }
			set { mTableName = value; }
		}

		public string PrimaryKey
		{
			get { return mPrimaryKey; }
			set { mPrimaryKey = value; }
		}

		public bool RestrictConnectionErrorMsg
		{
			get { return mRestrictConnectionErrorMsg; }
			set { mRestrictConnectionErrorMsg = value; }
		}

		/// <summary>
		/// Fills the table named TableName, adding it and any missing columns, as a data adapter's Fill does.
		/// </summary>
		protected void LoadDataSet(DataSet dataSet, OleDbCommand command)
		{
			DataTable table = dataSet.Tables[mTableName] ?? dataSet.Tables.Add(mTableName);
			try
			{
				table.Load(command.ExecuteReader());
			}
			catch (OleDbException e)
			{
				throw new DataTierException("Failed loading " + mTableName + ": " + e.Message, e);
			}
		}
	}

	/// <summary>
	/// General purpose access, such as testing the connection.
	/// </summary>
	public class GenPurposeAccess : MSAccessOLE, IGenPurpose
	{
		public GenPurposeAccess(OleDbConnection connection) : base(connection)
		{
		}

		public void TestConnection()
		{
			try
			{
				Connection.Open();
			}
			catch (OleDbException e)
			{
				throw new DataTierException(e.Message, e);
			}
		}
	}
}
