/*
 * Holds the name segments of the on-disk storage tree: the root folder, a folder per app for the
 * measure, factory and manage apps with their subfolders, and a log folder with one log file name
 * per app. FileUtilsContext joins the same segments as literals, and FileUtilsLib's log methods
 * take the three log file names from here.
 */
namespace storageUtils {
	
	    class Context {
	
	        /// <summary>
	        /// FileUtilsContext.HomeDir appends the same text, and setWorkingHomeDir compares a
	        /// folder name against it while ignoring case.
	        /// </summary>
	        public const string ROOT_FOLD = "VIPA";
	
	        public const string MEASURE_FOLD = "measureApp";
	        public const string MEASURE_DATA = "data";
	        public const string MEASURE_DATA_ML = "ml";
	        public const string MEASURE_DATA_MEASURES = "measures";
	        public const string MEASURE_DATA_MEASURES_TRASH = "trash";
	        public const string MEASURE_DATA_MEASURES_EXPORT = "export";
	        public const string MEASURE_DATA_MEASURES_EXPORT_NEW = "export_measureApp";
	        public const string MEASURE_DATA_MEASURES_SAVE = "save";
	        public const string MEASURE_SERVICE = "service";
	        public const string MEASURE_SERVICE_IMG = "img";
	
	        public const string FACTORY_FOLD = "factoryApp";
	        public const string FACTORY_SERVICE = "service";
	        public const string FACTORY_DATA = "data";
	        public const string FACTORY_DATA_EXPORT = "export";
	
	        public const string MANAGE_FOLD = "manageApp";
	        public const string MANAGE_IMPORTED = "imported";
	        public const string MANAGE_DATA = "data";
	
	        public const string LOG_FOLD = "log";
	        /// <summary>
	        /// The log file names carry no extension; each names a file directly inside the log
	        /// folder.
	        /// </summary>
	        public const string LOG_FILE_MEASURE_APP = "log_measure";
	        public const string LOG_FILE_MANAGE_APP = "log_manage";
	        public const string LOG_FILE_FACTORY_APP = "log_factory";
	    }
}
