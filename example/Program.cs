using System;
using System.Data;
using System.IO;
using System.Reflection;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using Topos.ToposExceptions;
using Topos.TPDBConnection;

namespace TSpecDOS.Data.Example
{
	/// <summary>
	/// Does the host's part: loads the add-in, establishes a session on the folder of dBASE files
	/// given as the first argument, shows the setup dialog, acquires and prints the session data.
	/// A second argument names a query file, read at the start when it exists and saved at the end.
	/// </summary>
	public class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: Example.exe <folder of SAMPLES.DBF> [query file]");
				return 2;
			}
			Assembly addIn = Assembly.Load("TSpecDOS.Data");
			IAddInMgr addInMgr = null;
			foreach (Type type in addIn.GetTypes())
			{
				if (type.IsDefined(typeof(SherpaBSTierProviderAttribute), false))
					addInMgr = (IAddInMgr)Activator.CreateInstance(type);
			}
			Console.WriteLine("Data types: " + String.Join(", ", (string[])addInMgr.GetDataTypeList().ToArray(typeof(string))));
			BSTier bsTier = addInMgr.GetBSTier(new BSTierInfo("Samples DBase"));
			DBConAccess dbCon = new DBConAccess(Path.GetFullPath(args[0]), "SAMPLES", true, true);
			string queryFile = args.Length > 1 ? args[1] : null;
			try
			{
				if (queryFile != null && File.Exists(queryFile))
				{
					using (Stream stream = File.OpenRead(queryFile))
						bsTier.Establish(dbCon, stream);
				}
				else
					bsTier.Establish(dbCon, null);
				bsTier.TestConnection();
				if (bsTier.Setup() != System.Windows.Forms.DialogResult.OK)
				{
					Console.WriteLine("Setup cancelled: nothing acquired");
					return 0;
				}
				foreach (DataTable table in bsTier.Acquire(AcquisitionType.ACQUIRE).Tables)
				{
					Console.WriteLine("== " + table.TableName);
					foreach (DataColumn column in table.Columns)
						Console.Write(column.ColumnName + "\t");
					Console.WriteLine();
					foreach (DataRow row in table.Rows)
						Console.WriteLine(String.Join("\t", Array.ConvertAll(row.ItemArray, Convert.ToString)));
				}
				if (queryFile != null)
				{
					using (Stream stream = File.Create(queryFile))
						((ISetupParams)bsTier.GetDepSessionObject()).Save(stream);
				}
			}
			catch (BSTierException e)
			{
				Console.Error.WriteLine(e.Message);
				return 1;
			}
			return 0;
		}
	}
}
