/*
 * Loads the repeat rows for the samples picked in a session into a DataSet, using an OLE DB SELECT
 * over a table named from the element database. GetSessionData takes its inputs from a
 * SampleBrowserParam and runs only when ManualWhereList is set. DBaseSample.GetSessionData sets
 * that list, so it must run first on the same parameter object.
 */
using System.Text;
using System.Data;
using System.Data.OleDb;
using Sherpa.DataTierInterface;
using Sherpa.BSTierInterface;
using Topos.TPDataTier;

namespace TSpecDOS.Data
{
	public class DBaseRepeat : MSAccessOLE, IGetData
	{
		public DBaseRepeat(OleDbConnection connection) : base(connection)
		{
			TableName = "RepeatsTmp";
			PrimaryKey = "RepID";
		}

		#region IGetData Members

		public void GetSessionData(DataSet dataSet, ISetupParams brParam)
		{
			SampleBrowserParam browserParam = (SampleBrowserParam)brParam;
            // ManualWhereList is not used in this query; it is null when DBaseSample found no
            // sample IDs, and then no load happens.
            if (browserParam.ManualWhereList != null && browserParam.ElemDBName != null)
            {
                StringBuilder sqlText = new StringBuilder("SELECT `REPSLINK`");
                // Adds one value and flag column pair per repeat: NumRep 2 gives `REPSLINK`,
                // `REP1`, `REP1F`, `REP2`, `REP2F`.
                for (int i = 1; i <= browserParam.NumRep; i++)
                {
                    sqlText.AppendFormat(", `REP{0}`", i);
                    sqlText.AppendFormat(", `REP{0}F`", i);
                }
                sqlText.AppendFormat(" FROM 0{0} R", browserParam.ElemDBName);
                sqlText.Append(" WHERE R.REPSLINK >= @StartRepLink and R.REPSLINK <= @EndRepLink ");
                OleDbCommand selectCmd = new OleDbCommand(sqlText.ToString(), Connection);
                // The bounds are compared as strings, so the element number is zero-padded to
                // three digits. ElemLink L with NumEle 7 gives L001 to L007, and 123 gives L123.
                // NumEle 0 gives L000, which is below the start, so no rows load.
                selectCmd.Parameters.Add("@StartRepLink", OleDbType.VarWChar, 17).Value = browserParam.ElemLink + "001";
                if (browserParam.NumEle < 10)
                    selectCmd.Parameters.Add("@EndRepLink", OleDbType.VarWChar, 17).Value = browserParam.ElemLink + "00" + browserParam.NumEle;
                else if (browserParam.NumEle < 100)
                    selectCmd.Parameters.Add("@EndRepLink", OleDbType.VarWChar, 17).Value = browserParam.ElemLink + "0" + browserParam.NumEle;
                else
                    selectCmd.Parameters.Add("@EndRepLink", OleDbType.VarWChar, 17).Value = browserParam.ElemLink + browserParam.NumEle;
                try
                {
                    LoadDataSet(dataSet, selectCmd);
                }
                catch (DataTierException dte)
                {
                    // Only DataTierException is wrapped, with the cause kept as the inner
                    // exception; any other exception reaches the caller unchanged.
                    throw new DataTierException("Failed Loading Repeat Data", dte);
                }
            }
		}

		public void GetBrowserData(DataSet dataSet, ISetupParams brParam)
		{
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
