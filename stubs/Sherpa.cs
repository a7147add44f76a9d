// Stand-in for the host application's Sherpa framework, which is not available here: only the
// members that the add-in in src/ calls, written from those calls, and in BSTier the host's part
// that drives a BS tier through a session. It compiles into the add-in's assembly (see README).
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Topos.DatabaseTypes;
using Topos.TPDataTier;
using Topos.TPDBConnection;
using Sherpa.BSTierInterface;

namespace Sherpa.Setup.SelectManualTarget
{
}

namespace Sherpa.Setup.DarkOffset
{
}

namespace Sherpa.BSTierInterface
{
	/// <summary>
	/// Query parameters that can be persisted.
	/// </summary>
	public interface ISetupParams
	{
		void Save(Stream stream);
	}

	/// <summary>
	/// The query setup user interface of a BS tier.
	/// </summary>
	public interface IBSTierSetup
	{
		DialogResult ShowDialog();
	}
}

namespace Sherpa.DataTierInterface
{
	/// <summary>
	/// Reads (and deletes) data of one table for a session or for the query browser.
	/// </summary>
	public interface IGetData
	{
		bool RestrictConnectionErrorMsg { get; set; }
		void GetSessionData(DataSet dataSet, ISetupParams brParam);
		void GetBrowserData(DataSet dataSet, ISetupParams brParam);
		void DeleteBrowser(DataSet dataSet, ISetupParams brParam);
		void DeleteData(DataSet dataSet, ISetupParams brParam);
	}

	public interface IGenPurpose
	{
		bool RestrictConnectionErrorMsg { get; set; }
		void TestConnection();
	}

	public interface ICFR21
	{
	}

	public interface IJournal
	{
	}

	public interface IUser
	{
	}

	/// <summary>
	/// Query parameters common to the browsers: the date range and the picked sample IDs.
	/// </summary>
	[Serializable]
	public abstract class BrowserParam : ISetupParams, ISerializable
	{
		private DateTime mStartDate = DateTime.Now;
		private DateTime mEndDate = DateTime.Now;
		private ArrayList mSampleIDs = new ArrayList();

		protected BrowserParam()
		{
		}

		protected BrowserParam(SerializationInfo info, StreamingContext ctxt)
		{
			mStartDate = info.GetDateTime("StartDate");
			mEndDate = info.GetDateTime("EndDate");
			mSampleIDs = (ArrayList)info.GetValue("SampleIDs", typeof(ArrayList));
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			info.AddValue("StartDate", mStartDate);
			info.AddValue("EndDate", mEndDate);
			info.AddValue("SampleIDs", mSampleIDs);
		}

		public abstract void Save(Stream stream);

		public DateTime StartDate
		{
			get { return mStartDate; }
			set { mStartDate = value; }
		}

		public DateTime EndDate
		{
			get { return mEndDate; }
			set { mEndDate = value; }
		}

		public ArrayList SampleIDs
		{
			get { return mSampleIDs; }
		}
	}
}

namespace Sherpa.SherpaBSTier
{
	/// <summary>
	/// Marks the class of an add-in assembly that hands out its BS tiers.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class SherpaBSTierProviderAttribute : Attribute
	{
		public SherpaBSTierProviderAttribute(string description)
		{
		}
	}

	public interface IAddInMgr
	{
		BSTier GetBSTier(BSTierInfo bsTierInfo);
		ArrayList GetDataTypeList();
		byte[] GetWhat();
	}

	/// <summary>
	/// Names the data type whose BS tier the host asks for.
	/// </summary>
	public class BSTierInfo
	{
		private string mDataTypeName;

		public BSTierInfo(string dataTypeName)
		{
			mDataTypeName = dataTypeName;
		}

		public string DataTypeName
		{
			get { return mDataTypeName; }
		}
	}

	public enum AcquisitionType
	{
		ACQUIRE,
		SIMULATE,
		APPEND,
		REQUERY
	}

	/// <summary>
	/// Business Services tier of a session. The public Establish, Setup and Acquire calls are the
	/// host's part: they run the members that an add-in overrides in the order the host does.
	/// </summary>
	public abstract class BSTier
	{
		protected bool mRequeryEnable;
		protected bool mAppendEnable;
		protected AcquisitionType mAcquisitionType;
		protected DataSet mDataSet;

		protected abstract Provider ProviderRef { get; }
		protected abstract void EstablishDataTiers();
		protected abstract void EstablishDepSessionObjects();
		public abstract bool EstablishUserOverride(IUserConOverride iUserConOverride, DBConnection dbCon);
		protected abstract IBSTierSetup InvokeBSTierSetup();
		protected abstract ISetupParams EstablishSetupParams();
		protected abstract ISetupParams EstablishSetupParams(Stream stream);
		protected abstract DataSet GetData();
		public abstract DataSet GetBrowserData();
		public abstract void EstablishProvider(DBConnection dbCon);
		public abstract ProviderType[] GetProviderList();
		public abstract void TestConnection();
		public abstract object GetDepSessionObject();

		/// <summary>
		/// Adds the relation unless the data set already holds one of that name.
		/// </summary>
		protected void AddRelation(DataSet ds, string parentTable, string parentCol, string childTable, string childCol,
			string name, bool createConstraints)
		{
			if (!ds.Relations.Contains(name))
				ds.Relations.Add(name, ds.Tables[parentTable].Columns[parentCol], ds.Tables[childTable].Columns[childCol], createConstraints);
		}

		/// <summary>
		/// Establishes the session on the registered connection, with new query parameters or
		/// with those read from a saved query when setupStream is given.
		/// </summary>
		public void Establish(DBConnection dbCon, Stream setupStream)
		{
			EstablishProvider(dbCon);
			Connect(dbCon);
			if (setupStream == null)
				EstablishSetupParams();
			else
				EstablishSetupParams(setupStream);
			EstablishDataTiers();
			EstablishDepSessionObjects();
			if (EstablishUserOverride(dbCon as IUserConOverride, dbCon))
				Connect(dbCon);
		}

		private void Connect(DBConnection dbCon)
		{
			((ProviderAccess)ProviderRef).Connection = new OleDbConnection(dbCon.ConnectionString);
		}

		/// <summary>
		/// Shows the query setup.
		/// </summary>
		public DialogResult Setup()
		{
			return InvokeBSTierSetup().ShowDialog();
		}

		/// <summary>
		/// Gets the session data and keeps it as the session's.
		/// </summary>
		public DataSet Acquire(AcquisitionType acquisitionType)
		{
			mAcquisitionType = acquisitionType;
			mDataSet = GetData();
			return mDataSet;
		}
	}
}
