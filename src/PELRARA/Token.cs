namespace PELRARA
{
    /// <summary>
    /// Column names of DB_Helper.TOKENS_TABLE_NAME. TOKEN, SECURITY_KEY and ActivationCode are
    /// stored encrypted; CourseName and StudentId as plain text; IsLicenseEnabled as
    /// "True"/"False".
    /// </summary>
    public class Token
    {
        public static class COLUMN_NAMES
        {
            public static readonly string TOKEN = "TOKEN";
            public static readonly string SECURITY_KEY = "SECURITY_KEY";
            public static readonly string ActivationCode = "ActivationCode";
            public static readonly string CourseName = "CourseName";
            public static readonly string StudentId = "StudentId";
            public static readonly string IsLicenseEnabled = "IsLicenseEnabled";
            public static readonly string PkgDeviceConnectedToServerOn = "PkgDeviceConnectedToServerOn";
            public static readonly string PackageID = "PackageID";
        }
    }
}
