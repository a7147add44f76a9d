/*
 * Queries the Samples table over OLE DB and loads the rows into a DataSet, with the columns
 * renamed to display names. GetSessionData selects the samples whose ELEMLINK is in the caller's
 * SampleIDs and stores the built IN list on the parameter object, where DBaseRepeat reads it as
 * its signal to load repeats. GetBrowserData instead filters by a time window on ELEMLINK and by
 * the file name. It can also filter by optional lists of methods, operators, sample types and
 * modes, each bound as a positional parameter.
 */
using System;
using System.Text;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using Sherpa.DataTierInterface;
using Sherpa.BSTierInterface;
using Topos.TPDataTier;

namespace TSpecDOS.Data
{
	public class DBaseSample : MSAccessOLE, IGetData
	{
		public DBaseSample(OleDbConnection connection) : base(connection)
		{
			TableName = "Samples";
			PrimaryKey = "SmplID";
		}

		#region IGetData Members

		public void GetSessionData(DataSet dataSet, ISetupParams brParam)
		{
			SampleBrowserParam browserParam = (SampleBrowserParam)brParam;
			// Cleared first so that a list from an earlier call does not carry over; with no
			// sample IDs it stays null and DBaseRepeat skips its query.
			browserParam.ManualWhereList = null;
			if (browserParam.SampleIDs.Count > 0)
			{
                browserParam.ManualWhereList = AddInUtils.BuildWhereListText(browserParam.SampleIDs);

				// This column list and its aliases are repeated in GetBrowserData; change both
				// together so both loads give the same DataTable shape.
				StringBuilder sqlText = new StringBuilder("SELECT `SMPLNAME` AS [SampleName], `METHNAME`AS [Method], `DATESTMP` AS [Date], `TIMESTMP` AS [Time], `FILENAME` AS [FileName], " +
                    "`SMPLTYPE` AS [SampleType], `OPERID` AS [UserName], `CUSTID` AS [Custom1], `CUSTSMPL` AS [Custom2], `LABID` AS [Custom3], " +
                    "`MODE` AS [Mode], `CORRFACT` AS [CorrectionFactor], `NUMELEMS` AS [NumElems], `NUMREPS` AS [NumReps], `COMMENT` AS [Comment], " +
                    "`JDATE` AS [JulianDate], `ELEMLINK` ");
                sqlText.Append(" FROM Samples S");
                // The IN list is spliced into the SQL as text rather than bound, so this command
                // has no parameters.
                sqlText.Append(" WHERE S.ELEMLINK IN " + browserParam.ManualWhereList);
				OleDbCommand selectCmd =
                    new OleDbCommand(sqlText.ToString(), Connection);
				try
				{
					LoadDataSet(dataSet, selectCmd);
				}
				catch (DataTierException dte)
				{
					// The cause is kept as the inner exception; exceptions other than
					// DataTierException pass through as thrown.
					throw new DataTierException("Failed Loading Sample Data", dte);
				}
			}
		}

		public void GetBrowserData(DataSet dataSet, ISetupParams brParam)
		{
			SampleBrowserParam browserParam = (SampleBrowserParam)brParam;

            StringBuilder sqlText = new StringBuilder("SELECT `SMPLNAME` AS [SampleName], `METHNAME`AS [Method], `DATESTMP` AS [Date], `TIMESTMP` AS [Time], `FILENAME` AS [FileName], " +
                "`SMPLTYPE` AS [SampleType], `OPERID` AS [UserName], `CUSTID` AS [Custom1], `CUSTSMPL` AS [Custom2], `LABID` AS [Custom3], " +
                "`MODE` AS [Mode], `CORRFACT` AS [CorrectionFactor], `NUMELEMS` AS [NumElems], `NUMREPS` AS [NumReps], `COMMENT` AS [Comment], " +
                "`JDATE` AS [JulianDate], `ELEMLINK` ");
            sqlText.Append(" FROM Samples S");

            // Note: The syntax for date comparison on the left can be:
            //		YYYY-MM-DD,
            //		YYYY-MM-DD HH:MM,
            //		YYYY-MM-DD HH:MM:SS
            //		YYYY-MM-DD HH:MM:SS.SSSSSSSLLL (number of Ss indicate precision; L = 1/1000 s)
            // Note: The syntax for date comparison on the right can be:
            //		#YYYY-MM-DD#, or
            //		#YY-MM-DD#
            sqlText.Append(" WHERE S.ELEMLINK >= @StartDate and S.ELEMLINK <= @EndDate and S.FILENAME = @ElemDBName ");

			// Values are collected in the same order as their ? placeholders are appended below,
			// across the method, operator, sample type and mode groups.
			ArrayList filterValues = new ArrayList();

			// Add the method Names
			if (browserParam.MethodList != null && browserParam.MethodList.Count > 0)
			{
				// Each non-empty list adds one AND group of ORed equality tests, and a null or
				// empty list leaves that column unfiltered. For example, MethodList {A, B} with
				// ModeList {M} appends AND (S.METHNAME = ? OR S.METHNAME = ?) AND (S.MODE = ?),
				// with filter values A, B, M.
				sqlText.Append(" AND (");
                sqlText.Append("S.METHNAME = ?");
				filterValues.Add(Convert.ToString(browserParam.MethodList[0]));
				for (int i = 1; i < browserParam.MethodList.Count; i++)
				{
					sqlText.Append(" OR S.METHNAME = ?");
					filterValues.Add(Convert.ToString(browserParam.MethodList[i]));
				}
				sqlText.Append(")");
			}

			// Add the operator Names
			if (browserParam.OperatorList != null && browserParam.OperatorList.Count > 0)
			{
				sqlText.Append(" AND (");
				sqlText.Append("S.OPERID = ?");
				filterValues.Add(Convert.ToString(browserParam.OperatorList[0]));
				for (int i = 1; i < browserParam.OperatorList.Count; i++)
				{
					sqlText.Append(" OR S.OPERID = ?");
					filterValues.Add(Convert.ToString(browserParam.OperatorList[i]));
				}
				sqlText.Append(")");
			}

			// Add the sample types
			if (browserParam.SampleTypeList != null && browserParam.SampleTypeList.Count > 0)
			{
				sqlText.Append(" AND (");
				// The stored sample-type text is converted by TranslateToSampleTypeCode before
				// being compared with SMPLTYPE.
				string sampleType = AddInUtils.TranslateToSampleTypeCode(browserParam.SampleTypeList[0].ToString());
				sqlText.Append("S.SMPLTYPE = ?");
				filterValues.Add(sampleType);
				for (int i = 1; i < browserParam.SampleTypeList.Count; i++)
				{
					sampleType = AddInUtils.TranslateToSampleTypeCode(browserParam.SampleTypeList[i].ToString());
					sqlText.Append(" OR S.SMPLTYPE = ?");
					filterValues.Add(sampleType);
				}
				sqlText.Append(")");
			}

			// Add the sample modes
			if (browserParam.ModeList != null && browserParam.ModeList.Count > 0)
			{
				sqlText.Append(" AND (");
				sqlText.Append("S.MODE = ?");
				filterValues.Add(Convert.ToString(browserParam.ModeList[0]));
				for (int i = 1; i < browserParam.ModeList.Count; i++)
				{
					sqlText.Append(" OR S.MODE = ?");
					filterValues.Add(Convert.ToString(browserParam.ModeList[i]));
				}
				sqlText.Append(")");
			}

            OleDbCommand selectCmd = 
                new OleDbCommand(sqlText.ToString(), Connection);

            String startDate;
            // Example: a StartDate of 2024-03-05 10:00 gives "20240305100000"; the end bound is
            // moved 3 minutes later.
            startDate = browserParam.StartDate.ToString("yyyyMMddHHmm") + "00";
            String endDate;
            // Seconds are always written as 00, and the added minutes can roll into the next day:
            // an EndDate of 2024-03-05 23:59 gives 20240306000200.
            endDate = browserParam.EndDate.AddMinutes(3).ToString("yyyyMMddHHmm") + "00";
            // OleDbCommand binds parameters by position, not by name. So these three are added in
            // the order they appear in the WHERE clause, and before the ? values that follow them
            // in the text.
            selectCmd.Parameters.Add("@StartDate", OleDbType.VarWChar, 14).Value = startDate;
            selectCmd.Parameters.Add("@EndDate", OleDbType.VarWChar, 14).Value = endDate;
            selectCmd.Parameters.Add("@ElemDBName", OleDbType.VarWChar, 8).Value = browserParam.ElemDBName;
			foreach (object filterValue in filterValues)
			{
				// Every filter value is bound as VarWChar with no size given.
				selectCmd.Parameters.Add("?", OleDbType.VarWChar).Value = filterValue;
			}
			try
			{
				LoadDataSet(dataSet, selectCmd);
			}
			catch (DataTierException dte)
			{
				throw new DataTierException("Failed Loading Sample Data", dte);
			}
		}

        public void DeleteBrowser(DataSet dataSet, ISetupParams brParam)
        {
        }

        public void DeleteData(DataSet dataSet, ISetupParams brParam)
        {
        }
		#endregion
	}
}
