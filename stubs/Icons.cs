/*
 * Stand-in for SyraRia.Icons, the product's quick launch image store, which is not part of this
 * repository. Each image is a file in the QLImages folder of the data folder, named after its
 * escaped URI.
 */
using System;
using System.Drawing;
using System.IO;
using SyraRia.TBAUtilities;

namespace SyraRia.Icons
{
    public class QLImage
    {
        public string QLImageUri { get; set; }

        public bool IsQLImageExist { get; set; }

        public byte[] QLImageData { get; set; }
    }

    public class QuickLaunchModule
    {
        private static QuickLaunchModule m_objInstance = null;

        public static QuickLaunchModule GetInstance()
        {
            if (m_objInstance == null)
            {
                m_objInstance = new QuickLaunchModule();
            }
            return m_objInstance;
        }

        public bool IsQLImageExist(string strUri)
        {
            return File.Exists(ImagePath(strUri));
        }

        public bool GetQLImage(string strUri, out QLImage objImage)
        {
            objImage = null;
            if (!IsQLImageExist(strUri))
            {
                return false;
            }
            objImage = new QLImage();
            objImage.QLImageUri = strUri;
            objImage.IsQLImageExist = true;
            objImage.QLImageData = File.ReadAllBytes(ImagePath(strUri));
            return true;
        }

        public bool AddQLImage(QLImage objImage)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ImagePath(objImage.QLImageUri)));
                File.WriteAllBytes(ImagePath(objImage.QLImageUri), objImage.QLImageData);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The saved image of a website, looked up by the first part of its address.
        /// </summary>
        public bool ExtractDataFromQLImage(string strWebsite, out bool bIsApp, out byte[] bData)
        {
            QLImage objImage;
            bIsApp = strWebsite.ToLower().EndsWith(".exe");
            bData = null;
            if (GetQLImage(new CWebsiteUtilities().GetFirstPartOfWebsite(strWebsite), out objImage))
            {
                bData = objImage.QLImageData;
            }
            return bData != null;
        }

        /// <summary>
        /// The icon of an application; false when the application is not there.
        /// </summary>
        public bool ExtractDataFromAppPath(string strAppPath, out byte[] bData)
        {
            bData = null;
            if (!File.Exists(strAppPath))
            {
                return false;
            }
            using (Icon objIcon = Icon.ExtractAssociatedIcon(strAppPath))
            using (MemoryStream objStream = new MemoryStream())
            {
                objIcon.Save(objStream);
                bData = objStream.ToArray();
            }
            return true;
        }

        private static string ImagePath(string strUri)
        {
            string strDataDir = "";
            CDBUtilities.GetInstance().GetDataDirPath(ref strDataDir);
            return Path.Combine(strDataDir + "QLImages", Uri.EscapeDataString(strUri));
        }
    }
}
