/*
 * Stand-in for SyraRia.AUTH, the product's fingerprint verification, which needs a fingerprint
 * reader and is not part of this repository. Like the real module it raises
 * VerificationUpdateForWebLogon before VerifyUserForWebLogon returns. The code it raises comes
 * from the enrollment datastore: 1 (verified) when the user has enrolled fingers, else 0.
 */
using SyraRia.EDS;

namespace SyraRia.AUTH
{
    public delegate void VerificationForWebLogonDelegate(int intAuthenticationCode, bool bAutoLogin);

    public class CAuthenticationModule
    {
        private static CAuthenticationModule m_objInstance = null;

        public event VerificationForWebLogonDelegate VerificationUpdateForWebLogon;

        public static CAuthenticationModule GetInstance()
        {
            if (m_objInstance == null)
            {
                m_objInstance = new CAuthenticationModule();
            }
            return m_objInstance;
        }

        public void VerifyUserForWebLogon(string strUserName, string strDomain, bool bAutoLogin, int intUserMode)
        {
            int intCode = CEnrollmentDatastore.GetInstance().IsUserEnrolled(strUserName, strDomain) > 0 ? 1 : 0;
            if (VerificationUpdateForWebLogon != null)
            {
                VerificationUpdateForWebLogon(intCode, bAutoLogin);
            }
        }
    }
}
