/*
 * Holds one imported package's fields, read back through getter methods. Every field is set once
 * in the constructor except the id, which only the internal setId changes.
 */
namespace PELRARA
{
    /// <summary>
    /// An imported package, one row of DB_Helper.IMPORTED_PACKAGES_TABLE_NAME. Start and expiry
    /// dates are milliseconds since the epoch as text ("" when not set); the table stores them
    /// encrypted.
    /// </summary>
    public class Package
    {
        /// <summary>
        /// Not taken by the constructor, so it stays 0 until setId assigns it. AddPackage uses the
        /// id returned by db.addPackage instead.
        /// </summary>
        private int id;
        private string name;
        private string path;
        private string importDate;
        private bool enabled;
        private string status;
        /// <summary>
        /// Holds the PkgInfo attribute text as given after trimming, for example "1735689600000",
        /// or "" when the attribute is empty or absent.
        /// </summary>
        private string startDate;
        private string expiryDate;
        /// <summary>
        /// AddPackage passes "" here.
        /// </summary>
        private string courseName;

        public Package(string name, string path, string importDate, bool enabled, string status, string startDate, string expiryDate, string courseName)
        {
            this.name = name;
            this.path = path;
            this.importDate = importDate;
            // AddPackage creates every package enabled, with status "Imported".
            this.enabled = enabled;
            this.status = status;
            this.startDate = startDate;
            this.expiryDate = expiryDate;
            this.courseName = courseName;
        }

        public int getId()
        {
            return id;
        }

        internal void setId(int id)
        {
            this.id = id;
        }

        public string getName()
        {
            return name;
        }

        public string getPath()
        {
            return path;
        }

        public string getImportDate()
        {
            return importDate;
        }

        public bool isEnabled()
        {
            return enabled;
        }

        public string getStatus()
        {
            return status;
        }

        public string getStartDate()
        {
            return startDate;
        }

        public string getExpiryDate()
        {
            return expiryDate;
        }

        public string getCourseName()
        {
            return courseName;
        }

        /// <summary>
        /// Column names of the package table. OPEN_LIMIT has no matching field in this class.
        /// </summary>
        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string NAME = "Name";
            public static readonly string PATH = "Path";
            public static readonly string IMPORT_DATE = "ImportDate";
            public static readonly string ENABLED = "Enabled";
            public static readonly string STATUS = "Status";
            public static readonly string START_DATE = "StartDate";
            public static readonly string EXPIRY_DATE = "ExpiryDate";
            public static readonly string COURSE_NAME = "CourseName";
            // Per-file open limit of the package: -1 means the App2.config OpenLimit applies,
            // 0 means no limit.
            public static readonly string OPEN_LIMIT = "OpenLimit";
        }
    }
}
