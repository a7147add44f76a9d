/*
 * Edits the query settings held in a SampleBrowserParam and lets the user pick samples from a
 * browsed list. The constructor copies the settings into the controls. Browse and OK both write
 * the controls back through StoreParams before acting. Browse binds the grid to the "Samples"
 * table of the BS tier's browser data. OK requires at least one picked row and fills SampleIDs
 * from the ManualSelectKey column of the picked rows.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;

using Sherpa.SherpaBSTier;
using Sherpa.BSTierInterface;

namespace TSpecDOS.Data
{
	/// <summary>
	/// Query setup: the dates, the filters and whether to get repeats, stored to the
	/// SampleBrowserParam; browses the samples they select and hands the picked ones to SampleIDs.
	/// </summary>
	public class SampleBrowserDlg : System.Windows.Forms.Form, IBSTierSetup
	{
		public SampleBrowserDlg(BSTier bsTier, ISetupParams setupParams)
		{
			InitializeComponent();
			mBSTier = bsTier;
			mParams = (SampleBrowserParam)setupParams;
			// The values from the settings must fit the controls, so DaysSelected and
			// WeeksSelected must lie between 1 and 999.
			ShowParams();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The column of the browsed samples whose values of the picked rows go to SampleIDs.
		/// </summary>
		public string ManualSelectKey
		{
			// Must name a column of the browsed Samples table before OK is clicked, since
			// btnOK_Click reads each picked row by this name.
			get { return mManualSelectKey; }
			set { mManualSelectKey = value; }
		}

		private void ShowParams()
		{
			// If DateSelectType matches none of the four names, no button is checked, and
			// StoreParams then stores "TodaySelect".
			rbToday.Checked = (mParams.DateSelectType == "TodaySelect");
			rbDays.Checked = (mParams.DateSelectType == "DaySelect");
			rbWeeks.Checked = (mParams.DateSelectType == "WeekSelect");
			rbRange.Checked = (mParams.DateSelectType == "RangeSelect");
			nudDays.Value = mParams.DaysSelected;
			nudWeeks.Value = mParams.WeeksSelected;
			dtpStart.Value = mParams.StartDate;
			dtpEnd.Value = mParams.EndDate;
			txtMethods.Text = String.Join(", ", mParams.MethodPropList());
			txtOperators.Text = String.Join(", ", mParams.OperatorPropList());
			txtSampleTypes.Text = String.Join(", ", mParams.SampleTypePropList());
			txtModes.Text = String.Join(", ", mParams.ModePropList());
			chkGetRepeats.Checked = mParams.GetRepeats;
		}

		/// <summary>
		/// Stores the choices; the dates run from the start of the first day to the end of the last.
		/// </summary>
		private void StoreParams()
		{
			DateTime startDay = DateTime.Today;
			DateTime endDay = DateTime.Today;
			mParams.DaysSelected = (int)nudDays.Value;
			mParams.WeeksSelected = (int)nudWeeks.Value;
			if (rbDays.Checked)
			{
				mParams.DateSelectType = "DaySelect";
				// The count includes today: with 3 days on the 10th, the start is the 8th.
				startDay = DateTime.Today.AddDays(1 - mParams.DaysSelected);
			}
			else if (rbWeeks.Checked)
			{
				mParams.DateSelectType = "WeekSelect";
				// Whole weeks back including today: 1 week on the 10th starts on the 4th, which
				// gives 7 days.
				startDay = DateTime.Today.AddDays(1 - 7 * mParams.WeeksSelected);
			}
			else if (rbRange.Checked)
			{
				mParams.DateSelectType = "RangeSelect";
				startDay = dtpStart.Value.Date;
				endDay = dtpEnd.Value.Date;
			}
			else
				mParams.DateSelectType = "TodaySelect";
			mParams.StartDate = startDay;
			// The end is the last second of the end day: an end of the 5th is stored as the 5th at
			// 23:59:59.
			mParams.EndDate = endDay.AddDays(1).AddSeconds(-1);
			mParams.MethodList = SplitList(txtMethods.Text);
			mParams.OperatorList = SplitList(txtOperators.Text);
			mParams.SampleTypeList = SplitList(txtSampleTypes.Text);
			mParams.ModeList = SplitList(txtModes.Text);
			mParams.GetRepeats = chkGetRepeats.Checked;
		}

		/// <summary>
		/// The comma separated values of a filter box; an empty box gives an empty list.
		/// </summary>
		private static ArrayList SplitList(string text)
		{
			ArrayList list = new ArrayList();
			// Values are trimmed and blanks dropped: " Cu, ,Fe " gives Cu and Fe.
			foreach (string value in text.Split(','))
			{
				if (value.Trim().Length > 0)
					list.Add(value.Trim());
			}
			return list;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.rbToday = new System.Windows.Forms.RadioButton();
			this.rbDays = new System.Windows.Forms.RadioButton();
			this.nudDays = new System.Windows.Forms.NumericUpDown();
			this.rbWeeks = new System.Windows.Forms.RadioButton();
			this.nudWeeks = new System.Windows.Forms.NumericUpDown();
			this.rbRange = new System.Windows.Forms.RadioButton();
			this.dtpStart = new System.Windows.Forms.DateTimePicker();
			this.lblTo = new System.Windows.Forms.Label();
			this.dtpEnd = new System.Windows.Forms.DateTimePicker();
			this.lblMethods = new System.Windows.Forms.Label();
			this.txtMethods = new System.Windows.Forms.TextBox();
			this.lblOperators = new System.Windows.Forms.Label();
			this.txtOperators = new System.Windows.Forms.TextBox();
			this.lblSampleTypes = new System.Windows.Forms.Label();
			this.txtSampleTypes = new System.Windows.Forms.TextBox();
			this.lblModes = new System.Windows.Forms.Label();
			this.txtModes = new System.Windows.Forms.TextBox();
			this.chkGetRepeats = new System.Windows.Forms.CheckBox();
			this.lblHelp = new System.Windows.Forms.Label();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.dgvSamples = new System.Windows.Forms.DataGridView();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.nudDays)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWeeks)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dgvSamples)).BeginInit();
			this.SuspendLayout();
			// 
			// rbToday
			// 
			this.rbToday.Location = new System.Drawing.Point(12, 12);
			this.rbToday.Name = "rbToday";
			this.rbToday.Size = new System.Drawing.Size(80, 24);
			this.rbToday.TabIndex = 0;
			this.rbToday.Text = "Today";
			// 
			// rbDays
			// 
			this.rbDays.Location = new System.Drawing.Point(100, 12);
			this.rbDays.Name = "rbDays";
			this.rbDays.Size = new System.Drawing.Size(80, 24);
			this.rbDays.TabIndex = 1;
			this.rbDays.Text = "Last days";
			// 
			// nudDays
			// 
			this.nudDays.Location = new System.Drawing.Point(180, 14);
			this.nudDays.Maximum = new decimal(new int[] {999, 0, 0, 0});
			this.nudDays.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.nudDays.Name = "nudDays";
			this.nudDays.Size = new System.Drawing.Size(50, 20);
			this.nudDays.TabIndex = 2;
			this.nudDays.Value = new decimal(new int[] {1, 0, 0, 0});
			// 
			// rbWeeks
			// 
			this.rbWeeks.Location = new System.Drawing.Point(250, 12);
			this.rbWeeks.Name = "rbWeeks";
			this.rbWeeks.Size = new System.Drawing.Size(85, 24);
			this.rbWeeks.TabIndex = 3;
			this.rbWeeks.Text = "Last weeks";
			// 
			// nudWeeks
			// 
			this.nudWeeks.Location = new System.Drawing.Point(335, 14);
			this.nudWeeks.Maximum = new decimal(new int[] {999, 0, 0, 0});
			this.nudWeeks.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.nudWeeks.Name = "nudWeeks";
			this.nudWeeks.Size = new System.Drawing.Size(50, 20);
			this.nudWeeks.TabIndex = 4;
			this.nudWeeks.Value = new decimal(new int[] {1, 0, 0, 0});
			// 
			// rbRange
			// 
			this.rbRange.Location = new System.Drawing.Point(12, 40);
			this.rbRange.Name = "rbRange";
			this.rbRange.Size = new System.Drawing.Size(60, 24);
			this.rbRange.TabIndex = 5;
			this.rbRange.Text = "From";
			// 
			// dtpStart
			// 
			this.dtpStart.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpStart.Location = new System.Drawing.Point(80, 42);
			this.dtpStart.Name = "dtpStart";
			this.dtpStart.Size = new System.Drawing.Size(140, 20);
			this.dtpStart.TabIndex = 6;
			// 
			// lblTo
			// 
			this.lblTo.Location = new System.Drawing.Point(225, 44);
			this.lblTo.Name = "lblTo";
			this.lblTo.Size = new System.Drawing.Size(20, 20);
			this.lblTo.TabIndex = 7;
			this.lblTo.Text = "to";
			// 
			// dtpEnd
			// 
			this.dtpEnd.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpEnd.Location = new System.Drawing.Point(250, 42);
			this.dtpEnd.Name = "dtpEnd";
			this.dtpEnd.Size = new System.Drawing.Size(140, 20);
			this.dtpEnd.TabIndex = 8;
			// 
			// lblMethods
			// 
			this.lblMethods.Location = new System.Drawing.Point(12, 75);
			this.lblMethods.Name = "lblMethods";
			this.lblMethods.Size = new System.Drawing.Size(85, 20);
			this.lblMethods.TabIndex = 9;
			this.lblMethods.Text = "Methods";
			// 
			// txtMethods
			// 
			this.txtMethods.Location = new System.Drawing.Point(100, 72);
			this.txtMethods.Name = "txtMethods";
			this.txtMethods.Size = new System.Drawing.Size(200, 20);
			this.txtMethods.TabIndex = 10;
			// 
			// lblOperators
			// 
			this.lblOperators.Location = new System.Drawing.Point(320, 75);
			this.lblOperators.Name = "lblOperators";
			this.lblOperators.Size = new System.Drawing.Size(85, 20);
			this.lblOperators.TabIndex = 11;
			this.lblOperators.Text = "Operators";
			// 
			// txtOperators
			// 
			this.txtOperators.Location = new System.Drawing.Point(410, 72);
			this.txtOperators.Name = "txtOperators";
			this.txtOperators.Size = new System.Drawing.Size(200, 20);
			this.txtOperators.TabIndex = 12;
			// 
			// lblSampleTypes
			// 
			this.lblSampleTypes.Location = new System.Drawing.Point(12, 103);
			this.lblSampleTypes.Name = "lblSampleTypes";
			this.lblSampleTypes.Size = new System.Drawing.Size(85, 20);
			this.lblSampleTypes.TabIndex = 13;
			this.lblSampleTypes.Text = "Sample types";
			// 
			// txtSampleTypes
			// 
			this.txtSampleTypes.Location = new System.Drawing.Point(100, 100);
			this.txtSampleTypes.Name = "txtSampleTypes";
			this.txtSampleTypes.Size = new System.Drawing.Size(200, 20);
			this.txtSampleTypes.TabIndex = 14;
			// 
			// lblModes
			// 
			this.lblModes.Location = new System.Drawing.Point(320, 103);
			this.lblModes.Name = "lblModes";
			this.lblModes.Size = new System.Drawing.Size(85, 20);
			this.lblModes.TabIndex = 15;
			this.lblModes.Text = "Modes";
			// 
			// txtModes
			// 
			this.txtModes.Location = new System.Drawing.Point(410, 100);
			this.txtModes.Name = "txtModes";
			this.txtModes.Size = new System.Drawing.Size(200, 20);
			this.txtModes.TabIndex = 16;
			// 
			// chkGetRepeats
			// 
			this.chkGetRepeats.Location = new System.Drawing.Point(12, 130);
			this.chkGetRepeats.Name = "chkGetRepeats";
			this.chkGetRepeats.Size = new System.Drawing.Size(85, 24);
			this.chkGetRepeats.TabIndex = 17;
			this.chkGetRepeats.Text = "Get repeats";
			// 
			// lblHelp
			// 
			this.lblHelp.Location = new System.Drawing.Point(100, 134);
			this.lblHelp.Name = "lblHelp";
			this.lblHelp.Size = new System.Drawing.Size(400, 20);
			this.lblHelp.TabIndex = 18;
			this.lblHelp.Text = "Separate the values of a filter with commas; an empty filter selects all.";
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(520, 128);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(90, 26);
			this.btnBrowse.TabIndex = 19;
			this.btnBrowse.Text = "Browse";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// dgvSamples
			// 
			this.dgvSamples.AllowUserToAddRows = false;
			this.dgvSamples.AllowUserToDeleteRows = false;
			this.dgvSamples.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.dgvSamples.Location = new System.Drawing.Point(12, 162);
			this.dgvSamples.Name = "dgvSamples";
			this.dgvSamples.ReadOnly = true;
			this.dgvSamples.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dgvSamples.Size = new System.Drawing.Size(598, 276);
			this.dgvSamples.TabIndex = 20;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.Location = new System.Drawing.Point(338, 450);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(128, 32);
			this.btnCancel.TabIndex = 22;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Location = new System.Drawing.Point(482, 450);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(128, 32);
			this.btnOK.TabIndex = 21;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// SampleBrowserDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(622, 494);
			this.Controls.Add(this.rbToday);
			this.Controls.Add(this.rbDays);
			this.Controls.Add(this.nudDays);
			this.Controls.Add(this.rbWeeks);
			this.Controls.Add(this.nudWeeks);
			this.Controls.Add(this.rbRange);
			this.Controls.Add(this.dtpStart);
			this.Controls.Add(this.lblTo);
			this.Controls.Add(this.dtpEnd);
			this.Controls.Add(this.lblMethods);
			this.Controls.Add(this.txtMethods);
			this.Controls.Add(this.lblOperators);
			this.Controls.Add(this.txtOperators);
			this.Controls.Add(this.lblSampleTypes);
			this.Controls.Add(this.txtSampleTypes);
			this.Controls.Add(this.lblModes);
			this.Controls.Add(this.txtModes);
			this.Controls.Add(this.chkGetRepeats);
			this.Controls.Add(this.lblHelp);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.dgvSamples);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(630, 400);
			this.Name = "SampleBrowserDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Sample Selection";
			((System.ComponentModel.ISupportInitialize)(this.nudDays)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWeeks)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dgvSamples)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			// The choices are stored before the browser data is requested, so any edits made since
			// the last store are written first.
			StoreParams();
			Cursor.Current = Cursors.WaitCursor;
			dgvSamples.DataSource = mBSTier.GetBrowserData().Tables["Samples"];
			// The grid's default selection is cleared, so OK accepts only rows the user picks.
			dgvSamples.ClearSelection();
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// The picked rows' ManualSelectKey values replace the SampleIDs.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if (dgvSamples.SelectedRows.Count == 0)
			{
				MessageBox.Show("No sample has been selected", "Attention",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			// Stored again, so any choice changed after browsing is kept.
			StoreParams();
			// The old IDs are dropped and replaced by the IDs of the rows picked now.
			mParams.SampleIDs.Clear();
			foreach (DataGridViewRow row in dgvSamples.SelectedRows)
			{
				// Each row is read through its bound DataRowView, which gives the whole source
				// row, including columns the grid might not show.
				mParams.SampleIDs.Add(((DataRowView)row.DataBoundItem).Row[mManualSelectKey]);
			}
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
			Close();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			Close();
		}

		#region member variables
		private BSTier mBSTier;
		private SampleBrowserParam mParams;
		private string mManualSelectKey;
		private System.Windows.Forms.RadioButton rbToday;
		private System.Windows.Forms.RadioButton rbDays;
		private System.Windows.Forms.NumericUpDown nudDays;
		private System.Windows.Forms.RadioButton rbWeeks;
		private System.Windows.Forms.NumericUpDown nudWeeks;
		private System.Windows.Forms.RadioButton rbRange;
		private System.Windows.Forms.DateTimePicker dtpStart;
		private System.Windows.Forms.Label lblTo;
		private System.Windows.Forms.DateTimePicker dtpEnd;
		private System.Windows.Forms.Label lblMethods;
		private System.Windows.Forms.TextBox txtMethods;
		private System.Windows.Forms.Label lblOperators;
		private System.Windows.Forms.TextBox txtOperators;
		private System.Windows.Forms.Label lblSampleTypes;
		private System.Windows.Forms.TextBox txtSampleTypes;
		private System.Windows.Forms.Label lblModes;
		private System.Windows.Forms.TextBox txtModes;
		private System.Windows.Forms.CheckBox chkGetRepeats;
		private System.Windows.Forms.Label lblHelp;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.DataGridView dgvSamples;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion
	}
}
