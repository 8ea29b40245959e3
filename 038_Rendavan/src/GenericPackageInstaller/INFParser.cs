using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Globalization;
using Rendavan.Egather;
using Telrevex.Util;
using Evritra.VantageService.Utilities;

namespace Rendavan.GenericPackageInstaller
{
	/// <summary>
	/// Class to read, process and parses an INF file.
	/// </summary>
	public class INFParser
	{
		//Some definitions
		private char [] commaDelimiter				= new char[] {','};
		private char [] semiColonDelimiter			= new char[] {';'};
		private char [] newLineDelimiter			= new char[] {'\n'};

		// The current system specification (OS version, Architecture, Products) optimized together with the update system specification into a single optimized spec.
		private SectionModel system					= null;
		
		//The device description related values (only the ones specified in the first description item in the XMLPackage)
		private string[] deviceDescription			= null;
		private string INFManufacturerSection		= "";
		private string INFManufacturerLine			= "";
		private string INFModelsSectionLine 		= "";
		private string INFApplicableModelSection 	= ""; 	//The (optimized) specification [...NT.x86.x] at the end of the line for 
															//the [Manufacturer] section (corresponding to the given DeviceDesc).
		private string INFSectionContent			= "";
		private string INFApplicableDeviceLines		= "";
		private string INFHardwareIDs				= "";

		private string hardwareID					= ""; 	//The final hardware ids to be given to the install array.
		private string infFile 						= "";	//The update INF file
		private string manufacturer					= ""; 	//The manufacturer that the INF file contains.
		
		/// <summary>
		/// Constructor overload.
		/// </summary>
		/// <param name="infFile">The INF file to parse.</param>
		/// <exception cref="Exception">Throws an exception if the file cannot be found or parsed.</exception>
		public INFParser(string infFile, string manufacturer, string [] deviceDescription)
		{
			this.system 				= new SectionModel();	//Get the current system OS version
			this.infFile 				= infFile.Trim();
			this.manufacturer			= manufacturer.Trim();
			this.deviceDescription		= deviceDescription;
			
			
			
			//Get the INF content and simplify it
			INFManufacturerSection 		= getSection("[Manufacturer]"); //Section that contains the manufacturer, update may have multiple manufacturers
			//Check [Manufacturer] content
			if(INFManufacturerSection.Equals(""))
			{
				LogUtil.Logger.Error("No [Manufacturer] section found");
				throw new Exception("Manufacturer section not found.");
			}
			LogUtil.Logger.Info(string.Format("Manufacturer section: {0}", INFManufacturerSection));
			
			// Takes the first line of the manufacturer section whose text starts with the given
			// manufacturer name, compared case-insensitively.
			INFManufacturerLine			= getManufacturerLine(INFManufacturerSection);
			//Check manufacturer line
			if(INFManufacturerLine.Equals(""))
			{
				LogUtil.Logger.Error("The Manufacturer section content is empty");
				throw new Exception(string.Format("The manufacturer {0} was not found.", manufacturer));
			}
			LogUtil.Logger.Info(string.Format("Manufacturer line: {0}", INFManufacturerLine));
			
			//list of sections to examine
			INFModelsSectionLine 		= getModelsForManufacturer();
			//Check models section
			if(INFModelsSectionLine.Equals(""))
			{
				LogUtil.Logger.Error("No model sections found for the manufacturer");
				throw new Exception(string.Format("There are not sections defined for manufacturer: {0}", manufacturer));
			}
			LogUtil.Logger.Info(string.Format("Models: {0}", INFModelsSectionLine));
			
			
			//Determine the better candidate
			INFApplicableModelSection 	= getApplicableSection();
			//Check model applicable section
			if(INFApplicableModelSection.Equals(""))
			{
				LogUtil.Logger.Error("No sections applicable for "+manufacturer+" were found.");
				throw new Exception(String.Format("No sections applicable for {0} were found.", manufacturer));
			}
			LogUtil.Logger.Info(string.Format("Applicable model section: {0}", INFApplicableModelSection));

			
			
			//Get the Applicable Model Section (The content of the given [DeviceName.OS.x] or [DeviceName.OS.x.arch])
			INFSectionContent 			= getSection(string.Format("[{0}]", INFApplicableModelSection));
			
			//Check the Section content length
			if(INFSectionContent.Equals(""))
			{
				LogUtil.Logger.Error("The models section is empty");
				throw new Exception(string.Format("The models section is empty for this device: {0}", this.deviceDescription));
			}
			LogUtil.Logger.Info(string.Format("Section {0} content: {1}", INFApplicableModelSection, INFSectionContent));
			

			//Now look for the device description, the one that was installed (the ones that is option in the given XMLPackage).
			INFApplicableDeviceLines 	= getLinesStartingWith(INFSectionContent, this.deviceDescription);
			
			//Check applicable device lines length, if its 0, cannot continue
			if(INFApplicableDeviceLines.Equals(""))
			{
				LogUtil.Logger.Error("The corresponding install section does not contains DeviceDecs for the current Package");
				throw new Exception(String.Format("The corresponding install section for: {0} does not contain entries for it.", deviceDescription));
			}
			LogUtil.Logger.Info(string.Format("Device description lines: {0}", INFApplicableDeviceLines));
			

			//That device description may have more than one subsection (with models hardware ID) that apply for the this package, retrieve it.
			INFHardwareIDs 				= getHardwareIDList();

			
			//If the Hardware ID is empty, throw an exception.
			if(INFHardwareIDs == null || INFHardwareIDs.Equals(""))
			{
				LogUtil.Logger.Error("Now hardware IDs defined for the current data.");
				throw new Exception("Now hardware IDs defined for the current data.");
			}
			
			//From the [...INFHardwareIDs], retrieve the ones that apply for the current machine
			string[] splitHardwareIDs 	= INFHardwareIDs.Split(commaDelimiter);
			LogUtil.Logger.Info(string.Format("Hardware IDs: {0}", INFHardwareIDs));
			
			//For debugging, output the IDs installed in the system
			string [] sysIDs 			= EgatherManager.Egather.PnPIDs;
			string t					= "";
			
			foreach(string id in sysIDs)
				t 						+= string.Format("{0} \n\r", id);
			
			LogUtil.Logger.Info(String.Format("Hardware ids return by Egather = {0}", t));
			
			
			//Check the list from iterating the system IDs and INF IDs
			foreach(string s in sysIDs)
			{
				foreach(string h in splitHardwareIDs)
				{
					// An entry starting with "*" matches any system ID ending with the rest of the
					// entry.
					if(h.StartsWith("*"))
					{
						if(s.ToLower(CultureInfo.InvariantCulture).EndsWith(h.Substring(1).ToLower(CultureInfo.InvariantCulture)))
						{
							// The system ID is skipped when the INF entry text already occurs in
							// the collected list.
							if(hardwareID.ToLower(CultureInfo.InvariantCulture).IndexOf(h.ToLower(CultureInfo.InvariantCulture)) < 0)
							{
								ConcatIfNotIncluded(s);
							}
						}
					}
					else if(StringUtilities.Compare(s, h, true))
					{
						if(hardwareID.ToLower(CultureInfo.InvariantCulture).IndexOf(h.ToLower(CultureInfo.InvariantCulture)) < 0)
						{
							ConcatIfNotIncluded(s);
						}
					}
					else if(s.ToLower(CultureInfo.InvariantCulture).StartsWith(h.ToLower(CultureInfo.InvariantCulture)))
					{
						if(hardwareID.ToLower(CultureInfo.InvariantCulture).IndexOf(h.ToLower(CultureInfo.InvariantCulture)) < 0)
						{
							ConcatIfNotIncluded(s);
						}				
					}
				}
				
			}
			
			//Remove the trailing comma
			if(hardwareID.EndsWith(","))
				hardwareID				= hardwareID.Substring(0, hardwareID.Length-1);
			
			if(hardwareID.Equals(""))
			{
				LogUtil.Logger.Error("NO Hardware IDS applicables ofr the target system were found");
				throw new Exception("No hardware id found in the target machine.");
			}
		
			//For debugging, output the system IDs that apply for the update
			t = "";
			foreach(string id in hardwareID.Split(commaDelimiter))
			{
				t 						+= string.Format("{0} \n\r", id);
			}
			LogUtil.Logger.Info(String.Format("Hardware ID's that apply to the system = {0}", t));
		}
		
		public string HardwareID
		{
			get { return hardwareID; }
		}

		/// <summary>
		/// Appends the id followed by a comma unless an equal id, ignoring case, is already in the
		/// list.
		/// </summary>
		private void ConcatIfNotIncluded(string id)
		{
			foreach(string compareid in hardwareID.Split(commaDelimiter))
			{
				if(StringUtilities.Compare(id, compareid, true))
					return;
			}

			hardwareID	+= id + ",";

			return;
		}

		/// <summary>
		/// Perform a simple match to the beginning of the lines.
		/// </summary>		
		private string getLinesStartingWith(string content, string [] substring)
		{
			StringBuilder builder	= new StringBuilder("");
				
			string [] lines			= content.Split(newLineDelimiter);
			
			foreach(string line in lines)
			{
				if(startsWithInArrayElement(line.Trim(), substring))
				{
					builder.Append(line.Trim()+"\n");
				}
			}
		
			return builder.ToString();
		}

		private bool startsWithInArrayElement(string cad, string [] array)
		{
			foreach(string element in array)
			{
				if(cad.Trim().ToLower(CultureInfo.InvariantCulture).StartsWith(element.Trim().ToLower(CultureInfo.InvariantCulture)))
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Gets the all the content for a given section.
		/// </summary>		
		private string getSection(string sectionName)
		{
			StringBuilder builder 	= new StringBuilder("");
			
			//Read the file
			StreamReader sr			= null;
			try
			{
				// The second argument lets the reader detect the encoding from a byte order mark,
				// which covers Unicode INF files.
				sr 					= new StreamReader(this.infFile, true);
				string line 		= removeComments(sr.ReadLine()); //trim the line and remove trailing comments
				
				//Find the correct section.
				while(line != null)
				{
					
					//verify if the line is the requested section header
					if(String.Compare(line, sectionName, true, CultureInfo.InvariantCulture) == 0)
					{
						line 				= removeComments(sr.ReadLine());
						
						//get all the lines until the next "[" found
						while(line != null && !line.StartsWith("["))
						{
							if(!line.StartsWith(";") && line.Length > 0)
							{
								builder.Append(line+"\n");
							}
							line 				= removeComments(sr.ReadLine());
						}
					}
					else
					{
						line				= removeComments(sr.ReadLine());
					}		
					
					
				}
			}
			catch(IOException)
			{
				LogUtil.Logger.Error(String.Format("Cannot find file: "+infFile));
				throw;
			}
			finally
			{
				if(sr != null)	
					sr.Close();
			}
			
			return builder.ToString();
		}

		/// <summary>
		/// For each device line "desc = install, id1, id2", keeps the text after the first comma,
		/// so "install" is dropped and each line's IDs are joined with a trailing comma.
		/// </summary>
		private string getHardwareIDList()
		{
			string [] lines		= this.INFApplicableDeviceLines.Split(newLineDelimiter);

			string toReturn		= "";

			foreach(string s in lines)
			{
				int index		= s.IndexOf(",");
				
				if(index > 0)
				{
					foreach(string id in s.Substring(index+1).Split(commaDelimiter))
						toReturn	= toReturn + id.Trim()+",";
				}
			}
			
			return toReturn;
		}
		
		private string getManufacturerLine(string manufacturerSection)
		{
			string [] lines = manufacturerSection.Split(newLineDelimiter);
			
			foreach(string s in lines)
			{
				if(s.ToLower(CultureInfo.InvariantCulture).StartsWith(manufacturer.ToLower(CultureInfo.InvariantCulture)))
				{
					return s;
				}
			}
			
			return "";
		}
		
		/// <summary>
		/// The first entry of the models line is the section prefix, and the remaining entries are
		/// decorations. The result is "prefix.decoration" for the decoration that best fits this
		/// machine.
		/// </summary>
		private string getApplicableSection()
		{
			string settingList	= INFModelsSectionLine;

			//Store the content of the models section in a collection
			System.Collections.ArrayList models 	= new System.Collections.ArrayList();
			string [] modelsArray					= settingList.Split(commaDelimiter);
			
			//If there is no names, return an empty string
			if(modelsArray.Length == 1)
			{
				return modelsArray[0];
			}
			
			if(modelsArray.Length == 0)
			{
				return "";
			}
			else if(modelsArray.Length > 2)
			{
				string [] moreThanTwo		= new string [modelsArray.Length-1];
					
				
				System.Array.Copy(modelsArray, 1, moreThanTwo, 0, modelsArray.Length-1);
				
				MyArrayComparer comparer	= new MyArrayComparer();
				Array.Sort(moreThanTwo, comparer);
				
				System.Array.Copy(moreThanTwo, 0, modelsArray, 1, moreThanTwo.Length);				
			}

			//Store the array in an arraylist
			foreach(String s in modelsArray)
			{
				models.Add(s.Trim());
			}
			
			//First version: split at the pivots
			string current				= (string)models[0];
			
			StringBuilder prefix		= new StringBuilder(current);
			
			//Find the first pivot
			int currentIndex			= 0;
			bool foundPivot				= false;
			// Scans for the first decoration that applies to this system, removing the ones that
			// do not.
			for(int i = 1; i < models.Count; i++)
			{
				string tempPivot		= (string)models[i];
				
				if(isPivot(tempPivot))
				{
					current				= tempPivot;
					
					models.RemoveAt(currentIndex);
					
					i = i - 1;

					currentIndex		= i;
					
					foundPivot			= true;
					
					break;
				}
				else
				{
					models.RemoveAt(i);

					i = i - 1;
				}
			}
			
			
			// With no applicable decoration, only the prefix is returned.
			if(!foundPivot)
			{
				return current;
			}
			
			if(models.Count == 1)
			{
				return prefix.ToString()+"."+current;
			}
				
			// Keeps a later applicable decoration only if comparePivots ranks it above the current
			// one.
			for(int i = 1; i < models.Count; i++)
			{
				string tempPivot 		= (string)models[i];
				
				if(isPivot(tempPivot))
				{
					if(comparePivots(tempPivot, current))
					{
						
						current 		= tempPivot;
						i				= i - 1;
						
						models.RemoveAt(0); //prefix
						
					}
					else
					{
						models.RemoveAt(i);
						i				= i - 1;
					}
				}
				else
				{
					models.RemoveAt(i);
					
					i				= i - 1;
				}

			}

			return prefix.ToString()+"."+current;
		}
		
		/// <summary>
		/// True when tempPivot outranks currentPivot. Checks run in order: higher major version,
		/// then higher minor version, then a product type set, then a suite mask set, then an
		/// architecture set. A -1 field means the field is unset and ranks lower.
		/// </summary>
		private bool comparePivots(string tempPivot, string currentPivot)
		{
			SectionModel temp = new SectionModel(tempPivot);
			SectionModel current = new SectionModel(currentPivot);
			
			if(temp.MajorVersion == -1 && current.MajorVersion != -1)
			{
				return false;
			}
			else if(temp.MajorVersion > current.MajorVersion)
			{
				return true;
			}
			else if(temp.MajorVersion < current.MajorVersion)
			{
				return false;
			}
				
			if(temp.MinorVersion == -1 && current.MinorVersion != -1)
			{
				return false;
			}
			else if(temp.MinorVersion > current.MinorVersion)
			{
				return true;
			}
				
			if(temp.ProductType == -1 && current.ProductType != -1)
			{
				return false;
			}
			else if(temp.ProductType != -1 && current.ProductType == -1)
			{
				return true;
			}	
				
			if(temp.SuiteMask == -1 && current.SuiteMask != -1)
			{
				return false;
			}
			else if(temp.SuiteMask != -1 && current.SuiteMask == -1)
			{
				return true;
			}
			
			//More specific section,
			if(current.Architecture.Equals("") && !temp.Architecture.Equals(""))
			{
				return true;
			}
				
			return false;
		}
		
		/// <summary>
		/// True when a decoration does not exceed this system's version and any fields it sets
		/// match: product type must be equal, architecture equal ignoring case, and suite-mask bits
		/// all present. For example, a mask of 0x0010 qualifies when the system mask is 0x0110.
		/// </summary>
		private bool isPivot(string tempPivot)
		{
			SectionModel sm = new SectionModel(tempPivot);
			
			//Check major version
			if(sm.MajorVersion != -1 && sm.MajorVersion > this.system.MajorVersion)
			{
				return false;
			}
				
			//Check minor version
			if(sm.MinorVersion != -1)
			{
				if(sm.MajorVersion != -1)
				{	
					// A minor version limit only applies when the major versions are equal; a
					// higher major version already satisfies it.
					if(sm.MajorVersion == this.system.MajorVersion && sm.MinorVersion > this.system.MinorVersion)
					{
						return false;
					}
				}
				else
				{
					if(sm.MinorVersion > this.system.MinorVersion)
					{
						return false;
					}
				}
			}

			//Check product type
			if(sm.ProductType != -1 && sm.ProductType != this.system.ProductType)
			{
				return false;
			}
				
			//Check suite mask, if the suite masks used by the update are masked under the current system suite then it may qualify.
			if(sm.SuiteMask != -1 && (sm.SuiteMask & this.system.SuiteMask) != sm.SuiteMask)
			{
				return false;
			}
				
			//Check architecture
			if(!sm.Architecture.Equals("") && String.Compare(sm.Architecture, this.system.Architecture, true) != 0)
			{
				return false;
			}
				
			return true;
		}	
		
		/// <summary>
		/// Removes all comments and formats tabs, multiple spaces and trailing spaces.
		/// </summary>
		/// <param name="s">The string to parse.</param>
		/// <returns>String containing the parsed string.</returns>
		public string removeComments(string s)
		{
			if(s != null)
			{
				s = s.Trim();
				
				// Anything from the first ";" onward is dropped, including a ";" inside a quoted
				// value.
				int indexToRemove = s.IndexOf(";");
				if(indexToRemove != -1)
				{
					s = s.Substring(0, indexToRemove).Trim();
				}
			}
			return s;
		}

		/// <summary>
		/// Returns the appropriate setting line list.
		/// </summary>
		/// <returns>Returns a list with setting lines by which the update will be compared. If the size
		/// of the result array is 1, means that the device only has one setting line to compare.</returns>
		public string getModelsForManufacturer()
		{
			string toReturn = "";

			try
			{
				toReturn = INFManufacturerLine.Substring(INFManufacturerLine.IndexOf("=")+1);
			}
			catch(ArgumentOutOfRangeException)
			{
				return "";
			}

			// IndexOf returns -1 when there is no "=", so Substring(0) returns the whole line;
			// that case is treated as no models.
			if(toReturn.Equals(INFManufacturerLine))
				return "";

			return removeComments(toReturn);
		}
	}
	
	/// <summary>
	/// Sorts strings in descending case-insensitive order and treats non-string values as equal.
	/// </summary>
	public class MyArrayComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			string sx = x as string;
			string sy = y as string;

			if (sx != null && sy != null)
			{
				return -String.Compare(sx, sy, true);
			}

			return 0;
		}
	}	
}
