/*
 * Declares the COM-visible surface of the website logon module. A factory returns the extended
 * module interface, which builds on the base interface of per-site operations, and an IDispatch
 * interface carries events to hosts. The fixed Guids are the identities COM clients bind to, so
 * changing one breaks clients built against it.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using SyraRia.WDS;

namespace SyraRia.WLO
{
    /// <summary>
    /// Raised with the filled profile when a filling transaction completes.
    /// </summary>
    public delegate void FillProfileDelegate(string strWebsite, string strProfileName, string strFormId, string strUserId,
        string strPasswd, int intStatus, int intTransactionOwner, string strDescription);

    [ComVisible(true),
        Guid("169B6654-DF36-4DF2-A24F-794C30B330A6")]
    public interface IWLOFactory
    {
        IWebsiteLogOnModule2 GetInstance();
    }

    [ComVisible(true),
        Guid("03948389-AFA6-4A9B-BCEA-DA4EF6508C19")]
    public interface IWebsiteLogOnModule
    {
        void StartFingerPrintSetup(string strWebsite, int intTransactionOwner);
        void StartFilling(string strWebsite, int intTransactionOwner);
        void AbortCurrentTransaction();
        void SendProfileData(string strWebsite, string strFormId, string strUserId, string strPasswd);
        void UpdateWebLogOnDetails(string strWebsite);
        void RemoveFingerPrintLogOn(string strWebsite);
        void SetAutomaticLogon(string strWebsite);
        void RemoveWebsite(string strWebsite);
        void RemoveProfile(string strWebsite, string strProfile);
        void RemoveAllWebsite();
        /// <summary>
        /// The example host reads this as site keys mapped to ArrayLists of WebNamesAndStatus
        /// entries.
        /// </summary>
        void GetLogInPolicyForSites(out Hashtable htWebLogInPolicy);
        void SaveLogInfromDatagrid(WDSUser objWDSUser);
        void SetLogInPolicyForSites(Hashtable htWebLogInPolicy);
        void SetWebLogOnStatus(int intStatus);
        /// <summary>
        /// The example host treats any nonzero value as logon assistance being on.
        /// </summary>
        int GetWebLogOnStatus();
    }

    /// <summary>
    /// Inherits every base member, so a host holding this interface reaches the whole module.
    /// </summary>
    [ComVisible(true),
        Guid("7F8F7E4A-0AB8-4321-8031-CE4515086C14")]
    public interface IWebsiteLogOnModule2 : IWebsiteLogOnModule
    {
        void StartFingerPrintSetupOnSubmit(string strWebsite, int intTransactionOwner, string strFormId, string strUserId, string strPasswd);
        void SetGenericMode();
        int GetRegistrationCode();
        bool IsAppRegisteredAndUserVerified(string strWebsite, int intTransactionOwner,
            ref string strFormId, ref string strUserId, ref string strPasswd);
        bool ShowPasswordDetails(string strWebsite, int m_type);
        int GetQLProfileData(string strWebsite, out string strFormId, out string strUserId, out string strPasswd);
    }

    /// <summary>
    /// The events of CWebsiteLogOnModule as a COM host receives them.
    /// </summary>
    [ComVisible(true),
        Guid("4648B560-5C64-4932-805F-CB53400B27F8"),
        InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWebsiteLogOnEvents
    {
        /// <summary>
        /// Takes the same parameters in the same order as FillProfileDelegate, so a delegate's
        /// arguments can be passed straight through.
        /// </summary>
        void FillProfile(string strWebsite, string strProfileName, string strFormId, string strUserId,
            string strPasswd, int intStatus, int intTransactionOwner, string strDescription);
        void OnWDSUpdated();
    }
}
