/*
 * Nests a status flag, a video URL and video details in three levels: VideoObject, then VideoData,
 * then VideoInfo. Here duration is an int, while VideosList keeps it as text.
 */
namespace SHIELD.Model
{
    public class VideoInfo
    {
        public int duration { get; set; }
        public string video_name { get; set; }
        public string cdn_url { get; set; }
        public string lecture_id { get; set; }
    }

    public class VideoData
    {
        public string video_url { get; set; }
        public VideoInfo video_info { get; set; }
    }

    public class VideoObject
    {
        public VideoData data { get; set; }
        public bool status { get; set; }
    }
}
