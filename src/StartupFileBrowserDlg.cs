/*
 * Shows a dialog that lists the .dbf files in one directory and lets the user sort them by name,
 * date or size and pick one. The caller runs Initialize to set the directory and fill the list
 * before showing the form, and after DialogResult.OK reads DataDir and DataFile. DataFile holds
 * the chosen name without its extension. RefreshFileList rebuilds the list whenever the directory
 * changes. Sorting hands a ListViewColumnComparer for the clicked column to the ListView, and an
 * asterisk marks the sorted header.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace TSpecDOS.Data
{
	/// <summary>
	/// Summary description for StartupFileBrowserDlg.
	/// </summary>
	public class StartupFileBrowserDlg : System.Windows.Forms.Form
	{
		public StartupFileBrowserDlg()
		{
			InitializeComponent();
			// Marks the name column as sorted, matching the name sort that RefreshFileList
			// applies.
			listView1.Columns[0].Text = "Database Name*";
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

		public string DataDir
		{
			get { return mDataDir; }
		}

		public string DataFile
		{
			get { return mDataFile; }
		}

		private void AddFileToList(FileInfo fi)
		{
			string fileName = fi.Name;
			string shortName = Path.GetFileNameWithoutExtension(fileName);
			// Leaves out SAMPLES in any letter case, and names beginning with 0, the same prefix
			// DBaseRepeat puts before ElemDBName in its table name.
			if (shortName.ToUpper() == "SAMPLES" || shortName.StartsWith("0"))
				return;
			DateTime lastWrite = fi.LastWriteTime;
            // The row holds the name without extension, the last write time as text and the size
            // in bytes. The comparer reads the date from Tag and parses the size text back to a
            // long.
            string[] fileItem = new string[] { shortName, lastWrite.ToString(), fi.Length.ToString() };
			ListViewItem item = new ListViewItem(fileItem, 0);
			item.Tag = lastWrite;
			listView1.Items.Add(item);
		}

		private bool RefreshFileList()
		{
			bool res = true;
			// Both buttons are disabled and a wait cursor is shown while the directory is read.
			mCursorSearch = Cursors.WaitCursor;
			Cursor.Current = mCursorSearch;
			btnOK.Enabled = false;
			btnCancel.Enabled = false;
			// Clearing also removes the placeholder row that InitializeComponent adds.
			listView1.Items.Clear();
			// A missing directory leaves the list empty and raises no error.
			if (Directory.Exists(mDataDir))
			{
				DirectoryInfo di = new DirectoryInfo(mDataDir);
				foreach(FileInfo fi in di.GetFiles())
				{
					// The extension is matched ignoring case, as on Windows, so the instrument's
					// upper-case .DBF files are listed where file names are case-sensitive.
					if (fi.Extension.ToLower() == ".dbf")
						AddFileToList(fi);
				}

				// Sorts by name through the click handler. mSortColumn keeps its last value, so
				// resetting mAscending here is what makes the sort ascending even when name was
				// already the sort column.
				mAscending = true;
				ColumnClickEventArgs args = new ColumnClickEventArgs(0);
				listView1_ColumnClick(this, args);
			}
			mCursorSearch = Cursors.Default;
			Cursor.Current = mCursorSearch;
			btnCancel.Enabled = true;
			// OK stays off until a row is selected, since the rebuilt list has no selection.
			btnOK.Enabled = false;

			return res;
		}

		public void Initialize(string path, string filename, string filter, 
			bool allowChangePath)
		{
			// Must run before the dialog is shown. No row is selected from filename, but DataFile
			// still returns it if the user cancels.
			mDataDir = path;
			mDataFile = filename;
			mFileFilter = filter;
			btnDirectory.Enabled = allowChangePath;
			lblDataDir.Text = mDataDir;
			RefreshFileList();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem(new string[] {
																													  "9588.D",
																													  "4/12/2006 5:12 pm"}, -1);
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(StartupFileBrowserDlg));
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.listView1 = new System.Windows.Forms.ListView();
			this.colName = new System.Windows.Forms.ColumnHeader();
			this.colDate = new System.Windows.Forms.ColumnHeader();
			this.lblDataDir = new System.Windows.Forms.Label();
			this.btnDirectory = new System.Windows.Forms.Button();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.colSize = new System.Windows.Forms.ColumnHeader();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.btnOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnOK.Location = new System.Drawing.Point(344, 360);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(128, 32);
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnCancel.Location = new System.Drawing.Point(200, 360);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(128, 32);
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// listView1
			// 
			this.listView1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left));
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.colName,
																						this.colDate,
																						this.colSize});
			this.listView1.GridLines = true;
			this.listView1.HideSelection = false;
			this.listView1.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
																					  listViewItem1});
			this.listView1.Location = new System.Drawing.Point(16, 96);
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(456, 246);
			this.listView1.TabIndex = 8;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.DoubleClick += new System.EventHandler(this.listView1_DoubleClick);
			this.listView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView1_ColumnClick);
			this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
			// 
			// colName
			// 
			this.colName.Text = "Sample File";
			this.colName.Width = 193;
			// 
			// colDate
			// 
			this.colDate.Text = "Date";
			this.colDate.Width = 178;
			// 
			// lblDataDir
			// 
			this.lblDataDir.BackColor = System.Drawing.SystemColors.Control;
			this.lblDataDir.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblDataDir.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblDataDir.Location = new System.Drawing.Point(16, 56);
			this.lblDataDir.Name = "lblDataDir";
			this.lblDataDir.Size = new System.Drawing.Size(424, 24);
			this.lblDataDir.TabIndex = 11;
			this.lblDataDir.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnDirectory
			// 
			this.btnDirectory.BackColor = System.Drawing.SystemColors.Control;
			this.btnDirectory.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnDirectory.Location = new System.Drawing.Point(448, 56);
			this.btnDirectory.Name = "btnDirectory";
			this.btnDirectory.Size = new System.Drawing.Size(24, 24);
			this.btnDirectory.TabIndex = 43;
			this.btnDirectory.Text = "...";
			this.btnDirectory.Click += new System.EventHandler(this.btnDirectory_Click);
			// 
			// textBox1
			// 
			this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.textBox1.Location = new System.Drawing.Point(16, 8);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(456, 16);
			this.textBox1.TabIndex = 4;
			this.textBox1.Text = "Select a database file and click \"OK\" to select samples";
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.White;
			this.panel1.Controls.Add(this.textBox1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(488, 32);
			this.panel1.TabIndex = 10;
			// 
			// colSize
			// 
			this.colSize.Text = "Size";
			this.colSize.Width = 81;
			// 
			// StartupFileBrowserDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(488, 398);
			this.Controls.Add(this.btnDirectory);
			this.Controls.Add(this.lblDataDir);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(496, 864);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(496, 432);
			this.Name = "StartupFileBrowserDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "File Selection";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if (listView1.SelectedItems.Count == 0)
			{
				MessageBox.Show("No database has been selected", "Attention",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			// The label holds mDataDir, as set in Initialize or after a directory change.
			mDataDir = lblDataDir.Text;
			// Column 0 holds the file name without its extension.
			mDataFile = listView1.SelectedItems[0].SubItems[0].Text;
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
			Close();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			Close();
		}

		private void listView1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			btnOK.Enabled = (listView1.SelectedItems.Count > 0);
		}

		private void btnDirectory_Click(object sender, System.EventArgs e)
		{
			string description = "Select another directory for locating BrimerelSpec/DOS database files";
			// Reset clears earlier settings before the description and starting path are set
			// again.
			this.folderBrowserDialog1.Reset();
			this.folderBrowserDialog1.ShowNewFolderButton = true;
			this.folderBrowserDialog1.Description = description;
			this.folderBrowserDialog1.SelectedPath = mDataDir;
			DialogResult res = this.folderBrowserDialog1.ShowDialog();
			// On cancel, the directory and the list stay as they were.
			if (res == DialogResult.OK)
			{
				mDataDir = this.folderBrowserDialog1.SelectedPath;
				lblDataDir.Text = mDataDir;
				RefreshFileList();
			}
		}

		private void listView1_ColumnClick(object sender, 
			System.Windows.Forms.ColumnClickEventArgs e)
		{
            if (e.Column == 0)
            {
                listView1.Columns[0].Text = "Database Name*";
                listView1.Columns[1].Text = "Date";
                listView1.Columns[2].Text = "Size";
            }
            else if (e.Column == 1)
            {
                listView1.Columns[0].Text = "Database Name";
                listView1.Columns[1].Text = "Date*";
                listView1.Columns[2].Text = "Size";
                
            }
            else
            {
                listView1.Columns[0].Text = "Database Name";
                listView1.Columns[1].Text = "Date";
                listView1.Columns[2].Text = "Size*";
            }
			// A new column starts ascending, and a repeat click uses the direction flipped after
			// the previous sort. Clicking Date, Date, then Size sorts date ascending, date
			// descending, then size ascending.
			if (mSortColumn != e.Column)
			{
				mSortColumn = e.Column;
				mAscending = true;
			}
			listView1.ListViewItemSorter = 
				new ListViewColumnComparer(e.Column, mAscending);
			listView1.Sort();
            // Stores the direction that the next click on this column will use.
            mAscending = !mAscending;
		}

		private void listView1_DoubleClick(object sender, System.EventArgs e)
		{
			btnOK_Click(sender, e);
		}

		#region member variables
		private string mDataFile;
		private string mDataDir;
		private string mFileFilter;
		private int mSortColumn;
		private bool mAscending = true;
        private Cursor mCursorSearch;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.ColumnHeader colName;
		private System.Windows.Forms.ColumnHeader colDate;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.Label lblDataDir;
		private System.Windows.Forms.Button btnDirectory;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ColumnHeader colSize;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion
	}

	/// <summary>
	/// Orders ListView rows by one column for ListView.Sort; descending order swaps the operands
	/// instead of negating the result.
	/// </summary>
	class ListViewColumnComparer : System.Collections.IComparer
	{
		public ListViewColumnComparer()
		{
			mColumn = 0;
		}
		
		public ListViewColumnComparer(int column, bool ascending)
		{
			mColumn = column;
			mAscending = ascending;
		}
		
		public int SortColumn
		{
			set { mColumn = value; }
		}
		
		public int Compare(Object x, Object y)
		{
			int compareResult = 0;
			switch(mColumn)
			{
				case 0:
					// Names are compared with string.CompareTo, which is culture-sensitive.
					string xText =
						((ListViewItem)x).SubItems[mColumn].Text;
					string yText =
						((ListViewItem)y).SubItems[mColumn].Text;
					if (mAscending)
					{
						compareResult = xText.CompareTo(yText);
					}
					else
					{
						compareResult = yText.CompareTo(xText);
					}
					break;
				case 1:
					// Dates come from the Tag set in AddFileToList, so every row must carry a
					// DateTime there.
					DateTime xDate = (DateTime)((ListViewItem)x).Tag;
					DateTime yDate = (DateTime)((ListViewItem)y).Tag;
					if (mAscending)
					{
						compareResult = xDate.CompareTo(yDate);
					}
					else
					{
						compareResult = yDate.CompareTo(xDate);
					}
					break;
                case 2:
                    // The size text is parsed as a number, so 900 sorts before 1024, which a text
                    // comparison would reverse.
                    long xSize = Convert.ToInt64(((ListViewItem)x).SubItems[mColumn].Text);
                    long ySize = Convert.ToInt64(((ListViewItem)y).SubItems[mColumn].Text);
                    if (mAscending)
                    {
                        compareResult = xSize.CompareTo(ySize);
                    }
                    else
                    {
                        compareResult = ySize.CompareTo(xSize);
                    }
                    break;
			}

			// For any column other than 0, 1 or 2, every pair compares as equal.
			return compareResult;
		}

		int mColumn;  
		/// <summary>
		/// Ascending unless the two-argument constructor sets otherwise.
		/// </summary>
		bool mAscending = true;

	}
}
