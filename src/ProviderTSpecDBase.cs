using System;
using System.Data.OleDb;
using System.IO;

using Topos.TPDataTier;

using Sherpa.DataTierInterface;


namespace TSpecDOS.Data
{
    /// <summary>
    /// A Data tier provider object to allow Topos to work on Elemental and Replicate data picked up from remote databases.
    /// </summary>
    [ToposDataTierProvider("Provider for Text Format only")]
    public class ProviderTSpecDBase : ProviderAccess, ITopos
    {
        IGetData iGetData = null;
        bool mIsDBaseConnFormat = false;

        public ProviderTSpecDBase()
        {
        }

        /// <summary>
        /// Rewrites the base connection string on first use so OleDb opens the folder holding the
        /// dBASE files rather than a single file, then hands back the same base connection.
        /// </summary>
        private OleDbConnection GetConnection
        {
            get
            {
                // The flag makes the rewrite happen once; rewriting again would take the directory
                // of a directory.
                if (!mIsDBaseConnFormat)
                {
                    string coninfo = base.Connection.ConnectionString;
                    string[] coninfos = coninfo.Split(';');
                    // Only strings with more than two ';'-separated parts are rewritten; shorter
                    // ones are returned unchanged and the flag stays false, so the check repeats
                    // on each access.
                    if (coninfos.Length > 2)
                    {
                        mIsDBaseConnFormat = true;
                        // Assumes the second part is the file path, with or without a "Data
                        // Source=" prefix.
                        string filepath = coninfos[1];
                        if (filepath.StartsWith("Data Source="))
                        {
                            // Strips the 12-character "Data Source=" prefix so
                            // Path.GetDirectoryName sees a bare path, then restores it. For
                            // example "Data Source=C:\lab\SAMPLE.DBF" becomes "Data
                            // Source=C:\lab".
                            filepath = filepath.Remove(0, 12);
                            filepath = Path.GetDirectoryName(filepath);
                            filepath = "Data Source=" + filepath;
                        }
                        else
                        {
                            // Without the prefix the result is a bare directory, so the rebuilt
                            // string carries no "Data Source=" key for it.
                            filepath = Path.GetDirectoryName(coninfos[1]);
                        }
                        // Only the first two parts are kept; any further parts of the old string
                        // are dropped and replaced by the dBASE IV properties.
                        base.Connection.ConnectionString = string.Format("{0};{1};Extended Properties=dBASE IV;User ID=Admin;Password=",
                                                                coninfos[0], filepath);
                    }
                }
                return base.Connection;
            }
        }

        /// <summary>
        /// Call after the base connection string changes so the next access rewrites it again.
        /// </summary>
        public void ResetDBaseConnFormat()
        {
            mIsDBaseConnFormat = false;
        }

        /// <summary>
        /// Get an IGetData object containing all samples for the network defined by the DataTier.
        /// </summary>
        /// <returns>The IGetData object or null if it has not been possible to create it.</returns>

        public IGetData GetSample()
        {
            if (base.Connection != null)
            {
                // Each call replaces the stored iGetData, so it holds only the most recent reader.
                iGetData = new DBaseSample(GetConnection);
                iGetData.RestrictConnectionErrorMsg = base.IsCriticalEncryption;
                return iGetData;
            }
            return null;
        }


        /// <summary>
        /// Get an IGetData object containing all elements for the network defined by the DataTier.
        /// </summary>
        /// <returns>The IGetData object or null if it has not been possible to create it.</returns>

        public IGetData GetElements()
        {
            if (Connection != null)
            {
                iGetData = new DBaseElement(GetConnection);
                iGetData.RestrictConnectionErrorMsg = base.IsCriticalEncryption;
                return iGetData;
            }
            return null;
        }

        /// <summary>
        /// Get an IGetData object containing all repeats for the network defined by the DataTier.
        /// </summary>
        /// <returns>The IGetData object or null if it has not been possible to create it.</returns>

        public IGetData GetRepeats()
        {
            if (base.Connection != null)
            {
                iGetData = new DBaseRepeat(GetConnection);
                iGetData.RestrictConnectionErrorMsg = base.IsCriticalEncryption;
                return iGetData;
            }
            return null;
        }

        /// <summary>
        /// Get an IGetData object containing all 21CFR records for the network defined by the DataTier.
        /// </summary>
        /// <returns>The IGetData object or null if it has not been possible to create it.</returns>
        public IGetData GetData21CFR()
        {
            // Returning null tells callers this source has no 21CFR, journal or user data.
            return null;
        }

        /// <summary>
        /// Get an ICFR21 object containing all 21CFR records for the current network defined by the DataTier
        /// </summary> 
        public ICFR21 Get21CFR()
        {
            return null;
        }

        #region Journal
        /// <summary>Get an IGetData object containing all journal records for the network defined by the DataTier.</summary>
        public IGetData GetDataJournal()
        {
            return null;
        }

        /// <summary>Get an IJournal object containing all Journal records for the current network defined by the DataTier
        /// </summary> 
        public IJournal GetJournal()
        {
            return null;
        }
        #endregion

        #region User
        public IUser GetUser()
        {
            return null;
        }
        #endregion

        #region GenPurpose
        public IGenPurpose GetGenPurpose()
        {
            if (base.Connection != null)
            {
                IGenPurpose iGenPurpose = new GenPurposeAccess(GetConnection);
                iGenPurpose.RestrictConnectionErrorMsg = base.IsCriticalEncryption;
                return iGenPurpose;
            }
            return null;
        }
        #endregion
    }
}
