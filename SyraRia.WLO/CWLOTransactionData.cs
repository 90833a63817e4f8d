/*
 * Plain data classes passed between the website logon transactions and their callers.
 * CTransactionData carries the user, domain, website credentials and result codes. The
 * registration subtype adds a registration result code and a generic-mode flag.
 */
using System;

namespace SyraRia.WLO
{
    class CTransactionData
    {
        public String m_strUserName = "";

        public String m_strDomain = "";

        public String m_strWebsite = "";

        public String m_strProfileName = "";

        public String m_strUserID = "";

        public String m_strPassword = "";

        public String m_strFormID = "";

        /// <summary>
        /// Defaults to true, so StartTransaction runs the operation on the calling thread unless
        /// the caller clears it.
        /// </summary>
        public bool m_blocking = true;

        public int m_authenticationReturnCode;

        public int m_intOwnerID;

        public String m_description = "";

        public int m_customData;

    }

    public class WebNamesAndStatus
    {
        public WebNamesAndStatus()
        {
        }

        public String m_strCommonName = "";

        public int m_intStatus;

        public String m_strUserID = "";

        public String m_strPassword = "";

        public String m_strFormID = "";

        public String m_strFullAddress = "";

        public bool b_IsDefaultInQL;

        public byte[] QLImageData;
    }

    class CTransactionDataForSendData : CTransactionData
    {

    }

    class CTransactionDataForRegistration : CTransactionData
    {
        /// <summary>
        /// Set to 1 after authentication code 1, and to 2 once the enrollment offer step for a user
        /// without enrollments finishes.
        /// </summary>
        public int m_registration_code;
        /// <summary>
        /// When true, registration asks CAuthenticationModule for verification with user mode 3
        /// instead of 0.
        /// </summary>
        public bool m_generic_mode;
    }

    class CTransactionDataForFilling : CTransactionData
    {

    }

    class CTransactionDataForUpdateLogIn : CTransactionData
    {

    }
}
