/*
 * Document list item with display helpers: fName appends a long run of spaces to file_name, and
 * Total appends " Pages", so "12" becomes "12 Pages".
 */
namespace SHIELD.Model
{
    public class DocList
    {
        public string cdn_path { get; set; }
        public string file_name { get; set; }
        public string fName { get { return file_name + "                                                                                                                                                                                                                                                               "; } }
        public int file_id { get; set; }
        public string done_pages { get; set; }
        public string total_pages { get; set; }

        public string Total { get { return total_pages + " Pages"; } }
    }
}
