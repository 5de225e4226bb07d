/*
 * Holds one resource manager over the logging resource set in the executing assembly, created on
 * the first ResourceFile read. Dispose releases its loaded resources but keeps the instance, so a
 * later read reuses it.
 */
using System.Resources;
using System.Reflection;

namespace UpgradeDatabaseSQLCE
{
    public sealed class LoggingTextProvider
    {
        static ResourceManager ResourceManager;

        static public ResourceManager ResourceFile
        {
            get
            {
                if (ResourceManager == null)
                {
                    ResourceManager = new ResourceManager("Torlalor.InformationProducts.Common.Logging.LoggingResource", Assembly.GetExecutingAssembly());
                }
                return ResourceManager;
            }
        }

        private LoggingTextProvider()
        {

        }
        static public void Dispose()
        {
            if (ResourceManager != null)
            {
                ResourceManager.ReleaseAllResources();
            }
            
        }
    }
}
