/*
 * Data shapes for course lists and course details, each wrapped with a status flag.
 * CoursesDetailsData adds read-only properties that turn raw fields into display text, a
 * visibility and a brush for WPF binding. These are computed on every read, so they follow any
 * change to the underlying fields.
 */
using SHIELD.Controls.WebApiCall;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SHIELD.Model
{
   public class CourseData
    {
        public string course_id { get; set; }
        public string course_type { get; set; }
        public string purchase_status { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public int seen_course_video { get; set; }
    }

    public class CourseDataList
    {
        public List<CourseData> data { get; set; }
        public bool status { get; set; }
    }
    public class CoursesDetailsData
    {
        public string subject { get; set; }
        public string course_stream { get; set; }
        public string course_name { get; set; }
        public string teacher_nick_name { get; set; }
        public string teacher_name { get; set; }
        public string teacher_image { get; set; }
        public string course_type { get; set; }
        public string purchase_status { get; set; }
        public string category { get; set; }
        public string language { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public string total_lecture { get; set; }
        public int total_pdf_count { get; set; }
        public int video_done { get; set; }
        public int course_id { get; set; }
        public int live_class { get; set; }
        
        /// <summary>
        /// Visible only when live_class is positive. Hidden still reserves the element's layout
        /// space, unlike TopicData, which collapses it.
        /// </summary>
        public Visibility bIsLiveVisibility
        {
            get
            {
                if (live_class > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Fields are concatenated without null checks, so an empty start_date leaves nothing
        /// between "Start Date : " and " End Date".
        /// </summary>
        public string duration { get { return "Start Date : " + start_date + " End Date : " + end_date; } }
        public string faculty { get { return "Faculty : " + teacher_name; } }
        /// <summary>
        /// With video_done 3 and total_lecture "12", this gives "Video Views : 3/12".
        /// </summary>
        public string video { get { return string.Format("Video Views : {0}/{1}" ,this.video_done ,this.total_lecture); } }
        /// <summary>
        /// Red only for the exact, case-sensitive value "freetrial". Any other value, null
        /// included, gets the brush parsed from "#5f5f5f". A new brush is built on each read.
        /// </summary>
        public Brush purchColor { get { if (purchase_status == "freetrial")return new SolidColorBrush(Colors.Red); else return (SolidColorBrush)new BrushConverter().ConvertFrom("#5f5f5f"); } }
    }
    public class CoursesDetailsList
    {
        /// <summary>
        /// Deserialized through SingleOrArrayConverter instead of the default list handling.
        /// </summary>
        [JsonConverter(typeof(SHIELD.Controls.WebApiCall.SingleOrArrayConverter<CoursesDetailsData>))]
        public List<CoursesDetailsData> data { get; set; }
        public bool status { get; set; }
    }
}
