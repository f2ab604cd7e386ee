/*
 * Reads and writes a local SQLite database through the Finisar.SQLite provider: the student
 * profile's login ID and password, media records with their playback progress, imported package
 * start and expiry dates, a metadata table of timestamps and device flags, and a table of package
 * copy statuses. Each method opens its own connection, builds the SQL text by concatenation with
 * embedded quotes doubled in text values, runs one statement and closes the connection in a
 * finally block. Key, token, password and package date columns hold Base64 text that is passed
 * through the eaft.decrypter helpers together with this machine's MAC address from
 * Utils.GetMACAddress. Failures are caught inside each method, some catching only SQLException,
 * and turned into a default such as null, false, 0 or -1. UpdateFileReadingData depends on
 * isFileExists and getReviewCount, each of which opens a further connection while the caller's is
 * still open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finisar.SQLite;
using System.IO;
using System.Windows.Controls;
using eaft.decrypter.utils;
using System.Net.NetworkInformation;

namespace PELRARA
{
    partial class DB_Helper
    {
        /// <summary>
        /// Returns the LOGIN_ID column of the profile table, or null when isProfileExits reports no
        /// profile, when the table has no rows, or when a SQLException is raised. The query has no
        /// WHERE clause and the loop overwrites result on every row, so with several profile rows
        /// the last one read is returned.
        /// </summary>
        public  string getStudentLoginID()
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            // Checked before the try block, so no connection is opened and the finally block does
            // not run when there is no profile.
            if (!isProfileExits())
            {
                return null;
            }

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                conn.Open();
                string result = null;
                // No filter is applied, so every profile row is read.
                string statement = "SELECT " + StudentProfile.COLUMN_NAMES.LOGIN_ID + " FROM " + PROFILE_TABLE_NAME + ";";
                command = conn.CreateCommand();
                command.CommandText = statement;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    result = dataReader[StudentProfile.COLUMN_NAMES.LOGIN_ID].ToString();
                }

                // The reader is closed before the connection is closed in the finally block, which
                // runs on the return path and on the caught-exception path alike.
                dataReader.Close();
                return result;

            }
            catch (SQLException)
            {

            }
            finally
            {
                conn.Close();
                conn = null;
                command = null;
            }
            // Reached only after a SQLException has been caught.
            return null;

        }
        /// <summary>
        /// Reads the stored PASSWORD value of the profile table, Base64-decodes it and decrypts it
        /// with the current MAC address. As with getStudentLoginID, the last row read wins when the
        /// table has several rows.
        /// </summary>
        public  string getStudentLoginPassword()
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            if (!isProfileExits())
            {
                return null;
            }

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);

                conn.Open();
                string tmpData = null;
                string statement = "SELECT " + StudentProfile.COLUMN_NAMES.PASSWORD + " FROM " + PROFILE_TABLE_NAME + ";";
                command = conn.CreateCommand();
                command.CommandText = statement;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();
                // tmpData stays null when the table has no rows.
                while (dataReader.Read())
                {
                    tmpData = dataReader[StudentProfile.COLUMN_NAMES.PASSWORD].ToString();
                }

                dataReader.Close();
                // There is no null check here, unlike the overload below; an empty table makes
                // Convert.FromBase64String receive null and throw ArgumentNullException, which the
                // SQLException handler does not catch, so it reaches the caller after the finally
                // block runs.
                string result = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(tmpData), Utils.GetMACAddress());
                return result;

            }
            catch (SQLException)
            {

            }
            finally
            {
                conn.Close();
                conn = null;
                command = null;
            }
            return null;

        }

        /// <summary>
        /// Same as the parameterless overload, but only rows whose LOGIN_ID equals studentLoginID
        /// are read, and null is returned when none match.
        /// </summary>
        public string getStudentLoginPassword(string studentLoginID)
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            if (!isProfileExits())
            {
                return null;
            }

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);

                conn.Open();
                string tmpData = null;
                // A null ID becomes an empty string and single quotes are doubled, so O'Neil is
                // written into the SQL as 'O''Neil'.
                string statement = "SELECT " + StudentProfile.COLUMN_NAMES.PASSWORD + " FROM " + PROFILE_TABLE_NAME + " where " + StudentProfile.COLUMN_NAMES.LOGIN_ID + "='" + (studentLoginID ?? "").Replace("'", "''") + "';";
                command = conn.CreateCommand();
                command.CommandText = statement;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    tmpData = dataReader[StudentProfile.COLUMN_NAMES.PASSWORD].ToString();
                }

                dataReader.Close();
                // Returns null when no row matched, before the Base64 decoding that would
                // otherwise fail on null.
                if (tmpData == null)
                    return null;
                // The stored Base64 text is decoded to bytes and decrypted with this machine's MAC
                // address.
                string result = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(tmpData), Utils.GetMACAddress());
                return result;

            }
            catch (SQLException)
            {

            }
            finally
            {
                conn.Close();
                conn = null;
                command = null;
            }
            return null;

        }

        /// <summary>
        /// Inserts one media row and returns true once ExecuteNonQuery completes; any exception,
        /// including one from encryption, returns false. The using blocks dispose the command and
        /// connection on both paths.
        /// </summary>
        public Boolean addMediaItemToDB(MediaRecord m)
        {
            try
            {
                using (var dbConnection = new Finisar.SQLite.SQLiteConnection(ConnectionString2))
                {
                    dbConnection.Open();
                    // Fetched once and used to encrypt both the key and the token of this record.
                    var macAddress = Utils.GetMACAddress();
                    // Text values are wrapped in double quotes with embedded double quotes
                    // doubled, so a title My "Best" Clip becomes "My ""Best"" Clip". Key and token
                    // are encrypted with the MAC address and stored as Base64; enabled is written
                    // as 1 or 0, and the numeric durations and package ID are also written inside
                    // quotes. Null text fields become empty strings.
                    var insertMediaRecord = @"INSERT INTO " + MEDIA_TABLE_NAME + "(" + MediaRecord.FILENAME + ", " + MediaRecord.NAME
                        + ", " + MediaRecord.THUMBNAME + ", " + MediaRecord.KEY + ", " +
                        MediaRecord.TOKEN + ", " + MediaRecord.ENABLED + ", "+
                        MediaRecord.CourseName + ", " + MediaRecord.TopicId + ", " + MediaRecord.TYPE + ", " +
                        MediaRecord.COMPLETED_DURATION + ", " + MediaRecord.TOTAL_DURATION + ", " + MediaRecord.Package_ID + ") VALUES (\""
                        + (m.filePath ?? "").Replace("\"", "\"\"") + "\", \"" + (m.title ?? "").Replace("\"", "\"\"") + "\", \"" + (m.thumbname ?? "").Replace("\"", "\"\"") + "\", \"" + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(m.key, macAddress)) + "\", \""
                        + Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac(m.token, macAddress)) + "\", \"" + (m.enabled ? 1 : 0) + "\",\""
                        + (m.courseName ?? "").Replace("\"", "\"\"") + "\",\"" + (m.topicId ?? "").Replace("\"", "\"\"") + "\",\"" + (m.type ?? "").Replace("\"", "\"\"") + "\",\"" + m.completedDuration + "\",\"" + m.totalDuration + "\",\"" + m.PackageID + "\");";
                    using (var command = new Finisar.SQLite.SQLiteCommand(insertMediaRecord, dbConnection))
                    {
                        command.ExecuteNonQuery();

                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                
            }
            return false;
            
        }


        /// <summary>
        /// Returns one MediaRecord per distinct course name, holding that course's summed completed
        /// duration and the decrypted key and token. Unlike the instance methods it builds its own
        /// connection string from DB_NAME with UTF-16 encoding.
        /// </summary>
        public static List<MediaRecord> GetCourseDuration()
        {

            var connectionString = "Data Source = " + DB_NAME + ";New=false;Version=1;UTF16Encoding=True;";
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;
            List<MediaRecord> mediaRecords = new List<MediaRecord>();

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(connectionString);

                conn.Open();
                // Key and token are not aggregated, so for each course group SQLite takes them
                // from one of the group's rows; only the SUM covers every row in the group.
                string statement = "SELECT " + MediaRecord.KEY + ", " + MediaRecord.TOKEN + ", SUM(" + MediaRecord.COMPLETED_DURATION + ") from " + MEDIA_TABLE_NAME + " group by " + MediaRecord.CourseName;
                command = conn.CreateCommand();
                command.CommandText = statement;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {

                    // Read inside the loop, so the MAC address is fetched again for each course
                    // row.
                    var macAddress = Utils.GetMACAddress();
                    var mediaRecord = new MediaRecord();
                    
                    mediaRecord.key = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(dataReader[MediaRecord.KEY].ToString()), macAddress);
                    mediaRecord.token = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(dataReader[MediaRecord.TOKEN].ToString()), macAddress);
                    // The column is read by the literal name SUM(CompletedDuration), which SQLite
                    // gives to the result only when MediaRecord.COMPLETED_DURATION is the text
                    // CompletedDuration, matching the expression written in the query.
                    mediaRecord.completedDuration = Convert.ToInt32(dataReader["SUM(CompletedDuration)"].ToString());
                    mediaRecords.Add(mediaRecord);
                }
            }
            catch (SQLException)
            {

            }
            finally
            {
                // Runs on success and after a SQLException; the list is returned in both cases, so
                // it can be empty or hold the records added before the failure.
                conn.Close();

                conn = null;
                command = null;
            }
            return mediaRecords;
        }

        /// <summary>
        /// Returns true when at least one media row has exactly this FILENAME value, compared
        /// case-sensitively. filePath must not be null: Replace would throw, and only SQLException
        /// is caught here.
        /// </summary>
        public  Boolean isMediaExists(string filePath)
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);

                conn.Open();
                string whereCondition = MediaRecord.FILENAME + " = '" + filePath.Replace("'", "''") + "'";
                // COUNT always yields one row, zero when nothing matches, so the loop body runs
                // once and returns from inside it.
                string statement = "SELECT COUNT(" + MediaRecord.NAME + ") AS rowcount FROM " + MEDIA_TABLE_NAME + " where " + whereCondition + ";";
                command = conn.CreateCommand();
                command.CommandText = statement;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    var count = Convert.ToInt32(dataReader["rowcount"]);
                    // The reader is closed before returning from inside the loop; the finally
                    // block then closes the connection.
                    dataReader.Close();
                    return count > 0;
                }
            }
            catch (SQLException)
            {

            }
            finally
            {
                conn.Close();

                conn = null;
                command = null;
            }
            // Reached only after a SQLException has been caught.
            return false;
        }

        /// <summary>
        /// Looks up a media row by file path, course name, topic ID and type together, all compared
        /// after lowercasing both sides, and returns it with key and token decrypted, or null when
        /// no row matches. An omitted optional argument is the empty string, which matches only
        /// rows whose column is empty, not rows where it is NULL, since lower(NULL) compared with
        /// '' is not true.
        /// </summary>
        public MediaRecord getMediaRecord(string filePath, string courseName = "", string topicId = "", string type = "")
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            var processedPath = filePath;
            // Single quotes are doubled so a path such as it's.mp4 is written into the SQL as
            // 'it''s.mp4'.
            if (processedPath.Contains("'"))
                processedPath = processedPath.Replace("'", "''"); //note - replacing single quote with two single quotes


            // Built outside the try block, so a null filePath, courseName, topicId or type throws
            // NullReferenceException straight to the caller before any connection is opened.
            string multiChoice = "lower(" + MediaRecord.FILENAME + ")='" + processedPath.ToLower() + "' and lower(" + MediaRecord.CourseName + ")='" + courseName.Replace("'", "''").ToLower() + "' and lower(" + MediaRecord.TopicId + ")='" + topicId.Replace("'", "''").ToLower() + "'" +
                " and lower(" + MediaRecord.TYPE + ")='" + type.Replace("'", "''").ToLower() + "'";


            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);

                conn.Open();
                MediaRecord mediaRecord = null;
                string statement = "SELECT * FROM " + MEDIA_TABLE_NAME + " where " + multiChoice + ";";
                command = conn.CreateCommand();
                command.CommandText = statement;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();
                

                // A new record is made on every row, so when several rows match, the last one read
                // is returned.
                while (dataReader.Read())
                {
                    mediaRecord = new MediaRecord();
                    var macAddress = Utils.GetMACAddress();

                    mediaRecord.title = dataReader[MediaRecord.NAME].ToString();
                    mediaRecord.filePath = dataReader[MediaRecord.FILENAME].ToString();
                    // Key and token are stored as Base64 of encrypted bytes and are decrypted with
                    // this machine's MAC address.
                    mediaRecord.key = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(dataReader[MediaRecord.KEY].ToString()), macAddress);
                    mediaRecord.thumbname = dataReader[MediaRecord.THUMBNAME].ToString();
                    mediaRecord.token = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(Convert.ToString(dataReader[MediaRecord.TOKEN])), macAddress);
                    // ENABLED holds 1 or 0, as written by addMediaItemToDB, and any value above
                    // zero reads as enabled.
                    mediaRecord.enabled = int.Parse(dataReader[MediaRecord.ENABLED].ToString()) > 0;
                    mediaRecord.courseName = dataReader[MediaRecord.CourseName].ToString();
                    mediaRecord.topicId = dataReader[MediaRecord.TopicId].ToString();
                    mediaRecord.completedDuration = Convert.ToInt32(dataReader[MediaRecord.COMPLETED_DURATION]);
                    mediaRecord.type = dataReader[MediaRecord.TYPE].ToString();
                    // PackageID and the review count are not read into the record.
                    mediaRecord.totalDuration = Convert.ToInt32(dataReader[MediaRecord.TOTAL_DURATION]);
                }
                dataReader.Close();
                return mediaRecord;
            }
            catch (SQLException)
            {

            }
            finally
            {
                conn.Close();

                conn = null;
                command = null;
            }
            return null;
        }

        /// <summary>
        /// Same existence check as isMediaExists, but it counts all rows and catches every
        /// exception, so a null file or a database error returns false rather than throwing.
        /// </summary>
        public Boolean isFileExists(string file)
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);

                conn.Open();
                string whereCondition = MediaRecord.FILENAME + " = '" + file.Replace("'", "''") + "'";
                string statement = "SELECT COUNT(*) AS rowcount FROM " + MEDIA_TABLE_NAME + " where " + whereCondition;
                command = conn.CreateCommand();
                command.CommandText = statement;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();
                int count = 0;
                // COUNT returns a single row, so count holds the number of matching rows.
                while (dataReader.Read())
                {
                     count = Convert.ToInt32(dataReader["rowcount"]);
                }
                dataReader.Close();
                return count > 0;
            }
            catch (Exception e)
            {
                
            }
            finally
            {
                conn.Close();

                conn = null;
                command = null;
            }
            return false;
        }

        /// <summary>
        /// Computes the review count to store for a file; it does not write anything itself. It
        /// returns -1 when the file has no media row or on any error, otherwise the stored
        /// ReviewCount, plus one when viewedDuration equals totDuration. For example, with a stored
        /// count of 2, viewing 300 of 300 gives 3 and viewing 150 of 300 gives 2.
        /// </summary>
        public int getReviewCount(string fileName, int totDuration, int viewedDuration)
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                conn.Open();
                int reviewCount = -1;
                // isFileExists opens its own second connection while this one is still open.
                if (isFileExists(fileName))
                {
                    string query = " WHERE " + MediaRecord.FILENAME + " ='" + fileName.Replace("'", "''") + "'";
                    // The column is named ReviewCount here, while UpdateFileReadingData writes
                    // MediaRecord.REVIEW_COUNT; the increment only carries over between calls if
                    // both name the same column.
                    string statement = "SELECT ReviewCount as reviewCount FROM " + MEDIA_TABLE_NAME + query;
                    command = conn.CreateCommand();
                    command.CommandText = statement;
                    command.CommandTimeout = 0;
                    Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();
                    while (dataReader.Read())
                    {
                        // With several rows sharing the file name, the last row's count is used. A
                        // NULL count cannot be converted and leads to the -1 in the catch block.
                        reviewCount = Convert.ToInt32(dataReader["reviewCount"]);
                    }
                    dataReader.Close();
                    // The comparison is exact, so a viewed duration of 299 out of 300 does not add
                    // a review.
                    if (viewedDuration == totDuration)
                    {
                        return reviewCount += 1;
                    }
                }
                return reviewCount;
            }
            catch (Exception e)
            {
                return -1;
            }
            finally
            {
                conn.Close();

                conn = null;
                command = null;
            }
        }

        /// <summary>
        /// Overwrites the total duration, completed duration and review count of every media row
        /// with this file name, returning true after the update and false when the file is unknown
        /// or an error occurs.
        /// </summary>
        public Boolean UpdateFileReadingData(string fileName, int totDuration, int viewedDuration)
        {

            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);

                conn.Open();

                // Existence is checked here, and getReviewCount checks it again on its own
                // connection.
                if (isFileExists(fileName))
                {


                    string query = " WHERE " + MediaRecord.FILENAME +" ='" + fileName.Replace("'", "''")+"'";
                    // Must run before the UPDATE so it reads the count stored before this call. rc
                    // is written as returned, so each call with viewedDuration equal to
                    // totDuration adds one: two calls with (300, 300) on a stored count of 2 leave
                    // 4.
                    int rc = getReviewCount(fileName, totDuration, viewedDuration);
                    // The durations and rc are integers and are written unquoted.
                    string statement = "UPDATE " + MEDIA_TABLE_NAME + " SET "+ MediaRecord.TOTAL_DURATION+" = " + totDuration +", "+
                        MediaRecord.COMPLETED_DURATION + " = " + viewedDuration +", " + MediaRecord.REVIEW_COUNT + " = " + rc + query ;
                    command = conn.CreateCommand();
                    command.CommandText = statement;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                return false;
            }
            finally
            {
                conn.Close();

                conn = null;
                command = null;
            }

        }

        /// <summary>
        /// Get digified reading form course contents
        /// </summary>
        /// <returns>Reading Score</returns>
        public float GetReadingScore()
        {
            // Computes completed time as a percentage of total time over all media rows. The * 1.0
            // turns the sums into a real division, since integer division of 450 by 900 would give
            // 0; with those sums SQLite returns 50.0. Convert.ToInt32 then rounds the two-decimal
            // value to a whole number, so 66.67 comes back as 67. An empty table or a zero total
            // makes SQLite return NULL, which cannot be converted, so the catch returns 0.
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                conn.Open();
                float readingScore = 0;
                string query = "SELECT ROUND((SUM(completedDuration) * 1.0 / sum(TotalDuration)) * 100, 2) as ReadingScore from " + MEDIA_TABLE_NAME;
                command = conn.CreateCommand();
                command.CommandText = query;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();

                while (dataReader.Read())
                {
                    readingScore = Convert.ToInt32(dataReader["ReadingScore"]);
                }
                dataReader.Close();
                return readingScore;
            }
            catch (Exception e)
            {
                return 0;
            }
            finally
            {
                conn.Close();

                conn = null;
                command = null;
            }
        }



        /// <summary>
        /// Get digified reading form course contents
        /// </summary>
        /// <returns>Reading Score</returns>
        public float GetReadingScoreByMIMEType()
        {
            // Runs the same query text as GetReadingScore, over all media rows with no filter on
            // type, so both methods return the same value for the same data.
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                conn.Open();
                float readingScore = 0;
                string query = "SELECT ROUND((SUM(completedDuration) * 1.0 / sum(TotalDuration)) * 100, 2) as ReadingScore from " + MEDIA_TABLE_NAME;
                command = conn.CreateCommand();
                command.CommandText = query;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();

                while (dataReader.Read())
                {
                    readingScore = Convert.ToInt32(dataReader["ReadingScore"]);
                }
                dataReader.Close();
                return readingScore;
            }
            catch (Exception e)
            {
                return 0;
            }
            finally
            {
                conn.Close();
                conn = null;
                command = null;
            }
        }

        /// <summary>
        /// Returns a two-item list, start date then expiry date, each formatted as dd-MM-yyyy in
        /// local time, or an empty string for a date that is missing or zero. Returns null on any
        /// error, including decryption or number parsing.
        /// </summary>
        public List<string> getStartNExpiryDate(string name, string pkgPath)
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                conn.Open();
                List<string> retStrings = new List<string>();

                // Both stay 0 when the package is not found, which leads to two empty strings
                // rather than null.
                double startDateMSeconds = 0;
                double expiryDateMSeconds = 0;
                string strStartDate = "";
                string strExpirydate = "";
                if (isPackageExists(name, pkgPath))
                {
                    // Every imported package row is read and matched in code, rather than with a
                    // WHERE clause, so the paths can be compared after normalisation.
                    string statement = "SELECT ExpiryDate as ExpiryDate, StartDate as StartDate, Path, Name FROM " + IMPORTED_PACKAGES_TABLE_NAME;
                    command = conn.CreateCommand();
                    command.CommandText = statement;
                    command.CommandTimeout = 0;
                    Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();
                    while (dataReader.Read())
                    {
                        // GetFullPath makes relative and absolute forms of the same path compare
                        // equal. Only the first match is used. Packages named in one PkgInfo share a
                        // path, so the name must match too.
                        if (Path.GetFullPath((dataReader["Path"]).ToString()) == Path.GetFullPath(pkgPath) && dataReader["Name"].ToString() == name)
                        {
                            var macAddress = Utils.GetMACAddress();
                            var startDate = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(dataReader[Package.COLUMN_NAMES.START_DATE].ToString()), macAddress);
                            var expiryDate = eaft.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(dataReader[Package.COLUMN_NAMES.EXPIRY_DATE].ToString()), macAddress);
                            startDateMSeconds = startDate == "" ? 0 : Convert.ToDouble(startDate);
                            expiryDateMSeconds = expiryDate == "" ? 0 : Convert.ToDouble(expiryDate);
                            break;
                        }
                    }
                    dataReader.Close();
                }

                // Milliseconds are divided by 1000 and added as seconds to the UTC epoch before
                // converting to local time, so 86400000 becomes 86400 seconds, one day after the
                // epoch.
                if (startDateMSeconds != 0 && expiryDateMSeconds != 0)
                {
                    System.DateTime myDateTimeExp = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
                    myDateTimeExp = myDateTimeExp.AddSeconds(expiryDateMSeconds / 1000).ToLocalTime();
                    System.DateTime myDateTimeSt = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
                    myDateTimeSt = myDateTimeSt.AddSeconds(startDateMSeconds / 1000).ToLocalTime();
                    strExpirydate = myDateTimeExp.ToString("dd-MM-yyyy");
                    strStartDate = myDateTimeSt.ToString("dd-MM-yyyy");
                }
                else if (startDateMSeconds == 0 && expiryDateMSeconds != 0)
                {
                    System.DateTime myDateTimeExp = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
                    myDateTimeExp = myDateTimeExp.AddSeconds(expiryDateMSeconds / 1000).ToLocalTime();
                    strExpirydate = myDateTimeExp.ToString("dd-MM-yyyy");
                    strStartDate = "";
                }
                else if (startDateMSeconds != 0 && expiryDateMSeconds == 0)
                {
                    System.DateTime myDateTimeSt = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
                    myDateTimeSt = myDateTimeSt.AddSeconds(startDateMSeconds / 1000).ToLocalTime();
                    strExpirydate = "";
                    strStartDate = myDateTimeSt.ToString("dd-MM-yyyy");
                }
                else if (startDateMSeconds == 0 && expiryDateMSeconds == 0)
                {
                    strExpirydate = "";
                    strStartDate = "";
                }
                else
                {
                    strExpirydate = "N/A";
                    strStartDate = "N/A";
                }

                // Callers rely on this order: index 0 is the start date and index 1 the expiry
                // date.
                retStrings.Add(strStartDate);
                retStrings.Add(strExpirydate);

                return retStrings;
            }
            catch (Exception e)
            {
                return null;
            }
            finally
            {
                conn.Close();
                conn = null;
                command = null;
            }
        }
        /// <summary>
        /// Returns the number of rows in the imported packages table, read from ExecuteScalar, or 0
        /// on any error.
        /// </summary>
        public int getPackageCount()
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);

                conn.Open();
                string statement = "SELECT COUNT(*) FROM " + IMPORTED_PACKAGES_TABLE_NAME;
                command = conn.CreateCommand();
                command.CommandText = statement;
                command.CommandTimeout = 0;
                return Convert.ToInt32(command.ExecuteScalar());

            }
            catch (Exception e)
            {
                return 0;
            }
            finally
            {
                conn.Close();
                conn = null;
                command = null;
            }
        }



        /// <summary>
        /// Loads the first row of the metadata table into a TBL_METADATA. Returns null only when
        /// the failure happens before the object is created, such as when the connection cannot be
        /// opened; an empty table returns an object holding default values.
        /// </summary>
        public TBL_METADATA getMetaData()
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;
            TBL_METADATA tbl_metadata = null;

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                conn.Open();

                string statement = "SELECT * FROM " + sTBL_METADATA;
                command = conn.CreateCommand();
                command.CommandText = statement;
                command.CommandTimeout = 0;
                // Created before reading, so a conversion error partway through the row returns an
                // object whose earlier fields are filled and later ones keep their defaults.
                tbl_metadata = new TBL_METADATA();
                Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();
                // The break after the first row means only that row is used.
                while (dataReader.Read())
                {
                    // float.Parse uses the current culture, so the stored version text must use
                    // its decimal separator.
                    tbl_metadata.AppVersion = float.Parse(Convert.ToString(dataReader[TBL_METADATA.COLUMN_NAMES.AppVersion]));
                    tbl_metadata.IsDeviceEnabled = Convert.ToBoolean(dataReader[TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled]);
                    tbl_metadata.DeviceConnectedToServerOn = Convert.ToString(dataReader[TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn]);
                    tbl_metadata.LastDataUploadDate = Convert.ToString(dataReader[TBL_METADATA.COLUMN_NAMES.LastDataUploadDate]);
                    tbl_metadata.LastDataDownloadDate = Convert.ToString(dataReader[TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate]);
                    tbl_metadata.IsLocalMacAddressUpdated = Convert.ToBoolean(dataReader[TBL_METADATA.COLUMN_NAMES.IsLocalMacAddressUpdated]);
                    tbl_metadata.ServerMacAddressUpdateStatus = Convert.ToInt32(dataReader[TBL_METADATA.COLUMN_NAMES.ServerMacAddressUpdateStatus]);
                    tbl_metadata.HDMI_VGA_Enabled = Convert.ToBoolean(dataReader[TBL_METADATA.COLUMN_NAMES.HDMI_VGA_Enabled]);
                    tbl_metadata.Max_Screen_Size = Convert.ToInt32(dataReader[TBL_METADATA.COLUMN_NAMES.Max_Screen_Size]);
                    break;
                }
                dataReader.Close();
            }
            catch (Exception e)
            {
                // The error is logged through Utils.LogFile and not rethrown.
                Utils.LogFile(e.Message, e.ToString());
            }
            finally
            {
                conn.Close();
                conn = null;
                command = null;
            }
            return tbl_metadata;
        }

        /// <summary>
        /// Reads DeviceConnectedToServerOn from the first metadata row as milliseconds since the
        /// Unix epoch and returns it as a local dd-MM-yyyy date. Returns null when there is no row,
        /// the value is empty or zero, or an error occurs.
        /// </summary>
        public string getDeviceConnectedToServerOn()
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                conn.Open();

                double deviceConnectedOnMseconds = 0;
                string deviceConnectedOnDate = null;
                string sql = "SELECT " + TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn + " FROM " + sTBL_METADATA;
                command = conn.CreateCommand();
                command.CommandText = sql;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    var deviceConnectedOn = dataReader[TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn].ToString();
                    // Unlike the package dates, this value is parsed directly with no Base64
                    // decoding or decryption.
                    deviceConnectedOnMseconds = deviceConnectedOn == "" ? 0 : Convert.ToDouble(deviceConnectedOn);
                    break;
                }
                dataReader.Close();
                if (deviceConnectedOnMseconds != 0)
                {
                    System.DateTime myDateTimeExp = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
                    // Milliseconds are divided by 1000 and added as seconds to the UTC epoch, then
                    // converted to local time.
                    myDateTimeExp = myDateTimeExp.AddSeconds(deviceConnectedOnMseconds / 1000).ToLocalTime();
                    deviceConnectedOnDate = myDateTimeExp.ToString("dd-MM-yyyy");
                }
                return deviceConnectedOnDate;
            }
            catch (Exception e)
            {
                return null;
            }
            finally
            {
                conn.Close();
                conn = null;
                command = null;
            }
        }

        /// <summary>
        /// Returns the same DeviceConnectedToServerOn value as getDeviceConnectedToServerOn, as raw
        /// milliseconds, with 0 standing for no row, an empty value or an error.
        /// </summary>
        public double getDeviceConnectedToServerOn_mSec()
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);

                conn.Open();
                double deviceConnectedOnMseconds = 0;
               
                string statement = "SELECT " + TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn + " FROM " + sTBL_METADATA;
                command = conn.CreateCommand();
                command.CommandText = statement;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    var deviceConnectedOn = dataReader[TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn].ToString();
                    deviceConnectedOnMseconds = deviceConnectedOn == "" ? 0 : Convert.ToDouble(deviceConnectedOn);
                    break;
                }
                dataReader.Close();
                return deviceConnectedOnMseconds;
            }
            catch (Exception e)
            {
                return 0;
            }
            finally
            {
                conn.Close();
                conn = null;
                command = null;
            }
        }

        /// <summary>
        /// Returns LastPlayerParamsSyncedOn from the first metadata row in milliseconds, with 0 for
        /// no row, an empty value or an error. getMetaData does not load this column.
        /// </summary>
        public double getLastPlayerParamsSyncedOn_mSec()
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);

                conn.Open();
                double lastPlayerParamsSyncedOnMseconds = 0;

                string statement = "SELECT " + TBL_METADATA.COLUMN_NAMES.LastPlayerParamsSyncedOn + " FROM " + sTBL_METADATA;
                command = conn.CreateCommand();
                command.CommandText = statement;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    var lastPlayerParamsSyncedOn = dataReader[TBL_METADATA.COLUMN_NAMES.LastPlayerParamsSyncedOn].ToString();
                    lastPlayerParamsSyncedOnMseconds = lastPlayerParamsSyncedOn == "" ? 0 : Convert.ToDouble(lastPlayerParamsSyncedOn);
                    break;
                }
                dataReader.Close();
                return lastPlayerParamsSyncedOnMseconds;
            }
            catch (Exception e)
            {
                return 0;
            }
            finally
            {
                conn.Close();
                conn = null;
                command = null;
            }
        }

        /// <summary>
        /// Reads PkgDeviceConnectedToServerOn from the tokens table rather than the metadata table;
        /// LIMIT 1 restricts the result to one row. Returns 0 when there are no tokens, the value
        /// is empty, or an error occurs.
        /// </summary>
        public double getPkgDeviceConnectedToServerOn_mSec()
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);

                conn.Open();
                double deviceConnectedOnMseconds = 0;

                string statement = "SELECT " + Token.COLUMN_NAMES.PkgDeviceConnectedToServerOn + " FROM " + TOKENS_TABLE_NAME + " LIMIT 1 ";
                command = conn.CreateCommand();
                command.CommandText = statement;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    var deviceConnectedOn = dataReader[Token.COLUMN_NAMES.PkgDeviceConnectedToServerOn].ToString();
                    deviceConnectedOnMseconds = deviceConnectedOn == "" ? 0 : Convert.ToDouble(deviceConnectedOn);
                    break;
                }
                dataReader.Close();
                return deviceConnectedOnMseconds;
            }
            catch (Exception e)
            {
                return 0;
            }
            finally
            {
                conn.Close();
                conn = null;
                command = null;
            }
        }


        /// <summary>
        /// Returns LastDataUploadDate from the first metadata row as a millisecond number, or 0
        /// when there is no row, the value is empty or an error occurs.
        /// </summary>
        public double getLastDataUploadDate_mSec()
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);

                conn.Open();
                double LastDataUploadDateMseconds = 0;

                string statement = "SELECT " + TBL_METADATA.COLUMN_NAMES.LastDataUploadDate + " FROM " + sTBL_METADATA;
                command = conn.CreateCommand();
                command.CommandText = statement;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    var LastDataUploadDate = dataReader[TBL_METADATA.COLUMN_NAMES.LastDataUploadDate].ToString();
                    LastDataUploadDateMseconds = LastDataUploadDate == "" ? 0 : Convert.ToDouble(LastDataUploadDate);
                    break;
                }
                dataReader.Close();
                return LastDataUploadDateMseconds;
            }
            catch (Exception e)
            {
                return 0;
            }
            finally
            {
                conn.Close();
                conn = null;
                command = null;
            }
        }

        /// <summary>
        /// Returns LastDataDownloadDate from the first metadata row as a millisecond number, or 0
        /// when there is no row, the value is empty or an error occurs.
        /// </summary>
        public double getLastDataDownloadDate_mSec()
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);

                conn.Open();
                double LastDataDownloadDateMseconds = 0;

                string statement = "SELECT " + TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate + " FROM " + sTBL_METADATA;
                command = conn.CreateCommand();
                command.CommandText = statement;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    var LastDataDownloadDate = dataReader[TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate].ToString();
                    LastDataDownloadDateMseconds = LastDataDownloadDate == "" ? 0 : Convert.ToDouble(LastDataDownloadDate);
                    break;
                }
                dataReader.Close();
                return LastDataDownloadDateMseconds;
            }
            catch (Exception e)
            {
                return 0;
            }
            finally
            {
                conn.Close();
                conn = null;
                command = null;
            }
        }

        /// <summary>
        /// Inserts one copy-status row for a package. Errors are swallowed, so the caller cannot
        /// tell whether the row was written. There is no duplicate check, so the same package can
        /// be added more than once.
        /// </summary>
        public void AddCopyStatus(CopyStatus cs)
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                conn.Open();

                // Name and path are double-quoted with embedded double quotes doubled and nulls
                // written as empty strings; status is an integer and goes in unquoted.
                string statement = "INSERT INTO " + TBL_COPY_STATUS + "(" + CopyStatus.COLUMN_NAMES.PKG_NAME + ", " +
                    CopyStatus.COLUMN_NAMES.PKG_PATH + ", " + CopyStatus.COLUMN_NAMES.STATUS + ") VALUES (\"" + (cs.packageName ?? "").Replace("\"", "\"\"") + "\", \"" + (cs.packagePath ?? "").Replace("\"", "\"\"") + "\"," + cs.status + ");";
                command = conn.CreateCommand();
                command.CommandText = statement;
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
            }
            finally
            {
                conn.Close();
                conn = null;
                command = null;
            }
        }

        /// <summary>
        /// Deletes every copy-status row whose package name equals pkgName, so duplicate rows added
        /// by AddCopyStatus are all removed together. A null name or a database error is swallowed
        /// and nothing is deleted.
        /// </summary>
        public void DeleteCopyStatus(string pkgName)
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                conn.Open();

                string statement = "delete from " + TBL_COPY_STATUS + " where " + CopyStatus.COLUMN_NAMES.PKG_NAME + " = '" + pkgName.Replace("'", "''") + "';";
                command = conn.CreateCommand();
                command.CommandText = statement;
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
            }
            finally
            {
                conn.Close();
                conn = null;
                command = null;
            }
        }

        /// <summary>
        /// Returns every row of the copy-status table, whatever its status value, as CopyStatus
        /// objects. Returns an empty list for an empty table and null on any error, including a
        /// status that cannot be converted to an integer.
        /// </summary>
        public List<CopyStatus> GetUnsuccessfulCopyPackages()
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                conn.Open();
                List<CopyStatus>  css = new List<CopyStatus>();
                string statement = "SELECT * FROM " + TBL_COPY_STATUS + " ;";
                command = conn.CreateCommand();
                command.CommandText = statement;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    var name = dataReader[CopyStatus.COLUMN_NAMES.PKG_NAME].ToString();
                    var path = dataReader[CopyStatus.COLUMN_NAMES.PKG_PATH].ToString();
                    int status = Convert.ToInt32(dataReader[CopyStatus.COLUMN_NAMES.STATUS]);

                    CopyStatus cs = new CopyStatus(name, path, status);

                    css.Add(cs);

                }
                dataReader.Close();
                return css;
            }
            catch (Exception e)
            {
                return null;
            }
            finally
            {
                conn.Close();
                conn = null;
                command = null;
            }
        }

        /// <summary>
        /// Returns true when the copy-status table has a row with this name. The filter uses
        /// Package.COLUMN_NAMES.NAME, while AddCopyStatus writes CopyStatus.COLUMN_NAMES.PKG_NAME,
        /// so the lookup matches rows written by AddCopyStatus only when both constants name the
        /// same column.
        /// </summary>
        public bool isPackageNameExistsUnSuccessfulCopy(string name)
        {
            Finisar.SQLite.SQLiteConnection conn = null;
            Finisar.SQLite.SQLiteCommand command = null;

            try
            {
                conn = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                conn.Open();
                // Single quotes in the name are doubled, so a null name throws here and ends in
                // the catch block.
                string whereCondition = Package.COLUMN_NAMES.NAME + " = '" + name.Replace("'", "''") + "'";
                string statement = "SELECT COUNT(*) AS rowcount FROM " + TBL_COPY_STATUS + " where " + whereCondition;
                command = conn.CreateCommand();
                command.CommandText = statement;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader dataReader = command.ExecuteReader();
                int count = 0;
                while (dataReader.Read())
                {
                    count = Convert.ToInt32(dataReader["rowcount"]);
                }
                dataReader.Close();
                return count > 0;
            }
            catch (Exception e)
            {
            }
            finally
            {
                conn.Close();
                conn = null;
                command = null;
            }
            // Reached after any caught exception, so an error reads the same as a missing package.
            return false;
        }
    }
}
