using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DeviceUpdater
{
    /// <summary>
    /// Singleton class to provide localization support.
    /// 
    /// How to use this class:
    /// 1) Get the resource from the Forms's constructor:
    ///     ResourceManager resources = new ResourceManager(typeof(Form1));
    /// 2) Apply the resource to the controls current culture supported:
    ///     resources.ApplyResources(this, "$this");
    ///     foreach (Control thisControl in this.Controls)
    ///     {
    ///     resources.ApplyResources(thisControl, thisControl.Name, thisControl.Site.CurrentCulture);
    ///     }
    /// </summary>
    internal class CLocalization
    {
        /// <summary>
        /// Declared here but not called by any code in this class.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern Int16 GetSystemDefaultLangID();

        private const string LANGUAGE_DEFAULT = "English";
        private const string registryName = "Language";
        private string registryKey_32 = @"SOFTWARE\Ixtelin\";
        private string registryKey_64 = @"SOFTWARE\Wow6432Node\Ixtelin\";
        public static string RegistryPath = @"\FirmwareUpdater";

        private static CLocalization instance = null;
        private ResourceManager m_ResourceManager = null;
        private static CultureInfo m_Culture = null;

        public enum enumLocale
        {
            /// <summary>
            /// LOCALE_DEFAULT and LOCALE_ENGLISH share the value 1, so they compare equal.
            /// </summary>
            LOCALE_DEFAULT              = 1,
            LOCALE_ENGLISH              = 1, 
            LOCALE_CHINESESIMPLIFIED    = 2,  
            LOCALE_CHINESETRADITIONAL   = 3, 
            LOCALE_FRENCH               = 4,
            LOCALE_KOREAN               = 5,  
            LOCALE_JAPANESE             = 6,  
            LOCALE_GERMAN               = 7,  
            LOCALE_RUSSIAN              = 8
        };
      
        public struct structLocale
        {
            private enumLocale id;
            private string sLanguage;
            private string sResource;
            private string sFont;

            public structLocale(enumLocale id, string sLanguage, string sResource, string sFont)
            {
                this.id = id;
                this.sLanguage = sLanguage;
                this.sResource = sResource;
                this.sFont = sFont;
            }

            public enumLocale   Id          { get { return id;          } }
            public string       Language    { get { return sLanguage;   } }
            public string       Resource    { get { return sResource;   } }
            public string       Font        { get { return sFont;       } }

        };

        /// <summary>
        /// Only five languages are listed; a registry value matching none of them leaves
        /// getLocaleInfo returning an empty struct with null Resource and Font.
        /// </summary>
        private static readonly IList<structLocale> LocaleArray = new ReadOnlyCollection<structLocale>(
            new[]
            {
                new structLocale(enumLocale.LOCALE_DEFAULT, "English", "", "Arial"),
                new structLocale(enumLocale.LOCALE_CHINESESIMPLIFIED, "ChineseSimplified", "zh-CN", "Simhei"),
                new structLocale(enumLocale.LOCALE_FRENCH,"French","fr-FR", "Arial"),
                new structLocale(enumLocale.LOCALE_GERMAN,"German","de-DE", "Arial"),
                new structLocale(enumLocale.LOCALE_KOREAN,"Korean","ko-KR", "")
            }); 

        /// <summary>
        /// Until retrieveRegistry runs, this default struct has null Language, Resource and Font,
        /// so getLocaleFont returns null.
        /// </summary>
        private static structLocale m_currentLocale = new CLocalization.structLocale();

        private CLocalization()
        {
            m_ResourceManager = new ResourceManager("DeviceUpdater.DeviceUpdater",
                                                    Assembly.GetExecutingAssembly());
        }

        public static CLocalization getInstance()
        {
            // Lazy creation without a lock; getInstance is meant to be called from one thread.
            if (instance == null)
            {
                instance = new CLocalization();
            }
            return instance;
        }

        /// <summary>
        /// Reads the user selected language of the product from the registry
        /// and sets the matching culture. Falls back to English when the
        /// registry cannot be read.
        /// </summary>
        /// <param name="productName"></param>
        public void retrieveRegistry(string productName)
        {
            RegistryKey rk;
            string sData = null;
            // Retrieve user selected language from registry.
            try
            {
                // The path is appended to the field itself, so each further call would stack
                // another product name onto the key; call this method once per instance.
                registryKey_32 = registryKey_32 + productName + RegistryPath;
                Logger.getInstance().writeLog("Win32: " + registryKey_32, Logger.LOG_LEVEL.INFO);
                // OpenSubKey returns null when the key is absent; if the Wow6432Node key is absent
                // too, its GetValueNames call throws, which lands in the catch and selects English.
                rk = Registry.LocalMachine.OpenSubKey(registryKey_32);
                string[] values = rk == null ? new string[0] : rk.GetValueNames();
                // An absent key, or one that holds no values, sends the lookup to the Wow6432Node
                // path used by 32-bit software on 64-bit Windows.
                if (values.Length == 0)
                {
                    registryKey_64 = registryKey_64 + productName + RegistryPath;
                    Logger.getInstance().writeLog("Win64: " + registryKey_64, Logger.LOG_LEVEL.INFO);
                    rk?.Close();
                    rk = Registry.LocalMachine.OpenSubKey(registryKey_64);
                    values = rk.GetValueNames();
                }
                for (int i = 0; i < values.Length; i++)
                {
                    // A key without a "Language" value leaves sData null, so getLocaleInfo finds
                    // no match and the culture stays unset.
                    if (values[i] == CLocalization.registryName)
                    {
                        sData = (string)rk.GetValue(values[i]);
                        break;
                    }
                }
                rk.Close();
            }
            catch (Exception ex)
            {
                Logger.getInstance().writeLog("Retrieve registry error: " + ex.ToString(), Logger.LOG_LEVEL.ERROR);
                Logger.getInstance().writeLog("Setting to default resource (English)", Logger.LOG_LEVEL.INFO);
                sData = CLocalization.LANGUAGE_DEFAULT;
            }

            Logger.getInstance().writeLog("Language: " + sData, Logger.LOG_LEVEL.INFO);

            CLocalization.structLocale thisLocale = getLocaleInfo(sData);
            m_currentLocale = thisLocale;
            // English uses an empty resource name, which gives the invariant culture, so the
            // neutral resources are used.
            setCulture(thisLocale.Resource);
        }

        private bool setCulture(string userCulture)
        {
            try
            {
                // A null name throws here; the exception is logged and the previous culture is
                // kept.
                m_Culture = new CultureInfo(userCulture);
            }
            catch (Exception e)
            {
                Logger.getInstance().writeLog("Localization exception: " + e.ToString(), Logger.LOG_LEVEL.ERROR);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Reads currently set Culture information in a Windows Forms control or application. 
        /// </summary>
        /// <returns>
        /// Reads a structure that contains the default language and country settings for the current thread.
        /// </returns>
        public CultureInfo getCulture()
        {
            return CLocalization.m_Culture;
        }

        /// <summary>
        /// Returns the font settings of user selected language. 
        /// </summary>
        /// <returns>
        /// Returns a string stating the font name.
        /// </returns>
        public string getLocaleFont()
        {
            return m_currentLocale.Font;
        }

        private CLocalization.structLocale getLocaleInfo(string language)
        {
            CLocalization.structLocale thisLocale = new CLocalization.structLocale();

            for (int i = 0; i < CLocalization.LocaleArray.Count(); i++)
            {
                // No break, so the last matching entry wins; names in LocaleArray are unique, so
                // only one can match.
                if (language == CLocalization.LocaleArray[i].Language)
                {
                    thisLocale = CLocalization.LocaleArray[i];
                }
            }

            return thisLocale;
        }
    };
}
