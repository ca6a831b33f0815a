using System;
using System.IO;
using System.Collections.Generic;

using System.Xml;
using System.Xml.Schema;

namespace ConsLib
	{
	//---------------------------------------------------------------
	//-----   Class ConfigFile, XML Config-File Processor
	public class ConfigPath
		{
		public string id;					// 'id' of this object.
		public string rootId;				// If not null, this entry's 'path' is relative to the root 'id', if any.
		public string type;					// 'type' of this object (not always used).
		public string info;					// some other info (not always used).
		public string envVar;				// if there's an environment variable, it might override 'path'.
		public string path;					// The folder path or file path, possibly relative to 'rootId'.
		public string fullPath;				// The full path of the folder or file, with 'rootId' prepended as needed, changing '/' to '\'.
		public bool exists;					// If true, the folder-path or file-path exists.
		public DateTime lastModUtc;			// The time this folder or file was last modified in UTC.
		}

	public class ConfigString
		{
		public string id;					// 'id' of this object.
		public string type;					// 'type' of this object (not always used).
		public string info;					// some other info (not always used).
		public string value;				// value of this XML Config string.
		}

	public class ConfigInt
		{
		public string id;					// 'id' of this object.
		public string type;					// 'type' of this object (not always used).
		public string info;					// some other info (not always used).
		public int value;						// value of this XML Config integer.
		}

	public class ConfigFloat
		{
		public string id;					// 'id' of this object.
		public string type;					// 'type' of this object (not always used).
		public string info;					// some other info (not always used).
		public double value;					// value of this XML Config floating-point value.
		}

	/// <summary>
	/// Loads the Folders, Files, Strings, Ints, Floats and CmdLnArgs sections of one XML settings
	/// file into lists keyed by the 'id' attribute.
	/// </summary>
	public class ConfigFile
		{
		/// <summary>
		/// These attribute names apply to every section, so changing one changes which XML is
		/// accepted everywhere.
		/// </summary>
		public static string idStr = "id";
		public static string rootIdStr = "rootId";
		public static string envVarStr = "envVar";
		public static string typeStr = "type";
		public static string infoStr = "info";

		public bool configFileLoaded = false;

		public string cfgFileName;
		public string cfgFilePath;
		public string cfgFileSpec;
		public SortedList<string, ConfigPath> folderList = null;
		public SortedList<string, ConfigPath> fileList = null;
		public SortedList<string, ConfigString> stringList = null;
		public SortedList<string, ConfigInt> intList = null;
		public SortedList<string, ConfigFloat> floatList = null;

		public CommandLine cmdLn = null;
		
		public ConfigFile()
			{
			}

		/// <summary>
		/// Clear out all arrays, freeing memory.
		/// </summary>
		public void Clear()
			{
			// The lists are emptied but kept, so the getters still find non-null lists and return
			// their defaults.
			if (folderList != null)
				folderList.Clear();
			if (fileList != null)
				fileList.Clear();
			if (stringList != null)
				stringList.Clear();
			if (intList != null)
				intList.Clear();
			if (floatList != null)
				floatList.Clear();
			}

		/// <summary>
		/// Once a configFile has been checked for errors, we can load path-values from it.
		/// If there are errors, an error message is given and this method returns false.
		/// <para>NOTE: The 'configFileSpec' string is optional. If it is null, the default
		/// configuration file name is used.</para>
		/// </summary>
		/// <param name="configFileSpec">The optional path and name of the configuration file to load, or NULL if not given.</param>
		/// <param name="defaultPath">The path where the configuration file is expected to be, if 'configFileSpec' doesn't specify a path.</param>
		public bool LoadConfigFile(string configFileSpec, string defaultPath, CommandLine cmdLnObject)
			{
			// These are reset before any check, so after a failed load cmdLn is null and the name
			// fields describe only the latest attempt.
			cfgFileName = null;
			cfgFilePath = null;
			cfgFileSpec = null;
			cmdLn = null;

			string configFileFullSpec;

			if (configFileSpec == null)
				{
				cfgFileName = Cns.defaultConfigName;
				cfgFilePath = (defaultPath == null ? Environment.CurrentDirectory : defaultPath);
				}
			else
				{
				cfgFileName = System.IO.Path.GetFileName(configFileSpec);
				cfgFilePath = System.IO.Path.GetDirectoryName(configFileSpec);

				// GetDirectoryName returns an empty string for a bare name. For example, "app.xml"
				// has no folder part, so the default path or the current directory is used.
				if (cfgFilePath == String.Empty)
					cfgFilePath = (defaultPath == null ? Environment.CurrentDirectory : defaultPath);
				}

			Cns.endPathWithBackslash(ref cfgFilePath);

			// For example, "C:\App\" + "app.xml" gives "C:\App\app.xml".
			configFileFullSpec = cfgFilePath + cfgFileName;

			if (!File.Exists(configFileFullSpec))
				{
				Cns.ReportError("Cannot find the specified XML configuration file ('" + configFileFullSpec + "').");
				return false;
				}

			XmlDocument doc = new XmlDocument();
			// Stops the loader from fetching external resources such as DTDs or entities named in
			// the file.
			doc.XmlResolver = null;

			// Only XML parse errors are reported here. I/O errors such as denied access are not
			// caught and reach the caller.
			try {doc.Load(configFileFullSpec);}
			catch (XmlException exc)
				{
				Cns.ReportException("Cannot load the specified XML configuration file ('" + cfgFileName + "');", exc.Message);
				return false;
				}
			
			// This is set before the sections load, because loadCmdArgsElement skips command-line
			// args when cmdLn is null.
			cmdLn = cmdLnObject;

			XmlNode nRoot = doc.DocumentElement;

			// Folders must load before files, because file rootIds are resolved against folder
			// fullPaths with no rebuild. The && chain stops at the first section that fails,
			// leaving later lists unloaded.
			if (!(loadFoldersElement(nRoot.SelectNodes("Folders/folder")) &&
				  loadFilesElement(nRoot.SelectNodes("Files/file")) &&
				  loadStringsElement(nRoot.SelectNodes("Strings/string")) &&
				  loadIntsElement(nRoot.SelectNodes("Ints/int")) &&
				  loadFloatsElement(nRoot.SelectNodes("Floats/float")) &&
				  loadCmdArgsElement(nRoot.SelectNodes("CmdLnArgs/cmdArg"))))
				return false;

			configFileLoaded = true;
			return true;
			}

//-------------------------------------------------------------------
//-------------------------------------------------------------------
//-----   Methods used for Accessing XML Configuration File Data

		/// <summary>
		/// <para>Replace the 'path' of a folder, using its name as found in the configuration file.
		/// Calls rebuildFolderPaths to recompute full paths, and then rebuildFilePaths to recompute file paths.</para>
		/// </summary>
		/// <param name="idName">The XML Configuration 'id' of the folder to be changed.</param>
		/// <param name="newProvidedPath">The new 'path' to be assigned.</param>
		public bool setFolderPathByName(string idName, string newProvidedPath)
			{
			ConfigPath cfgPath;
			string rootIdPath;

			if (folderList == null || !folderList.TryGetValue(idName, out cfgPath))
				return false;

			// The new path gets a trailing backslash because other folders and files may be built
			// on it by plain concatenation.
			Cns.endPathWithBackslash(ref newProvidedPath);
			cfgPath.path = newProvidedPath;

			if (cfgPath.rootId != null)
				{
				rootIdPath = getRootPath(cfgPath.rootId, false);

				if (rootIdPath == null)
					return false;

				cfgPath.fullPath = rootIdPath + newProvidedPath;
				}
			else
				cfgPath.fullPath = newProvidedPath;

			// Other folders and files may use this folder as their root, so they are all rebuilt
			// after it changes.
			rebuildFolderPaths();
			rebuildFilePaths();
			return true;
			}

		/// <summary>
		/// Call this if multiple changes were made to folder paths.  It isn't necessary
		/// to call rebuildFolderPaths() more than once when multiple changes were made.
		/// The setFolderPathByName() method automatically calls this method.
		/// </summary>
		public void rebuildFolderPaths()
			{
			if (folderList == null)
				return;

			for (int i=0; i < folderList.Count; i++)
				{
				ConfigPath cfgPath = folderList.Values[i];
				if (cfgPath.rootId != null)									// If this folder's 'path' is relative to another folder's 'path',
					cfgPath.fullPath = getRootPath(cfgPath.rootId, true) + cfgPath.path;	// then build up the 'path' to the folder here.
				}
			}

		/// <summary>
		/// Call this if multiple changes were made to file paths.  It isn't necessary
		/// to call rebuildFilesPaths() more than once when multiple changes were made.
		/// The setFolderPathByName() method automatically calls this method.
		/// </summary>
		public void rebuildFilePaths()
			{
			if (fileList == null || folderList == null)
				return;

			for (int i=0; i < fileList.Values.Count; i++)
				{
				ConfigPath cfgPath = fileList.Values[i];
				if (cfgPath.rootId != null)								// If this file's 'path' is relative to another folder's 'path',
					{											// then build up the 'path' to the file here.
					// No rebuild here, so this relies on rebuildFolderPaths having run first;
					// setFolderPathByName calls them in that order. Files without a rootId keep
					// their old fullPath and exists.
					cfgPath.fullPath = getRootPath(cfgPath.rootId, false) + cfgPath.path;
					cfgPath.exists = File.Exists(cfgPath.fullPath);
					}
				}
			}

		/// <summary>
		/// RootId-folders might be relative to some other folder.
		/// If 'rebuild' is true, this routine recomputes the ".fullPath" of the folder from other folders referenced by its
		/// ".rootId".  Otherwise the folder's current ".fullPath" value is returned.
		/// </summary>
		/// <param name="rootId">The 'id' of a folder, relative to which the current folder's ".path" is relative.</param>
		/// <param name="rebuild">If true, ".fullPath" will be updated from the other folder paths referenced, recursively.</param>
		/// <returns>The ".fullPath" of the current folder, optionally rebuilt from ".path" and other ".fullPath" values.</returns>
		public string getRootPath(string rootId, bool rebuild)
			{
			ConfigPath cfgPath;


			if (folderList == null)
				{
				Cns.ReportError("Could not get a rootId folder (id=\"" + rootId + "\"); the folder-list is empty.");
				return null;
				}


			if (!folderList.TryGetValue(rootId, out cfgPath))
				{
				Cns.ReportError("The root folder with id=\"" + rootId + "\" is not in the folder list.");
				return null;
				}

			// A folder without a rootId has fullPath equal to path, both at load and in
			// setFolderPathByName, so path is returned directly and ends the recursion.
			if (cfgPath.rootId == null)
				return cfgPath.path;

			// With rebuild false, the stored fullPath is returned as is, so it is only current if
			// the folders were loaded or rebuilt first.
			if (rebuild)
				{
				cfgPath.fullPath = getRootPath(cfgPath.rootId, true) + cfgPath.path;
				cfgPath.exists = Directory.Exists(cfgPath.fullPath);
				}

			return cfgPath.fullPath;
			}

		/// <summary>
		/// This method returns the name of a folder's path with all environment variables, and
		/// all inferred root folders, substituted with values and merged in correctly.
		/// </summary>
		/// <param name="name">The id associated with the folder in the XML Configuration file.</param>
		/// <param name="defaultPath">The path to use if this folder is not found.</param>
		/// <returns>The path of the 'name's 'path' as found in the XML Configuration file,
		/// or the 'defaultPath' that is given if not found.</returns>
		public string getFullPathByName(string name, string defaultPath)
			{
			ConfigPath cfgPath = null;

			// The stored fullPath is returned even if that folder is missing on disk; defaultPath
			// is used only when the id is unknown.
			return (folderList != null && folderList.TryGetValue(name, out cfgPath) ? cfgPath.fullPath : defaultPath);
			}

		/// <summary>
		/// This method returns the ConfigPath object associated with the named folder.
		/// </summary>
		/// <param name="name">The id associated with the folder in the XML Configuration file.</param>
		/// <returns>The ConfigPath object associated with the named folder. If not found null is returned.</returns>
		public ConfigPath getFolderByName(string name)
			{
			ConfigPath cfgPath = null;

			return (folderList != null && folderList.TryGetValue(name, out cfgPath) ? cfgPath : null);
			}

		/// <summary>
		/// This method returns the named file's full path with all environment variables, and
		/// all inferred root folders, substituted with values and merged in correctly.
		/// </summary>
		/// <param name="name">The id associated with the file in the XML Configuration file.</param>
		/// <param name="defaultPath">The file's path to use if this file is not found.</param>
		/// <returns>The full path of the 'name's 'path' as found in the XML Configuration file,
		/// or the 'defaultPath' that is given if not found.</returns>
		public string getFilePathByName(string name, string defaultPath)
			{
			ConfigPath cfgPath = null;

			return (fileList != null && fileList.TryGetValue(name, out cfgPath) ? cfgPath.fullPath : defaultPath);
			}

		/// <summary>
		/// This method returns the ConfigPath object associated with the named file.
		/// </summary>
		/// <param name="name">The id associated with the file in the XML Configuration file.</param>
		/// <returns>The ConfigPath object associated with the named file. If not found null is returned.</returns>
		public ConfigPath getFileByName(string name)
			{
			ConfigPath cfgPath = null;

			return (fileList != null && fileList.TryGetValue(name, out cfgPath) ? cfgPath : null);
			}

		/// <summary>
		/// This method returns the string associated with 'name'.
		/// </summary>
		/// <param name="name">The id associated with the string in the XML Configuration file.</param>
		/// <param name="defaultString">What to return if 'name' is not in the stringList.</param>
		/// <returns>the string associated with 'name' from the XML Configuration file.</returns>
		public string getStringByName(string name, string defaultString)
			{
			ConfigString cfgString;

			// A missing id, a null value and an empty value all give defaultString, so an empty
			// element can't override the default.
			if (!(stringList != null && stringList.TryGetValue(name, out cfgString) && cfgString != null && cfgString.value != null && cfgString.value.Length >= 1))
				return defaultString;

			return cfgString.value;
			}

		/// <summary>
		/// This method returns the Int associated with 'name'.
		/// </summary>
		/// <param name="name">The id associated with the integer var in the XML Configuration file.</param>
		/// <param name="value">The found value is returned in this parameter. If it doesn't exist, value=int.MinValue.</param>
		/// <returns>true if the integer was found; false otherwise.</returns>
		public bool getIntByName(string name, out int value)
			{
			ConfigInt cfgInt;

			// int.MinValue is only a sentinel. A stored int.MinValue looks the same, so test the
			// return value instead.
			value = int.MinValue;

			if (!(intList != null && intList.TryGetValue(name, out cfgInt)))
				return false;

			value = cfgInt.value;

			return true;
			}

		/// <summary>
		/// This method returns the Float (double precision) associated with 'name'.
		/// </summary>
		/// <param name="name">The id associated with the double var in the XML Configuration file.</param>
		/// <param name="value">The found value is returned in this parameter. If it doesn't exist, value=Double.NaN.</param>
		/// <returns>true if the double was found; false otherwise.</returns>
		public bool getFloatByName(string name, out double value)
			{
			ConfigFloat cfgFloat;

			// NaN is set when the id is missing. Test the return value rather than comparing to
			// NaN, since NaN never equals itself.
			value = Double.NaN;

			if (!(floatList != null && floatList.TryGetValue(name, out cfgFloat)))
				return false;

			value = cfgFloat.value;

			return true;
			}

//----------------------------------------------------------------------------------
//-----   Methods used for Loading the different types of XML Configuration File Data

		private bool loadFoldersElement(XmlNodeList folders)
			{
			if (folders == null)
				return true;

			// The list is made only once and is not emptied by a new load. Ids from an earlier
			// load still in the list count as duplicates, so call Clear before reloading.
			// SelectNodes returns an empty list for a missing section, so an empty collection is
			// still created.
			if (folderList == null)
				folderList = new SortedList<string, ConfigPath>(folders.Count, StringComparer.CurrentCulture);

			// Get the data.
			for (int i=0; i < folders.Count; i++)
				{
				XmlNode xNode = folders[i];

				if (xNode == null)
					continue;

				string id = Cns.getXmlAttribute(xNode, idStr);

				if (id == null)
					{
					// The number is the element's 0-based position among the selected folder
					// elements; for example, the first one reports "#0".
					Cns.ReportError("In configuration file, no ID found for folder #" + i.ToString() + ".");
					return false;
					}

				if (folderList.IndexOfKey(id) >= 0)
					{
					Cns.ReportError("In configuration file, duplicate folder ID found: <folder id=\"" + id + "\">.");
					return false;
					}

				ConfigPath cfgPath = new ConfigPath();
				cfgPath.id = id;
				cfgPath.rootId = Cns.getXmlAttribute(xNode, rootIdStr);
				cfgPath.envVar = Cns.getXmlAttribute(xNode, envVarStr);	// If the string represents an environment variable, use that value if it's non-null.
				cfgPath.path = xNode.InnerText.Trim();					// Get rid of any white-space surrounding the folder described.

				// Folder paths get a trailing backslash so that rootPath + path concatenation
				// works for folders nested under this one.
				if (cfgPath.path != null)
					Cns.endPathWithBackslash(ref cfgPath.path);

				if (cfgPath.envVar != null)
					cfgPath.path = Cns.getPathEnvironmentVariable(cfgPath.envVar, cfgPath.path);

				cfgPath.type = Cns.getXmlAttribute(xNode, typeStr);
				cfgPath.info = Cns.getXmlAttribute(xNode, infoStr);

				folderList.Add(id, cfgPath);
				}

			// If there are any 'rootId' attributes that indicate this folder path is relative to
			// the indicated other folder, then update the fullPath to include the root path.
			for (int i=0; i < folderList.Count; i++)
				{
				ConfigPath cfgPath = folderList.Values[i];

				if (cfgPath.rootId == null)									// If this folder's 'path' is not relative to another folder's 'path', use it as is;
					cfgPath.fullPath = cfgPath.path;
				else
					{
					string rootPath = getRootPath(cfgPath.rootId, true);	// otherwise build up the 'path' to the folder here.

					if (rootPath == null)
						return false;

					cfgPath.fullPath = rootPath + cfgPath.path;
					}

				cfgPath.exists = (cfgPath.fullPath != null && Directory.Exists(cfgPath.fullPath));

				// DateTime.MinValue marks a folder that doesn't exist; the same applies to files.
				cfgPath.lastModUtc = (cfgPath.exists ? Directory.GetLastWriteTimeUtc(cfgPath.fullPath) : DateTime.MinValue);
				}

			return true;
			}

		private bool loadFilesElement(XmlNodeList files)
			{
			if (files == null)
				return true;

			if (fileList == null)
				fileList = new SortedList<string, ConfigPath>(files.Count, StringComparer.CurrentCulture);

			// Get the data.
			for (int i=0; i < files.Count; i++)
				{
				XmlNode xNode = files[i];
				string id = Cns.getXmlAttribute(xNode, idStr);					// Get the 'id' attribute.  It must exist.

				if (id == null)
					{
					Cns.ReportError("In configuration file, no ID found for <file> element #" + i.ToString() + ".");
					return false;
					}

				if (fileList.IndexOfKey(id) >= 0)
					{
					Cns.ReportError("In configuration file, duplicate file ID found: <file id=\"" + id + "\">.");
					return false;
					}

				ConfigPath cfgPath = new ConfigPath();
				cfgPath.id = id;
				cfgPath.envVar = Cns.getXmlAttribute(xNode, envVarStr);			// If the string represents an environment variable, get its value.

				if (cfgPath.envVar != null)
					cfgPath.path = Cns.getStringEnvironmentVariable(cfgPath.envVar, cfgPath.path);

				if (cfgPath.path == null)
					cfgPath.path = xNode.InnerText.Trim();						// Get rid of any white-space surrounding the file described.

				cfgPath.type = Cns.getXmlAttribute(xNode, typeStr);
				cfgPath.info = Cns.getXmlAttribute(xNode, infoStr);
				cfgPath.rootId = Cns.getXmlAttribute(xNode, rootIdStr);

				if (cfgPath.rootId == null)
					cfgPath.fullPath = cfgPath.path;
				else
					{
					// Folders are already loaded and their fullPaths set, so no rebuild is needed.
					// A missing root folder fails the whole load.
					string rootPath = getRootPath(cfgPath.rootId, false);

					if (rootPath == null)
						return false;

					cfgPath.fullPath = rootPath + cfgPath.path;
					}

				cfgPath.exists = (cfgPath.fullPath != null && File.Exists(cfgPath.fullPath));
				cfgPath.lastModUtc = (cfgPath.exists ? File.GetLastWriteTimeUtc(cfgPath.fullPath) : DateTime.MinValue);

				fileList.Add(id, cfgPath);
				}

			return true;
			}

		private bool loadStringsElement(XmlNodeList strings)
			{
			if (strings == null)
				return true;

			if (stringList == null)
				stringList = new SortedList<string, ConfigString>(strings.Count, StringComparer.CurrentCulture);

			for (int i=0; i < strings.Count; i++)
				{
				XmlNode xNode = strings[i];
				string id = Cns.getXmlAttribute(xNode, idStr);					// Get the 'id' attribute.  It must exist.

				if (id == null)
					{
					Cns.ReportError("Configuration-file string #" + i.ToString() + " has no ID associated with it.");
					return false;
					}

				if (stringList.IndexOfKey(id) >= 0)
					{
					Cns.ReportError("Configuration-file string id='" + id + "' is used more than once.");
					return false;
					}

				ConfigString cfgString = new ConfigString();
				cfgString.id = id;
				cfgString.type = Cns.getXmlAttribute(xNode, typeStr);
				cfgString.info = Cns.getXmlAttribute(xNode, infoStr);
				cfgString.value = (xNode.InnerText == null ? null : xNode.InnerText.Trim());

				stringList.Add(id, cfgString);
				}

			return true;
			}

		private bool loadIntsElement(XmlNodeList ints)
			{
			if (ints == null)
				return true;

			if (intList == null)
				intList = new SortedList<string, ConfigInt>(ints.Count, StringComparer.CurrentCulture);

			for (int i=0; i < ints.Count; i++)
				{
				XmlNode xNode = ints[i];
				string id = Cns.getXmlAttribute(xNode, idStr);					// Get the 'id' attribute.  It must exist.

				if (id == null)
					{
					Cns.ReportError("Int #" + i.ToString() + " has no ID associated with it.");
					return false;
					}

				if (intList.IndexOfKey(id) >= 0)
					{
					Cns.ReportError("Configuration-file int id='" + id + "' is used more than once.");
					return false;
					}

				ConfigInt cfgInt = new ConfigInt();
				cfgInt.id = id;
				cfgInt.type = Cns.getXmlAttribute(xNode, typeStr);
				cfgInt.info = Cns.getXmlAttribute(xNode, infoStr);

				string strValue = xNode.InnerText.Trim();

				// An empty element loads as 0 rather than failing.
				if (strValue == null || strValue.Length < 1)
					cfgInt.value = 0;
				else if (!int.TryParse(strValue, out cfgInt.value))
					{
					Cns.ReportError("Int #" + i.ToString() + " was not parsable as an integer.");
					return false;
					}

				intList.Add(id, cfgInt);
				}

			return true;
			}

		private bool loadFloatsElement(XmlNodeList floats)
			{
			if (floats == null)
				return true;

			if (floatList == null)
				floatList = new SortedList<string, ConfigFloat>(floats.Count, StringComparer.CurrentCulture);

			for (int i=0; i < floats.Count; i++)
				{
				XmlNode xNode = floats[i];
				string id = Cns.getXmlAttribute(xNode, idStr);					// Get the 'id' attribute.  It must exist.

				if (id == null)
					{
					Cns.ReportError("Float #" + i.ToString() + " has no ID associated with it.");
					return false;
					}

				if (floatList.IndexOfKey(id) >= 0)
					{
					Cns.ReportError("Configuration-file float id='" + id + "' is used more than once.");
					return false;
					}

				ConfigFloat cfgFloat = new ConfigFloat();
				cfgFloat.id = id;
				cfgFloat.type = Cns.getXmlAttribute(xNode, typeStr);
				cfgFloat.info = Cns.getXmlAttribute(xNode, infoStr);

				string strValue = xNode.InnerText.Trim();

				if (strValue == null || strValue.Length < 1)
					cfgFloat.value = 0.0;
				else if (!double.TryParse(strValue, out cfgFloat.value))
					{
					Cns.ReportError("Float with id='" + id + "' was not parsable as a floating-point number.");
					return false;
					}

				floatList.Add(id, cfgFloat);
				}

			return true;
			}

		private bool loadCmdArgsElement(XmlNodeList cmdArgList)
			{
			// Config args are skipped without error when no CommandLine object was passed to
			// LoadConfigFile.
			if (cmdArgList == null || cmdLn == null)
				return true;

			return cmdLn.parseConfigArgs(cmdArgList);
			}
		}
	}
