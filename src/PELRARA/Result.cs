namespace PELRARA
{
    /// <summary>
    /// Outcome of a check shown to the user: a code, and for errors a caption and message.
    /// A resultCode of 0 is neither OK nor ERROR (no usable data).
    /// </summary>
    public class Result
    {
        public int resultCode;
        public string Caption;
        public string Message;
        public string SpecialTag;

        public enum RESULT_CODE
        {
            OK = 1,
            ERROR = -1
        }
    }

    /// <summary>
    /// Licence status codes of the server's CheckStudentBulkLicenseEnabled answer.
    /// </summary>
    public enum StudentLicenseacceptResult
    {
        Accepted = 1
    }

    /// <summary>
    /// Status codes of the server's updateMacAddress answer, also kept in the metadata row
    /// (0 there means not asked yet).
    /// </summary>
    public enum ServerMacAddressUpdateStatusCode
    {
        MacAddressNotFound = 1,
        MacAddressUpdated = 2,
        MacAddressUpdated_MacAddressNotFound = 3
    }
}
