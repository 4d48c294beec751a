/*
 * Holds a parent record (two ID strings, a current index and a header) with a list of ComputerItem
 * children, and moves that whole tree between memory, log text, XML files and two SQL Server
 * tables. Children carry the parent's LowerID as their UpperID: AddItem sets that link, and
 * database reads find children by UpperID equal to the parent's LowerID. Each database operation
 * has thin overloads that check the connection and transaction and fill in a built-in database
 * name and login. They then call one full overload, which builds SQL text, runs it through
 * IdLibrary.RunSqlNonQuery and calls ComputerItem's matching method for the fixed ComputerItem
 * table. Create and insert handle the parent first, delete handles the children first, and reads
 * run the parent SELECT, close that reader, then load children; Tester and TestDatabase run these
 * paths in order.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Text;
using NLog;

namespace LantaRex
{
	// Like ComputerItem, but being an IList-like object, there is no need for a
	// standalone I-List object to hold a bunch of these
	[Serializable]
	public class ComputerList
	{

		/// <summary>
		/// Holds the full type name, namespace included, as Type.ToString returns it; it is a
		/// public static field rather than a constant, so any code can reassign it.
		/// </summary>
		public static string CLASS_NAME = typeof(ComputerList).ToString();

		// data values
		private string mUpperID;
		/// <summary>
		/// This list's own ID, with mUpperID above linking it to its parent; every child added
		/// through AddItem gets mLowerID as its UpperID, and database reads, updates and deletes
		/// find this row and its children through it.
		/// </summary>
		private string mLowerID;
		/// <summary>
		/// Set and the constructors always give this object its own List instance. The all-fields
		/// Set keeps the caller's item objects, since List's collection constructor copies
		/// references only; Set(ComputerList) copies each item.
		/// </summary>
		private List<ComputerItem> mTheList;
		/// <summary>
		/// -1 after Reset means no current item; nothing checks the value when it is set, and
		/// RemoveAt does not shift it, so GetCurrentItem turns any out-of-range value into null.
		/// </summary>
		private int mCurIdx;
		/// <summary>
		/// Stored in a varchar(255) column, so a header longer than 255 characters makes SQL Server
		/// reject the insert or update.
		/// </summary>
		private string mHeader;

		// NLog logging
		private static Logger logger = LogManager.GetCurrentClassLogger();

		// Public Access Methods

		// Get and set the data items
		public string UpperIDValue
		{
			get { return mUpperID; }
			set { mUpperID = value; }
		}
		public string LowerIDValue
		{
			get { return mLowerID; }
			set { mLowerID = value; }
		}
		/// <summary>
		/// The getter returns the live list, not a copy, and the setter stores the caller's list
		/// itself, unlike Set, which copies it; XmlSerializer writes and rebuilds the children
		/// through this property.
		/// </summary>
		public List<ComputerItem> TheListValue
		{
			get { return mTheList; }
			set { mTheList = value; }
		}
		public int CurIdxValue
		{
			get { return mCurIdx; }
			set { mCurIdx = value; }
		}
		public string HeaderValue
		{
			get { return mHeader; }
			set { mHeader = value; }
		}

		// Access helper routines to make this object behave like a C# list

		// Get the item at a given index
		[XmlIgnore()]
		public ComputerItem this[int index] 
		{
			// Out-of-range reads give null rather than throwing; e.g. index 5 on a three-item list
			// returns null, so a caller that dereferences the result has to check it first.
			get 
			{
				if (index < 0 || index >= mTheList.Count)
				{
					// safe: return null
					return null;
				}
				return mTheList[index];
			}
			// Out-of-range writes are dropped without notice. In range, the value is stored as
			// given: no copy is made and its UpperID is not set to this list's LowerID, unlike
			// AddItem.
			set 
			{ 
				if (index < 0 || index >= mTheList.Count)
				{
					// safe: do nothing
					return;
				}
				mTheList[index] = value; 
			}
		} // end get-set index item

		// Constructor

		// No args constructor
		public ComputerList()
		{
			// XmlSerializer also builds objects through this constructor, so elements missing from
			// an XML document keep the defaults Reset sets here.
			Reset();
		}

		// All args constructor
		public ComputerList(string aUpperID, string aLowerID, List<ComputerItem> aTheList, int aCurIdx, string aHeader)
		{
			// Set copies the list into a new List, so a later Add or RemoveAt on either list does
			// not affect the other, though the item objects are shared; a null aTheList makes the
			// List constructor throw ArgumentNullException.
			this.Set(aUpperID, aLowerID, aTheList, aCurIdx, aHeader);
		}

		// Copy constructor
		public ComputerList(ComputerList aItem)
		{
			// A null aItem makes Set throw NullReferenceException when it reads the first field.
			this.Set(aItem);
		}

		// public method routines

		// Reset all fields to their default values
		public void Reset()
		{
			mUpperID = "00000000-0000-0000-0000-000000000000";
			mLowerID = "00000000-0000-0000-0000-000000000000";
			mTheList = new List<ComputerItem>();
			mCurIdx = -1;
			mHeader = "unused";
		}

		// set method, all fields
		public void Set(string aUpperID, string aLowerID, List<ComputerItem> aTheList, int aCurIdx, string aHeader)
		{
			mUpperID = aUpperID;
			mLowerID = aLowerID;
			mTheList = new List<ComputerItem>(aTheList);
			mCurIdx = aCurIdx;
			mHeader = aHeader;
		}

		// set method, from another ComputerList object (also serves as the copy constructor)
		public void Set(ComputerList aFrom)
		{
			mUpperID = aFrom.mUpperID;
			mLowerID = aFrom.mLowerID;
			// Unlike the all-fields Set, each ComputerItem is copied too, so the copy's items are its own.
			mTheList = aFrom.mTheList.ConvertAll(item => new ComputerItem(item));
			mCurIdx = aFrom.mCurIdx;
			mHeader = aFrom.mHeader;
		}

		// Add a item to our array
		// This adds a ComputerItem object by a deep object copy, inserting the
		// UpperID=our LowerID
		public void AddItem(ComputerItem item)
		{
			// The copy, not the caller's item, is changed and stored, so the caller's object keeps
			// its old UpperID and later edits to it do not reach this list.
			ComputerItem itemTmp = new ComputerItem(item);
			// This overwrite ties the child to this list: SqlSelectSubrecords selects child rows
			// whose UpperID equals this LowerID, so an item without this link would not be read
			// back from the database.
			itemTmp.UpperIDValue = mLowerID;
			mTheList.Add(itemTmp);
		}

		// Convenience routines that let you script as if this was a traditional IList

		// Return count
		public int GetCount()
		{
			return mTheList.Count;
		}

		// Get item, return null if index outside list
		public ComputerItem GetItem(int idx)
		{
			// Same bounds rule as the indexer getter: -1 and Count itself both give null.
			if (idx < 0 || idx >= mTheList.Count)
			{
				return null;
			}
			return mTheList[idx];
		}

		// Remove item, return false if index outside list
		public bool RemoveAt(int aIdx)
		{
			// Later items shift down by one and mCurIdx is left as it was, so after removing an
			// item at or before the current index, GetCurrentItem returns a different item or
			// null.
			if (aIdx < 0 || aIdx >= mTheList.Count)
			{
				// safe: return false
				return false;
			}

			// choo-choo...
			mTheList.RemoveAt(aIdx);
			return true;
		}

		// If this is a collection, we need a methos to get an enumerator in case
		// anyone wants to use an iterator (i.e. the foreach construct makes use of
		// this)
		public IEnumerator GetEnumerator()
		{
			// foreach over a ComputerList works through this public GetEnumerator, though the
			// class implements no interface; items come back as object and are cast by the foreach
			// variable's type. Adding or removing items during the loop makes the List enumerator
			// throw InvalidOperationException.
			foreach (ComputerItem item in mTheList)
			{
				yield return item;
			}
		} // end GetEnumerator()

		// 
		// Utility functions
		// 

		// Search our list for a key match to this parent, return -1 if not found.
		public int FindUpperID(string aValue)
		{
			int i;

			// Linear scan that returns the first match only, e.g. UpperIDs A, B, A with aValue A
			// give 0. Comparison is string ==, ordinal and case-sensitive, so an upper-case ID
			// never matches the lower-case text SqlRead produces from Guid.ToString.
			for (i = 0; i < mTheList.Count; ++i)
			{
				ComputerItem item = mTheList[i];
				if (item.UpperIDValue == aValue)
				{
					// found it
					return i;
				}
			}
			return -1;
		} // end FindUpperID()

		// Search our list for a unit ID match
		public ComputerItem GetUpperID(string aValue)
		{
			// Same match rule as FindUpperID, but returns the stored object itself, so edits to it
			// change the list, or null when nothing matches.
			foreach (ComputerItem item in mTheList)
			{
				if (item.UpperIDValue == aValue)
				{
					return item;
				}
			}
			return null;
		} // end GetUpperID()

		// Search our list for a key match to this parent, return -1 if not found.
		public int FindLowerID(string aValue)
		{
			int i;

			// Same first-match, case-sensitive scan as FindUpperID, applied to each item's
			// LowerID.
			for (i = 0; i < mTheList.Count; ++i)
			{
				ComputerItem item = mTheList[i];
				if (item.LowerIDValue == aValue)
				{
					// found it
					return i;
				}
			}
			return -1;
		} // end FindLowerID()

		// Search our list for a unit ID match
		public ComputerItem GetLowerID(string aValue)
		{
			foreach (ComputerItem item in mTheList)
			{
				if (item.LowerIDValue == aValue)
				{
					return item;
				}
			}
			return null;
		} // end GetLowerID()

		// Search our list for a key match to this parent, return -1 if not found.
		public int FindRam(int aValue)
		{
			int i;

			// Plain integer equality; several items can share a value and only the lowest index
			// comes back, e.g. RAM values 8, 16, 16 with aValue 16 give 1.
			for (i = 0; i < mTheList.Count; ++i)
			{
				ComputerItem item = mTheList[i];
				if (item.RamValue == aValue)
				{
					// found it
					return i;
				}
			}
			return -1;
		} // end FindRam()

		// Search our list for a unit ID match
		public ComputerItem GetRam(int aValue)
		{
			foreach (ComputerItem item in mTheList)
			{
				if (item.RamValue == aValue)
				{
					return item;
				}
			}
			return null;
		} // end GetRam()

		// Search our list for a key match to this parent, return -1 if not found.
		public int FindCpu(int aValue)
		{
			int i;

			// Same first-match rule as FindRam, on each item's CpuValue.
			for (i = 0; i < mTheList.Count; ++i)
			{
				ComputerItem item = mTheList[i];
				if (item.CpuValue == aValue)
				{
					// found it
					return i;
				}
			}
			return -1;
		} // end FindCpu()

		// Search our list for a unit ID match
		public ComputerItem GetCpu(int aValue)
		{
			foreach (ComputerItem item in mTheList)
			{
				if (item.CpuValue == aValue)
				{
					return item;
				}
			}
			return null;
		} // end GetCpu()

		// Search our list for a key match to this parent, return -1 if not found.
		public int FindOsVersion(string aValue)
		{
			int i;

			// string == also treats two nulls as equal, so a null aValue matches the first item
			// whose OsVersionValue is null.
			for (i = 0; i < mTheList.Count; ++i)
			{
				ComputerItem item = mTheList[i];
				if (item.OsVersionValue == aValue)
				{
					// found it
					return i;
				}
			}
			return -1;
		} // end FindOsVersion()

		// Search our list for a unit ID match
		public ComputerItem GetOsVersion(string aValue)
		{
			foreach (ComputerItem item in mTheList)
			{
				if (item.OsVersionValue == aValue)
				{
					return item;
				}
			}
			return null;
		} // end GetOsVersion()

		// Convenience routine to return the currentItem value, given the currInt
		public ComputerItem GetCurrentItem()
		{
			// Out of range includes the -1 that Reset sets and any value left past the end after
			// RemoveAt; e.g. CurIdx 2 on a two-item list gives null.
			if (mCurIdx < 0 || mCurIdx >= mTheList.Count)
			{
				// safe: return null
				return null;
			}
			return mTheList[mCurIdx];
		} // end GetCurrentItem()

		// Convert to string, with or without null string if sent a null.
		public static string ToStringP(ComputerList aValue)
		{
			// Lets callers build log text from a reference that may be null: null yields the
			// literal text null instead of a NullReferenceException.
			if (aValue == null)
			{
				return "null";
			}
			return aValue.ToString();
		} // end ToStringP()

		// convert this to a string summary for debug logs
		// THIS IS OBSOLETE, USE LogitToString instead!
		public override string ToString()
		{
			return "mUpperID=" + mUpperID + ", mLowerID=" + mLowerID +
				", mTheList='" + mTheList.ToString() + "', mCurIdx=" + mCurIdx + ", mHeader='" + mHeader + "'";
		} // end ToString()

		// This supercedes the old ToString() method: Log our values, at a prescribed trace level
		public void Logit(NLog.LogLevel aLevel, string aIndent, string aHeader)
		{
			string tmpString;

			// The whole multi-line block goes to NLog as one event; when
			// IdLibrary.WithinLoggerLevel rejects aLevel, the built text is empty and that empty
			// text is what gets logged.
			tmpString = LogitToString(aLevel, aIndent, aHeader);
			logger.Log(aLevel, tmpString);
		} // end Logit()

		// This supercedes the Logit() method - log to just one log line
		public void LogitL(NLog.LogLevel aLevel, string aIndent, string aHeader)
		{
			string tmpString;

			// Same as Logit, except each item is rendered by ComputerItem.LogitLToString; the list
			// header and footer still take their own lines.
			tmpString = LogitLToString(aLevel, aIndent, aHeader);
			logger.Log(aLevel, tmpString);
		} // end LogitL()

		// This supercedes the Logit() method - returns a string
		public string LogitToString(NLog.LogLevel aLevel, string aIndent, string aHeader)
		{
			StringBuilder sb;
			int i;

			// quit if they don't want a trace
			if (!IdLibrary.WithinLoggerLevel(aLevel))
			{
				return "";
			}

			// build the log string
			sb = new StringBuilder();
			// The leading line break puts the block on a fresh line below whatever the log layout
			// writes before the message.
			sb.AppendLine();
			// Example: aIndent empty, aHeader Tester:3: List2:, CurIdx 2 and three items give
			// Tester:3: List2: ComputerList. CurIdx=2, item count=3:
			sb.AppendLine(aIndent + aHeader + " ComputerList. CurIdx=" + mCurIdx + ", item count=" + mTheList.Count + ":");
			for (i = 0; i < mTheList.Count; ++i)
			{
				// Each item is indented four more spaces and labelled by position, [0]:, [1]: and
				// so on, so nested levels line up under this header.
				sb.AppendLine(mTheList[i].LogitToString(aLevel, aIndent + "    ", "[" + i + "]:"));
			}
			// The list's own IDs and header come after all items, just before the closing line.
			sb.AppendLine(aIndent + "    mUpperID=" + mUpperID + ", mLowerID=" + mLowerID + ", mHeader='" + mHeader + "'");
			sb.Append(aIndent + "End of ComputerList");
			return sb.ToString();
		} // end LogitToString()

		// This supercedes the Logit() method - returns a string
		public string LogitLToString(NLog.LogLevel aLevel, string aIndent, string aHeader)
		{
			StringBuilder sb;
			int i;

			// quit if they don't want a trace
			if (!IdLibrary.WithinLoggerLevel(aLevel))
			{
				return "";
			}

			// build the log string
			sb = new StringBuilder();
			sb.AppendLine();
			sb.AppendLine(aIndent + aHeader + " ComputerList. CurIdx=" + mCurIdx + ", item count=" + mTheList.Count + ":");
			for (i = 0; i < mTheList.Count; ++i)
			{
				// The only difference from LogitToString: items are rendered by LogitLToString.
				sb.AppendLine(mTheList[i].LogitLToString(aLevel, aIndent + "    ", "[" + i + "]:"));
			}
			sb.AppendLine(aIndent + "    mUpperID=" + mUpperID + ", mLowerID=" + mLowerID + ", mHeader='" + mHeader + "'");
			sb.Append(aIndent + "End of ComputerList");
			return sb.ToString();
		} // end LogitLToString()


		// Serialize to XML
		public string ToXML()
		{
			XmlSerializer x;
			
			try
			{
				// XmlSerializer writes the public read/write properties (UpperIDValue,
				// LowerIDValue, TheListValue, CurIdxValue, HeaderValue) as elements and skips the
				// indexer; children are written through ComputerItem's own public properties.
				x = new XmlSerializer(typeof(ComputerList));
				// The writer collects the whole document in memory; its ToString gives the XML
				// text that WriteFile saves.
				using (var writer = new IdLibrary.Utf8StringWriter())
				{
					x.Serialize(writer, this);
					return writer.ToString();
				}
			}
			catch (Exception ex)
			{
				// The full exception text is logged, then rethrown wrapped with the message ToXML
				// and the original as InnerException, so callers have to catch it, as WriteFile
				// does.
				logger.Error("ToXML: Exception '" + ex + "'");
				// For debug, let's give a way to see EVERYTHING!
				throw new Exception("ToXML", ex);
			}
		} // end ToXML()

		// Unserialize from XML
		public ComputerList FromXML(string xml)
		{
			// Stays null when xml is null or empty, so empty input gives null rather than an
			// exception.
			ComputerList obj = null;
			
			if (xml != null && xml.Length > 0)
			{
				try
				{
					XmlSerializer x = new XmlSerializer(typeof(ComputerList));
					// The result is a new object; this instance is neither read nor changed, so
					// the caller has to use the return value, as ReadFile does through Set.
					// Malformed XML or an unexpected root element throws
					// InvalidOperationException, which is rewrapped below.
					obj = (ComputerList)x.Deserialize(new StringReader(xml));
				}
				catch (Exception ex)
				{
					logger.Error("FromXML: Got exception '" + ex + "'");
					// For debug, let's give a way to see EVERYTHING!
					throw new Exception("FromXML", ex);
				}
			} // end if input string is non null and non zero length

			// all done?
			return obj;
		} // end FromXML()

		// wrapup just for debug
		public bool WriteFile(string fileName)
		{
			try
			{
				string xml = ToXML();
				// A StreamWriter opened with only a path creates the file or overwrites an
				// existing one and writes UTF-8 text.
				using (StreamWriter streamWriter = new StreamWriter(fileName))
				{
					streamWriter.Write(xml);
				}
			}
			catch (Exception ex)
			{
				// File errors and ToXML's rethrown serialization errors both end here, logged at
				// Info level, and the caller sees only false.
				logger.Info("WriteFile: Got exception '" + ex + "'");
				return false;
			}

			return true;
		} // end WriteFile()

		public bool ReadFile(string fileName)
		{
			try
			{
				StreamReader streamReader = new StreamReader(fileName);
				string file = streamReader.ReadToEnd();
				streamReader.Close();
				// An empty file makes FromXML return null, and Set then throws
				// NullReferenceException, so that case also ends in the catch and returns false.
				ComputerList tmpObj = FromXML(file);
				// Replaces this object's IDs, header, CurIdx and whole list with the loaded
				// values.
				Set(tmpObj);
			}
			catch (Exception ex)
			{
				logger.Info("ReadFile: Got exception '" + ex + "'");
				return false;
			}

			return true;
		} // end ReadFile()

		// Test routine
		public static bool Tester()
		{
			// A relative name, so the file lands in the process's current directory and replaces
			// any earlier copy.
			string tmpFN = "testComputer.xml"; 
			ComputerItem item1, item2, item3;
			ComputerList list1, list2;
			int idx;
			bool bool1;
			string useId;

			//
			// Initial testing of encode-serialization-decode
			//
			try
			{
				logger.Info("");

				// list1
				list1 = new ComputerList("5babfdf8-f0a4-4a1c-8d61-c989fee4a223", "1f46a85f-b389-4760-8a38-a9d838186a58", new List<ComputerItem>(), 2, "bbb");
				// Use the list parent ID for the parent lookup parameter
				useId = list1.LowerIDValue;
				// item1 gets list1's LowerID as its parent ID; AddItem stores a copy and sets that
				// copy's UpperID to the same value again.
				item1 = ComputerItem.BuildSample(useId, 1);
				list1.AddItem(item1);
				logger.Info("Tester:2: 1 item list string=[" + list1.ToString() + "]");

				// list2
				// The copy constructor gives list2 its own List and its own copies of list1's
				// items, so the UpperID change in the loop below leaves list1's item alone.
				list2 = new ComputerList(list1);
				// Change the ID since this is no longer a copy of the other one, and it is
				// all new in our scenario.
				list2.LowerIDValue = Guid.NewGuid().ToString();
				// list2 has one item here; after the loop and two AddItem calls it holds three,
				// all with UpperID equal to list2's new LowerID.
				useId = list2.LowerIDValue;
				// Set up all the UpperIDs so they are proper to the object
				foreach (ComputerItem item in list2)
				{
					// Use the list LowerID for the UpperID
					item.UpperIDValue = useId;
				} 

				// Create some new items to add to this list
				item2 = ComputerItem.BuildSample(useId, 2);
				list2.AddItem(item2);
				item3 = ComputerItem.BuildSample(useId, 3);
				list2.AddItem(item3);

				// let's see what we have
				list2.Logit(NLog.LogLevel.Info, "", "Tester:3: List2:");
			}
			catch (Exception ex)
			{
				logger.Error("Tester: Build list section got ex: " + ex);
				return false;
			}

			//
			// Initial testing of our find, remove, and add methods
			//
			try 
			{
				// log our sample
				list2.Logit(NLog.LogLevel.Info, "", "Tester:4: created list:");

				// find the first item in every list (all the upperID fields match)
				idx = list2.FindUpperID("00000000-0000-0000-0000-000000000000");
				// This search has to miss, because every item's UpperID was just set to list2's
				// new LowerID; a hit fails the test.
				if (idx >= 0)
				{
					logger.Info("Tester: FindUpperID(00000000-0000-0000-0000-000000000000) succeeded, returning false");
					return false;
				}
				// list2[0] is the item copied from list1; since all three items share one UpperID,
				// FindUpperID returns 0.
				idx = list2.FindUpperID(list2[0].UpperIDValue);
				if (idx < 0)
				{
					// not found
					logger.Info("Tester:5: FindUpperID(list2[0].UpperIDValue) failed, returning false");
					return false;
				}

				// remove the first item
				bool1 = list2.RemoveAt(idx);
				// After RemoveAt(0), two items remain: the ones built from item2 and item3.
				if (!bool1)
				{
					// problem
					logger.Info("Tester:6: list2.RemoveAt(" + idx + ") failed, returning false");
					return false;
				}

				// log our sample
                list2.LogitL(NLog.LogLevel.Info, "", "Tester: After remove, list2:");
			}
			catch (Exception ex)
			{
				logger.Error("Tester: Build list section got ex: " + ex);
				return false;
			}
			
			try
			{
				// Write out the list
				bool1 = list2.WriteFile(tmpFN);
				// WriteFile reports file and serialization errors as false rather than throwing.
				if (!bool1)
				{
					// not written
					logger.Info("Tester:7: list2 WriteFile(" + tmpFN + ") failed, returning false");
					return false;
				}

				// Read in the list from the file
				bool1 = list1.ReadFile(tmpFN);
				// Reading into list1 replaces all its fields with list2's saved state, so the log
				// below should show list2's LowerID and two items.
				if (!bool1)
				{
					// not found
					logger.Info("Tester:8: ReadFile(" + tmpFN + ") failed, returning false");
					return false;
				}

				// log the read list
				list1.Logit(NLog.LogLevel.Info, "", "Tester:9: Read " + tmpFN + ":");
			}
			catch (Exception ex)
			{
				logger.Error("Tester: Read/Write list section got ex: " + ex);
				return false;
			}

			// All done...
			return true;
		} // end Tester()

		// Build a sample list we can use for tests
		public static ComputerList BuildSample(string aUpperID, int aValue)
		{
			ComputerItem item;

			// Create the list shell
			ComputerList list = new ComputerList("352a956c-0286-4c18-b3a4-0aecd96083e2", "c3e41b0f-2a4a-40a1-b1a8-bada082550e1", new List<ComputerItem>(), 1, "aaa");
			// The constructor's IDs are replaced at once: UpperID by the caller's value and
			// LowerID by a fresh random GUID, so each call gives a list with its own LowerID.
			list.UpperIDValue = aUpperID;
			list.LowerIDValue = System.Guid.NewGuid().ToString();

			// Create three items (if aValue is 1, 2, or 3, else don't put data in the
			// items - used later to test getting empty lists from database tables)
			if (aValue == 1 || aValue == 2 || aValue == 3)
			{
				// Build a sample list
				item = ComputerItem.BuildSample(list.LowerIDValue, aValue);
				// All three items get the same aValue and the list's LowerID; AddItem stores
				// copies linked to this list.
				list.AddItem(item);

				item = ComputerItem.BuildSample(list.LowerIDValue, aValue);
				list.AddItem(item);

				item = ComputerItem.BuildSample(list.LowerIDValue, aValue);
				list.AddItem(item);
			}
			else
			{
				// Any other aValue, e.g. 0 or 4, still adds three items, built with -1 instead of
				// aValue, so the list is never empty.
				item = ComputerItem.BuildSample(list.LowerIDValue, -1);
				list.AddItem(item);
				item = ComputerItem.BuildSample(list.LowerIDValue, -1);
				list.AddItem(item);
				item = ComputerItem.BuildSample(list.LowerIDValue, -1);
				list.AddItem(item);
			} // end else build an empty list

			// Return it
			return (list);
		} // end BuildSample()

		// Update the data in a sample list (used for database overwrite test)
		public bool UpdateSample()
		{
			logger.Trace("UpdateSample:1:");

			// Update each item
			foreach (ComputerItem item in mTheList)
			{
				// Items are changed in place and in order; a failure stops at that item and
				// returns false, leaving the earlier items already changed.
				if (!item.UpdateSample())
				{
					// already logged
					return false;
				}
			}

			// All done
			return (true);
		} // end UpdateSample()

		// Escape single quotes so a value can be placed inside a SQL string literal
		private static string EscapeSql(string aValue)
		{
			// Null passes through, and string concatenation later turns it into empty text, so a
			// null header is written as ''.
			if (aValue == null)
			{
				return null;
			}
			// Doubling quotes keeps a value inside its SQL literal: it's becomes it''s, which SQL
			// Server stores as it's.
			return aValue.Replace("'", "''");
		} // end EscapeSql()

		// Table management functions (for testing, normally this object won't be
		// inserting/updating/deleting, just reading)

		// Create a database table for this kind of object
		// Entry point where the database values are known (e.g. local pickup data server)
		public static IdLibrary.TriResult CreateTable(string aTableName)
		{
			// Call the "real" routine with known values
			return CreateTable(aTableName, null, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
		} // end CreateTable()

		// Entry point where we have a connection, but need to do transactions,
		// i.e. sub-table row inserts, etc.
		public static IdLibrary.TriResult CreateTable(string aTableName, SqlConnection aConnection)
		{
			// Enforce non-null connection
			if (aConnection == null)
			{
				// The connection-only and transaction overloads refuse null, while the
				// one-argument and four-argument overloads pass null connection and transaction,
				// so only a database name and login reach RunSqlNonQuery.
				logger.Error("CreateTable: Null connection not allowed");
				return IdLibrary.TriResult.FAIL;
			}

			// Call the "real" routine with known values
			return CreateTable(aTableName, aConnection, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
		} // end CreateTable()

		// Entry point where our caller has built a transaction context
		public static IdLibrary.TriResult CreateTable(string aTableName, SqlConnection aConnection, SqlTransaction aTrans)
		{
			// Enforce non-null connection
			if (aConnection == null)
			{
				logger.Error("CreateTable: Null connection not allowed");
				return IdLibrary.TriResult.FAIL;
			}

			// Enforce non-null transaction
			if (aTrans == null)
			{
				// aTrans is passed to every statement run for the parent and the child table, so
				// the caller decides when both commit or roll back.
				logger.Error("CreateTable: Null transaction not allowed");
				return IdLibrary.TriResult.FAIL;
			}

			// Call the "real" routine with known values
			return CreateTable(aTableName, aConnection, aTrans, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
		} // end CreateTable()

		// Entry point where the caller needs to connect to db specified here just once
		public static IdLibrary.TriResult CreateTable(string aTableName, string aDbName, string aUserID, string aPassword)
		{
			// Call the "real" routine with query for connection
			return CreateTable(aTableName, null, null, aDbName, aUserID, aPassword);
		} // end CreateTable()
			
		// "real" CreateTable away, with optional SqlConnection, SqlTransaction paramters
		public static IdLibrary.TriResult CreateTable(string aTableName, SqlConnection aConnection, SqlTransaction aTrans,
			string aDbName, string aUserID, string aPassword)
		{
			try
			{
				// Build a "CREATE TABLE" command
				string tmpCommand = "CREATE TABLE " + aTableName + "(";

				// Table fields
				// WATCH OUT!!! WE HARD CODE THE TYPES OF THE FIELDS!!!
				string tmpFields = "UpperID UNIQUEIDENTIFIER DEFAULT NEWID(), LowerID UNIQUEIDENTIFIER DEFAULT NEWID(), CurIdx int, Header varchar(255)";
				// closing paren
				string tmpEnd = ")";

				// Build the tableName CREATE command and execute it
				string tmpQuery = tmpCommand + tmpFields + tmpEnd;
				// Example for aTableName ComputerList: CREATE TABLE ComputerList(UpperID
				// UNIQUEIDENTIFIER DEFAULT NEWID(), LowerID UNIQUEIDENTIFIER DEFAULT NEWID(),
				// CurIdx int, Header varchar(255)). The name goes in unquoted, so it has to be a
				// valid SQL Server name already; no key or unique constraint is declared.
				IdLibrary.TriResult tmpRslt = IdLibrary.RunSqlNonQuery(tmpQuery, aConnection, aTrans, aDbName, aUserID, aPassword);
				logger.Trace("CreateTable: RunSql returned " + tmpRslt.ToString());
				// A failure here returns before the child table is touched.
				if (tmpRslt == IdLibrary.TriResult.FAIL)
				{
					return tmpRslt;
				}

				// Also create the tables of the sub objects
				// WATCH OUT!!! IF YOU HAVE A CHILD OBJECT, FIX HARD-CODED CHILD TABLE NAME HERE!!!
				tmpRslt = ComputerItem.CreateTable("ComputerItem", aConnection, aTrans, aDbName, aUserID, aPassword);
				// The child table is always named ComputerItem whatever aTableName is. If the
				// child step fails after the parent table was created, that table stays unless the
				// caller rolls back the transaction.
				if (tmpRslt == IdLibrary.TriResult.FAIL)
				{
					// Let's make sure we return fail and then the caller can return fail.
					return IdLibrary.TriResult.FAIL;
				}

				// When neither step fails, the child table's result is returned.
				return tmpRslt;
			}
			catch (Exception ex)
			{
				logger.Error("CreateTable: Got ex: " + ex);
				return IdLibrary.TriResult.FAIL;
			}
		} // end CreateTable()

		// Drop a database table 
		// Entry point where the database values are known (e.g. local pickup data server)
		public static IdLibrary.TriResult DropTable(string aTableName)
		{
			// Call the "real" routine with known values
			return DropTable(aTableName, null, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
		} // end DropTable()

		// Entry point where we have a connection, but need to do transactions,
		// i.e. sub-table row inserts, etc.
		public static IdLibrary.TriResult DropTable(string aTableName, SqlConnection aConnection)
		{
			// Enforce non-null connection
			if (aConnection == null)
			{
				logger.Error("DropTable: Null connection not allowed");
				return IdLibrary.TriResult.FAIL;
			}

			// Call the "real" routine with known values
			return DropTable(aTableName, aConnection, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
		} // end DropTable()

		// Entry point where our caller has built a transaction context
		public static IdLibrary.TriResult DropTable(string aTableName, SqlConnection aConnection, SqlTransaction aTrans)
		{
			// Enforce non-null connection
			if (aConnection == null)
			{
				logger.Error("DropTable: Null connection not allowed");
				return IdLibrary.TriResult.FAIL;
			}

			// Enforce non-null transaction
			if (aTrans == null)
			{
				logger.Error("DropTable: Null transaction not allowed");
				return IdLibrary.TriResult.FAIL;
			}

			// Call the "real" routine with known values
			return DropTable(aTableName, aConnection, aTrans, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
		} // end DropTable()

		// Entry point where the caller needs to connect to db specified here just once
		public static IdLibrary.TriResult DropTable(string aTableName, string aDbName, string aUserID, string aPassword)
		{
			// Call the "real" routine with query for connection
			return DropTable(aTableName, null, null, aDbName, aUserID, aPassword);
		} // end DropTable()
			
		// "real" DropTable away, with optional SqlConnection, SqlTransaction paramters
		public static IdLibrary.TriResult DropTable(string aTableName, SqlConnection aConnection, SqlTransaction aTrans,
			string aDbName, string aUserID, string aPassword)
		{
			try
			{
				// Build a "DROP TABLE" command
				string tmpCommand = "DROP TABLE dbo." + aTableName;

				// Build the tableName DROP command and execute it
				// The statement is DROP TABLE dbo. followed by the name; when this step reports
				// FAIL the method returns before the ComputerItem table is dropped, while a missing
				// table gives NOTFOUND and the ComputerItem table is still dropped.
				IdLibrary.TriResult tmpRslt = IdLibrary.RunSqlNonQuery(tmpCommand, aConnection, aTrans, aDbName, aUserID, aPassword);
				logger.Trace("DropTable: RunSql returned " + tmpRslt.ToString());
				if (tmpRslt == IdLibrary.TriResult.FAIL)
				{
					return tmpRslt;
				}

				// WATCH OUT!!! IF YOU HAVE A CHILD OBJECT, FIX HARD-CODED CHILD TABLE NAME HERE!!!
				tmpRslt = ComputerItem.DropTable("ComputerItem", aConnection, aTrans, aDbName, aUserID, aPassword);
				// The parent goes first here too, so on a child failure the parent table is
				// already dropped unless the transaction is rolled back.
				if (tmpRslt == IdLibrary.TriResult.FAIL)
				{
					// Let's make sure we return fail and then the caller can return fail.
					return IdLibrary.TriResult.FAIL;
				}

				return tmpRslt;
			}
			catch (Exception ex)
			{
				logger.Error("DropTable: Got ex: " + ex);
				return IdLibrary.TriResult.FAIL;
			}
		} // end DropTable()

		// Insert a record to the database
		// Entry point where the connection is the local pickup data server
		public IdLibrary.TriResult InsertRecord(string aTableName)
		{
			return this.InsertRecord(aTableName, null, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
		} // end InsertRecord()

		// Entry point where our caller has built a non-transacted connection
		public IdLibrary.TriResult InsertRecord(string aTableName, SqlConnection aConnection)
		{
			// Enforce non-null connection
			if (aConnection == null)
			{
				logger.Error("InsertRecord: Null connection not allowed");
				return IdLibrary.TriResult.FAIL;
			}

			// Let the "real" routine go at it 
			return this.InsertRecord(aTableName, aConnection, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
		} // end InsertRecord()

		// Entry point where the callers build a transacted connection
		public IdLibrary.TriResult InsertRecord(string aTableName, SqlConnection aConnection, SqlTransaction aTrans)
		{
			// Enforce non-null connection
			if (aConnection == null)
			{
				logger.Error("InsertRecord: Null connection not allowed");
				return IdLibrary.TriResult.FAIL;
			}

			// Enforce non-null transaction
			if (aTrans == null)
			{
				logger.Error("InsertRecord: Null transaction not allowed");
				return IdLibrary.TriResult.FAIL;
			}

			// Call the "real" routine paramters, they didn't set the defaults or need to
			// set up a connection
			return this.InsertRecord(aTableName, aConnection, aTrans, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
		} // end InsertRecord()

		// Entry point where caller want to set up a standalone connection to a specific server
		public IdLibrary.TriResult InsertRecord(string aTableName, string aDbName, string aUserID, string aPassword)
		{
			return this.InsertRecord(aTableName, null, null, aDbName, aUserID, aPassword);
		} // end InsertRecord()

		// The main "real" entry point, with optional connection and transaction.
		// Insert ourselves as a record, and also our sub table records
		public IdLibrary.TriResult InsertRecord(string aTableName, SqlConnection aConnection, SqlTransaction aTrans,
			string aDbName, string aUserID, string aPassword)
		{
			try
			{
				// Add yourself...

				// Build the SQL INSERT command to add this record
				string tmpCommand = "INSERT INTO " + aTableName + " (";
				// Column order has to match the values below: UpperID, LowerID, CurIdx, Header.
				string tmpFields = "UpperID, LowerID, CurIdx, Header";
				string tmpValues1 = ") Values (";
				// Example for the sample list: '<UpperID>', '<LowerID>', 1, 'aaa'. IDs go in as
				// quoted text that SQL Server converts to uniqueidentifier, so non-GUID text makes
				// the insert fail; CurIdx goes in unquoted as an integer, e.g. -1.
				string tmpValues2 = "'" + EscapeSql(mUpperID) + "', '" + EscapeSql(mLowerID) + "', " + mCurIdx + ", '" + EscapeSql(mHeader) + "'";
				string tmpValues3 = ");";
				string tmpQuery = tmpCommand + tmpFields + tmpValues1 + tmpValues2 + tmpValues3;

				// Run it
				IdLibrary.TriResult tmpRslt = IdLibrary.RunSqlNonQuery(tmpQuery, aConnection, aTrans, aDbName, aUserID, aPassword);
				logger.Info("InsertRecord:2: RunSqlNonQuery returned " + tmpRslt.ToString());
				if (tmpRslt == IdLibrary.TriResult.FAIL)
				{
					logger.Error("InsertRecord: SQL INSERT command failed");
					return IdLibrary.TriResult.FAIL;
				}

				// Add your children
				foreach (ComputerItem item in mTheList)
				{
					// Children go to the fixed ComputerItem table after the parent row exists; the
					// first failing child stops the loop, leaving the parent and earlier children
					// written unless the transaction is rolled back. With no children, the
					// parent's result is returned.
					tmpRslt = item.InsertRecord("ComputerItem", aConnection, aTrans, aDbName, aUserID, aPassword);
					if (tmpRslt == IdLibrary.TriResult.FAIL)
					{
						// already logged
						item.Logit(NLog.LogLevel.Error, "", "item.InsertRecord: Failed to insert:");
						return IdLibrary.TriResult.FAIL;
					}
				} // end for each dependent table object

				// Wrap it up
				return tmpRslt;
			}
			catch (Exception ex)
			{
				logger.Error("InsertRecord: Got ex: " + ex);
				return IdLibrary.TriResult.FAIL;
			}
		} // end InsertRecord()

		// Update the database record by identifying it by it's primary key
		// Entry point where the connection is the local pickup data server
		public IdLibrary.TriResult UpdateRecordByLowerId(string aTableName)
		{
			return this.UpdateRecordByLowerId( aTableName, null, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
		} // end UpdateRecordByLowerId()

		// Entry point where our caller has built a non-transacted connection
		public IdLibrary.TriResult UpdateRecordByLowerId(string aTableName, SqlConnection aConnection)
		{
			// Enforce non-null connection
			if (aConnection == null)
			{
				logger.Error("UpdateRecord: Null connection not allowed");
				return IdLibrary.TriResult.FAIL;
			}

			// Let the "real" routine go at it 
			return this.UpdateRecordByLowerId( aTableName, aConnection, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
		} // end UpdateRecordByLowerId()

		// Entry point where the callers build a transacted connection
		public IdLibrary.TriResult UpdateRecordByLowerId(string aTableName, SqlConnection aConnection, SqlTransaction aTrans)
		{
			// Enforce non-null connection
			if (aConnection == null)
			{
				logger.Error("UpdateRecordByLowerId: Null connection not allowed");
				return IdLibrary.TriResult.FAIL;
			}

			// Enforce non-null transaction
			if (aTrans == null)
			{
				logger.Error("UpdateRecordByLowerId: Null transaction not allowed");
				return IdLibrary.TriResult.FAIL;
			}

			// Call the "real" routine paramters, they didn't set the defaults or need to
			// set up a connection
			return this.UpdateRecordByLowerId(aTableName, aConnection, aTrans, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
		} // end UpdateRecordByLowerId()

		// Entry point where caller want to set up a standalone connection to a specific server
		public IdLibrary.TriResult UpdateRecordByLowerId(string aTableName, string aDbName, string aUserID, string aPassword)
		{
			return this.UpdateRecordByLowerId(aTableName, null, null, aDbName, aUserID, aPassword);
		} // end UpdateRecordByLowerId()

		// The main "real" entry point, with optional connection and transaction.
		// Update ourselves as a record and update our subordinate table records
		public IdLibrary.TriResult UpdateRecordByLowerId(string aTableName, SqlConnection aConnection, SqlTransaction aTrans,
			string aDbName, string aUserID, string aPassword)
		{
			try
			{
				// Identify our row by our primary key - LowerID
				// You might want to use a different primary key - i.e. Name=? or Id=?

				// Build the update command
				string tmpCommand = "UPDATE " + aTableName + " SET ";
				// Every column is rewritten, LowerID included, with the same value the WHERE
				// clause matches, so the row keeps its key.
				string tmpFields = "UpperID = '" + EscapeSql(mUpperID) + "', LowerID = '" + EscapeSql(mLowerID) 
					+ "', CurIdx = " + mCurIdx + ", Header = '" + EscapeSql(mHeader) + "'";
				// Every row whose LowerID matches is updated; when none matches, SQL Server
				// reports zero rows affected rather than an error.
				string tmpWhere = " WHERE " + "LowerID =";
				string tmpWhere2 = "'" + EscapeSql(mLowerID) + "'";
				string tmpFinish = ";";
				string tmpQuery = tmpCommand + tmpFields + tmpWhere + tmpWhere2 + tmpFinish;

				// Update "our" row
				IdLibrary.TriResult tmpRslt = IdLibrary.RunSqlNonQuery(tmpQuery, aConnection, aTrans, aDbName, aUserID, aPassword);
				logger.Info("UpdateRecordByLowerId:2: RunSqlNonQuery returned " + tmpRslt.ToString());
				if (tmpRslt == IdLibrary.TriResult.FAIL)
				{
					logger.Error("UpdateRecordByLowerId: SQL UPDATE command failed");
					return IdLibrary.TriResult.FAIL;
				}

				// Update our object tables by rows - no need to delete any, they are the whole list
				foreach (ComputerItem item in mTheList)
				{
					// Update the row. Note we don't worry about Insert fails, because we know which ones we created.
					tmpRslt = item.UpdateRecordByLowerId("ComputerItem", aConnection, aTrans, aDbName, aUserID, aPassword);
					// Only children currently in mTheList are updated, each by its own LowerID; an
					// item added since the last insert has no row to update, and rows of removed
					// items stay as they were.
					if (tmpRslt == IdLibrary.TriResult.FAIL)
					{
						// Log it
						item.Logit(NLog.LogLevel.Error, "", "item.UpdateRecordByLowerId: Failed to insert:");
						return IdLibrary.TriResult.FAIL;
					}
				} // end for each item

				// Wrap it up
				return tmpRslt;
			}
			catch (Exception ex)
			{
				logger.Error("UpdateRecordByLowerId: Got ex: " + ex);
				return IdLibrary.TriResult.FAIL;
			}
		} // end UpdateRecordByLowerId()

		// Delete the database record by identifying it by it's primary key
		// Entry point where the connection is the local pickup data server
		public IdLibrary.TriResult DeleteRecordByLowerId(string aTableName)
		{
			// Call the generic code with a LowerId-based WHERE clause
			return this.DeleteRecordByWhere(aTableName, null, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD,
				"LowerID = '" + EscapeSql(mLowerID) + "'");
		}  // end DeleteRecordByLowerId()

		// Entry point where our caller has built a non-transacted connection
		public IdLibrary.TriResult DeleteRecordByLowerId(string aTableName, SqlConnection aConnection)
		{
			// Enforce non-null connection
			if (aConnection == null)
			{
				logger.Error("DeleteRecordByLowerId: Null connection not allowed");
				return IdLibrary.TriResult.FAIL;
			}

			// Call the generic code with a LowerId-based WHERE clause
			return this.DeleteRecordByWhere(aTableName, aConnection, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD,
				"LowerID = '" + EscapeSql(mLowerID) + "'");
		} // end DeleteRecordByLowerId()

		// Entry point where we need to be transactional
		public IdLibrary.TriResult DeleteRecordByLowerId(string aTableName, SqlConnection aConnection, SqlTransaction aTrans)
		{
			// Enforce non-null connection
			if (aConnection == null)
			{
				logger.Error("DeleteRecordByLowerId: Null connection not allowed");
				return IdLibrary.TriResult.FAIL;
			}

			// Enforce non-null transaction
			if (aTrans == null)
			{
				logger.Error("DeleteRecordByLowerId: Null transaction not allowed");
				return IdLibrary.TriResult.FAIL;
			}

			// Call the generic code with a LowerId-based WHERE clause
			return this.DeleteRecordByWhere(aTableName, aConnection, aTrans, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD,
				"LowerID = '" + EscapeSql(mLowerID) + "'");
		} // end DeleteRecordByLowerId()

		// Entry point where we set up a server connection automatically
		public IdLibrary.TriResult DeleteRecordByLowerId(string aTableName, string aDbName, string aUserID, string aPassword)
		{
			// Every DeleteRecordByLowerId overload builds the same condition, LowerID = '<this
			// LowerID>' with quotes doubled by EscapeSql, and hands it to the matching
			// DeleteRecordByWhere overload.
			return this.DeleteRecordByWhere(aTableName, null, null, aDbName, aUserID, aPassword,
				"LowerID = '" + EscapeSql(mLowerID) + "'");
		} // end DeleteRecordByLowerId()

		// Entry point with optional connection and transaction
		public IdLibrary.TriResult DeleteRecordByLowerId(string aTableName, SqlConnection aConnection, SqlTransaction aTrans,
			string aDbName, string aUserID, string aPassword)
		{
			return this.DeleteRecordByWhere(aTableName, aConnection, aTrans, aDbName, aUserID, aPassword,
				"LowerID = '" + EscapeSql(mLowerID) + "'");
		} // end DeleteRecordByLowerId()

		// Delete the database record(s) by using the provided WHERE clause (useful for
		// deleting the children to this object in the database)
		// Entry point where the connection is the local pickup data server
		public IdLibrary.TriResult DeleteRecordByWhere(string aTableName, string aWhereClause)
		{
			// Call the generic code with the given WHERE clause
			return this.DeleteRecordByWhere(aTableName, null, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD,
				aWhereClause);
		}  // end DeleteRecordByWhere()

		// Entry point where our caller has built a non-transacted connection
		public IdLibrary.TriResult DeleteRecordByWhere(string aTableName, SqlConnection aConnection, string aWhereClause)
		{
			// Enforce non-null connection
			if (aConnection == null)
			{
				logger.Error("DeleteRecord: Null connection not allowed");
				return IdLibrary.TriResult.FAIL;
			}

			// Call the generic code with the given WHERE clause
			return this.DeleteRecordByWhere(aTableName, aConnection, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD,
				aWhereClause);
		} // end DeleteRecordByWhere()

		// Entry point where we need to be transactional
		public IdLibrary.TriResult DeleteRecordByWhere(string aTableName, SqlConnection aConnection, SqlTransaction aTrans, string aWhereClause)
		{
			// Enforce non-null connection
			if (aConnection == null)
			{
				logger.Error("DeleteRecord: Null connection not allowed");
				return IdLibrary.TriResult.FAIL;
			}

			// Enforce non-null transaction
			if (aTrans == null)
			{
				logger.Error("DeleteRecord: Null transaction not allowed");
				return IdLibrary.TriResult.FAIL;
			}

			// Call the generic code with the given WHERE clause
			return this.DeleteRecordByWhere(aTableName, aConnection, aTrans, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD,
				aWhereClause);
		} // end DeleteRecordByWhere()

		// Entry point where we set up a server connection automatically
		public IdLibrary.TriResult DeleteRecordByWhere(string aTableName, string aDbName, string aUserID, string aPassword,
			string aWhereClause)
		{
			// Call the real generic code with the given WHERE clause
			return this.DeleteRecordByWhere(aTableName, null, null, aDbName, aUserID, aPassword, aWhereClause);
		} // end DeleteRecordByWhere()

		// The main "real" entry point, with optional connection and transaction
		public IdLibrary.TriResult DeleteRecordByWhere(string aTableName, SqlConnection aConnection, SqlTransaction aTrans,
			string aDbName, string aUserID, string aPassword, string aWhereClause)
		{
			try
			{
				IdLibrary.TriResult tmpRslt;

				// Delete your children first
				foreach (ComputerItem item in mTheList)
				{
					// Children go first, each by its own LowerID in the fixed ComputerItem table,
					// so only children held in mTheList are removed and child rows that were never
					// loaded stay. A failing child stops before the parent is touched.
					tmpRslt = item.DeleteRecordByLowerId("ComputerItem", aConnection, aTrans, aDbName, aUserID, aPassword);
					if (tmpRslt == IdLibrary.TriResult.FAIL)
					{
						// Log it
						item.Logit(NLog.LogLevel.Error, "", "item.DeleteRecordByLowerId: Failed to delete:");
						return IdLibrary.TriResult.FAIL;
					}
				} // end for each child table


				// Delete yourself (example has no parent, but could have)

				// Build the delete command
				string tmpCommand = "DELETE FROM " + aTableName + " WHERE ";
				string tmpClose = ";";
				// aWhereClause goes after WHERE as written, with no escaping here; e.g. LowerID =
				// 'x' gives DELETE FROM ComputerList WHERE LowerID = 'x';. It can match many rows
				// and applies only to this parent table, never to the children.
				string tmpQuery = tmpCommand + aWhereClause + tmpClose;

				// Run it
				tmpRslt = IdLibrary.RunSqlNonQuery(tmpQuery, aConnection, aTrans, aDbName, aUserID, aPassword);
				if (tmpRslt == IdLibrary.TriResult.FAIL)
				{
					logger.Error("DeleteRecordByWhere: RunSqlNonQuery failed");
					return IdLibrary.TriResult.FAIL;
				}

				// all done
				logger.Trace("DeleteRecordByWhere: RunSql returned " + tmpRslt.ToString());
				return tmpRslt;
			}
			catch (Exception ex)
			{
				logger.Error("DeleteRecordByWhere: Got ex: " + ex);
				return IdLibrary.TriResult.FAIL;
			}
		} // end DeleteRecordByWhere()

		// Open a database read for a table
		public SqlDataReader SqlOpen(string aTableName, SqlConnection aConnection, string aWhereClause)
		{
			SqlDataReader tmpResult = null;

			try
			{
				// Build the select command
				string tmpCommandSelect = "SELECT ";
				// SqlRead reads these columns by position 0 to 3, so this list and its order have
				// to match the ones there.
				string tmpFieldsSelect = "UpperID, LowerID, CurIdx, Header";
				string tmpMid1 = " FROM ";
				string tmpMid2 = " WHERE ";
				string tmpClose = ";";

				// Build the command
				string tmpCommand = tmpCommandSelect + tmpFieldsSelect + tmpMid1 + aTableName + tmpMid2
					+ aWhereClause + tmpClose;
				logger.Trace("SqlOpen: command=[" + tmpCommand + "]");

				// Execute it
				SqlCommand tmpSqlCmd = new SqlCommand(tmpCommand, aConnection);
				// The command carries no transaction, and SqlClient throws
				// InvalidOperationException when the connection has a pending local transaction
				// the command lacks; TestDatabase commits before each read. The caller owns the
				// returned reader and has to close it, since a connection keeps one open reader
				// unless multiple active result sets are enabled.
				tmpResult = tmpSqlCmd.ExecuteReader();

				return tmpResult;
			}
			catch (Exception ex)
			{
				logger.Error("SqlOpen: Got ex: " + ex);
				// Wrap up
				if (tmpResult != null && !tmpResult.IsClosed)
				{
					tmpResult.Close();
				}
				// Callers see null for any failure, with the cause only in the log.
				return null;
			}
		} // end SqlOpen()

		// Fetch one result from a table. Read must be called somewhere in the
		// sequence of reads, first read in list or level defines list level.
		public IdLibrary.TriResult SqlRead(SqlDataReader myReader)
		{
			IdLibrary.TriResult returnRslt = IdLibrary.TriResult.SUCCESS;
			
			try
			{
				// Retrieve the next row
				bool tmpSqlRslt = myReader.Read();
				// No more rows; NOTFOUND leaves every field as it was.
				if (!tmpSqlRslt)
				{
					// not found
					return IdLibrary.TriResult.NOTFOUND;
				}

				// Get the record fields
				mUpperID			= myReader.GetGuid(0).ToString();
				// GetGuid above and here need uniqueidentifier columns; Guid.ToString gives
				// lower-case hyphenated text, so loaded IDs match only lower-case text in the Find
				// and Get methods.
				mLowerID				= myReader.GetGuid(1).ToString();
				// Clearing the list lets SqlSelectSubrecords fill it from the child table;
				// otherwise a reused object would keep its old children next to the loaded ones.
				mTheList						= new List<ComputerItem>();
				mCurIdx				= myReader.GetInt32(2);
				// A NULL Header or CurIdx makes GetString or GetInt32 throw SqlNullValueException,
				// which ends in the catch as FAIL; fields set before the throw keep their new
				// values.
				mHeader				= myReader.GetString(3);

				// Looks like data was fetched:
				return returnRslt;
			}
			catch (Exception ex)
			{
				logger.Error("SqlRead: Got ex: " + ex);
				if (myReader != null && !myReader.IsClosed)
				{
					// The reader is closed on failure, so a caller looping over rows cannot read
					// from it again.
					myReader.Close();
				}
				return IdLibrary.TriResult.FAIL;
			}
		} // end SqlRead()

		// Read the record and it's subordinate table records from the database 
		// This version takes a lowerID for the row finding
		public IdLibrary.TriResult SqlSelectByLowerId(string aTableName, SqlConnection aConnection)
		{
			// Call generic routine that takes the LowerID and makes it WHERE clause
			return this.SqlSelectByWhere(aTableName, aConnection, "LowerID = '" + EscapeSql(mLowerID) + "'");
		} // end SqlSelectByLowerId()

		// This version takes the whereappendix - need to read children
		public IdLibrary.TriResult SqlSelectByWhere(string aTableName, SqlConnection aConnection, string aWhereClause)
		{
			SqlDataReader myReader = null;

			try
			{
				logger.Trace("SqlSelectByWhere:1: aTableName='" + aTableName + "', aWhereClause='" + aWhereClause + "'");
				// Only the first matching row is read; a WHERE clause matching two parent rows
				// loads the first one the server returns and ignores the other.
				myReader = this.SqlOpen(aTableName, aConnection, aWhereClause);
				if (myReader == null)
				{
					return IdLibrary.TriResult.FAIL;
				}

				// Read name-value pairs
				IdLibrary.TriResult readResult = this.SqlRead(myReader);
				logger.Trace("SqlSelectByWhere:2: SqlRead returned " + readResult.ToString());

				// close the reader
				if (myReader != null && !myReader.IsClosed)
				{
					// Closed before children are loaded, because SqlSelectSubrecords opens a
					// second reader on the same connection.
					myReader.Close();
				}

				// Success / failure of the row fetch
				if (readResult != IdLibrary.TriResult.SUCCESS)
				{
					// No need to read subrecords
					return (readResult);
				}

				// Success: let's read our subrecords
				// Find subrecords that link to this one, and if we find any, add them to the
				// list.
				IdLibrary.TriResult rslt = this.SqlSelectSubrecords(aConnection);

				// The result is SqlSelectSubrecords' result, so a parent row with no child rows
				// comes back as NOTFOUND even though its fields were loaded;
				// TestDatabaseFinalRecordDelete counts NOTFOUND as a pass.
				return rslt;
			}
			catch (Exception ex)
			{
				logger.Error("SqlSelectByWhere: Got ex: " + ex);
				// Make sure to close myReader! We get database lockup headaches otherwise.
				if (myReader != null && !myReader.IsClosed)
				{
					// close the reader
					myReader.Close();
				}
				return IdLibrary.TriResult.FAIL;
			}
		} // end SqlSelectByWhere()

		// Read the subrecords to this record
		public IdLibrary.TriResult SqlSelectSubrecords(SqlConnection aConnection)
		{
			SqlDataReader myReader = null;
			IdLibrary.TriResult rslt = IdLibrary.TriResult.SUCCESS;
			try
			{
				// Read the sub rows

				// Find rows that are the child of this one
				string whereClause = "UpperID = '" + EscapeSql(mLowerID) + "'";
				// Children are the ComputerItem rows whose UpperID equals this LowerID, the link
				// AddItem sets.
				logger.Trace("SqlSelectSubrecords:1: whereClause='" + whereClause + "'");

				// Read subordinate rows...
				ComputerItem tmpItem = new ComputerItem();
				// One scratch item is reused for every row; each good row is stored as a new copy
				// below, so the list never holds the scratch object itself.
				myReader = tmpItem.SqlOpen("ComputerItem", aConnection, whereClause);
				if (myReader == null)
				{
					logger.Info("SqlSelectSubrecords: SqlOpen(ComputerItem) failed");
					return IdLibrary.TriResult.FAIL;
				}
				// The loop ends only when SqlRead returns FAIL or NOTFOUND.
				while (true)
				{
					// Read name-value pairs
					rslt = tmpItem.SqlRead(myReader);
					if (rslt == IdLibrary.TriResult.FAIL)
					{
						// Error entries must be logged by the routine we called, and the causes
						// will vary based on our level of call and the level of failures.
						logger.Info("SqlSelectSubrecords: SqlRead() failed");
						// Wrap up
						if (myReader != null && !myReader.IsClosed)
						{
							myReader.Close();
						}
						return IdLibrary.TriResult.FAIL;
					}
					else if (rslt == IdLibrary.TriResult.NOTFOUND)
					{
						// See if the list is non-empty
						if (mTheList.Count > 0)
						{
							// Found it, fall through
							rslt = IdLibrary.TriResult.SUCCESS;
							// Example: three child rows give three SUCCESS reads, then NOTFOUND
							// with Count 3, so SUCCESS; zero rows give NOTFOUND. The count also
							// includes items already in the list, since nothing here clears it.
							break;
						}
						// Primary key not found
						rslt = IdLibrary.TriResult.NOTFOUND;
						// all done, return
						break;
					} // end of last read says NOTFOUND

					// We should have read a good record, add a copy to the list
					mTheList.Add(new ComputerItem(tmpItem));
					rslt = IdLibrary.TriResult.SUCCESS;
				} // end while sub records need to be read

				// Close this read sequence
				if (myReader != null && !myReader.IsClosed)
				{
					// Closed before the recursion below, which opens readers on the same
					// connection.
					myReader.Close();
				}


				// Read the sub of the subs
				foreach (ComputerItem item in mTheList)
				{
					// Each child loads its own subrecords; only FAIL stops the loop, and a child's
					// NOTFOUND is ignored.
					if (item.SqlSelectSubrecords(aConnection) == IdLibrary.TriResult.FAIL)
					{
						// Already logged
						return IdLibrary.TriResult.FAIL;
					}
				} // end foreach item

				// rslt is the outcome of the child-row loop, not of the recursion.
				return rslt;
			}
			catch (Exception ex)
			{
				logger.Error("SqlSelectSubrecords: Got ex: " + ex);
				return IdLibrary.TriResult.FAIL;
			}
		} // end SqlSelectSubrecords()

		//
		// Test routines
		// Put the object in a test table, then read it back and see if they match
		//

		// Database read/write test
		public static bool TestDatabase(bool aDeleteAtEnd, string aDbName, string aUserID, string aPassword)
		{
			IdLibrary.TriResult tmpRslt;
			SqlConnection myConnection;
			SqlTransaction myTrans = null;
			ComputerList originalList, tmpList;
			string whereClause;
			// upperID becomes the sample list's UpperID and is the key every read-back uses; a
			// fresh GUID each run keeps it from matching rows left by earlier runs.
			string upperID = System.Guid.NewGuid().ToString();
			logger.Info("");
			logger.Info("TestDatabase:1: upperID=" + upperID);

			// First create a list to save to the database
			try
			{
				// aValue 1 gives a list of three filled items.
				originalList = ComputerList.BuildSample(upperID, 1);
				originalList.Logit(NLog.LogLevel.Info, "", "TestDatabase: Sample list:");
			}
			catch (Exception ex)
			{
				logger.Error("TestDatabase: Build sample list test got ex: " + ex);
				return false;
			}

			// Set up the connection for this database session
			logger.Info("TestDatabase:2: Testing OpenDb");
			try
			{
				myConnection = IdLibrary.OpenDbConnection(null, aDbName, aUserID, aPassword);
				if (myConnection == null)
				{
					logger.Error("TestDatabase: Can't open connection to database '" + aDbName + "'");
					return false;
				}
			}
			catch (Exception ex)
			{
				logger.Error("TestDatabase: Open test got ex: " + ex);
				return false;
			}

			// Drop any garbage table left over from last time
			logger.Info("TestDatabase:3: Testing initial DropTable");
			try
			{
				// Create a transaction, just for debug
				myTrans = myConnection.BeginTransaction();

				// Errors from this drop are only logged, since the tables may not exist yet; the
				// transaction is committed either way right after.
				tmpRslt = DropTable("ComputerList", myConnection, myTrans);
				if (IdLibrary.AnyIdError(tmpRslt))
				{
					logger.Info("TestDatabase: Initial drop of 'ComputerList' returned " + tmpRslt.ToString() + ", ignore");
				}
				else
				{
					logger.Info("TestDatabase: Initial drop of 'ComputerList' returned " + tmpRslt.ToString());
				}

			}
			catch (Exception ex)
			{
				logger.Error("TestDatabase: DropTable test got ex: " + ex);
				if (myTrans != null)
				{
					myTrans.Rollback();
					myTrans = null;
				}
				myConnection.Close();
				return false;
			}

			// Commit it all
			myTrans.Commit();
			// Each stage starts and commits its own transaction, so the reads later on run with no
			// pending transaction.
			myTrans = null;

			// Create the new tagName table
			// We use a "CREATE TABLE" command, and include the table fields and a closing
			// parenthesis
			logger.Info("TestDatabase:4: Testing CreateTable");
			try
			{
				// Create a transaction, just for debug
				myTrans = myConnection.BeginTransaction();

				// Creates both the ComputerList table and the ComputerItem child table.
				tmpRslt = CreateTable("ComputerList", myConnection, myTrans);
				if (IdLibrary.AnyIdError(tmpRslt))
				{
					logger.Info("TestDatabase: Create of 'ComputerList' failed (Cnt=" + tmpRslt.ToString() + ")");
					// Wrap it up
					if (myTrans != null)
					{
						myTrans.Rollback();
						myTrans = null;
					}
					myConnection.Close();
					return false;
				}
				logger.Info("TestDatabase: Create of 'ComputerList' success");
			}
			catch (Exception ex)
			{
				logger.Error("TestDatabase: CreateTable test got ex: " + ex);
				if (myTrans != null)
				{
					myTrans.Rollback();
					myTrans = null;
				}
				myConnection.Close();
				return false;
			}

			// Commit it all
			myTrans.Commit();
			myTrans = null;

			// Add a record to the table
			logger.Info("TestDatabase:5: Testing InsertRecord");
			try
			{
				// Insert the parent and children
				// Create a transaction, just for debug
				myTrans = myConnection.BeginTransaction();
				// Inserts the parent row and then its three children, all in one transaction.
				tmpRslt = originalList.InsertRecord("ComputerList", myConnection, myTrans);
				if (IdLibrary.AnyIdError(tmpRslt))
				{
					logger.Info("TestDatabase: Insert of " + originalList.GetCount()
						+ " recs failed (Rslt=" + tmpRslt.ToString() + ")");
					if (myTrans != null)
					{
						myTrans.Rollback();
						myTrans = null;
					}
					myConnection.Close();
					return false;
				}
				// Commit it all
				myTrans.Commit();
				// The commit has to come before SqlSelectByWhere, whose reader command carries no
				// transaction.
				myTrans = null;

				// Select and compare the record to see if it came out the same

				// First build a blank tmpList record object
				tmpList = new ComputerList();

				// Build the comparison qualifier. In this case, I know this is unique, since it
				// is a one-down table.
				whereClause = "UpperID = '" + upperID + "'";
				// Read back the database insert
				tmpRslt = tmpList.SqlSelectByWhere("ComputerList", myConnection, whereClause);
				// Read-back has to be SUCCESS, which needs both the parent row and at least one
				// child row.
				if (tmpRslt != IdLibrary.TriResult.SUCCESS)
				{
					// Error entries must be logged by the routine we called, and the causes
					// will vary based on our level of call and the level of failures.
					logger.Info("TestDatabase:5.4: Failed to get " + originalList.GetCount() + " records from db, rslt="
						+ tmpRslt.ToString() + ".");
					// The transaction is already committed on this path, so only the connection is
					// closed and the inserted rows remain.
					myConnection.Close();
					return false;
				}

				tmpList.Logit(NLog.LogLevel.Info, "", "TestDatabase: After insert");
			}
			catch (Exception ex)
			{
				logger.Error("TestDatabase: InsertRecord test got ex: " + ex);
				if (myTrans != null)
				{
					myTrans.Rollback();
					myTrans = null;
				}
				myConnection.Close();
				return false;
			}

			// Update the existing row, by changing the data at the row parent
			// Identify our row by our primary key - LowerID

			// Actually, you don't *need* to do this, since same LowerID will not insert,
			// but then the rest of the test functions (count of rows) will fail
			logger.Info("TestDatabase:6: Testing UpdateRecordbyLowerId");
			try
			{
				// Since this will not insert a row with the same LowerID, we need to have
				// different data fields to overwrite to show this works.
				if (!originalList.UpdateSample())
				{
					// No transaction is open yet at this point, so only the connection needs
					// closing.
					logger.Info("TestDatabase: Update Sample for 'ComputerList' failed ");
					myConnection.Close();
					return false;
				}

				// Update the parent and children
				// Create a transaction, just for debug
				myTrans = myConnection.BeginTransaction();
				// Changes from UpdateSample touch only the items, so the parent UPDATE rewrites
				// the same values while each child is updated by LowerID; anything but SUCCESS
				// fails.
				tmpRslt = originalList.UpdateRecordByLowerId("ComputerList", myConnection, myTrans);
				if (tmpRslt != IdLibrary.TriResult.SUCCESS)
				{
					logger.Info("TestDatabase: Update of " + originalList.GetCount()
						+ " recs failed (Cnt=" + tmpRslt.ToString() + ")");
					if (myTrans != null)
					{
						myTrans.Rollback();
						myTrans = null;
					}
					myConnection.Close();
					return false;
				}
				originalList.Logit(NLog.LogLevel.Info, "", "TestDatabase: After update sample:");
				// Commit it all
				myTrans.Commit();
				myTrans = null;

				// Select and compare the record to see if it came out the same

				// First build a blank tmpList record object
				tmpList = new ComputerList();

				// Build the comparison qualifier. In this case, I know this is unique, since it
				// is a one-down table.
				whereClause = "UpperID = '" + upperID + "'";
				// Read back the database update
				tmpRslt = tmpList.SqlSelectByWhere("ComputerList", myConnection, whereClause);
				// After a SUCCESS here, the log below should show the changed item values as read
				// back from the database.
				if (tmpRslt != IdLibrary.TriResult.SUCCESS)
				{
					// Error entries must be logged by the routine we called, and the causes
					// will vary based on our level of call and the level of failures.
					logger.Info("TestDatabase:6.4: Failed to get " + originalList.GetCount() + " records from db, readResult="
						+ tmpRslt.ToString() + ".");
					myConnection.Close();
					return false;
				}

				tmpList.Logit(NLog.LogLevel.Info, "", "TestDatabase: After update:");
			}
			catch (Exception ex)
			{
				logger.Error("TestDatabase: UpdateRecord test got ex: " + ex);
				if (myTrans != null)
				{
					myTrans.Rollback();
					myTrans = null;
				}
				myConnection.Close();
				return false;
			}

			// Delete the record from the database, using the upperID
			// Used to keep the table clean, but no longer if want to leave our test db in
			// some kind of mess to clean up.
			if (aDeleteAtEnd)
			{
				// Removes the parent and children through originalList, which still holds the
				// three items in memory.
				if (!TestDatabaseFinalRecordDelete(upperID, myConnection, originalList, whereClause))
				{
					logger.Info("TestDatabase: TestDatabaseFinalTableDelete() failed");
					// Wrap it up
					myConnection.Close();
					return false;
				}

				// And drop the table as a final cleanup
				if (!TestDatabaseDropTable(myConnection))
				{
					logger.Info("TestDatabase: TestDatabaseDropTable(ComputerItem) failed");
					// Wrap it up
					myConnection.Close();
					return false;
				}
			} // end if delete wanted at end
			logger.Info("TestDatabase: tests completed successfully");

			// Wrap it up
			myConnection.Close();
			return true;
		} // end TestDatabase()

		// just final delete - removed from main logic to make flow-logic easier in maintenance
		public static bool TestDatabaseFinalRecordDelete(string aUpperID, SqlConnection myConnection, ComputerList sampleList, string whereClause)
		{
			// Delete the record from the database, using the upperID
			IdLibrary.TriResult tmpRslt;
			ComputerList tmpList;
			SqlTransaction myTrans = null;
			try
			{
				logger.Info("TestDatabaseFinalRecordDelete:1: Testing DeleteRecordByLowerId");

				// Create a transaction
				myTrans = myConnection.BeginTransaction();
				// Remove the parent and children
				tmpRslt = sampleList.DeleteRecordByLowerId("ComputerList", myConnection, myTrans);
				// Child rows are removed by LowerID before the parent row; anything but SUCCESS
				// rolls back and fails.
				if (tmpRslt != IdLibrary.TriResult.SUCCESS)
				{
					logger.Info("TestDatabaseFinalRecordDelete: Delete of " + sampleList.GetCount()
						+ " recs failed (Cnt=" + tmpRslt.ToString() + ")");
					if (myTrans != null)
					{
						// WATCH OUT!! We were having lock problems and we rolled back..
						myTrans.Rollback();
						myTrans = null;
					}
					return false;
				}
				// Commit it all
				myTrans.Commit();
				myTrans = null;

				// Select and compare the record to see if it came out the same
				try
				{

					// First build a blank tmpList record object
					tmpList = new ComputerList();

					// Build the comparison qualifier. In this case, I know this is unique, since it
					// is a one-down table.
					whereClause = "UpperID = '" + EscapeSql(aUpperID) + "'";
					// Read back the deleted record
					tmpRslt = tmpList.SqlSelectByWhere("ComputerList", myConnection, whereClause);
					// WATCH OUT! This passes if NOT found after deleting it
					if (tmpRslt != IdLibrary.TriResult.NOTFOUND)
					{
						// Any result other than NOTFOUND, including FAIL from a read error, counts
						// as a failed delete.
						logger.Info("TestDatabaseFinalRecordDelete:4: Failed to delete " + sampleList.GetCount() + " records from db.");
						return false;
					}
				}
				catch (Exception ex)
				{
					logger.Error("TestDatabaseFinalRecordDelete: DeleteRecordByLowerId test got ex: " + ex);
					return false;
				}

				// Success!
				return true;
			}
			catch (Exception ex)
			{
				// The delete transaction is rolled back if still open; the connection stays open
				// for the caller to close.
				logger.Error("TestDatabaseFinalRecordDelete: DeleteRecordByLowerId test got ex: " + ex);
				if (myTrans != null)
				{
					myTrans.Rollback();
					myTrans = null;
				}
				return false;
			}
		} // end TestDatabaseFinalRecordDelete()

		// just final drop - removed from main logic to make flow-logic easier in maintenance
		public static bool TestDatabaseDropTable(SqlConnection myConnection)
		{
			IdLibrary.TriResult tmpRslt;
			SqlTransaction myTrans = null;

			try
			{
				logger.Info("TestDatabaseDrop:1: Testing final DropTable");

				// Create a transaction
				myTrans = myConnection.BeginTransaction();
				// Drop the test object table, just so we don't mess up a test xx database
				tmpRslt = ComputerList.DropTable("ComputerList", myConnection, myTrans);
				// The drop covers ComputerList and then ComputerItem; unlike the first drop in
				// TestDatabase, anything but SUCCESS rolls back and fails.
				if (tmpRslt != IdLibrary.TriResult.SUCCESS)
				{
					logger.Info("TestDatabaseDrop: Final drop of 'ComputerList' returned " + tmpRslt.ToString() + ", returning false");
					if (myTrans != null)
					{
						myTrans.Rollback();
						myTrans = null;
					}
					return false;
				}

				// Success
				logger.Info("TestDatabaseDrop: test completed successfully");
				// Commit it all
				myTrans.Commit();
				myTrans = null;
				return true;
			}
			catch (Exception ex)
			{
				logger.Error("TestDatabaseDrop: got ex: " + ex);
				if (myTrans != null)
				{
					myTrans.Rollback();
					myTrans = null;
				}
				return false;
			}
		} // end TestDatabaseDropTable()
		
	}
}
