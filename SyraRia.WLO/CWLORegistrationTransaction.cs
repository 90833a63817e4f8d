/*
 * Runs a registration transaction that stores a website login (address, form ID, user ID,
 * password) for a user name and domain. Callers take the shared instance from GetInstance and pass
 * a CTransactionDataForRegistration to StartTransaction. StartTransaction either runs
 * StartOperation on the calling thread or hands off to the base class's background path.
 * StartOperation branches on whether the user has enrollments. An enrolled user with no matching
 * saved profile is sent through CAuthenticationModule, and its callback saves the profile and
 * website icon. A user without enrollments may see an enrollment offer whose reminder choice is
 * kept in per-user INI settings. Outcomes are reported by writing codes into the transaction data
 * object.
 */
using System;
using System.Collections;
using System.Linq;
using NLog;
using SyraRia.WDS;
using SyraRia.AUTH;

namespace SyraRia.WLO
{    
    class CWLORegistrationTransaction : CAbstractWLOTransaction
    {
        /// <summary>
        /// Null when logger creation failed in the constructor; every log call checks it before
        /// use.
        /// </summary>
        private Logger m_objLogger;
        protected static CWLORegistrationTransaction m_instance = null;
        /// <summary>
        /// Kept after StartOperation returns, because the authentication callback and
        /// SaveProfileData read the user, domain and website from it.
        /// </summary>
        protected CTransactionData m_objTransactionData = null;
        /// <summary>
        /// Assigned in StartOperation. ShowEnrollmentOfferDialog and the "later" branch of
        /// OnEnrollmentDlgUpdateEvent read and write reminder settings through it, so they rely on
        /// StartOperation having run first.
        /// </summary>
        SyraRia.TBAUtilities.CIniManager m_objWLOConfiguration;
        SyraRia.WLO.CEnrollmentOfferDialog m_objEnrollmentOfferDlg;
        SyraRia.TBAUtilities.CWebsiteUtilities m_objCWebsiteUtilities;

        /// <summary>
        /// Creates the single instance on first use and returns the same object afterwards. Field
        /// state such as the transaction data therefore carries over from one transaction to the
        /// next.
        /// </summary>
        public static CWLORegistrationTransaction GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new CWLORegistrationTransaction();
            }
            return m_instance;
        }

        /// <summary>
        /// Rejects a second start while m_bTransactionInProgress is set, rejects null data, and
        /// rejects data whose runtime type is not the registration data type. Each rejection throws
        /// instead of returning an error code.
        /// </summary>
        public override void StartTransaction(CTransactionData objTransData)
        {
            if (m_bTransactionInProgress == false)
            {
                if (objTransData != null)
                {
                    System.Type objTransDataType = objTransData.GetType();
                    // Type.GetType with a namespace-qualified name and no assembly name resolves
                    // against the calling assembly. Comparing with == accepts only that exact
                    // type, so even a subclass of CTransactionDataForRegistration takes the
                    // InvalidCastException branch.
                    System.Type objCompareType = System.Type.GetType("SyraRia.WLO.CTransactionDataForRegistration");
                    if (objTransDataType == objCompareType)
                    {
                        m_objTransactionData = objTransData;
                        // Captures the caller's dispatcher as the primary one before choosing
                        // blocking or background execution, so it is recorded on either path.
                        m_objPrimaryDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

                        if (m_objLogger != null)
                        {
                            m_objLogger.Trace("Primary Dispatcher thread ID :" + m_objPrimaryDispatcher.Thread.ManagedThreadId);
                            m_objLogger.Trace("Primary Dispatcher thread Aprtment State:" + System.Threading.Thread.CurrentThread.GetApartmentState());
                        }

                        // m_blocking defaults to true, so unless the caller clears it
                        // StartOperation runs on this thread. StartTransaction then returns only
                        // after StartOperation, including any modal enrollment dialog, has
                        // returned.
                        if (m_objTransactionData.m_blocking)
                        {
                            if (m_objLogger != null)
                            {
                                m_objLogger.Trace("Starting blocking transaction");
                            }
                            StartOperation();
                        }
                        else
                        {
                            if (m_objLogger != null)
                            {
                                m_objLogger.Trace("Starting non blocking transaction");
                            }                            
                            StartOperationInBackGround();
                        }
                    }
                    else
                    {
                        throw new InvalidCastException("Cannot Convert CTransactionData into CTransactionDataForWebLogin");
                    }
                }
                else
                {
                    throw new NullReferenceException("CTransaction Data is null");
                }
            }
            else
            {
                throw new InvalidOperationException("A Trasnaction is already in progress");
            }
        }


        protected override CTransactionData GetTransactionData()
        {
            return m_objTransactionData;
        }

        /// <summary>
        /// Sets the in-progress flag and records the dispatcher of the thread it runs on as the
        /// secondary dispatcher, which StopOperation marshals back to. Any exception is logged and
        /// swallowed. The finally block always clears the flag so a later StartTransaction is
        /// accepted.
        /// </summary>
        protected override void StartOperation()
        {
            try
            {
                m_bTransactionInProgress = true;
                m_objSecondaryDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Thread ID in StartOperation :" + System.Threading.Thread.CurrentThread.ManagedThreadId);
                    if (m_objSecondaryDispatcher != null)
                    {
                        m_objLogger.Trace("Secondry Dispatcher Thread ID in StartOperation :" + m_objSecondaryDispatcher.Thread.ManagedThreadId);
                        m_objLogger.Trace("Secondry Dispatcher Thread Aprtment State in StartOperation :" + m_objSecondaryDispatcher.Thread.GetApartmentState());
                    }
                }

                 CWebsiteLogOnModule.SetUICulture();

                 // Loaded before branching because ShowEnrollmentOfferDialog reads the reminder
                 // settings through this object.
                 m_objWLOConfiguration
                     = CWLOConfigManager.GetInstance();
                
                if (m_objLogger != null)
                {
                    m_objLogger.Debug("m_objWLOConfiguration has been received successfully...");
                }


                // The enrollment count decides the branch: any value above zero counts as
                // enrolled, and zero or a negative value leads to the enrollment offer.
                int intEnrollementCount =
                    SyraRia.EDS.CEnrollmentDatastore.GetInstance().IsUserEnrolled(m_objTransactionData.m_strUserName, m_objTransactionData.m_strDomain);

                if (intEnrollementCount > 0)
                {
                    SyraRia.WDS.WDSUser objWDSUser = null;


                    SyraRia.WDS.CWebsiteLogOnDatastore.GetInstance().GetUser(m_objTransactionData.m_strUserName, m_objTransactionData.m_strDomain, out objWDSUser);


                    // If GetUser yields no user, neither code is written and the transaction data
                    // keeps whatever values it had.
                    if (objWDSUser != null)
                    {
                        // Authentication is launched only when no saved profile for this website
                        // already has the same user ID and password. An existing match means there
                        // is nothing new to register.
                        if (!ExistProfileData(m_objTransactionData.m_strWebsite, m_objTransactionData.m_strFormID, m_objTransactionData.m_strUserID, m_objTransactionData.m_strPassword))
                        {
                            LaunchAuthenticationForRegistration();
                        }
                            
                        // The return code is set to 100 whether or not authentication was
                        // launched. It does not wait for the authentication callback.
                        m_objTransactionData.m_authenticationReturnCode = 100;

                    }
                    
                }
                else
                {
                    // The registration code is set to 2 after the offer regardless of what the
                    // user chose, or whether the dialog was shown at all. If the offer throws, for
                    // example on an unparsable DateSet, both assignments are skipped.
                    ShowEnrollmentOfferDialog();                    

                    ((CTransactionDataForRegistration)m_objTransactionData).m_registration_code = 2;
                    m_objTransactionData.m_authenticationReturnCode = 100;                    
                }                
            }
            catch (Exception e)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error("Exception occured in Registration flow" + e.Message);
                }
            }
            finally
            {
                m_bTransactionInProgress = false;

                if (m_objLogger != null)
                {
                    m_objLogger.Trace("StartOperation Finally");
                }
            }

        }

        /// <summary>
        /// Decides whether to show the enrollment offer from the reminder stored under the section
        /// "domain/user", then shows it modally. The offer is shown when no ReminderSet value
        /// exists for that section.
        /// </summary>
        protected void ShowEnrollmentOfferDialog()
        {
            m_objEnrollmentOfferDlg =
                new SyraRia.WLO.CEnrollmentOfferDialog();

            bool bOfferEnrollment = true;

            string strReminder = "";

            if (m_objWLOConfiguration.Read(m_objTransactionData.m_strDomain + "/" + m_objTransactionData.m_strUserName,
                "ReminderSet", ref strReminder))
            {

                string strDateSet = "";

                m_objWLOConfiguration.Read(m_objTransactionData.m_strDomain + "/" + m_objTransactionData.m_strUserName,
                                            "DateSet", ref strDateSet);

                // When DateSet is missing or empty the day count stays 0, so reminders "2" and "3"
                // both suppress the offer.
                int intNoOfDays = 0;
                if (strDateSet != "")
                {
                    // DateSet is written by OnEnrollmentDlgUpdateEvent with
                    // DateTime.Today.ToString(). Both that call and Convert.ToDateTime use the
                    // current culture.
                    DateTime dt_DateSet = Convert.ToDateTime(strDateSet);

                    DateTime dt_today = DateTime.Today;

                    TimeSpan dtSpan = dt_today.Subtract(dt_DateSet);
                    intNoOfDays = dtSpan.Days;

                    // Caps the count at 30 while the date one calendar month after DateSet has not
                    // passed. Example: DateSet Jan 1, today Feb 1 gives 31 days, and Jan 1 plus
                    // one month is Feb 1, which is not before today, so the count becomes 30. On
                    // Feb 2 the count stays 32.
                    DateTime dtDiff = dt_DateSet.AddMonths(1);

                    if (intNoOfDays > 30 && dtDiff >= DateTime.Today)
                        intNoOfDays = 30;

                }

                if (m_objLogger != null)
                {
                    m_objLogger.Trace(" subtracted from todays date " + intNoOfDays);

                    m_objLogger.Trace("strReminder " + strReminder);
                }

                // Reminder "2" hides the offer for the first 7 days, "3" for the first 30 days,
                // and "4" always. Any other stored value leaves the offer enabled.
                switch (strReminder)
                {
                    case "2":
                        {
                            if (intNoOfDays < 7)
                                bOfferEnrollment = false;
                        }
                        break;

                    case "3":
                        {
                            if (intNoOfDays < 30)
                                bOfferEnrollment = false;
                        }
                        break;

                    case "4":
                        {
                            bOfferEnrollment = false;
                        }
                        break;
                }

            }

            if (m_objLogger != null)
            {
                m_objLogger.Trace("User has no enrolled fingers offer enrollment");
            }



            if (bOfferEnrollment)
            {
                // The handler is attached before ShowDialog because the dialog raises its update
                // event while it is open. ShowDialog blocks until the dialog closes, and the
                // handler is removed right after.
                m_objEnrollmentOfferDlg.m_EnrollmentDlgUpdateEvent +=
                new CEnrollmentOfferDialog.EnrollmentDlgUpdateDelegate(OnEnrollmentDlgUpdateEvent);

                m_objEnrollmentOfferDlg.ShowDialog();

                m_objEnrollmentOfferDlg.m_EnrollmentDlgUpdateEvent -=
                    new CEnrollmentOfferDialog.EnrollmentDlgUpdateDelegate(OnEnrollmentDlgUpdateEvent);
            }

            if (m_objLogger != null)
                m_objLogger.Trace("Finished Filling Flow with Enrollement Offer");

        }

        /// <summary>
        /// Reacts to the enrollment offer's choice. ENROLL_NOW_ID launches the application, and
        /// ILL_DO_THIS_LATER_ID stores the reminder interval and today's date. Any other code does
        /// nothing, and intRemindTimer is used only by the "later" choice.
        /// </summary>
        void OnEnrollmentDlgUpdateEvent(int intCode, int intRemindTimer)
        {
            switch (intCode)
            {
                case CEnrollmentOfferDialog.ENROLL_NOW_ID:
                    {
                        string strInstallDir = "";

                        SyraRia.TBAUtilities.CDBUtilities.GetInstance().GetInstallDirPath(ref strInstallDir);
                        if (strInstallDir != "")
                        {
                            // The executable name is appended directly to the install path, so
                            // that path is expected to end with a directory separator.
                            string strAppPath = strInstallDir + "SyraRiaApplication.exe";

                            System.Diagnostics.ProcessStartInfo
                                processInfo = new System.Diagnostics.ProcessStartInfo(strAppPath);

                            System.Diagnostics.Process objProcess = new System.Diagnostics.Process();

                            objProcess.StartInfo = processInfo;

                            if (m_objLogger != null)
                                m_objLogger.Trace("Starting the SyrariaApplication.exe");

                            objProcess.Start();
                            // Disposing only releases this Process object's resources. The started
                            // application keeps running, and nothing waits for it.
                            objProcess.Dispose();


                            if (m_objLogger != null)
                                m_objLogger.Trace("SyrariaApplication.exe started successfully");

                        }

                        else
                        {
                            if (m_objLogger != null)
                                m_objLogger.Error("Could not locate path to installation directory");                            
                        }
                    }
                    break;

                case CEnrollmentOfferDialog.ILL_DO_THIS_LATER_ID:
                    {
                        if (m_objWLOConfiguration != null)
                        {
                            // DateSet is written only after ReminderSet was written successfully.
                            // ShowEnrollmentOfferDialog measures the reminder interval from this
                            // date.
                            if (m_objWLOConfiguration.Write(m_objTransactionData.m_strDomain + "/" + m_objTransactionData.m_strUserName,
                                "ReminderSet", intRemindTimer.ToString()))
                            {
                                if (m_objLogger != null)
                                    m_objLogger.Trace("Updated configuration to ini file");

                                m_objWLOConfiguration.Write(m_objTransactionData.m_strDomain + "/" + m_objTransactionData.m_strUserName,
                                    "DateSet", DateTime.Today.ToString());
                            }
                            else
                            {
                                if (m_objLogger != null)
                                    m_objLogger.Trace("Could not update to ini file");
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// When called on a thread other than the secondary dispatcher's, it queues itself on that
        /// dispatcher with BeginInvoke and returns at once. On the dispatcher's own thread it only
        /// logs. It relies on StartOperation having set m_objSecondaryDispatcher. There is no catch
        /// block, so exceptions leave the method after the exit trace.
        /// </summary>
        protected override void StopOperation()
        {
            try
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Entering StopOperation method");
                }

                if (System.Threading.Thread.CurrentThread.ManagedThreadId != m_objSecondaryDispatcher.Thread.ManagedThreadId)
                {
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("Invoke Required");
                        m_objLogger.Trace("Thread ID in StopOperation :" + System.Threading.Thread.CurrentThread.ManagedThreadId);
                    }
                    m_objSecondaryDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadSwitchDelegate(this.StopOperation));
                }
                else
                {
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("Invoke not Required");
                        m_objLogger.Trace("Thread ID in StopOperation :" + System.Threading.Thread.CurrentThread.ManagedThreadId);
                    }
                    
                }
            }

            finally
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Exiting StopOperation method");
                }                
            }
        }



        private void LaunchAuthenticationForRegistration()
        {
            // The user mode passed to verification is 0 by default and 3 when the registration
            // data has m_generic_mode set.
            int intUserMode = 0;

            if (m_objLogger != null)
            {
                m_objLogger.Debug("inside LaunchAuthenticationForRegistration");
                m_objLogger.Debug("User Name" + m_objTransactionData.m_strUserName + "Domain name" + m_objTransactionData.m_strDomain);
            }

            if (((CTransactionDataForRegistration)m_objTransactionData).m_generic_mode)
            {
                intUserMode = 3;
            }
            
            // The handler is subscribed before VerifyUserForWebLogon so that a callback raised
            // during that call is still received.
            CAuthenticationModule.GetInstance().VerificationUpdateForWebLogon +=
                        new VerificationForWebLogonDelegate(CWLORegistrationTransaction_VerificationUpdateForWebLogon);

            CAuthenticationModule.GetInstance().VerifyUserForWebLogon(m_objTransactionData.m_strUserName,
                                                                      m_objTransactionData.m_strDomain, true, intUserMode);
            if (m_objLogger != null)
            {
                m_objLogger.Debug("exiting LaunchAuthenticationForRegistration");
            }

        }

        /// <summary>
        /// Handles the verification result. It first unsubscribes itself, so each launch handles at
        /// most one result and repeated registrations don't stack handlers. Only code 1 sets
        /// registration code 1 and saves the profile. Other codes leave the registration code as it
        /// was.
        /// </summary>
        void CWLORegistrationTransaction_VerificationUpdateForWebLogon(int intAuthenticationCode, bool bAutoLogin)
        {

            if (m_objLogger != null)
            {
                m_objLogger.Trace("Entering");
            }

            if (m_objLogger != null)
            {
                m_objLogger.Trace("Auth code received: " + intAuthenticationCode.ToString());
            }

            CAuthenticationModule.GetInstance().VerificationUpdateForWebLogon -=
                            new VerificationForWebLogonDelegate(CWLORegistrationTransaction_VerificationUpdateForWebLogon);


            // if authentication is succesfull - proceed
            if (intAuthenticationCode == 1)
            {
                ((CTransactionDataForRegistration)m_objTransactionData).m_registration_code = 1;

                SaveProfileData(m_objTransactionData.m_strWebsite,
                            m_objTransactionData.m_strFormID,
                            m_objTransactionData.m_strUserID,
                            m_objTransactionData.m_strPassword);
            }

        }
        /// <summary>
        /// Protected so instances come from GetInstance. A failure while creating the website
        /// utilities or the logger leaves the logger null, and every log call guards against that.
        /// </summary>
        protected CWLORegistrationTransaction()
        {
            try
            {
                m_objCWebsiteUtilities = new SyraRia.TBAUtilities.CWebsiteUtilities();
                m_objLogger = LogManager.GetLogger("SyraRia.WLO.log");
            }
            catch
            {
                m_objLogger = null;
            }
        }
        /// <summary>
        /// Adds the profile only while InProgress reports true; otherwise it only logs. The icon is
        /// saved before the profile is added and committed, so an exception escaping
        /// SaveWebsiteIcon skips the datastore write. All exceptions are logged, not rethrown. New
        /// profiles are stored with IsLogInWithFP set to 0.
        /// </summary>
        public void SaveProfileData(string strWebsite, string strFormId, string strUserId, string strPasswd)
        {
            try
            {
                if (CWLORegistrationTransaction.InProgress == true)
                {
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("CWLORegistrationTransaction.InProgress == true (Transaction)");
                    }

                    WDSProfile newWDSProfile = new WDSProfile();

                    newWDSProfile.UserID = strUserId;
                    newWDSProfile.Password = strPasswd;
                    newWDSProfile.FormId = strFormId;
                    newWDSProfile.IsLogInWithFP = 0;
                    newWDSProfile.FullAddress = strWebsite;

                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("website: " + strWebsite);
                    }
                    SaveWebsiteIcon(strWebsite);

                    CWebsiteLogOnDatastore.GetInstance().AddProfile(m_objTransactionData.m_strUserName,
                        m_objTransactionData.m_strDomain, strWebsite, newWDSProfile);

                    CWebsiteLogOnDatastore.GetInstance().Commit();

                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("Profile Added Successfully **Transaction");
                    }

                }
                else
                {
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("CWLORegistrationTransaction.InProgress != true (Transaction)");
                    }
                }
            }
            catch (Exception e)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(e.Message);
                }
            }
        }

        /// <summary>
        /// Returns true when a stored profile for this user, domain and website has both the given
        /// user ID and the given password. An empty profile list or any exception returns false.
        /// </summary>
        protected bool ExistProfileData(string strWebsite, string strFormId, string strUserId, string strPasswd)
        {
            try
            {

                if (m_objLogger != null)
                {
                    m_objLogger.Trace("strWebsite: " + strWebsite +
                        ", strFormId: " + strFormId +
                            ", strUserId:" + strUserId);

                }

                ArrayList arrProfiles = null;

                if (CWebsiteLogOnDatastore.GetInstance().GetProfiles(m_objTransactionData.m_strUserName, m_objTransactionData.m_strDomain, strWebsite, out arrProfiles) > 0)
                {
                    foreach (WDSProfile objWdsProfile in arrProfiles)
                    {
                        if (strUserId ==  objWdsProfile.UserID &&
                            strPasswd == objWdsProfile.Password)
                        {
                            return true;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(e.Message);
                }
            }
            return false;
        }


        protected void GetWebsiteName(ref string strWebURL)
        {
            string[] strArr = null;
            string strWebsite = "";
            int i = 0;
            if (!String.IsNullOrEmpty(strWebURL))
            {
                strWebURL = strWebURL.Trim();
                strArr = strWebURL.Split('.');
            }

            if (strArr != null && strArr.Length != 0)
            {
                for (i = 0; i < (strArr.Length - 1); i++)
                {
                    if (strArr[i].ToLower() != "www")
                    {
                        strWebsite = strWebsite + strArr[i] + ".";
                    }
                }
                strWebsite = strWebsite.TrimEnd('.');
                strWebURL = strWebsite;
            }

        }
        /// <summary>
        /// Downloads and stores a website icon unless the address is an .exe path or an icon
        /// already exists. It works on the address reduced by GetFirstPartOfWebsite, which also
        /// serves as the lookup and storage key. Exceptions inside the try are logged and end the
        /// method.
        /// </summary>
        protected void SaveWebsiteIcon(string strWebsite)
        {
            if (m_objLogger != null)
            {
                m_objLogger.Trace("Entering... strWebsite = " + strWebsite);
            }

            if (strWebsite.ToLower().EndsWith(".exe"))
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Don't save application's icon");
                }
                return;
            }

            string strFullWebsite = strWebsite;
            strWebsite = m_objCWebsiteUtilities.GetFirstPartOfWebsite(strWebsite);

            if (m_objLogger != null)
            {
                m_objLogger.Trace("strWebsite = " + strWebsite);
            }

            try
            {
                SyraRia.Icons.QLImage pQLImage;

                // Downloading is skipped only when an image record exists, can be fetched, and is
                // marked as present.
                if (SyraRia.Icons.QuickLaunchModule.GetInstance
                    ().IsQLImageExist(strWebsite) == true
                    && SyraRia.Icons.QuickLaunchModule.GetInstance
                    ().GetQLImage(strWebsite, out pQLImage) == true
                    && pQLImage.IsQLImageExist == true)
                {
                    // Website Icon is exist in QL's DB, return
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("Website Icon is existed");
                    }
                    return;
                }

                byte[] byteImg;
                SyraRia.TBAUtilities.CDownloadIconUtilities
                    objIconDownloader = new SyraRia.TBAUtilities.CDownloadIconUtilities();

                string target = strWebsite;
                if (strFullWebsite.StartsWith("https:\\\\") == true || strFullWebsite.StartsWith("https://") == true)
                {
                    if (target.StartsWith("https:\\\\") == false && target.StartsWith("https://") == false)
                    {
                        target = "https://" + target;
                    }
                }

                if (objIconDownloader.DownloadWebIcon(target, out byteImg) == true)
                {
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("Download website Icon successful");
                    }

                    SyraRia.Icons.QLImage objQLImage = new SyraRia.Icons.QLImage();

                    // The icon is stored under the reduced address, the same key checked above, so
                    // a later call for the same site finds it.
                    objQLImage.QLImageUri = strWebsite;
                    objQLImage.IsQLImageExist = true;
                    objQLImage.QLImageData = byteImg;

                    if (SyraRia.Icons.QuickLaunchModule.GetInstance().AddQLImage(objQLImage) == true)
                    {
                        if (m_objLogger != null)
                        {
                            m_objLogger.Trace("Add website Icon to DB successful");
                        }
                    }

                }
                else
                {
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("Download website Icon failed");
                    }
                }

            }
            catch (Exception e)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error("Exception: " + e.Message);
                }
                return;
            }
        }
    }
}
