/*
 * Keeps an in-memory list of PhoneItem records under two string IDs, a current index and a header,
 * and moves that whole tree between memory, XML files and SQL Server tables. Each item added
 * through AddItem gets the list's LowerID as its UpperID. The database code relies on that link:
 * child rows in the PhoneItem table are written, updated, deleted and reloaded by matching their
 * UpperID to the parent's LowerID. Create, drop, insert, update and delete each come as overloads
 * that funnel into one full-argument method; tables and inserts go parent first, deletes go
 * children first. Reads go SqlOpen, SqlRead, then SqlSelectSubrecords, which recurses into each
 * loaded item.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.SqlClient;   // For SQL Server support
using System.Text;
using System.Xml.Serialization;
using System.IO;
using NLog;

namespace LantaRex
{
  /// <summary>
  /// Marked for runtime serialization, which covers the instance fields including the item list.
  /// XML serialization through ToXML and FromXML works instead from the public read/write
  /// properties, and XmlSerializer needs the public parameterless constructor below.
  /// </summary>
  [Serializable]
  public class PhoneList
  {
    /// <summary>
    /// Holds the full type name, namespace included. Because it is static, neither serializer
    /// writes it.
    /// </summary>
    public static String CLASS_NAME = typeof(PhoneList).ToString();

    /// <summary>
    /// One NLog logger shared by all instances and named after this class; every Logit call and
    /// every error path writes through it.
    /// </summary>
    private static Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Stored and reloaded as the UpperID column; TestDatabase finds the parent row by this value.
    /// </summary>
    private String mUpperID;
    /// <summary>
    /// This list's own key. AddItem copies it into each new item's UpperID, SqlSelectSubrecords
    /// loads child rows whose UpperID equals it, and update and delete by LowerId use it in their
    /// WHERE clause.
    /// </summary>
    private String mLowerID;
    /// <summary>
    /// Owned items. Set(PhoneList) gives the copy its own item objects, while Set with a List
    /// copies only the list, so the item objects stay shared with the caller.
    /// </summary>
    private List<PhoneItem> mTheList;
    /// <summary>
    /// Position of the current item, -1 after Reset. Nothing here keeps it in range, so
    /// GetCurrentItem checks bounds on each call; the Tester list built with CurIdx 2 and no items
    /// gives null.
    /// </summary>
    private int mCurIdx;
    private String mHeader;

    /// <summary>
    /// XmlSerializer writes and reads these public read/write properties, so renaming one changes
    /// the element names in saved XML files.
    /// </summary>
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
    /// Returns the live list, so items added through it skip the UpperID stamping that AddItem
    /// does.
    /// </summary>
    public List<PhoneItem> TheListValue 
    {
      get { return mTheList; }
      set { mTheList = value; }
    }
    
    /// <summary>
    /// Unchecked, so any int is accepted, including values past the end of the list.
    /// </summary>
    public int CurIdxValue {
      get { return mCurIdx; }
      set { mCurIdx = value; }
    }

    public string HeaderValue
    {
      get { return mHeader; }
      set { mHeader = value; }
    }

    /// <summary>
    /// Excluded from XML serialization. Out-of-range reads return null rather than throwing, and
    /// out-of-range writes are dropped silently, so the list never grows through here. An in-range
    /// write does not stamp UpperID the way AddItem does.
    /// </summary>
    [XmlIgnore()]
    public PhoneItem this[int index]
    {
      get
      {
        if (index < 0 || index >= mTheList.Count)
        {
          return null;
        }
        return mTheList[index];
      }
      set
      {
        if (index < 0 || index >= mTheList.Count)
        {
          return;
        }
        mTheList[index] = value;
      }
    }

    /// <summary>
    /// XmlSerializer builds objects through this constructor in FromXML. Reset gives it an empty
    /// list, so GetCount is 0 and CurIdx is -1.
    /// </summary>
    public PhoneList()
    {
      Reset();
    }

    /// <summary>
    /// Takes the values as given. The list argument is copied into a new List, but the item objects
    /// inside stay shared with the caller and keep whatever UpperID they had.
    /// </summary>
    public PhoneList(
       String aUpperID,
       String aLowerID,
       List<PhoneItem> aTheList,
       int aCurIdx,
       String aHeader)
    {
      Set(aUpperID, aLowerID, aTheList, aCurIdx, aHeader);
    }

    /// <summary>
    /// Copy constructor. Items are rebuilt through PhoneItem's copy constructor, so setting a field
    /// on a copied item leaves the source item unchanged; Tester relies on this when it re-points
    /// list2's items.
    /// </summary>
    public PhoneList(PhoneList aItem)
    {
      Set(aItem);
    }

    /// <summary>
    /// Returns the object to its empty state: a fresh empty list and CurIdx -1. GetCurrentItem
    /// gives null until items are added and CurIdx is set.
    /// </summary>
    public void Reset()
    {
      mUpperID = "00000000-0000-0000-0000-000000000000";
      mLowerID = "00000000-0000-0000-0000-000000000000";
      mTheList = new List<PhoneItem>();
      mCurIdx = -1;
      mHeader = "unused";
    }

    /// <summary>
    /// Replaces every field. aTheList must not be null, because the List copy constructor throws on
    /// null.
    /// </summary>
    public void Set(String aUpperID,
       String aLowerID,
       List<PhoneItem> aTheList,
       int aCurIdx,
       String aHeader)
    {
      mUpperID = aUpperID;
      mLowerID = aLowerID;
      mTheList = new List<PhoneItem>(aTheList);
      mCurIdx = aCurIdx;
      mHeader = aHeader;
    }

    /// <summary>
    /// Copies the list level deeply. A null aFrom throws at the first field read, before anything
    /// is assigned; ReadFile relies on this to leave the object unchanged when parsing yields null.
    /// </summary>
    public void Set(PhoneList aFrom)
    {
      mUpperID = aFrom.mUpperID;
      mLowerID = aFrom.mLowerID;
      mTheList = aFrom.mTheList.ConvertAll(item => new PhoneItem(item));
      mCurIdx = aFrom.mCurIdx;
      mHeader = aFrom.mHeader;
    }

    /// <summary>
    /// Appends a copy, not the caller's object, and points the copy's UpperID at this list's
    /// LowerID. InsertRecord writes that link and SqlSelectSubrecords later matches on it, so items
    /// placed any other way must carry the same value to be reloaded.
    /// </summary>
    public void AddItem(PhoneItem item)
    {
      PhoneItem it = new PhoneItem(item);
      it.UpperIDValue = mLowerID;
      mTheList.Add(it);
    }

    public int GetCount()
    {
      return mTheList.Count;
    }

    /// <summary>
    /// Follows the same bounds rule as the indexer getter: null for any index outside 0..Count-1,
    /// e.g. GetItem(3) on a list of three items.
    /// </summary>
    public PhoneItem GetItem(int idx)
    {
      if (idx < 0 || idx >= mTheList.Count)
      {
        return null;
      }
      return mTheList[idx];
    }

    /// <summary>
    /// Reports an out-of-range index as false instead of throwing. CurIdx is not adjusted, so
    /// removing an item before the current one makes the current position point at the item that
    /// followed it.
    /// </summary>
    public bool RemoveAt(int aIdx)
    {
      if (aIdx < 0 || aIdx >= mTheList.Count)
      {
        return false;
      }
      mTheList.RemoveAt(aIdx);
      return true;
    }

    // IEnumerable for mTheList.

    public IEnumerator GetEnumerator()
    {
      // The class does not declare IEnumerable, but foreach still works because C# binds to this
      // public GetEnumerator. Items come out as Object, so foreach (PhoneItem x in list) casts
      // each one. Changing the list during such a loop makes List's enumerator throw.
      foreach (Object itm in mTheList)
      {
        yield return itm;
      }
    }

    /// <summary>
    /// Linear scan that returns the index of the first item whose UpperID equals aValue, or -1. For
    /// items added by AddItem every UpperID is this list's LowerID, so searching for that value
    /// returns 0 on a non-empty list.
    /// </summary>
    public int FindUpperID(String aValue)
    {
      for (int i = 0; i < mTheList.Count; i++)
      {
        PhoneItem itm = mTheList[i];
        if (itm.UpperIDValue == aValue)
        {
          return i;
        }
      }
      return -1;
    }
    /// <summary>
    /// Returns the matching item itself, not a copy, so changes made through it affect the list.
    /// Returns null when nothing matches.
    /// </summary>
    public PhoneItem GetUpperID(String aValue)
    {
      foreach (PhoneItem itm in mTheList)
      {
        if (itm.UpperIDValue == aValue)
        {
          return itm;
        }
      }
      return null;
    }
    /// <summary>
    /// Returns only the first index; if two items share a LowerID, the second is never reached.
    /// </summary>
    public int FindLowerID(String aValue)
    {
      for (int i = 0; i < mTheList.Count; i++)
      {
        PhoneItem itm = mTheList[i];
        if (itm.LowerIDValue == aValue)
        {
          return i;
        }
      }
      return -1;
    }
    /// <summary>
    /// Object form of FindLowerID, giving null where FindLowerID gives -1.
    /// </summary>
    public PhoneItem GetLowerID(String aValue)
    {
      foreach (PhoneItem itm in mTheList)
      {
        if (itm.LowerIDValue == aValue)
        {
          return itm;
        }
      }
      return null;
    }
    /// <summary>
    /// Same first-match scan on the manufacturer value, -1 when nothing matches.
    /// </summary>
    public int FindManufacturer(String aValue)
    {
      for (int i = 0; i < mTheList.Count; i++)
      {
        PhoneItem itm = mTheList[i];
        if (itm.ManufacturerValue == aValue)
        {
          return i;
        }
      }
      return -1;
    }
    public PhoneItem GetManufacturer(String aValue)
    {
      foreach (PhoneItem itm in mTheList)
      {
        if (itm.ManufacturerValue == aValue)
        {
          return itm;
        }
      }
      return null;
    }
    /// <summary>
    /// Same scan on the serial number; only the first match counts.
    /// </summary>
    public int FindSerialNumber(String aValue)
    {
      for (int i = 0; i < mTheList.Count; i++)
      {
        PhoneItem itm = mTheList[i];
        if (itm.SerialNumberValue == aValue)
        {
          return i;
        }
      }
      return -1;
    }
    public PhoneItem GetSerialNumber(String aValue)
    {
      foreach (PhoneItem itm in mTheList)
      {
        if (itm.SerialNumberValue == aValue)
        {
          return itm;
        }
      }
      return null;
    }

    /// <summary>
    /// Looks up CurIdx on every call, so it follows later list edits. Returns null while CurIdx is
    /// -1 or past the end.
    /// </summary>
    public PhoneItem GetCurrentItem()
    {
      if (mCurIdx < 0 || mCurIdx >= mTheList.Count)
      {
        return null;
      }
      return mTheList[mCurIdx];
    }

    /// <summary>
    /// Null-safe wrapper, so callers can log a possibly null list as the text null.
    /// </summary>
    public static String ToStringP(PhoneList aValue)
    {
      if (aValue == null)
      {
        return "null";
      }
      return aValue.ToString();
    }

    /// <summary>
    /// One-line summary. mTheList.ToString() yields the List type's name rather than the items, so
    /// Logit is how to see item details.
    /// </summary>
    public override String ToString()
    {
      return("mUpperID=" + mUpperID + 
        ", mLowerID=" + mLowerID + 
        ", mTheList='" + mTheList.ToString() + 
        "', mCurIdx=" + mCurIdx + 
        ", mHeader='" + mHeader + "'");
    }

    /// <summary>
    /// Builds the multi-line dump with LogitToString and sends it to the class logger at aLevel.
    /// </summary>
    public void Logit(LogLevel aLevel, String aIndent, String aHeader)
    {
      String str = LogitToString(aLevel, aIndent, aHeader);
      logger.Log(aLevel, str);
    }

    /// <summary>
    /// Same as Logit, but each item is rendered with its own LogitLToString.
    /// </summary>
    public void LogitL(LogLevel aLevel, String aIndent, String aHeader)
    {
      String str = LogitLToString(aLevel, aIndent, aHeader);
      logger.Log(aLevel, str);
    }

    /// <summary>
    /// Returns an empty string without building anything when IdLibrary.WithinLoggerLevel rejects
    /// aLevel. Otherwise the text is a leading newline, a header line, one block per item indented
    /// four more spaces and labelled [0]:, [1]: and so on, an ID line, and a closing line with no
    /// trailing newline. Header X with two items and CurIdx 1 gives "X PhoneList. CurIdx=1, item
    /// count=2:".
    /// </summary>
    public String LogitToString(LogLevel aLevel, String aIndent, String aHeader)
    {
      if (!IdLibrary.WithinLoggerLevel(aLevel))
      {
        return "";
      }
      StringBuilder sb = new StringBuilder();
      sb.AppendLine();
      sb.AppendLine(aIndent + aHeader + " PhoneList. CurIdx=" + mCurIdx
        + ", item count=" + mTheList.Count + ":");
      for (int i = 0; i < mTheList.Count; i++)
      {
        sb.AppendLine(mTheList[i].LogitToString(aLevel,
            aIndent + "    ", "[" + i + "]:"));
      }
      sb.AppendLine(aIndent + "    mUpperID=" + mUpperID +
          ", mLowerID=" + mLowerID + ", mHeader='" + mHeader + "'");

      sb.Append(aIndent + "End of PhoneList");
      return sb.ToString();
    }

    /// <summary>
    /// Uses the same layout as LogitToString, and only the per-item call differs, so a layout
    /// change must be made in both.
    /// </summary>
    public String LogitLToString(LogLevel aLevel, String aIndent, String aHeader)
    {
      if (!IdLibrary.WithinLoggerLevel(aLevel))
      {
        return "";
      }
      StringBuilder sb = new StringBuilder();
      sb.AppendLine();
      sb.AppendLine(aIndent + aHeader + " PhoneList. CurIdx=" + mCurIdx
        + ", item count=" + mTheList.Count + ":");
      for (int i = 0; i < mTheList.Count; i++)
      {
        sb.AppendLine(mTheList[i].LogitLToString(aLevel,
            aIndent + "    ", "[" + i + "]:"));
      }
      sb.AppendLine(aIndent + "    mUpperID=" + mUpperID +
          ", mLowerID=" + mLowerID + ", mHeader='" + mHeader + "'");

      sb.Append(aIndent + "End of PhoneList");
      return sb.ToString();
    }

    //-------------------------------------
    // XML related items

    // Serialize this instance into an XML string
    public String ToXML()
    {
      try
      {
        // A new serializer on each call writes the public read/write properties; the indexer is
        // left out because of its XmlIgnore.
        var ser = new XmlSerializer(typeof(PhoneList));

        using (var sw = new IdLibrary.Utf8StringWriter())
        {
          ser.Serialize(sw, this);
          return sw.ToString();
        }
      } catch (Exception ex)
      {
        // Any serializer error is logged and rethrown, wrapped with the method name, so callers
        // such as WriteFile must catch it.
        logger.Error("ToXML: Exception '" + ex + "'");
        throw new Exception("ToXML", ex);
      }
    }

    // Deserialize an XML string into an instance of this class
    public PhoneList FromXML(String xml)
    {
      // A null or empty string returns null without throwing, and parse errors are logged and
      // rethrown wrapped. This instance is not changed: the result is a new object built through
      // the parameterless constructor and the property setters.
      PhoneList obj = null;

      if (xml != null && xml.Length > 0)
      {
        try
        {
          var ser = new XmlSerializer(typeof(PhoneList));

          using (var sr = new StringReader(xml))
          {
            obj = (PhoneList)ser.Deserialize(sr);
          }
        } catch (Exception ex)
        {
          logger.Error("FromXML: Got exception '" + ex + "'");
          throw new Exception("FromXML", ex);
        }
      }

      return obj;
    }
    
    /// <summary>
    /// Overwrites any existing file with the XML text. Exceptions from ToXML or the file system are
    /// logged at Info level and returned as false, so nothing escapes this method.
    /// </summary>
    public bool WriteFile(String fileName)
    {
      try
      {
        String xml = this.ToXML();
        using (var sw = new StreamWriter(fileName))
        {
          sw.Write(xml);
        }
      }
      catch (Exception ex)
      {
        logger.Info("WriteFile: Got exception '" + ex + "'");
        return false;
      }
      return true;
    }

    /// <summary>
    /// Replaces this object's contents with the file's list through Set, which deep-copies the
    /// items. A malformed file makes FromXML throw, and an empty file makes FromXML return null and
    /// Set throw. Either way the exception is logged and false is returned before any field
    /// changes.
    /// </summary>
    public bool ReadFile(String fileName)
    {
      try
      {
        var sr = new StreamReader(fileName);
        String txt = sr.ReadToEnd();
        sr.Close();
        PhoneList ls = FromXML(txt);
        Set(ls);
      }
      catch (Exception ex)
      {
        logger.Info("ReadFile: Got exception '" + ex + "'");
        return false;
      }
      return true;
    }

    //-------------------------------------
    // test  items

    public static bool Tester()
    {
      // Runs the in-memory and file round trip. It builds list1 with one item, copies it to list2
      // under a fresh LowerID, adds two items and removes one. It then writes list2 to this file
      // in the working directory and reads it back into list1, overwriting list1. Returns false at
      // the first failed step; each stage catches its own exceptions.
      String testName = "testPhone.xml";

      PhoneItem item1;
      PhoneItem item2;
      PhoneItem item3;

      PhoneList list1;
      PhoneList list2;
      try
      {
        logger.Info("");

        // CurIdx 2 with an empty list is accepted, since nothing here checks it.
        list1 = new PhoneList(
            "2756fe79-fef1-415b-9ea5-8db25842069d",
            "8bdd5f80-f12b-41c0-b711-d751b30c2a46",
            new List<PhoneItem>(), 2, "bbb");
        String phoneID = list1.LowerIDValue;

        // The sample item is built with list1's LowerID. AddItem then stores a copy, so item1
        // itself is not the object in the list.
        item1 = PhoneItem.BuildSample(phoneID, 1);
        list1.AddItem(item1);
        logger.Info("Tester:2: 1 item list string=[" + list1.ToString() + "]");

        // This copy has its own item objects, so re-keying list2 below leaves list1's item
        // untouched.
        list2 = new PhoneList(list1);
        list2.LowerIDValue = Guid.NewGuid().ToString();
        phoneID = list2.LowerIDValue;
        // The copied item still carries list1's LowerID as its UpperID. This loop re-points it at
        // list2's new LowerID so that all three items end up sharing one parent key.
        foreach (PhoneItem itm in list2)
        {
          itm.UpperIDValue = phoneID;
        }

        item2 = PhoneItem.BuildSample(phoneID, 2);
        list2.AddItem(item2);
        item3 = PhoneItem.BuildSample(phoneID, 3);
        list2.AddItem(item3);
        list2.Logit(LogLevel.Info, "", "Tester:3: List2:");
      } catch (Exception exBuild)
      {
        logger.Error("Tester: Build list section got ex: " + exBuild);
        return false;
      }

      // Remove an item from the list
      try
      {
        list2.Logit(LogLevel.Info, "", "Tester:4: created list:");
        int idx = list2.FindUpperID("00000000-0000-0000-0000-000000000000");
        if (idx >= 0)
        {
          logger.Info("Tester: FindUpperID(00000000-0000-0000-0000-000000000000) succeeded, returning false");
          return false;
        }
        // Searching for item 0's own UpperID must return 0, because the scan starts at index 0.
        // Removing that item leaves the two items added to list2 directly, so the count goes from
        // 3 to 2.
        idx = list2.FindUpperID(list2[0].UpperIDValue);
        if (idx < 0)
        {
          logger.Info("Tester:5: FindUpperID(list2[0].UpperIDValue) failed, returning false");
          return false;
        }
        bool rslt = list2.RemoveAt(idx);
        if (!rslt)
        {
          logger.Info("Tester:6: list2.RemoveAt(" + idx + ") failed, returning false");
          return false;
        }
        list2.LogitL(LogLevel.Info, "", "Tester: After remove, list2:");
      }
      catch (Exception exBuild)
      {
        logger.Error("Tester: Build list section got ex: " + exBuild);
        return false;
      }
      try
      {
        // list2 goes out to the file and comes back into list1, so after ReadFile list1 holds
        // list2's two items and IDs.
        if (!list2.WriteFile(testName))
        {
          logger.Info("Tester:7: list2 WriteFile(" + testName + ") failed, returning false");
          return false;
        }
        bool rslt = list1.ReadFile(testName);
        if (!rslt)
        {
          logger.Info("Tester:8: ReadFile(" + testName + ") failed, returning false");
          return false;
        }
        list1.Logit(LogLevel.Info, "", "Tester:9: Read " + testName + ":");
      }
      catch (Exception exRW)
      {
        logger.Error("Tester: Read/Write list section got ex: " + exRW);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Builds a list whose UpperID is aUpperID and whose LowerID is a fresh Guid, then adds three
    /// sample items keyed to that LowerID. An aValue of 1, 2 or 3 is passed on to
    /// PhoneItem.BuildSample; any other value, such as 0 or 7, becomes -1 for all three items.
    /// </summary>
    public static PhoneList BuildSample(String aUpperID, int aValue)
    {
      PhoneItem item;

      PhoneList ls = new PhoneList(
              "e720dee5-d2bf-4384-befb-012226d73905",
              "aaca1c9b-4dc3-43e0-8e0c-7420266c42b8",
              new List<PhoneItem>(), 1, "aaa");
      // The fixed IDs given to the constructor are overwritten here, so only the header and CurIdx
      // 1 remain from it.
      ls.UpperIDValue = aUpperID;
      ls.LowerIDValue = Guid.NewGuid().ToString();

      if (aValue == 1 || aValue == 2 || aValue == 3)
      {
        item = PhoneItem.BuildSample(ls.LowerIDValue, aValue);
        ls.AddItem(item);
        item = PhoneItem.BuildSample(ls.LowerIDValue, aValue);
        ls.AddItem(item);
        item = PhoneItem.BuildSample(ls.LowerIDValue, aValue);
        ls.AddItem(item);
      }
      else
      {
        item = PhoneItem.BuildSample(ls.LowerIDValue, -1);
        ls.AddItem(item);
        item = PhoneItem.BuildSample(ls.LowerIDValue, -1);
        ls.AddItem(item);
        item = PhoneItem.BuildSample(ls.LowerIDValue, -1);
        ls.AddItem(item);
      }
      return ls;
    }

    /// <summary>
    /// Asks each item to change its sample values and stops at the first item that returns false.
    /// An empty list counts as success, and the list's own fields are left alone.
    /// </summary>
    public bool UpdateSample()
    {
      logger.Trace("UpdateSample:1:");
      foreach (PhoneItem itm in this.mTheList)
      {
        if (!itm.UpdateSample())
        {
          return false;
        }
      }
      return true;
    }

    // Doubles single quotes so a value can sit inside a SQL string literal
    private static String SqlQuote(String aValue)
    {
      // Null passes through, and when the caller concatenates it C# treats null as empty text,
      // giving ''. Otherwise each quote is doubled, e.g. it's becomes it''s, so the quote does not
      // end the SQL literal early.
      if (aValue == null)
      {
        return null;
      }
      return aValue.Replace("'", "''");
    }

    //-------------------------------------
    // create/drop Table

    // Create the table
    // Returns: success
    //
    public static IdLibrary.TriResult CreateTable(String aTableName)
    {
      // Passes a null connection and transaction, plus IdLibrary's default database name and
      // credentials, to the full overload.
      return CreateTable(aTableName, null, null,
          IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
    }

    /// <summary>
    /// Returns FAIL for a null connection before anything runs; otherwise it uses the connection
    /// with no transaction and the default credentials.
    /// </summary>
    public static IdLibrary.TriResult CreateTable(String aTableName,
      SqlConnection aConnection)
    {
      if (aConnection == null)
      {
        logger.Error("CreateTable: Null connection not allowed");
        return IdLibrary.TriResult.FAIL;
      }
      return CreateTable(aTableName, aConnection, null,
          IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
    }

    /// <summary>
    /// Requires both a connection and a transaction. TestDatabase uses this form so that table
    /// creation can be committed or rolled back.
    /// </summary>
    public static IdLibrary.TriResult CreateTable(String aTableName,
      SqlConnection aConnection, SqlTransaction aTrans)
    {
      if (aConnection == null)
      {
        logger.Error("CreateTable: Null connection not allowed");
        return IdLibrary.TriResult.FAIL;
      }
      if (aTrans == null) 
      {
        logger.Error("CreateTable: Null transaction not allowed");
        return IdLibrary.TriResult.FAIL;
      }
      return CreateTable(aTableName, aConnection, aTrans,
          IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
    }

    /// <summary>
    /// Takes an explicit database and credentials, with no connection or transaction.
    /// </summary>
    public static IdLibrary.TriResult CreateTable(String aTableName, 
        String aDbName, String aUserID, String aPassword)
    {
      return CreateTable(aTableName, null, null, 
          aDbName, aUserID, aPassword);
    }

    // Create the table
    // Returns: success
    //
    public static IdLibrary.TriResult CreateTable(String aTableName,
      SqlConnection aConnection, SqlTransaction aTrans,
        String aDbName, String aUserID, String aPassword)
    {
      // Creates this table, then the child table, which is always named PhoneItem whatever
      // aTableName is. A FAIL from the first step stops before the child table. Otherwise the
      // child's result is returned, so a non-FAIL value other than SUCCESS from
      // PhoneItem.CreateTable reaches the caller.
      try
      {
        IdLibrary.TriResult rslt;
        String cmdStart = "CREATE TABLE " + aTableName + "(";
        // Columns are in the order SqlRead reads them: two UNIQUEIDENTIFIER keys defaulting to
        // NEWID(), then CurIdx and Header. The item list has no column; its items live in the
        // PhoneItem table.
        String cols = "UpperID UNIQUEIDENTIFIER DEFAULT NEWID(), LowerID UNIQUEIDENTIFIER DEFAULT NEWID(), CurIdx int, Header varchar(255)";
        String cmdEnd = ")";
        // aTableName goes into the text unchanged, e.g. CreateTable("PhoneList") runs CREATE TABLE
        // PhoneList(UpperID UNIQUEIDENTIFIER DEFAULT NEWID(), ...).
        String cmd = cmdStart + cols + cmdEnd;
        rslt = IdLibrary.RunSqlNonQuery(cmd, aConnection, aTrans,
            aDbName, aUserID, aPassword);
        logger.Trace("CreateTable: RunSql returned " + rslt);
        if (rslt == IdLibrary.TriResult.FAIL)
        {
          return rslt;
        }
        rslt = PhoneItem.CreateTable("PhoneItem", aConnection, aTrans,
            aDbName, aUserID, aPassword);
        if (rslt == IdLibrary.TriResult.FAIL)
        {
          return IdLibrary.TriResult.FAIL;
        }
        return rslt;
      }
      catch (Exception ex)
      {
        // Exceptions are logged and turned into FAIL, so callers see only TriResult values.
        logger.Error("CreateTable: Got ex: " + ex);
        return IdLibrary.TriResult.FAIL;
      }
    }

    // Drop the table
    public static IdLibrary.TriResult DropTable(String aTableName)
    {
      // Drop overloads follow the same pattern as CreateTable: short forms fill in nulls or
      // IdLibrary defaults.
      return DropTable(aTableName, null, null,
         IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
    }

    public static IdLibrary.TriResult DropTable(String aTableName,
      SqlConnection aConnection)
    {
      if (aConnection == null)
      {
        logger.Error("DropTable: Null connection not allowed");
        return IdLibrary.TriResult.FAIL;
      }
      return DropTable(aTableName, aConnection, null,
          IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
    }

    /// <summary>
    /// Needs both a connection and a transaction, as TestDatabase uses for the initial and final
    /// drops.
    /// </summary>
    public static IdLibrary.TriResult DropTable(String aTableName,
      SqlConnection aConnection, SqlTransaction aTrans)
    {
      if (aConnection == null)
      {
        logger.Error("DropTable: Null connection not allowed");
        return IdLibrary.TriResult.FAIL;
      }
      if (aTrans == null)
      {
        logger.Error("DropTable: Null transaction not allowed");
        return IdLibrary.TriResult.FAIL;
      }
      return DropTable(aTableName, aConnection, aTrans,
          IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
    }

    public static IdLibrary.TriResult DropTable(String aTableName, 
        String aDbName, String aUserID, String aPassword)
    {
      return DropTable(aTableName, null, null, 
          aDbName, aUserID, aPassword);
    }

    // Drop the table
    // Returns: success
    //
    public static IdLibrary.TriResult DropTable(String aTableName,
      SqlConnection aConnection, SqlTransaction aTrans,
        String aDbName, String aUserID, String aPassword)
    {
      // Drops the named table in schema dbo, then the PhoneItem table. A FAIL on the first drop
      // leaves PhoneItem in place.
      try
      {
        IdLibrary.TriResult rslt;
        // DropTable("PhoneList") runs DROP TABLE dbo.PhoneList.
        String cmd = "DROP TABLE dbo." + aTableName;
        rslt = IdLibrary.RunSqlNonQuery(cmd, aConnection, aTrans,
            aDbName, aUserID, aPassword);
        logger.Trace("DropTable: RunSql returned " + rslt);
        if (rslt == IdLibrary.TriResult.FAIL)
        {
          return rslt;
        }
        rslt = PhoneItem.DropTable("PhoneItem", aConnection, aTrans,
            aDbName, aUserID, aPassword);
        if (rslt == IdLibrary.TriResult.FAIL)
        {
          return IdLibrary.TriResult.FAIL;
        }
        return rslt;
      }
      catch (Exception ex)
      {
        logger.Error("DropTable: Got ex: " + ex);
        return IdLibrary.TriResult.FAIL;
      }
    }

    //-------------------------------------
    // INSERT/UPDATE/DELETE Record

    public IdLibrary.TriResult InsertRecord(String aTableName)
    {
      // Insert overloads follow the same pattern: short forms fill in a null connection and
      // transaction or IdLibrary defaults, and forms that take a connection or transaction return
      // FAIL when it is null.
      return InsertRecord(aTableName, null, null,
          IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
    }

    public IdLibrary.TriResult InsertRecord(String aTableName,
      SqlConnection aConnection)
    {
      if (aConnection == null)
      {
        logger.Error("InsertRecord: Null connection not allowed");
        return IdLibrary.TriResult.FAIL;
      }
      return InsertRecord(aTableName, aConnection, null,
          IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
    }

    public IdLibrary.TriResult InsertRecord(String aTableName,
      SqlConnection aConnection, SqlTransaction aTrans)
    {
      if (aConnection == null)
      {
        logger.Error("InsertRecord: Null connection not allowed");
        return IdLibrary.TriResult.FAIL;
      }
      if (aTrans == null)
      {
        logger.Error("InsertRecord: Null transaction not allowed");
        return IdLibrary.TriResult.FAIL;
      }
      return InsertRecord(aTableName, aConnection, aTrans,
          IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
    }

    public IdLibrary.TriResult InsertRecord(String aTableName,
      String aDbName, String aUserID, String aPassword)
    {
      return InsertRecord(aTableName, null, null,
          aDbName, aUserID, aPassword);
    }

    // Insert the record using the field values using myConnection
    public IdLibrary.TriResult InsertRecord(String aTableName,
      SqlConnection aConnection, SqlTransaction aTrans,
        String aDbName, String aUserID, String aPassword)
    {
      // Inserts the parent row, then one PhoneItem row per in-memory item, all on the caller's
      // connection and transaction. No rollback happens here, so a partial insert is undone only
      // if the caller rolls back. Returns the last item's result, or the parent's result when the
      // list is empty.
      try
      {
        IdLibrary.TriResult rslt;
        String cmdStart = "INSERT INTO " + aTableName + " (";
        String cols = "UpperID, LowerID, CurIdx, Header";
        String cmdBeforeValues = ") Values (";
        // CurIdx is written unquoted as a number and the other three as quoted literals. UpperID
        // U, LowerID L, CurIdx 1 and header aaa give Values ('U', 'L', 1, 'aaa'). The two IDs must
        // be GUID text for the UNIQUEIDENTIFIER columns to accept them.
        String vals = "'" + SqlQuote(mUpperID) + "', '" + SqlQuote(mLowerID) + "', " + mCurIdx + ", '" + SqlQuote(mHeader) + "'";
        String cmdEnd = ");";

        String cmd = cmdStart + cols + cmdBeforeValues + vals + cmdEnd;

        rslt = IdLibrary.RunSqlNonQuery(cmd, aConnection, aTrans, aDbName, aUserID, aPassword);
        logger.Info("InsertRecord:2: RunSqlNonQuery returned " + rslt);
        if (rslt == IdLibrary.TriResult.FAIL)
        {
          logger.Error("InsertRecord: SQL INSERT command failed");
          return IdLibrary.TriResult.FAIL;
        }

        // Items are written in list order with their own UpperID, which links them to this row
        // only if it equals this LowerID, as AddItem ensures.
        foreach (PhoneItem itm in this.mTheList)
        {
          rslt = itm.InsertRecord("PhoneItem", aConnection, aTrans,
                       aDbName, aUserID, aPassword);
          if (rslt == IdLibrary.TriResult.FAIL)
          {
            itm.Logit(NLog.LogLevel.Error, "", "item.InsertRecord: Failed to insert:");
            return IdLibrary.TriResult.FAIL;
          }
        }
        return rslt;
      }
      catch (Exception ex)
      {
        logger.Error("InsertRecord: Got ex: " + ex);
        return IdLibrary.TriResult.FAIL;
      }
    }

    /// <summary>
    /// Update overloads fill in nulls or defaults as the insert overloads do.
    /// </summary>
    public IdLibrary.TriResult UpdateRecordByLowerId(String aTableName)
    {
      return UpdateRecordByLowerId(aTableName, null, null,
          IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
    }

    public IdLibrary.TriResult UpdateRecordByLowerId(String aTableName,
      SqlConnection aConnection)
    {
      if (aConnection == null)
      {
        logger.Error("UpdateRecord: Null connection not allowed");
        return IdLibrary.TriResult.FAIL;
      }
      return UpdateRecordByLowerId(aTableName, aConnection, null,
          IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
    }

    public IdLibrary.TriResult UpdateRecordByLowerId(String aTableName,
      SqlConnection aConnection, SqlTransaction aTrans)
    {
      if (aConnection == null)
      {
        logger.Error("UpdateRecordByLowerId: Null connection not allowed");
        return IdLibrary.TriResult.FAIL;
      }
      if (aTrans == null)
      {
        logger.Error("UpdateRecordByLowerId: Null transaction not allowed");
        return IdLibrary.TriResult.FAIL;
      }
      return UpdateRecordByLowerId(aTableName, aConnection, aTrans,
          IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
    }

    public IdLibrary.TriResult UpdateRecordByLowerId(String aTableName,
      String aDbName, String aUserID, String aPassword)
    {
      return UpdateRecordByLowerId(aTableName, null, null,
          aDbName, aUserID, aPassword);
    }

    // Update the record with id in table.
    public IdLibrary.TriResult UpdateRecordByLowerId(String aTableName,
      SqlConnection aConnection, SqlTransaction aTrans,
        String aDbName, String aUserID, String aPassword)
    {
      // Rewrites the row whose LowerID equals the in-memory mLowerID, then updates each in-memory
      // item by its own LowerId. Because the WHERE uses the in-memory value, changing LowerIDValue
      // first makes the update miss the stored row. Items added to the list since the insert get
      // no row written here, and rows of items removed since are left as stored.
      try
      {
        IdLibrary.TriResult rslt;
        String cmdStart = "UPDATE " + aTableName + " SET ";
        String vals = 
           "UpperID = '" + SqlQuote(mUpperID) + "', LowerID = '" + SqlQuote(mLowerID) +
           "', CurIdx = " + mCurIdx + ", Header = '" + SqlQuote(mHeader) + "'";
        String cmdWhere = " WHERE LowerID =";
        String whereClause = "'" + SqlQuote(mLowerID) + "'";
        String cmdEnd = ";";

        // LowerID L gives UPDATE PhoneList SET UpperID = 'U', LowerID = 'L', CurIdx = 1, Header =
        // 'aaa' WHERE LowerID ='L';
        String cmd = cmdStart + vals + cmdWhere + whereClause + cmdEnd;

        rslt = IdLibrary.RunSqlNonQuery(cmd, aConnection, aTrans, aDbName, aUserID, aPassword);
        logger.Info("UpdateRecordByLowerId:2: RunSqlNonQuery returned " + rslt);
        if (rslt == IdLibrary.TriResult.FAIL)
        {
          logger.Error("UpdateRecordByLowerId: SQL UPDATE command failed");
          return IdLibrary.TriResult.FAIL;
        }

        foreach (PhoneItem itm in this.mTheList)
        {
          rslt = itm.UpdateRecordByLowerId("PhoneItem", aConnection, aTrans,
                       aDbName, aUserID, aPassword);
          if (rslt == IdLibrary.TriResult.FAIL)
          {
            itm.Logit(NLog.LogLevel.Error, "", "item.UpdateRecordByLowerId: Failed to insert:");
            return IdLibrary.TriResult.FAIL;
          }
        }
        // Carries the last item's result, or the parent's result for an empty list.
        return rslt;
      }
      catch (Exception ex)
      {
        logger.Error("UpdateRecordByLowerId: Got ex: " + ex);
        return IdLibrary.TriResult.FAIL;
      }
    }

    /// <summary>
    /// Each DeleteRecordByLowerId overload builds the clause LowerID = '...' from the current
    /// mLowerID and passes it to DeleteRecordByWhere with matching connection, transaction and
    /// credential arguments.
    /// </summary>
    public IdLibrary.TriResult DeleteRecordByLowerId(String aTableName)
    {
      return DeleteRecordByWhere(aTableName, null, null,
          IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD, 
          "LowerID = '" + SqlQuote(mLowerID) + "'");
    }

    public IdLibrary.TriResult DeleteRecordByLowerId(String aTableName,
      SqlConnection aConnection)
    {
      if (aConnection == null)
      {
        logger.Error("DeleteRecordByLowerId: Null connection not allowed");
        return IdLibrary.TriResult.FAIL;
      }
      return DeleteRecordByWhere(aTableName, aConnection, null,
          IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD, 
          "LowerID = '" + SqlQuote(mLowerID) + "'");
    }

    public IdLibrary.TriResult DeleteRecordByLowerId(String aTableName,
      SqlConnection aConnection, SqlTransaction aTrans)
    {
      if (aConnection == null)
      {
        logger.Error("DeleteRecordByLowerId: Null connection not allowed");
        return IdLibrary.TriResult.FAIL;
      }
      if (aTrans == null)
      {
        logger.Error("DeleteRecordByLowerId: Null transaction not allowed");
        return IdLibrary.TriResult.FAIL;
      }
      return DeleteRecordByWhere(aTableName, aConnection, aTrans,
          IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD, 
          "LowerID = '" + SqlQuote(mLowerID) + "'");
    }

    public IdLibrary.TriResult DeleteRecordByLowerId(String aTableName,
      String aDbName, String aUserID, String aPassword)
    {
      return DeleteRecordByWhere(aTableName, null, null,
          aDbName, aUserID, aPassword, 
          "LowerID = '" + SqlQuote(mLowerID) + "'");
    }

    public IdLibrary.TriResult DeleteRecordByLowerId(String aTableName,
      SqlConnection aConnection, SqlTransaction aTrans,
        String aDbName, String aUserID, String aPassword)
    {
      return DeleteRecordByWhere(aTableName, aConnection, aTrans,
          aDbName, aUserID, aPassword, 
          "LowerID = '" + SqlQuote(mLowerID) + "'");
    }

    /// <summary>
    /// Where-clause forms follow the usual overload pattern. aWhereClause is placed after WHERE
    /// unchanged and is not quoted.
    /// </summary>
    public IdLibrary.TriResult DeleteRecordByWhere(String aTableName, String aWhereClause)
    {
      return DeleteRecordByWhere(aTableName, null, null,
          IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD, aWhereClause);
    }

    public IdLibrary.TriResult DeleteRecordByWhere(String aTableName,
      SqlConnection aConnection, String aWhereClause)
    {
      if (aConnection == null)
      {
        logger.Error("DeleteRecord: Null connection not allowed");
        return IdLibrary.TriResult.FAIL;
      }
      return DeleteRecordByWhere(aTableName, aConnection, null,
          IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD, aWhereClause);
    }

    public IdLibrary.TriResult DeleteRecordByWhere(String aTableName,
      SqlConnection aConnection, SqlTransaction aTrans, String aWhereClause)
    {
      if (aConnection == null)
      {
        logger.Error("DeleteRecord: Null connection not allowed");
        return IdLibrary.TriResult.FAIL;
      }
      if (aTrans == null)
      {
        logger.Error("DeleteRecord: Null transaction not allowed");
        return IdLibrary.TriResult.FAIL;
      }
      return DeleteRecordByWhere(aTableName, aConnection, aTrans,
          IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD, aWhereClause);
    }

    public IdLibrary.TriResult DeleteRecordByWhere(String aTableName,
      String aDbName, String aUserID, String aPassword, String aWhereClause)
    {
      return DeleteRecordByWhere(aTableName, null, null,
          aDbName, aUserID, aPassword, aWhereClause);
    }

    // Delete the record(s) matching where clause
    public IdLibrary.TriResult DeleteRecordByWhere(String aTableName,
      SqlConnection aConnection, SqlTransaction aTrans, 
        String aDbName, String aUserID, String aPassword, 
        String aWhereClause)
    {
      // Deletes the in-memory items' PhoneItem rows first, each by its own LowerId, then the
      // parent rows matching aWhereClause. A failing item stops the method before the parent
      // delete. Child rows are taken from mTheList, not from the database, so a list's items must
      // be loaded for their rows to be removed.
      try
      {
        IdLibrary.TriResult rslt;

        foreach (PhoneItem itm in this.mTheList)
        {
          rslt = itm.DeleteRecordByLowerId("PhoneItem", aConnection, aTrans,
                       aDbName, aUserID, aPassword);
          if (rslt == IdLibrary.TriResult.FAIL)
          {
            itm.Logit(NLog.LogLevel.Error, "", "item.DeleteRecordByLowerId: Failed to delete:");
            return IdLibrary.TriResult.FAIL;
          }
        }

        String cmdStart = "DELETE FROM " + aTableName + " WHERE ";
        String cmdEnd = ";";

        // Produces, for example, DELETE FROM PhoneList WHERE LowerID = 'L';
        String cmd = cmdStart + aWhereClause + cmdEnd;

        rslt = IdLibrary.RunSqlNonQuery(cmd, aConnection, aTrans, 
           aDbName, aUserID, aPassword);
        if (rslt == IdLibrary.TriResult.FAIL)
        {
          logger.Error("DeleteRecordByWhere: RunSqlNonQuery failed");
          return IdLibrary.TriResult.FAIL;
        }
        logger.Trace("DeleteRecordByWhere: RunSql returned " + rslt);
        return rslt;
      }
      catch (Exception ex)
      {
        logger.Error("DeleteRecordByWhere: Got ex: " + ex);
        return IdLibrary.TriResult.FAIL;
      }

    }

    //-------------------------------------
    // SELECT Record

    // Select the record(s) with the where clause using myConnection
    public SqlDataReader SqlOpen(String aTableName,
       SqlConnection aConnection, String aWhereClause)
    {
      // Returns an open reader over the matching rows, or null after logging an error; the caller
      // owns the reader and must close it. The command has no transaction, and SqlClient rejects
      // such a command while the connection has a pending local transaction, which is why the
      // tests commit before selecting.
      SqlDataReader myReader = null;
      try
      {
        String cmdStart = "SELECT ";

        // This column order fixes the ordinals SqlRead uses: 0 UpperID, 1 LowerID, 2 CurIdx, 3
        // Header.
        String cols = "UpperID, LowerID, CurIdx, Header";
        String cmdFrom = " FROM " + aTableName + " WHERE " + aWhereClause + ";";

        // Produces, for example, SELECT UpperID, LowerID, CurIdx, Header FROM PhoneList WHERE
        // UpperID = 'U';
        String cmd = cmdStart + cols + cmdFrom;

        logger.Trace("SqlOpen: command=[" + cmd + "]");

        SqlCommand myCommand = new SqlCommand(cmd, aConnection);
        myReader = myCommand.ExecuteReader();

        return myReader;
      }
      catch (Exception ex)
      {
        logger.Error("SqlOpen: Got ex: " + ex);
        if (myReader != null && !myReader.IsClosed)
        {
          myReader.Close();  // remember to close SqlDataReader
        }
        return null;
      }
    }

    // Reads the first row from the results 
    // Caller is responsible for closing reader!
    public IdLibrary.TriResult SqlRead(SqlDataReader myReader)
    {
      // Advances the reader by one row. With no row left it returns NOTFOUND and leaves this
      // object unchanged. Otherwise it overwrites every field from the row and empties the item
      // list for SqlSelectSubrecords to refill; Guids come back in Guid.ToString's lower-case
      // hyphenated form. A read or conversion error, such as a NULL Header, closes the reader and
      // returns FAIL, leaving any fields already read changed.
      IdLibrary.TriResult triRslt = IdLibrary.TriResult.SUCCESS;
      try
      {
        bool rslt;
        rslt = myReader.Read();
        if (rslt != true)
        {
          return IdLibrary.TriResult.NOTFOUND;
        }

        mUpperID = myReader.GetGuid(0).ToString();
        mLowerID = myReader.GetGuid(1).ToString();
        mTheList = new List<PhoneItem>();
        mCurIdx = myReader.GetInt32(2);
        mHeader = myReader.GetString(3);

        return triRslt;
      }
      catch (Exception ex)
      {
        logger.Error("SqlRead: Got ex: " + ex);
        if (myReader != null && !myReader.IsClosed)
        {
          myReader.Close();  // remember to close SqlDataReader
        }
        return IdLibrary.TriResult.FAIL;
      }
    }

    /// <summary>
    /// Reloads by the current mLowerID; SqlRead then writes the same LowerID back.
    /// </summary>
    public IdLibrary.TriResult SqlSelectByLowerId(String aTableName,
      SqlConnection myConnection)
    {
      return SqlSelectByWhere(aTableName, myConnection, 
        "LowerID = '" + SqlQuote(mLowerID) + "'");
    }

    // Selects the first row from the results 
    public IdLibrary.TriResult SqlSelectByWhere(String aTableName,
       SqlConnection myConnection, String aWhereClause)
    {
      // Loads the first matching parent row into this object and ignores any further matches. It
      // closes the reader before SqlSelectSubrecords opens its own, because a SqlConnection
      // carries one open reader at a time unless MARS is enabled. The result is NOTFOUND when no
      // row matches, and also when the row has no PhoneItem rows, since the subrecord result is
      // returned as it is.
      SqlDataReader myReader = null;
      try
      {
        logger.Trace("SqlSelectByWhere:1: aTableName='" + aTableName +
            "', aWhereClause='" + aWhereClause + "'");
        myReader = SqlOpen(aTableName, myConnection, aWhereClause);
        if (myReader == null)
        {
          return IdLibrary.TriResult.FAIL;  // failure
        }

        IdLibrary.TriResult rslt = SqlRead(myReader);
        logger.Trace("SqlSelectByWhere:2: SqlRead returned " + rslt);
        if (myReader != null && !myReader.IsClosed)
        {
          myReader.Close();  // remember to close SqlDataReader
        }
        if (rslt != IdLibrary.TriResult.SUCCESS)
        { 
          return rslt;
        }

        return SqlSelectSubrecords(myConnection);
      }
      catch (Exception ex)
      {
        logger.Error("SqlSelectByWhere: Got ex: " + ex);
        if (myReader != null && !myReader.IsClosed)
        {
          myReader.Close();  // remember to close SqlDataReader
        }
        return IdLibrary.TriResult.FAIL;
      }
    }

    //---------------------------------
    // Methods dealing with subrecords

    // Select the subrecords using myConnection
    public IdLibrary.TriResult SqlSelectSubrecords(SqlConnection myConnection)
    {
      // Appends to mTheList every PhoneItem row whose UpperID equals this LowerID, then asks each
      // item to load its own subrecords. It does not clear the list and relies on SqlRead having
      // done so, so calling it twice appends the rows again.
      SqlDataReader myReader = null;
      IdLibrary.TriResult triRslt = IdLibrary.TriResult.SUCCESS;

      try
      {
        IdLibrary.TriResult rslt;

        String whereClause = "UpperID = '" + SqlQuote(mLowerID) + "'";

        logger.Trace("SqlSelectSubrecords:1: whereClause='" + whereClause + "'");

        // One scratch item receives each row, and the list gets a copy of it. Without the copy
        // every entry would be the same object holding the last row.
        PhoneItem tmp = new PhoneItem();

        myReader = tmp.SqlOpen("PhoneItem", myConnection, whereClause);
        if (myReader == null)
        {
          logger.Info("SqlSelectSubrecords: SqlOpen(PhoneItem) failed");
          return IdLibrary.TriResult.FAIL;  // failure
        }

        for (; ; )
        {
          triRslt = tmp.SqlRead(myReader);
          if (triRslt == IdLibrary.TriResult.FAIL)
          {
            logger.Info("SqlSelectSubrecords: SqlRead() failed");
            if (myReader != null && !myReader.IsClosed)
            {
              myReader.Close();  // remember to close SqlDataReader
            }
            return IdLibrary.TriResult.FAIL;  // failure
          }
          // At the end of the rows, the result is success only if the list holds items; zero
          // PhoneItem rows and an empty list give NOTFOUND.
          if (triRslt == IdLibrary.TriResult.NOTFOUND)
          {
            if (this.mTheList.Count > 0)
            {
              triRslt = IdLibrary.TriResult.SUCCESS;
            }
            else
            {
              triRslt = IdLibrary.TriResult.NOTFOUND;
            }
            break;
          }
          this.mTheList.Add(new PhoneItem(tmp));
          triRslt = IdLibrary.TriResult.SUCCESS;
        }
        // Closed before recursing, so each item's own SqlOpen can use the connection.
        if (myReader != null && !myReader.IsClosed)
        {
          myReader.Close();  // remember to close SqlDataReader
        }

        // Only FAIL from a child stops the walk. A child that returns NOTFOUND because it has no
        // subrecords is ignored, and this call's own result is kept.
        foreach (PhoneItem itm in this.mTheList)
        {
          rslt = itm.SqlSelectSubrecords(myConnection);
          if (rslt == IdLibrary.TriResult.FAIL)
          {
            return IdLibrary.TriResult.FAIL;  // failure
          }
        }

        return triRslt;
      }
      catch (Exception ex)
      {
        logger.Error("SqlSelectSubrecords: Got ex: " + ex);
        return IdLibrary.TriResult.FAIL;
      }
    }

    // Test the methods related to the database.  You will need to customize
    // this for the project.
    // Parameters:
    //   aDeleteAtEnd: If true, delete the record at the end
    //   aDbName: Name of database
    //   aUserID: Database userid
    //   aPassword: Database password
    // Returns: true on success
    public static bool TestDatabase(
      bool aDeleteAtEnd, String aDbName, String aUserID, String aPassword)
    {
      // Runs the database cycle on one connection. It builds a sample list keyed by a fresh Guid,
      // drops leftover tables, creates them, inserts and reselects, then updates and reselects.
      // When aDeleteAtEnd is true it also deletes the rows and drops the tables. Each write runs
      // in its own transaction, committed before the following select because selects run without
      // one; any failure closes the connection and returns false.
      IdLibrary.TriResult tRslt;
      SqlConnection myConnection;
      SqlTransaction myTrans = null;
      PhoneList list1;
      PhoneList list2;
      String whereClause;
      // This Guid becomes list1's UpperID, and the selects below find the parent row by it.
      String id = Guid.NewGuid().ToString();

      logger.Info("");
      logger.Info("TestDatabase:1: upperID=" + id);

      // For the SQL Testing
      try
      {
        list1 = BuildSample(id, 1);
        list1.Logit(NLog.LogLevel.Info, "", "TestDatabase: Sample list:");
      }
      catch (Exception ex)
      {
        logger.Error("TestDatabase: Build sample list test got ex: " + ex);
        return false;
      }

      logger.Info("TestDatabase:2: Testing OpenDb");
      try
      {
        // A null connection means the database could not be reached; nothing else has run yet.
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

      logger.Info("TestDatabase:3: Testing initial DropTable");
      try
      {
        myTrans = myConnection.BeginTransaction();
        tRslt = DropTable("PhoneList", myConnection, myTrans);
        // A failed drop is expected when the tables do not exist yet, so errors here are only
        // logged and the transaction is committed anyway.
        if (IdLibrary.AnyIdError(tRslt))
        {
          // Just for cleanup, not a real error.
          logger.Info("TestDatabase: Initial drop of 'PhoneList' returned " + tRslt + ", ignore");
        }
        else
        {
          logger.Info("TestDatabase: Initial drop of 'PhoneList' returned " + tRslt);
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
      myTrans.Commit();
      myTrans = null;

      logger.Info("TestDatabase:4: Testing CreateTable");
      try
      {
        myTrans = myConnection.BeginTransaction();
        tRslt = CreateTable("PhoneList", myConnection, myTrans);
        if (IdLibrary.AnyIdError(tRslt))
        {
          logger.Info("TestDatabase: Create of 'PhoneList' failed (Cnt=" + tRslt + ")");
          if (myTrans != null)
          {
            myTrans.Rollback();
            myTrans = null;
          }
          myConnection.Close();
          return false;
        }
        logger.Info("TestDatabase: Create of 'PhoneList' success");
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
      myTrans.Commit();
      myTrans = null;

      logger.Info("TestDatabase:5: Testing InsertRecord");
      try
      {

        //--- Insert list1 into database
        myTrans = myConnection.BeginTransaction();
        // Inserts the parent row and its three sample items in one transaction.
        tRslt = list1.InsertRecord("PhoneList", myConnection, myTrans);
        if (IdLibrary.AnyIdError(tRslt))
        {
          logger.Info("TestDatabase: Insert of " + list1.GetCount() + " recs failed (Rslt=" + tRslt + ")");
          if (myTrans != null)
          {
            myTrans.Rollback();
            myTrans = null;
          }
          myConnection.Close();
          return false;
        }
        myTrans.Commit();
        myTrans = null;

        // Select the List again from the database
        list2 = new PhoneList();
        // An id of U gives UpperID = 'U', which matches the parent row that BuildSample keyed by
        // id.
        whereClause = "UpperID = '" + id + "'";
        tRslt = list2.SqlSelectByWhere("PhoneList", myConnection, whereClause);
        if (tRslt != IdLibrary.TriResult.SUCCESS)
        {
          logger.Info(
              "TestDatabase:5.4: Failed to get " + list1.GetCount() + 
              " records from db, rslt=" + tRslt + ".");
          myConnection.Close();
          return false;
        }
        list2.Logit(LogLevel.Info, "", "TestDatabase: After insert");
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

      logger.Info("TestDatabase:6: Testing UpdateRecordbyLowerId");
      try
      {
        // Change the data values in the old list
        if (!list1.UpdateSample())
        {
          logger.Info("TestDatabase: Update Sample for 'PhoneList' failed ");
          myConnection.Close();
          return false;
        }

        // Update the record 
        myTrans = myConnection.BeginTransaction();
        // list1 still has the LowerIDs it was inserted with, so this update matches the stored
        // parent and item rows and writes the values UpdateSample changed.
        tRslt = list1.UpdateRecordByLowerId("PhoneList", myConnection, myTrans);
        if (tRslt != IdLibrary.TriResult.SUCCESS)
        {
          logger.Info(
              "TestDatabase: Update of " + list1.GetCount() + 
              " recs failed (Cnt=" + tRslt + ")");
          if (myTrans != null)
          {
            myTrans.Rollback();
            myTrans = null;
          }
          myConnection.Close();
          return false;
        }
        list1.Logit(LogLevel.Info, "", "TestDatabase: After update sample:");
        myTrans.Commit();
        myTrans = null;

        // Select the record again from the database
        list2 = new PhoneList();
        whereClause = "UpperID = '" + id + "'";
        // list2 is rebuilt from the database to show the updated values.
        tRslt = list2.SqlSelectByWhere("PhoneList", myConnection, whereClause);
        if (tRslt != IdLibrary.TriResult.SUCCESS)
        {
          logger.Info(
              "TestDatabase:6.4: Failed to get " + list1.GetCount() + 
              " records from db, readResult=" + tRslt + ".");
          myConnection.Close();
          return false;
        }
        list2.Logit(LogLevel.Info, "", "TestDatabase: After update:");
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

      // Delete the record with the given id
      if (aDeleteAtEnd)
      {
        // Deletes through list1, so its in-memory items decide which PhoneItem rows are removed.
        if (!TestDatabaseFinalRecordDelete(id, myConnection, list1, whereClause))
        {
          logger.Info("TestDatabase: TestDatabaseFinalTableDelete() failed");
          myConnection.Close();
          return false;
        }
        if (!TestDatabaseDropTable(myConnection))
        {
          logger.Info("TestDatabase: TestDatabaseDropTable(PhoneItem) failed");
          myConnection.Close();
          return false;
        }
      }

      logger.Info("TestDatabase: tests completed successfully");
      myConnection.Close();
      return true;
    }

    /// <summary>
    /// Deletes sampleList's rows through DeleteRecordByLowerId in a transaction of its own and
    /// commits it. It then selects by aUpperID into a fresh list and counts only NOTFOUND as
    /// success.
    /// </summary>
    public static bool TestDatabaseFinalRecordDelete(
      String aUpperID, SqlConnection myConnection, PhoneList sampleList,
        String whereClause)
    {
      IdLibrary.TriResult tRslt;
      PhoneList list2;
      SqlTransaction myTrans = null;

      logger.Info("TestDatabaseFinalRecordDelete:1: Testing DeleteRecordByLowerId");
      try
      {
        myTrans = myConnection.BeginTransaction();
        tRslt = sampleList.DeleteRecordByLowerId("PhoneList", myConnection, myTrans);
        if (tRslt != IdLibrary.TriResult.SUCCESS)
        {
          logger.Info(
              "TestDatabaseFinalRecordDelete: Delete of " + sampleList.GetCount() + 
              " recs failed (Cnt=" + tRslt + ")");
          if (myTrans != null)
          {
            myTrans.Rollback();
            myTrans = null;
          }
          return false;
        }
        myTrans.Commit();
        myTrans = null;

        // Verify that the record was deleted
        list2 = new PhoneList();
        whereClause = "UpperID = '" + aUpperID + "'";
        tRslt = list2.SqlSelectByWhere("PhoneList", myConnection, whereClause);
        if (tRslt != IdLibrary.TriResult.NOTFOUND)
        {
          logger.Info("TestDatabaseFinalRecordDelete:4: Failed to delete " + sampleList.GetCount() + " records from db.");
          return false;
        }
        return true;
      }
      catch (Exception ex)
      {
        logger.Error("TestDatabaseFinalRecordDelete: DeleteRecordByLowerId test got ex: " + ex);
        if (myTrans != null)
        {
          myTrans.Rollback();
          myTrans = null;
        }
        return false;
      }

    }

    /// <summary>
    /// Drops PhoneList and, through DropTable, the PhoneItem table in one committed transaction.
    /// Unlike the initial drop in TestDatabase, any result other than SUCCESS counts as failure and
    /// rolls back.
    /// </summary>
    public static bool TestDatabaseDropTable(SqlConnection myConnection)
    {
      IdLibrary.TriResult tRslt;
      SqlTransaction myTrans = null;

      logger.Info("TestDatabaseDrop:1: Testing final DropTable");
      try
      {
        myTrans = myConnection.BeginTransaction();
        tRslt = PhoneList.DropTable("PhoneList", myConnection, myTrans);
        if (tRslt != IdLibrary.TriResult.SUCCESS)
        {
          logger.Info("TestDatabaseDrop: Final drop of 'PhoneList' returned " + tRslt + ", returning false");
          if (myTrans != null)
          {
            myTrans.Rollback();
            myTrans = null;
          }
          return false;
        }
        logger.Info("TestDatabaseDrop: test completed successfully");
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
    }

  }
}
