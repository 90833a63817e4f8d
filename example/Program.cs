/*
 * Does a host program's part: gets the website logon module through its factory, removes the
 * sites named on the command line, then prints whether logon assistance is on and every site of
 * the session user with its profiles.
 */
using System;
using System.Collections;
using SyraRia.WLO;

namespace SyraRia.Example
{
    class Program
    {
        static void Main(string[] args)
        {
            IWebsiteLogOnModule2 objModule = new CWLOFactory().GetInstance();
            foreach (string strWebsite in args)
            {
                objModule.RemoveFingerPrintLogOn(strWebsite);
                Console.WriteLine("Removed " + strWebsite);
            }

            Console.WriteLine("Logon assistance: " + (objModule.GetWebLogOnStatus() != 0 ? "on" : "off"));
            Hashtable htWebLogInPolicy;
            objModule.GetLogInPolicyForSites(out htWebLogInPolicy);
            foreach (DictionaryEntry objEntry in htWebLogInPolicy)
            {
                Console.WriteLine(objEntry.Key);
                foreach (WebNamesAndStatus objProfile in (ArrayList)objEntry.Value)
                {
                    Console.WriteLine("  " + objProfile.m_strUserID + " (form " + objProfile.m_strFormID
                        + ", automatic logon " + (objProfile.m_intStatus == 1 ? "on" : "off")
                        + (objProfile.b_IsDefaultInQL ? ", quick login default" : "") + ")");
                }
            }
        }
    }
}
