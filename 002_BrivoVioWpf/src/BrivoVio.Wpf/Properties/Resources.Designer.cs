#pragma warning disable 1591

namespace BrivoVio.Wpf.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BrivoVio.Wpf.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} exists already. Overwrite?.
        /// </summary>
        public static string _0__exists_already__Overwrite_ {
            get {
                return ResourceManager.GetString("{0} exists already. Overwrite?", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Abort.
        /// </summary>
        public static string Abort {
            get {
                return ResourceManager.GetString("Abort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to About.
        /// </summary>
        public static string About {
            get {
                return ResourceManager.GetString("About", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Accelerated preview and output is expected. Can be disabled if problems occurred..
        /// </summary>
        public static string Accelerated_preview_and_output_is_expected__Can_be_disabled_if_problems_occurred_ {
            get {
                return ResourceManager.GetString("Accelerated preview and output is expected. Can be disabled if problems occurred.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add.
        /// </summary>
        public static string Add {
            get {
                return ResourceManager.GetString("Add", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add or update the following data..
        /// </summary>
        public static string Add_or_update_the_following_data_ {
            get {
                return ResourceManager.GetString("Add or update the following data.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add sector.
        /// </summary>
        public static string Add_sector {
            get {
                return ResourceManager.GetString("Add sector", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adjust start line.
        /// </summary>
        public static string Adjust_start_line {
            get {
                return ResourceManager.GetString("Adjust start line", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Advanced features (for Expert).
        /// </summary>
        public static string Advanced_features__for_Expert_ {
            get {
                return ResourceManager.GetString("Advanced features (for Expert)", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Advanced video config.
        /// </summary>
        public static string Advanced_video_config {
            get {
                return ResourceManager.GetString("Advanced video config", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Advanced video config has invalid input. Please enter valid value..
        /// </summary>
        public static string Advanced_video_config_has_invalid_input__Please_enter_valid_value_ {
            get {
                return ResourceManager.GetString("Advanced video config has invalid input. Please enter valid value.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to AfterEnd.
        /// </summary>
        public static string AfterEnd {
            get {
                return ResourceManager.GetString("AfterEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attempting to delete {0} item(s). This action cannot be undone. Are you sure?.
        /// </summary>
        public static string Attempting_to_delete__0__item_s___This_action_cannot_be_undone__Are_you_sure_ {
            get {
                return ResourceManager.GetString("Attempting to delete {0} item(s). This action cannot be undone. Are you sure?", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to BeforeStart.
        /// </summary>
        public static string BeforeStart {
            get {
                return ResourceManager.GetString("BeforeStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bottom.
        /// </summary>
        public static string Bottom {
            get {
                return ResourceManager.GetString("Bottom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Can&apos;t open file..
        /// </summary>
        public static string Can_t_open_file_ {
            get {
                return ResourceManager.GetString("Can\'t open file.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot be blank..
        /// </summary>
        public static string Cannot_be_blank_ {
            get {
                return ResourceManager.GetString("Cannot be blank.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chart.
        /// </summary>
        public static string Chart {
            get {
                return ResourceManager.GetString("Chart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose a line..
        /// </summary>
        public static string Choose_a_line_ {
            get {
                return ResourceManager.GetString("Choose a line.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose the update file.
        /// </summary>
        public static string Choose_the_update_file {
            get {
                return ResourceManager.GetString("Choose the update file", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clear.
        /// </summary>
        public static string Clear {
            get {
                return ResourceManager.GetString("Clear", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Close.
        /// </summary>
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Closing the video player..
        /// </summary>
        public static string Closing_the_video_player_ {
            get {
                return ResourceManager.GetString("Closing the video player.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color.
        /// </summary>
        public static string Color {
            get {
                return ResourceManager.GetString("Color", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Comparison Direction.
        /// </summary>
        public static string Comparison_Direction {
            get {
                return ResourceManager.GetString("Comparison Direction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configuration.
        /// </summary>
        public static string Configuration {
            get {
                return ResourceManager.GetString("Configuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connecting to printer...
        /// </summary>
        public static string Connecting_to_printer___ {
            get {
                return ResourceManager.GetString("Connecting to printer...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Continue without saving.
        /// </summary>
        public static string Continue_without_saving {
            get {
                return ResourceManager.GetString("Continue without saving", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Control line.
        /// </summary>
        public static string ControlLine {
            get {
                return ResourceManager.GetString("ControlLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy to.
        /// </summary>
        public static string CopyTo {
            get {
                return ResourceManager.GetString("CopyTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Corner speed(IN/OUT).
        /// </summary>
        public static string Corner_speed_IN_OUT_ {
            get {
                return ResourceManager.GetString("Corner speed(IN/OUT)", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Corner speed(IN/OUT).
        /// </summary>
        public static string CornerSpeed {
            get {
                return ResourceManager.GetString("CornerSpeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Couldn&apos;t play the video here..
        /// </summary>
        public static string Couldn_t_play_the_video_here_ {
            get {
                return ResourceManager.GetString("Couldn\'t play the video here.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Course.
        /// </summary>
        public static string Course {
            get {
                return ResourceManager.GetString("Course", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Course layout.
        /// </summary>
        public static string Course_layout {
            get {
                return ResourceManager.GetString("Course layout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Course.
        /// </summary>
        public static string CourseName {
            get {
                return ResourceManager.GetString("CourseName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Course settings.
        /// </summary>
        public static string CourseSettings {
            get {
                return ResourceManager.GetString("CourseSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creating thumbnails ....
        /// </summary>
        public static string Creating_thumbnails____ {
            get {
                return ResourceManager.GetString("Creating thumbnails ...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creating video....
        /// </summary>
        public static string Creating_video___ {
            get {
                return ResourceManager.GetString("Creating video...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Custom Image.
        /// </summary>
        public static string Custom_Image {
            get {
                return ResourceManager.GetString("Custom Image", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Custom Text.
        /// </summary>
        public static string Custom_Text {
            get {
                return ResourceManager.GetString("Custom Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default(PC).
        /// </summary>
        public static string Default_PC_ {
            get {
                return ResourceManager.GetString("Default(PC)", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete.
        /// </summary>
        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable.
        /// </summary>
        public static string Disable {
            get {
                return ResourceManager.GetString("Disable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Displays the corner speed when over threshold..
        /// </summary>
        public static string Displays_the_corner_speed_when_over_threshold_ {
            get {
                return ResourceManager.GetString("Displays the corner speed when over threshold.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want all reset to official lines?.
        /// </summary>
        public static string Do_you_want_all_reset_to_official_lines_ {
            get {
                return ResourceManager.GetString("Do you want all reset to official lines?", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download failed. Please check your internet connection or try again in a few minutes..
        /// </summary>
        public static string Download_failed__Please_check_your_internet_connection_or_try_again_in_a_few_minutes_ {
            get {
                return ResourceManager.GetString("Download failed. Please check your internet connection or try again in a few minutes.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable.
        /// </summary>
        public static string Enable {
            get {
                return ResourceManager.GetString("Enable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Encoder.
        /// </summary>
        public static string Encoder {
            get {
                return ResourceManager.GetString("Encoder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error from printer:.
        /// </summary>
        public static string Error_from_printer_ {
            get {
                return ResourceManager.GetString("Error from printer:", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error occurred launching process..
        /// </summary>
        public static string Error_occurred_launching_process_ {
            get {
                return ResourceManager.GetString("Error occurred launching process.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error occurred preparing parameters..
        /// </summary>
        public static string Error_occurred_preparing_parameters_ {
            get {
                return ResourceManager.GetString("Error occurred preparing parameters.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Estimated time left: {0} mins..
        /// </summary>
        public static string Estimated_time_left___0__mins_ {
            get {
                return ResourceManager.GetString("Estimated time left: {0} mins.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Estimated time left: under 1 min..
        /// </summary>
        public static string Estimated_time_left__under_1_min_ {
            get {
                return ResourceManager.GetString("Estimated time left: under 1 min.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ExistsFormationLap.
        /// </summary>
        public static string ExistsFormationLap {
            get {
                return ResourceManager.GetString("ExistsFormationLap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export.
        /// </summary>
        public static string Export {
            get {
                return ResourceManager.GetString("Export", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export completed..
        /// </summary>
        public static string Export_completed_ {
            get {
                return ResourceManager.GetString("Export completed.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export done.
        /// </summary>
        public static string Export_done {
            get {
                return ResourceManager.GetString("Export done", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exporting....
        /// </summary>
        public static string Exporting___ {
            get {
                return ResourceManager.GetString("Exporting...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export video.
        /// </summary>
        public static string ExportVideo {
            get {
                return ResourceManager.GetString("ExportVideo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to detect the trip. Check correct adjustment of the control line..
        /// </summary>
        public static string Failed_to_detect_the_trip__Check_correct_adjustment_of_the_control_line_ {
            get {
                return ResourceManager.GetString("Failed to detect the trip. Check correct adjustment of the control line.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to get metadata for the selected file..
        /// </summary>
        public static string Failed_to_get_metadata_for_the_selected_file_ {
            get {
                return ResourceManager.GetString("Failed to get metadata for the selected file.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Faild to Load. Please select correct file..
        /// </summary>
        public static string Failed_to_Load__Please_select_correct_file_ {
            get {
                return ResourceManager.GetString("Failed to Load. Please select correct file.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to play video..
        /// </summary>
        public static string Failed_to_play_video_ {
            get {
                return ResourceManager.GetString("Failed to play video.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to save..
        /// </summary>
        public static string Failed_to_save_ {
            get {
                return ResourceManager.GetString("Failed to save.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to save the config..
        /// </summary>
        public static string Failed_to_save_the_config_ {
            get {
                return ResourceManager.GetString("Failed to save the config.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to setup the files required for the video function..
        /// </summary>
        public static string Failed_to_setup_the_files_required_for_the_video_function_ {
            get {
                return ResourceManager.GetString("Failed to setup the files required for the video function.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Finalizing video....
        /// </summary>
        public static string Finalizing_video___ {
            get {
                return ResourceManager.GetString("Finalizing video...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Finding match course....
        /// </summary>
        public static string Finding_match_course___ {
            get {
                return ResourceManager.GetString("Finding match course...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to FinishLine.
        /// </summary>
        public static string FinishLine {
            get {
                return ResourceManager.GetString("FinishLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Flip horizontal.
        /// </summary>
        public static string Flip_horizontal {
            get {
                return ResourceManager.GetString("Flip horizontal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Font size.
        /// </summary>
        public static string Font_size {
            get {
                return ResourceManager.GetString("Font size", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Graph－X－Time.
        /// </summary>
        public static string Graph_X_Time {
            get {
                return ResourceManager.GetString("Graph_X_Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to GSensor.
        /// </summary>
        public static string GSensor {
            get {
                return ResourceManager.GetString("GSensor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Help.
        /// </summary>
        public static string Help {
            get {
                return ResourceManager.GetString("Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Horizontal.
        /// </summary>
        public static string Horizontal {
            get {
                return ResourceManager.GetString("Horizontal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Horizontal(Left-Right).
        /// </summary>
        public static string Horizontal_Left_Right_ {
            get {
                return ResourceManager.GetString("Horizontal(Left-Right)", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to In progress.
        /// </summary>
        public static string In_progress {
            get {
                return ResourceManager.GetString("In progress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input the distance from the starting line..
        /// </summary>
        public static string Input_the_distance_from_the_starting_line_ {
            get {
                return ResourceManager.GetString("Input the distance from the starting line.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install.
        /// </summary>
        public static string Install {
            get {
                return ResourceManager.GetString("Install", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install the line update file..
        /// </summary>
        public static string Install_the_line_update_file_ {
            get {
                return ResourceManager.GetString("Install the line update file.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install the line update file. (Administrator privileges are required.).
        /// </summary>
        public static string Install_the_line_update_file___Administrator_privileges_are_required__ {
            get {
                return ResourceManager.GetString("Install the line update file. (Administrator privileges are required.)", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install the video features. Administrator privileges and an Internet connection are required..
        /// </summary>
        public static string Install_the_video_features__Administrator_privileges_and_an_Internet_connection_are_required_ {
            get {
                return ResourceManager.GetString("Install the video features. Administrator privileges and an Internet connection are required.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install the video features. Internet connection are required..
        /// </summary>
        public static string Install_the_video_features__Internet_connection_are_required_ {
            get {
                return ResourceManager.GetString("Install the video features. Internet connection are required.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Internet connection is required for installation..
        /// </summary>
        public static string Internet_connection_is_required_for_installation_ {
            get {
                return ResourceManager.GetString("Internet connection is required for installation.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Item is placed outside the range. Please move to inside area..
        /// </summary>
        public static string Item_is_placed_outside_the_range__Please_move_to_inside_area_ {
            get {
                return ResourceManager.GetString("Item is placed outside the range. Please move to inside area.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Landscape.
        /// </summary>
        public static string Landscape {
            get {
                return ResourceManager.GetString("Landscape", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lap.
        /// </summary>
        public static string Lap {
            get {
                return ResourceManager.GetString("Lap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lap Time report.
        /// </summary>
        public static string Lap_Time_report {
            get {
                return ResourceManager.GetString("Lap Time report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Laps View By.
        /// </summary>
        public static string Laps_View_By {
            get {
                return ResourceManager.GetString("Laps View By", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LapTime.
        /// </summary>
        public static string LapTime {
            get {
                return ResourceManager.GetString("LapTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Large.
        /// </summary>
        public static string Large {
            get {
                return ResourceManager.GetString("Large", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Layout Options.
        /// </summary>
        public static string Layout_Options {
            get {
                return ResourceManager.GetString("Layout Options", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Left.
        /// </summary>
        public static string Left_Short {
            get {
                return ResourceManager.GetString("Left_Short", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License information.
        /// </summary>
        public static string License_information {
            get {
                return ResourceManager.GetString("License information", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Line.
        /// </summary>
        public static string Line {
            get {
                return ResourceManager.GetString("Line", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Line name.
        /// </summary>
        public static string Line_name {
            get {
                return ResourceManager.GetString("Line name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lines has changed..
        /// </summary>
        public static string Lines_has_changed_ {
            get {
                return ResourceManager.GetString("Lines has changed.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load.
        /// </summary>
        public static string Load {
            get {
                return ResourceManager.GetString("Load", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LoadControlLine.
        /// </summary>
        public static string LoadControlLine {
            get {
                return ResourceManager.GetString("LoadControlLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LoadGPS.
        /// </summary>
        public static string LoadGPS {
            get {
                return ResourceManager.GetString("LoadGPS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LoadLayout.
        /// </summary>
        public static string LoadLayout {
            get {
                return ResourceManager.GetString("LoadLayout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LoadPiP.
        /// </summary>
        public static string LoadPiP {
            get {
                return ResourceManager.GetString("LoadPiP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LoadSectorLine.
        /// </summary>
        public static string LoadSectorLine {
            get {
                return ResourceManager.GetString("LoadSectorLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Log....
        /// </summary>
        public static string Log___ {
            get {
                return ResourceManager.GetString("Log...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to M&amp;Scam dualstream Help.
        /// </summary>
        public static string M_Scam_dualstream_Help {
            get {
                return ResourceManager.GetString("M&Scam dualstream Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MainWindowTitle.
        /// </summary>
        public static string MainWindowTitle {
            get {
                return ResourceManager.GetString("MainWindowTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage saved lines.
        /// </summary>
        public static string Manage_saved_lines {
            get {
                return ResourceManager.GetString("Manage saved lines", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ManualFilePath.
        /// </summary>
        public static string ManualFilePath {
            get {
                return ResourceManager.GetString("ManualFilePath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Margins.
        /// </summary>
        public static string Margins {
            get {
                return ResourceManager.GetString("Margins", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Medium.
        /// </summary>
        public static string Medium {
            get {
                return ResourceManager.GetString("Medium", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MotionTrace.
        /// </summary>
        public static string MotionTrace {
            get {
                return ResourceManager.GetString("MotionTrace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New.
        /// </summary>
        public static string New {
            get {
                return ResourceManager.GetString("New", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No changes.
        /// </summary>
        public static string No_changes {
            get {
                return ResourceManager.GetString("No changes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No circuit found. Open &quot;Course Settings&quot; to set control line..
        /// </summary>
        public static string No_circuit_found__Open__Course_Settings__to_set_control_line_ {
            get {
                return ResourceManager.GetString("No circuit found. Open \"Course Settings\" to set control line.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No updates found in the selected file(s)..
        /// </summary>
        public static string No_updates_found_in_the_selected_file_s__ {
            get {
                return ResourceManager.GetString("No updates found in the selected file(s).", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to None.
        /// </summary>
        public static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to NotSelected.
        /// </summary>
        public static string NotSelected {
            get {
                return ResourceManager.GetString("NotSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Official line.
        /// </summary>
        public static string Official_line {
            get {
                return ResourceManager.GetString("Official line", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ok.
        /// </summary>
        public static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open saved lines manager.
        /// </summary>
        public static string Open_saved_lines_manager {
            get {
                return ResourceManager.GetString("Open saved lines manager", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open with video player.
        /// </summary>
        public static string Open_with_video_player {
            get {
                return ResourceManager.GetString("Open with video player", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OpenChart.
        /// </summary>
        public static string OpenChart {
            get {
                return ResourceManager.GetString("OpenChart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opening {0} ....
        /// </summary>
        public static string Opening__0_____ {
            get {
                return ResourceManager.GetString("Opening {0} ...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Orientation.
        /// </summary>
        public static string Orientation {
            get {
                return ResourceManager.GetString("Orientation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outputs.
        /// </summary>
        public static string Outputs {
            get {
                return ResourceManager.GetString("Outputs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PaperSize.
        /// </summary>
        public static string PaperSize {
            get {
                return ResourceManager.GetString("PaperSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parts settings.
        /// </summary>
        public static string Parts_settings {
            get {
                return ResourceManager.GetString("Parts settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PiP.
        /// </summary>
        public static string PiP {
            get {
                return ResourceManager.GetString("PiP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PiP is incorrectly displayed as the main video duration are different. To synchronize the both videos, please use the &quot;Adjust start line&quot;..
        /// </summary>
        public static string PiP_is_incorrectly_displayed_as_the_main_video_duration_are_different__To_synchronize_the_both_videos__please_use_the__Adjust_start_line__ {
            get {
                return ResourceManager.GetString("PiP is incorrectly displayed as the main video duration are different. To synchronize the both videos, please use the \"Adjust start line\".", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Play.
        /// </summary>
        public static string Play {
            get {
                return ResourceManager.GetString("Play", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Playback position.
        /// </summary>
        public static string Playback_position {
            get {
                return ResourceManager.GetString("Playback position", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please adjust the playback position to cross the start line..
        /// </summary>
        public static string Please_adjust_the_playback_position_to_cross_the_start_line_ {
            get {
                return ResourceManager.GetString("Please adjust the playback position to cross the start line.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please choose a course..
        /// </summary>
        public static string Please_choose_a_course_ {
            get {
                return ResourceManager.GetString("Please choose a course.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select a item..
        /// </summary>
        public static string Please_select_a_item_ {
            get {
                return ResourceManager.GetString("Please select a item.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select a layout..
        /// </summary>
        public static string Please_select_a_layout_ {
            get {
                return ResourceManager.GetString("Please select a layout.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please try again..
        /// </summary>
        public static string Please_try_again_ {
            get {
                return ResourceManager.GetString("Please try again.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Point information.
        /// </summary>
        public static string Point_information {
            get {
                return ResourceManager.GetString("Point information", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Portrait.
        /// </summary>
        public static string Portrait {
            get {
                return ResourceManager.GetString("Portrait", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Position....
        /// </summary>
        public static string Position___ {
            get {
                return ResourceManager.GetString("Position...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Position Correction.
        /// </summary>
        public static string Position_Correction {
            get {
                return ResourceManager.GetString("Position Correction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preparing analyzed video parameters....
        /// </summary>
        public static string Preparing_analyzed_video_parameters___ {
            get {
                return ResourceManager.GetString("Preparing analyzed video parameters...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preview.
        /// </summary>
        public static string Preview {
            get {
                return ResourceManager.GetString("Preview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preview has ended..
        /// </summary>
        public static string Preview_has_ended_ {
            get {
                return ResourceManager.GetString("Preview has ended.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Previewing.
        /// </summary>
        public static string Previewing {
            get {
                return ResourceManager.GetString("Previewing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print.
        /// </summary>
        public static string Print {
            get {
                return ResourceManager.GetString("Print", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print operation failure.
        /// </summary>
        public static string Print_operation_failure {
            get {
                return ResourceManager.GetString("Print operation failure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print options.
        /// </summary>
        public static string Print_options {
            get {
                return ResourceManager.GetString("Print options", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PrintDate.
        /// </summary>
        public static string PrintDate {
            get {
                return ResourceManager.GetString("PrintDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printer.
        /// </summary>
        public static string Printer {
            get {
                return ResourceManager.GetString("Printer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Profile.
        /// </summary>
        public static string Profile {
            get {
                return ResourceManager.GetString("Profile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RecordDate.
        /// </summary>
        public static string RecordDate {
            get {
                return ResourceManager.GetString("RecordDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reload Interface.
        /// </summary>
        public static string Reload_Interface {
            get {
                return ResourceManager.GetString("Reload Interface", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Requires macOS Catalina (10.15) or later to use video feature..
        /// </summary>
        public static string Requires_macOS_Catalina__10_15__or_later_to_use_video_feature_ {
            get {
                return ResourceManager.GetString("Requires macOS Catalina (10.15) or later to use video feature.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset to official.
        /// </summary>
        public static string Reset_to_official {
            get {
                return ResourceManager.GetString("Reset to official", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Right.
        /// </summary>
        public static string Right_Short {
            get {
                return ResourceManager.GetString("Right_Short", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save as PDF.
        /// </summary>
        public static string Save_as_PDF {
            get {
                return ResourceManager.GetString("Save as PDF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save for reuse?.
        /// </summary>
        public static string Save_for_reuse_ {
            get {
                return ResourceManager.GetString("Save for reuse?", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save lines.
        /// </summary>
        public static string Save_lines {
            get {
                return ResourceManager.GetString("Save lines", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SaveAs.
        /// </summary>
        public static string SaveAs {
            get {
                return ResourceManager.GetString("SaveAs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SaveControlLine.
        /// </summary>
        public static string SaveControlLine {
            get {
                return ResourceManager.GetString("SaveControlLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Saved lines Manager.
        /// </summary>
        public static string Saved_lines_Manager {
            get {
                return ResourceManager.GetString("Saved lines Manager", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SaveLayout.
        /// </summary>
        public static string SaveLayout {
            get {
                return ResourceManager.GetString("SaveLayout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SaveSectorLine.
        /// </summary>
        public static string SaveSectorLine {
            get {
                return ResourceManager.GetString("SaveSectorLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Second(s).
        /// </summary>
        public static string Second_s_ {
            get {
                return ResourceManager.GetString("Second(s)", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sector{1}.
        /// </summary>
        public static string Sector_1_ {
            get {
                return ResourceManager.GetString("Sector{1}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sector settings from distance.
        /// </summary>
        public static string Sector_settings_from_distance {
            get {
                return ResourceManager.GetString("Sector settings from distance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SectorLine.
        /// </summary>
        public static string SectorLine {
            get {
                return ResourceManager.GetString("SectorLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SectorTime.
        /// </summary>
        public static string SectorTime {
            get {
                return ResourceManager.GetString("SectorTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set from distance.
        /// </summary>
        public static string Set_from_distance {
            get {
                return ResourceManager.GetString("Set from distance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set the margin before and after the video..
        /// </summary>
        public static string Set_the_margin_before_and_after_the_video_ {
            get {
                return ResourceManager.GetString("Set the margin before and after the video.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show and delete saved control lines (start line, finish line) and sector lines..
        /// </summary>
        public static string Show_and_delete_saved_control_lines__start_line__finish_line__and_sector_lines_ {
            get {
                return ResourceManager.GetString("Show and delete saved control lines (start line, finish line) and sector lines.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show stop position.
        /// </summary>
        public static string Show_stop_position {
            get {
                return ResourceManager.GetString("Show stop position", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Skin(G-sensor).
        /// </summary>
        public static string Skin_G_sensor_ {
            get {
                return ResourceManager.GetString("Skin(G-sensor)", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Skin(Speedometer).
        /// </summary>
        public static string Skin_Speedometer_ {
            get {
                return ResourceManager.GetString("Skin(Speedometer)", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Small.
        /// </summary>
        public static string Small {
            get {
                return ResourceManager.GetString("Small", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SpeedChart.
        /// </summary>
        public static string SpeedChart {
            get {
                return ResourceManager.GetString("SpeedChart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Speedometer.
        /// </summary>
        public static string Speedometer {
            get {
                return ResourceManager.GetString("Speedometer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SpeedThreshold.
        /// </summary>
        public static string SpeedThreshold {
            get {
                return ResourceManager.GetString("SpeedThreshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start line and Finish line are required..
        /// </summary>
        public static string Start_line_and_Finish_line_are_required_ {
            get {
                return ResourceManager.GetString("Start line and Finish line are required.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Starting preview....
        /// </summary>
        public static string Starting_preview___ {
            get {
                return ResourceManager.GetString("Starting preview...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start line.
        /// </summary>
        public static string StartLine {
            get {
                return ResourceManager.GetString("StartLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start sector.
        /// </summary>
        public static string StartSector {
            get {
                return ResourceManager.GetString("StartSector", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Swap Main and Pip.
        /// </summary>
        public static string SwapMainAndPiP {
            get {
                return ResourceManager.GetString("SwapMainAndPiP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The characters \ / : % &amp; * ? &quot; &lt; &gt; | .. { } ~ # are not legal in a name..
        /// </summary>
        public static string The_characters___________________________________are_not_legal_in_a_name_ {
            get {
                return ResourceManager.GetString("The characters \\\\ / : % & * ? \" < > | .. { } ~ # are not legal in a name.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file is not a valid Update file..
        /// </summary>
        public static string The_file_is_not_a_valid_Update_file_ {
            get {
                return ResourceManager.GetString("The file is not a valid Update file.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The main video is not selected. Please &quot;Swap Main and PiP&quot; or &quot;Load PiP&quot;..
        /// </summary>
        public static string The_main_video_is_not_selected__Please__Swap_Main_and_PiP__or__Load_PiP__ {
            get {
                return ResourceManager.GetString("The main video is not selected. Please \"Swap Main and PiP\" or \"Load PiP\".", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The name that you have entered is not valid. The reserved word may not be used..
        /// </summary>
        public static string The_name_that_you_have_entered_is_not_valid__The_reserved_word_may_not_be_used_ {
            get {
                return ResourceManager.GetString("The name that you have entered is not valid. The reserved word may not be used.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The sector distance is invalid or out-of-range..
        /// </summary>
        public static string The_sector_distance_is_invalid_or_out_of_range_ {
            get {
                return ResourceManager.GetString("The sector distance is invalid or out-of-range.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There are no additional config..
        /// </summary>
        public static string There_are_no_additional_config_ {
            get {
                return ResourceManager.GetString("There are no additional config.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This file may not be available..
        /// </summary>
        public static string This_file_may_not_be_available_ {
            get {
                return ResourceManager.GetString("This file may not be available.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This may take a while..
        /// </summary>
        public static string This_may_take_a_while_ {
            get {
                return ResourceManager.GetString("This may take a while.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time.
        /// </summary>
        public static string Time {
            get {
                return ResourceManager.GetString("Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top.
        /// </summary>
        public static string Top {
            get {
                return ResourceManager.GetString("Top", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TopSpeed_Km.
        /// </summary>
        public static string TopSpeed_Km {
            get {
                return ResourceManager.GetString("TopSpeed_Km", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TopSpeed_Unit.
        /// </summary>
        public static string TopSpeed_Unit {
            get {
                return ResourceManager.GetString("TopSpeed_Unit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trip.
        /// </summary>
        public static string Trip {
            get {
                return ResourceManager.GetString("Trip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trip_Km.
        /// </summary>
        public static string Trip_Km {
            get {
                return ResourceManager.GetString("Trip_Km", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type a name here.
        /// </summary>
        public static string Type_a_name_here {
            get {
                return ResourceManager.GetString("Type a name here", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstall.
        /// </summary>
        public static string Uninstall {
            get {
                return ResourceManager.GetString("Uninstall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstalled the video feature..
        /// </summary>
        public static string Uninstalled_the_video_feature_ {
            get {
                return ResourceManager.GetString("Uninstalled the video feature.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update.
        /// </summary>
        public static string Update {
            get {
                return ResourceManager.GetString("Update", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update preset lines.
        /// </summary>
        public static string Update_preset_lines {
            get {
                return ResourceManager.GetString("Update preset lines", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update succeeded. {0} item(s) applied..
        /// </summary>
        public static string Update_succeeded___0__item_s__applied_ {
            get {
                return ResourceManager.GetString("Update succeeded. {0} item(s) applied.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Updater returned failure..
        /// </summary>
        public static string Updater_returned_failure_ {
            get {
                return ResourceManager.GetString("Updater returned failure.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use hardware accelerator (if available).
        /// </summary>
        public static string Use_hardware_accelerator__if_available_ {
            get {
                return ResourceManager.GetString("Use hardware accelerator (if available)", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use the video player to find the position..
        /// </summary>
        public static string Use_the_video_player_to_find_the_position_ {
            get {
                return ResourceManager.GetString("Use the video player to find the position.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User Interface.
        /// </summary>
        public static string User_Interface {
            get {
                return ResourceManager.GetString("User Interface", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vertical.
        /// </summary>
        public static string Vertical {
            get {
                return ResourceManager.GetString("Vertical", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vertical(Top-Bottom).
        /// </summary>
        public static string Vertical_Top_Bottom_ {
            get {
                return ResourceManager.GetString("Vertical(Top-Bottom)", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Video.
        /// </summary>
        public static string Video {
            get {
                return ResourceManager.GetString("Video", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Video features.
        /// </summary>
        public static string Video_features {
            get {
                return ResourceManager.GetString("Video features", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Video features can be installed or uninstalled..
        /// </summary>
        public static string Video_features_can_be_installed_or_uninstalled_ {
            get {
                return ResourceManager.GetString("Video features can be installed or uninstalled.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Video is not selected..
        /// </summary>
        public static string Video_is_not_selected_ {
            get {
                return ResourceManager.GetString("Video is not selected.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ViewingTime.
        /// </summary>
        public static string ViewingTime {
            get {
                return ResourceManager.GetString("ViewingTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for encoder..
        /// </summary>
        public static string Waiting_for_encoder_ {
            get {
                return ResourceManager.GetString("Waiting for encoder.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You can uninstall this feature from the configuration..
        /// </summary>
        public static string You_can_uninstall_this_feature_from_the_configuration_ {
            get {
                return ResourceManager.GetString("You can uninstall this feature from the configuration.", resourceCulture);
            }
        }
    }
}
