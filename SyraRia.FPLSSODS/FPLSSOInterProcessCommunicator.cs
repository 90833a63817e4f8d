/*
 * Lets two processes share serializable profile records over .NET Remoting IPC. The process whose
 * executable path ends in the name compared in the transceiver methods acts as host. It registers
 * a named IpcServerChannel and a singleton CRemoteCommunicator under that same name. Every other
 * process reaches that object through a temporary IpcClientChannel and a proxy for each query, and
 * unregisters the channel afterwards. The executable-path test decides which half of each method
 * runs. Server-side state lives in a static channel field shared by all instances; the logger is
 * also static, and every log call is guarded in case creating it failed.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Principal;

using System.Windows.Forms;

namespace SyraRia.FPLSSODS
{
    /// <summary>
    /// Marked serializable so instances can travel by value across the remoting boundary, for
    /// example as the out argument of the remote Get and Extract calls.
    /// </summary>
    [Serializable]
    public class CFPLSSOProfile
    {
        private string strItemName;
        private DateTime m_dtTimeStamp;
        public CFPLSSOProfile()
        {
            strItemName = "";
            // A new profile is stamped with its construction time in local clock terms, not the
            // time it is added anywhere.
            m_dtTimeStamp = DateTime.Now;
        }
        public string ItemName
        {
            get { return strItemName; }
            set { strItemName = value; }
        }
        public DateTime TimeStamp
        {
            get { return m_dtTimeStamp; }
            set { m_dtTimeStamp = value; }
        }

    }
    /// <summary>
    /// The contract is the same for host and client processes. strObjectName names both the IPC
    /// port and the well-known object URI, which matches how AcquireIPCServerChannel registers
    /// them.
    /// </summary>
    public interface IIPCFPLSSOTransceiver
    {
        void StartTransceiver(string strURI);
        void StopTransceiver();
        void AddFPLSSOProfile(CFPLSSOProfile objFPLSSOProfile);
        bool GetFPLSSOProfile(string strObjectName, string strItemName, out CFPLSSOProfile objProfile_out);
        int GetFPLSSOProfileCount(string strObjectName);
        bool ExtractFPLSSOProfile(string strObjectName, string strItemName, int iTimeOut, out CFPLSSOProfile objProfile_out);
    }

    //This class is for Interprocess, comm which resides on the client side
    public class CFPLSSOInterProcessCommunicator : IIPCFPLSSOTransceiver
    {
        /// <summary>
        /// Static, so at most one server channel reference is held per process, whichever instance
        /// acquired it; m_bChannelAcquired, by contrast, is tracked per instance.
        /// </summary>
        private static IpcServerChannel m_ipcFPLServerChannel = null;
        private bool m_bChannelAcquired;
        private string m_strIPC;
        private IChannel m_objchannel;
        private CRemoteCommunicator m_objRemotingObject;
        /// <summary>
        /// Shared by all instances and reassigned by each constructor; stays null if NLog could not
        /// create it, which is why every use is null-checked.
        /// </summary>
        private static NLog.Logger m_Logger;

        public CFPLSSOInterProcessCommunicator()
        {
            try
            {
                // A logging failure must not stop construction, so any exception here just leaves
                // logging disabled.
                m_Logger = NLog.LogManager.GetLogger("SyraRia.FPLSSODS.Log");
            }
            catch (Exception)
            {
                m_Logger = null;
            }
        }

        #region IPC Management
        /// <summary>
        /// Returns true only when this call itself creates and registers the channel. It returns
        /// false if this instance already holds one, if a channel with this name is already
        /// registered in the process, or if any step throws.
        /// </summary>
        public bool AcquireIPCServerChannel(String strObjectName)
        {
            bool bRet = false;
            String strIPC = "ipc://" + strObjectName + "/" + strObjectName;
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering AcquireIPCServerChannel()");
                if (!m_bChannelAcquired)
                {

                    // Channels are looked up by their "name" property, which is set to
                    // strObjectName below, so a second registration under the same name is skipped
                    // instead of throwing.
                    if (ChannelServices.GetChannel(strObjectName) == null)
                    {
                        // A leftover static channel is stopped before being replaced by the new
                        // one. Such a channel can only be here if it had a different name or was
                        // already unregistered.
                        if (m_ipcFPLServerChannel != null)
                        {
                            m_ipcFPLServerChannel.StopListening(new object());
                            m_ipcFPLServerChannel = null;
                        }

                        if (m_Logger != null)
                            m_Logger.Trace("Channel acquired with URI " + strObjectName);
                        IDictionary props = new Hashtable();
                        // Restricts connections to the account running this process, so clients
                        // must run as the same user.
                        props["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;
                        props["portName"] = strObjectName;
                        props["name"] = strObjectName;
                        m_ipcFPLServerChannel = new IpcServerChannel(props, null);
                        // Security is requested here and also by the client registrations, so both
                        // ends agree on authentication.
                        ChannelServices.RegisterChannel(m_ipcFPLServerChannel, true);

                        if (m_Logger != null)
                            m_Logger.Trace("Channel registered");
                        // Singleton mode means one server object answers every client call, so
                        // data stored in it persists between separate client connections.
                        RemotingConfiguration.RegisterWellKnownServiceType(typeof(CRemoteCommunicator), strObjectName, WellKnownObjectMode.Singleton);//SINGLETON
                        if (m_Logger != null)
                            m_Logger.Trace("remote object acquired registered");

                        m_strIPC = strIPC;
                        m_bChannelAcquired = true;
                        bRet = true;
                    }

                }

            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                    m_Logger.Error("Exception Occured in AcquireIPCServerChannel(): " + ex.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting AcquireIPCServerChannel()");
            }
            return bRet;

        }

        /// <summary>
        /// Unregisters the channel only if it is still registered under its name. The static
        /// reference and the flag are cleared either way, which lets a later
        /// AcquireIPCServerChannel start fresh.
        /// </summary>
        public void TerminateIPCServerChannel()
        {
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering TerminateIPCServerChannel()");
                if (m_bChannelAcquired)
                {
                    if (m_ipcFPLServerChannel != null && ChannelServices.GetChannel(m_ipcFPLServerChannel.ChannelName) != null)
                    {
                        if (m_Logger != null)
                            m_Logger.Trace("Channel is registered, unregistering it");
                        ChannelServices.UnregisterChannel(m_ipcFPLServerChannel);

                    }
                    else
                    {
                        if (m_Logger != null)
                            m_Logger.Trace("Channel is not registered");
                    }
                    if (m_ipcFPLServerChannel != null)
                    {
                        m_ipcFPLServerChannel = null;
                    }

                    m_bChannelAcquired = false;
                }

            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                    m_Logger.Error("Exception Occured in TerminateIPCServerChannel(): " + ex.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting TerminateIPCServerChannel()");
            }

        }
        #endregion

        #region " Term Object Interface Implementation "

        /// <summary>
        /// Called from the finally block of each client query, so the per-call client channel is
        /// removed even when the remote call throws. Without it, the next query would try to
        /// register a second client channel under the same default name, and that registration
        /// fails.
        /// </summary>
        public void ReleaseResources()
        {
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering ReleaseResources()");
                ChannelServices.UnregisterChannel(m_objchannel);
                m_objchannel = null;



            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                    m_Logger.Error("Exception Occured in ReleaseResources(): " + ex.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting ReleaseResources()");
            }

        }
        /// <summary>
        /// Only the host executable opens the server channel; in any other process this does
        /// nothing, and the success flag from AcquireIPCServerChannel is discarded.
        /// </summary>
        public void StartTransceiver(string strChannelName)
        {
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering StartTransceiver()");
                if (Application.ExecutablePath == Application.StartupPath + @"\SyraRia.TouchControl.exe")
                {
                    AcquireIPCServerChannel(strChannelName);
                }
            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                    m_Logger.Error("Exception Occured in StartTransceiver(): " + ex.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting StartTransceiver()");
            }

        }
        /// <summary>
        /// Mirrors StartTransceiver: only the host executable tears the server channel down.
        /// </summary>
        public void StopTransceiver()
        {
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering StopTransceiver()");
                if (Application.ExecutablePath == Application.StartupPath + @"\SyraRia.TouchControl.exe")
                {
                    TerminateIPCServerChannel();
                }
            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                    m_Logger.Error("Exception Occured in StopTransceiver(): " + ex.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting StopTransceiver()");
            }

        }

        #region ITermProps Implementation
        /// <summary>
        /// Runs only in the host process. It constructs a CRemoteCommunicator directly in-process
        /// and calls it there, rather than going through a channel; in other processes the profile
        /// is silently ignored.
        /// </summary>
        public void AddFPLSSOProfile(CFPLSSOProfile objFPLSSOProfile)
        {
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering AddFPLSSOProfile()");
                if (Application.ExecutablePath == Application.StartupPath + @"\SyraRia.TouchControl.exe")
                {
                    CRemoteCommunicator objRemotingObject;
                    objRemotingObject = new CRemoteCommunicator();
                    objRemotingObject.AddFPLSSOProfile(objFPLSSOProfile);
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
        /// Client-side query: skipped in the host process, where it returns false with a null
        /// profile. Any remote failure is logged and also yields false and null, because the out
        /// value is set to null before the try block.
        /// </summary>
        public bool GetFPLSSOProfile(string strObjectName, string strItemName, out CFPLSSOProfile objProfile_out)
        {
            String strIPC = "ipc://" + strObjectName + "/" + strObjectName;
            bool bRet = false;
            objProfile_out = null;
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering GetFPLSSOProfile()");
                if (Application.ExecutablePath != Application.StartupPath + @"\SyraRia.TouchControl.exe")
                {
                    // A fresh client channel is registered for each call and stored in
                    // m_objchannel, so that ReleaseResources can unregister it afterwards.
                    m_objchannel = new IpcClientChannel();
                    if (m_Logger != null)
                        m_Logger.Trace("After instantiating new object");
                    ChannelServices.RegisterChannel(m_objchannel, true);
                    if (m_Logger != null)
                        m_Logger.Trace("After registering channel");
                    m_objRemotingObject = (CRemoteCommunicator)Activator.GetObject(typeof(CRemoteCommunicator), strIPC);


                    bRet = m_objRemotingObject.GetFPLSSOProfile(strItemName, out objProfile_out);
                    if (m_Logger != null)
                        m_Logger.Trace("After getting remote object");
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
                    m_Logger.Trace("Exiting GetFPLSSOProfile()");

                // Runs even in the host process, where no client channel was registered on this
                // call.
                ReleaseResources();
            }

            return bRet;
        }
        /// <summary>
        /// Same sequence as GetFPLSSOProfile, but it calls the remote Extract operation and passes
        /// iTimeOut through unchanged; what the timeout and extraction mean is decided by
        /// CRemoteCommunicator.
        /// </summary>
        public bool ExtractFPLSSOProfile(string strObjectName, string strItemName, int iTimeOut, out CFPLSSOProfile objProfile_out)
        {
            String strIPC = "ipc://" + strObjectName + "/" + strObjectName;
            bool bRet = false;
            objProfile_out = null;
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering GetFPLSSOProfile()");
                if (Application.ExecutablePath != Application.StartupPath + @"\SyraRia.TouchControl.exe")
                {
                    m_objchannel = new IpcClientChannel();
                    if (m_Logger != null)
                        m_Logger.Trace("After instantiating new object");
                    ChannelServices.RegisterChannel(m_objchannel, true);
                    if (m_Logger != null)
                        m_Logger.Trace("After registering channel");
                    m_objRemotingObject = (CRemoteCommunicator)Activator.GetObject(typeof(CRemoteCommunicator), strIPC);


                    bRet = m_objRemotingObject.ExtractFPLSSOProfile(strItemName, iTimeOut, out objProfile_out);
                    if (m_Logger != null)
                        m_Logger.Trace("After getting remote object");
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
                    m_Logger.Trace("Exiting GetFPLSSOProfile()");

                ReleaseResources();
            }

            return bRet;
        }
        /// <summary>
        /// Returns 0 both in the host process and when the remote call fails, so callers cannot
        /// tell an empty store from an unreachable host.
        /// </summary>
        public int GetFPLSSOProfileCount(string strObjectName)
        {
            String strIPC = "ipc://" + strObjectName + "/" + strObjectName;
            int iCount = 0;

            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering GetFPLSSOProfileCount()");
                if (Application.ExecutablePath != Application.StartupPath + @"\SyraRia.TouchControl.exe")
                {
                    m_objchannel = new IpcClientChannel();
                    if (m_Logger != null)
                        m_Logger.Trace("After instantiating new object");
                    ChannelServices.RegisterChannel(m_objchannel, true);
                    if (m_Logger != null)
                        m_Logger.Trace("After registering channel");
                    m_objRemotingObject = (CRemoteCommunicator)Activator.GetObject(typeof(CRemoteCommunicator), strIPC);

                    iCount = m_objRemotingObject.GetFPLSSOProfileCount();
                    if (m_Logger != null)
                        m_Logger.Trace("After getting remote object");
                }


            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                    m_Logger.Error("Exception Occured in GetFPLSSOProfileCount(): " + ex.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting GetFPLSSOProfileCount()");

                ReleaseResources();
            }

            return iCount;
        }

        #endregion

        #endregion
        /// <summary>
        /// Runs on the finalizer thread when the instance is collected. In the host process this
        /// unregisters the shared static channel, which other live instances may still rely on.
        /// </summary>
        ~CFPLSSOInterProcessCommunicator()
        {
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering ~CFPLSSOInterProcessCommunicator()");
                StopTransceiver();
            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                    m_Logger.Error("Exception Occured in ~CFPLSSOInterProcessCommunicator(): " + ex.Message);
            }
        }


    }
}
