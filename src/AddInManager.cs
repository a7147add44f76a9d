using System;

using Sherpa.SherpaBSTier;

namespace TSpecDOS.Data
{
    /// <summary>
    /// BS tier to allow Topos to work on Elemental and Replicate data picked up from remote databases.
    /// </summary>
    [SherpaBSTierProvider("Brimerel Spectrum(DOS) BS Tier for Samples Only")]
    public class AddInManager : IAddInMgr
    {
        public AddInManager()
        {
        }

        #region IAddInMgr
        public BSTier GetBSTier(BSTierInfo bsTierInfo)
        {
            BSTier bsTier = null;
            // Exact, case-sensitive match against the single name listed by GetDataTypeList; any
            // other type name yields null.
            if (bsTierInfo.DataTypeName.CompareTo("Samples DBase") == 0)
            {
                bsTier = new BSTSamplesDB();
            }
            return bsTier;
        }

        public System.Collections.ArrayList GetDataTypeList()
        {
            System.Collections.ArrayList dataTypeList = new System.Collections.ArrayList();
            // Must stay identical to the name checked in GetBSTier.
            dataTypeList.Add("Samples DBase");
            return dataTypeList;
        }


        public byte[] GetWhat()
        {
            // Returns a new 48-byte array on every call, so callers cannot alter a shared copy.
            byte[] key = new byte[48]; // placeholder: 48-byte key
            return key;
        }
        #endregion

    }
}
