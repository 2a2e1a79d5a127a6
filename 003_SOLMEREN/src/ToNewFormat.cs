/*
 * Converts the '?'-separated entries of an element's ABC text into a new format. Each entry is
 * prefixed with parameters collected from the element and sent to the native ABC_TRANSLATE_PARAM
 * function. The public methods take a per-layer path when SetABCMain.IsMultiLayers reports
 * compound-structure layers, and a whole-element path otherwise; a layer entry carries a layer id
 * between '#' marks, which is matched against LayerId to get the layer and its width. The
 * CollectorParameter overloads build the parameter prefix, while the GetNewValue,
 * GetNewValueForString and GetNewValueForm overloads call the native function and differ only in
 * how they shape the reply. A null result for any entry aborts the whole conversion with null, or,
 * in the prompting overloads, with null for Yes and "-1" for No.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Attributes;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.Revit.UI.Selection;
using SOLMEREN;
namespace SOLMEREN
{
  class ToNewFormat
  {
    /// <summary>
    /// The add-in directory and the input text are passed as UTF-16 strings. The bool result is the
    /// success flag, and OutputP receives a pointer to the reply text, which callers read with
    /// Marshal.PtrToStringAuto.
    /// </summary>
    [DllImport("abc_kb_connector.dll", CharSet = CharSet.Unicode)]
    public static extern bool ABC_TRANSLATE_PARAM([MarshalAs(UnmanagedType.LPWStr)] string path,
        [MarshalAs(UnmanagedType.LPWStr)] string InputParam, [MarshalAs(UnmanagedType.SysUInt)]out IntPtr OutputP);

    /// <summary>
    /// Builds the new format from the element's current ABC parameter value and writes nothing back
    /// to the parameter. Layer entries go through GetNewValueForm, so each result keeps its
    /// '*#id#@' suffix. Returns an empty string when the parameter is missing or empty, and null as
    /// soon as any entry fails.
    /// </summary>
    public static string SetNewFormat(ExternalCommandData cData, Element elemPick)
    {
      UIDocument uidoc = cData.Application.ActiveUIDocument;
      Document doc = uidoc.Document;

      // IsMulti picks the branch below, and IList supplies the layers searched by LayerId.
      bool IsMulti = SetABCMain.IsMultiLayers(doc, elemPick, out IList<CompoundStructureLayer> IList);

      string NewFormat = string.Empty;
      string ParamVal = string.Empty;
      string DataStorageOld = string.Empty;

      Parameter parameterAbc = Class1.GetParameterABC(elemPick);
      if (parameterAbc != null)
      {
        // If the parameter is missing or empty, ParamVal stays empty, Split yields a single empty
        // entry that is skipped, and the method returns "".
        if (!string.IsNullOrEmpty(parameterAbc.AsString())) ParamVal = parameterAbc.AsString();
      }
      if (IsMulti)
      {
        ABCForDataStorage abcDataStorage = new ABCForDataStorage();

        using (Transaction transaction = new Transaction(doc, "Смена формата"))
        {
          transaction.Start();
          // The stored ABC text is cleared in its own committed transaction before any entry is
          // converted.
          abcDataStorage.StoreABC(elemPick, string.Empty);
          transaction.Commit();
        }

        // Split never returns zero items, so the len check always passes. Empty pieces from a
        // leading or doubled '?' are skipped inside the loop.
        string[] arrVal = ParamVal.Split('?');
        int len = arrVal.Count();
        if (len != 0)
        {
          foreach (string val in arrVal)
          {
            string strWidth = string.Empty;
            if (string.IsNullOrEmpty(val)) continue;
            // Layer entries are recognised by "*#", and the layer id runs from there to the next
            // '#'. For example, "abc*#5#@" gives widthVal "5#@" and idVal "5". A non-numeric id
            // makes Convert.ToInt64 throw out of this method.
            int count = val.IndexOf("*#");
            if (count != -1)
            {
              string widthVal = val.Substring(count + 2);
              string idVal = widthVal.Substring(0, widthVal.IndexOf("#"));
              long id = Convert.ToInt64(idVal);
              ElementId Id = new ElementId(id);

              CompoundStructureLayer cLayer = null;

              // If no layer matches, cLayer stays null and strWidth stays empty. If ids repeat,
              // the last matching layer wins.
              foreach (CompoundStructureLayer lay in IList)
              {
                if (lay.LayerId == id)
                {
                  strWidth = lay.Width.ToString();
                  cLayer = lay;
                }
              }
              // The layer overload also clears the collected-parameter storage in its own
              // transaction, so it must run while no other transaction is open.
              string str_inf = CollectorParameter(cData, elemPick, cLayer, Id, strWidth);



              // The first entry is added without a leading newline, so the entries are joined by
              // "\n" with no blank first line. A failed conversion fails the whole.
              string form = GetNewValueForm(cData, elemPick, val, str_inf, idVal);
              if (form == null) return null;
              if (string.IsNullOrEmpty(NewFormat)) NewFormat += form;
              else NewFormat += "\n" + form;
            }
            else
            {
              // Entries without the layer marker use the whole-element parameter set, collected
              // with isMulty true.
              string str_inf = CollectorParameter(cData, elemPick, true);
              string form = GetNewValueForm(cData, elemPick, val, str_inf);
              if (form == null) return null;
              if (string.IsNullOrEmpty(NewFormat)) NewFormat += form;
              else NewFormat += "\n" + form;
            }
          }
        }
      }
      else if (!IsMulti)
      {
        string[] arrVal = ParamVal.Split('?');
        int len = arrVal.Count();
        if (len != 0)
        {
          for (int i = 0; i < len; i++)
          {
            if (string.IsNullOrEmpty(arrVal[i])) continue;
            string val = arrVal[i];
            string str_inf = CollectorParameter(cData, elemPick, false);
            string ret = GetNewValueForm(cData, elemPick, val, str_inf);
            // Here every result, including the first, is prefixed with "\n", so a non-empty result
            // starts with a newline, unlike the layer branch.
            if (ret != null) NewFormat += "\n" + ret;
            else return null;
          }
        }
      }
      return NewFormat;
    }

    /// <summary>
    /// Makes sure the element has the shared parameter identified by GUIDforTable, inserting it
    /// through SetABCMain when it is missing. It then converts the element's current ABC value with
    /// the GetNewValue overloads. The converted text is returned but not written back, and the
    /// storage text each call produces is discarded.
    /// </summary>
    public static string SetABCNewFormat(ExternalCommandData cData, Element elemPick)
    {
      InstanceBinding instanceBinding = null;
      SetABCMain setABC = new SetABCMain();

      Guid GUIDforTable = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");

      // The parameter is inserted only when the element does not have it yet.
      if (elemPick.get_Parameter(GUIDforTable) == null)
      {
        Definition definition = setABC.InsertPropertyABC(elemPick, cData, out instanceBinding);
        setABC.InsertParametrABCTransaction(definition, instanceBinding, elemPick.Document);
      }

      UIDocument uidoc = cData.Application.ActiveUIDocument;
      Document doc = uidoc.Document;
      bool IsMulti = SetABCMain.IsMultiLayers(doc, elemPick, out IList<CompoundStructureLayer> IList);
      bool IsAssembly = SetABCMain.IsAssembly(doc, elemPick);

      string NewFormat = string.Empty;
      string ParamVal = string.Empty;
      string strForABCStorage = string.Empty;
      Parameter parameterAbc = Class1.GetParameterABC(elemPick);
      if (parameterAbc != null) if (!string.IsNullOrEmpty(parameterAbc.AsString())) ParamVal = parameterAbc.AsString();

      if (IsMulti)
      {
        ABCForDataStorage abcDataStorage = new ABCForDataStorage();


        // If clearing the stored text fails, null is returned before any entry is sent to the
        // native function.
        try
        {
          using (Transaction transaction = new Transaction(doc, "Смена формата"))
          {
            transaction.Start();
            abcDataStorage.StoreABC(elemPick, string.Empty);
            transaction.Commit();
          }
        }
        catch (Exception)
        {
          return null;
        }

        string[] arrVal = ParamVal.Split('?');
        int len = arrVal.Count();
        if (len != 0)
        {
          foreach (string val in arrVal)
          {
            string strWidth = string.Empty;
            if (string.IsNullOrEmpty(val)) continue;
            // The layer test here is any '#', not "*#". For "abc*#5#@", IndexOf('#') is 4, the
            // substring from 5 is "5#@", and idVal is "5", the same id the "*#" test finds.
            int count = val.IndexOf('#');
            if (count != -1)
            {
              string widthVal = val.Substring(count + 1);
              string idVal = widthVal.Substring(0, widthVal.IndexOf("#"));
              long id = Convert.ToInt64(idVal);
              ElementId Id = new ElementId(id);

              CompoundStructureLayer cLayer = null;

              foreach (CompoundStructureLayer lay in IList)
              {
                if (lay.LayerId == id)
                {
                  strWidth = lay.Width.ToString();
                  cLayer = lay;
                }
              }
              string str_inf = CollectorParameter(cData, elemPick, cLayer, Id, strWidth);
              // The layer overload returns the storage text that was built, not the trimmed
              // display value. A failed conversion fails the whole.
              string layerValue = GetNewValue(cData, elemPick, val, str_inf, idVal, out strForABCStorage);
              // Layer results are appended with a "\n" line carrying the layer id, followed by the
              // storage text returned by GetNewValue.
              if (layerValue == null) return null;
              NewFormat += $"\nCлой {idVal}=" + layerValue;

            }
            else
            {
              string str_inf = CollectorParameter(cData, elemPick, true);
              string value = GetNewValue(cData, elemPick, val, str_inf, out strForABCStorage);
              if (value == null) return null;
              // For non-layer entries, the parsed display value is appended, not the storage text.
              NewFormat += "\n" + value;
            }
          }
        }
      }
      else if (!IsMulti)
      {
        string[] arrVal = ParamVal.Split('?');

        int len = arrVal.Count();
        if (len != 0)
        {
          for (int i = 0; i < len; i++)
          {
            if (string.IsNullOrEmpty(arrVal[i])) continue;

            string str_inf = CollectorParameter(cData, elemPick, false);
            string ret = GetNewValue(cData, elemPick, arrVal[i], str_inf, out strForABCStorage);
            if (ret != null) NewFormat += "\n" + ret;
            else
            {
              return null;
            }
          }
        }
      }
      return NewFormat;
    }

    /// <summary>
    /// Converts the supplied text and persists the results. Each converted entry's storage text is
    /// stored at once, and the trimmed joined text is then written to the element together with the
    /// last storage text. On a failed entry the user is asked whether to continue: Yes returns null
    /// and No returns "-1", so callers can tell the two answers apart.
    /// </summary>
    public static string SetABCNewFormat(ExternalCommandData cData, Element elemPick, string vall)
    {
      Guid GUIDforTable = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");

      UIDocument uidoc = cData.Application.ActiveUIDocument;
      Document doc = uidoc.Document;
      bool IsMulti = SetABCMain.IsMultiLayers(doc, elemPick, out IList<CompoundStructureLayer> IList);
      string NewFormat = string.Empty;
      string strForABCStorage = string.Empty;
      InstanceBinding instanceBinding = null;
      SetABCMain setABC = new SetABCMain();

      // As in the other overload, the shared parameter is created only if the element lacks it.
      if (elemPick.get_Parameter(GUIDforTable) == null)
      {
        Definition definition = setABC.InsertPropertyABC(elemPick, cData, out instanceBinding);
        setABC.InsertParametrABCTransaction(definition, instanceBinding, elemPick.Document);
      }

      if (IsMulti)
      {
        ABCForDataStorage abcDataStorage = new ABCForDataStorage();
        using (Transaction transaction = new Transaction(doc, "Cмена формата"))
        {
          transaction.Start();
          abcDataStorage.StoreABC(elemPick, string.Empty);
          transaction.Commit();
        }

        // vall must not be null, since Split is called on it directly.
        string[] arrVal = vall.Split('?');
        int len = arrVal.Count();
        if (len != 0)
        {
          foreach (string val in arrVal)
          {
            string strWidth = string.Empty;
            if (string.IsNullOrEmpty(val)) continue;
            // Layer entries here are detected by "*#", the suffix that the layer GetNewValue
            // overload appends.
            int count = val.IndexOf("*#");
            if (count != -1)
            {
              string widthVal = val.Substring(count + 2);
              string idVal = widthVal.Substring(0, widthVal.IndexOf('#'));
              long id = Convert.ToInt64(idVal);
              ElementId Id = new ElementId(id);

              CompoundStructureLayer cLayer = null;

              foreach (CompoundStructureLayer lay in IList)
              {
                if (lay.LayerId == id)
                {
                  strWidth = lay.Width.ToString();
                  cLayer = lay;
                }
              }
              string str_inf = CollectorParameter(cData, elemPick, cLayer, Id, strWidth);
              var res = GetNewValue(cData, elemPick, val, str_inf, idVal, out strForABCStorage);
              if (res == null)
              {
                // Both answers leave the method, so a null res is never appended.
                DialogResult result = MessageBox.Show("При работе с моделью возникла ошибка запроса в Базу знаний.Продолжить?", "ABC", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes) return null;
                else if (result == DialogResult.No)
                {
                  return "-1";
                }
              }

              NewFormat += $"\nCлой {idVal}=" + res;
            }
            else
            {
              string str_inf = CollectorParameter(cData, elemPick, true);
              var res = GetNewValue(cData, elemPick, val, str_inf, out strForABCStorage);
              if (res == null)
              {
                DialogResult result = MessageBox.Show("При работе с моделью возникла ошибка запроса в Базу знаний.Продолжить?", "ABC", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes) return null;
                else if (result == DialogResult.No)
                {
                  return "-1";
                }
              }
              NewFormat += "\n" + res;
            }
            // Stored at once, so that the next entry's storage text builds on this one.
            setABC.setABCOnlyDataStorage(elemPick, strForABCStorage);
          }
          // The write-back happens once, after all entries have converted. strForABCStorage
          // from the last entry holds the stored text of all of them.
          setABC.setABCTransaction(elemPick, NewFormat.Trim(), strForABCStorage);


        }
      }
      else if (!IsMulti)
      {
        // In the non-layer branch, each result is stored through setABCOnlyDataStorage as soon as
        // it converts, so GetTextABC on the next entry already includes it.
        string[] arrVal = vall.Split('?');
        int len = arrVal.Count();
        if (len != 0)
        {
          for (int i = 0; i < len; i++)
          {
            if (string.IsNullOrEmpty(arrVal[i])) continue;
            string val = arrVal[i];
            string str_inf = CollectorParameter(cData, elemPick, false);
            string ret = GetNewValue(cData, elemPick, val, str_inf, out strForABCStorage);
            if (ret != null)
            {
              NewFormat += "\n" + ret;
              // Stored at once, so that the next entry's storage text builds on this one.
              setABC.setABCOnlyDataStorage(elemPick, strForABCStorage);
            }
            else
            {
              // A failure stops the loop before the final write, but storage text saved for
              // earlier entries remains.
              DialogResult result = MessageBox.Show("При работе с моделью возникла ошибка запроса в Базу знаний.Продолжить?", "ABC", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
              if (result == DialogResult.Yes) return null;
              else if (result == DialogResult.No)
              {
                return "-1";
              }
              // Fallback for any dialog result other than Yes or No.
              return null;
            }
          }
          // NewFormat starts as an empty string, so this check always passes. If every entry was
          // empty, the write still runs, with empty text and empty storage.
          if (NewFormat != null) setABC.setABCTransaction(elemPick, NewFormat.Trim(), strForABCStorage);
        }

      }
      return NewFormat;
    }

    /// <summary>
    /// Converts the supplied text without touching the parameter or the stored text, using the raw
    /// native replies. Results are concatenated with no separator; layer results end in "#id#@",
    /// which marks where each one ends. Failure prompts behave as in SetABCNewFormat.
    /// </summary>
    public static string GetStringNewFormat(ExternalCommandData cData, Element elemPick, string vall)
    {
      UIDocument uidoc = cData.Application.ActiveUIDocument;
      Document doc = uidoc.Document;
      bool IsMulti = SetABCMain.IsMultiLayers(doc, elemPick, out IList<CompoundStructureLayer> IList);
      string NewFormat = string.Empty;
      SetABCMain setABC = new SetABCMain();

      if (IsMulti)
      {

        string[] arrVal = vall.Split('?');
        int len = arrVal.Count();
        if (len != 0)
        {
          foreach (string val in arrVal)
          {
            string strWidth = string.Empty;
            if (string.IsNullOrEmpty(val)) continue;
            // As in SetABCNewFormat, any '#' marks a layer entry, and the text up to the next '#'
            // must be a numeric id.
            int count = val.IndexOf('#');
            if (count != -1)
            {
              string widthVal = val.Substring(count + 1);
              string idVal = widthVal.Substring(0, widthVal.IndexOf('#'));
              long id = Convert.ToInt64(idVal);
              ElementId Id = new ElementId(id);

              CompoundStructureLayer cLayer = null;
              foreach (CompoundStructureLayer lay in IList)
              {
                if (lay.LayerId == id)
                {
                  strWidth = lay.Width.ToString();
                  cLayer = lay;
                }
              }
              string str_inf = CollectorParameter(cData, elemPick, cLayer, Id, strWidth);
              var res = GetNewValueForString(cData, elemPick, val, str_inf, idVal);
              if (res == null)
              {
                DialogResult result = MessageBox.Show("При работе с моделью возникла ошибка запроса в Базу знаний.Продолжить?", "ABC", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes) return null;
                else if (result == DialogResult.No)
                {
                  return "-1";
                }
              }
              // res can only be non-null here, because both dialog answers return.
              NewFormat += res;

            }
            else
            {
              string str_inf = CollectorParameter(cData, elemPick, true);
              var res = GetNewValueForString(cData, elemPick, val, str_inf);
              if (res == null)
              {
                DialogResult result = MessageBox.Show("При работе с моделью возникла ошибка запроса в Базу знаний.Продолжить?", "ABC", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes) return null;
                else if (result == DialogResult.No)
                {
                  return "-1";
                }
              }
              NewFormat += res;
            }
          }
        }
      }
      else if (!IsMulti)
      {
        string[] arrVal = vall.Split('?');
        int len = arrVal.Count();
        if (len != 0)
        {
          for (int i = 0; i < len; i++)
          {
            if (string.IsNullOrEmpty(arrVal[i])) continue;
            string val = arrVal[i];
            string str_inf = CollectorParameter(cData, elemPick, false);
            string ret = GetNewValueForString(cData, elemPick, val, str_inf);
            if (ret != null) NewFormat += ret;
            else
            {
              DialogResult result = MessageBox.Show("При работе с моделью возникла ошибка запроса в Базу знаний.Продолжить?", "ABC", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
              if (result == DialogResult.Yes) return null;
              else if (result == DialogResult.No)
              {
                return "-1";
              }
              return null;
            }
          }

        }

      }
      return NewFormat;
    }

    /// <summary>
    /// Collects the whole-element parameter text through Class1.CollectParametersForABC with the
    /// "высота" key and Action.set, then removes every '*' from it.
    /// </summary>
    public static string CollectorParameter(ExternalCommandData cData, Element elemPick, bool isMulty)
    {
      string parameterValueOld = Class1.CollectParametersForABC(cData, elemPick, isMulty, "высота", Class1.Action.set).Replace("*", "");
      return parameterValueOld;
    }

    /// <summary>
    /// Collects parameter text for one layer, passing the layer and its width, and removes every
    /// '*'. It then clears StorageCollectedParameterWBS in a transaction of its own. If that
    /// clearing fails, the transaction is rolled back and the collected text is still returned.
    /// </summary>
    public static string CollectorParameter(ExternalCommandData cData, Element elemPick, CompoundStructureLayer cLayer, ElementId layerId, string layerWidth)
    {
      // The material id stays at Const.idInvalid when no layer matches layerId.
      ElementId MaterialId = new ElementId(Const.idInvalid);
      var Id = layerId;
      bool isMulty = SetABCMain.IsMultiLayers(elemPick.Document, elemPick, out IList<CompoundStructureLayer> IList);
      foreach (CompoundStructureLayer layer in IList)
      {
        // LayerId is wrapped in an ElementId so it is compared with layerId as an element id.
        if (new ElementId((long)layer.LayerId) == Id)
        {
          MaterialId = layer.MaterialId;
          break;
        }
      }

      string parameterValueOld = Class1.CollectParametersForSOLMEREN_multy(cData, elemPick, cLayer, layerWidth, "высота", Class1.Action.set).Replace("*", "");

      StorageCollectedParameterWBS storageCollectedParameter = new StorageCollectedParameterWBS();
      // Revit does not allow a second transaction to start while one is open, so callers must have
      // committed their own transactions before calling this.
      Transaction transaction = new Transaction(elemPick.Document, "Очистить область хранения параметров");
      transaction.Start();
      try
      {
        storageCollectedParameter.Set(elemPick, string.Empty);
        transaction.Commit();
      }
      catch (Exception)
      {
        transaction.RollBack();
      }
      return parameterValueOld;
    }

    /// <summary>
    /// Whole-element conversion. The input sent is "\n" plus the trimmed "inf\n?entry".
    /// dataStorageNew receives the element's stored ABC text with the raw reply appended, and the
    /// return value is the reply cut down to its display part. Any exception, or a native failure,
    /// gives null.
    /// </summary>
    public static string GetNewValue(ExternalCommandData cData, Element elemPick, string vall, string inf, out string dataStorageNew)
    {
      dataStorageNew = string.Empty;
      try
      {
        string val_nav = string.Empty;

        // CodeBase is a file URI. GetDirectoryName turns it into "file:\C:\dir", and Substring(6)
        // strips the six characters "file:\", leaving "C:\dir"; the trailing backslash is added
        // next.
        string pathFileAppplication = Path.GetDirectoryName(System.Reflection
                .Assembly
                .GetExecutingAssembly()
                .GetName().CodeBase).Substring(6);
        pathFileAppplication += @"\";

        // The "\n?" separator puts back the '?' that Split removed, so the entry reaches the
        // native function in its delimited form.
        string inputparam = inf + "\n?" + vall;
        inputparam = inputparam.Trim();

        try
        {
          // A false result, or a null string read from the pointer, both yield null.
          bool kb = ABC_TRANSLATE_PARAM(pathFileAppplication, "\n" + inputparam, out IntPtr OutputParams);
          if (!kb)
          {
            return null;
          }

          val_nav = Marshal.PtrToStringAuto(OutputParams);
          if (val_nav == null)
            return null;
        }
        catch (Exception)
        {
          return null;
        }

        ABCForDataStorage setABCdata = new ABCForDataStorage();

        string append = val_nav;
        // If the stored text is "A" and the reply is "B", the storage text becomes "A\nB". If the
        // stored text is empty, it is just "B".
        string oldStores = setABCdata.GetTextABC(elemPick);
        if (!string.IsNullOrEmpty(oldStores))
        {
          dataStorageNew = oldStores + "\n" + append;
        }
        else
        {
          dataStorageNew = append;
        }

        // Display parsing works as follows. A reply containing "обоснование" (any case) goes to
        // WBSConnector.GetMaterialTextPosition. A reply containing "?С" keeps the text after its
        // first '*'. Any other reply keeps the text after its last '*'. For example, "x*y" gives
        // "y", and "x*Таблица=T1" gives the entry, a newline and "T1". A reply with no '*' is kept
        // whole.
        if (val_nav.ToLower().Contains("обоснование"))
        {
          val_nav = WBSConnector.GetMaterialTextPosition(val_nav);
        }
        else if (val_nav.Contains("?С"))
        {
          val_nav = val_nav.Substring(val_nav.IndexOf('*') + 1);
        }
        else
        {
          int count = val_nav.LastIndexOf('*');
          if (count != -1)
          {
            string subVall = val_nav.Substring(count + 1);
            if (subVall.Contains("Таблица"))
            {
              int countTable = subVall.IndexOf('=');
              if (countTable != -1) val_nav = vall + "\n" + subVall.Substring(countTable + 1);

            }
            else
            {
              val_nav = subVall;
            }
          }

        }

        // An empty display value clears the stored ABC text and returns null, which callers treat
        // as a failure, although dataStorageNew has already been set.
        if (string.IsNullOrEmpty(val_nav))
        {
          setABCdata.StoreABC(elemPick, string.Empty);
          return null;
        }
        return val_nav;
      }
      catch (Exception)
      {
        return null;
      }
    }

    /// <summary>
    /// Layer conversion. The trimmed input is sent without a leading "\n", and the method returns
    /// the storage text (valStorage) rather than the display value. The display parsing below only
    /// decides between success and null.
    /// </summary>
    public static string GetNewValue(ExternalCommandData cData, Element elemPick, string vall, string inf, string numberLayer, out string valStorage)
    {
      valStorage = string.Empty;
      try
      {
        string val_nav = string.Empty;

        string pathFileAppplication = Path.GetDirectoryName(System.Reflection
                  .Assembly
                  .GetExecutingAssembly()
                  .GetName().CodeBase).Substring(6);
        pathFileAppplication += @"\";
        string inputparam = inf + "\n?" + vall;
        inputparam = inputparam.Trim();

        try
        {
          bool kb = ABC_TRANSLATE_PARAM(pathFileAppplication, inputparam, out IntPtr OutputParams);
          if (!kb)
          {
            return null;
          }
          if(val_nav == null) return null;
          val_nav = Marshal.PtrToStringAuto(OutputParams);
        }
        catch (Exception)
        {
          return null;
        }

        Guid GUIDforTable = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
        ABCForDataStorage abcDataStorage = new ABCForDataStorage();
        string append = val_nav;
        // The storage text is the stored text, a newline and the reply, then trimmed. A "*#id#@"
        // suffix is added, or just "#id#@" if the untrimmed text already ends in '*'. With an
        // empty store, reply "R" and layer 3, the result is "R*#3#@".
        string oldStores = abcDataStorage.GetTextABC(elemPick) + "\n" + append;
        if (oldStores.Last() != '*') valStorage = oldStores.Trim() + "*#" + numberLayer + "#@";
        else valStorage = oldStores.Trim() + "#" + numberLayer + "#@";


        // Same parsing as the whole-element overload, except that for a "Таблица" reply only the
        // text after '=' is kept, without the entry in front.
        if (val_nav.ToLower().Contains("обоснование"))
        {
          val_nav = WBSConnector.GetMaterialTextPosition(val_nav);
        }
        else if (val_nav.Contains("?С"))
        {
          val_nav = val_nav.Substring(val_nav.IndexOf('*') + 1);
        }
        else
        {
          int count = val_nav.LastIndexOf('*');
          if (count != -1)
          {
            string subVall = val_nav.Substring(count + 1);
            if (subVall.Contains("Таблица"))
            {
              int countTable = subVall.IndexOf('=');
              if (countTable != -1) val_nav = subVall.Substring(countTable + 1);
            }
            else
            {
              val_nav = subVall;
            }
          }
        }

        // An empty display value fails the entry and clears valStorage, so nothing is stored for
        // it.
        if (string.IsNullOrEmpty(val_nav))
        {
          valStorage = string.Empty;
          return null;
        }
        return valStorage;
      }
      catch (Exception )
      {
        valStorage = string.Empty;
        return null;
      }
    }

    /// <summary>
    /// Returns the raw native reply for a whole-element entry, with no storage lookup and no
    /// parsing. The input is prefixed with "\n" like GetNewValue.
    /// </summary>
    public static string GetNewValueForString(ExternalCommandData cData, Element elemPick, string vall, string inf)
    {
      try
      {
        string val_nav = string.Empty;

        string pathFileAppplication = Path.GetDirectoryName(System.Reflection
              .Assembly
              .GetExecutingAssembly()
              .GetName().CodeBase).Substring(6);
        pathFileAppplication += @"\";
        string inputparam = inf + "\n?" + vall;
        inputparam = inputparam.Trim();
        try
        {
          bool kb = ABC_TRANSLATE_PARAM(pathFileAppplication, "\n" + inputparam, out IntPtr OutputParams);
          if (!kb)
          {
            return null;
          }

          val_nav = Marshal.PtrToStringAuto(OutputParams);
          if (val_nav == null)
            return null;
        }
        catch (Exception)
        {
          return null;
        }
        return val_nav;
      }
      catch (Exception)
      {
        return null;
      }
    }

    /// <summary>
    /// Returns the trimmed raw reply followed by "#id#@", with no '*' check. For reply "R" and
    /// layer 3 the result is "R#3#@".
    /// </summary>
    public static string GetNewValueForString(ExternalCommandData cData, Element elemPick, string vall, string inf, string numberLayer)
    {
      try
      {
        string val_nav = string.Empty;

        string pathFileAppplication = Path.GetDirectoryName(System.Reflection
            .Assembly
            .GetExecutingAssembly()
            .GetName().CodeBase).Substring(6);
        pathFileAppplication += @"\";

        string inputparam = inf + "\n?" + vall;
        inputparam = inputparam.Trim();

        Guid GUIDforTable = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
        try
        {
          bool kb = ABC_TRANSLATE_PARAM(pathFileAppplication, inputparam, out IntPtr OutputParams);
          if (!kb)
          {
            return null;
          }
          if(val_nav == null) return null;
          val_nav = Marshal.PtrToStringAuto(OutputParams);
        }
        catch (Exception)
        {
          return null;
        }


        return val_nav.Trim() + "#" + numberLayer + "#@";
      }
      catch (Exception)
      {
        return null;
      }
    }

    /// <summary>
    /// Returns the trimmed reply with a layer suffix: "*#id#@", or "#id#@" if the untrimmed reply
    /// already ends in '*'. For reply "R" and layer 7 the result is "R*#7#@". An empty reply makes
    /// Last throw, which is caught and returns null.
    /// </summary>
    public static string GetNewValueForm(ExternalCommandData cData, Element elemPick, string vall, string inf, string numberLayer)
    {
      try
      {
        string val_nav = string.Empty;
        string pathFileAppplication = Path.GetDirectoryName(System.Reflection
            .Assembly
            .GetExecutingAssembly()
            .GetName().CodeBase).Substring(6);
        pathFileAppplication += @"\";

        string inputparam = inf + "\n?" + vall;
        inputparam = inputparam.Trim();

        try
        {
          bool kb = ABC_TRANSLATE_PARAM(pathFileAppplication, inputparam, out IntPtr OutputParams);
          if (!kb)
          {
            return null;
          }
          if(val_nav == null) return null;
          val_nav = Marshal.PtrToStringAuto(OutputParams);
        }
        catch (Exception)
        {
          return null;
        }
        if (val_nav.Last() != '*') val_nav = val_nav.Trim() + "*#" + numberLayer + "#@";
        else val_nav = val_nav.Trim() + "#" + numberLayer + "#@";

        return val_nav;
      }
      catch (Exception)
      {
        return null;
      }
    }

    /// <summary>
    /// Whole-element form. It sends "\n" plus the trimmed input and makes sure the reply ends in
    /// '*'. Only the native call is inside a try, so an exception after it, such as Last on an
    /// empty reply, propagates to the caller.
    /// </summary>
    public static string GetNewValueForm(ExternalCommandData cData, Element elemPick, string vall, string inf)
    {
      string val_nav = string.Empty;
      string pathFileAppplication = Path.GetDirectoryName(System.Reflection
          .Assembly
          .GetExecutingAssembly()
          .GetName().CodeBase).Substring(6);
      pathFileAppplication += @"\";
      string inputparam = inf + "\n?" + vall;
      inputparam = inputparam.Trim();
      try
      {
        bool kb = ABC_TRANSLATE_PARAM(pathFileAppplication, "\n" + inputparam, out IntPtr OutputParams);
        if (!kb)
        {
          return null;
        }
        val_nav = Marshal.PtrToStringAuto(OutputParams);
        if (val_nav == null)
          return null;
      }
      catch (Exception)
      {
        return null;
      }
      // The '*' is checked before trimming. "R" becomes "R*", "R*" stays unchanged, and "R* "
      // becomes "R**".
      if (val_nav.Last() != '*') val_nav = val_nav.Trim() + "*";
      return val_nav;
    }
  }
}
