/*
 * Shapes a user profile response in which UserData wraps a Data record with a status flag. gender
 * and user_image are typed object, so they accept a value of any type.
 */
namespace SHIELD.Model
{
    public class Data
    {
        public string user_email { get; set; }
        public object gender { get; set; }
        public int user_id { get; set; }
        public string city { get; set; }
        public object user_image { get; set; }
        public string user_name { get; set; }
        public string dob { get; set; }
        public string course { get; set; }
        public string state { get; set; }
        /// <summary>
        /// The @ prefix lets the C# keyword class be used as a property name, so the member is
        /// named "class".
        /// </summary>
        public string @class { get; set; }
    }

    public class UserData
    {
        public Data data { get; set; }
        public bool status { get; set; }
    }

}
