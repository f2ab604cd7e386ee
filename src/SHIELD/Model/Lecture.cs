/*
 * Models a lecture's documents and videos. VideosList turns start and end text plus a server time
 * into state that WPF can bind to. Initailize must run first to parse start_dt and end_dt into
 * dtStart and dtEnd. Setting DtServerTime then calls OnPropertyRaised for the dependent display
 * properties. Those properties are recomputed on each read from bIsLive, bWillBeLive and
 * bIsUploadInProcess, and their setters are empty, so assigning them has no effect.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SHIELD.Model
{
    public class VideoDetail
    {
        public string bitrate_name { get; set; }
        public string bitrate_id { get; set; }
        public int user_play_time { get; set; }
        public int user_play_percentage { get; set; }
        public int? video_id { get; set; }
        public string activation_dt { get; set; }
    }

    public class VideosList : INotifyImpl
    {
        public string duration { get; set; }
        public string Duration { get { return duration + " Minutes"; } }
        /// <summary>
        /// int.Parse throws when duration is null, "null" or not an integer. "45" gives 2700.
        /// </summary>
        public int durationInSeconds { get { return int.Parse(this.duration) * 60; } }
        public string video_name { get; set; }
        public string name { get { return video_name + "                                                                                                                                                                                                                                                               "; } }
        public string lecture_id { get; set; }
        public string done_video { get; set; }
        public int playpercent { get; set; }
        public List<VideoDetail> video_details { get; set; }
        public string start_dt { get; set; }
        public string end_dt { get; set; }
        public string live_url { get; set; }
        public bool activation_flag { get; set; }
        public Visibility bIsLiveVisibility
        {
            get
            {
                // Hidden only when the video is not live, not uploading, not upcoming and is
                // activated. Every other combination shows the element.
                return (!bIsLive && !bIsUploadInProcess && !bWillBeLive && activation_flag) ?
                                   Visibility.Hidden : Visibility.Visible;
            }
            set { }
        }
        public Visibility bIsLiveVisibilityInverse
        {
            get
            {
                return (this.bIsLiveVisibility==Visibility.Visible)? Visibility.Collapsed:Visibility.Visible;
                }
            set { }
        }
        /// <summary>
        /// bWillBeLive is checked first because whenever start and end are both in the future,
        /// bIsUploadInProcess is also true: not live and now before dtEnd plus 30 minutes.
        /// </summary>
        public string lbl1
        {
            get
            {
                if (this.bWillBeLive)
                {
                    return "Video will Live";
                }
                else if (this.bIsLive)
                {
                    return "Join the";
                }
                else if (this.bIsUploadInProcess)
                {
                    return "Video is being";
                }
                else
                {
                    // An inactive video with no video_details, or an empty list, falls through to
                    // an empty string.
                    if (!this.activation_flag)
                    {
                        if (this.video_details != null)
                        {
                            if (this.video_details.Count > 0)
                            {
                                return "Activation Date: " + this.video_details[0].activation_dt;
                            }
                        }
                    }
                    return string.Empty;
                }
            }
            set { }
        }
        public string lbl2
        {
            get
            {
          
                if (this.bWillBeLive)
                {
                    int day = this.dtStart.Day;
                    // The 11 to 13 checks keep the teens on "th": day 1 gives "st", 11 gives "th",
                    // 21 gives "st", 22 gives "nd" and 13 gives "th". The month name and the AM/PM
                    // marker follow the current culture.
                    string suffix = (day % 10 == 1 && day != 11) ? "st " : (day % 10 == 2 && day != 12) ? "nd " : (day % 10 == 3 && day != 13) ? "rd " : "th ";
                    return day + suffix + this.dtStart.ToString("MMMM") + ", " + this.dtStart.ToString("hh:mm tt");
                }
                else if (this.bIsLive)
                {
                    return "Live Class";
                }
                else if (this.bIsUploadInProcess)
                {
                    return "Uploaded";
                }
                return string.Empty;
            }
            set { }
        }
        public DateTime dtStart;
        public DateTime dtEnd;
        /// <summary>
        /// Expects numeric day-month-year, a space, then hour:minute:second on a 24-hour clock,
        /// with the day first. It returns false with dt set to MinValue for null or empty input.
        /// Malformed or out-of-range parts throw, because the try has only a finally and no catch.
        /// </summary>
        public bool Parse(string str, out DateTime dt)
        {
            dt = DateTime.MinValue;
            try
            {
                if (!string.IsNullOrEmpty(str))
                {
                    string[] splitstr = str.Split(' ');
                    if (str != null && str.Length > 0)
                    {
                        string[] subsplit2 = splitstr[0].Split('-');
                        int day = int.Parse(subsplit2[0]);
                        int month = int.Parse(subsplit2[1]);
                        int year = int.Parse(subsplit2[2]);

                        string[] subsplitDate2 = splitstr[1].Split(':');
                        int hour = int.Parse(subsplitDate2[0]);
                        int min = int.Parse(subsplitDate2[1]);
                        int seconds = int.Parse(subsplitDate2[2]);

                        dt = new DateTime(year, month, day, hour, min, seconds);
                        return true;
                    }
                }
            }
            finally
            {
            }
            return false;
        }
        public string strIndicatorImgPath
        {
            get
            {
                if (this.bWillBeLive)
                {
                    return @".\Images\future_live.png";
                }
                else if (this.bIsLive)
                {
                    return @".\Images\Live.png";
                }
                else if (this.bIsUploadInProcess)
                {
                    return @".\Images\Uploade.png";
                }
                return string.Empty;
            }
            set { }
        }
        public bool bIsLive
        {
            get
            {
                // Live only with a non-empty live_url and a server time strictly between dtStart
                // and dtEnd.
                if (!string.IsNullOrEmpty(this.live_url) && this.dtStart < this.DtServerTime && this.DtServerTime < this.dtEnd)
                {
                    return true;
                }
                return false;
            }
            set { }
        }
        public bool bLiveCastNeeded { get { return this.bIsLive; } }
        public bool bIsUploadInProcess
        {
            get
            {
                // True for any time before 30 minutes after dtEnd unless live, so it is also true
                // before the start. With dtEnd at 10:00, a server time of 10:20 gives true and
                // 10:31 gives false. Before Initailize and before DtServerTime is set, both times
                // are MinValue, so this is true.
                if (!this.bIsLive && this.DtServerTime < this.dtEnd.AddMinutes(VideosList.UPLOAD_WAITING_MIN))
                {
                    return true;
                }
                return false;
            }
            set { }
        }

        public bool bWillBeLive
        {
            get
            {
                // Requires both start and end to be strictly later than the server time.
                if (this.dtStart > this.DtServerTime && this.dtEnd > this.DtServerTime)
                {
                    return true;
                }
                return false;
            }
            set { }
        }

        /// <summary>
        /// Minutes after dtEnd during which a video that is no longer live still counts as
        /// uploading.
        /// </summary>
        public const byte UPLOAD_WAITING_MIN = 30;
        DateTime dtServerTime;
        public DateTime DtServerTime
        {
            get
            {
                return dtServerTime;
            }
            set
            {
                // Only the derived display names are raised. bIsLive, bWillBeLive and
                // bIsUploadInProcess are not raised, although their values also change with the
                // server time.
                dtServerTime = value;
                this.OnPropertyRaised("DtServerTime");
                this.OnPropertyRaised("strIndicatorImgPath");
                this.OnPropertyRaised("lbl1");
                this.OnPropertyRaised("lbl2");
                this.OnPropertyRaised("bIsLiveVisibility");
                this.OnPropertyRaised("bIsLiveVisibilityInverse");
            }
        }

        public void Initailize()
        {
            try
            {
                // The end is parsed only if the start parses, because && short-circuits.
                // Exceptions from Parse propagate, since there is no catch.
                if (this.Parse(start_dt, out this.dtStart) && this.Parse(end_dt, out this.dtEnd))
                {
                    if (string.IsNullOrEmpty(this.duration) || this.duration == "null")
                    {
                        // Filled only when duration is missing or the text "null". Whole minutes
                        // are kept: a span of 90.5 minutes gives "90".
                        this.duration = ((int)(this.dtEnd - this.dtStart).TotalMinutes).ToString() ?? "";
                    }
                }
            }
            finally
            {
            }
        }
        public Brush m_brushLbl1
        {
            get
            {
                // Inactive videos get CornflowerBlue and right alignment, matching lbl1, which
                // then shows the activation date.
                if (this.activation_flag==false)
                {
                    return Brushes.CornflowerBlue;
                }
                return Brushes.Black;
            }
        }

        public HorizontalAlignment m_objHorizontalAlignmentLbl1
        {
            get
            {
                if (this.activation_flag==false)
                {
                    return HorizontalAlignment.Right;
                }
                else
                {
                    return HorizontalAlignment.Left;
                }
            }
        }
        /// <summary>
        /// Starts Hidden. Nothing in this class changes it.
        /// </summary>
        public Visibility IsTrialVisible
        {
            get;
            set;
        } = Visibility.Hidden;
    }
    /// <summary>
    /// LectureData holds the lecture's documents and videos, and LectureList wraps it with a status
    /// flag.
    /// </summary>
    public class LectureData
    {
        public List<DocList> doc_list { get; set; }
        public List<VideosList> videos_list { get; set; }
    }

    public class LectureList
    {
        public LectureData data { get; set; }
        public bool status { get; set; }
    }
}
