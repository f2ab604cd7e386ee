/*
 * Shapes a response holding a status flag and an admin username and password pair.
 */
using Newtonsoft.Json;

namespace SHIELD.Model
{
    public class AdminData
    {
        public string password { get; set; }
        public string username { get; set; }
    }

    public class Admin
    {
        public bool status { get; set; }
        public AdminData data { get; set; }
    }
}
