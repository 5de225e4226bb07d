// Stand-in for the maker's licensing library, which can't be had. It holds only what the tool
// calls, and UpdateHardwareId always refuses: no licence can be read or changed through it.
using System;

namespace Torlalor.InformationProducts.Common.Licensing
{
    /// <summary>
    /// A licence as the library hands it out; the stand-in never makes one.
    /// </summary>
    public class LicenseXml
    {
    }

    public class LicenseManager
    {
        static readonly LicenseManager licenseInstance = new LicenseManager();

        LicenseManager()
        {
        }

        public static LicenseManager LicenseInstance
        {
            get { return licenseInstance; }
        }

        /// <summary>
        /// Always refuses by throwing.
        /// </summary>
        public void UpdateHardwareId(string applicationPath, ref LicenseXml licenseXml)
        {
            throw new NotSupportedException("The licensing library is not available: the hardware id can't be updated.");
        }
    }
}
