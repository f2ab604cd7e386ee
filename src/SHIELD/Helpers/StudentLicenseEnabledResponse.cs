namespace SHIELD.Helpers
{
    /// <summary>
    /// One licence of the server's CheckStudentBulkLicenseEnabled answer (Status 1 enabled,
    /// 2 blocked).
    /// </summary>
    public class StudentLicenseEnabledResponse
    {
        public int Status { get; set; }
        public string Message { get; set; }
        public long PkgDeviceConnectedToServerOn { get; set; }
        public string ActivationCode { get; set; }
    }
}
