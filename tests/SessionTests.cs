using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Sherpa.SherpaBSTier;
using Topos.DatabaseTypes;
using Topos.ToposExceptions;
using Topos.TPDBConnection;
using Xunit;

namespace TSpecDOS.Data.Tests
{
	public class SessionTests
	{
		/// <summary>
		/// The dependent session object is the live query of the session, so changes made through
		/// it shape the next GetBrowserData or Acquire on the same tier.
		/// </summary>
		private static SampleBrowserParam Query(BSTier bsTier)
		{
			return (SampleBrowserParam)bsTier.GetDepSessionObject();
		}

		/// <summary>
		/// Returns each row's value as a string, in row order, so the asserts also check the order
		/// of rows.
		/// </summary>
		private static string[] Column(DataTable table, string column)
		{
			return table.Rows.Cast<DataRow>().Select(row => row[column].ToString()).ToArray();
		}

		[Fact]
		public void Registration_HandsOutTheTierForItsOneExactName()
		{
			AddInManager addInMgr = new AddInManager();
			Assert.Equal(new object[] { "Samples DBase" }, addInMgr.GetDataTypeList().ToArray());
			Assert.IsType<BSTSamplesDB>(addInMgr.GetBSTier(new BSTierInfo("Samples DBase")));
			// The lookup must match the name exactly, including case; a different case or a
			// shorter name gets null.
			Assert.Null(addInMgr.GetBSTier(new BSTierInfo("samples dbase")));
			Assert.Null(addInMgr.GetBSTier(new BSTierInfo("Samples")));
			Assert.Equal(48, addInMgr.GetWhat().Length);
			// Only the length and a new array per call are checked; the contents are not.
			Assert.NotSame(addInMgr.GetWhat(), addInMgr.GetWhat());
		}

		[Fact]
		public void FileDialog_ListsElementDatabasesByNameAndReturnsThePick()
		{
			string dir = Host.CopyData("SAMPLES.DBF", "LAB2.DBF", "LAB1.DBF", "0LAB1.DBF");
			using (StartupFileBrowserDlg dlg = new StartupFileBrowserDlg())
			{
				dlg.Initialize(dir, "SAMPLES", "*.dbf", true);
				dlg.Show();
				ListView list = Host.Find<ListView>(dlg, "listView1");
				// Copied as LAB2 before LAB1, yet listed LAB1 then LAB2, while SAMPLES (the name
				// passed to Initialize) and 0LAB1 are left out.
				Assert.Equal(new[] { "LAB1", "LAB2" }, list.Items.Cast<ListViewItem>().Select(item => item.Text));
				list.Items[1].Selected = true;
				Host.Click(dlg, "btnOK");
				Assert.Equal(DialogResult.OK, dlg.DialogResult);
				Assert.Equal("LAB2", dlg.DataFile);
				Assert.Equal(dir, dlg.DataDir);
			}
		}

		[Fact]
		public void FileDialog_CancelAtSessionStartThrows()
		{
			BSTier bsTier = new AddInManager().GetBSTier(new BSTierInfo("Samples DBase"));
			Host.Answer<StartupFileBrowserDlg>(dlg => Host.Click(dlg, "btnCancel"));
			// Cancelling the file dialog during Establish must end in a BSTierException, not in a
			// session with no element database.
			Assert.Throws<BSTierException>(() => bsTier.Establish(new DBConAccess(Host.CopyData(), "SAMPLES", true, true), null));
		}

		[Fact]
		public void SetupDialog_PickedRowsBecomeTheSampleIDsThatAreAcquired()
		{
			BSTier bsTier = Host.Establish("LAB1");
			int browsed = 0;
			Host.Answer<SampleBrowserDlg>(dlg =>
			{
				Host.Find<RadioButton>(dlg, "rbRange").Checked = true;
				Host.Find<DateTimePicker>(dlg, "dtpStart").Value = new DateTime(2026, 11, 2);
				Host.Find<DateTimePicker>(dlg, "dtpEnd").Value = new DateTime(2026, 11, 3);
				Host.Click(dlg, "btnBrowse");
				DataGridView grid = Host.Find<DataGridView>(dlg, "dgvSamples");
				// Four rows fall in the two-day range; selecting the first and third should turn
				// those two rows into the query's SampleIDs.
				browsed = grid.Rows.Count;
				grid.ClearSelection();
				grid.Rows[0].Selected = true;
				grid.Rows[2].Selected = true;
				Host.Click(dlg, "btnOK");
			});
			Assert.Equal(DialogResult.OK, bsTier.Setup());
			Assert.Equal(4, browsed);
			// Sorted before comparing, since the order of the picked IDs is not part of the
			// contract.
			Assert.Equal(new[] { "20261102093000", "20261103100000" }, Query(bsTier).SampleIDs.Cast<string>().OrderBy(id => id));

			DataSet dataSet = bsTier.Acquire(AcquisitionType.ACQUIRE);
			Assert.Equal(new[] { "ALLOY-001", "STEEL-001" }, Column(dataSet.Tables["Samples"], "SampleName").OrderBy(name => name));
		}

		/// <summary>
		/// lastDay ends the range on that day at 23:00; list names a SampleBrowserParam property
		/// that reflection sets to the comma-split values; expected gives the sample names in the
		/// order they come back.
		/// </summary>
		[Theory]
		[InlineData(2, null, null, "STEEL-001,STEEL-002")]
		[InlineData(3, "MethodList", "ALLOY", "ALLOY-001,BLANK-01")]
		[InlineData(3, "OperatorList", "MK", "STEEL-002,ALLOY-001")]
		[InlineData(3, "SampleTypeList", "Check Standard,Blank", "STEEL-002,BLANK-01")]
		[InlineData(3, "ModeList", "MANUAL", "STEEL-002,BLANK-01")]
		public void Browse_ListsTheChosenFilesSamplesInTheDateRangeAndFilters(int lastDay, string list, string values, string expected)
		{
			BSTier bsTier = Host.Establish("LAB1");
			SampleBrowserParam query = Query(bsTier);
			query.StartDate = new DateTime(2026, 11, 2, 9, 30, 0);
			query.EndDate = new DateTime(2026, 11, lastDay, 23, 0, 0);
			if (list != null)
				typeof(SampleBrowserParam).GetProperty(list).SetValue(query, new ArrayList(values.Split(',')));
			DataTable samples = bsTier.GetBrowserData().Tables["Samples"];
			Assert.Equal(expected.Split(','), Column(samples, "SampleName"));
			Assert.All(Column(samples, "SampleType"), type => Assert.Contains(type, new[] { "Sample", "Check Standard", "Blank" }));
		}

		[Fact]
		public void Acquire_LoadsPickedSamplesWithElementLinesAndRepeats()
		{
			BSTier bsTier = Host.Establish("LAB1");
			Query(bsTier).SampleIDs.Add("20261102093000");
			Query(bsTier).SampleIDs.Add("20261103154500");
			DataSet dataSet = bsTier.Acquire(AcquisitionType.ACQUIRE);

			DataTable samples = dataSet.Tables["Samples"];
			Assert.Equal(new[] { "STEEL-001", "BLANK-01" }, Column(samples, "SampleName"));
			Assert.Equal(new DateTime(2026, 11, 2, 9, 30, 0), samples.Rows[0]["AcquireDate"]);
			Assert.Equal(new[] { "Sample", "Blank" }, Column(samples, "SampleType"));

			DataTable elements = dataSet.Tables["ElementLines"];
			Assert.Equal(new[] { "0.412", "H 0.0123", "1.235", "L 0.577", "0.0173" }, Column(elements, "AnalysisResult"));

			DataTable repeats = dataSet.Tables["Repeats"];
			// Thirteen rows: the first sample has three element lines with three repeats each, the
			// second has two with two each.
			Assert.Equal(3 * 3 + 2 * 2, repeats.Rows.Count);
			DataRow cuFirst = repeats.Select("ElemName = 'Cu' AND RepeatNum = 1")[0];
			Assert.Equal("H", cuFirst["FailFlag"]);
			// Compared to six decimal places, since the stored repeat is a floating-point product.
			Assert.Equal(0.0123456 * 0.99, (double)cuFirst["Results"], 6);
			Assert.Equal("20261102093000002", cuFirst["REPSLINK"]);
			// REPSLINK ties each repeat to its element line, and the linked line must carry the
			// same ElemID.
			Assert.Equal(elements.Select("REPSLINK = '20261102093000002'")[0]["ElemID"], cuFirst["ElemID"]);
			// The working table used while reading repeats must not be left in the returned data
			// set.
			Assert.Null(dataSet.Tables["RepeatsTmp"]);
		}

		[Fact]
		public void Acquire_WithoutRepeatsAndAppendingOntoTheSession()
		{
			BSTier bsTier = Host.Establish("LAB1");
			// APPEND with no earlier acquisition has nothing to add to and must throw.
			Assert.Throws<BSTierException>(() => bsTier.Acquire(AcquisitionType.APPEND));

			Query(bsTier).GetRepeats = false;
			Query(bsTier).SampleIDs.Add("20261102093000");
			DataSet dataSet = bsTier.Acquire(AcquisitionType.ACQUIRE);
			Assert.Null(dataSet.Tables["Repeats"]);
			Assert.Equal(3, dataSet.Tables["ElementLines"].Rows.Count);

			Query(bsTier).GetRepeats = true;
			Query(bsTier).SampleIDs.Clear();
			Query(bsTier).SampleIDs.Add("20261102141000");
			// APPEND returns the same DataSet: element lines go from 3 to 6, and Repeats appears
			// with only the new sample's 3 × 2 rows, since the first acquisition skipped repeats.
			Assert.Same(dataSet, bsTier.Acquire(AcquisitionType.APPEND));
			Assert.Equal(new[] { "STEEL-001", "STEEL-002" }, Column(dataSet.Tables["Samples"], "SampleName"));
			Assert.Equal(6, dataSet.Tables["ElementLines"].Rows.Count);
			Assert.Equal(3 * 2, dataSet.Tables["Repeats"].Rows.Count);
		}

		[Fact]
		public void Acquire_ReadsTheRepeatsOfEveryOneOfMoreThanAHundredElements()
		{
			BSTier bsTier = Host.Establish("LAB3");
			Query(bsTier).SampleIDs.Add("20261104080000");
			DataSet dataSet = bsTier.Acquire(AcquisitionType.ACQUIRE);
			Assert.Equal(120, dataSet.Tables["ElementLines"].Rows.Count);
			Assert.Equal(120 * 2, dataSet.Tables["Repeats"].Rows.Count);
			// Counting distinct ElemIDs shows that every one of the 120 elements got its repeats,
			// not just the first hundred.
			Assert.Equal(120, dataSet.Tables["Repeats"].DefaultView.ToTable(true, "ElemID").Rows.Count);
		}

		[Fact]
		public void Query_SavedAndReloadedKeepsTheChoicesAndResetsRelativeDates()
		{
			BSTier bsTier = Host.Establish("LAB1");
			SampleBrowserParam query = Query(bsTier);
			query.MethodList.Add("STEEL");
			query.OperatorList.Add("JB");
			query.SampleTypeList.Add("Sample");
			query.ModeList.Add("AUTO");
			query.GetRepeats = false;
			query.SampleIDs.Add("20261102093000");
			query.DateSelectType = "DaySelect";
			query.DaysSelected = 5;
			query.WeeksSelected = 3;
			query.StartDate = new DateTime(2020, 1, 1);
			MemoryStream stream = new MemoryStream();
			query.Save(stream);
			stream.Position = 0;

			SampleBrowserParam reloaded = Query(Host.Establish("LAB1", stream));
			Assert.Equal(new[] { "STEEL" }, reloaded.MethodPropList());
			Assert.Equal(new[] { "JB" }, reloaded.OperatorPropList());
			Assert.Equal(new[] { "Sample" }, reloaded.SampleTypePropList());
			Assert.Equal(new[] { "AUTO" }, reloaded.ModePropList());
			Assert.False(reloaded.GetRepeats);
			Assert.Equal(new object[] { "20261102093000" }, reloaded.SampleIDs.ToArray());
			Assert.Equal(5, reloaded.DaysSelected);
			// Only DaySelect is chosen, so the saved WeeksSelected of 3 is not expected back; it
			// reloads as 1 while DaysSelected keeps 5.
			Assert.Equal(1, reloaded.WeeksSelected);
			Assert.True(reloaded.StartDate > new DateTime(2020, 1, 1));
			Assert.Equal("LAB1", reloaded.ElemDBName);

			// Bytes that are not a saved query make Establish throw a BSTierException.
			Assert.Throws<BSTierException>(() => Host.Establish(null, new MemoryStream(new byte[] { 1, 2, 3 })));

			stream = new MemoryStream();
			new BinaryFormatter().Serialize(stream, new NotAQuery());
			stream.Position = 0;
			Assert.Throws<BSTierException>(() => Host.Establish(null, stream));
			// The callback would set Built, so false shows the stream was refused before a
			// NotAQuery was built.
			Assert.False(NotAQuery.Built);
		}

		[Serializable]
		private class NotAQuery
		{
			/// <summary>
			/// Static, so it outlives the failed Establish; the assembly turns off parallel tests,
			/// so no other test sets it at the same time.
			/// </summary>
			public static bool Built;

			[OnDeserialized]
			private void Deserialized(StreamingContext context)
			{
				Built = true;
			}
		}

		[Fact]
		public void TestConnection_FailsOnAMissingFolder()
		{
			Host.Establish(null).TestConnection();

			BSTier bsTier = new AddInManager().GetBSTier(new BSTierInfo("Samples DBase"));
			// Establish only builds the connection and does not open it, so a missing folder is
			// reported just by TestConnection.
			bsTier.Establish(new DBConAccess(Path.Combine(Host.CopyData(), "missing"), "SAMPLES", false, false), null);
			Assert.Throws<BSTierException>(() => bsTier.TestConnection());
		}

		[Fact]
		public void HostLookUps_AnswerFromTheSession()
		{
			BSTier bsTier = Host.Establish(null);
			Assert.Equal(new[] { ProviderType.File }, bsTier.GetProviderList());
			Assert.IsType<SampleBrowserParam>(bsTier.GetDepSessionObject());
			ProviderTSpecDBase provider = new ProviderTSpecDBase();
			// A new provider that was never connected answers null for each of these readers.
			Assert.Null(provider.GetSample());
			Assert.Null(provider.Get21CFR());
			Assert.Null(provider.GetJournal());
			Assert.Null(provider.GetUser());
		}
	}
}
