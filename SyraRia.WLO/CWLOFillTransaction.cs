/*
 * Fills a website's logon. For an enrolled user with saved profiles for the site it verifies the
 * user's fingerprint, takes the site's profile (the user picks one where there are several),
 * shows the logging-in dialog and hands the filled transaction data to the controller through
 * NotifyUpdateToController. It runs on the caller's thread, blocking data or not, so the
 * controller has the filled data when StartTransaction returns.
 */
using System;
using System.Collections;
using System.Windows.Threading;
using NLog;
using SyraRia.EDS;
using SyraRia.WDS;

namespace SyraRia.WLO
{
    class CWLOFillTransaction : CAbstractWLOTransaction
    {
        private Logger m_objLogger;
        protected static CWLOFillTransaction m_instance = null;
        protected CTransactionData m_objTransactionData = null;

        public static CWLOFillTransaction GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new CWLOFillTransaction();
            }
            return m_instance;
        }

        protected CWLOFillTransaction()
        {
            try
            {
                m_objLogger = LogManager.GetLogger("SyraRia.WLO.log");
            }
            catch
            {
                m_objLogger = null;
            }
        }

        public override void StartTransaction(CTransactionData objTransData)
        {
            CheckTransactionData(objTransData, typeof(CTransactionDataForFilling));
            m_objTransactionData = objTransData;
            // Runs on the caller's thread for all data, so the update reaches the controller
            // before this method returns.
            StartOperation();
        }

        protected override CTransactionData GetTransactionData()
        {
            return m_objTransactionData;
        }

        /// <summary>
        /// Gives the filled profile's user id and the website.
        /// </summary>
        public void GetWebsiteAndUrl(ref string strUserName, ref string strURL)
        {
            if (m_objTransactionData != null)
            {
                strUserName = m_objTransactionData.m_strUserID;
                strURL = m_objTransactionData.m_strWebsite;
            }
        }

        protected override void StartOperation()
        {
            bool bFilled = false;
            try
            {
                m_bTransactionInProgress = true;
                m_objSecondaryDispatcher = Dispatcher.CurrentDispatcher;

                CWebsiteLogOnModule.SetUICulture();

                ArrayList arrProfiles;
                if (CEnrollmentDatastore.GetInstance().IsUserEnrolled(m_objTransactionData.m_strUserName, m_objTransactionData.m_strDomain) > 0
                    && CWebsiteLogOnDatastore.GetInstance().GetProfiles(m_objTransactionData.m_strUserName, m_objTransactionData.m_strDomain,
                                                                        m_objTransactionData.m_strWebsite, out arrProfiles) > 0
                    && VerifyUserForWebLogon(m_objTransactionData, 0) == 1)
                {
                    WDSProfile objProfile = ChooseProfile(arrProfiles);
                    if (objProfile != null)
                    {
                        m_objTransactionData.m_strFormID = objProfile.FormId;
                        m_objTransactionData.m_strUserID = objProfile.UserID;
                        m_objTransactionData.m_strPassword = objProfile.Password;
                        ShowLoggingInDialog();
                        bFilled = true;
                    }
                }
            }
            catch (Exception e)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error("Exception occured in Filling flow" + e.Message);
                }
            }
            finally
            {
                m_bTransactionInProgress = false;
            }

            if (bFilled)
            {
                NotifyUpdateToController();
            }
        }

        /// <summary>
        /// The site's only profile, or the one the user picks by its user id; null when the user
        /// cancels.
        /// </summary>
        private WDSProfile ChooseProfile(ArrayList arrProfiles)
        {
            if (arrProfiles.Count == 1)
            {
                return (WDSProfile)arrProfiles[0];
            }
            string[] strProfiles = new string[arrProfiles.Count];
            for (int i = 0; i < arrProfiles.Count; i++)
            {
                strProfiles[i] = ((WDSProfile)arrProfiles[i]).UserID;
            }
            string strChosen = new MultipleProfilesDialog().Show(strProfiles);
            foreach (WDSProfile objProfile in arrProfiles)
            {
                if (objProfile.UserID == strChosen)
                {
                    return objProfile;
                }
            }
            return null;
        }

        /// <summary>
        /// Shows who is being logged in where, and closes the dialog after two seconds.
        /// </summary>
        private void ShowLoggingInDialog()
        {
            CShowLogginInDialog objDialog = new CShowLogginInDialog();
            objDialog.LoggingInUC.DataContext = new ShowLoggingInDataProvider().GetDialogData();
            DispatcherTimer objTimer = new DispatcherTimer();
            objTimer.Interval = TimeSpan.FromSeconds(2);
            objTimer.Tick += (sender, e) =>
            {
                objTimer.Stop();
                objDialog.Close();
            };
            objTimer.Start();
            objDialog.ShowDialog();
        }
    }
}
