using System.Collections;
using System.Text;

namespace TSpecDOS.Data
{
	/// <summary>
	/// Helpers shared by the dBase readers and the BS tier.
	/// </summary>
	public class AddInUtils
	{
		/// <summary>
		/// The sample types as the instrument stores them, each beside its display name.
		/// </summary>
		private static readonly string[,] mSampleTypes = new string[,]
		{
			{ "S", "Sample" },
			{ "B", "Blank" },
			{ "C", "Check Standard" },
			{ "Q", "QC Sample" }
		};

		/// <summary>
		/// Builds the parenthesised list of quoted IDs for an SQL IN clause, for example
		/// ('20240305100200', '20240305110500').
		/// </summary>
		public static string BuildWhereListText(ArrayList sampleIDs)
		{
			StringBuilder whereList = new StringBuilder("(");
			for (int i = 0; i < sampleIDs.Count; i++)
			{
				if (i > 0)
					whereList.Append(", ");
				whereList.Append("'" + sampleIDs[i].ToString().Replace("'", "''") + "'");
			}
			whereList.Append(")");
			return whereList.ToString();
		}

		/// <summary>
		/// Translates a stored sample type code to its display name; an unknown code is returned unchanged.
		/// </summary>
		public static string TranslateSampleType(string sampleType)
		{
			return Translate(sampleType, 0, 1);
		}

		/// <summary>
		/// Translates a sample type display name to its stored code; an unknown name is returned unchanged.
		/// </summary>
		public static string TranslateToSampleTypeCode(string sampleType)
		{
			return Translate(sampleType, 1, 0);
		}

		private static string Translate(string value, int from, int to)
		{
			for (int i = 0; i < mSampleTypes.GetLength(0); i++)
			{
				if (mSampleTypes[i, from] == value)
					return mSampleTypes[i, to];
			}
			return value;
		}
	}
}
