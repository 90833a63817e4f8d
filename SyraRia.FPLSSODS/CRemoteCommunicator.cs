/*
 * Keeps logon profiles in one static list that every instance shares. Because the class is a
 * MarshalByRefObject, callers in another domain work on that same list through a reference.
 * AddFPLSSOProfile stamps each profile with the local time. ExtractFPLSSOProfile hands out only
 * profiles younger than its timeout and drops older matches. Add, remove, get and extract each
 * lock the list and log their own exceptions, so a failure shows up only as a false return or an
 * absent profile.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SyraRia.FPLSSODS
{
    public class CRemoteCommunicator : MarshalByRefObject
    {
        /// <summary>
        /// Kept in insertion order, which lets ExtractFPLSSOProfile meet the newest match first.
        /// </summary>
        private static List<CFPLSSOProfile> m_lstFPLSSOProfile = new List<CFPLSSOProfile>();

        /// <summary>
        /// Static, so each new instance reassigns it for all. It is null when NLog fails, and every
        /// log call checks for that.
        /// </summary>
        private static NLog.Logger m_Logger = null;

        public CRemoteCommunicator()
        {
            try
            {
                m_Logger = NLog.LogManager.GetLogger("SyraRia.FPLSSODS.Log");

            }
            catch (Exception)
            {
                m_Logger = null;
            }

        }

        #region FPLSSO Management
        public void AddFPLSSOProfile(CFPLSSOProfile objFPLSSOProfile)
        {
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering AddFPLSSOProfile()");

                // Extract ages each profile from this stamp. A null profile throws here, the
                // exception is logged, and nothing is added.
                objFPLSSOProfile.TimeStamp = DateTime.Now ;
                lock (m_lstFPLSSOProfile)
                {
                    m_lstFPLSSOProfile.Add(objFPLSSOProfile);
                }

            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                    m_Logger.Error("Exception Occured in AddFPLSSOProfile(): " + ex.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting AddFPLSSOProfile()");
            }

        }

        /// <summary>
        /// Removes the first profile whose ItemName matches exactly, with case counted, and returns
        /// true. It returns false when nothing matches or an exception was logged.
        /// </summary>
        public bool RemoveFPLSSOProfile(string strItemName)
        {
            bool bRet = false;
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering RemoveFPLSSOProfile()");
                lock (m_lstFPLSSOProfile)
                {
                    foreach (CFPLSSOProfile objProfile in m_lstFPLSSOProfile)
                    {
                        if (strItemName == objProfile.ItemName)
                        {
                            // Breaking right after the removal is required, because continuing the
                            // foreach over the changed list would throw.
                            m_lstFPLSSOProfile.Remove(objProfile);
                            bRet = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                    m_Logger.Error("Exception Occured in RemoveFPLSSOProfile(): " + ex.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting RemoveFPLSSOProfile() With bRet = " + bRet.ToString());
            }

            return bRet;
        }

        /// <summary>
        /// Returns the stored object itself for the first case-sensitive match, leaves it in the
        /// list and ignores its age.
        /// </summary>
        public bool GetFPLSSOProfile(string strItemName, out CFPLSSOProfile objProfile_out)
        {
           bool bRet = false;
           objProfile_out = null;
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering GetFPLSSOProfile()");
                lock (m_lstFPLSSOProfile)
                {
                    foreach (CFPLSSOProfile objProfile in m_lstFPLSSOProfile)
                    {
                        if (strItemName == objProfile.ItemName)
                        {
                            objProfile_out = objProfile;
                            bRet = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                    m_Logger.Error("Exception Occured in GetFPLSSOProfile(): " + ex.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting GetFPLSSOProfile() With bRet = " + bRet.ToString());
            }

            return bRet;
        }
        /// <summary>
        /// Matches names case-insensitively. Example with iTimeOut 30: a match stamped 45 seconds
        /// ago is removed and skipped, while one 10 seconds old is returned and removed. A null
        /// strItemName throws at ToLower and gives false.
        /// </summary>
        public bool ExtractFPLSSOProfile(string strItemName, int iTimeOut, out CFPLSSOProfile objProfile_out)
        {
            bool bRet = false;
            objProfile_out = null;
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering ExtractFPLSSOProfile(), ItemName: " + strItemName);
                
                DateTime dtTime = DateTime.Now;

                lock (m_lstFPLSSOProfile)
                {
                    // Walking from the end keeps RemoveAt from shifting entries not yet visited.
                    for (int i = (m_lstFPLSSOProfile.Count - 1); i >= 0; i--)
                    {
                        if (strItemName.ToLower() == m_lstFPLSSOProfile[i].ItemName.ToLower())
                        {
                            if ((dtTime - m_lstFPLSSOProfile[i].TimeStamp).TotalSeconds < iTimeOut)
                            {
                                objProfile_out = m_lstFPLSSOProfile[i];
                                m_lstFPLSSOProfile.RemoveAt(i);
                                bRet = true;
                                break;
                            }
                            else
                            {
                                if (m_Logger != null)
                                    m_Logger.Trace("The profile data is time out");
                                // Expired matches are dropped even when no fresh match is found,
                                // so a failed extract can still shrink the list.
                                m_lstFPLSSOProfile.RemoveAt(i);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                    m_Logger.Error("Exception Occured in ExtractFPLSSOProfile(): " + ex.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting ExtractFPLSSOProfile() With bRet = " + bRet.ToString());

            }
            return bRet;
        }
        /// <summary>
        /// Expired profiles are counted too, since age is checked only during an extract.
        /// </summary>
        public int GetFPLSSOProfileCount()
        {
            return m_lstFPLSSOProfile.Count;
        }
        #endregion
    }
}
