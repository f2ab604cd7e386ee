/*
 * Holds one student's profile in fields that the constructor sets once and getters only read, so
 * an instance never changes after it is built. COLUMN_NAMES gives the profile table's column name
 * for each field.
 */
namespace PELRARA
{
    /// <summary>
    /// The signed-in student, one row of DB_Helper.PROFILE_TABLE_NAME. The password is held in
    /// plain text here and stored encrypted.
    /// </summary>
    public class StudentProfile
    {
        private string loginID;
        private string name;
        private string emailID;
        private string mobileNo;
        private string profilePic;
        private string password;

        /// <summary>
        /// Nothing is checked here, so null or empty values are kept just as they are passed.
        /// </summary>
        public StudentProfile(string loginID, string name, string emailID, string mobileNo, string profilePic, string password)
        {
            this.loginID = loginID;
            this.name = name;
            this.emailID = emailID;
            this.mobileNo = mobileNo;
            this.profilePic = profilePic;
            this.password = password;
        }

        public string getLoginID()
        {
            return loginID;
        }

        public string getName()
        {
            return name;
        }

        public string getEmailID()
        {
            return emailID;
        }

        public string getMobileNo()
        {
            return mobileNo;
        }

        public string getProfilePic()
        {
            return profilePic;
        }

        public string getPassword()
        {
            return password;
        }

        /// <summary>
        /// Each entry names the profile table column for the field of the same name, in the same
        /// order as the constructor's parameters.
        /// </summary>
        public static class COLUMN_NAMES
        {
            public static readonly string LOGIN_ID = "LoginID";
            public static readonly string NAME = "Name";
            public static readonly string EMAIL_ID = "EmailID";
            public static readonly string MOBILE_NO = "MobileNo";
            public static readonly string PROFILE_PIC = "ProfilePic";
            public static readonly string PASSWORD = "Password";
        }
    }
}
