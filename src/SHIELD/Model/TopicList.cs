/*
 * Topic data with read-only display strings and a visibility, nested as TopicDataMaster, then
 * TopicDataList, then a list of TopicData. The display strings are rebuilt from the counts on
 * every read.
 */
using System.Collections.Generic;
using System.Windows;

namespace SHIELD.Model
{
    public class TopicData
    {
        public string topic_description { get; set; }
        public string topic_name { get; set; }
        public int pdf_count { get; set; }
        public int topic_id { get; set; }
        public int lecture_count { get; set; }
        public int seen_topic_video { get; set; }
        public int course_id { get; set; }
        public int done_lecture { get; set; }
        public int done_pdf { get; set; }
        public int live_class { get; set; }
        
        public Visibility bIsLiveVisibility
        {
            get
            {
                // Collapsed removes the element from layout, whereas CoursesDetailsData uses
                // Hidden for the same rule.
                if (live_class > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        public string total_lecture { get { return "Total Lecture : " + lecture_count.ToString(); } }
        public string study_material { get { return "Study Material : " + pdf_count.ToString() ; } }
        /// <summary>
        /// With done_lecture 4 and lecture_count 10, this gives "Lecture View : 4/10". pdf_view
        /// follows the same pattern with the PDF counts.
        /// </summary>
        public string lecture_view { get { return string.Format("Lecture View : {0}/{1}", this.done_lecture, this.lecture_count); } }
        public string pdf_view { get { return string.Format("Study Material View : {0}/{1}", this.done_pdf, this.pdf_count); } }
        /// <summary>
        /// Starts Hidden. Nothing in this class changes it.
        /// </summary>
        public Visibility IsTrialVisible
        {
            get;
            set;
        } = Visibility.Hidden;
    }

    public class TopicDataList
    {
        public List<TopicData> topic_data { get; set; }
    }

    public class TopicDataMaster
    {
        public TopicDataList data { get; set; }
        public bool status { get; set; }
    }
}
