using System;
using System.Collections.Generic;
using Finisar.SQLite;
using System.Data;
using eaft.decrypter.utils;
using SHIELD.Helpers;

namespace PELRARA
{
    partial class DB_Helper
    {
        /// <summary>
        /// Checks whether an imported package, matched by name and path, can be opened today. Its
        /// start and expiry dates are stored encrypted and bound to this machine's MAC address. The
        /// result is OK, an ERROR with a caption and message for the user, or resultCode 0 when the
        /// row has no usable dates.
        /// </summary>
        public Result isPackageValidToOpenNew(string name, string pkgPath)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                string startDate = null, endDate = null;
                // Single quotes are doubled to keep the literal intact. A null name or pkgPath
                // throws NullReferenceException, and that is not caught here.
                string whereCondition = Package.COLUMN_NAMES.NAME + " = '" + name.Replace("'", "''") + "' AND " + Package.COLUMN_NAMES.PATH + " = '" + pkgPath.Replace("'", "''") + "'";

                string sqlQuery = "SELECT " + Package.COLUMN_NAMES.START_DATE + ", " + Package.COLUMN_NAMES.EXPIRY_DATE + " FROM " + IMPORTED_PACKAGES_TABLE_NAME + " where " + whereCondition;
                command = Conn.CreateCommand();
                command.CommandText = sqlQuery;
                // A timeout of 0 means the command waits without limit.
                command.CommandTimeout = 0;
                SQLiteDataReader reader = command.ExecuteReader();

                string sMac = Utils.GetMACAddress();
                // If several rows match, only the last row's dates are kept. With no matching row
                // both dates stay null and the method falls through to resultCode 0.
                while (reader.Read())
                {
                    // A value that is not valid Base64, or that fails to decrypt, throws here.
                    // That is outside the inner try, so only SQLException is caught around it.
                    startDate = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(reader[Package.COLUMN_NAMES.START_DATE] + ""), sMac);
                    endDate = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(reader[Package.COLUMN_NAMES.EXPIRY_DATE] + ""), sMac);
                }
                reader.Close();

                // When the start and expiry dates are the same non-blank value, the package has no
                // date window, so it opens without a date check. This test must stay ahead of the
                // range checks below: with equal dates the half-open window would be empty, and
                // every open would be refused.
                if (startDate != null && endDate != null && !startDate.Trim().Equals("") && !endDate.Trim().Equals("") && startDate.Trim().Equals(endDate.Trim()))
                    return new Result { resultCode = (int)Result.RESULT_CODE.OK };

                try
                {
                    long crntMilli = Utils.Millis;
                    if (startDate != null && !startDate.Trim().Equals("") && endDate != null && !endDate.Trim().Equals(""))
                    {
                        // The window includes the start day and excludes the expiry day, and both
                        // are compared as UTC calendar dates. Example: with an expiry of 10 March
                        // local time, the package opens up to and including 9 March and is refused
                        // from 10 March.
                        if ((TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(startDate), TimeZoneInfo.Local).Date <= DateTime.UtcNow.Date) && (DateTime.UtcNow.Date < TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(endDate), TimeZoneInfo.Local).Date))
                            return new Result { resultCode = (int)Result.RESULT_CODE.OK };
                        else
                            return new Result { resultCode = (int)Result.RESULT_CODE.ERROR, Caption = "Package not accessible!", Message = "This package is accessible from " + Utils.getDateTimeFromMills(startDate).Date.ToString("dd-MMM-yyyy") + " to " + Utils.getDateTimeFromMills(endDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key or contact support team." };
                    }
                    else if (startDate != null && !startDate.Trim().Equals(""))
                    {
                        // Only a start date is set, so the package stays open from that day onward
                        // with no end.
                        if (TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(startDate), TimeZoneInfo.Local).Date <= DateTime.UtcNow.Date)
                            return new Result { resultCode = (int)Result.RESULT_CODE.OK };
                        else
                            return new Result { resultCode = (int)Result.RESULT_CODE.ERROR, Caption = "Package not accessible!", Message = "This package is accessible from " + Utils.getDateTimeFromMills(startDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key or contact support team." };
                    }
                    else if (endDate != null && !endDate.Trim().Equals(""))
                    {
                        // Only an expiry date is set. On the expiry day itself the package is
                        // already refused, and the result carries SpecialTag "Expired".
                        if (DateTime.UtcNow.Date < TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(endDate), TimeZoneInfo.Local).Date)
                            return new Result { resultCode = (int)Result.RESULT_CODE.OK };
                        else
                            return new Result { resultCode = (int)Result.RESULT_CODE.ERROR, SpecialTag = "Expired", Caption = "Package not accessible!", Message = "This package is expired on " + Utils.getDateTimeFromMills(endDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key or contact support team." };
                    }
                }
                catch (Exception exp)
                {
                    // Any failure to parse the decrypted date strings as milliseconds ends up
                    // here, and the user is shown the invalid-configuration message.
                    return new Result { resultCode = (int)Result.RESULT_CODE.ERROR, Caption = "Invalid configuration!", Message = "Seems configuration file is invalid. Please contact support team." };
                }
            }
            catch (SQLException e)
            {
                return new Result { resultCode = (int)Result.RESULT_CODE.ERROR, Caption = "Invalid configuration!", Message = "Seems configuration file is invalid. Please contact support team." };
            }
            finally
            {
                Conn.Close();
                Conn = null;
                command = null;
            }

            // Reached only when both dates are null or blank, or the end date alone is null or
            // blank while the start date is also unusable. The caller gets resultCode 0 with no
            // caption.
            return new Result { resultCode = 0 };

        }

        /// <summary>
        /// Returns the IDs of packages that have question-bank rows and whose license flag is
        /// "false". Each package is checked by name only, through isPackageEnabled.
        /// </summary>
        public List<string> GetLicenseDisabledPackageList()
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            List<string> disabledPackageList = new List<string>();
            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                command = Conn.CreateCommand();
                command.CommandText = "select distinct IPT.Name, IPT.ID from QUESTION_BANK_TABLE QBT inner JOIN IMPORTED_PACKAGES_TABLE IPT on IPT.ID=QBT.PackageID";
                command.CommandTimeout = 0;
                SQLiteDataReader reader = command.ExecuteReader();

                string name = "";
                string pkgID = "";
                while (reader.Read())
                {
                    name = Convert.ToString(reader["Name"]);
                    // A null or empty ID is reported as "-1", so callers can get "-1" entries in
                    // the list.
                    pkgID = Convert.ToString(String.IsNullOrEmpty(Convert.ToString(reader["ID"])) ? -1 : reader["ID"]);
                    // Each call opens its own connection while this reader is still open on
                    // another one.
                    if (!isPackageEnabled(name, ""))
                        disabledPackageList.Add(pkgID);
                }
                reader.Close();
            }
            catch (SQLException e)
            {
                //Do nothing
            }
            finally
            {
                Conn.Close();
                Conn = null;
                command = null;
            }
            return disabledPackageList;
        }

        /// <summary>
        /// Looks up a package's license flag through its media: media file name, then token, then
        /// token row. The pkgPath argument takes no part in the lookup.
        /// </summary>
        public bool isPackageEnabled(string name, string pkgPath)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            string token = "";
            string tokenIsEnable = "";

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                // This matches file names that begin with a backslash, the package name and
                // another backslash. Only quotes are doubled, so a name containing % or _ still
                // acts as a LIKE wildcard.
                string sqlQuery = "SELECT DISTINCT " + MediaRecord.TOKEN + " FROM " + MEDIA_TABLE_NAME + " WHERE " + MediaRecord.FILENAME + " LIKE '\\" + name.Replace("'", "''") + "\\%'";
                command = Conn.CreateCommand();
                command.CommandText = sqlQuery;
                command.CommandTimeout = 0;
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    token = Convert.ToString(reader[MediaRecord.TOKEN]).Trim();
                    // Only the first distinct token is used. If a package's media carry several
                    // tokens, the rest are ignored.
                    break;
                }
                reader.Close();

                // Token rows without an activation code are skipped, so a package whose token was
                // never activated is left enabled by the default below.
                sqlQuery = "SELECT " + Token.COLUMN_NAMES.IsLicenseEnabled + " FROM " + TOKENS_TABLE_NAME + " WHERE " + Token.COLUMN_NAMES.TOKEN + "='" + token.Replace("'", "''") + "' AND " + Token.COLUMN_NAMES.ActivationCode + " IS NOT NULL";
                command.CommandText = sqlQuery;
                command.CommandTimeout = 0;
                reader = command.ExecuteReader();

                while (reader.Read())
                {
                    tokenIsEnable = Convert.ToString(reader[Token.COLUMN_NAMES.IsLicenseEnabled]).Trim();
                    break;
                }
                reader.Close();
            }
            catch (SQLException e)
            {
                //Do nothing
            }
            finally
            {
                Conn.Close();
                Conn = null;
                command = null;
            }

            // Only a stored value of "false", in any case, disables the package. No matching
            // token, no matching token row, a blank value or a swallowed SQLException all count as
            // enabled.
            return (tokenIsEnable.Trim().ToLower() == "false" ? false : true);
        }

        public bool insertTokenDetails(string token, string secKey)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                // Null or empty arguments insert nothing and return false. The connection is still
                // opened and closed.
                if (token != null && !token.Equals("") && secKey != null && !secKey.Equals(""))
                {
                    string sMac = Utils.GetMACAddress();
                    // Token and key are stored as Base64 of their MAC-bound encryption. Lookups
                    // elsewhere encrypt the input the same way and compare the stored text, so
                    // they find a row only while the MAC address and the encryption output for the
                    // same input stay the same. Base64 contains no double quotes, so these
                    // literals need no escaping.
                    string sqlQuery = "INSERT INTO " + TOKENS_TABLE_NAME + "(" + Token.COLUMN_NAMES.TOKEN + ", " + Token.COLUMN_NAMES.SECURITY_KEY + ") VALUES (\"" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(token, sMac)) + "\", \"" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(secKey, sMac)) + "\");";
                    command = Conn.CreateCommand();
                    command.CommandText = sqlQuery;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                    return true;
                }
                return false;
            }
            catch (SQLException e)
            {
                return false;
            }
            finally
            {
                Conn.Close();
                Conn = null;
                command = null;
            }
        }

        /// <summary>
        /// Unlike the two-argument overload, this one also requires a non-empty activation code and
        /// records the course and student.
        /// </summary>
        public bool insertTokenDetails(string token, string secKey, string activationCode, string courseName = "", string studentId = "")
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                if (token != null && !token.Equals("") && secKey != null && !secKey.Equals("") && activationCode != null && !activationCode.Equals(""))
                {
                    string sMac = Utils.GetMACAddress();
                    // Course name and student ID are stored as plain text with double quotes
                    // doubled. The default arguments are empty strings, which getActivationCode
                    // must then match exactly.
                    string sqlQuery = "INSERT INTO " + TOKENS_TABLE_NAME + "(" + Token.COLUMN_NAMES.TOKEN + ", " + Token.COLUMN_NAMES.SECURITY_KEY + ", " + Token.COLUMN_NAMES.ActivationCode + ", " + Token.COLUMN_NAMES.CourseName + ", " + Token.COLUMN_NAMES.StudentId + ") VALUES (\"" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(token, sMac)) + "\", \"" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(secKey, sMac)) + "\", \"" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(activationCode, sMac)) + "\", \"" + (courseName + "").Replace("\"", "\"\"") + "\", \"" + (studentId + "").Replace("\"", "\"\"") + "\");";
                    command = Conn.CreateCommand();
                    command.CommandText = sqlQuery;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                    return true;
                }
                return false;
            }
            catch (SQLException e)
            {
                return false;
            }
            finally
            {
                Conn.Close();
                Conn = null;
                command = null;
            }
        }

        public bool updateActivationKeyForLicenseRenewal(string token, string securityKey, string old_activationCode, string new_activationCode)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                // old_activationCode is not checked for null here, and neither is securityKey.
                if (token != null && !token.Equals("") && new_activationCode != null && !new_activationCode.Equals(""))
                {
                    string sMac = Utils.GetMACAddress();
                    // The row changes only when both the token and the old activation code match.
                    // It returns true even when no row matched, for example when
                    // old_activationCode is wrong.
                    string sqlQuery = "UPDATE " + TOKENS_TABLE_NAME + " SET " + Token.COLUMN_NAMES.ActivationCode + "=\"" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(new_activationCode, sMac)) + "\" WHERE " + Token.COLUMN_NAMES.TOKEN + "=\"" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(token, sMac)) + "\" AND " + Token.COLUMN_NAMES.ActivationCode + "=\"" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(old_activationCode, sMac)) + "\"";
                    command = Conn.CreateCommand();
                    command.CommandText = sqlQuery;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                    return true;
                }
                return false;
            }
            catch (SQLException e)
            {
                return false;
            }
            finally
            {
                Conn.Close();
                Conn = null;
                command = null;
            }
        }
        /// <summary>
        /// Unlike the other methods, this one has no finally block, and it catches every exception
        /// type.
        /// </summary>
        public bool UpdateCompletedDuration(MediaRecord media)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                string sMac = Utils.GetMACAddress();
                // Progress rows are matched by course, type and file path. The key column is
                // rewritten with a fresh MAC-bound encryption on every update.
                string sqlQuery = "UPDATE " + MEDIA_TABLE_NAME + " set " + MediaRecord.COMPLETED_DURATION + " = \"" + media.completedDuration + "\" , " + MediaRecord.KEY + " = \"" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(media.key, sMac)) + "\" where " + MediaRecord.CourseName + " = \"" + (media.courseName + "").Replace("\"", "\"\"") + "\" AND " + MediaRecord.TYPE + " = \"" + media.type + "\" AND " + MediaRecord.FILENAME + " = \"" + (media.filePath + "").Replace("\"", "\"\"") + "\";";
                command = Conn.CreateCommand();
                command.CommandText = sqlQuery;
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns true whenever the statement runs, including when nothing was deleted.
        /// </summary>
        public bool DeleteDuplicateMediaIfCompleteDurationIsZero(MediaRecord media)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                // Only rows whose completed duration is the text "0" are deleted, so copies that
                // hold playback progress are kept. Topic ID and type are inserted unescaped.
                string sqlQuery = "Delete from " + MEDIA_TABLE_NAME + " where " + MediaRecord.CourseName + " = \"" + (media.courseName + "").Replace("\"", "\"\"") + "\" AND " + MediaRecord.TopicId + " = \"" + media.topicId + "\" AND " + MediaRecord.TYPE + " = \"" + media.type + "\" AND " + MediaRecord.FILENAME + " = \"" + (media.filePath + "").Replace("\"", "\"\"") + "\" AND " + MediaRecord.COMPLETED_DURATION + " = \"" + 0 + "\";";
                command = Conn.CreateCommand();
                command.CommandText = sqlQuery;
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public bool IsTokenExists(string token, string activationCode)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            int recordCount = 0;
            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                string sMac = Utils.GetMACAddress();
                token = Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(token, sMac));
                // An empty or null activation code is left unencrypted and compared as ''. A null
                // becomes '' through Convert.ToString, so only rows whose stored code is an empty
                // string match, never NULL ones.
                if (Convert.ToString(activationCode) != "")
                    activationCode = Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(activationCode, sMac));

                string sqlQuery = "SELECT COUNT(*) rowcount FROM " + TOKENS_TABLE_NAME + " WHERE " + Token.COLUMN_NAMES.TOKEN + "= '" + token + "' AND " + Token.COLUMN_NAMES.ActivationCode + "= '" + Convert.ToString(activationCode) + "'";
                command = Conn.CreateCommand();
                command.CommandText = sqlQuery;
                command.CommandTimeout = 0;
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // COUNT(*) always yields exactly one row, so the loop body runs once and
                    // returns from there.
                    recordCount = Convert.ToInt32(reader["rowcount"]);
                    reader.Close();
                    return recordCount > 0;
                }
            }
            catch (SQLException e)
            {
                //Do nothing
            }
            finally
            {
                Conn.Close();
                Conn = null;
                command = null;
            }

            return recordCount > 0;
        }

        public List<string> getActivationCodes()
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            List<string> activationCodeList = new List<string>();

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                string sMac = Utils.GetMACAddress();
                string activationCodeStr = "";
                string activationCode = "";

                command = Conn.CreateCommand();
                // Reads every token row on the machine, whatever the token or package.
                command.CommandText = "SELECT " + Token.COLUMN_NAMES.ActivationCode + " FROM " + TOKENS_TABLE_NAME;
                command.CommandTimeout = 0;
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    activationCodeStr = Convert.ToString(reader[Token.COLUMN_NAMES.ActivationCode]);
                    // Convert.ToString turns DBNull into "", so NULL codes are skipped along with
                    // blank ones. Codes stored on another machine will not decrypt with this MAC.
                    if (activationCodeStr.Trim() != "")
                    {
                        activationCode = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(activationCodeStr), sMac);
                        activationCodeList.Add(activationCode);
                    }
                }
                reader.Close();
            }
            catch (SQLException e)
            {
                //Do nothing
            }
            finally
            {
                Conn.Close();
                Conn = null;
                command = null;
            }

            return activationCodeList;
        }

        public void UpdateLicenseStatus(List<StudentLicenseEnabledResponse> objResponse)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();
                string activationCode = "";

                string sqlQuery = "";
                string sMac = Utils.GetMACAddress();

                command = Conn.CreateCommand();
                // All status updates run in one transaction, so a failure on any item rolls back
                // the whole batch and no row is left half-applied.
                command.Transaction = Conn.BeginTransaction();

                foreach (StudentLicenseEnabledResponse licenseData in objResponse)
                {
                    activationCode = Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(licenseData.ActivationCode, sMac));
                    // bool.ToString writes "True" or "False". isPackageEnabled lowercases the
                    // value before comparing, so "False" disables the package. Any status other
                    // than Accepted stores "False".
                    sqlQuery = "UPDATE " + TOKENS_TABLE_NAME + " SET " + Token.COLUMN_NAMES.IsLicenseEnabled + " = '" + (licenseData.Status == (int)StudentLicenseacceptResult.Accepted ? true : false).ToString() + "', " + Token.COLUMN_NAMES.PkgDeviceConnectedToServerOn + " = '" + licenseData.PkgDeviceConnectedToServerOn.ToString().Trim() + "'";
                    // Rows are matched by the encrypted activation code. A response whose code has
                    // no row on this machine changes nothing.
                    sqlQuery = sqlQuery + " WHERE " + Token.COLUMN_NAMES.ActivationCode + " = '" + activationCode + "'";
                    command.CommandText = sqlQuery;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }

                command.Transaction.Commit();
            }
            catch (Exception Exy)
            {
                // If the connection fails to open, command is still null here and this line
                // throws.
                command.Transaction.Rollback();
            }
            finally
            {
                Conn.Close();
                Conn = null;
                command = null;
            }
        }

        public bool isSecurityKeyExists(string token)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            if (token != null && !token.Equals(""))
            {
                try
                {
                    Conn = new SQLiteConnection(ConnectionString2);
                    Conn.Open();

                    // canCheckToken opens and closes a second connection while this one is open.
                    if (canCheckToken())
                    {                        
                        string whereCondition = Token.COLUMN_NAMES.TOKEN + "= '" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(token, Utils.GetMACAddress())) + "'";

                        // COUNT on the key column counts only rows where the key is not NULL.
                        string sqlQuery = "SELECT COUNT(" + Token.COLUMN_NAMES.SECURITY_KEY + ") AS rowcount FROM " + TOKENS_TABLE_NAME + " where " + whereCondition;
                        command = Conn.CreateCommand();
                        command.CommandText = sqlQuery;
                        command.CommandTimeout = 0;
                        SQLiteDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            int recordCnt = Convert.ToInt32(reader["rowcount"]);
                            reader.Close();
                            return recordCnt > 0;
                        }
                    }
                }
                catch (SQLException e)
                {
                    //Do nothing
                }
                finally
                {
                    Conn.Close();
                    Conn = null;
                    command = null;
                }
            }

            return false;
        }

        /// <summary>
        /// Like the one-argument form, but the row must also carry the given activation code.
        /// </summary>
        public bool isSecurityKeyExists(string token, string activationCode)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            if (token != null && !token.Equals("") && activationCode != null && !activationCode.Equals(""))
            {
                try
                {
                    Conn = new SQLiteConnection(ConnectionString2);
                    Conn.Open();

                    if (canCheckToken())
                    {
                        string whereCondition = Token.COLUMN_NAMES.TOKEN + "= '" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(token, Utils.GetMACAddress())) + "' and " + Token.COLUMN_NAMES.ActivationCode + "= '" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(activationCode, Utils.GetMACAddress())) + "'";
                        
                        string sqlQuery = "SELECT COUNT(" + Token.COLUMN_NAMES.SECURITY_KEY + ") AS rowcount FROM " + TOKENS_TABLE_NAME + " where " + whereCondition;
                        command = Conn.CreateCommand();
                        command.CommandText = sqlQuery;
                        command.CommandTimeout = 0;
                        SQLiteDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            int recordCnt = Convert.ToInt32(reader["rowcount"]);
                            reader.Close();
                            return recordCnt > 0;
                        }
                    }
                }
                catch (SQLException e)
                {
                    //Do nothing
                }
                finally
                {
                    Conn.Close();
                    Conn = null;
                    command = null;
                }
            }

            return false;
        }

        /// <summary>
        /// Reports whether the tokens table has any rows. Every error, not only SQLException,
        /// reports false, so the token lookups then return their "not found" values.
        /// </summary>
        private bool canCheckToken()
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                string sqlQuery = "SELECT COUNT(*) AS rowcount FROM " + TOKENS_TABLE_NAME;
                command = Conn.CreateCommand();
                command.CommandText = sqlQuery;
                command.CommandTimeout = 0;
                SQLiteDataReader reader = command.ExecuteReader();

                int recordCnt = 0;
                while (reader.Read())
                {
                    recordCnt = Convert.ToInt32(reader["rowcount"]);
                }
                reader.Close();

                return recordCnt > 0;
            }
            catch (Exception e)
            {
                //Do nothing
            }
            finally
            {
                Conn.Close();
                Conn = null;
                command = null;
            }

            return false;
        }

        public bool isTokenValid(string token)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            if (token != null && !token.Equals(""))
            {
                try
                {
                    Conn = new SQLiteConnection(ConnectionString2);
                    Conn.Open();

                    if (canCheckToken())
                    {
                        string whereCondition = Token.COLUMN_NAMES.TOKEN + " = '" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(token, Utils.GetMACAddress())) + "'";
                        
                        string sqlQuery = "SELECT COUNT(*) AS rowcount FROM " + TOKENS_TABLE_NAME + " where " + whereCondition;
                        command = Conn.CreateCommand();
                        command.CommandText = sqlQuery;
                        command.CommandTimeout = 0;

                        SQLiteDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            int recordCnt = Convert.ToInt32(reader["rowcount"]);
                            reader.Close();
                            // VERIFIED_TOKEN is set whenever the count query returns, whether or
                            // not a row matched.
                            Adapter.VERIFIED_TOKEN = token;
                            return recordCnt > 0;                            
                        }
                    }
                }
                catch (SQLException e)
                {
                    //Do nothing
                }
                finally
                {
                    Conn.Close();
                    Conn = null;
                    command = null;
                }
            }
            // Cleared when the token is empty, when the table is empty, or when an SQLException
            // occurs.
            Adapter.VERIFIED_TOKEN = null;
            return false;
        }

        public bool isTokenValid(string token, string activationCode)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            if (token != null && !token.Equals("") && activationCode != null && !activationCode.Equals(""))
            {
                try
                {
                    Conn = new SQLiteConnection(ConnectionString2);
                    Conn.Open();

                    if (canCheckToken())
                    {
                        string whereCondition = Token.COLUMN_NAMES.TOKEN + " = '" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(token, Utils.GetMACAddress())) + "' and " + Token.COLUMN_NAMES.ActivationCode + " = '" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(activationCode, Utils.GetMACAddress())) + "'";
                        
                        string sqlQuery = "SELECT COUNT(*) AS rowcount FROM " + TOKENS_TABLE_NAME + " where " + whereCondition;
                        command = Conn.CreateCommand();
                        command.CommandText = sqlQuery;
                        command.CommandTimeout = 0;
                        SQLiteDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            int recordCnt = Convert.ToInt32(reader["rowcount"]);
                            reader.Close();
                            Adapter.VERIFIED_TOKEN = token;
                            return recordCnt > 0;
                        }
                    }
                }
                catch (SQLException e)
                {
                    //Do nothing
                }
                finally
                {
                    Conn.Close();
                    Conn = null;
                    command = null;
                }
            }
            Adapter.VERIFIED_TOKEN = null;
            // The activation code is cleared here, but the success path above leaves it unchanged.
            Adapter.VERIFIED_ACTIVATION_CODE = null;
            return false;
        }

        /// <summary>
        /// Returns the decrypted activation code for this token, course and student, or null when
        /// there is none. An empty course or student matches only rows storing an empty string,
        /// never NULL.
        /// </summary>
        public String getActivationCode(String token, string courseName = "", string studentId = "")
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            string retactivationCode = null;

            if (token != null && !token.Equals(""))
            {
                try
                {
                    Conn = new SQLiteConnection(ConnectionString2);
                    Conn.Open();

                    if (canCheckToken())
                    {
                        string sMac = Utils.GetMACAddress();
                        string whereCondition = Token.COLUMN_NAMES.TOKEN + "= '" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(token, sMac)) + "' AND " + Token.COLUMN_NAMES.CourseName + "= '" + (courseName + "").Replace("'", "''") + "' AND " + Token.COLUMN_NAMES.StudentId + "= '" + (studentId + "").Replace("'", "''") + "'";
                        
                        string sqlQuery = "SELECT " + Token.COLUMN_NAMES.ActivationCode + " FROM " + TOKENS_TABLE_NAME + " where " + whereCondition;
                        command = Conn.CreateCommand();
                        command.CommandText = sqlQuery;
                        command.CommandTimeout = 0;
                        SQLiteDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            string activationCode = (reader[Token.COLUMN_NAMES.ActivationCode] + "");
                            // Only the first matching row is used. A NULL code becomes "" and
                            // decrypts from an empty byte array.
                            return (eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(activationCode), sMac));
                        }
                    }
                }
                catch (SQLException e)
                {
                    //Do nothing
                }
                finally
                {
                    Conn.Close();
                    Conn = null;
                    command = null;
                }
            }
            return retactivationCode;
        }

        /// <summary>
        /// A null token throws inside the encryption call, outside the SQLException handler.
        /// </summary>
        public List<string> getActivationCodes(String token)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            List<string> activationCodeList = new List<string>();

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                string sMac = Utils.GetMACAddress();
                string activationCodeStr = "";
                string activationCode = "";
                // Only codes whose token row is not yet tied to a package are returned.
                string whereCondition = Token.COLUMN_NAMES.TOKEN + "= '" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(token, sMac)) + "' AND " + Token.COLUMN_NAMES.PackageID + " IS NULL";

                string sqlQuery = "SELECT " + Token.COLUMN_NAMES.ActivationCode + " FROM " + TOKENS_TABLE_NAME + " where " + whereCondition;
                command = Conn.CreateCommand();
                command.CommandText = sqlQuery;
                command.CommandTimeout = 0;
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    activationCodeStr = Convert.ToString(reader[Token.COLUMN_NAMES.ActivationCode]);
                    if (!String.IsNullOrWhiteSpace(activationCodeStr))
                    {
                        activationCode = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(activationCodeStr), sMac);
                        activationCodeList.Add(activationCode);
                    }

                }
                reader.Close();
            }
            catch (SQLException e)
            {
                //Do nothing
            }
            finally
            {
                Conn.Close();
                Conn = null;
                command = null;
            }

            return activationCodeList;
        }

        public String getSecurityKey(String token, string studentID = null, int courseID = 0)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            if (token != null && !token.Equals(""))
            {
                try
                {
                    // The connection is opened only after the table proves non-empty, so Conn can
                    // still be null in finally.
                    if (canCheckToken())
                    {
                        Conn = new SQLiteConnection(ConnectionString2);
                        Conn.Open();

                        string sMac = Utils.GetMACAddress();
                        string whereCondition = Token.COLUMN_NAMES.TOKEN + "= '" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(token, sMac)) + "'";
                        // A null studentID drops both filters and returns the first row for the
                        // token. courseID is applied only when it is non-zero, and it is compared
                        // unquoted against the course name column.
                        if (studentID != null)
                        {
                            whereCondition += " AND " + Token.COLUMN_NAMES.StudentId + "= '" + studentID.Replace("'", "''") + "'";
                            if (courseID != 0)
                            {
                                whereCondition += " AND " + Token.COLUMN_NAMES.CourseName + "=" + courseID;
                            }
                        }

                        string sqlQuery = "SELECT " + Token.COLUMN_NAMES.SECURITY_KEY + " FROM " + TOKENS_TABLE_NAME + " where " + whereCondition;
                        command = Conn.CreateCommand();
                        command.CommandText = sqlQuery;
                        command.CommandTimeout = 0;
                        SQLiteDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            string securityKey = (reader[Token.COLUMN_NAMES.SECURITY_KEY] + "");
                            return (eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(securityKey), sMac));
                        }
                    }
                }
                catch (SQLException e)
                {
                    //Do nothing
                }
                finally
                {
                    // The null check is needed here because Conn is left unopened when
                    // canCheckToken returns false.
                    if (Conn != null && Conn.State != ConnectionState.Closed)
                        Conn.Close();
                    Conn = null;
                    command = null;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the key by activation code alone and returns the first match, or null.
        /// </summary>
        public String getSecurityKeyByLicese(String sActivationCode)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            if (sActivationCode != null && !sActivationCode.Equals(""))
            {
                try
                {
                    Conn = new SQLiteConnection(ConnectionString2);
                    Conn.Open();
                    string sMac = Utils.GetMACAddress();
                    // Only rows stored with this MAC's encryption of the code can match.
                    string whereCondition = Token.COLUMN_NAMES.ActivationCode + "= '" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(sActivationCode, sMac)) + "'";

                    string sqlQuery = "SELECT " + Token.COLUMN_NAMES.SECURITY_KEY + " FROM " + TOKENS_TABLE_NAME + " where " + whereCondition;
                    command = Conn.CreateCommand();
                    command.CommandText = sqlQuery;
                    command.CommandTimeout = 0;
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        string securityKey = (reader[Token.COLUMN_NAMES.SECURITY_KEY] + "");
                        return (eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(securityKey), sMac));
                    }
                }
                catch (SQLException e)
                {
                    //Do nothing
                }
                finally
                {
                    Conn.Close();
                    Conn = null;
                    command = null;
                }
            }

            return null;
        }
    }
}
