/*
 * Builds absolute folder paths for the storage tree by joining name segments with the platform
 * directory separator. Two settable roots, the working folder and the data folder, each fall back
 * to HomeDir (the VIPA folder inside the user's personal folder) while they are null or empty.
 * Measure data paths hang off the data root, while the measure service and manage paths hang off
 * the working root. The factory, log and manage document paths always hang off HomeDir. Every
 * property recomputes its path on each read, so setting a root moves all paths below it at once,
 * and nothing here touches the disk.
 */
using System;
using System.IO;

namespace storageUtils {
	    public class FileUtilsContext {
	
	        /// <summary>
	        /// This is a backslash on Windows and a slash on Unix-like systems, so the joined paths
	        /// follow the host platform.
	        /// </summary>
	        private static char DS = Path.DirectorySeparatorChar;
	
	        public const String IMPORTED_FILE_MANAGE_APP = "imports.dat";
	
	
	
	        public static String PersonalFolder {
	            get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
	            }
	        }
	
	        public static String ApplicationDataFolder {
	            get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				}
	        }
	
	        /// <summary>
	        /// FileUtilsLib.setWorkingHomeDir sets this; while it is null or empty, the getter
	        /// falls back to HomeDir.
	        /// </summary>
	        private static String currentWorkingFolder = null;
	
	        public static String CurrentWorkingFolder {
	            set { currentWorkingFolder = value; }
	            get { return string.IsNullOrEmpty(currentWorkingFolder) ? HomeDir : currentWorkingFolder; }
	        }
	
	        /// <summary>
	        /// While this is null or empty, the getter falls back to HomeDir, so by default the
	        /// data root and the working root are the same folder.
	        /// </summary>
	        private static String currentDataFolder = null;
	
	        public static String CurrentDataFolder {
	            set { currentDataFolder = value; }
	            get { return string.IsNullOrEmpty(currentDataFolder) ? HomeDir : currentDataFolder; }
	        }
	
	
	        public static String HomeDir {
	            get { return PersonalFolder + DS + "VIPA"; }
	        }
	
	        public static String AppWorkingDir {
	            get { return ApplicationDataFolder + DS + "VIPA"; }
	        }
	
	
	
	        public static String MeasureWorkingFold {
	            get { return CurrentWorkingFolder + DS + "measureApp"; }
	        }
	
	        public static String MeasureDataFold {
	            get { return CurrentDataFolder + DS + "measureApp"; }
	        }
	
	        /// <summary>
	        /// With no roots set and a personal folder of /home/u, this reads
	        /// /home/u/VIPA/measureApp/data.
	        /// </summary>
	        public static String MeasureData {
	            get { return MeasureDataFold + DS + "data"; }
	        }
	
	        public static String MeasureDataMl {
	            get { return MeasureData + DS + "ml"; }
	        }
	
	        public static String MeasureDataMeasures {
	            get { return MeasureData + DS + "measures"; }
	        }
	
	        public static String MeasureDataMeasuresTrash {
	            get { return MeasureDataMeasures + DS + "trash"; }
	        }
	
	        public static String MeasureDataMeasuresExport {
	            get { return MeasureDataMeasures + DS + "export"; }
	        }
	
	        /// <summary>
	        /// This folder sits directly in the data root, beside measureApp rather than inside it.
	        /// </summary>
	        public static String MeasureDataMeasuresExport_NEW {
	            get { return CurrentDataFolder + DS + "export_measureApp"; }
	        }
	
	        public static String MeasureDataMeasuresSave {
	            get { return MeasureDataMeasures + DS + "save"; }
	        }
	
	        public static String MeasureService {
	            get { return MeasureWorkingFold + DS + "service"; }
	        }
	
	        public static String MeasureServiceImg {
	            get { return MeasureService + DS + "img"; }
	        }
	
	
	        public static String FactoryFold {
	            get { return HomeDir + DS + "factoryApp"; }
	        }
	
	        public static String FactoryService {
	            get { return FactoryFold + DS + "service"; }
	        }
	
	        public static String FactoryData {
	            get { return FactoryFold + DS + "data"; }
	        }
	
	        public static String FactoryDataExport {
	            get { return FactoryData + DS + "export"; }
	        }
	
	        /// <summary>
	        /// ManageFold follows the working root, while ManageDocFold below always uses HomeDir;
	        /// the two are the same folder only while no working folder is set.
	        /// </summary>
	        public static String ManageFold {
	            get { return CurrentWorkingFolder + DS + "manageApp"; }
	        }
	
	        public static String ManageDocFold {
	            get { return HomeDir + DS + "manageApp"; }
	        }
	
	        public static String ManageImported {
	            get { return ManageFold + DS + "imported"; }
	        }
	
	        public static String ManageData {
	            get { return ManageFold + DS + "data"; }
	        }
	
	        public static String LogFold {
	            get { return HomeDir + DS + "log"; }
	        }
	    }
}
