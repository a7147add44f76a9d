using System;
using System.IO;
using System.Windows.Forms;
using Sherpa.SherpaBSTier;
using Topos.TPDBConnection;
using Xunit;

// The dialogs share one display, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TSpecDOS.Data.Tests
{
	/// <summary>
	/// Plays the host: a session over a copy of stubs/data, and answers to the dialogs it shows.
	/// </summary>
	internal static class Host
	{
		/// <summary>
		/// Copies the named files of stubs/data, or all of them, to a new folder.
		/// </summary>
		public static string CopyData(params string[] files)
		{
			string dir = Path.Combine(Path.GetTempPath(), "tspec-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data")))
			{
				if (files.Length == 0 || Array.IndexOf(files, Path.GetFileName(file)) >= 0)
					File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
			}
			return dir;
		}

		/// <summary>
		/// Gets the BS tier from the add-in and establishes a session on a copy of stubs/data;
		/// with elemDB the user picks that element database in the file dialog, else no user
		/// override is allowed and no dialog shows.
		/// </summary>
		public static BSTier Establish(string elemDB, Stream query = null)
		{
			BSTier bsTier = new AddInManager().GetBSTier(new BSTierInfo("Samples DBase"));
			if (elemDB != null)
			{
				Answer<StartupFileBrowserDlg>(dlg =>
				{
					foreach (ListViewItem item in Find<ListView>(dlg, "listView1").Items)
						item.Selected = (item.Text == elemDB);
					Click(dlg, "btnOK");
				});
			}
			bsTier.Establish(new DBConAccess(CopyData(), "SAMPLES", elemDB != null, elemDB != null), query);
			return bsTier;
		}

		/// <summary>
		/// Runs answer on the next dialog of type T once it shows.
		/// </summary>
		public static void Answer<T>(Action<T> answer) where T : Form
		{
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form is T && form.Visible)
					{
						timer.Stop();
						answer((T)form);
						return;
					}
				}
			};
			timer.Start();
		}

		public static T Find<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		public static void Click(Form form, string name)
		{
			Find<Button>(form, name).PerformClick();
		}
	}
}
