/*
 * Reads single appSettings values from a named configuration file and can hold a FileStream open
 * on a database file. Both methods report failure through their return values, false or an empty
 * string, rather than by throwing.
 */
using System;
using System.Configuration;
using System.IO;

namespace SHIELD.Helpers
{
    public class AppSettings
    {
        /// <summary>
        /// Holding the stream keeps the file handle open while the reference lives. A failed LockDb
        /// resets it to null.
        /// </summary>
        private static FileStream PropLockDb
        {
            get;
            set;
        }

        //Where the database resides we need to lock it.
        public static bool LockDb(string dbPath)
        {
            try
            {
                // FileShare.ReadWrite still lets other handles read and write the file while this
                // one is open. FileMode.Open fails if the file does not exist.
                PropLockDb = new FileStream(dbPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                return true;
            }
            catch (Exception)
            {
                PropLockDb = null;
                return false;
            }
        }

        public static string GetValueForKey(string FileName, string Key)
        {
            string value = "";
            try
            {
                ExeConfigurationFileMap cfg = new ExeConfigurationFileMap();

                // A name that is not an existing path is resolved against the application base
                // directory, so "app.config" becomes that directory plus "app.config".
                if (!File.Exists(FileName))
                {
                    cfg.ExeConfigFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
                }
                else
                    cfg.ExeConfigFilename = FileName;

                Configuration cfgfile = ConfigurationManager.OpenMappedExeConfiguration(cfg, ConfigurationUserLevel.None);
                AppSettingsSection settingsSec = (AppSettingsSection)cfgfile.GetSection("appSettings");
                // A missing key gives a null element, so reading Value throws and the catch
                // returns "". A missing file or section also ends in "".
                KeyValueConfigurationElement appkey = settingsSec.Settings[Key];
                value = appkey.Value;
            }
            catch (Exception)
            {
                value = "";
            }
            return value;
        }
    }
}
