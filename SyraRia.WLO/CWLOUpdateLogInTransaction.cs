/*
 * Updates a website's saved logons. StartTransaction verifies the user's fingerprint and then
 * shows the update-logon window for the site; StartWLOTransaction only verifies the user, in the
 * mode given, and reports whether the user was verified.
 */
using System;
using System.Windows.Threading;
using NLog;

namespace SyraRia.WLO
{
    /// <summary>
    /// One instance serves the process. The update-logon dialog reads the user, domain and site
    /// back from it, so m_objTransactionData must be set before that dialog opens.
    /// </summary>
    class CWLOUpdateLogInTransaction : CAbstractWLOTransaction
    {
        private Logger m_objLogger;
        protected static CWLOUpdateLogInTransaction m_instance = null;
        protected CTransactionData m_objTransactionData = null;

        public static CWLOUpdateLogInTransaction GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new CWLOUpdateLogInTransaction();
            }
            return m_instance;
        }

        protected CWLOUpdateLogInTransaction()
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

        /// <summary>
        /// Blocking data runs verification and the update window on the caller's thread. Any other
        /// data is handed to the background starter.
        /// </summary>
        public override void StartTransaction(CTransactionData objTransData)
        {
            CheckTransactionData(objTransData, typeof(CTransactionDataForUpdateLogIn));
            m_objTransactionData = objTransData;
            if (m_objTransactionData.m_blocking)
            {
                StartOperation();
            }
            else
            {
                StartOperationInBackGround();
            }
        }

        /// <summary>
        /// With blocking data bStatus tells, on return, whether the user was verified.
        /// </summary>
        public override void StartWLOTransaction(CTransactionData objTransData, ref bool bStatus, int m_Type)
        {
            CheckTransactionData(objTransData, typeof(CTransactionDataForUpdateLogIn));
            m_objTransactionData = objTransData;
            if (m_objTransactionData.m_blocking)
            {
                StartWLOOperation(m_Type);
                // Set only on the blocking path. After a background start, bStatus keeps whatever
                // value the caller passed in.
                bStatus = (m_objTransactionData.m_authenticationReturnCode == 1);
            }
            else
            {
                StartWLOOperationInBackGround(m_Type);
            }
        }

        protected override CTransactionData GetTransactionData()
        {
            return m_objTransactionData;
        }

        /// <summary>
        /// Empty string before any transaction has started.
        /// </summary>
        public string GetWebsiteName()
        {
            return (m_objTransactionData != null) ? m_objTransactionData.m_strWebsite : "";
        }

        public void GetUpdateLogInWebsiteName(ref string strUserName, ref string strDomainName, ref string strLogOnURL)
        {
            if (m_objTransactionData != null)
            {
                strUserName = m_objTransactionData.m_strUserName;
                strDomainName = m_objTransactionData.m_strDomain;
                strLogOnURL = m_objTransactionData.m_strWebsite;
            }
        }

        protected override void StartOperation()
        {
            RunOperation(0, true);
        }

        /// <summary>
        /// m_Type arrives boxed, and the cast needs a boxed int, which StartWLOTransaction passes.
        /// This mode never shows the update window.
        /// </summary>
        protected override void StartWLOOperation(Object m_Type)
        {
            RunOperation((int)m_Type, false);
        }

        /// <summary>
        /// Both starts run this. intUserMode goes to verification, and bShowUpdateWindow, true only
        /// from StartOperation, decides whether a verified user gets the dialog.
        /// </summary>
        private void RunOperation(int intUserMode, bool bShowUpdateWindow)
        {
            try
            {
                m_bTransactionInProgress = true;
                // Records the dispatcher of whichever thread runs the operation, the caller's or a
                // background one.
                m_objSecondaryDispatcher = Dispatcher.CurrentDispatcher;

                CWebsiteLogOnModule.SetUICulture();

                if (VerifyUserForWebLogon(m_objTransactionData, intUserMode) == 1 && bShowUpdateWindow)
                {
                    new UpdateLoginDialog().ShowDialog();
                }
            }
            catch (Exception e)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error("Exception occured in Update Log In flow" + e.Message);
                }
            }
            finally
            {
                // Cleared even when verification or the dialog throws, and before the controller
                // is notified.
                m_bTransactionInProgress = false;
            }

            // Unlike the filling flow, this notifies the controller whether or not the user was
            // verified, and also after a logged exception.
            NotifyUpdateToController();
        }
    }
}
