using System.Text;
using System.Data;
using System.Data.OleDb;
using Sherpa.DataTierInterface;
using Sherpa.BSTierInterface;
using Topos.TPDataTier;

namespace TSpecDOS.Data
{
	/// <summary>
	/// Reads the element lines of the picked samples from the element table named by ElemDBName.
	/// </summary>
	public class DBaseElement : MSAccessOLE, IGetData
	{
		public DBaseElement(OleDbConnection connection) : base(connection)
		{
			TableName = "ElementLines";
			PrimaryKey = "ElemID";
		}

		#region IGetData Members

		public void GetSessionData(DataSet dataSet, ISetupParams brParam)
		{
			SampleBrowserParam browserParam = (SampleBrowserParam)brParam;
			// A null ManualWhereList means GetSessionData in DBaseSample found no sample IDs, so
			// no element query runs.
			if (browserParam.ManualWhereList != null && browserParam.ElemDBName != null)
			{
				StringBuilder sqlText = new StringBuilder("SELECT `ELEMNAME` AS [ElemName], `WAVELENGTH` AS [Wavelength], " +
					"`AVERAGE` AS [Average], `SIGFIGS` AS [SigFigs], `FAILFLAGS` AS [FailFlags], `ELEMLINK`, `REPSLINK`");
				// The table name is spliced into the SQL text, since a table name cannot be a
				// parameter; the sample IDs go in as one ? each.
				sqlText.AppendFormat(" FROM {0} E WHERE E.ELEMLINK IN (?", browserParam.ElemDBName);
				for (int i = 1; i < browserParam.SampleIDs.Count; i++)
					sqlText.Append(", ?");
				sqlText.Append(")");
				OleDbCommand selectCmd = new OleDbCommand(sqlText.ToString(), Connection);
				foreach (object sampleID in browserParam.SampleIDs)
					selectCmd.Parameters.Add("?", OleDbType.VarWChar).Value = sampleID.ToString();
				try
				{
					LoadDataSet(dataSet, selectCmd);
				}
				catch (DataTierException dte)
				{
					throw new DataTierException("Failed Loading Element Data", dte);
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
