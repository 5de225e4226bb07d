/*
 * Looks up localized message text by key from an embedded resource set and can format it with
 * arguments. When no text is found it returns the key itself. The resource manager and culture are
 * created on the first lookup, and Dispose releases the loaded resource sets.
 */
using System;
using System.Resources;
using System.Globalization;
using System.Reflection;
namespace UpgradeDatabaseSQLCE
{
    public sealed class LoggingManagerExceptionResource
    {
       static ResourceManager resourceManager;

       static CultureInfo currentUICulture;
       static IFormatProvider formatProvider;

       #region Properties

       public static CultureInfo CurrentUICulture
       {
           get { return LoggingManagerExceptionResource.currentUICulture; }
           set 
           { 
               // Setting the culture also replaces the format provider used by the formatting
               // overload of GetString.
               LoggingManagerExceptionResource.currentUICulture = value;
               formatProvider = currentUICulture;
           }
       }

        public static ResourceManager ResourceManager
       {
            get { return LoggingManagerExceptionResource.resourceManager; }
       }

       public static IFormatProvider FormatProvider
       {
            get { return LoggingManagerExceptionResource.formatProvider; }
       }
      #endregion

       private LoggingManagerExceptionResource()
       {
            currentUICulture = CultureInfo.CurrentUICulture;
            formatProvider = currentUICulture;
       }
        public static string GetString(string textId, params object[] args)
        {
            // Looks up the raw text first, then formats it. formatProvider is assigned only by the
            // CurrentUICulture setter or the constructor, so until then String.Format receives
            // null and uses the thread's current culture.
            return String.Format(LoggingManagerExceptionResource.formatProvider, LoggingManagerExceptionResource.GetString(textId), args);
        }

       // GetString(key) - a static method to get the value associated with the key, using the current UI culture info
       public static string GetString(string textId)
       {
            try
            {
                // Falls back to the "en" culture when none was set; formatProvider is left
                // unchanged by this fallback.
                if (null == currentUICulture)
                    currentUICulture = new CultureInfo("en");
                if (null == resourceManager)
                    resourceManager = new ResourceManager("Torlalor.InformationProducts.Common.Logging.LoggingResource", typeof(LoggingManagerExceptionResource).Assembly); 

                string text = resourceManager.GetString(textId, currentUICulture);
                // A key with no entry yields the key text itself: for example, an absent
                // "LoggingNotInitializedExceptionString" entry returns that same string as the
                // message.
                if (null == text)
                    text = textId;
                return text;
            }            
            catch (ArgumentNullException)
            {
                return textId;
            }
            catch (MissingManifestResourceException)
            {
                return textId;
            }
       }

       public static void Dispose()
       {
           if (resourceManager != null)
           {
               resourceManager.ReleaseAllResources();
           }

        }
    }
}
