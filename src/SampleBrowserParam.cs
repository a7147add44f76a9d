/*
 * Holds the filter choices for a sample browser query and saves them with binary serialization.
 * The filter lists, the date-selection mode, the day and week counts, and the repeat and
 * internal-standard flags are written under a version number. The serialization constructor reads
 * them back and resets StartDate and EndDate to now except in RangeSelect mode. ManualWhereList,
 * ElemDBName, ElemLink, NumEle and NumRep are not serialized; DBaseSample and DBaseRepeat set and
 * read them during one query pass.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Topos.ToposExceptions;
using Sherpa.DataTierInterface;

namespace TSpecDOS.Data
{
	[Serializable]
	public class SampleBrowserParam : BrowserParam, ISerializable
	{
		/// <summary>
		/// Each filter list is expected to hold strings; an empty list puts no restriction on its
		/// column in DBaseSample.GetBrowserData.
		/// </summary>
		private ArrayList mOperatorNames;
		private ArrayList mSampleTypes;
		private ArrayList mMethodNames;
        private ArrayList mModes;

        // below are additional properties for the user interface
        private string mDateSelectType;
        private int mDaysSelected;
        private int mWeeksSelected;

        /// <summary>
        /// Stays true after loading a stream older than version 2, because field initializers also
        /// run in the serialization constructor.
        /// </summary>
        private bool mGetRepeats = true;
        private bool mGetInternalStandards;

        /// <summary>
        /// Written as SampleBrowserVersion but never read back into this field, so a loaded object
        /// saves again with the current number. When adding a serialized value, raise it and gate
        /// the read by the new number.
        /// </summary>
        private int mVersion = 3;
        
        /// <summary>
        /// Null unless DBaseSample.GetSessionData built it from SampleIDs; DBaseRepeat only tests
        /// it for null.
        /// </summary>
        private string mManualWhereList;

        private string mElemDBName;
        private string mElemLink;
        private int mNumEle;
        private int mNumRep;

		/// <summary>
		/// Lists start empty rather than null, so the PropList methods work on a new object.
		/// </summary>
		public SampleBrowserParam() 
		{
            mDateSelectType = "TodaySelect";
            mDaysSelected = 1;
            mWeeksSelected = 1;

            mMethodNames = new ArrayList();
            mOperatorNames = new ArrayList();
            mSampleTypes = new ArrayList();
            mModes = new ArrayList();
        }

        /// <summary>
		/// For ISerializable
		/// </summary>
		protected SampleBrowserParam(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
		{
			// The lists and the date-selection values are read without a version check, so every
			// saved stream must contain them.
			int version = (int)info.GetValue("SampleBrowserVersion", typeof(int));
			mMethodNames = (ArrayList) info.GetValue("MethodNames", typeof(ArrayList));
			mOperatorNames = (ArrayList) info.GetValue("OperatorNames", typeof(ArrayList));
			mSampleTypes = (ArrayList) info.GetValue("SampleTypes", typeof(ArrayList));
            mModes = (ArrayList) info.GetValue("Modes", typeof(ArrayList));
			mDateSelectType = info.GetString("DateSelectType");
			mDaysSelected = info.GetInt32("DaysSelected");
			mWeeksSelected = info.GetInt32("WeeksSelected");
			// reinitialize start and dates based on selections
			if (mDateSelectType == "TodaySelect")
			{
				// In the today, day and week modes the saved dates are dropped and both set to
				// now, and the counts the mode does not use go back to 1. RangeSelect keeps the
				// dates the base class restored, and an unknown mode changes nothing.
				DaysSelected = 1;
				WeeksSelected = 1;
				base.StartDate = DateTime.Now;
				base.EndDate = DateTime.Now;
			}
			else if (mDateSelectType == "DaySelect")
			{
				WeeksSelected = 1;
				base.StartDate = DateTime.Now;
				base.EndDate = DateTime.Now;
			}
			else if (mDateSelectType == "WeekSelect")
			{
				DaysSelected = 1;
				base.StartDate = DateTime.Now;
				base.EndDate = DateTime.Now;
			}
			else if (mDateSelectType == "RangeSelect")
			{
				DaysSelected = 1;
				WeeksSelected = 1;
			}
            // A missing key makes GetBoolean throw, so each newer key is read only from streams of
            // a high enough version; otherwise the field keeps its initializer value.
            if (version >= 2)
    			mGetRepeats = info.GetBoolean("GetRepeats");
            if (version >= 3)
    			mGetInternalStandards = info.GetBoolean("GetInternalStandards");
		}

		/// <summary>
		/// For ISerializable
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			// Base values are written first; each key name here must match the one read in the
			// serialization constructor.
			base.GetObjectData(info, ctxt);
			info.AddValue("SampleBrowserVersion", mVersion);
            
			info.AddValue("MethodNames", mMethodNames);
			info.AddValue("OperatorNames", mOperatorNames);
			info.AddValue("SampleTypes", mSampleTypes);
            info.AddValue("Modes", mModes);
  
			info.AddValue("DateSelectType", mDateSelectType);
			info.AddValue("DaysSelected", mDaysSelected);
			info.AddValue("WeeksSelected", mWeeksSelected);
            info.AddValue("GetRepeats", mGetRepeats);
            info.AddValue("GetInternalStandards", mGetInternalStandards);
		}

		#region Properties
		public string DateSelectType
		{
			get { return mDateSelectType; }
			set { mDateSelectType = value; }
		}

		public int DaysSelected 
		{ 
			get { return mDaysSelected; }
			set {mDaysSelected = value;}
		}

		public int WeeksSelected 
		{ 
			get { return mWeeksSelected; }
			set {mWeeksSelected = value;}
		}

        public bool GetRepeats
        { 
            get { return mGetRepeats; }
            set { mGetRepeats = value; }
        }

        public bool GetInternalStandards
        { 
            get { return mGetInternalStandards; }
            set { mGetInternalStandards = value; }
        }

        public ArrayList OperatorList
		{
            get { return mOperatorNames; }
            set { mOperatorNames = value; }
		}
        
        public ArrayList SampleTypeList
        {
            get { return mSampleTypes; }
            set { mSampleTypes = value; }
        }

        public ArrayList MethodList
		{
			get { return mMethodNames; }
			set { mMethodNames = value; }
		}

        public ArrayList ModeList
        {
            get { return mModes; }
            set { mModes = value; }
        }

        public string ManualWhereList
        {
            get { return mManualWhereList; }
            set { mManualWhereList = value; }
        }
        public string ElemDBName
        {
            get { return mElemDBName; }
            set { mElemDBName = value; }
        }
        public string ElemLink
        {
            get { return mElemLink; }
            set { mElemLink = value; }
        }
        public int NumEle
        {
            get { return mNumEle; }
            set { mNumEle = value; }
        }
        public int NumRep
        {
            get { return mNumRep; }
            set { mNumRep = value; }
        }

		#endregion

		/// <summary>
		/// Get the number of methods selected in the filter list
		/// </summary>
		/// <returns>number of methods selected in the filter list</returns>
        public int MethodPropCount()
        {
            int count = 0;
            // Returns 0 when MethodList has been set to null.
            if (mMethodNames != null)
            {
                count = mMethodNames.Count;
            }
            return count;
        }

        public string[] MethodPropList()
        {
            // The foreach casts each element to string, so a non-string entry throws
            // InvalidCastException; null entries are copied as null.
            string[] methNames = new string[mMethodNames.Count];
            int counter = 0;
            foreach (string methodName in mMethodNames)
            {
                methNames[counter++] = methodName;
            }
            return methNames;
        }

        /// <summary>
		/// Get a list of the sample type names for the selection
		/// </summary>
        /// <returns>array of sample type names</returns>
        public string[] SampleTypePropList()
        {
            string[] sampleTypes = new string[mSampleTypes.Count];
            int counter = 0;
            foreach (string sampleType in mSampleTypes)
            {
                sampleTypes[counter++] = sampleType;
            }
            return sampleTypes;
        }

		/// <summary>
		/// Get a list of the operator names for the selection
		/// </summary>
		/// <returns>array of operator names</returns>
		public string[] OperatorPropList()
		{
            string[] opers = new string[mOperatorNames.Count];
            int counter = 0;
            foreach (string oper in mOperatorNames)
            {
                // Null and empty names are skipped, but the array keeps the list's full length, so
                // the skipped names leave null slots at the end: {op1, '', op2} gives [op1, op2,
                // null].
                if (oper != null && oper != string.Empty)
                    opers[counter++] = oper;
            }
            return opers;
        }

        public string[] ModePropList()
        {
            string[] modes = new string[mModes.Count];
            int counter = 0;
            foreach (string mode in mModes)
            {
                modes[counter++] = mode;
            }
            return modes;
        }

        /// <summary>
		/// Get a list of the prop ids of the samples selected
		/// </summary>
		/// <returns>array of sample prop ids</returns>
		public int[] SmplIDPropIDList()
		{
            int[] smplIDs = new int[SampleIDs.Count];
            int counter = 0;
            // Each SampleIDs entry is unboxed as int, so it must be a boxed int.
            foreach	(int smplID in SampleIDs)
            {
                smplIDs[counter++] = smplID;
            }
            return smplIDs;
		}

		#region Serialize
		override public void Save(Stream stream)
		{
			try
			{
				BinaryFormatter bf = new BinaryFormatter();
				// Serializes the whole object through GetObjectData, including the base class
				// values.
				bf.Serialize(stream, this);
			}
			catch (SerializationException se)
			{
				// Each failure becomes a BSTierException with the cause kept as the inner
				// exception. The SystemException catch takes any other system error, and
				// exceptions outside that hierarchy propagate unchanged.
				throw new BSTierException("Failed Saving Session Query params", se);
			}
			catch (TargetInvocationException tie)
			{
				throw new BSTierException("Failed Saving Session Query params", tie);
			}
			catch (SystemException ex)
			{
				throw new BSTierException("Failed Saving Session Query Params", ex);
			}
		}
		#endregion
	}
}
