/// <summary>
///		Business Services Tier, is responsible for establishing, and retrieving the Session data. Note,
///		the Session data is represented by a System.Data.DataSet object.
/// </summary>
/// <remarks>
///		This object should be invoked when the user selects an existing Acquisition Session. The 
///		Acquisition Session is registered with a name and a storage type, which associates it with
///		a local Provider tied to a Database Authority that defines the underlying storage. Reference
///		the Sherpa.AcqDBConnection INI files for specific registration entries.
///		The process for establishing the Acquisition Session data occurs in the following manner:
///		1) the data source for the session is used to establish a Provider that represents the underlying
///		storage format. This Provider will become the reference during the active session.
///		2) the user selects the appropriate setup manager, which is used to create a ISetup reference
///		supporting the storage format. The ISetup object contains the various application specific parameters
///		necessary for retrieving the data.
///		3) application queries for the Session data, which builds an in-memory relational dataset. The base
///		methods establish a simple table for containing name and acquisition time, which are tied to other
///		ad-hoc tables via a foreign key. This basic structure fulfills the generic requirement methods, 
///		leaving the specific sub-class application to add additional tables and columns as the distinct acquisition
///		architecture dictates.
/// </remarks>
using System;
using System.IO;
using System.Data;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

using Topos;
using Topos.Utility;
using Topos.SwissMine.Layout;
using Topos.TPDBConnection;
using Topos.ToposExceptions;
using Topos.DatabaseTypes;
using DatabaseTypes = Topos.DatabaseTypes;
using Topos.TPDataTier;

using Sherpa;
using Sherpa.SherpaBSTier;
using Sherpa.DataTierInterface;
using Sherpa.BSTierInterface;
using Sherpa.Setup.SelectManualTarget;
using Sherpa.Setup.DarkOffset;

namespace TSpecDOS.Data
{
	/// <summary>
	/// This class builds the session DataSet in three linked layers. Samples link to ElementLines
	/// by ELEMLINK, and ElementLines link to Repeats by ElemID. A temporary RepeatsTmp table is
	/// used only while the repeats are built.
	/// </summary>
	public class BSTSamplesDB :BSTier
	{	
		private ProviderTSpecDBase		mProviderDB;
		private IGetData				mIGetSample;
		private IGetData				mIGetElem;
		private IGetData				mIGetRpt;
		private ISetupParams			mISetupParams;

		private DataTable				mSplTbl;
		private DataTable				mElemTbl;
		private DataTable				mRptTbl;
		private DataTable				mRptTblTmp;
		/// <summary>
		/// This is the index of the first sample row added by the current GetData call. It is 0 for
		/// a new DataSet and equals the previous row count on an append or requery.
		/// </summary>
		private int						mStartSplRow;
			
		//----------------------------------------------------------------------------
		//
		//	Constructor
		//
		//----------------------------------------------------------------------------
		//
		public BSTSamplesDB()
		{
			// Both flags are turned on so that this tier accepts REQUERY and APPEND requests on an
			// existing session.
			mRequeryEnable				= true;
			mAppendEnable				= true;
		}


		//----------------------------------------------------------------------------
		//
		//	Abstract member implementations.
		//
		//----------------------------------------------------------------------------
		/// <summary>
		///		Allows access to the Acquisition, Database Authority formatting object.
		/// </summary>
		protected override Provider ProviderRef
		{
			get {	return mProviderDB;	}
		}


		//--------------------------------------------------------------------------------
		//
		//	Helper file I/O methods
		//
		//--------------------------------------------------------------------------------
		//
		private void InitSampleTable(DataTable splTbl, int startRow)
		{
			int dateCol = splTbl.Columns.IndexOf("Date");
			int timeCol = splTbl.Columns.IndexOf("Time");
			int acqDateCol = splTbl.Columns.IndexOf("AcquireDate");
			int typeCol	= splTbl.Columns.IndexOf("SampleType");
			string timeDate;
			DateTime dateTime;

			DataRow	row;
			// Only rows from startRow onward are converted, so rows from an earlier query are not
			// translated a second time.
			for (int i=startRow; i<splTbl.Rows.Count; i++)
			{
				row = splTbl.Rows[i];
				
				//	Pre-convert DateTime information into single column
				//
				timeDate = row[dateCol] + " " + row[timeCol];
				// Date and Time are joined with a space and parsed with the current culture, for
				// example "3/4/2010" + " " + "10:15:00". A row whose text does not parse,
				// including empty text from DBNull, throws FormatException.
				dateTime = System.Convert.ToDateTime(timeDate);
				row[acqDateCol] = dateTime;

				//	Check for SampleTypes and set to String value
				//
				if (row[typeCol] != System.DBNull.Value)
					row[typeCol] = AddInUtils.TranslateSampleType(row[typeCol].ToString());
			}
		}
		private void InitBrowserSampleTable(DataTable splTbl)
		{
			int typeCol	= splTbl.Columns.IndexOf("SampleType");

			for (int i=0; i<splTbl.Rows.Count; i++)
			{
				DataRow	row = splTbl.Rows[i];
				
				//	Check for SampleTypes and set to String value
				//
				if (row[typeCol] != System.DBNull.Value)
					row[typeCol] = AddInUtils.TranslateSampleType(row[typeCol].ToString());
			}
		}
		private void InitElementsTable(DataTable splTable, int startRow, DataTable eleTable, DataRelation elemRel)
		{
			int elemCol	= eleTable.Columns.IndexOf("ElemName");
			int resultCol = eleTable.Columns.IndexOf("Average");
			int sigFigCol = eleTable.Columns.IndexOf("SigFigs");
			int failCol = eleTable.Columns.IndexOf("FailFlags");
			int resultsCol = eleTable.Columns.IndexOf("AnalysisResult");

			// The column is added only on the first query. Later queries on the same DataSet reuse
			// it.
			if (resultsCol == -1)
			{
				DataColumn	resCol = new DataColumn("AnalysisResult", System.Type.GetType("System.String"));
				eleTable.Columns.Add(resCol);
				resultsCol = eleTable.Columns.IndexOf("AnalysisResult");
			}

			DataRow	[] eleRow = null;

			for (int i=startRow; i<splTable.Rows.Count; i++)
			{
				DataRow row = mSplTbl.Rows[i];
				eleRow = row.GetChildRows(elemRel);	// relations could be n->1

				foreach (DataRow drow in eleRow)
				{
					// SigFigs and Average must be non-null, because Convert throws on DBNull.
					int sigFigs		= System.Convert.ToInt32(drow[sigFigCol]);
					string failFlag	= "";

					// The fail flag is placed in front of the number and separated by a space. For
					// example, flag "H" with the result formatted as "1.23" gives "H 1.23".
					if (drow[failCol] != DBNull.Value)
						failFlag = drow[failCol].ToString() + " ";

					double result = System.Convert.ToDouble(drow[resultCol]);
					string resultWarn;
					// A zero result or a non-positive SigFigs count is shown with the plain double
					// text and is not rounded.
					if (result != 0 && sigFigs > 0)
						resultWarn = failFlag + Utils.FormatDoubleSigFigs(result, sigFigs);
					else
						resultWarn = failFlag + result.ToString();

					drow[resultsCol] = resultWarn;
				}
			}
		}

		//--------------------------------------------------------------------------------
		//
		//	Table definitions for each dataset, tbls, relations that follow
		//
		private DataTable CreateSampleTable(DataSet ds)
		{
			DataColumn newColumn;
			DataTable splTbl = ds.Tables["Samples"];

			// On APPEND or REQUERY the existing table and its columns are reused, so the schema is
			// defined only once per DataSet.
			if (splTbl == null)
			{
				splTbl = ds.Tables.Add("Samples");

				newColumn = new DataColumn("SmplID", System.Type.GetType("System.Int32"));
				// The generated IDs start at 1 and rise by 1 within this table.
				newColumn.AutoIncrement = true;     // turn on AutoIncrement
				newColumn.AutoIncrementStep = 1;    // increment counter by 1
				newColumn.AutoIncrementSeed = 1;    // start counter at 1
				splTbl.Columns.Add(newColumn);

				newColumn = new DataColumn("SampleName", System.Type.GetType("System.String"));       splTbl.Columns.Add(newColumn);
				newColumn = new DataColumn("AcquireDate", System.Type.GetType("System.DateTime"));    splTbl.Columns.Add(newColumn);
			}

			return splTbl;
		}
		private DataTable CreateElemTable(DataSet ds)
		{
			DataColumn newColumn;
			DataTable eleTbl = ds.Tables["ElementLines"];

			if (eleTbl == null)
			{
				eleTbl = ds.Tables.Add("ElementLines");

				newColumn = new DataColumn("ElemID", System.Type.GetType("System.Int32"));
				newColumn.AutoIncrement = true;     // turn on AutoIncrement
				newColumn.AutoIncrementStep = 1;    // increment counter by 1
				newColumn.AutoIncrementSeed = 1;    // start counter at 1
				eleTbl.Columns.Add(newColumn);
			}

			return eleTbl;
		}
		private DataTable CreateRepeatTable(DataSet ds)
		{
			DataColumn newColumn;
			DataTable repTbl = ds.Tables["Repeats"];

			if (repTbl == null)
			{
				repTbl = ds.Tables.Add("Repeats");

				newColumn = new DataColumn("RepID", System.Type.GetType("System.Int32"));
				newColumn.AutoIncrement = true;     // turn on AutoIncrement
				newColumn.AutoIncrementStep = 1;    // increment counter by 1
				newColumn.AutoIncrementSeed = 1;    // start counter at 1
				repTbl.Columns.Add(newColumn);

				newColumn = new DataColumn("RepeatNum", System.Type.GetType("System.Int32"));	repTbl.Columns.Add(newColumn);
				newColumn = new DataColumn("ElemName", System.Type.GetType("System.String"));	repTbl.Columns.Add(newColumn);
				newColumn = new DataColumn("Wavelength", System.Type.GetType("System.String"));	repTbl.Columns.Add(newColumn);
				newColumn = new DataColumn("Results", System.Type.GetType("System.Double"));	repTbl.Columns.Add(newColumn);
				newColumn = new DataColumn("FailFlag", System.Type.GetType("System.String"));
				// Repeat rows whose result carries no fail flag leave this column null.
				newColumn.AllowDBNull = true;
				repTbl.Columns.Add(newColumn);
				newColumn = new DataColumn("ElemID", System.Type.GetType("System.Int32"));		repTbl.Columns.Add(newColumn);
				newColumn = new DataColumn("REPSLINK", System.Type.GetType("System.String"));	repTbl.Columns.Add(newColumn);
			}

			return repTbl;
		}
		private DataTable CreateRepeatTmpTable(DataSet ds)
		{
			DataColumn newColumn;
			DataTable repTbl = ds.Tables["RepeatsTmp"];

			if (repTbl == null)
			{
				//	This table is needed to hold Dynamic SQL results, so it can be related
				//	to the ElementLines table via a one-to-one relationship. After this is
				//	accomplished, the transferred data is, expanded to the format needed
				//	in the Repeats table. This temp table, is removed at the end of ther query
				//
				repTbl = ds.Tables.Add("RepeatsTmp");
				newColumn = new DataColumn("REPSLINK", System.Type.GetType("System.String"));	repTbl.Columns.Add(newColumn);
			}

			return repTbl;
		}
		private void BuildRepTable(DataSet ds, DataRelation elemRel)
		{
			// This returns quietly when any of the three tables is missing, which leaves the
			// Repeats table empty.
			if (mSplTbl == null || mElemTbl == null || mRptTbl == null)
				return;

			DataRow		drow;
			DataRow []	tmpRow = null;
			DataRow []  rptTmpRow = null;
			DataRelation rptTmpRel = null;
			SampleBrowserParam browserParam = null;

			//	Column locations of the constituent tables
			//
			int dateCol		= mSplTbl.Columns.IndexOf("AcquireDate");
			int splLinkCol	= mSplTbl.Columns.IndexOf("ELEMLINK");		// sample row
			int numElemCol	= mSplTbl.Columns.IndexOf("NUMELEMS");
			int numRepCol	= mSplTbl.Columns.IndexOf("NUMREPS");
			int elemIDCol	= mElemTbl.Columns.IndexOf("ElemID");		// elem line table
			int elemNameCol	= mElemTbl.Columns.IndexOf("ElemName");
			int waveCol		= mElemTbl.Columns.IndexOf("Wavelength");
			int rptIDCol	= mRptTbl.Columns.IndexOf("ElemID");		// repeats table
			int rptNameCol	= mRptTbl.Columns.IndexOf("ElemName");
			int rptWaveCol	= mRptTbl.Columns.IndexOf("Wavelength");
			int resultCol	= mRptTbl.Columns.IndexOf("Results");
			int failCol		= mRptTbl.Columns.IndexOf("FailFlag");
			int rptNumCol	= mRptTbl.Columns.IndexOf("RepeatNum");
			int rptLinkCol	= mRptTbl.Columns.IndexOf("REPSLINK");

			int repsLinkCol	= -1;

			//	In order to maintain the relationship we must setup temporary tables to
			//	hold the dynamic SQL results and the back relation to the sample line
			//
			mRptTblTmp = CreateRepeatTmpTable(ds);
			if (mRptTblTmp != null)
			{
				repsLinkCol = mRptTblTmp.Columns.IndexOf("REPSLINK"); // copied back in the repeats

				// The relation joins each element line to its dynamic SQL repeat row by REPSLINK.
				// It must exist before the per-sample loop reads child rows through it.
				base.AddRelation(ds,
					"ElementLines", "REPSLINK",
					"RepeatsTmp", "REPSLINK",
					"RepTmpRel",
					false);

				rptTmpRel = ds.Relations["RepTmpRel"];
			}

			//	Establish the relationship betweee sample lines, element lines
			//	and the repeats. These are Microsoft specific relations
			//
			browserParam = (SampleBrowserParam)mISetupParams;

			mIGetRpt = mProviderDB.GetRepeats();
			if (elemRel != null && mIGetRpt != null && rptTmpRel != null)
			{
				// Only sample rows added by the current query are expanded, so on an append the
				// repeats already built for earlier rows are not duplicated.
				for (int r=mStartSplRow; r<mSplTbl.Rows.Count; r++)
				{
					//	Go through each and get all the children for each
					//	element line table
					//
					drow = mSplTbl.Rows[r];
					// These are unboxing casts, so NUMELEMS and NUMREPS must be stored as double
					// and ELEMLINK as string. Any other stored type, or DBNull, throws
					// InvalidCastException.
					double numElem	 = (double)drow[numElemCol];
					double numRep	 = (double)drow[numRepCol];
					string linkID	 = (string)drow[splLinkCol];
					// The temp table must hold only the current sample's repeats, or rows from
					// earlier samples would be expanded again under this sample's elements.
					mRptTblTmp.Clear(); // clear each time before getting data

					// The repeat query is driven entirely by these values, so they are rewritten
					// for every sample before calling GetSessionData.
					browserParam.ElemLink = linkID;
					browserParam.NumEle   = (int)numElem;
					browserParam.NumRep   = (int)numRep;

					//	Get Repeats for this element & assign back to the parent columns
					//
					mIGetRpt.GetSessionData(ds, mISetupParams);
					// The table is looked up again after the query because GetSessionData works on
					// the DataSet by table name.
					mRptTblTmp = ds.Tables["RepeatsTmp"];

					if (mRptTblTmp != null && mRptTblTmp.Rows.Count > 0)
					{
						tmpRow  = drow.GetChildRows(elemRel); // get elem children
						int		eleID;
						string	eleName;
						string	eleWave;
						int		numResults;
						object	fail;
						int		repNum;

						foreach (DataRow eleRow in tmpRow)
						{
							eleID = (int)eleRow[elemIDCol];
							eleName = (string)eleRow[elemNameCol];
							eleWave = (string)eleRow[waveCol];

							//	Relation should be 1->1
							rptTmpRow = eleRow.GetChildRows(rptTmpRel);
							foreach (DataRow drow1 in rptTmpRow)
							{
								numResults = (int)numRep*2; // repeat count*2
								repNum = 1;

								// Each pass builds one repeat row from a result column and the
								// fail-flag column after it. Results start at column 1 and advance
								// two columns per repeat, while repNum counts repeats. For
								// example, numRep = 3 gives numResults = 6, and cntr takes the
								// values 1, 3 and 5, reading columns 1/2, 3/4 and 5/6 as repeats
								// 1, 2 and 3. The temp row must therefore hold at least 2*numRep+1
								// columns.
								for (int cntr=1; cntr<=numResults; repNum++)
								{
									DataRow rptRow = mRptTbl.NewRow();

									rptRow[rptIDCol] = eleID;
									rptRow[rptNameCol] = eleName;
									rptRow[rptWaveCol] = eleWave;
									rptRow[rptNumCol]= repNum;
									// This is an unboxing cast, so the dynamic SQL result column
									// must hold a double. Any other stored type, or DBNull,
									// throws.
									rptRow[resultCol] = (double)drow1[cntr];

									fail = drow1[cntr+1];	// fail flag
									// A null fail flag leaves the Repeats FailFlag column as
									// DBNull, which that column allows.
									if (fail != DBNull.Value)
										rptRow[failCol] = (string)fail;

									//	Copy the dynamic sql relational column into
									//	its working position in this tbl
									//
									rptRow[rptLinkCol] = (string)drow1[repsLinkCol];

									mRptTbl.Rows.Add(rptRow);
									cntr+=2;	// runs through non-label fields in dynamic sql
								}
							}
						}
					}
				}
			}
		}

		//----------------------------------------------------------------------------
		//
		//	Public Abstract Implementations
		//
		/// <summary>
		///		Invokes the set of members used for establishing the Data tiers.
		/// </summary>
		/// <remarks>
		///		For simple applications this method is not implemented. A more complex
		///		architecture such as Sherpa, defines the EstablishSetupParams to create
		///		the Business Services data tier.
		/// </remarks>
		protected override void EstablishDataTiers()
		{
		}

		/// <summary>
		/// Invokes the set of members used for establishing object references
		/// that relate to Session dependencies.
		/// </summary>
		/// <remarks>
		/// The Microsoft Common Object Model (COM) can be used within Microsoft
		/// Windows. With other innovations, COM objects can be instantiated
		/// on the UI process, but hosted with Business Services process. In
		/// this context COM objects used as AddIns are hosted within the
		/// Business Services. This method defines a base entry to allow
		/// the AddIn BS tier to create any external references and share
		/// it with classes residing within the BS tier. 
		/// </remarks>
		protected override void EstablishDepSessionObjects()
		{
			//
			//  Can't imagine anything example within Windows Forms Apps
			//  Being able to create token COM objects which are not sinked.
			//
		}

		/// <summary>
		/// Allows the user to override the registered data file location.
		/// </summary>
		/// <remarks>
		/// When the registered connection allows a user override of the file name
		/// or path, a file browser is shown to select the database file. The
		/// selection is copied back to the connection and the query parameters.
		/// </remarks>
		/// <param name="iUserConOverride">
		/// The user connection override reference.
		/// </param>
		/// <param name="dbCon">
		/// A reference to the Database Authority.
		/// </param>
		/// <returns>
		/// True when the connection format was reset with the user selection.
		/// </returns>
		public override bool EstablishUserOverride(IUserConOverride iUserConOverride, DBConnection dbCon)
		{
			bool connReset = false;
			DBConAccess dbAccess = (DBConAccess)dbCon;

			// When neither the file name nor the path may be overridden, no dialog is shown and
			// false is returned.
			if (!dbAccess.IsFilenameUserOverride && !dbAccess.IsPathUserOverride)
				return connReset;

			StartupFileBrowserDlg fileDlg = new StartupFileBrowserDlg();
			fileDlg.Initialize(dbAccess.Path, dbAccess.Filename, "*.dbf", true);

			DialogResult dlgResult = fileDlg.ShowDialog();
			fileDlg.Dispose();
			if (dlgResult == DialogResult.OK)
			{
				dbAccess.FilenameUser = fileDlg.DataFile;
				dbAccess.PathUser = fileDlg.DataDir;

				// The connection is reported as reset only when both the setup parameters and the
				// provider already exist. Otherwise the user's choice is stored on the connection
				// alone.
				if (mISetupParams != null && mProviderDB != null)
				{
					((SampleBrowserParam)mISetupParams).ElemDBName = Path.GetFileNameWithoutExtension(dbAccess.FilenameUser);
					mProviderDB.ResetDBaseConnFormat();
					connReset = true;
				}
				Application.DoEvents();
			}
			else
				throw (new BSTierException("Establishment of the database connection parameters was cancelled", false));

			return connReset;
		}

		/// <summary>
		/// Invokes the establishment of a user query interface to establish
		/// setup parameters.
		/// </summary>
		/// <remarks>
		/// Applications built with the Sherpa architecture utilize this method
		/// to encapsulate the query setup dialog. Typically, a combination 
		/// of user input and domain specfic predetermined steps are used to
		/// establish, which should be returned through the ISetupParam reference.
		/// Custom storage schemes such as XML, or even Microsoft Active Directory
		/// can be supported through the the ISetupParams reference.
		/// </remarks>
		/// <returns>
		/// Returns an abstract IBSTierSetup reference supporting the concrete
		/// implementation within the setups function.
		/// </returns>
		protected override IBSTierSetup InvokeBSTierSetup()
		{
			SampleBrowserDlg setup = new SampleBrowserDlg(this, mISetupParams);
			// The manual selection key is the same ELEMLINK column that links samples to their
			// element lines.
			setup.ManualSelectKey = "ELEMLINK";

			return (setup);
		}

		/// <summary>
		/// Establishes the storage format for the Query.
		/// </summary>
		/// <remarks>
		/// This method is called before the query setup method, to create a storage
		/// format for the BSTier Setup.
		/// </remarks>
		/// <returns>
		/// Returns an instance of an serializable type.
		/// </returns>
		protected override ISetupParams EstablishSetupParams()
		{
			mISetupParams = new SampleBrowserParam();
			return (mISetupParams);
		}

		/// <summary>
		/// Retrieves Query setup parameters redefining an abstract type indexed through
		/// an ISetupParams reference.
		/// </summary>
		/// <remarks>
		/// Required for supporting an external Query invocation from some form of persisted
		/// storage.
		/// </remarks>
		/// <param name="stream">
		///	Incoming data necessary to retrieve the Query setup parameters.
		///	</param>
		/// <returns>
		/// Returns an instance of an abstract ISetupParams reference.
		/// </returns>
		protected override ISetupParams EstablishSetupParams(Stream stream)
		{
			SampleBrowserParam queryParams	= null;

			try 
			{
				BinaryFormatter bf		= new BinaryFormatter();
				// The binder restricts which types the stream may create during deserialization.
				bf.Binder				= new QueryParamsBinder();
				queryParams				= (SampleBrowserParam) bf.Deserialize(stream);
     
				// A null result is reported with the same message as a failed read.
				if (queryParams != null)
					mISetupParams	= queryParams;
				else 
					throw (new BSTierException("Failed reading Query Parameters"));
			}
			catch (SerializationException e)
			{
				throw (new BSTierException("Failed reading Query Parameters", e));
			}
			catch (TargetInvocationException e)
			{
				throw (new BSTierException("Failed reading Query Parameters", e));
			}
			catch (SystemException e)
			{
				throw (new BSTierException("Failed reading Query Parameters", e));
			}
			return mISetupParams;
		}

		/// <summary>
		/// Retrieves the Data Source Session.
		/// </summary>
		/// <remarks>
		/// The Data Source Session, modelled around the Microsoft DataSet Object.
		/// Reference Microsoft's MSDN Help for implementation and concept details.
		/// Common usage of this pattern is to unpack a data source into an in-memory
		/// cache, releasing the data source. This implementation is appropriate for
		/// drilled connections. The nature of the desktop application prohibits 
		/// opening up connections. In addition,off-line analysis and reconnect
		/// are needed. Data Sets provide necessary encapsulation, from the source,
		/// allowing for both reconnects and batch analysis.
		/// </remarks>
		/// <returns>
		/// A Data Set bound to a storage Table, for maintaining the Analysis Session
		/// results.
		/// </returns>
		protected override DataSet GetData()
		{
			mStartSplRow = 0;
			mRptTblTmp	= null;
			DataSet dataSet;
			SampleBrowserParam browserParam = null;

			// ACQUIRE and SIMULATE always start from an empty DataSet. APPEND and REQUERY add to
			// the current session's DataSet and throw when there is none.
			if (mAcquisitionType == AcquisitionType.ACQUIRE || 
				mAcquisitionType == AcquisitionType.SIMULATE)
				dataSet = new DataSet();
			else if (	mAcquisitionType == AcquisitionType.APPEND 
					 || mAcquisitionType == AcquisitionType.REQUERY)
			{
				if (mDataSet != null)
					dataSet = mDataSet;
				else
					throw (new BSTierException("Invalid or unsupported Data acquisition request for current Session"));
			}
			else 
				throw (new BSTierException("Invalid or unsupported Data acquisition request for current Session"));


			//	Now, go and fill in the query table for
			//	samples that match parameters
			//
			try
			{
				mSplTbl	= CreateSampleTable(dataSet);
				if (mSplTbl != null && mISetupParams != null)
				{
					browserParam = (SampleBrowserParam)mISetupParams;
					// Rows already present from an earlier query are skipped by the Init methods
					// and by BuildRepTable, which all start at this index.
					mStartSplRow = mSplTbl.Rows.Count;

					mIGetSample = mProviderDB.GetSample();
					mIGetSample.GetSessionData(dataSet, mISetupParams);
					InitSampleTable(mSplTbl, mStartSplRow);
				}
			
				//	Validate success of sampln rows before
				//	diving into elem and repeat tables.
				//
				if (mSplTbl != null && mSplTbl.Rows.Count > mStartSplRow)
				{
					mElemTbl = CreateElemTable(dataSet);
					if (mElemTbl != null)
					{
						mIGetElem = mProviderDB.GetElements();
						mIGetElem.GetSessionData(dataSet, mISetupParams);

						//	Once elem table is defined, setup the relation
						//
						base.AddRelation(dataSet,
							"Samples", "ELEMLINK",
							"ElementLines", "ELEMLINK",
							"ElementLines",
							false);

						DataRelation elemRel = dataSet.Relations["ElementLines"];
						InitElementsTable(mSplTbl, mStartSplRow, mElemTbl, elemRel);
					}
					
					//	Repeats are conditionally retrieved dependent on the need
					//  to get these
					//
					if (browserParam != null && browserParam.GetRepeats && mElemTbl != null && mElemTbl.Rows.Count > 0)
					{
						mRptTbl	= CreateRepeatTable(dataSet);

						DataRelation elemRelation   = dataSet.Relations["ElementLines"];
						BuildRepTable(dataSet, elemRelation);

						//	Finalize the relation
						//
						if (mRptTbl.Rows.Count > 0)
							base.AddRelation(dataSet,
								"ElementLines", "ElemID",
								"Repeats", "ElemID",
								"Repeats",
								false);
					}

					//	If needed, remove the temp table here. Does not really impact
					//	DS, or its changes and update to other stores
					//
					if (mRptTblTmp != null)
					{
						// The relation is removed first because a DataSet will not remove a table
						// that still takes part in a relation.
						if (dataSet.Relations.Contains("RepTmpRel"))
							dataSet.Relations.Remove("RepTmpRel");

						dataSet.Tables.Remove(mRptTblTmp);
						mRptTblTmp = null;
					}

					// This marks every loaded and computed row as unchanged, so the session data
					// is not treated as pending inserts or edits.
					dataSet.AcceptChanges();
				}
			}
			catch(DataTierException e)
			{
				throw (new BSTierException("Failed getting Session Data", e));
			}
			return dataSet;
		}

		/// <summary>
		/// Retrieves Brower Data Source.
		/// </summary>
		/// <remarks>
		/// The Data Source Browser data, used to setup a query from a storage format.
		/// Modelled around the Microsoft DataSet Object, the Browser data provides
		/// query info available for the given storage format.
		/// Reference Microsoft's MSDN Help for implementation and concept details.
		/// </remarks>
		/// <returns>
		/// A Data Set bound to a storage Table, for maintaining the Browser Data.
		/// </returns>
		public override DataSet GetBrowserData()
		{	
			DataSet	ds = new DataSet();	
		
			mIGetSample = mProviderDB.GetSample();
			mIGetSample.GetBrowserData(ds, mISetupParams);
			// The browser DataSet must contain a Samples table with a SampleType column. Only the
			// sample types are translated here, and dates are not combined.
			InitBrowserSampleTable(ds.Tables["Samples"]);
			return ds;
		}

		/// <summary>
		/// Materializes an instance of the Data Provider reference.
		/// </summary>
		/// <remarks>
		/// An abstract which is used to extend the Business Services tier
		/// to accomodate similar functional application which accomodate
		/// and differ only through the underlying storage used for managing
		/// the Session and Query data.
		/// </remarks>
		/// <param name="dbCon">
		/// A reference to the Database Authority, which occurs after query
		/// registration.
		/// </param>
		public override void EstablishProvider(DBConnection dbCon)
		{
			//	Create the mdb object used for getting the samples
			//
			mProviderDB = new ProviderTSpecDBase();
			
			if (mProviderDB == null)
				throw (new BSTierException("Failed to get a valid file provider"));
		}
		
		/// <summary>
		/// Establishes the list of supported Providers.
		/// </summary>
		/// <remarks>
		/// This abstract definition supports the Registry functionality
		/// defined within the Sherpa and Topos libarary, which manages a
		/// catalog of connection strings and tags that relate to a specific
		/// Provider and Data Source Authority. The provider and its authority,
		/// both have a number of registered connection strings which must
		/// relate to this list. This registry mechanism serves an important
		/// purpose in supporting translating analysis sessions, which need
		/// to dynamically connect. 
		/// </remarks>
		/// <returns>
		/// An array of ProviderType types.
		/// </returns>
		public override Topos.DatabaseTypes.ProviderType [] GetProviderList()
		{
			// File is the only supported provider type.
			DatabaseTypes.ProviderType [] providerList = new ProviderType[1];
			providerList[0] = DatabaseTypes.ProviderType.File;

			return providerList;
		}

		/// <summary>
		/// Invokes a test of a selected connection string within the Registry.
		/// </summary>
		/// <remarks>
		/// Each Provider should support a registry connection string list.
		/// This connection list requires that the Provider have a standard test
		/// method for validating the connection. This call fulfills the validation
		/// requirement, and allows for establishment of a series of supported
		/// connections. For connection types which support fail-over only one connection
		/// is required. 
		/// </remarks>
		public override void TestConnection()
		{
			IGenPurpose iGenDB  = mProviderDB.GetGenPurpose();
			
			try
			{
				iGenDB.TestConnection();
			}
			catch (DataTierException e)
			{
				// Only the message is carried over, so the original data-tier exception is not
				// attached.
				throw (new BSTierException(e.Message));
			}
		}

		/// <summary>
		/// Accessor to QueryParam object to retrieve settings
		/// </summary>
		/// <returns>
		/// ISetupParams
		/// </returns>
		public override object GetDepSessionObject()
		{
			return mISetupParams;
		}

		/// <summary>
		/// Lets a stream of Query parameters hold only the types they are saved with, so no other
		/// type is built before the cast.
		/// </summary>
		private class QueryParamsBinder : SerializationBinder
		{
			/// <summary>
			/// Only SampleBrowserParam and ArrayList are bound, matched by full type name, and the
			/// assembly name is ignored. Any other type throws SerializationException, which the
			/// caller wraps in a BSTierException.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(SampleBrowserParam).FullName)
					return typeof(SampleBrowserParam);
				if (typeName == typeof(System.Collections.ArrayList).FullName)
					return typeof(System.Collections.ArrayList);
				throw (new SerializationException("Unexpected type in the Query Parameters: " + typeName));
			}
		}
	}
}
