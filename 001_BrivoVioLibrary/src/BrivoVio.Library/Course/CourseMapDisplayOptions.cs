namespace BrivoVio.Library.Course
{
    /// <summary>
    ///     CourseBitmapRendererSkia.GenerateMapImage の線の幅 (stroke) の既定値です.
    /// </summary>
    public static class CourseMapDisplayOptions
    {
        /// <summary>
        /// A const is compiled into its callers, so changing it requires rebuilding them.
        /// </summary>
        public const int Simple = 1;
    }
}
