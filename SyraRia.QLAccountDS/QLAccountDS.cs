using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Windows.Forms;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using NLog;

namespace SyraRia.QLAccountDS
{
    #region CRemoteCommunicator
    /// <summary>
    /// This class is used for inter process communications with remote objects.
    /// Provides methods for accessing remote objects from inside an application.
    /// </summary>
    public class CRemoteCommunicator : MarshalByRefObject
    {
        private static List<CQLAccountProfile> m_lstQLAccountProfile = new List<CQLAccountProfile>();
        private static NLog.Logger m_Logger = null;

        /// <summary>
        /// This is the default constructor
        /// </summary>
        public CRemoteCommunicator()
        {
            try
            {
                m_Logger = NLog.LogManager.GetLogger("SyraRia.QLAccountDS.Log");
            }
            catch (Exception)
            {
                m_Logger = null;
            }
        }

        /// <summary>
        /// This method is used to add an registered QL profile to the cached list of profiles..
        /// </summary>
        /// <param name="objQLAccountProfile">QL profile to be cached.</param>
        public void AddQLAccountProfile(CQLAccountProfile objQLAccountProfile)
        {   
            try
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering AddQLAccountProfile()");
                }
                objQLAccountProfile.TimeStamp = DateTime.Now;
                lock (m_lstQLAccountProfile)
                {
                    m_lstQLAccountProfile.Add(objQLAccountProfile);
                }
            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in AddQLAccountProfile(): " + ex.Message);
                }
            }
            finally
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting AddQLAccountProfile()");
                }
            }        
        }

        /// <summary>
        /// This method is used to remove the QL profile from the cached list of profiles.
        /// </summary>
        /// <param name="strWebsiteName">Website which is registered in Quick Login.</param>
        /// <returns>true if the profile is removed successfully.</returns>
        public bool RemoveQLAccountProfile(string strWebsiteName)
        {
            bool bRet = false;
            try
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering RemoveQLAccountProfile()");
                }

                lock (m_lstQLAccountProfile)
                {
                    foreach (CQLAccountProfile objProfile in m_lstQLAccountProfile)
                    {
                        if (strWebsiteName == objProfile.WebsiteName)
                        {
                            m_lstQLAccountProfile.Remove(objProfile);
                            bRet = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in RemoveQLAccountProfile(): " + ex.Message);
                }                
            }
            finally
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting RemoveQLAccountProfile() With bRet = " + bRet.ToString());
                }
            }

            return bRet;
        }

        /// <summary>
        /// This method is used to obtain the QL profile of the supplied website.
        /// </summary>
        /// <param name="strWebsiteName">Name of the website whose QL profile is obtained.</param>
        /// <param name="objProfile_out">The QL profile of the given website is returned in this object.</param>
        /// <returns>true if the profile is present else false.</returns>
        public bool GetQLAccountProfile(string strWebsiteName, out CQLAccountProfile objProfile_out)
        {
            bool bRet = false;
            objProfile_out = null;
            try
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering GetQLAccountProfile()");
                }
                lock (m_lstQLAccountProfile)
                {
                    foreach (CQLAccountProfile objProfile in m_lstQLAccountProfile)
                    {
                        if (strWebsiteName == objProfile.WebsiteName)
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
                {
                    m_Logger.Error("Exception Occured in GetQLAccountProfile(): " + ex.Message);
                }                
            }
            finally
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting GetQLAccountProfile() With bRet = " + bRet.ToString());
                }
            }

            return bRet;
        }

        /// <summary>
        /// This method obtains the registered QL account profile
        /// </summary>
        /// <param name="strWebsiteName">The Domain Name(root domain) of the URL of the website</param>
        /// <param name="iTimeOut">Seconds for the QLAccount profile to be considered stale</param>
        /// <param name="objProfile_out">QL account profile if exists</param>
        /// <returns>true is present, false in case of missing profile</returns>
        public bool ExtractQLAccountProfile(string strWebsiteName, int iTimeOut, out CQLAccountProfile objProfile_out)
        {
            bool bRet = false;
            objProfile_out = null;
            try
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering ExtractQLAccountProfile(), Website: " + strWebsiteName);
                }

                DateTime dtNow = DateTime.Now;

                // Read the list in reverse, as the latest profiles will be at the end of the list
                lock (m_lstQLAccountProfile)
                {
                    for (int iIndex = m_lstQLAccountProfile.Count - 1; iIndex >= 0; iIndex--)
                    {
                        // Search for the website which we are looking for
                        if (GetFirstPartOfWebsite(strWebsiteName).ToLower() == m_lstQLAccountProfile[iIndex].WebsiteName.ToLower())
                        {
                            // Check if the found entry is stale, the QLAccountProfile is considered stale if it is older than iTimeOut seconds
                            if ((dtNow - m_lstQLAccountProfile[iIndex].TimeStamp).TotalSeconds < iTimeOut)
                            {
                                // This entry is not stale, so extract the entry and return
                                objProfile_out = m_lstQLAccountProfile[iIndex];
                                m_lstQLAccountProfile.RemoveAt(iIndex);
                                bRet = true; 
                                break;
                            }
                            else
                            {
                                // The entry found is stale, remove this entry
                                if (m_Logger != null)
                                {
                                    m_Logger.Trace("QL profile data is time out");
                                }
                                m_lstQLAccountProfile.RemoveAt(iIndex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in ExtractQLAccountProfile(): " + ex.Message);
                }
            }
            finally
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting ExtractQLAccountProfile() With bRet = " + bRet.ToString());
                }
            }

            return bRet;
        }

        /// <summary>
        /// This method obtains the count of cached profiles.
        /// </summary>
        /// <returns>count of cached profiles.</returns>
        public int GetQLAccountProfileCount()
        {
            return m_lstQLAccountProfile.Count;
        }

        /// <summary>
        /// This method finds out the first part of the website from the url supplied
        /// </summary>
        /// <param name="strWebsiteUrl">url of the website</param>
        /// <returns>root domain name of the url</returns>
        protected string GetFirstPartOfWebsite(string strWebsiteUrl)
        {
            string strWebsite = strWebsiteUrl;
            int iIndex = 0;

            if (strWebsiteUrl.ToLower().EndsWith(".exe") == false)
            {
                if (strWebsite.StartsWith("http://") == true || strWebsite.StartsWith("https://") == true)
                {
                    iIndex = strWebsite.IndexOf("//");
                    if (iIndex > -1)
                    {
                        strWebsite = strWebsite.Remove(0, iIndex + 2);
                    }
                }
                else if (strWebsite.StartsWith("http:\\\\") == true || strWebsite.StartsWith("https:\\\\") == true)
                {
                    iIndex = strWebsite.IndexOf("\\");
                    if (iIndex > -1)
                    {
                        strWebsite = strWebsite.Remove(0, iIndex + 2);
                    }
                }
                iIndex = strWebsite.IndexOf('/');
                if (iIndex > -1)
                {
                    strWebsite = strWebsite.Remove(iIndex);
                }
                iIndex = strWebsite.IndexOf('\\');
                if (iIndex > -1)
                {
                    strWebsite = strWebsite.Remove(iIndex);
                }
            }

            return strWebsite;
        }
    }
    #endregion

    #region InterProcessCommunicator
    /// <summary>
    /// This class is used for inter process communications via IPC channels.
    /// Provides methods for communicating across two different applications
    /// using the IPC channels.
    /// </summary>
    public class CInterProcessCommunicator : IIPCTransceiver
    {
        private static IpcServerChannel m_ipcQLServerChannel = null;
        private static Logger m_Logger;

        private bool m_bChannelAcquired;
        private string m_strIPC;
        private IChannel m_objchannel;
        private CRemoteCommunicator m_objRemotingObject;

        /// <summary>
        /// This is the default constructor of this class.
        /// </summary>
        public CInterProcessCommunicator()
        {
            try
            {
                m_Logger = NLog.LogManager.GetLogger("SyraRia.QLAccountDS.Log");
            }
            catch (Exception)
            {
                m_Logger = null;
            }
        }

        /// <summary>
        /// This method acquires an IPC server channel.
        /// </summary>
        /// <param name="strObjectName">Name of the IPC channel.</param>
        /// <returns>true if channel acquired and registered successfully.</returns>
        public bool AcquireIPCServerChannel(string strObjectName)
        {
            bool bRet = false;

            string strUri = "ipc://" + strObjectName + "/" + strObjectName;

            try
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering AcquireIPCServerChannel()");
                }

                if (false == m_bChannelAcquired)
                {
                    if (null == ChannelServices.GetChannel(strObjectName))
                    {
                        if (null != m_ipcQLServerChannel)
                        {
                            m_ipcQLServerChannel.StopListening(new Object());
                            m_ipcQLServerChannel = null;
                        }

                        if (m_Logger != null)
                        {
                            m_Logger.Trace("Channel acquired with URI " + strObjectName);
                        }

                        IDictionary props = new Hashtable();

                        props["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;
                        props["portName"] = strObjectName;
                        props["name"] = strObjectName;

                        m_ipcQLServerChannel = new IpcServerChannel(props, null);
                        ChannelServices.RegisterChannel(m_ipcQLServerChannel, true);

                        if (m_Logger != null)
                        {
                            m_Logger.Trace("Channel registered");
                        }

                        RemotingConfiguration.RegisterWellKnownServiceType(typeof(CRemoteCommunicator), strObjectName, WellKnownObjectMode.Singleton);

                        if (m_Logger != null)
                        {
                            m_Logger.Trace("remote object acquired registered");
                        }

                        m_strIPC = strUri;
                        m_bChannelAcquired = true;
                        bRet = true;
                    }
                }
            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in AcquireIPCServerChannel(): " + ex.Message);
                }                
            }
            finally
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting AcquireIPCServerChannel()");
                }
            }

            return bRet;
        }

        /// <summary>
        /// This method stops the IPC server channel.
        /// </summary>
        public void TerminateIPCServerChannel()
        {
            try
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering TerminateIPCServerChannel()");
                }

                if (m_bChannelAcquired == true)
                {
                    if (null == m_ipcQLServerChannel || null == ChannelServices.GetChannel(m_ipcQLServerChannel.ChannelName))
                    {
                        if (m_Logger != null)
                        {
                            m_Logger.Trace("Channel is not registered");
                        }
                    }
                    else
                    {
                        if (m_Logger != null)
                        {
                            m_Logger.Trace("Channel is registered, unregistering it");
                        }

                        ChannelServices.UnregisterChannel(m_ipcQLServerChannel);
                    }

                    if (null != m_ipcQLServerChannel)
                    {
                        m_ipcQLServerChannel = null;
                    }

                    m_bChannelAcquired = false;
                }
            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in TerminateIPCServerChannel(): " + ex.Message);
                }                
            }
            finally
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting TerminateIPCServerChannel()");
                }
            }
            
        }

        #region IIPCTransceiver Members

        /// <summary>
        /// This method releases all the resources.
        /// </summary>
        public void ReleaseResources()
        {
            try
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering ReleaseResources()");
                }

                ChannelServices.UnregisterChannel(m_objchannel);

                m_objchannel = null;
            }
            catch(Exception ex)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in ReleaseResources(): " + ex.Message);
                }
            }
            finally
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting ReleaseResources()");
                }
            }
        }

        /// <summary>
        /// This method intializes the ipc communicator and it should be called by the server application.
        /// This method acquires and intializes remoting server channel based on the name supplied, also
        /// registers the remote object to communicate with client applications.
        /// </summary>
        /// <param name="strChannelName">Name of the IPC channel and remote object.</param>
        public void StartTransceiver(string strChannelName)
        {
            try
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering StartTransceiver()");
                }

                // Initiate IPC Communication only if our application is SyraRia.TouchControl.exe
                if (Application.ExecutablePath == Application.StartupPath + "\\SyraRia.TouchControl.exe")
                {
                    AcquireIPCServerChannel(strChannelName);
                }
            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in StartTransceiver(): " + ex.Message);
                }
            }
            finally
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting StartTransceiver()");
                }
            }
        }

        /// <summary>
        /// This method flushes the ipc communicator and its resources.
        /// </summary>
        public void StopTransceiver()
        {
            try
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering StopTransceiver()");
                }

                // Terminate IPC Communication only if our application is SyraRia.TouchControl.exe
                if (Application.ExecutablePath == Application.StartupPath + "\\SyraRia.TouchControl.exe")
                {
                    TerminateIPCServerChannel();
                }
            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in StopTransceiver(): " + ex.Message);
                }
            }
            finally
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting StopTransceiver()");
                }
            }
        }

        /// <summary>
        /// This method is used to add an registered QL profile to the cached list of profiles.
        /// </summary>
        /// <param name="objQLAccountProfile">QL profile to be cached.</param>
        public void AddQLAccountProfile(CQLAccountProfile objQLAccountProfile)
        {
            try
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering AddQLAccountProfile()");
                }

                if (Application.ExecutablePath == Application.StartupPath + "\\SyraRia.TouchControl.exe")
                {
                    CRemoteCommunicator objRemotingObject = new CRemoteCommunicator();
                    objRemotingObject.AddQLAccountProfile(objQLAccountProfile);
                }
            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in AddQLAccountProfile(): " + ex.Message);
                }                
            }
            finally
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting AddQLAccountProfile()");
                }
            }
        }

        /// <summary>
        /// This method is used to obtain the QL profile of the supplied website.
        /// </summary>
        /// <param name="strObjectName">Name of the remote object; the URI is ipc://&lt;object name&gt;/&lt;object name&gt;.</param>
        /// <param name="strWebsiteName">Name of the website whose QL profile is obtained.</param>
        /// <param name="objProfile_out">The QL profile of the given website is returned in this object.</param>
        /// <returns>true if the profile is present else false.</returns>
        public bool GetQLAccountProfile(string strObjectName, string strWebsiteName, out CQLAccountProfile objProfile_out)
        {
            //[ipc:]//<TYPENAME>/<OBJECTNAME> will be our URI of choice
            string strUri = "ipc://" + strObjectName + "/" + strObjectName;
            bool bRet = false;
            objProfile_out = null;

            try
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering GetQLAccountProfile()");
                }

                if (Application.ExecutablePath != Application.StartupPath + "\\SyraRia.TouchControl.exe")
                {
                    m_objchannel = new IpcClientChannel();

                    if (m_Logger != null)
                    {
                        m_Logger.Trace("After instantiating new object");
                    }

                    ChannelServices.RegisterChannel(m_objchannel, true);

                    if (m_Logger != null)
                    {
                        m_Logger.Trace("After registering channel");
                    }

                    m_objRemotingObject = (CRemoteCommunicator)Activator.GetObject(typeof(CRemoteCommunicator), strUri);

                    bRet = m_objRemotingObject.GetQLAccountProfile(strWebsiteName, out objProfile_out);

                    if (m_Logger != null)
                    {
                        m_Logger.Trace("After getting remote object");
                    }
                }
            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in GetQLAccountProfile(): " + ex.Message);
                }                
            }
            finally
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting GetQLAccountProfile()");
                }

                ReleaseResources();
            }

            return bRet;
        }

        /// <summary>
        /// This method is used to extract the QL profile of the supplied website.
        /// </summary>
        /// <param name="strObjectName">Name of the remote object; the URI is ipc://&lt;object name&gt;/&lt;object name&gt;.</param>
        /// <param name="strWebsiteName">Name of the website whose QL profile is obtained.</param>
        /// <param name="iTimeOut">Seconds for the profile to be considered stale.</param>
        /// <param name="objProfile_out">The QL profile of the given website is returned in this object.</param>
        /// <returns>true if the profile is present else false.</returns>
        public bool ExtractQLAccountProfile(string strObjectName, string strWebsiteName, int iTimeOut, out CQLAccountProfile objProfile_out)
        {
            //[ipc:]//<TYPENAME>/<OBJECTNAME> will be our URI of choice
            string strUri = "ipc://" + strObjectName + "/" + strObjectName;
            bool bRet = false;
            objProfile_out = null;
            try
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering, strWebsiteName = " + strWebsiteName);
                }

                if (Application.ExecutablePath != Application.StartupPath + "\\SyraRia.TouchControl.exe")
                {
                    m_objchannel = new IpcClientChannel();
                    
                    if (m_Logger != null)
                    {
                        m_Logger.Trace("After instantiating new object");
                    }

                    ChannelServices.RegisterChannel(m_objchannel, true);

                    if (m_Logger != null)
                    {
                        m_Logger.Trace("After registering channel");
                    }

                    m_objRemotingObject = (CRemoteCommunicator)Activator.GetObject(typeof(CRemoteCommunicator), strUri);

                    bRet = m_objRemotingObject.ExtractQLAccountProfile(strWebsiteName, iTimeOut, out objProfile_out);

                    if (m_Logger != null)
                    {
                        m_Logger.Trace("After getting remote object");
                    }
                }
            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in ExtractQLAccountProfile(): " + ex.Message);
                }                  
            }
            finally
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting ExtractQLAccountProfile()");
                }

                ReleaseResources();
            }

            return bRet;
        }

        /// <summary>
        /// This method obtains the count of cached profiles.
        /// </summary>
        /// <returns>count of cached profiles.</returns>
        public int GetQLAccountProfileCount(string strObjectName)
        {
            //[ipc:]//<TYPENAME>/<OBJECTNAME> will be our URI of choice
            string strUri = "ipc://" + strObjectName + "/" + strObjectName;
            int iRet = 0;

            try
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering GetQLAccountProfileCount()");
                }

                if (Application.ExecutablePath != Application.StartupPath + "\\SyraRia.TouchControl.exe")
                {
                    m_objchannel = new IpcClientChannel();

                    if (m_Logger != null)
                    {
                        m_Logger.Trace("After instantiating new object");
                    }

                    ChannelServices.RegisterChannel(m_objchannel, true);

                    if (m_Logger != null)
                    {
                        m_Logger.Trace("After registering channel");
                    }

                    m_objRemotingObject = (CRemoteCommunicator)Activator.GetObject(typeof(CRemoteCommunicator), strUri);

                    iRet = m_objRemotingObject.GetQLAccountProfileCount();

                    if (m_Logger != null)
                    {
                        m_Logger.Trace("After getting remote object");
                    }
                }
            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in GetQLAccountProfileCount(): " + ex.Message);
                }                
            }
            finally
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting GetQLAccountProfileCount()");
                }

                ReleaseResources();
            }

            return iRet;
        }

        #endregion

        ~CInterProcessCommunicator()
        {
            try
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering ~CInterProcessCommunicator()");
                }

                StopTransceiver();
            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in ~CInterProcessCommunicator(): " + ex.Message);
                }
            }
        }
    }
    #endregion

    #region ClassQLAccountInformation
    /// <summary>
    /// This class defines the datastructure for QL Account Information.
    /// </summary>
    [Serializable]
    public class CQLAccountProfile
    {
        private string m_strWebsiteName;
        private string m_strUserID;
        private string m_strPassword;
        private string m_strFormId;
        private DateTime m_dtTimeStamp;

        /// <summary>
        /// This is the default constructor.
        /// </summary>
        public CQLAccountProfile()
        {
            m_strWebsiteName = "";
            m_strUserID = "";
            m_strPassword = "";
            m_strFormId = "";
            m_dtTimeStamp = DateTime.Now;
        }

        /// <summary>
        /// Name of the website.
        /// </summary>
        public string WebsiteName
        {
            get 
            { 
                return m_strWebsiteName; 
            }
            set 
            {
                m_strWebsiteName = value;
            }
        }
        /// <summary>
        /// UserID.
        /// </summary>
        public string UserID
        {
            get 
            {
                return m_strUserID;
            }
            set 
            {
                m_strUserID = value;
            }
        }
        /// <summary>
        /// Password.
        /// </summary>
        public string Password
        {
            get 
            {
                return m_strPassword;
            }
            set 
            {
                m_strPassword = value;
            }
        }
        /// <summary>
        /// ID of the HTML Form.
        /// </summary>
        public string FormId
        {
            get 
            {
                return m_strFormId;
            }
            set 
            {
                m_strFormId = value;
            }
        }
        /// <summary>
        /// Time stamp of the account profile registration
        /// </summary>
        public DateTime TimeStamp
        {
            get
            {
                return m_dtTimeStamp;
            }
            set
            {
                m_dtTimeStamp = value;
            }
        }
    }
    #endregion
}
