namespace PELRARA
{
    /// <summary>
    /// A package copy that has not finished, one row of DB_Helper.TBL_COPY_STATUS.
    /// </summary>
    public class CopyStatus
    {
        public string packageName;
        public string packagePath;
        public int status;

        public CopyStatus(string packageName, string packagePath, int status)
        {
            this.packageName = packageName;
            this.packagePath = packagePath;
            this.status = status;
        }

        public static class COLUMN_NAMES
        {
            // Same names as the package columns: isPackageNameExistsUnSuccessfulCopy filters this
            // table on Package.COLUMN_NAMES.NAME.
            public static readonly string PKG_NAME = "Name";
            public static readonly string PKG_PATH = "Path";
            public static readonly string STATUS = "Status";
        }
    }
}
