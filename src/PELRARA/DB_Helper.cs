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
        /// Decides whether the imported package with this name and path may be opened today, using
        /// its encrypted START_DATE and EXPIRY_DATE, which decrypt to millisecond strings that
        /// Utils.getDateTimeFromMills reads. It returns OK when both dates are equal and non-blank,
        /// or when today's UTC date lies in the window they set. It returns an ERROR Result with a
        /// caption and message when today falls outside that window or a date can't be converted.
        /// It returns a Result with resultCode 0 when no row matches or both dates are blank.
        /// </summary>
        public Result isPackageValidToOpenNew(string name, string pkgPath)
        {
            // Declared outside the try so that finally can close the connection on every return
            // path.
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                // Each call opens its own connection on the database file; nothing stays open
                // between calls.
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                string startDate = null, endDate = null;
                // Doubling each single quote keeps a name or path that contains one inside its SQL
                // string literal: a name Maths'1 is written as 'Maths''1'.
                string whereCondition = Package.COLUMN_NAMES.NAME + " = '" + name.Replace("'", "''") + "' AND " + Package.COLUMN_NAMES.PATH + " = '" + pkgPath.Replace("'", "''") + "'";

                string sqlQuery = "SELECT " + Package.COLUMN_NAMES.START_DATE + ", " + Package.COLUMN_NAMES.EXPIRY_DATE + " FROM " + IMPORTED_PACKAGES_TABLE_NAME + " where " + whereCondition;
                command = Conn.CreateCommand();
                command.CommandText = sqlQuery;
                command.CommandTimeout = 0;
                SQLiteDataReader reader = command.ExecuteReader();

                // Read once and reused for both decryptions in the loop.
                string sMac = Utils.GetMACAddress();
                // If several rows match, each one overwrites the two dates, so the last row read
                // decides. With no row, both dates stay null and the method ends with resultCode
                // 0.
                while (reader.Read())
                {
                    // Concatenating with "" turns the column value into a string, and a NULL
                    // column gives "". The Base64 text is then decoded into the bytes that
                    // commonDecryptionWithMac takes. A FormatException from bad Base64 here is
                    // caught by neither handler, so it leaves the method.
                    startDate = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(reader[Package.COLUMN_NAMES.START_DATE] + ""), sMac);
                    endDate = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(reader[Package.COLUMN_NAMES.EXPIRY_DATE] + ""), sMac);
                }
                reader.Close();

                // Equal non-blank start and end dates mean there is no window at all: the package
                // opens whatever today is, and neither value is converted. Example: if both
                // decrypt to "12345", the result is OK.
                if (startDate != null && endDate != null && !startDate.Trim().Equals("") && !endDate.Trim().Equals("") && startDate.Trim().Equals(endDate.Trim()))
                    return new Result { resultCode = (int)Result.RESULT_CODE.OK };

                // Failures of the date conversions below, such as text that getDateTimeFromMills
                // can't read, land in this catch and are reported as an invalid configuration.
                try
                {
                    long crntMilli = Utils.Millis;
                    if (startDate != null && !startDate.Trim().Equals("") && endDate != null && !endDate.Trim().Equals(""))
                    {
                        // Both limits are converted from local time to UTC and cut to the date,
                        // then compared with today's UTC date. The start day is included and the
                        // end day is not. Example: a start on day 1 and an end on day 10 of a
                        // month open the package from day 1 through day 9 and refuse it from day
                        // 10.
                        if ((TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(startDate), TimeZoneInfo.Local).Date <= DateTime.UtcNow.Date) && (DateTime.UtcNow.Date < TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(endDate), TimeZoneInfo.Local).Date))
                            return new Result { resultCode = (int)Result.RESULT_CODE.OK };
                        else
                            return new Result { resultCode = (int)Result.RESULT_CODE.ERROR, Caption = "Package not accessible!", Message = "This package is accessible from " + Utils.getDateTimeFromMills(startDate).Date.ToString("dd-MMM-yyyy") + " to " + Utils.getDateTimeFromMills(endDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key or contact support team." };
                    }
                    else if (startDate != null && !startDate.Trim().Equals(""))
                    {
                        // Only a start date is set: the package opens from that UTC date onward,
                        // with no end.
                        if (TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(startDate), TimeZoneInfo.Local).Date <= DateTime.UtcNow.Date)
                            return new Result { resultCode = (int)Result.RESULT_CODE.OK };
                        else
                            return new Result { resultCode = (int)Result.RESULT_CODE.ERROR, Caption = "Package not accessible!", Message = "This package is accessible from " + Utils.getDateTimeFromMills(startDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key or contact support team." };
                    }
                    else if (endDate != null && !endDate.Trim().Equals(""))
                    {
                        // Only an expiry date is set: the package opens until the day before it.
                        // The refusal carries SpecialTag "Expired", which the other refusals lack,
                        // so callers can tell an expired package from one that is not yet open.
                        if (DateTime.UtcNow.Date < TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(endDate), TimeZoneInfo.Local).Date)
                            return new Result { resultCode = (int)Result.RESULT_CODE.OK };
                        else
                            return new Result { resultCode = (int)Result.RESULT_CODE.ERROR, SpecialTag = "Expired", Caption = "Package not accessible!", Message = "This package is expired on " + Utils.getDateTimeFromMills(endDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key or contact support team." };
                    }
                }
                catch (Exception exp)
                {
                    // The exception is not logged; the caller sees the same Result as for a
                    // database error.
                    return new Result { resultCode = (int)Result.RESULT_CODE.ERROR, Caption = "Invalid configuration!", Message = "Seems configuration file is invalid. Please contact support team." };
                }
            }
            catch (SQLException e)
            {
                // Only SQLException is turned into a Result here. Any other exception type raised
                // outside the inner try leaves the method after finally has run.
                return new Result { resultCode = (int)Result.RESULT_CODE.ERROR, Caption = "Invalid configuration!", Message = "Seems configuration file is invalid. Please contact support team." };
            }
            finally
            {
                // Runs after every return above, including the early OK returns, so the connection
                // is closed before the Result reaches the caller.
                Conn.Close();
                Conn = null;
                command = null;
            }

            // Reached when no row matched, or when both dates were null or blank, so none of the
            // branches above returned.
            return new Result { resultCode = 0 };

        }

        /// <summary>
        /// Lists, as strings, the IDs of imported packages that have at least one question-bank row
        /// and whose licence isPackageEnabled reports as disabled. The inner join leaves out
        /// packages without question-bank rows, and DISTINCT gives each name and ID pair once. When
        /// an SQLException occurs, the list built so far is returned, possibly empty.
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
                    // A NULL or empty ID is listed as "-1"; any other ID is listed in its string
                    // form.
                    pkgID = Convert.ToString(String.IsNullOrEmpty(Convert.ToString(reader["ID"])) ? -1 : reader["ID"]);
                    // isPackageEnabled looks up by name alone and opens a second connection while
                    // this reader is still open. The empty path is passed only to fill its second
                    // argument.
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
        /// Tells whether the licence of the package with this name is enabled. It takes the first
        /// token found on media stored under \name\, then reads IsLicenseEnabled from the tokens
        /// row that has that token and a non-NULL activation code. Only the text "false", in any
        /// case and with any surrounding spaces, gives false. A package with no media, a token with
        /// no such row, an empty value or an SQLException all give true. The pkgPath argument plays
        /// no part in the lookup.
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

                // The pattern '\name\%' matches the media whose FILENAME starts with a backslash,
                // the package name and another backslash. The token is read as stored, still
                // encrypted, and is compared below with the tokens table, which holds the same
                // encrypted form.
                string sqlQuery = "SELECT DISTINCT " + MediaRecord.TOKEN + " FROM " + MEDIA_TABLE_NAME + " WHERE " + MediaRecord.FILENAME + " LIKE '\\" + name.Replace("'", "''") + "\\%'";
                command = Conn.CreateCommand();
                command.CommandText = sqlQuery;
                command.CommandTimeout = 0;
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    // Only the first row is used, because the break leaves the loop after it. With
                    // several distinct tokens, which one is taken depends on the order SQLite
                    // returns them.
                    token = Convert.ToString(reader[MediaRecord.TOKEN]).Trim();
                    break;
                }
                reader.Close();

                // Rows without an activation code, such as those written by the two-argument
                // insertTokenDetails, are skipped by the IS NOT NULL test. When no media was
                // found, the token is "", the query finds nothing, and tokenIsEnable stays empty.
                sqlQuery = "SELECT " + Token.COLUMN_NAMES.IsLicenseEnabled + " FROM " + TOKENS_TABLE_NAME + " WHERE " + Token.COLUMN_NAMES.TOKEN + "='" + token.Replace("'", "''") + "' AND " + Token.COLUMN_NAMES.ActivationCode + " IS NOT NULL";
                // The same command object is reused with new text; the first reader has already
                // been closed.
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

            // Example: a stored "False" or " false " gives false; "True" (the column default) or
            // "" gives true.
            return (tokenIsEnable.Trim().ToLower() == "false" ? false : true);
        }

        /// <summary>
        /// Stores an encrypted token and security key without an activation code, course or
        /// student. It returns false without writing when either argument is null or empty, and
        /// also false on an SQLException; true means the INSERT ran. The connection is opened
        /// before the arguments are checked.
        /// </summary>
        public bool insertTokenDetails(string token, string secKey)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                if (token != null && !token.Equals("") && secKey != null && !secKey.Equals(""))
                {
                    string sMac = Utils.GetMACAddress();
                    // Both values go in as Base64 text between double quotes. Base64 uses only
                    // letters, digits, '+', '/' and '=', so no quote inside needs escaping.
                    // IsLicenseEnabled takes its default 'True', and ActivationCode stays NULL.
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
        /// Stores a token row that also carries an activation code, a course name and a student ID.
        /// The token, security key and activation code are required and are encrypted; the course
        /// name and student ID are stored as plain text and default to "". Returns false when a
        /// required value is null or empty, or when the INSERT throws an SQLException.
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
                    // The course name and student ID are wrapped in double quotes with each double
                    // quote doubled, and a null becomes "" through the concatenation: a course
                    // name A"B is written as "A""B". getActivationCode later matches these same
                    // plain values.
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

        /// <summary>
        /// Replaces the stored activation code with the new one on the row that holds this token
        /// and the old code; all three values are compared or written in encrypted form. True means
        /// the UPDATE ran, even when no row matched. False when the token or the new code is null
        /// or empty, or when an SQLException occurs.
        /// </summary>
        public bool updateActivationKeyForLicenseRenewal(string token, string securityKey, string old_activationCode, string new_activationCode)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                if (token != null && !token.Equals("") && new_activationCode != null && !new_activationCode.Equals(""))
                {
                    string sMac = Utils.GetMACAddress();
                    // The row is found by comparing the encrypted token and the encrypted old code
                    // as text. It only matches when the stored texts equal what
                    // commonEncryptionWithMac gives now for these inputs.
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
        /// Unlike the other methods, this one catches every exception type.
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
                // Sets the completed duration and re-encrypts the key on every media row with this
                // course name, type and file path; more than one row can match. The course name
                // and path have their double quotes doubled, while the duration and type go in as
                // their string forms.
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
            finally
            {
                Conn.Close();
                Conn = null;
                command = null;
            }
        }
        /// <summary>
        /// Deletes the media rows for this course, topic, type and file path whose completed
        /// duration is 0, so any row with progress stays. Returns true when the DELETE ran, whether
        /// or not a row was removed, and false on any exception.
        /// </summary>
        public bool DeleteDuplicateMediaIfCompleteDurationIsZero(MediaRecord media)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                // The 0 is written quoted as "0". COMPLETED_DURATION, as createDatabase defines
                // it, has INTEGER affinity, so SQLite converts that text to a number before
                // comparing, and rows holding 0 match.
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
            finally
            {
                Conn.Close();
                Conn = null;
                command = null;
            }
        }

        /// <summary>
        /// Tells whether a tokens row holds this token together with this activation code,
        /// comparing encrypted texts. Returns false when the count is 0 or an SQLException occurs.
        /// </summary>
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
                // The token argument is replaced by its encrypted Base64 form, so that the query
                // compares like with like.
                token = Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(token, sMac));
                // An empty activation code stays "" and is not encrypted, so the query then looks
                // for rows whose ActivationCode is the empty string. Rows where that column is
                // NULL, as the two-argument insertTokenDetails leaves it, do not match.
                if (Convert.ToString(activationCode) != "")
                    activationCode = Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(activationCode, sMac));

                // The Base64 texts contain no single quote, so wrapping them in single quotes
                // needs no doubling.
                string sqlQuery = "SELECT COUNT(*) rowcount FROM " + TOKENS_TABLE_NAME + " WHERE " + Token.COLUMN_NAMES.TOKEN + "= '" + token + "' AND " + Token.COLUMN_NAMES.ActivationCode + "= '" + Convert.ToString(activationCode) + "'";
                command = Conn.CreateCommand();
                command.CommandText = sqlQuery;
                command.CommandTimeout = 0;
                SQLiteDataReader reader = command.ExecuteReader();
                // COUNT(*) yields exactly one row, so the method returns on the first pass, after
                // closing the reader.
                while (reader.Read())
                {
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

            // Reached when the query failed, with recordCount still 0.
            return recordCount > 0;
        }

        /// <summary>
        /// Returns every non-blank activation code in the tokens table, decrypted, in the order
        /// SQLite returns the rows. If an SQLException occurs, the codes gathered so far are
        /// returned.
        /// </summary>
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
                command.CommandText = "SELECT " + Token.COLUMN_NAMES.ActivationCode + " FROM " + TOKENS_TABLE_NAME;
                command.CommandTimeout = 0;
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    activationCodeStr = Convert.ToString(reader[Token.COLUMN_NAMES.ActivationCode]);
                    // Convert.ToString gives "" for a NULL column, so rows stored without a code
                    // are skipped here and never reach FromBase64String.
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

        /// <summary>
        /// Applies the server's licence answers to the tokens table inside one transaction. For
        /// each response, the rows with the matching activation code get new IsLicenseEnabled and
        /// PkgDeviceConnectedToServerOn values. Any exception rolls back every update made in this
        /// call, so the table takes either all answers or none. The caller is not told which of the
        /// two happened.
        /// </summary>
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
                // The transaction is attached to the one command that the loop reuses, so every
                // UPDATE below runs inside it.
                command.Transaction = Conn.BeginTransaction();

                foreach (StudentLicenseEnabledResponse licenseData in objResponse)
                {
                    // The response carries the plain activation code; it is encrypted the same way
                    // as the stored codes, so the WHERE can compare texts.
                    activationCode = Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(licenseData.ActivationCode, sMac));
                    // A Status equal to StudentLicenseacceptResult.Accepted writes "True" and
                    // anything else writes "False", the forms bool.ToString gives.
                    // isPackageEnabled later lowercases this value, and only "false" disables the
                    // package.
                    sqlQuery = "UPDATE " + TOKENS_TABLE_NAME + " SET " + Token.COLUMN_NAMES.IsLicenseEnabled + " = '" + (licenseData.Status == (int)StudentLicenseacceptResult.Accepted ? true : false).ToString() + "', " + Token.COLUMN_NAMES.PkgDeviceConnectedToServerOn + " = '" + licenseData.PkgDeviceConnectedToServerOn.ToString().Trim() + "'";
                    sqlQuery = sqlQuery + " WHERE " + Token.COLUMN_NAMES.ActivationCode + " = '" + activationCode + "'";
                    command.CommandText = sqlQuery;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }

                // Committed once, after the loop; an empty list commits a transaction with no
                // updates.
                command.Transaction.Commit();
            }
            catch (Exception Exy)
            {
                // Undoes every update of this call, including those that ran before the failing
                // one.
                command.Transaction.Rollback();
            }
            finally
            {
                Conn.Close();
                Conn = null;
                command = null;
            }
        }

        /// <summary>
        /// Tells whether a stored row with this token has a non-NULL security key. A null or empty
        /// token, an empty tokens table, a zero count or an SQLException all give false.
        /// </summary>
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

                    // canCheckToken opens a second connection of its own. An empty tokens table
                    // ends the method with false before the lookup runs.
                    if (canCheckToken())
                    {                        
                        string whereCondition = Token.COLUMN_NAMES.TOKEN + "= '" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(token, Utils.GetMACAddress())) + "'";

                        // COUNT on the SECURITY_KEY column counts only rows where that key is not
                        // NULL, unlike COUNT(*).
                        string sqlQuery = "SELECT COUNT(" + Token.COLUMN_NAMES.SECURITY_KEY + ") AS rowcount FROM " + TOKENS_TABLE_NAME + " where " + whereCondition;
                        command = Conn.CreateCommand();
                        command.CommandText = sqlQuery;
                        command.CommandTimeout = 0;
                        SQLiteDataReader reader = command.ExecuteReader();
                        // The aggregate yields one row, so the method closes the reader and
                        // returns on the first pass.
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
        /// Makes the same test as the one-argument overload, narrowed to the row that also holds
        /// this activation code; both values are encrypted before the comparison. If either
        /// argument is null or empty, it returns false without opening a connection.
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
                        // Utils.GetMACAddress is called once for each of the two values being
                        // encrypted.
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
        /// Returns true when the tokens table has at least one row. The token lookups call it first
        /// and give up when the table is empty. Any exception, not just SQLException, gives false.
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
                    // COUNT(*) yields one row, and the loop just copies its value.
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

        /// <summary>
        /// Tells whether a tokens row holds this token. On the paths that skip the count (a null or
        /// empty token, an empty table, or an SQLException), Adapter.VERIFIED_TOKEN is cleared
        /// before false is returned.
        /// </summary>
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
                            // VERIFIED_TOKEN receives the plain token argument, not its encrypted
                            // form.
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
            // Reached when the token was blank, the tokens table was empty, or the query failed.
            Adapter.VERIFIED_TOKEN = null;
            return false;
        }

        /// <summary>
        /// Makes the same check as the one-argument overload, with the activation code added to the
        /// match. It sets Adapter.VERIFIED_TOKEN when the count is read. On the other paths it
        /// clears both VERIFIED_TOKEN and VERIFIED_ACTIVATION_CODE, and it never sets
        /// VERIFIED_ACTIVATION_CODE itself.
        /// </summary>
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
            Adapter.VERIFIED_ACTIVATION_CODE = null;
            return false;
        }

        /// <summary>
        /// Returns the decrypted activation code of the first tokens row with this token, course
        /// name and student ID. Returns null when the token is null or empty, the table is empty,
        /// nothing matches or an SQLException occurs.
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
                        // The course name and student ID are compared as plain text, the way the
                        // five-argument insertTokenDetails stores them. With the default "", only
                        // rows holding empty strings match, not rows where those columns are NULL.
                        string whereCondition = Token.COLUMN_NAMES.TOKEN + "= '" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(token, sMac)) + "' AND " + Token.COLUMN_NAMES.CourseName + "= '" + (courseName + "").Replace("'", "''") + "' AND " + Token.COLUMN_NAMES.StudentId + "= '" + (studentId + "").Replace("'", "''") + "'";
                        
                        string sqlQuery = "SELECT " + Token.COLUMN_NAMES.ActivationCode + " FROM " + TOKENS_TABLE_NAME + " where " + whereCondition;
                        command = Conn.CreateCommand();
                        command.CommandText = sqlQuery;
                        command.CommandTimeout = 0;
                        SQLiteDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            string activationCode = (reader[Token.COLUMN_NAMES.ActivationCode] + "");
                            // The first row's code is returned straight from the loop; the finally
                            // block still closes the connection.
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
        /// Returns the decrypted, non-blank activation codes stored for this token on rows that
        /// have no PackageID. The list is empty when nothing matches or an SQLException occurs.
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
                // PackageID IS NULL keeps only the rows that are not tied to a package.
                string whereCondition = Token.COLUMN_NAMES.TOKEN + "= '" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(token, sMac)) + "' AND " + Token.COLUMN_NAMES.PackageID + " IS NULL";

                string sqlQuery = "SELECT " + Token.COLUMN_NAMES.ActivationCode + " FROM " + TOKENS_TABLE_NAME + " where " + whereCondition;
                command = Conn.CreateCommand();
                command.CommandText = sqlQuery;
                command.CommandTimeout = 0;
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    activationCodeStr = Convert.ToString(reader[Token.COLUMN_NAMES.ActivationCode]);
                    // IsNullOrWhiteSpace skips NULL codes, which read as "", as well as blank
                    // ones.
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

        /// <summary>
        /// Returns the decrypted security key of the first tokens row with this token. The match
        /// can be narrowed by student ID and, when a student ID is given, also by a nonzero course
        /// ID. Returns null when the token is null or empty, the table is empty, nothing matches or
        /// an SQLException occurs.
        /// </summary>
        public String getSecurityKey(String token, string studentID = null, int courseID = 0)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            if (token != null && !token.Equals(""))
            {
                try
                {
                    // canCheckToken runs before this method opens its own connection, so when the
                    // table is empty Conn stays null, and the finally block checks for that.
                    if (canCheckToken())
                    {
                        Conn = new SQLiteConnection(ConnectionString2);
                        Conn.Open();

                        string sMac = Utils.GetMACAddress();
                        string whereCondition = Token.COLUMN_NAMES.TOKEN + "= '" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(token, sMac)) + "'";
                        // A null studentID means no student filter, and courseID is then ignored
                        // as well. An empty studentID still filters, on StudentId = ''.
                        if (studentID != null)
                        {
                            whereCondition += " AND " + Token.COLUMN_NAMES.StudentId + "= '" + studentID.Replace("'", "''") + "'";
                            if (courseID != 0)
                            {
                                // courseID is written as an unquoted number. Example: courseID 12
                                // appends CourseName=12, which matches a row whose CourseName text
                                // is "12".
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
                    // Conn is null when canCheckToken returned false, so it is closed only if it
                    // was created and is not already closed.
                    if (Conn != null && Conn.State != ConnectionState.Closed)
                        Conn.Close();
                    Conn = null;
                    command = null;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the decrypted security key of the first tokens row holding this activation code.
        /// Returns null when the code is null or empty, nothing matches or an SQLException occurs.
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
                    // The code is encrypted and then compared as text with the stored
                    // ActivationCode.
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

        /// <summary>
        /// The database file. Tests point it elsewhere before the first getInstance().
        /// </summary>
        public static string DB_NAME = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppSettings.GetValueForKey("App2.config", "AppDisplayName"), "shield.db");

        /// <summary>
        /// Table names spliced into the SQL text throughout the class; createDatabase creates a
        /// table under each of these names.
        /// </summary>
        public static readonly string PROFILE_TABLE_NAME = "PROFILE_TABLE";
        public static readonly string MEDIA_TABLE_NAME = "MEDIA_TABLE";
        public static readonly string TOKENS_TABLE_NAME = "TOKENS_TABLE";
        // GetLicenseDisabledPackageList names these two tables in its SQL text.
        public static readonly string IMPORTED_PACKAGES_TABLE_NAME = "IMPORTED_PACKAGES_TABLE";
        public static readonly string QUESTION_BANK_TABLE_NAME = "QUESTION_BANK_TABLE";
        public static readonly string sTBL_METADATA = "TBL_METADATA";
        public static readonly string TBL_COPY_STATUS = "TBL_COPY_STATUS";
        public static readonly string LIVE_STREAM_TABLE_NAME = "LIVE_STREAM_TABLE";
        public static readonly string SCREEN_CAPTURE_APPS_TABLE_NAME = "TBL_SCREEN_CAPTURE_APPS";
        public static readonly string ONLINE_PACKAGE_TABLE_NAME = "TBL_ONLINE_PACKAGE";
        public static readonly string COMPETITION_RANKS_TABLE_NAME = "COMPETITION_RANKS_TABLE";
        public static readonly string TESTS_TABLE_NAME = "TESTS_TABLE";
        public static readonly string TESTS_SCORES_TABLE_NAME = "TESTS_SCORES_TABLE";
        public static readonly string SERVER_SETTINGS_TABLE_NAME = "SERVER_SETTINGS_TABLE";

        /// <summary>
        /// Set once by getInstance under instanceLock and never cleared afterwards.
        /// </summary>
        private static DB_Helper instance = null;
        private static readonly object instanceLock = new object();

        /// <summary>
        /// Built once in the constructor from DB_NAME, so a later change to DB_NAME does not reach
        /// the existing instance.
        /// </summary>
        private string ConnectionString2;

        private DB_Helper()
        {
            // The string sets New=false; createDatabase creates the file itself with File.Create
            // before the first Open.
            ConnectionString2 = "Data Source = " + DB_NAME + ";New=false;Version=1;UTF16Encoding=True;";
            // Called from the constructor, so it runs inside getInstance's lock and before the
            // instance is handed out.
            createDatabase();
        }

        /// <summary>
        /// The one instance. The first call creates the database if it is not there yet.
        /// </summary>
        public static DB_Helper getInstance()
        {
            // The lock keeps two threads from both seeing null and creating two instances, each of
            // which would run createDatabase.
            lock (instanceLock)
            {
                if (instance == null)
                    instance = new DB_Helper();
                return instance;
            }
        }

        /// <summary>
        /// Creates the folder, the file and every missing table, and the metadata row when the
        /// table has none. An existing database keeps its data.
        /// </summary>
        private void createDatabase()
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                // GetFullPath resolves a relative DB_NAME against the current directory.
                // CreateDirectory does nothing when the folder already exists.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(DB_NAME)));
                // An empty file is created and its handle closed at once, so that the connection
                // opened next can use it.
                if (!System.IO.File.Exists(DB_NAME))
                    System.IO.File.Create(DB_NAME).Close();

                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                // Each statement uses IF NOT EXISTS, so running them on an existing file only adds
                // the tables it does not yet have. A column added to a definition here does not
                // reach a table that already exists.
                string[] statements =
                {
                    "CREATE TABLE IF NOT EXISTS " + PROFILE_TABLE_NAME + " (" + StudentProfile.COLUMN_NAMES.LOGIN_ID + " TEXT, " + StudentProfile.COLUMN_NAMES.NAME + " TEXT, " + StudentProfile.COLUMN_NAMES.EMAIL_ID + " TEXT, "
                        + StudentProfile.COLUMN_NAMES.MOBILE_NO + " TEXT, " + StudentProfile.COLUMN_NAMES.PROFILE_PIC + " TEXT, " + StudentProfile.COLUMN_NAMES.PASSWORD + " TEXT)",
                    // The durations and counts are integers, never NULL: addMediaItemToDB writes
                    // them quoted, and the readers pass them to Convert.ToInt32.
                    "CREATE TABLE IF NOT EXISTS " + MEDIA_TABLE_NAME + " (" + MediaRecord.FILENAME + " TEXT, " + MediaRecord.NAME + " TEXT, " + MediaRecord.THUMBNAME + " TEXT, " + MediaRecord.KEY + " TEXT, "
                        + MediaRecord.TOKEN + " TEXT, " + MediaRecord.ENABLED + " INTEGER NOT NULL DEFAULT 1, " + MediaRecord.CourseName + " TEXT NOT NULL DEFAULT '', " + MediaRecord.TopicId + " TEXT NOT NULL DEFAULT '', "
                        + MediaRecord.TYPE + " TEXT NOT NULL DEFAULT '', " + MediaRecord.COMPLETED_DURATION + " INTEGER NOT NULL DEFAULT 0, " + MediaRecord.TOTAL_DURATION + " INTEGER NOT NULL DEFAULT 0, "
                        + MediaRecord.Package_ID + " INTEGER, " + MediaRecord.REVIEW_COUNT + " INTEGER NOT NULL DEFAULT 0)",
                    // CourseName is TEXT: getSecurityKey compares it unquoted with a number.
                    "CREATE TABLE IF NOT EXISTS " + TOKENS_TABLE_NAME + " (" + Token.COLUMN_NAMES.TOKEN + " TEXT, " + Token.COLUMN_NAMES.SECURITY_KEY + " TEXT, " + Token.COLUMN_NAMES.ActivationCode + " TEXT, "
                        + Token.COLUMN_NAMES.CourseName + " TEXT, " + Token.COLUMN_NAMES.StudentId + " TEXT, " + Token.COLUMN_NAMES.IsLicenseEnabled + " TEXT NOT NULL DEFAULT 'True', "
                        + Token.COLUMN_NAMES.PkgDeviceConnectedToServerOn + " TEXT NOT NULL DEFAULT '', " + Token.COLUMN_NAMES.PackageID + " INTEGER)",
                    "CREATE TABLE IF NOT EXISTS " + IMPORTED_PACKAGES_TABLE_NAME + " (" + Package.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY AUTOINCREMENT, " + Package.COLUMN_NAMES.NAME + " TEXT, " + Package.COLUMN_NAMES.PATH + " TEXT, "
                        + Package.COLUMN_NAMES.IMPORT_DATE + " TEXT, " + Package.COLUMN_NAMES.ENABLED + " INTEGER NOT NULL DEFAULT 1, " + Package.COLUMN_NAMES.STATUS + " TEXT, " + Package.COLUMN_NAMES.START_DATE + " TEXT, "
                        + Package.COLUMN_NAMES.EXPIRY_DATE + " TEXT, " + Package.COLUMN_NAMES.COURSE_NAME + " TEXT, " + Package.COLUMN_NAMES.OPEN_LIMIT + " INTEGER NOT NULL DEFAULT -1)",
                    "CREATE TABLE IF NOT EXISTS " + QUESTION_BANK_TABLE_NAME + " (ID INTEGER PRIMARY KEY AUTOINCREMENT, PackageID INTEGER)",
                    // Bool columns hold 'True'/'False' for Convert.ToBoolean; AppVersion is REAL so
                    // that it reads back as a number in the current culture for float.Parse.
                    "CREATE TABLE IF NOT EXISTS " + sTBL_METADATA + " (" + TBL_METADATA.COLUMN_NAMES.AppVersion + " REAL NOT NULL DEFAULT 1, " + TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled + " TEXT NOT NULL DEFAULT 'True', "
                        + TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn + " TEXT NOT NULL DEFAULT '', " + TBL_METADATA.COLUMN_NAMES.LastDataUploadDate + " TEXT NOT NULL DEFAULT '', "
                        + TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate + " TEXT NOT NULL DEFAULT '', " + TBL_METADATA.COLUMN_NAMES.IsLocalMacAddressUpdated + " TEXT NOT NULL DEFAULT 'False', "
                        + TBL_METADATA.COLUMN_NAMES.ServerMacAddressUpdateStatus + " INTEGER NOT NULL DEFAULT 0, " + TBL_METADATA.COLUMN_NAMES.HDMI_VGA_Enabled + " TEXT NOT NULL DEFAULT 'False', "
                        + TBL_METADATA.COLUMN_NAMES.Max_Screen_Size + " INTEGER NOT NULL DEFAULT 32, " + TBL_METADATA.COLUMN_NAMES.LastPlayerParamsSyncedOn + " TEXT NOT NULL DEFAULT '', "
                        + TBL_METADATA.COLUMN_NAMES.LastLiveStreamSyncedOn + " TEXT NOT NULL DEFAULT '', " + TBL_METADATA.COLUMN_NAMES.LastScreenCaptureAppsSyncedOn + " TEXT NOT NULL DEFAULT '')",
                    "CREATE TABLE IF NOT EXISTS " + TBL_COPY_STATUS + " (" + CopyStatus.COLUMN_NAMES.PKG_NAME + " TEXT, " + CopyStatus.COLUMN_NAMES.PKG_PATH + " TEXT, " + CopyStatus.COLUMN_NAMES.STATUS + " INTEGER NOT NULL DEFAULT 0)",
                    "CREATE TABLE IF NOT EXISTS " + LIVE_STREAM_TABLE_NAME + " (activationCode TEXT, liveId INTEGER, subject TEXT, description TEXT, date INTEGER, timeFrom TEXT, timeTo TEXT, "
                        + "sourceProvider INTEGER, liveUrl TEXT, status INTEGER, playerUrl TEXT)",
                    "CREATE TABLE IF NOT EXISTS " + SCREEN_CAPTURE_APPS_TABLE_NAME + " (" + TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.Id + " INTEGER PRIMARY KEY, " + TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.AppName + " TEXT)",
                    "CREATE TABLE IF NOT EXISTS " + ONLINE_PACKAGE_TABLE_NAME + " (" + TBL_ONLINE_PACKAGE.COLUMN_NAMES.Id + " INTEGER PRIMARY KEY AUTOINCREMENT, " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + " TEXT, "
                        + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_base_url + " TEXT, " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_url + " TEXT, " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.thumbnail + " TEXT, "
                        + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_size + " TEXT, " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.class_or_competition + " TEXT, " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.title_or_course + " TEXT, "
                        + TBL_ONLINE_PACKAGE.COLUMN_NAMES.price + " TEXT, " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.description + " TEXT, " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.search_tags + " TEXT, "
                        + TBL_ONLINE_PACKAGE.COLUMN_NAMES.DownloadStatus + " TEXT, " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.PackageLocalPath + " TEXT, " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.LicenseKey + " TEXT)",
                    "CREATE TABLE IF NOT EXISTS " + COMPETITION_RANKS_TABLE_NAME + " (" + COMPETITION_RANKS_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " + COMPETITION_RANKS_TABLE.COLUMN_NAMES.Name + " TEXT, "
                        + COMPETITION_RANKS_TABLE.COLUMN_NAMES.NumOfParticipants + " INTEGER, " + COMPETITION_RANKS_TABLE.COLUMN_NAMES.Rank + " INTEGER, " + COMPETITION_RANKS_TABLE.COLUMN_NAMES.UpdatedOn + " INTEGER)",
                    "CREATE TABLE IF NOT EXISTS " + TESTS_TABLE_NAME + " (" + TESTS_TABLE.COLUMN_NAMES.TestID + " TEXT PRIMARY KEY, " + TESTS_TABLE.COLUMN_NAMES.TestName + " TEXT, " + TESTS_TABLE.COLUMN_NAMES.FilePath + " TEXT, "
                        + TESTS_TABLE.COLUMN_NAMES.AttemptedCount + " INTEGER NOT NULL DEFAULT 0, " + TESTS_TABLE.COLUMN_NAMES.Status + " INTEGER NOT NULL DEFAULT 0, " + TESTS_TABLE.COLUMN_NAMES.Answers + " TEXT, "
                        + TESTS_TABLE.COLUMN_NAMES.RemainingSeconds + " INTEGER NOT NULL DEFAULT 0)",
                    "CREATE TABLE IF NOT EXISTS " + TESTS_SCORES_TABLE_NAME + " (" + TESTS_SCORES_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY AUTOINCREMENT, " + TESTS_SCORES_TABLE.COLUMN_NAMES.TestID + " TEXT, "
                        + TESTS_SCORES_TABLE.COLUMN_NAMES.StudentLoginID + " TEXT, " + TESTS_SCORES_TABLE.COLUMN_NAMES.Score + " TEXT, " + TESTS_SCORES_TABLE.COLUMN_NAMES.TEST_MODE + " TEXT, "
                        + TESTS_SCORES_TABLE.COLUMN_NAMES.TestTakenDateTime + " INTEGER, " + TESTS_SCORES_TABLE.COLUMN_NAMES.IsSubmittedToServer + " INTEGER NOT NULL DEFAULT 0)",
                    "CREATE TABLE IF NOT EXISTS " + SERVER_SETTINGS_TABLE_NAME + " (IP TEXT, Port INTEGER)"
                };

                // Each statement gets its own command and runs in list order. An SQLException
                // stops the loop, leaving the later tables uncreated, and is logged below.
                foreach (string statement in statements)
                {
                    command = Conn.CreateCommand();
                    command.CommandText = statement;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }

                // The metadata row takes the column defaults: device enabled, nothing synced yet.
                command = Conn.CreateCommand();
                command.CommandText = "SELECT COUNT(*) FROM " + sTBL_METADATA;
                command.CommandTimeout = 0;
                // A row is inserted only when the table is empty, so repeated starts keep a single
                // metadata row, which getMetaDataValue and setMetaDataValues rely on.
                if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                {
                    command = Conn.CreateCommand();
                    command.CommandText = "INSERT INTO " + sTBL_METADATA + " DEFAULT VALUES";
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
            }
            catch (SQLException e)
            {
                // Only SQLException is caught and logged. Any other exception, such as an IO error
                // while creating the folder or file, leaves the constructor and, with it,
                // getInstance.
                Utils.LogFile(e.Message, e.ToString());
            }
            finally
            {
                // Conn is still null when the folder or file step threw before the connection was
                // created.
                if (Conn != null)
                    Conn.Close();
                Conn = null;
                command = null;
            }
        }

        /// <summary>
        /// True when a student profile is stored.
        /// </summary>
        public bool isProfileExits()
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                command = Conn.CreateCommand();
                command.CommandText = "SELECT COUNT(*) AS rowcount FROM " + PROFILE_TABLE_NAME;
                command.CommandTimeout = 0;
                SQLiteDataReader reader = command.ExecuteReader();

                int recordCnt = 0;
                while (reader.Read())
                {
                    recordCnt = Convert.ToInt32(reader["rowcount"]);
                }
                reader.Close();
                // COUNT(*) yields one row, so recordCnt holds the number of stored profiles.
                return recordCnt > 0;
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
            return false;
        }

        /// <summary>
        /// Stores the profile, its password encrypted with this machine's MAC address. True on
        /// success.
        /// </summary>
        public bool createStudentProfile(StudentProfile profile)
        {
            // Null fields are stored as "", and the password is encrypted before binding; the
            // names and values arrays pair up by position.
            return executeNonQuery("INSERT INTO " + PROFILE_TABLE_NAME + " (" + StudentProfile.COLUMN_NAMES.LOGIN_ID + ", " + StudentProfile.COLUMN_NAMES.NAME + ", " + StudentProfile.COLUMN_NAMES.EMAIL_ID + ", "
                + StudentProfile.COLUMN_NAMES.MOBILE_NO + ", " + StudentProfile.COLUMN_NAMES.PROFILE_PIC + ", " + StudentProfile.COLUMN_NAMES.PASSWORD + ") VALUES (@loginID, @name, @emailID, @mobileNo, @profilePic, @password)",
                new string[] { "@loginID", "@name", "@emailID", "@mobileNo", "@profilePic", "@password" },
                new object[] { profile.getLoginID() ?? "", profile.getName() ?? "", profile.getEmailID() ?? "", profile.getMobileNo() ?? "", profile.getProfilePic() ?? "",
                    Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(profile.getPassword() ?? "", Utils.GetMACAddress())) });
        }

        /// <summary>
        /// Returns the stored profile (the first one), or null when there is none.
        /// </summary>
        public StudentProfile getStudentProfile()
        {
            return getStudentProfile(null);
        }

        /// <summary>
        /// Returns the profile with this login ID, or any stored profile when loginID is null.
        /// Null when none matches. The password comes back decrypted.
        /// </summary>
        public StudentProfile getStudentProfile(string loginID)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                command = Conn.CreateCommand();
                // Without a login ID no WHERE is added, and LIMIT 1 with no ORDER BY takes
                // whichever row SQLite returns first.
                command.CommandText = "SELECT * FROM " + PROFILE_TABLE_NAME + (loginID == null ? "" : " WHERE " + StudentProfile.COLUMN_NAMES.LOGIN_ID + " = @loginID") + " LIMIT 1";
                command.CommandTimeout = 0;
                // The parameter is bound only when the WHERE clause names it.
                if (loginID != null)
                    command.Parameters.AddWithValue("@loginID", loginID);
                SQLiteDataReader reader = command.ExecuteReader();

                StudentProfile profile = null;
                while (reader.Read())
                {
                    // A NULL password reads as "", which Base64-decodes to an empty byte array
                    // before decryption.
                    string password = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(Convert.ToString(reader[StudentProfile.COLUMN_NAMES.PASSWORD])), Utils.GetMACAddress());
                    profile = new StudentProfile(Convert.ToString(reader[StudentProfile.COLUMN_NAMES.LOGIN_ID]), Convert.ToString(reader[StudentProfile.COLUMN_NAMES.NAME]), Convert.ToString(reader[StudentProfile.COLUMN_NAMES.EMAIL_ID]),
                        Convert.ToString(reader[StudentProfile.COLUMN_NAMES.MOBILE_NO]), Convert.ToString(reader[StudentProfile.COLUMN_NAMES.PROFILE_PIC]), password);
                }
                reader.Close();
                return profile;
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
            return null;
        }

        /// <summary>
        /// Removes the stored profile (sign-out). True when the statement ran.
        /// </summary>
        public bool deleteStudentProfile()
        {
            return executeNonQuery("DELETE FROM " + PROFILE_TABLE_NAME, new string[0], new object[0]);
        }

        /// <summary>
        /// Removes the competition ranks fetched for the student who signs out.
        /// </summary>
        public void delete_CurrentUser_COMPETITION_RANKS()
        {
            executeNonQuery("DELETE FROM " + COMPETITION_RANKS_TABLE_NAME, new string[0], new object[0]);
        }

        /// <summary>
        /// Saves a competition rank, replacing the one stored for the same competition.
        /// </summary>
        public void SaveCompetitionRanks(COMPETITION_RANKS_TABLE competitionRank)
        {
            // INSERT OR REPLACE works on the ID primary key: a rank whose ID is already stored
            // replaces that row, and any other rank is added as a new row.
            executeNonQuery("INSERT OR REPLACE INTO " + COMPETITION_RANKS_TABLE_NAME + " (" + COMPETITION_RANKS_TABLE.COLUMN_NAMES.ID + ", " + COMPETITION_RANKS_TABLE.COLUMN_NAMES.Name + ", "
                + COMPETITION_RANKS_TABLE.COLUMN_NAMES.NumOfParticipants + ", " + COMPETITION_RANKS_TABLE.COLUMN_NAMES.Rank + ", " + COMPETITION_RANKS_TABLE.COLUMN_NAMES.UpdatedOn + ") VALUES (@id, @name, @participants, @rank, @updatedOn)",
                new string[] { "@id", "@name", "@participants", "@rank", "@updatedOn" },
                new object[] { competitionRank.ID, competitionRank.Name ?? "", competitionRank.NumOfParticipants, competitionRank.Rank, competitionRank.UpdatedOn });
        }

        /// <summary>
        /// Runs one statement with the given parameters on its own connection. False when it
        /// fails.
        /// </summary>
        private bool executeNonQuery(string sqlQuery, string[] names, object[] values)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                command = Conn.CreateCommand();
                command.CommandText = sqlQuery;
                command.CommandTimeout = 0;
                // names[i] binds values[i], so values needs at least as many entries as names.
                // Otherwise an IndexOutOfRangeException, which the catch does not handle, leaves
                // the method.
                for (int i = 0; i < names.Length; i++)
                    command.Parameters.AddWithValue(names[i], values[i]);
                command.ExecuteNonQuery();
                // True means the statement ran, not that it changed any row.
                return true;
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
        /// Runs one query with the given parameters on its own connection and returns the first
        /// column of its first row: null when there is no row or the query fails, DBNull for a
        /// NULL value.
        /// </summary>
        private object executeScalar(string sqlQuery, string[] names, object[] values)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                command = Conn.CreateCommand();
                command.CommandText = sqlQuery;
                command.CommandTimeout = 0;
                for (int i = 0; i < names.Length; i++)
                    command.Parameters.AddWithValue(names[i], values[i]);
                return command.ExecuteScalar();
            }
            catch (SQLException e)
            {
                return null;
            }
            finally
            {
                Conn.Close();
                Conn = null;
                command = null;
            }
        }

        /// <summary>
        /// Reads one column of the single metadata row. The column name is spliced into the SQL, so
        /// callers pass TBL_METADATA.COLUMN_NAMES values.
        /// </summary>
        private object getMetaDataValue(string column)
        {
            return executeScalar("SELECT " + column + " FROM " + sTBL_METADATA + " LIMIT 1", new string[0], new object[0]);
        }

        private bool setMetaDataValues(string[] columns, object[] values)
        {
            string[] names = new string[columns.Length];
            string sqlQuery = "UPDATE " + sTBL_METADATA + " SET ";
            for (int i = 0; i < columns.Length; i++)
            {
                names[i] = "@" + columns[i];
                sqlQuery += (i > 0 ? ", " : "") + columns[i] + " = " + names[i];
            }
            return executeNonQuery(sqlQuery, names, values);
        }

        /// <summary>
        /// Reads a metadata date column: milliseconds since the epoch, 0 when unset.
        /// </summary>
        private double getMetaDataMilliseconds(string column)
        {
            string value = Convert.ToString(getMetaDataValue(column));
            return value == "" ? 0 : Convert.ToDouble(value);
        }

        /// <summary>
        /// The device flag last reported by the server (true until it says otherwise). False
        /// when the metadata cannot be read.
        /// </summary>
        public bool IsDeviceEnabled()
        {
            // The stored text comes from bool.ToString in UpdateDeviceStatus, so it is "True" or
            // "False", which Convert.ToBoolean parses back.
            return Convert.ToBoolean(getMetaDataValue(TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled));
        }

        /// <summary>
        /// Writes the server's device flag as "True" or "False" together with the time it was
        /// reported; a null time is stored as "". Whether the update succeeded is not reported.
        /// </summary>
        public void UpdateDeviceStatus(TBL_METADATA metaData)
        {
            setMetaDataValues(new string[] { TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled, TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn },
                new object[] { metaData.IsDeviceEnabled.ToString(), metaData.DeviceConnectedToServerOn ?? "" });
        }

        /// <summary>
        /// Writes the three player parameters in one UPDATE, so they change together. The flag is
        /// stored as its bool text, and a null sync time is stored as "".
        /// </summary>
        public void SetPlayerParameters(TBL_METADATA metaData)
        {
            setMetaDataValues(new string[] { TBL_METADATA.COLUMN_NAMES.Max_Screen_Size, TBL_METADATA.COLUMN_NAMES.HDMI_VGA_Enabled, TBL_METADATA.COLUMN_NAMES.LastPlayerParamsSyncedOn },
                new object[] { metaData.Max_Screen_Size, metaData.HDMI_VGA_Enabled.ToString(), metaData.LastPlayerParamsSyncedOn ?? "" });
        }

        /// <summary>
        /// The ServerMacAddressUpdateStatusCode last stored, 0 when none yet.
        /// </summary>
        public int getServerMacAddressUpdateStatus()
        {
            // Convert.ToInt32 turns a null from a failed read into 0.
            return Convert.ToInt32(getMetaDataValue(TBL_METADATA.COLUMN_NAMES.ServerMacAddressUpdateStatus));
        }

        public void setServerMacAddressUpdateStatus(int status)
        {
            setMetaDataValues(new string[] { TBL_METADATA.COLUMN_NAMES.ServerMacAddressUpdateStatus }, new object[] { status });
        }

        /// <summary>
        /// The milliseconds are stored as their decimal text in a TEXT column.
        /// </summary>
        public void UpdateLastDataUpload(long mSec)
        {
            setMetaDataValues(new string[] { TBL_METADATA.COLUMN_NAMES.LastDataUploadDate }, new object[] { mSec.ToString() });
        }

        public void UpdateLastDataDownload(long mSec)
        {
            setMetaDataValues(new string[] { TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate }, new object[] { mSec.ToString() });
        }

        public void setLastLiveStreamSyncedOn(TBL_METADATA metaData)
        {
            setMetaDataValues(new string[] { TBL_METADATA.COLUMN_NAMES.LastLiveStreamSyncedOn }, new object[] { metaData.LastLiveStreamSyncedOn ?? "" });
        }

        public double getLastLiveStreamSyncedOn_mSec()
        {
            return getMetaDataMilliseconds(TBL_METADATA.COLUMN_NAMES.LastLiveStreamSyncedOn);
        }

        /// <summary>
        /// Stored and read back the same way as the live-stream sync time, through
        /// getLastScreenCaptureAppsSyncedOn_mSec.
        /// </summary>
        public void setLastScreenCaptureAppsSyncedOn(TBL_METADATA metaData)
        {
            setMetaDataValues(new string[] { TBL_METADATA.COLUMN_NAMES.LastScreenCaptureAppsSyncedOn }, new object[] { metaData.LastScreenCaptureAppsSyncedOn ?? "" });
        }

        public double getLastScreenCaptureAppsSyncedOn_mSec()
        {
            return getMetaDataMilliseconds(TBL_METADATA.COLUMN_NAMES.LastScreenCaptureAppsSyncedOn);
        }

        /// <summary>
        /// Stores the server address, replacing the one stored before.
        /// </summary>
        public void setServerSettings(string ip, int port)
        {
            // The INSERT runs only if the DELETE succeeded, so this method leaves at most one
            // stored address. If the INSERT then fails, the table is empty and getServerSettings
            // falls back to App2.config.
            if (executeNonQuery("DELETE FROM " + SERVER_SETTINGS_TABLE_NAME, new string[0], new object[0]))
                executeNonQuery("INSERT INTO " + SERVER_SETTINGS_TABLE_NAME + " (IP, Port) VALUES (@ip, @port)", new string[] { "@ip", "@port" }, new object[] { ip ?? "", port });
        }

        /// <summary>
        /// The stored server address, else the IPAddress and Port of App2.config, else null.
        /// </summary>
        public ServerSettings getServerSettings()
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                command = Conn.CreateCommand();
                // LIMIT 1 takes the single row that setServerSettings keeps.
                command.CommandText = "SELECT IP, Port FROM " + SERVER_SETTINGS_TABLE_NAME + " LIMIT 1";
                command.CommandTimeout = 0;
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    ServerSettings settings = new ServerSettings(Convert.ToString(reader["IP"]), Convert.ToInt32(reader["Port"]));
                    reader.Close();
                    return settings;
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

            // Used when no row is stored or the query failed. Example: an IPAddress that is set
            // plus a Port of "8080" give a ServerSettings with port 8080. A Port that int.TryParse
            // rejects, or an empty IPAddress, gives null.
            string ip = AppSettings.GetValueForKey("App2.config", "IPAddress");
            int port;
            if (ip != "" && int.TryParse(AppSettings.GetValueForKey("App2.config", "Port"), out port))
                return new ServerSettings(ip, port);
            return null;
        }

        /// <summary>
        /// The test taken from the paper with this id, or null when it was never started.
        /// </summary>
        public TESTS_TABLE getTEST(string testID)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                command = Conn.CreateCommand();
                // TestID is the primary key, so at most one row matches.
                command.CommandText = "SELECT * FROM " + TESTS_TABLE_NAME + " WHERE " + TESTS_TABLE.COLUMN_NAMES.TestID + " = @testID";
                command.CommandTimeout = 0;
                // A null testID is bound as "", which matches only a test stored with an empty ID.
                command.Parameters.AddWithValue("@testID", testID ?? "");
                SQLiteDataReader reader = command.ExecuteReader();

                TESTS_TABLE test = null;
                while (reader.Read())
                {
                    test = new TESTS_TABLE
                    {
                        TestID = Convert.ToString(reader[TESTS_TABLE.COLUMN_NAMES.TestID]),
                        TestName = Convert.ToString(reader[TESTS_TABLE.COLUMN_NAMES.TestName]),
                        FilePath = Convert.ToString(reader[TESTS_TABLE.COLUMN_NAMES.FilePath]),
                        AttemptedCount = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.AttemptedCount]),
                        Status = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.Status]),
                        Answers = Convert.ToString(reader[TESTS_TABLE.COLUMN_NAMES.Answers]),
                        RemainingSeconds = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.RemainingSeconds])
                    };
                }
                reader.Close();
                return test;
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
            return null;
        }

        /// <summary>
        /// Stores the test, replacing the row with the same TestID.
        /// </summary>
        public void saveTEST(TESTS_TABLE test)
        {
            // INSERT OR REPLACE on the TestID primary key replaces the whole row, so every column
            // takes its value from this object, with null strings stored as "".
            executeNonQuery("INSERT OR REPLACE INTO " + TESTS_TABLE_NAME + " (" + TESTS_TABLE.COLUMN_NAMES.TestID + ", " + TESTS_TABLE.COLUMN_NAMES.TestName + ", " + TESTS_TABLE.COLUMN_NAMES.FilePath + ", "
                + TESTS_TABLE.COLUMN_NAMES.AttemptedCount + ", " + TESTS_TABLE.COLUMN_NAMES.Status + ", " + TESTS_TABLE.COLUMN_NAMES.Answers + ", " + TESTS_TABLE.COLUMN_NAMES.RemainingSeconds + ") "
                + "VALUES (@testID, @testName, @filePath, @attemptedCount, @status, @answers, @remainingSeconds)",
                new string[] { "@testID", "@testName", "@filePath", "@attemptedCount", "@status", "@answers", "@remainingSeconds" },
                new object[] { test.TestID ?? "", test.TestName ?? "", test.FilePath ?? "", test.AttemptedCount, test.Status, test.Answers ?? "", test.RemainingSeconds });
        }

        /// <summary>
        /// The Status of the test taken from the paper at fullPath (0 when none): 1 paused,
        /// 3 finished.
        /// </summary>
        public int CheckForTestHistory(string testName, string fullPath)
        {
            // Only the file path is compared, and the first matching row's Status is used. A
            // failed query, no row or a NULL Status gives 0.
            object status = executeScalar("SELECT " + TESTS_TABLE.COLUMN_NAMES.Status + " FROM " + TESTS_TABLE_NAME + " WHERE " + TESTS_TABLE.COLUMN_NAMES.FilePath + " = @filePath LIMIT 1",
                new string[] { "@filePath" }, new object[] { fullPath ?? "" });
            return (status == null || status is DBNull) ? 0 : Convert.ToInt32(status);
        }

        public void addTESTSCORE(TESTS_SCORES_TABLE score)
        {
            // ID is left out so that the AUTOINCREMENT key assigns it; each call adds a new row,
            // even for a test that was already scored.
            executeNonQuery("INSERT INTO " + TESTS_SCORES_TABLE_NAME + " (" + TESTS_SCORES_TABLE.COLUMN_NAMES.TestID + ", " + TESTS_SCORES_TABLE.COLUMN_NAMES.StudentLoginID + ", " + TESTS_SCORES_TABLE.COLUMN_NAMES.Score + ", "
                + TESTS_SCORES_TABLE.COLUMN_NAMES.TEST_MODE + ", " + TESTS_SCORES_TABLE.COLUMN_NAMES.TestTakenDateTime + ", " + TESTS_SCORES_TABLE.COLUMN_NAMES.IsSubmittedToServer + ") "
                + "VALUES (@testID, @studentLoginID, @score, @testMode, @testTakenDateTime, @isSubmittedToServer)",
                new string[] { "@testID", "@studentLoginID", "@score", "@testMode", "@testTakenDateTime", "@isSubmittedToServer" },
                new object[] { score.TestID ?? "", score.StudentLoginID ?? "", score.Score ?? "", score.TEST_MODE ?? "", score.TestTakenDateTime, score.IsSubmittedToServer });
        }

        /// <summary>
        /// The scores not yet submitted to the server, oldest first. Empty on errors.
        /// </summary>
        public List<TESTS_SCORES_TABLE> getUnSyncedTestsScores()
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            List<TESTS_SCORES_TABLE> scores = new List<TESTS_SCORES_TABLE>();
            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                command = Conn.CreateCommand();
                // IsSubmittedToServer = 0 picks the unsent rows, and ordering by the AUTOINCREMENT
                // ID returns them in the order they were inserted.
                command.CommandText = "SELECT * FROM " + TESTS_SCORES_TABLE_NAME + " WHERE " + TESTS_SCORES_TABLE.COLUMN_NAMES.IsSubmittedToServer + " = 0 ORDER BY " + TESTS_SCORES_TABLE.COLUMN_NAMES.ID;
                command.CommandTimeout = 0;
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    scores.Add(new TESTS_SCORES_TABLE
                    {
                        ID = Convert.ToInt32(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.ID]),
                        TestID = Convert.ToString(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.TestID]),
                        StudentLoginID = Convert.ToString(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.StudentLoginID]),
                        Score = Convert.ToString(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.Score]),
                        TEST_MODE = Convert.ToString(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.TEST_MODE]),
                        TestTakenDateTime = Convert.ToInt64(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.TestTakenDateTime]),
                        IsSubmittedToServer = Convert.ToInt32(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.IsSubmittedToServer])
                    });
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
            return scores;
        }

        /// <summary>
        /// Writes back the submission flag of a score read by getUnSyncedTestsScores.
        /// </summary>
        public void UpdateTESTSCORES(TESTS_SCORES_TABLE score)
        {
            // The row is matched on ID, so the score must carry the ID that getUnSyncedTestsScores
            // read.
            executeNonQuery("UPDATE " + TESTS_SCORES_TABLE_NAME + " SET " + TESTS_SCORES_TABLE.COLUMN_NAMES.IsSubmittedToServer + " = @isSubmittedToServer WHERE " + TESTS_SCORES_TABLE.COLUMN_NAMES.ID + " = @id",
                new string[] { "@isSubmittedToServer", "@id" }, new object[] { score.IsSubmittedToServer, score.ID });
        }

        /// <summary>
        /// Stores the live classes of the server's answer. Their activation codes are stored
        /// encrypted, like those of the tokens table, so that they can be matched with them.
        /// </summary>
        public void SaveLiveStreamDetails(List<LiveStreamDetails> liveStreams)
        {
            // Read once for all rows. Each row is inserted on its own connection with no
            // transaction, so a failed insert is skipped and the others still go in.
            string sMac = Utils.GetMACAddress();
            foreach (LiveStreamDetails liveStream in liveStreams)
            {
                // Boxing a null long? or int? gives null, and ?? then binds DBNull.Value, so the
                // column stays NULL; getLiveStreamDetailsForPackage reads such a NULL back as
                // null. Null strings are stored as "".
                executeNonQuery("INSERT INTO " + LIVE_STREAM_TABLE_NAME + " (activationCode, liveId, subject, description, date, timeFrom, timeTo, sourceProvider, liveUrl, status, playerUrl) "
                    + "VALUES (@activationCode, @liveId, @subject, @description, @date, @timeFrom, @timeTo, @sourceProvider, @liveUrl, @status, @playerUrl)",
                    new string[] { "@activationCode", "@liveId", "@subject", "@description", "@date", "@timeFrom", "@timeTo", "@sourceProvider", "@liveUrl", "@status", "@playerUrl" },
                    new object[] { Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(liveStream.activationCode ?? "", sMac)), liveStream.liveId, liveStream.subject ?? "", liveStream.description ?? "",
                        (object)liveStream.date ?? DBNull.Value, liveStream.timeFrom ?? "", liveStream.timeTo ?? "", (object)liveStream.sourceProvider ?? DBNull.Value, liveStream.liveUrl ?? "",
                        (object)liveStream.status ?? DBNull.Value, liveStream.playerUrl ?? "" });
            }
        }

        public void deleteLiveStream()
        {
            executeNonQuery("DELETE FROM " + LIVE_STREAM_TABLE_NAME, new string[0], new object[0]);
        }

        /// <summary>
        /// Condition on the tokens table for the tokens of the package with ID @packageID: tied
        /// to it, or carried by its media.
        /// </summary>
        private string packageTokensCondition()
        {
            // The fragment contains an OR, so a caller that adds another condition with AND must
            // wrap it in parentheses, as GetPackageLicenseByPackageID does. Both sides compare the
            // encrypted token texts stored in the media and tokens tables. Example: with
            // @packageID 7 it matches tokens tied to package 7, and tokens that appear on any
            // media row of package 7.
            return Token.COLUMN_NAMES.PackageID + " = @packageID OR " + Token.COLUMN_NAMES.TOKEN + " IN (SELECT " + MediaRecord.TOKEN + " FROM " + MEDIA_TABLE_NAME + " WHERE " + MediaRecord.Package_ID + " = @packageID)";
        }

        /// <summary>
        /// The live classes of the licences (activation codes) of the package with this ID.
        /// </summary>
        public List<LiveStreamDetails> getLiveStreamDetailsForPackage(string packageID)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            List<LiveStreamDetails> liveStreams = new List<LiveStreamDetails>();
            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                command = Conn.CreateCommand();
                // Live rows are matched by their encrypted activation code against the encrypted
                // codes of the package's tokens, found through packageTokensCondition.
                command.CommandText = "SELECT * FROM " + LIVE_STREAM_TABLE_NAME + " WHERE activationCode IN (SELECT " + Token.COLUMN_NAMES.ActivationCode + " FROM " + TOKENS_TABLE_NAME + " WHERE " + packageTokensCondition() + ")";
                command.CommandTimeout = 0;
                // packageID comes in as a string and is bound as text; a null becomes "", which
                // matches no package ID.
                command.Parameters.AddWithValue("@packageID", packageID ?? "");
                SQLiteDataReader reader = command.ExecuteReader();

                string sMac = Utils.GetMACAddress();
                while (reader.Read())
                {
                    // The activation code is decrypted for the caller. date, sourceProvider and
                    // status turn a NULL back into null, and every other value goes through
                    // Convert.
                    liveStreams.Add(new LiveStreamDetails
                    {
                        activationCode = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(Convert.ToString(reader["activationCode"])), sMac),
                        liveId = Convert.ToInt32(reader["liveId"]),
                        subject = Convert.ToString(reader["subject"]),
                        description = Convert.ToString(reader["description"]),
                        date = reader["date"] is DBNull ? (long?)null : Convert.ToInt64(reader["date"]),
                        timeFrom = Convert.ToString(reader["timeFrom"]),
                        timeTo = Convert.ToString(reader["timeTo"]),
                        sourceProvider = reader["sourceProvider"] is DBNull ? (int?)null : Convert.ToInt32(reader["sourceProvider"]),
                        liveUrl = Convert.ToString(reader["liveUrl"]),
                        status = reader["status"] is DBNull ? (int?)null : Convert.ToInt32(reader["status"]),
                        playerUrl = Convert.ToString(reader["playerUrl"])
                    });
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
            return liveStreams;
        }

        /// <summary>
        /// The highest screen-capture app id stored, 0 when there is none; the server sends the
        /// apps above it.
        /// </summary>
        public int getMaxScreenCaptureAppId()
        {
            // MAX over an empty table yields NULL, read as DBNull, so an empty table gives 0; a
            // failed query gives 0 as well.
            object maxId = executeScalar("SELECT MAX(" + TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.Id + ") FROM " + SCREEN_CAPTURE_APPS_TABLE_NAME, new string[0], new object[0]);
            return (maxId == null || maxId is DBNull) ? 0 : Convert.ToInt32(maxId);
        }

        public void AddScreenCaptureApps(List<ScreenCaptureAppsResponse> apps)
        {
            foreach (ScreenCaptureAppsResponse app in apps)
            {
                // INSERT OR REPLACE works on the Id primary key, so an app that is sent again
                // overwrites its name. Each app is written on its own connection.
                executeNonQuery("INSERT OR REPLACE INTO " + SCREEN_CAPTURE_APPS_TABLE_NAME + " (" + TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.Id + ", " + TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.AppName + ") VALUES (@id, @appName)",
                    new string[] { "@id", "@appName" }, new object[] { app.Id, app.AppName ?? "" });
            }
        }

        public void deleteScreenCaptureApps()
        {
            executeNonQuery("DELETE FROM " + SCREEN_CAPTURE_APPS_TABLE_NAME, new string[0], new object[0]);
        }

        /// <summary>
        /// The names of the screen-capture apps the server listed.
        /// </summary>
        public List<string> getScreenCaptureAppNames()
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            List<string> appNames = new List<string>();
            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                command = Conn.CreateCommand();
                command.CommandText = "SELECT " + TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.AppName + " FROM " + SCREEN_CAPTURE_APPS_TABLE_NAME;
                command.CommandTimeout = 0;
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    appNames.Add(Convert.ToString(reader[TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.AppName]));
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
            return appNames;
        }

        /// <summary>
        /// The downloadable package with this name, or null.
        /// </summary>
        public TBL_ONLINE_PACKAGE getOnlinePackageByName(string name)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                command = Conn.CreateCommand();
                // LIMIT 1 returns a single row even if several share the name.
                command.CommandText = "SELECT * FROM " + ONLINE_PACKAGE_TABLE_NAME + " WHERE " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + " = @name LIMIT 1";
                command.CommandTimeout = 0;
                command.Parameters.AddWithValue("@name", name ?? "");
                SQLiteDataReader reader = command.ExecuteReader();

                TBL_ONLINE_PACKAGE onlinePackage = null;
                while (reader.Read())
                {
                    onlinePackage = new TBL_ONLINE_PACKAGE
                    {
                        Id = Convert.ToInt32(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.Id]),
                        package_name = Convert.ToString(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name]),
                        package_base_url = Convert.ToString(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_base_url]),
                        package_url = Convert.ToString(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_url]),
                        thumbnail = Convert.ToString(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.thumbnail]),
                        package_size = Convert.ToString(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_size]),
                        class_or_competition = Convert.ToString(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.class_or_competition]),
                        title_or_course = Convert.ToString(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.title_or_course]),
                        price = Convert.ToString(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.price]),
                        description = Convert.ToString(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.description]),
                        search_tags = Convert.ToString(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.search_tags]),
                        DownloadStatus = Convert.ToString(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.DownloadStatus]),
                        PackageLocalPath = Convert.ToString(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.PackageLocalPath]),
                        LicenseKey = Convert.ToString(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.LicenseKey])
                    };
                }
                reader.Close();
                return onlinePackage;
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
            return null;
        }

        /// <summary>
        /// Records a downloadable package (its name, base URL and local folder) unless one with
        /// this name is there.
        /// </summary>
        public bool addOnlinePackage(TBL_ONLINE_PACKAGE onlinePackage)
        {
            // An existing package with this name counts as success and is left unchanged;
            // getOnlinePackageByName opens its own connection for this check.
            if (getOnlinePackageByName(onlinePackage.package_name) != null)
                return true;
            // Only the name, base URL and local path are written. The other columns stay NULL and
            // read back as "" through Convert.ToString.
            return executeNonQuery("INSERT INTO " + ONLINE_PACKAGE_TABLE_NAME + " (" + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + ", " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_base_url + ", "
                + TBL_ONLINE_PACKAGE.COLUMN_NAMES.PackageLocalPath + ") VALUES (@name, @baseUrl, @localPath)",
                new string[] { "@name", "@baseUrl", "@localPath" }, new object[] { onlinePackage.package_name ?? "", onlinePackage.package_base_url ?? "", onlinePackage.PackageLocalPath ?? "" });
        }

        /// <summary>
        /// Reads the media row the reader is on, key and token decrypted.
        /// </summary>
        private MediaRecord readMediaRecord(SQLiteDataReader reader, string macAddress)
        {
            // The reader must be on a MEDIA_TABLE row that has every column read here, as SELECT *
            // gives.
            MediaRecord mediaRecord = new MediaRecord();
            mediaRecord.title = Convert.ToString(reader[MediaRecord.NAME]);
            mediaRecord.filePath = Convert.ToString(reader[MediaRecord.FILENAME]);
            // KEY and TOKEN are stored as Base64 of encrypted text and are decrypted with the key
            // string passed in.
            mediaRecord.key = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(Convert.ToString(reader[MediaRecord.KEY])), macAddress);
            mediaRecord.thumbname = Convert.ToString(reader[MediaRecord.THUMBNAME]);
            mediaRecord.token = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(Convert.ToString(reader[MediaRecord.TOKEN])), macAddress);
            // ENABLED is an integer flag, and any positive value reads as true.
            mediaRecord.enabled = Convert.ToInt32(reader[MediaRecord.ENABLED]) > 0;
            mediaRecord.courseName = Convert.ToString(reader[MediaRecord.CourseName]);
            mediaRecord.topicId = Convert.ToString(reader[MediaRecord.TopicId]);
            mediaRecord.type = Convert.ToString(reader[MediaRecord.TYPE]);
            mediaRecord.completedDuration = Convert.ToInt32(reader[MediaRecord.COMPLETED_DURATION]);
            mediaRecord.totalDuration = Convert.ToInt32(reader[MediaRecord.TOTAL_DURATION]);
            // A NULL Package_ID, meaning the media is not tied to a package, reads as 0.
            mediaRecord.PackageID = reader[MediaRecord.Package_ID] is DBNull ? 0 : Convert.ToInt32(reader[MediaRecord.Package_ID]);
            return mediaRecord;
        }

        /// <summary>
        /// Every media row. Empty when there are none or the query fails.
        /// </summary>
        public IEnumerable<MediaRecord> Get_media()
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            List<MediaRecord> mediaRecords = new List<MediaRecord>();
            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                command = Conn.CreateCommand();
                command.CommandText = "SELECT * FROM " + MEDIA_TABLE_NAME;
                command.CommandTimeout = 0;
                SQLiteDataReader reader = command.ExecuteReader();

                // Read once and passed to readMediaRecord for every row.
                string sMac = Utils.GetMACAddress();
                while (reader.Read())
                {
                    mediaRecords.Add(readMediaRecord(reader, sMac));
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
            return mediaRecords;
        }

        /// <summary>
        /// The media row of this file, or an empty record (no progress) when there is none.
        /// </summary>
        public MediaRecord getFileReadingStatus(string fileName)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            // Starts as an empty record, so when no row matches the caller gets that record
            // instead of null.
            MediaRecord mediaRecord = new MediaRecord();
            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                command = Conn.CreateCommand();
                command.CommandText = "SELECT * FROM " + MEDIA_TABLE_NAME + " WHERE " + MediaRecord.FILENAME + " = @fileName LIMIT 1";
                command.CommandTimeout = 0;
                command.Parameters.AddWithValue("@fileName", fileName ?? "");
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // Only rows with exactly this FILENAME match, and LIMIT 1 makes the loop run
                    // at most once.
                    mediaRecord = readMediaRecord(reader, Utils.GetMACAddress());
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
            return mediaRecord;
        }

        /// <summary>
        /// How many times this package file was read to the end; 0 when it has no row.
        /// </summary>
        public int getFileReviewCount(string fileName)
        {
            object reviewCount = executeScalar("SELECT " + MediaRecord.REVIEW_COUNT + " FROM " + MEDIA_TABLE_NAME + " WHERE " + MediaRecord.FILENAME + " = @fileName LIMIT 1",
                new string[] { "@fileName" }, new object[] { fileName ?? "" });
            return (reviewCount == null || reviewCount is DBNull) ? 0 : Convert.ToInt32(reviewCount);
        }

        /// <summary>
        /// Reading progress, 0 to 100, of the package files under this folder (a path relative to
        /// the package folder, as the media rows store them): completed over total duration.
        /// </summary>
        public int getReadingProgressForFolderPath(string folderPath)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            int progress = 0;
            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                command = Conn.CreateCommand();
                // Comparing substr with the prefix, instead of using LIKE, treats % and _ in the
                // folder path as ordinary characters. An empty folderPath has length 0, so substr
                // gives "", and every media row is counted.
                command.CommandText = "SELECT SUM(" + MediaRecord.COMPLETED_DURATION + ") AS completed, SUM(" + MediaRecord.TOTAL_DURATION + ") AS total FROM " + MEDIA_TABLE_NAME
                    + " WHERE substr(" + MediaRecord.FILENAME + ", 1, length(@folderPath)) = @folderPath";
                command.CommandTimeout = 0;
                command.Parameters.AddWithValue("@folderPath", folderPath ?? "");
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    long completed = reader["completed"] is DBNull ? 0 : Convert.ToInt64(reader["completed"]);
                    long total = reader["total"] is DBNull ? 0 : Convert.ToInt64(reader["total"]);
                    // No matching rows give NULL sums, which read as 0, and a zero total leaves
                    // progress at 0. Example: completed 90 and total 120 give 90*100/120 = 75;
                    // completed 150 and total 120 give 125, which is capped to 100. The division
                    // works on long values, so the result is rounded down.
                    if (total > 0)
                        progress = (int)Math.Min(100, completed * 100 / total);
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
            return progress;
        }

        /// <summary>
        /// The thumbnail path stored for this package file, "" when there is none.
        /// </summary>
        public string getThumbnailsPathForPackagedFile(string fileName)
        {
            // Convert.ToString turns both a failed query (null) and a NULL column into "".
            return Convert.ToString(executeScalar("SELECT " + MediaRecord.THUMBNAME + " FROM " + MEDIA_TABLE_NAME + " WHERE " + MediaRecord.FILENAME + " = @fileName LIMIT 1",
                new string[] { "@fileName" }, new object[] { fileName ?? "" }));
        }

        /// <summary>
        /// Number of distinct files of a web course that were opened (for the free-trial limit).
        /// </summary>
        public int CountMediaRecordsForACourse(string courseID)
        {
            // COUNT always returns a number; a failed query returns null, which Convert.ToInt32
            // turns into 0. Each FILENAME is counted once, however many rows share it.
            return Convert.ToInt32(executeScalar("SELECT COUNT(DISTINCT " + MediaRecord.FILENAME + ") FROM " + MEDIA_TABLE_NAME + " WHERE " + MediaRecord.CourseName + " = @courseName",
                new string[] { "@courseName" }, new object[] { courseID ?? "" }));
        }

        /// <summary>
        /// The ID of the imported package with this name and path, -1 when there is none.
        /// </summary>
        public int getPackageID(string name, string pkgPath)
        {
            // The name and path must both match exactly; -1 is also returned when the query fails.
            object id = executeScalar("SELECT " + Package.COLUMN_NAMES.ID + " FROM " + IMPORTED_PACKAGES_TABLE_NAME + " WHERE " + Package.COLUMN_NAMES.NAME + " = @name AND " + Package.COLUMN_NAMES.PATH + " = @path LIMIT 1",
                new string[] { "@name", "@path" }, new object[] { name ?? "", pkgPath ?? "" });
            return (id == null || id is DBNull) ? -1 : Convert.ToInt32(id);
        }

        public bool isPackageExists(string name, string pkgPath)
        {
            // A failed lookup also reads as not existing.
            return getPackageID(name, pkgPath) != -1;
        }

        /// <summary>
        /// How often each file of the package may be opened: -1 when the package sets no limit
        /// (App2.config OpenLimit applies) or is not imported, 0 for no limit.
        /// </summary>
        public int getPackageOpenLimit(string name, string pkgPath)
        {
            object openLimit = executeScalar("SELECT " + Package.COLUMN_NAMES.OPEN_LIMIT + " FROM " + IMPORTED_PACKAGES_TABLE_NAME + " WHERE " + Package.COLUMN_NAMES.NAME + " = @name AND " + Package.COLUMN_NAMES.PATH + " = @path LIMIT 1",
                new string[] { "@name", "@path" }, new object[] { name ?? "", pkgPath ?? "" });
            return (openLimit == null || openLimit is DBNull) ? -1 : Convert.ToInt32(openLimit);
        }

        /// <summary>
        /// Records an imported package unless one with the same name and path is there, and
        /// returns its ID (-1 on failure). Start and expiry dates are stored encrypted.
        /// </summary>
        public int addPackage(Package package)
        {
            // An already imported package returns its existing ID and nothing is written, so the
            // dates stored the first time are kept.
            int packageID = getPackageID(package.getName(), package.getPath());
            if (packageID != -1)
                return packageID;

            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                string sMac = Utils.GetMACAddress();
                command = Conn.CreateCommand();
                // OPEN_LIMIT is not written, so it takes its default of -1, which
                // getPackageOpenLimit reports as no limit set by the package.
                command.CommandText = "INSERT INTO " + IMPORTED_PACKAGES_TABLE_NAME + " (" + Package.COLUMN_NAMES.NAME + ", " + Package.COLUMN_NAMES.PATH + ", " + Package.COLUMN_NAMES.IMPORT_DATE + ", " + Package.COLUMN_NAMES.ENABLED + ", "
                    + Package.COLUMN_NAMES.STATUS + ", " + Package.COLUMN_NAMES.START_DATE + ", " + Package.COLUMN_NAMES.EXPIRY_DATE + ", " + Package.COLUMN_NAMES.COURSE_NAME + ") "
                    + "VALUES (@name, @path, @importDate, @enabled, @status, @startDate, @expiryDate, @courseName)";
                command.CommandTimeout = 0;
                command.Parameters.AddWithValue("@name", package.getName() ?? "");
                command.Parameters.AddWithValue("@path", package.getPath() ?? "");
                command.Parameters.AddWithValue("@importDate", package.getImportDate() ?? "");
                command.Parameters.AddWithValue("@enabled", package.isEnabled() ? 1 : 0);
                command.Parameters.AddWithValue("@status", package.getStatus() ?? "");
                // A null start or expiry date is encrypted as "", so the column holds encrypted
                // text rather than NULL. isPackageValidToOpenNew treats a blank decrypted date as
                // unset.
                command.Parameters.AddWithValue("@startDate", Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(package.getStartDate() ?? "", sMac)));
                command.Parameters.AddWithValue("@expiryDate", Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(package.getExpiryDate() ?? "", sMac)));
                command.Parameters.AddWithValue("@courseName", package.getCourseName() ?? "");
                command.ExecuteNonQuery();

                command = Conn.CreateCommand();
                // last_insert_rowid is kept per connection, so it has to run on the same Conn as
                // the INSERT to return the new ID.
                command.CommandText = "SELECT last_insert_rowid()";
                command.CommandTimeout = 0;
                return Convert.ToInt32(command.ExecuteScalar());
            }
            catch (SQLException e)
            {
                // -1 is the same value getPackageID uses for a package that is not found.
                return -1;
            }
            finally
            {
                Conn.Close();
                Conn = null;
                command = null;
            }
        }

        /// <summary>
        /// The imported package with this name and path, dates decrypted, or null.
        /// </summary>
        public Package getPackageFromDB(string name, string pkgPath)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                command = Conn.CreateCommand();
                command.CommandText = "SELECT * FROM " + IMPORTED_PACKAGES_TABLE_NAME + " WHERE " + Package.COLUMN_NAMES.NAME + " = @name AND " + Package.COLUMN_NAMES.PATH + " = @path LIMIT 1";
                command.CommandTimeout = 0;
                command.Parameters.AddWithValue("@name", name ?? "");
                command.Parameters.AddWithValue("@path", pkgPath ?? "");
                SQLiteDataReader reader = command.ExecuteReader();

                Package package = null;
                string sMac = Utils.GetMACAddress();
                // The dates are decrypted on the way out, and the ID is set after the Package is
                // constructed.
                while (reader.Read())
                {
                    package = new Package(Convert.ToString(reader[Package.COLUMN_NAMES.NAME]), Convert.ToString(reader[Package.COLUMN_NAMES.PATH]), Convert.ToString(reader[Package.COLUMN_NAMES.IMPORT_DATE]),
                        Convert.ToInt32(reader[Package.COLUMN_NAMES.ENABLED]) > 0, Convert.ToString(reader[Package.COLUMN_NAMES.STATUS]),
                        eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(Convert.ToString(reader[Package.COLUMN_NAMES.START_DATE])), sMac),
                        eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(Convert.ToString(reader[Package.COLUMN_NAMES.EXPIRY_DATE])), sMac),
                        Convert.ToString(reader[Package.COLUMN_NAMES.COURSE_NAME]));
                    package.setId(Convert.ToInt32(reader[Package.COLUMN_NAMES.ID]));
                }
                reader.Close();
                return package;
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
            return null;
        }

        /// <summary>
        /// Name and path of each imported package, by name.
        /// </summary>
        public List<Tuple<string, string>> getPackages()
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;
            List<Tuple<string, string>> packages = new List<Tuple<string, string>>();

            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                command = Conn.CreateCommand();
                // Sorted by name using SQLite's default binary comparison, which is
                // case-sensitive.
                command.CommandText = "SELECT " + Package.COLUMN_NAMES.NAME + ", " + Package.COLUMN_NAMES.PATH + " FROM " + IMPORTED_PACKAGES_TABLE_NAME + " ORDER BY " + Package.COLUMN_NAMES.NAME;
                command.CommandTimeout = 0;
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                    packages.Add(Tuple.Create(Convert.ToString(reader[Package.COLUMN_NAMES.NAME]), Convert.ToString(reader[Package.COLUMN_NAMES.PATH])));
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
            return packages;
        }

        /// <summary>
        /// Token and security key of the package, decrypted, under the keys "TOKEN" and
        /// "SECURITY_KEY". Empty when the package has no token.
        /// </summary>
        public Dictionary<string, string> GetPackageSKAndToken(string name, string pkgPath)
        {
            SQLiteConnection Conn = null;
            SQLiteCommand command = null;

            Dictionary<string, string> skAndToken = new Dictionary<string, string>();
            // Looked up first, on its own connection. For a package that is not imported it is -1,
            // and the query then looks for tokens tied to ID -1.
            int packageID = getPackageID(name, pkgPath);
            try
            {
                Conn = new SQLiteConnection(ConnectionString2);
                Conn.Open();

                command = Conn.CreateCommand();
                // LIMIT 1 takes one token row when the package has several.
                command.CommandText = "SELECT " + Token.COLUMN_NAMES.TOKEN + ", " + Token.COLUMN_NAMES.SECURITY_KEY + " FROM " + TOKENS_TABLE_NAME + " WHERE " + packageTokensCondition() + " LIMIT 1";
                command.CommandTimeout = 0;
                command.Parameters.AddWithValue("@packageID", packageID);
                SQLiteDataReader reader = command.ExecuteReader();

                string sMac = Utils.GetMACAddress();
                while (reader.Read())
                {
                    // The keys are the column-name constants, so callers read the values with
                    // Token.COLUMN_NAMES.TOKEN and Token.COLUMN_NAMES.SECURITY_KEY.
                    skAndToken[Token.COLUMN_NAMES.TOKEN] = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(Convert.ToString(reader[Token.COLUMN_NAMES.TOKEN])), sMac);
                    skAndToken[Token.COLUMN_NAMES.SECURITY_KEY] = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(Convert.ToString(reader[Token.COLUMN_NAMES.SECURITY_KEY])), sMac);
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
            return skAndToken;
        }

        /// <summary>
        /// The activation code (licence) of the package, decrypted; "" when it has none.
        /// </summary>
        public string GetPackageLicenseByPackageID(string name, string pkgPath)
        {
            // The parentheses keep the OR inside packageTokensCondition from binding with the AND
            // that follows. The <> '' test also leaves out NULL codes, since a comparison with
            // NULL is never true. No row or a failed query gives null, which Convert.ToString
            // turns into "".
            string activationCode = Convert.ToString(executeScalar("SELECT " + Token.COLUMN_NAMES.ActivationCode + " FROM " + TOKENS_TABLE_NAME + " WHERE (" + packageTokensCondition() + ") AND "
                + Token.COLUMN_NAMES.ActivationCode + " <> '' LIMIT 1", new string[] { "@packageID" }, new object[] { getPackageID(name, pkgPath) }));
            return activationCode == "" ? "" : eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(activationCode), Utils.GetMACAddress());
        }

        /// <summary>
        /// Removes an imported package and its media rows (tied to its ID, or stored under
        /// \name\). True when both statements ran.
        /// </summary>
        public bool deletePackageAndMedia(string name, string pkgPath)
        {
            int packageID = getPackageID(name, pkgPath);
            // The && runs the package DELETE only when the media DELETE succeeded. Example: the
            // name Physics removes media whose FILENAME starts with \Physics\, along with media
            // tied to the package ID. For a package that is not imported, the ID is -1: media
            // under \name\ are still removed, the second DELETE matches nothing, and the result is
            // true.
            return executeNonQuery("DELETE FROM " + MEDIA_TABLE_NAME + " WHERE " + MediaRecord.Package_ID + " = @packageID OR substr(" + MediaRecord.FILENAME + ", 1, length(@prefix)) = @prefix",
                    new string[] { "@packageID", "@prefix" }, new object[] { packageID, "\\" + name + "\\" })
                && executeNonQuery("DELETE FROM " + IMPORTED_PACKAGES_TABLE_NAME + " WHERE " + Package.COLUMN_NAMES.ID + " = @packageID", new string[] { "@packageID" }, new object[] { packageID });
        }
    }
}
