namespace PELRARA
{
    /// <summary>
    /// Kinds of content the readers and players open (-1 means none).
    /// </summary>
    public static class FileTypes
    {
        public const int pdf = 0;
        public const int mp4 = 1;
        public const int swf = 2;
        public const int epub = 3;
        public const int xml = 4;
        public const int mp3 = 5;
        public const int cpdf = 6;
    }

    /// <summary>
    /// File extensions of the content kinds, with the leading dot as FileInfo.Extension gives it.
    /// </summary>
    public static class FileTypesExtension
    {
        public const string pdf = ".pdf";
        public const string mp4 = ".mp4";
        public const string swf = ".swf";
        public const string epub = ".epub";
        public const string xml = ".xml";
        public const string mp3 = ".mp3";
    }
}
