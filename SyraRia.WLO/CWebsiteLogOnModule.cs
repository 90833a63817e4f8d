/*
 * A COM-visible singleton that runs website log-on work for the current Windows user. It picks one
 * of the registration, fill or update-log-in transaction singletons, loads a data object with the
 * user, the domain and a URL cut after its first "//", and starts that transaction. Several entry
 * points act only when GetWebLogOnStatus is non-zero; that method reads the user's flag from the
 * website log-on datastore unless a generic registration is pending in m_regData. Fill results
 * come back through OnFillingTransactionUpdate, which stores them for
 * IsAppRegisteredAndUserVerified and raises FillProfile, and datastore changes are re-raised as
 * OnWDSUpdated. Other methods read, edit and commit stored websites and profiles, and two small
 * classes assemble data for a logging-in dialog.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using NLog;

using SyraRia.AUTH;
using SyraRia.EDS;
using SyraRia.WDS;

using SyraRia.Icons;
using SyraRia.QLAccountDS;

using System.Threading;

namespace SyraRia.WLO
{
    /**********************************************\
    |            WebsiteLogOnModule Class           |
    \**********************************************/
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IWebsiteLogOnEvents))]
    [ComVisible(true)]
    [Guid("3CF37CEB-D979-466a-8632-91AFB9606757")]
    public class CWebsiteLogOnModule : IWebsiteLogOnModule, IWebsiteLogOnModule2
    {
        #region Variables
        /// <summary>
        /// Holds whichever transaction singleton was chosen last: registration, fill or
        /// update-log-in. A running transaction is stopped through this field, but whether one is
        /// running comes from the static CAbstractWLOTransaction.InProgress flag, which all of them
        /// share.
        /// </summary>
        private CAbstractWLOTransaction m_TransactionManager;            //Abstract Transaction Class Object To Get Instance of Child Class
        /// <summary>
        /// Stays null if NLog could not create the logger, which is why every logging call below is
        /// guarded by a null check.
        /// </summary>
        private Logger m_objLogger;                         //NLOG Logger
        /// <summary>
        /// Written by OnFillingTransactionUpdate, and cleared and then read by
        /// IsAppRegisteredAndUserVerified. It is the only path by which fill results reach a caller
        /// that waits for a return value.
        /// </summary>
        private CTransactionData m_objData;                              //Trasaction Data For Filling
        /// <summary>
        /// Shared registration state. SetGenericMode creates it with the generic flag,
        /// StartFingerPrintSetupOnSubmit reuses and fills it, GetWebLogOnStatus checks the flag,
        /// and GetRegistrationCode reads the result and sets the field back to null.
        /// </summary>
        private CTransactionDataForRegistration m_regData;
        /// <summary>
        /// Created lazily by GetInstance and then returned by every later call.
        /// </summary>
        private static CWebsiteLogOnModule m_objWebsiteLogOn = null;     //WLOModule Instance
        /// <summary>
        /// Captured once in the constructor from the process environment. Together with
        /// m_strDomainName it keys every datastore lookup and is copied into each transaction's
        /// data.
        /// </summary>
        private string m_strUserName;                                    //Current User Name
        private string m_strDomainName;                                  //Current Domain Name
        #endregion
        #region Events
        //To Fill Form fields when Web logOn Transaction completed
        public event FillProfileDelegate FillProfile = null;
        public delegate void WDSUpdateDelegate();
        /// <summary>
        /// Raised by WDSUpdateHandler whenever the website log-on datastore raises its own update
        /// event, so listeners of this module learn of datastore changes without subscribing to the
        /// datastore.
        /// </summary>
        public event WDSUpdateDelegate OnWDSUpdated = null;
        /// <summary>
        /// Created in the constructor. GetQLProfileData uses it to receive a quick-launch account
        /// profile from another process.
        /// </summary>
        public CInterProcessCommunicator m_IPC = null;
        #endregion
        #region Constructors and Destructor
        /// <summary>
        /// Private, so instances come only from GetInstance. The setup steps share one try block:
        /// if a step throws, the later steps are skipped and the error is logged, but the partly
        /// built object is still returned and cached.
        /// </summary>
        private CWebsiteLogOnModule()
        {
            // Instantiate Log
            try
            {
                m_objLogger = LogManager.GetLogger("SyraRia.WLO.log");
            }

            catch (Exception)
            {
                m_objLogger = null;
            }

            try
            {
                // The user and domain names are read only here, so the module keeps using the
                // identity it was created under for its whole lifetime.
                m_strUserName = System.Environment.UserName;
                m_strDomainName = System.Environment.UserDomainName;

                // Instantiate necessary datastores
                CWebsiteLogOnDatastore.GetInstance();
                // Both datastore singletons are created before the update handler is attached, so
                // the subscription lands on the same instance that later calls use.
                CEnrollmentDatastore.GetInstance();

                // Register to receive event notification when datastore changed
                CWebsiteLogOnDatastore.GetInstance().OnWDSUpdated += new CWebsiteLogOnDatastore.WDSUpdateDelegate(WDSUpdateHandler);
                m_IPC = new CInterProcessCommunicator();
                
            }

            catch (Exception exc)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(exc.Message);
                }
            }
        }
        /// <summary>
        /// Builds the module on the first call and returns the same cached object on every call
        /// after that.
        /// </summary>
        public static CWebsiteLogOnModule GetInstance()
        {
           
            if (m_objWebsiteLogOn == null)
            {
                m_objWebsiteLogOn = new CWebsiteLogOnModule();
            }
            return m_objWebsiteLogOn;
        }
        #endregion
        #region Register Finger print with website


        public void StartFingerPrintSetup(string strWebsite, int intTransactionOwner)
        {
          
        }
        /// <summary>
        /// Registration entry point, which runs only when log-on is active or generic mode is set.
        /// Any running transaction is stopped first, then the registration singleton is started
        /// with m_regData. Reusing an existing m_regData keeps the generic flag that SetGenericMode
        /// put there, so GetRegistrationCode can read the outcome afterwards.
        /// </summary>
        public void StartFingerPrintSetupOnSubmit( string strWebsite, int intTransactionOwner, string strFormId, string strUserId, string strPasswd)
        {
            try
            {
                // Start the registration transaction, if one is not already in progress
                if(m_objLogger!= null)
                {
                    m_objLogger.Trace("Starting Registration Transaction.");
                }
                // When log-on is off the method does nothing at all, not even stop a running
                // transaction.
                if (GetWebLogOnStatus() != 0)
                {
                    // InProgress is static and shared, so this stops whatever transaction
                    // m_TransactionManager last pointed at, whatever its type.
                    if (CAbstractWLOTransaction.InProgress)
                    {
                        if (m_objLogger != null)
                        {
                            m_objLogger.Trace("Transaction Running... Transaction Type: " + m_TransactionManager.GetType().ToString());
                        }
                        // A transaction is active. Kill it.
                        m_TransactionManager.StopTransaction();
                    }
                    
                    m_TransactionManager = CWLORegistrationTransaction.GetInstance();
                    // A new object is created here only when SetGenericMode has not already
                    // supplied one; a fresh object has the generic flag unset.
                    if (m_regData == null)
                    {
                        m_regData = new CTransactionDataForRegistration();
                    }
                    // Registration runs in blocking mode, whereas the fill and update-log-in
                    // starters set this flag to false.
                    m_regData.m_blocking = true;
                    m_regData.m_intOwnerID = intTransactionOwner;
                    ProcessWebsiteUrl(ref strWebsite);
                    m_regData.m_strWebsite = strWebsite;
                    m_regData.m_strFormID = strFormId;
                    m_regData.m_strUserID = strUserId;
                    m_regData.m_strPassword = strPasswd;
                    m_regData.m_strUserName = m_strUserName;
                    m_regData.m_strDomain = m_strDomainName;
                    m_TransactionManager.StartTransaction(m_regData);
                    
                }
            }

            catch (Exception exc)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(exc.Message);
                }
            }
            

        }

        /// <summary>
        /// Call before StartFingerPrintSetupOnSubmit. It replaces any earlier registration data
        /// with a fresh object in generic mode. Until GetRegistrationCode clears it, this makes
        /// GetWebLogOnStatus return 1 without consulting either datastore.
        /// </summary>
        public void SetGenericMode()
        {
            m_regData = new CTransactionDataForRegistration();
            m_regData.m_generic_mode = true;
            
        }

        /// <summary>
        /// Returns the code the registration transaction left in m_regData, or 0 when there is no
        /// registration data. It then drops m_regData in every case, so generic mode ends and the
        /// next registration starts from fresh data.
        /// </summary>
        public int GetRegistrationCode()
        {
            
            int retcode = 0;
            if (m_regData != null)
            {
                retcode = m_regData.m_registration_code;
                m_regData.m_generic_mode = false;
            }


            m_regData = null;
            return retcode; 
        }
        #endregion

        #region Fill Data

        /// <summary>
        /// Tries to fetch stored credentials for a site by starting a non-blocking fill transaction
        /// and then checking m_objData. It returns true and fills the ref arguments only if
        /// OnFillingTransactionUpdate stored data before StartTransaction returned; otherwise the
        /// outputs stay empty strings and the result is false.
        /// </summary>
        public bool IsAppRegisteredAndUserVerified(string strWebsite, int intTransactionOwner,
         ref string strFormId, ref string strUserId, ref string strPasswd)
        {
            // Cleared first, so data left over from an earlier fill cannot be mistaken for this
            // call's result.
            m_objData = null;

            strUserId = "";
            strFormId = "";
            strPasswd = "";
            bool ret = false;
            try
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Starting Filling Transaction");
                }
                if (GetWebLogOnStatus() != 0)
                {
                    // Unlike StartFilling, a transaction that is already running is left alone;
                    // the method only logs it and returns false without starting anything.
                    if (CAbstractWLOTransaction.InProgress)
                    {
                        if (m_objLogger != null)
                        {
                            m_objLogger.Trace("Transaction Running... Transaction Type: " + m_TransactionManager.GetType().ToString());
                        }
                    }
                    else
                    {
                        m_TransactionManager = CWLOFillTransaction.GetInstance();
                        CTransactionDataForFilling objData = new CTransactionDataForFilling();
                        objData.m_blocking = false;
                        objData.m_strUserName = m_strUserName;
                        objData.m_strDomain = m_strDomainName;
                        ProcessWebsiteUrl(ref strWebsite);
                        objData.m_strWebsite = strWebsite;
                        objData.m_intOwnerID = intTransactionOwner;

                        
                                
                        if (m_objLogger != null)
                        {
                            m_objLogger.Trace("- Transaction Event(OnFillingTransactionUpdate)");
                        }
                        
                        // Removing and then adding the same handler keeps exactly one subscription
                        // on the shared transaction singleton. Delegates compare equal by target
                        // and method, so repeated calls never stack duplicate callbacks.
                        m_TransactionManager.m_TransactionUpdated -= new TransactionUpdateHandler(OnFillingTransactionUpdate);
                        if (m_objLogger != null)
                        {
                            m_objLogger.Trace("+ Transaction Event(OnFillingTransactionUpdate)");
                        }

                        m_TransactionManager.m_TransactionUpdated += new TransactionUpdateHandler(OnFillingTransactionUpdate);
                        m_TransactionManager.StartTransaction(objData);
                       
                        if (m_objLogger != null)
                        {
                            m_objLogger.Trace("Transaction Started!");
                        }
                        // Non-null only if the update callback already ran inside the
                        // StartTransaction call above.
                        if (m_objData != null)
                        {
                            if (m_objLogger != null)
                            {
                                m_objLogger.Trace("data is not null");
                            }
                            strFormId = m_objData.m_strFormID.ToString();
                            strUserId = m_objData.m_strUserID.ToString();
                            strPasswd = m_objData.m_strPassword.ToString();
                            ret = true;
                            if (m_objLogger != null)
                            {
                                m_objLogger.Trace("exiting data is not null");
                            }
                        }
                        else
                        {
                            if (m_objLogger != null)
                            {
                                m_objLogger.Trace("data is null");
                            }
                        }
                    }
                }
            }

            catch (Exception exc)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(exc.Message);
                }
            }
            return ret;
        }
        

        //Start Fingerprint Transaction
        //Filling all fields
        public void StartFilling(string strWebsite, int intTransactionOwner)
        {
            // Asynchronous counterpart of IsAppRegisteredAndUserVerified. It stops any running
            // transaction, starts a non-blocking fill and returns at once. The credentials arrive
            // later through OnFillingTransactionUpdate, which passes them on through FillProfile.
            try
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Starting Filling Transaction");
                }
                if (GetWebLogOnStatus() != 0)
                {
                    if (CAbstractWLOTransaction.InProgress)
                    {
                        if (m_objLogger != null)
                        {
                            m_objLogger.Trace("Transaction Running... Transaction Type: " + m_TransactionManager.GetType().ToString());
                        }
                        
                        m_TransactionManager.StopTransaction();
                    }
                    m_TransactionManager = CWLOFillTransaction.GetInstance();
                    CTransactionDataForFilling objData = new CTransactionDataForFilling();
                    objData.m_blocking = false;
                    objData.m_strUserName = m_strUserName;
                    objData.m_strDomain = m_strDomainName;
                    ProcessWebsiteUrl(ref strWebsite);
                    objData.m_strWebsite = strWebsite;
                    objData.m_intOwnerID = intTransactionOwner;

                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("- Transaction Event(OnFillingTransactionUpdate)");
                    }
                    
                    // Same single-subscription step as in IsAppRegisteredAndUserVerified, so
                    // starting fills repeatedly never doubles the callback.
                    m_TransactionManager.m_TransactionUpdated -= new TransactionUpdateHandler(OnFillingTransactionUpdate);
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("+ Transaction Event(OnFillingTransactionUpdate)");
                    }

                    m_TransactionManager.m_TransactionUpdated += new TransactionUpdateHandler(OnFillingTransactionUpdate);
                    m_TransactionManager.StartTransaction(objData);
                   
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("Transaction Started!");
                    }
                }
            }

            catch (Exception exc)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(exc.Message);
                }
            }

        }
        #endregion
        /// <summary>
        /// Stops the transaction that m_TransactionManager refers to, but only while the shared
        /// InProgress flag is set; with nothing running the call has no effect.
        /// </summary>
        public void AbortCurrentTransaction()
        {
            try
            {

                if (CAbstractWLOTransaction.InProgress)
                {
                    m_TransactionManager.StopTransaction();
                }

            }

            catch (Exception exc)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(exc.Message);
                }
            }
        }
        public void SendProfileData(string strWebsite, string strFormId, string strUserId, string strPasswd)
        {
        }
        //Start updateWebLogOnDetails Transaction
        public void UpdateWebLogOnDetails(string strWebsite)
        {
            // When log-on is active, stops any running transaction and then starts a non-blocking
            // update-log-in transaction, but only if the datastore holds at least one profile for
            // the stripped URL. The running transaction is stopped even when no profile is found
            // and nothing new starts.
            try
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Update Log In Details Starting");
                }
                if (GetWebLogOnStatus() != 0)
                {
                    if (CAbstractWLOTransaction.InProgress)
                    {
                        if (m_objLogger != null)
                        {
                            m_objLogger.Trace("Transaction Running... Transaction Type: " + m_TransactionManager.GetType().ToString());
                        }
                        m_TransactionManager.StopTransaction();
                    }
                    m_TransactionManager = CWLOUpdateLogInTransaction.GetInstance();
                    if (m_TransactionManager != null)
                    {
                        if (m_objLogger != null)
                        {
                            m_objLogger.Trace("Obtained Transaction manager successful");
                        }

                    }
                    CTransactionDataForUpdateLogIn objData = new CTransactionDataForUpdateLogIn();
                    objData.m_blocking = false;
                    objData.m_strUserName = m_strUserName;
                    objData.m_strDomain = m_strDomainName;
                    ProcessWebsiteUrl(ref strWebsite);
                    objData.m_strWebsite = strWebsite;
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("Going to Retrieve Profiles form datastore");
                        
                    }
                    ArrayList objaProfiles;
                    // Only the count returned by GetProfiles decides anything here; the profile
                    // list itself is not passed to the transaction.
                    if (CWebsiteLogOnDatastore.GetInstance().GetProfiles(m_strUserName, m_strDomainName, strWebsite, out objaProfiles) > 0)
                    {
                        if (m_objLogger != null)
                        {
                            m_objLogger.Trace("Profiles found");
                        }

                        m_TransactionManager.StartTransaction(objData);
                        if (m_objLogger != null)
                        {
                            m_objLogger.Trace("Transaction Started!");
                        }
                    }
                }
            }

            catch (Exception exc)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(exc.Message);
                }
            }
        }

        //Start ShowPasswordDetails Transaction
        public bool ShowPasswordDetails(string strWebsite, int m_type)
        {
            // Unlike the other starters, this does not check GetWebLogOnStatus. It runs the
            // update-log-in transaction in blocking mode through StartWLOTransaction, passing
            // m_type and letting the transaction set ret. ret stays false when no profile exists
            // or when anything throws.
            bool ret = false;
             try
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Update Log In Details Starting");
                }
                if (CAbstractWLOTransaction.InProgress)
                {
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("Transaction Running... Transaction Type: " + m_TransactionManager.GetType().ToString());
                    }
                    m_TransactionManager.StopTransaction();
                }
                m_TransactionManager = CWLOUpdateLogInTransaction.GetInstance ();
                if (m_TransactionManager != null)
                {
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("Obtained Transaction manager successful");
                    }
	
                }
                CTransactionDataForUpdateLogIn objData = new CTransactionDataForUpdateLogIn();
                // Blocking here, unlike UpdateWebLogOnDetails, and the outcome comes back through
                // ret rather than through an event.
                objData.m_blocking = true;
                objData.m_strUserName = m_strUserName;
                objData.m_strDomain = m_strDomainName;
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("strWebsite = "+ strWebsite);
                }
                ProcessWebsiteUrl(ref strWebsite);
                objData.m_strWebsite = strWebsite;
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Going to Retrieve Profiles form datastore, strWebsite = "+ strWebsite);
                }
                ArrayList objaProfiles;
                if (CWebsiteLogOnDatastore.GetInstance().GetProfiles(m_strUserName, m_strDomainName, strWebsite, out objaProfiles) > 0)
                {
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("Profiles found");
                    }
		
                    // ret is passed by reference, so the transaction itself decides this method's
                    // return value.
                    m_TransactionManager.StartWLOTransaction(objData, ref ret,m_type);
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("Transaction Started! and return " + ret) ;
                    }

                }
            }

            catch (Exception exc)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(exc.Message);
                }
            }

            return ret;
            }

        #region Website Details
        /// <summary>
        /// Strips the scheme, removes the site for the current user and commits whatever the
        /// removal returned. There is no try block, so datastore errors reach the caller.
        /// </summary>
        public void RemoveFingerPrintLogOn(string strWebsite)
        {
            ProcessWebsiteUrl(ref strWebsite);
            CWebsiteLogOnDatastore.GetInstance().RemoveApplication(m_strUserName, m_strDomainName, strWebsite);
            CWebsiteLogOnDatastore.GetInstance().Commit();
        }
        /// <summary>
        /// Turns on fingerprint log-on for the site's profile, but only when the site has exactly
        /// one profile; with several profiles none is changed. The commit still runs whenever the
        /// site itself was found.
        /// </summary>
        public void SetAutomaticLogon(string strWebsite)
        {
            try
            {
                WDSWebsite objWDSWebsite;
                ProcessWebsiteUrl(ref strWebsite);
                if (CWebsiteLogOnDatastore.GetInstance().GetWebsite(m_strUserName, m_strDomainName, strWebsite, out objWDSWebsite) == 1)
                {
                    ArrayList objaProfiles;
                    if (objWDSWebsite.GetProfiles(out objaProfiles) > 0)
                    {
                        if (objaProfiles.Count == 1)
                        {
                            ((WDSProfile)objaProfiles[0]).IsLogInWithFP = 1;
                        }
                    }
                    CWebsiteLogOnDatastore.GetInstance().Commit();
                }
            }

            catch (Exception exc)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(exc.Message);
                }
            }

        }
        /// <summary>
        /// Uses strWebsite as given, without ProcessWebsiteUrl, and commits only when the datastore
        /// reports 1 from the removal.
        /// </summary>
        public void RemoveWebsite(string strWebsite)
        {
            try
            {
                if (CWebsiteLogOnDatastore.GetInstance().RemoveApplication(m_strUserName, m_strDomainName, strWebsite) == 1)
                {
                    CWebsiteLogOnDatastore.GetInstance().Commit();
                }
            }

            catch (Exception exc)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(exc.Message);
                }
            }
        }
        /// <summary>
        /// Same pattern for a single profile of a site: the commit happens only when RemoveProfile
        /// returns 1.
        /// </summary>
        public void RemoveProfile(string strWebsite, string strProfile)
        {
            try
            {
                if (CWebsiteLogOnDatastore.GetInstance().RemoveProfile(m_strUserName, m_strDomainName, strWebsite,strProfile) == 1)
                {
                    CWebsiteLogOnDatastore.GetInstance().Commit();
                }
            }

            catch (Exception exc)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(exc.Message);
                }
            }
        }
        /// <summary>
        /// Removes every site for the current user, committing only when the datastore reports 1.
        /// </summary>
        public void RemoveAllWebsite()
        {
            try
            {
                if (CWebsiteLogOnDatastore.GetInstance().RemoveAllApplication(m_strUserName, m_strDomainName) == 1)
                {
                    CWebsiteLogOnDatastore.GetInstance().Commit();
                }
            }

            catch (Exception exc)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(exc.Message);
                }
            }
        }
        /// <summary>
        /// Builds a table of every stored site that has at least one profile. The key is the stored
        /// site name; the value is an ArrayList with one WebNamesAndStatus per profile, holding its
        /// credentials, status, upper-cased common name and quick-launch image bytes. The table is
        /// created before the try block, so callers get an empty or partly filled table rather than
        /// null when something fails.
        /// </summary>
        public void GetLogInPolicyForSites(out Hashtable htWebLogInPolicy)
        {
            htWebLogInPolicy = new Hashtable();
            try
            {
                string[] strWebsites;
                byte[] bData;
                bool isApp = false;
                if (CWebsiteLogOnDatastore.GetInstance().GetWebsiteNames(m_strUserName, m_strDomainName, out strWebsites) == 1)
                {
                    WDSWebsite objWDSWebsite;
                    ArrayList objaProfiles, arrWebNamesAndStatus;
                    WebNamesAndStatus objWebNamesAndStatus = null;

                    foreach (string strWebsite in strWebsites)
                    {
                        if (CWebsiteLogOnDatastore.GetInstance().GetWebsite(m_strUserName, m_strDomainName, strWebsite, out objWDSWebsite) == 1)
                        {
                            arrWebNamesAndStatus = new ArrayList();
                            bData = null;
                            // For names ending in ".exe", the image data comes from the
                            // application path. If that extraction fails, the application is
                            // removed and committed, yet the loop still builds entries for it from
                            // the website object it already loaded.
                            if(objWDSWebsite.Name.ToLower().EndsWith(".exe"))
                            {
                                if (QuickLaunchModule.GetInstance().ExtractDataFromAppPath(objWDSWebsite.Name, out bData) == false)
                                {
                                    if (1 == CWebsiteLogOnDatastore.GetInstance().RemoveApplication(m_strUserName, m_strDomainName, objWDSWebsite.Name))
                                        CWebsiteLogOnDatastore.GetInstance().Commit();
                                }
                            }
                            else
                            {
                                // Names that do not end in ".exe" take their image data from the
                                // quick-launch image store instead.
                                QuickLaunchModule.GetInstance().ExtractDataFromQLImage(objWDSWebsite.Name, out isApp, out bData);
                            }
                            if (objWDSWebsite.GetProfiles(out objaProfiles) >= 1)
                            {

                                foreach (WDSProfile objWDSProfile in objaProfiles)
                                {
                                    objWebNamesAndStatus = new WebNamesAndStatus();
                                    objWebNamesAndStatus.m_strUserID = objWDSProfile.UserID;
                                    objWebNamesAndStatus.m_strCommonName = GetCommonName(strWebsite);
                                    objWebNamesAndStatus.m_strPassword = objWDSProfile.Password;
                                    objWebNamesAndStatus.m_intStatus = objWDSProfile.IsLogInWithFP;
                                    objWebNamesAndStatus.m_strFormID = objWDSProfile.FormId;
                                    objWebNamesAndStatus.m_strFullAddress = objWDSProfile.FullAddress;
                                    objWebNamesAndStatus.QLImageData = bData;
                                    // A profile is the quick-launch default when its user ID
                                    // equals the site's QLAccountName, ignoring case. A null
                                    // QLAccountName marks no profile as the default.
                                    if ((objWDSWebsite.QLAccountName != null) && (objWDSWebsite.QLAccountName.ToLower() == objWDSProfile.UserID.ToLower()))
                                    {
                                        objWebNamesAndStatus.b_IsDefaultInQL = true;
                                    }
                                    else
                                        objWebNamesAndStatus.b_IsDefaultInQL = false;
                                    arrWebNamesAndStatus.Add(objWebNamesAndStatus);
                                }
                                // Hashtable.Add throws on a key that is already present, which
                                // would end the loop in the catch below and leave the table partly
                                // filled.
                                htWebLogInPolicy.Add(strWebsite, arrWebNamesAndStatus);
                                
                            }
                        }
                    }
                }
            }

            catch (Exception exc)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(exc.Message);
                }
            }
        }
        /// <summary>
        /// Hands the edited user record straight to the datastore's UpdateUser. There is no
        /// exception handling here, so failures reach the caller.
        /// </summary>
        public void SaveLogInfromDatagrid(WDSUser objWDSUser)
        {
            if (m_objLogger != null)
            {
                m_objLogger.Trace("enter SaveLogInfromDatagrid()");
            }
            CWebsiteLogOnDatastore.GetInstance().UpdateUser(objWDSUser);
        }
        /// <summary>
        /// Each key's value is cast to a single WebNamesAndStatus. For each site, the profile with
        /// that user ID is removed and a new one built from the entry is added, so the entry
        /// replaces the stored profile rather than duplicating it. One Commit after the loop saves
        /// all the changes together.
        /// </summary>
        public void SetLogInPolicyForSites(Hashtable htWebLogInPolicy)
        {
            try
            {
                string[] strWebsites;
                CWebsiteLogOnDatastore.GetInstance().GetWebsiteNames(m_strUserName, m_strDomainName, out strWebsites);
                WDSProfile objWDSProfile = new WDSProfile();
                WDSWebsite objWDSWebsite = new WDSWebsite();
                ArrayList objWDSProfileList = new ArrayList();
                foreach (string strwebsite in htWebLogInPolicy.Keys)
                {
                    if (objWDSProfileList.Count == 0)
                    {
                        objWDSWebsite.Name = strwebsite;
                        objWDSProfile.UserID = ((WebNamesAndStatus)htWebLogInPolicy[strwebsite]).m_strUserID;
                        objWDSProfile.Password = ((WebNamesAndStatus)htWebLogInPolicy[strwebsite]).m_strPassword;
                        objWDSProfile.FormId = ((WebNamesAndStatus)htWebLogInPolicy[strwebsite]).m_strFormID;
                        objWDSProfile.IsLogInWithFP = ((WebNamesAndStatus)htWebLogInPolicy[strwebsite]).m_intStatus;
                        objWDSProfile.FullAddress = ((WebNamesAndStatus)htWebLogInPolicy[strwebsite]).m_strFullAddress;
                        CWebsiteLogOnDatastore.GetInstance().RemoveProfile(m_strUserName, m_strDomainName, objWDSWebsite.Name, objWDSProfile.UserID);
                        CWebsiteLogOnDatastore.GetInstance().AddProfile(m_strUserName, m_strDomainName, objWDSWebsite.Name, objWDSProfile);
                        // Fresh objects are made for the next key, so the profile just handed to
                        // AddProfile is not changed afterwards.
                        objWDSProfile = new WDSProfile();
                        objWDSWebsite = new WDSWebsite();
                    }
                    else
                    {
                        foreach (string SiteName in objWDSProfileList)
                        {
                            if (SiteName == strwebsite)
                            {
                                objWDSProfile.UserID = ((WebNamesAndStatus)htWebLogInPolicy[strwebsite]).m_strUserID;
                                objWDSProfile.Password = ((WebNamesAndStatus)htWebLogInPolicy[strwebsite]).m_strPassword;
                                objWDSProfile.FormId = ((WebNamesAndStatus)htWebLogInPolicy[strwebsite]).m_strFormID;
                                objWDSProfile.IsLogInWithFP = ((WebNamesAndStatus)htWebLogInPolicy[strwebsite]).m_intStatus;
                                objWDSProfile.FullAddress = ((WebNamesAndStatus)htWebLogInPolicy[strwebsite]).m_strFullAddress;
                            }
                        }
                    }
                }
                CWebsiteLogOnDatastore.GetInstance().Commit();
            }

            catch (Exception exc)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(exc.Message);
                }
            }
        }
        #endregion
      
        #region General

        /// <summary>
        /// Writes the user's on/off value and commits, but only when the user record exists;
        /// nothing is created for an unknown user.
        /// </summary>
        public void SetWebLogOnStatus(int intStatus)
        {
            try
            {
                WDSUser objWDSUser;
                
                if (CWebsiteLogOnDatastore.GetInstance().GetUser(m_strUserName, m_strDomainName, out objWDSUser) == 1)
                {
                    objWDSUser.IsWebLogOnActive = intStatus;
                    CWebsiteLogOnDatastore.GetInstance().Commit();
                }
            }

            catch (Exception exc)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(exc.Message);
                }
            }
        }

        // Get the status of WLO.  1 = WLO is on, 0 = WLO is off
        public int GetWebLogOnStatus()
        {
            // Stays 0 when the user is not found or an exception is caught, so failures read as
            // off.
            int intStatus = 0;

            // Generic registration mode forces 1, so the registration path runs even when no
            // datastore record turns log-on on.
            if ( (m_regData!=null) && (m_regData.m_generic_mode))
                return 1;

            try
            {
                bool ret = false;
                // Returns 0 only when the feature query itself succeeds (returns 1) and reports
                // the feature as unusable. If the query fails, the method falls through to the
                // user's own flag.
                if (CEnrollmentDatastore.GetInstance().GetFeaturesUsable(Features.PASSWORD_MANAGER, out ret) == 1 && ret == false)
                    return 0;
                WDSUser objWDSUser;
                if (CWebsiteLogOnDatastore.GetInstance().GetUser(m_strUserName, m_strDomainName, out objWDSUser) == 1)
                {
                    intStatus = objWDSUser.IsWebLogOnActive;
                    
                }
            }

            catch (Exception exc)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(exc.Message);
                }
            }

            return intStatus;
        }
        #endregion

        #region CallBacks
        //Called when a transaction is Completed/Aborted
        private void OnFillingTransactionUpdate(CTransactionData objData)
        {
            // Stored before any check, so a null update also clears m_objData for
            // IsAppRegisteredAndUserVerified.
            m_objData = objData;
            try
            {
                if (objData != null)
                {
                    if (FillProfile != null)
                    {
                        // FillProfile is raised only when handlers exist and the user ID is
                        // non-empty. The second argument is a fixed string, and the values 1 and
                        // "success" are passed unchanged on every call.
                        if (objData.m_strUserID != "")
                        {
                            FillProfile(objData.m_strWebsite, "asdf", objData.m_strFormID, objData.m_strUserID, objData.m_strPassword,1, objData.m_intOwnerID,"success");
                        }
                    }
                }
            }

            catch (Exception exc)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(exc.Message);
                }
            }
        }
        /// <summary>
        /// Returns 1 and fills the outputs with a quick-launch account profile received over m_IPC.
        /// It returns 0 with empty strings when log-on is off, when nothing is received, or when an
        /// exception occurs. lock(this) lets only one thread at a time carry out the exchange.
        /// </summary>
        public int GetQLProfileData(string strWebsite,out string strFormId,out string strUserId,out string strPasswd)
        {
            
                strFormId = string.Empty;
                strUserId = string.Empty;
                strPasswd = string.Empty;
                if (GetWebLogOnStatus() == 0)
                {
                    return 0;
                }
                else
                {
                    lock (this)
                    {
                        try
                        {
                            if (m_objLogger != null)
                            {
                                m_objLogger.Trace("Enter GetQLProfileData");
                            }
                            
                            CQLAccountProfile profile;
                            // The channel name and the value 30 are passed as given. If the
                            // constructor failed before creating m_IPC, this line throws and the
                            // catch below turns the failure into 0.
                            if (m_IPC.ExtractQLAccountProfile("SyraRiaWLOSSO", strWebsite, 30, out profile) == true)
                            {
                                strFormId = profile.FormId;
                                strUserId = profile.UserID;
                                strPasswd = profile.Password;
                                if (m_objLogger != null)
                                {
                                    // The trace records the site, form and user ID but leaves out
                                    // the password.
                                    m_objLogger.Trace("GetQLAccountProfile return true, Website:" + strWebsite
                                    + ", FormId:" + strFormId + ", UserId:" + strUserId);
                                }
                                return 1;


                            }
                        }

                        catch (Exception e)
                        {
                            if (m_objLogger != null)
                            {
                                m_objLogger.Error(e.Message);
                            }
                        }
                        return 0;
                    }
                }
            
        }
        protected string GetCommonName(string strWebsiteUrl)
        {
            string strTempWebsiteUrl = "";
            try
            {
                if (strWebsiteUrl.ToLower ().IndexOf(".exe")>-1)
                {
                    // If there is no backslash, LastIndexOf gives -1 and the whole name is kept.
                    int lastBackslash = strWebsiteUrl.LastIndexOf("\\");
                    strTempWebsiteUrl = strWebsiteUrl.Substring(lastBackslash+1);
                }
                else
                {

                    int firstDot = (strWebsiteUrl.Length - strWebsiteUrl.Remove(0, strWebsiteUrl.IndexOf(".") + 1).Length) - 1;
                    int lastDot = strWebsiteUrl.LastIndexOf(".");
                    if (lastDot > firstDot)
                    {
                        strTempWebsiteUrl = strWebsiteUrl.Substring(firstDot + 1, lastDot - firstDot - 1);
                    }
                    else
                    {
                        strTempWebsiteUrl = strWebsiteUrl;
                    }
                }
            }
            catch (Exception)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Exception occured while finding common name from url");
                }
            }
            return strTempWebsiteUrl.ToUpper ();
        }
        /// <summary>
        /// Returns the text after the first '/', e.g. "DOMAIN/user" gives Substring(7, 11 - 6 - 1)
        /// = "user". With no slash the index is -1, so Substring(0, Length) returns the whole name.
        /// A null name is caught and gives an empty string.
        /// </summary>
        protected string GetCommonUserName(string strUsername)
        {
            string strTempUserName = "";
            try
            {
                int slashIndex = strUsername.IndexOf('/');
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("/ index is " + slashIndex + ", username length is " + strUsername.Length);
                }

                if (strUsername.Length > slashIndex)
                {
                    strTempUserName = strUsername.Substring(slashIndex + 1, strUsername.Length - slashIndex - 1);

                }
                else
                {
                    strTempUserName = strUsername;
                }
            }
            catch (Exception exp)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace(exp.Message);
                }
            }
            return strTempUserName;
        }
        //Remove http:// or https://
        protected void ProcessWebsiteUrl(ref string strWebsiteUrl)
        {
            int PrefixCount = 0;
            if (strWebsiteUrl.IndexOf("//") > -1)
            {
                PrefixCount = (strWebsiteUrl.IndexOf("//") + 2);
                strWebsiteUrl = strWebsiteUrl.Remove(0, PrefixCount);
            }
        }
        /// <summary>
        /// Attached to the datastore's update event in the constructor. It forwards each update to
        /// this module's OnWDSUpdated subscribers, if there are any.
        /// </summary>
        protected void WDSUpdateHandler()
        {
            if (OnWDSUpdated != null)
            {
                OnWDSUpdated();
            }
        }
        //Set UI Culture 
        public static void SetUICulture()
        {
            // Reads LanguageID under HKLM\Software\SyraRia and falls back to 1033 when the value
            // is absent. The cast requires the stored value to be a DWORD, which the registry API
            // returns as a boxed int.
            int id = (int) Microsoft.Win32.Registry.LocalMachine.OpenSubKey ("Software").OpenSubKey("SyraRia").GetValue("LanguageID",1033);    // Default LanguageID = 1033
			string cultureName = "";
			switch(id)
			{
				case 1031: // German
					cultureName = "de-DE";
					break;
				case 1034: // Spanish
					cultureName = "es-ES";
					break;
				case 1036: // French
					cultureName = "fr-FR";
					break;
			}
			// No case assigns "en-US", so this test passes for every id. Ids without a case leave
			// cultureName empty, and CultureInfo("") is the invariant culture. Only the calling
			// thread's UI culture and formatting culture are changed.
			if(cultureName!="en-US")
			{
				Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(cultureName);
				Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(cultureName);
			}
        }
        #endregion

        
    }
	/// <summary>
	/// Plain holder for the four strings a logging-in dialog shows; each property only gets and
	/// sets its own field.
	/// </summary>
	public class LogginInDialogData
	{
		string strWelcomeMessage;
		string strURL;
		string strUserName;
        string strUserTilePath;

        public string WelcomeMessage
		{
			get{
				return strWelcomeMessage;
			}
			set{
				strWelcomeMessage = value;
			}
		}
		public string URL
		{
			get{
				return strURL;
			}
			set{
				strURL = value;
			}
		}
		public string UserName
		{
			get{
				return strUserName;
			}
			set{
				strUserName = value;
			}
		}
        public string TilePath
        {
            get
            {
                return strUserTilePath;
            }
            set
            {
                strUserTilePath = value;
            }
        }
	};

    public class ShowLoggingInDataProvider
	{
		#region Public Operations
		
		/*********************************************************
		 * This Method Gets The Data From The WLO. DataProvider Uses
		 * The  Method 
		 * ******************************************************/
		public LogginInDialogData GetDialogData()
		{
			// Gathers the dialog data from three sources: the welcome text from the localized
			// string table, the user name and URL from the fill transaction singleton, and the
			// logged-in user's tile image path.
			string strUserName = "";
			string strURL = "";
			string strWelcomeMessage = SyraRia.TBAUtilities.Mui.GetString(280); 
			
			// Both strings start empty and are filled through ref, so anything GetWebsiteAndUrl
			// leaves untouched reaches the dialog as an empty string.
			CWLOFillTransaction.GetInstance().GetWebsiteAndUrl(ref strUserName, ref strURL);
			
			LogginInDialogData objDialogData = new LogginInDialogData();
			objDialogData.UserName = strUserName;
			objDialogData.URL = strURL;
			objDialogData.WelcomeMessage = strWelcomeMessage;

            TBAUtilities.CLoginUserUtilities objLoginUserUtilities = new TBAUtilities.CLoginUserUtilities();
            objDialogData.TilePath = objLoginUserUtilities.GetLoginUserTilePath ();

			return objDialogData;
		}
		#endregion
	}
}
