/*
 * Exposes to COM, under a fixed GUID and with no generated class interface, a factory returning
 * CWebsiteLogOnModule.GetInstance() as IWebsiteLogOnModule2.
 */
using System;
using System.Runtime.InteropServices;

namespace SyraRia.WLO
{
    [ComVisible(true),
        Guid("D3CBD2FA-6DE1-400e-A32C-BEA5A224F3A2"),
        ClassInterface(ClassInterfaceType.None)]
    public class CWLOFactory : IWLOFactory
    {
        #region IWLOFactory Members

        public IWebsiteLogOnModule2 GetInstance()
        {
            return CWebsiteLogOnModule.GetInstance();
        }

        #endregion
    }
}
