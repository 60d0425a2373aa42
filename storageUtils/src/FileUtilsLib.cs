/*
 * Creates the storage folder tree from the paths in FileUtilsContext and wraps common file reads,
 * writes, copies and moves so that most failures come back as false or null. The prepare methods
 * for single folders create their folder when it is missing and return its DirectoryInfo. The file
 * helpers, the import list and the per-app logs build their paths through those methods, so any of
 * these calls may create folders along the way. Call setWorkingHomeDir before creating folders,
 * because paths are computed from the working root at each call, and folders made earlier stay
 * under the fallback root.
 */
using System;
using System.IO;

namespace storageUtils
{
	public class FileUtilsLib
	{

		/// <summary>
		/// The log tree is created first, since the manage step writes to the manage log as it
		/// creates each folder.
		/// </summary>
		public static void prepareCompleteStructure()
		{
			prepareLogStructure();
			prepareMeasureStructure();
			prepareFactoryStructure();
			prepareManageStructure();
		}

		public static void prepareMeasureStructure()
		{
			// Parents come before children here, although DirectoryInfo.Create also makes any
			// missing parents. The save folder is not in this list; prepareMeasureDataMeasuresSave
			// makes it when it is needed.
			String[] ss = new String[] {
				FileUtilsContext.MeasureDataFold
				, FileUtilsContext.MeasureWorkingFold
				, FileUtilsContext.MeasureData
				, FileUtilsContext.MeasureDataMl
				, FileUtilsContext.MeasureDataMeasures
				, FileUtilsContext.MeasureDataMeasuresTrash
				, FileUtilsContext.MeasureDataMeasuresExport
				, FileUtilsContext.MeasureDataMeasuresExport_NEW
				, FileUtilsContext.MeasureService
				, FileUtilsContext.MeasureServiceImg
			};
			foreach (String s in ss)
			{
				createDir(s);
			}

		}

		public static void prepareFactoryStructure()
		{
			String[] ss = new String[] {
				FileUtilsContext.FactoryFold
				, FileUtilsContext.FactoryService
				, FileUtilsContext.FactoryData
				, FileUtilsContext.FactoryDataExport
			};
			foreach (String s in ss)
			{
				createDir(s);
			}

		}

		/// <summary>
		/// Does nothing when the folder exists. An IOException is dropped, while other exceptions
		/// such as UnauthorizedAccessException reach the caller.
		/// </summary>
		private static void createDir(String s)
		{
			DirectoryInfo di = new DirectoryInfo(s);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
				}
			}
		}

		/// <summary>
		/// Unlike createDir, this catches every exception and appends a timestamped line to the
		/// manage log for each folder it creates or fails to create; folders that already exist
		/// leave no log line.
		/// </summary>
		public static void prepareManageStructure()
		{
			String[] ss = new String[] {
				FileUtilsContext.ManageFold
				, FileUtilsContext.ManageImported
				, FileUtilsContext.ManageData
			};
			foreach (String s in ss)
			{
				DirectoryInfo di = new DirectoryInfo(s);
				if (!di.Exists)
				{
					try
					{
						di.Create();
						logManageApp(di.FullName + " created");
					}
					catch (IOException ioe)
					{
						logManageApp(di.FullName + " NOT created, ioe: " + ioe.Message);
					}
					catch (Exception e)
					{
						logManageApp(di.FullName + " NOT created, e: " + e.Message);
					}
				}
			}

		}

		/// <summary>
		/// Creates the log folder and drops any IOException; no log line is written here, because
		/// the log folder is the folder being made.
		/// </summary>
		public static void prepareLogStructure()
		{
			String[] ss = new String[] {
				FileUtilsContext.LogFold,
			};
			foreach (String s in ss)
			{
				DirectoryInfo di = new DirectoryInfo(s);
				if (!di.Exists)
				{
					try
					{
						di.Create();
					}
					catch (IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Returns the folder's DirectoryInfo, creating the folder and any missing parents first.
		/// Null means Create threw an IOException; other exceptions propagate. Each per-folder
		/// method below repeats this pattern for one fixed path.
		/// </summary>
		public static DirectoryInfo prepareGeneralFolder(String folder)
		{
			DirectoryInfo di = new DirectoryInfo(folder);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
					return null;
				}
			}
			return di;
		}

		//Measure----------------------------------------
		public static DirectoryInfo prepareMeasureDataFold()
		{
			return prepareGeneralFolder(FileUtilsContext.MeasureDataFold);
		}

		public static DirectoryInfo prepareMeasureWorkingFold()
		{
			return prepareGeneralFolder(FileUtilsContext.MeasureWorkingFold);
		}

		public static DirectoryInfo prepareMeasureData()
		{
			DirectoryInfo di = new DirectoryInfo(FileUtilsContext.MeasureData);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
					return null;
				}
			}
			return di;
		}

		public static DirectoryInfo prepareMeasureDataMeasures()
		{
			DirectoryInfo di = new DirectoryInfo(FileUtilsContext.MeasureDataMeasures);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
					return null;
				}
			}
			return di;
		}

		public static DirectoryInfo prepareMeasureDataMl()
		{
			DirectoryInfo di = new DirectoryInfo(FileUtilsContext.MeasureDataMl);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
					return null;
				}
			}
			return di;
		}

		public static DirectoryInfo prepareMeasureDataMeasuresTrash()
		{
			DirectoryInfo di = new DirectoryInfo(FileUtilsContext.MeasureDataMeasuresTrash);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
					return null;
				}
			}
			return di;
		}

		public static DirectoryInfo prepareMeasureDataMeasuresExport()
		{
			DirectoryInfo di = new DirectoryInfo(FileUtilsContext.MeasureDataMeasuresExport);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
					return null;
				}
			}
			return di;
		}

		public static DirectoryInfo prepareMeasureDataMeasuresExport_NEW()
		{
			DirectoryInfo di = new DirectoryInfo(FileUtilsContext.MeasureDataMeasuresExport_NEW);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
					return null;
				}
			}
			return di;
		}

		public static DirectoryInfo prepareMeasureDataMeasuresSave()
		{
			DirectoryInfo di = new DirectoryInfo(FileUtilsContext.MeasureDataMeasuresSave);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
					return null;
				}
			}
			return di;
		}

		public static DirectoryInfo prepareMeasureService()
		{
			DirectoryInfo di = new DirectoryInfo(FileUtilsContext.MeasureService);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
					return null;
				}
			}
			return di;
		}

		public static DirectoryInfo prepareMeasureServiceImg()
		{
			DirectoryInfo di = new DirectoryInfo(FileUtilsContext.MeasureServiceImg);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
					return null;
				}
			}
			return di;
		}

		// Factory---------------------------------
		public static DirectoryInfo prepareFactoryFold()
		{
			DirectoryInfo di = new DirectoryInfo(FileUtilsContext.FactoryFold);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
					return null;
				}
			}
			return di;
		}

		public static DirectoryInfo prepareFactoryService()
		{
			DirectoryInfo di = new DirectoryInfo(FileUtilsContext.FactoryService);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
					return null;
				}
			}
			return di;
		}

		public static DirectoryInfo prepareFactoryData()
		{
			DirectoryInfo di = new DirectoryInfo(FileUtilsContext.FactoryData);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
					return null;
				}
			}
			return di;
		}

		public static DirectoryInfo prepareFactoryDataExport()
		{
			DirectoryInfo di = new DirectoryInfo(FileUtilsContext.FactoryDataExport);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
					return null;
				}
			}
			return di;
		}

		// Log ------------------------------------

		public static DirectoryInfo prepareLogFold()
		{
			DirectoryInfo di = new DirectoryInfo(FileUtilsContext.LogFold);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
					return null;
				}
			}
			return di;
		}

		// Manage ---------------------------------

		public static DirectoryInfo prepareManageFold()
		{
			DirectoryInfo di = new DirectoryInfo(FileUtilsContext.ManageFold);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
					return null;
				}
			}
			return di;
		}

		/// <summary>
		/// This folder is always under HomeDir, unlike prepareManageFold, which follows the working
		/// root.
		/// </summary>
		public static DirectoryInfo prepareManageDocFold()
		{
			DirectoryInfo di = new DirectoryInfo(FileUtilsContext.ManageDocFold);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
					return null;
				}
			}
			return di;
		}

		public static DirectoryInfo prepareManageImported()
		{
			DirectoryInfo di = new DirectoryInfo(FileUtilsContext.ManageImported);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
					return null;
				}
			}
			return di;
		}

		public static DirectoryInfo prepareManageData()
		{
			DirectoryInfo di = new DirectoryInfo(FileUtilsContext.ManageData);
			if (!di.Exists)
			{
				try
				{
					di.Create();
				}
				catch (IOException)
				{
					return null;
				}
			}
			return di;
		}

		// FILE FILE FILE ----------------------------------------

		public static FileInfo prepareImporsDefaultFI()
		{
			// Only builds the path to imports.dat in the imported folder, creating that folder;
			// the file itself is neither created nor opened.
			FileInfo fi = new FileInfo(prepareManageImported().FullName + Path.DirectorySeparatorChar + FileUtilsContext.IMPORTED_FILE_MANAGE_APP);
			return fi;
		}

		// Lib ------------------------------------

		public static String loadImg(String imgName)
		{
			// Looks in the measure service img folder and creates that folder if it is missing.
			// imgName is appended exactly as given.
			FileInfo fi = new FileInfo(
				prepareMeasureServiceImg().FullName +
				Path.DirectorySeparatorChar +
				imgName
				);
			if (fi.Exists)
			{
				// ToString gives back the path the FileInfo was built from, here the full path, so
				// callers get a path string rather than image data. A missing file gives null.
				return fi.ToString();
			}
			return null;
		}

		public static FileInfo prepareLogFileInfo(String fileName)
		{
			// Log files sit directly in the log folder, which is created here if it is missing.
			FileInfo fi = new FileInfo(prepareLogFold().FullName + Path.DirectorySeparatorChar + fileName);
			return fi;
		}

		/// <summary>
		/// Returns true only after the whole array is written and flushed. FileMode.Create replaces
		/// an existing file or makes a new one, so a failure midway can leave a shortened file;
		/// every exception gives false.
		/// </summary>
		public static bool storeBytes(FileInfo fi, Byte[] data)
		{
			FileStream fs = null;
			try
			{
				fs = new FileStream(fi.FullName, FileMode.Create);
				fs.Write(data, 0, data.Length);
				fs.Flush();
				fs.Close();
				return true;
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			catch (System.Security.SecurityException)
			{
			}
			catch (Exception)
			{
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the whole file contents, or null when opening or reading throws an IOException
		/// (including for a missing file) or when the array cannot be allocated.
		/// UnauthorizedAccessException is not caught and reaches the caller.
		/// </summary>
		public static Byte[] loadBytes(FileInfo fi)
		{
			FileStream fs = null;
			Byte[] bs;
			try
			{
				fs = fi.OpenRead();
				// The cast limits files to int range, so a file past 2 GB gives null; a single
				// Read may return fewer bytes than asked, and the rest of the array then stays
				// zero.
				int iLength = (int)fs.Length;
				bs = new Byte[iLength];
				fs.Read(bs, 0, iLength);
				fs.Flush();
				fs.Close();
				return bs;
			}
			catch (OutOfMemoryException)
			{
				if (fs != null)
				{
					fs.Close();
				}
			}
			catch (IOException)
			{
				if (fs != null)
				{
					fs.Close();
				}
			}
			catch (OverflowException)
			{
				if (fs != null)
				{
					fs.Close();
				}
			}
			return null;
		}

		/// <summary>
		/// The four store methods differ only in how the writer is opened and whether a newline
		/// follows the data. CreateText replaces any existing file, while AppendText adds to the
		/// end and creates the file if it is missing. The writer is opened before storeString's
		/// try, so a failure to open throws instead of returning false.
		/// </summary>
		public static bool storeStringNewFile(FileInfo fi, String data)
		{
			StreamWriter sw = fi.CreateText();
			return storeString(sw, data, false);
		}

		public static bool storeStringAppendFile(FileInfo fi, String data)
		{
			StreamWriter sw = fi.AppendText();
			return storeString(sw, data, false);
		}

		public static bool storeStringLineNewFile(FileInfo fi, String data)
		{
			StreamWriter sw = fi.CreateText();
			return storeString(sw, data, true);
		}

		public static bool storeStringLineAppendFile(FileInfo fi, String data)
		{
			StreamWriter sw = fi.AppendText();
			return storeString(sw, data, true);
		}

		/// <summary>
		/// WriteLine adds Environment.NewLine after the data. Any exception from writing, flushing
		/// or closing gives false, and the finally block closes the writer in every case.
		/// </summary>
		private static bool storeString(StreamWriter sw, String data, bool isSingleLine)
		{
			try
			{
				if (isSingleLine)
				{
					sw.WriteLine(data);
				}
				else
				{
					sw.Write(data);
				}
				sw.Flush();
				sw.Close();
				return true;
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			catch (System.Security.SecurityException)
			{
			}
			catch (Exception)
			{
			}
			finally
			{
				if (sw != null)
				{
					sw.Close();
				}
			}
			return false;
		}

		/// <summary>
		/// Reads the whole file as text. The reader is opened outside the try, so a missing file
		/// throws rather than returning null; only errors while reading give null.
		/// </summary>
		public static String loadString(FileInfo fi)
		{
			StreamReader sr = new StreamReader(fi.FullName);
			try
			{
				String s = sr.ReadToEnd();
				sr.Close();
				return s;
			}
			catch (Exception)
			{
				if (sr != null)
				{
					sr.Close();
				}
				return null;
			}
		}

		/// <summary>
		/// Unlike the other members, this is an instance method; the caller owns the returned
		/// stream and must close it.
		/// </summary>
		public FileStream getfileStream(FileInfo fi)
		{
			return fi.OpenRead();
		}

		/// <summary>
		/// Any failure gives false, including an existing destination file, which File.Move
		/// refuses.
		/// </summary>
		public static bool moveFile(FileInfo sourceFI, FileInfo destFI)
		{
			try
			{
				File.Move(sourceFI.FullName, destFI.FullName);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static bool copyFile(FileInfo sourceFI, FileInfo destFI)
		{
			try
			{
				// The destination folder is created first so that a copy into a new folder works.
				// File.Copy without overwrite fails when the destination already exists, and that
				// case gives false.
				if (!destFI.Directory.Exists)
				{
					Directory.CreateDirectory(destFI.DirectoryName);
				}
				File.Copy(sourceFI.FullName, destFI.FullName);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static bool addToImport(String data)
		{
			// Writes to the same imports.dat path as prepareImporsDefaultFI. The data is appended
			// with no newline, so callers must supply their own separators.
			FileInfo fi_importDat = new FileInfo(prepareManageImported().FullName + Path.DirectorySeparatorChar + "imports.dat");
			return storeStringAppendFile(fi_importDat, data);
		}

		/// <summary>
		/// A null or empty path gives null; otherwise OpenText throws if the file is missing.
		/// </summary>
		public static StreamReader getStreamReader(String filePath)
		{
			FileInfo fi = null;
			if (filePath != null && !filePath.Equals(""))
			{
				fi = new FileInfo(filePath);
				return fi.OpenText();
			}
			return null;
		}

		/// <summary>
		/// A null or empty path falls back to the default imports.dat. Only FileNotFoundException
		/// becomes null, so a missing folder or denied access still throws.
		/// </summary>
		public static StreamReader loadImportedData(String filePath)
		{
			FileInfo fi = null;
			if (filePath != null && !filePath.Equals(""))
			{
				fi = new FileInfo(filePath);
			}
			else
			{
				fi = prepareImporsDefaultFI();
			}
			try
			{
				return fi.OpenText();
			}
			catch (FileNotFoundException)
			{
				return null;
			}
		}
		/// <summary>
		/// Each call opens this app's log file, appends one timestamped line and closes the file
		/// again; the result is false when the write fails.
		/// </summary>
		public static bool logMeasureApp(String line)
		{
			return storeStringLineAppendFile(prepareLogFileInfo(Context.LOG_FILE_MEASURE_APP), getTimeRecordLog() + line);
		}

		public static bool logManageApp(String line)
		{
			return storeStringLineAppendFile(prepareLogFileInfo(Context.LOG_FILE_MANAGE_APP), getTimeRecordLog() + line);
		}

		public static bool logFactoryApp(String line)
		{
			return storeStringLineAppendFile(prepareLogFileInfo(Context.LOG_FILE_FACTORY_APP), getTimeRecordLog() + line);
		}


		/// <summary>
		/// The stamp uses local time, read at each call.
		/// </summary>
		private static String getTimeRecordLog()
		{
			// HH is the 24-hour clock, so 21:05:07 on 3 Feb 2024 gives 24_02_03__21_05_07__.
			return String.Format("{0:yy_MM_dd__HH_mm_ss__}", DateTime.Now);
		}

		/// <summary>
		/// Takes the executable's full path. If the folder holding the executable is named VIPA in
		/// any letter case, that folder becomes the working root; otherwise the working root is the
		/// personal folder itself, with no VIPA segment. For C:\Tools\VIPA\app.exe, MeasureService
		/// becomes C:\Tools\VIPA\measureApp\service; for C:\Tools\bin\app.exe with a personal
		/// folder of D:\Docs, it becomes D:\Docs\measureApp\service.
		/// </summary>
		public static void setWorkingHomeDir(String exeFilePath)
		{
			DirectoryInfo di = new DirectoryInfo(exeFilePath);
			DirectoryInfo parent = di.Parent;
			DirectoryInfo grandParent = parent.Parent;
			DirectoryInfo ggrandParent = grandParent.Parent;
			if (String.Compare(parent.Name, "VIPA", true) == 0)
			{
				FileUtilsContext.CurrentWorkingFolder = parent.FullName;
			}
			else
			{
				FileUtilsContext.CurrentWorkingFolder = FileUtilsContext.PersonalFolder;
			}
		}
	}
}
