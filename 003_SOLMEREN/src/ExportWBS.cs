/*
 * Reads a WBS code and a numeric quantity for one Revit element out of a descriptor string and
 * stores them in the public code and volume fields. GetValueParameterWBS is the entry point. It
 * remembers the command data and element in fields, chooses a branch (stacked wall, multi-layer
 * structure, stairs or plain family instance) and hands the descriptor to one of the GetCodeVolume
 * helpers. Except for GetCodeVolumePaint, the helpers take the code from the text before the first
 * apostrophe and a parameter name from after "RVT_" up to the next apostrophe. They then search
 * newline-separated name=value lines for that name. The string result only signals success ("?")
 * or failure (empty, with a message in Err).
 */
using System;
using System.Linq;

namespace SOLMEREN {
    /// <summary>
    /// One instance holds the last result: the helpers write code and volume, and the caller reads
    /// them back after GetValueParameterWBS returns. Neither field is reset between calls, so a
    /// lookup that finds no matching line keeps the previous volume.
    /// </summary>
    internal class ExportWBS {
        public string code;
        public double volume;
        /// <summary>
        /// cData and elem are set by GetValueParameterWBS and read by GetCodeVolumeStackedWall,
        /// GetCodeVolumeStairs, GetCodeVolumePaint and GetCodeVolumeMulti, so those public methods
        /// depend on GetValueParameterWBS having run on this instance first.
        /// </summary>
        private Autodesk.Revit.UI.ExternalCommandData cData;
        private Autodesk.Revit.DB.Element elem;

        public ExportWBS() { }
        public ExportWBS(string code, double volume) {
            this.code = code;
            this.volume = volume;
        }

        /// <summary>
        /// sub_str is the descriptor: code, then 'RVT_name' in apostrophes, optionally followed by
        /// a #…# marker whose content picks the path in the stacked-wall and multi-layer cases. It
        /// returns "?" when the chosen path completes and string.Empty when it throws. guidString
        /// is parsed before any try block, so a malformed value throws FormatException straight to
        /// the caller.
        /// </summary>
        public string GetValueParameterWBS(Autodesk.Revit.UI.ExternalCommandData cData, Autodesk.Revit.DB.Element elm, string sub_str, out string Err, string guidString) {
            this.cData = cData;
            this.elem = elm;
            Autodesk.Revit.UI.UIApplication uiapp = cData.Application;
            Autodesk.Revit.DB.Document doc = uiapp.ActiveUIDocument.Document;
            string err = string.Empty;
            Autodesk.Revit.DB.ElementId materialID = new Autodesk.Revit.DB.ElementId(Const.idInvalid);
            System.Guid guid = System.Guid.Parse(guidString);

            System.Collections.Generic.IList<Autodesk.Revit.DB.CompoundStructureLayer> listOfLayers;
            Autodesk.Revit.DB.BuiltInCategory enumCategory = SetABCMain.GetBuiltInCategory(elm.Category);
            Autodesk.Revit.DB.ElementId material_ID = new Autodesk.Revit.DB.ElementId(Const.idInvalid);
            // Category and layer structure are read outside the try blocks; isMultyLayer only
            // decides between the two non-stacked branches further down.
            bool isMultyLayer = SetABCMain.IsMultiLayers(doc, elm, out listOfLayers);
            string[] strArr;
            // Stacked walls are tested first, so they never reach the multi-layer handling even
            // when IsMultiLayers reports layers for them.
            if (enumCategory == Autodesk.Revit.DB.BuiltInCategory.OST_StackedWalls) {
                try {
                    Autodesk.Revit.DB.Wall wall1 = elm as Autodesk.Revit.DB.Wall;
                    System.Collections.Generic.IList<Autodesk.Revit.DB.ElementId> listWallParts = wall1.GetStackedWallMemberIds();
                    string id = string.Empty;
                    string errors = string.Empty;
                    string result = string.Empty;
                    // This list is only a default: the long-id path below re-collects it from
                    // another element and the member path does not read it.
                    string strInmm = Class1.CollectParametersForABC(cData, elm, false, "ВЫСОТА", Class1.Action.export).Replace("*", "");
                    char strspl = '\n';
                    strArr = strInmm.Split(strspl);

                    // The marker is the text between "*#" and the last '#'; for example
                    // "…'*#123456#" gives id "123456".
                    int indexOfid = sub_str.IndexOf("*#");
                    int lastindexOfid = sub_str.LastIndexOf('#');
                    if (indexOfid != -1 && lastindexOfid != -1) {
                        id = sub_str.Substring(indexOfid + 2, lastindexOfid - indexOfid - 2);
                    }
                    string result_id = SOLMEREN.Class1.Only_Digital(id);
                    // More than three characters means the marker holds a full element id: that
                    // element is fetched and its own parameter lines are searched. Shorter values
                    // address a member of this stacked wall instead.
                    if (result_id.Length > 3) {
                        elm = doc.GetElement(new Autodesk.Revit.DB.ElementId(Int32.Parse(result_id)));
                        strArr = Class1.CollectParametersForABC(cData, elm, false, "ВЫСОТА", Class1.Action.export).Replace("*", "").Split(strspl);

                        GetCodeVolumeOne(sub_str, strArr, out Err);
                    } else {
                        //если несколько компонентов составной стены
                        char charId = result_id.First();
                        // Example: for result_id "2.3", iid is 2 from the first character, so the
                        // second entry of GetStackedWallMemberIds is used (index iid - 1).
                        // result_id2 is "3" after dropping two characters, and "#2.3#" in the
                        // descriptor becomes "#3#", which GetCodeVolumeStackedWall reads as layer
                        // id 3. An iid of 0 makes ElementAt throw, which lands in the generic
                        // catch.
                        int iid = Convert.ToInt32(result_id.First().ToString());

                        Autodesk.Revit.DB.ElementId wallPart_id = listWallParts.ElementAt(iid - 1);
                        string result_id2 = result_id.Remove(0, 2);
                        string modif = sub_str.Replace("#" + result_id + "#", "#" + result_id2 + "#");
                        //несколько деталей стены

                        elm = doc.GetElement(wallPart_id);
                        // GetCodeVolumeStackedWall reads the member from the this.elem field.
                        this.elem = elm;
                        // The literal "1" becomes the stParam argument passed on to
                        // CollectParametersForSOLMEREN_multy.
                        GetCodeVolumeStackedWall(modif, "1", out Err, out materialID);
                    }
                    // result is "?" on this path, as both parts are empty strings; the quantity
                    // goes back through code and volume, not the return value.
                    result = result + "?" + errors;
                    string materialName = string.Empty;
                    if (materialID == new Autodesk.Revit.DB.ElementId(Const.idInvalid)) materialName = "Не назначено"; else materialName = doc.GetElement(materialID).Name;

                    // Err takes err, which nothing in this branch writes, so any text the helper
                    // calls put into Err is replaced by an empty string.
                    Err = err;

                    return result;
                } catch (System.IndexOutOfRangeException er) {
                    Err = "\r\nВыход за границы массива" + SOLMEREN.Class1.Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                    return string.Empty;
                } catch (System.Exception er) {
                    Err = "\r\nОшибка выгрузки" + SOLMEREN.Class1.Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                    return string.Empty;
                }
            } else {
                //если породный элемент не стена
                if (!isMultyLayer) {
                    // multyparam goes to CollectParametersForABC. It is "высота" unless the
                    // descriptor asks for one of the listed quantities; for example, a wall
                    // descriptor containing "опалубки" switches it to "1". Only the window and
                    // door test lowers the case first.
                    string multyparam = "высота";
                    if (enumCategory == Autodesk.Revit.DB.BuiltInCategory.OST_Walls) {
                        if (sub_str.Contains("брутто") || sub_str.Contains("опалубки")) {
                            multyparam = "1";
                        }
                    } else if (enumCategory == Autodesk.Revit.DB.BuiltInCategory.OST_Floors) {
                        if (sub_str.Contains("опалубки")) {
                            multyparam = "1";
                        }
                    } else if (enumCategory == Autodesk.Revit.DB.BuiltInCategory.OST_Windows ||
                        enumCategory == Autodesk.Revit.DB.BuiltInCategory.OST_Doors) {
                        if (sub_str.ToLower().Contains("площадь проема")) {
                            multyparam = "1";
                        }
                    }
                    // Lines are read from the element itself with the false flag; every '*' is
                    // removed before splitting on '\n'.
                    string strInmm = Class1.CollectParametersForABC(cData, elm, false, multyparam, Class1.Action.export).Replace("*", "");
                    char strspl = '\n';
                    strArr = strInmm.Split(strspl);
                    // GetType() compares the exact runtime type, so only instances of Stairs
                    // itself take this path.
                    if (elm.GetType() == typeof(Autodesk.Revit.DB.Architecture.Stairs)) {
                        //элемент составной лестницы
                        try {
                            string id = string.Empty;
                            string errors = string.Empty;
                            string result = string.Empty;
                            string formula = string.Empty;
                            // With a "*#…#" marker, the part id goes to GetCodeVolumeStairs.
                            // Without one, GetCodeVolumeOne first fills code and volume from the
                            // element's lines, and GetCodeVolumeStairs still runs afterwards with
                            // an empty id and overwrites them if it finds a match.
                            int indexOfid = sub_str.IndexOf("*#");
                            int lastindexOfid = sub_str.LastIndexOf('#');
                            if (indexOfid != -1 && lastindexOfid != -1) {
                                id = sub_str.Substring(indexOfid + 2, lastindexOfid - indexOfid - 2);
                            } else {
                                GetCodeVolumeOne(sub_str, strArr, out Err);
                                result = result + "?" + errors;
                            }
                            GetCodeVolumeStairs(sub_str, out Err, id);
                            if (!string.IsNullOrEmpty(formula)) result = result + "?" + errors + "$" + formula;
                            else result = result + "?" + errors;
                            Err = err;

                            return result;
                        } catch (System.IndexOutOfRangeException er) {
                            Err = "\r\nВыход за границы массива" + SOLMEREN.Class1.Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                            return string.Empty;
                        } catch (System.Exception er) {
                            Err = "\r\nОшибка выгрузки" + SOLMEREN.Class1.Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                            return string.Empty;
                        }
                    } else {
                        //обычный элемент из семейства
                        try {
                            // For a plain family instance there is a single lookup in the
                            // element's own lines, and "?" is returned whenever that lookup does
                            // not throw.
                            GetCodeVolumeOne(sub_str, strArr, out Err);

                            return "?";
                        } catch (System.IndexOutOfRangeException er) {
                            Err = "\r\nВыход за границы массива" + SOLMEREN.Class1.Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                            return string.Empty;
                        } catch (System.Exception er) {
                            Err = "\r\nОшибка выгрузки " + SOLMEREN.Class1.Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                            return string.Empty;
                        }
                    }
                } else {
                    //элемент многослойный
                    //если нужно брать обьем всех слоев
                    try {
                        string id = string.Empty;
                        string errors = string.Empty;
                        string result = string.Empty;
                        // Here the marker sits between the first and the last '#' with no leading
                        // '*'. A lone '#' gives a length of -1, so Substring throws into the
                        // generic catch; no '#' leaves id empty.
                        int indexOfid = sub_str.IndexOf("#");
                        int lastindexOfid = sub_str.LastIndexOf('#');
                        if (indexOfid != -1 && lastindexOfid != -1) {
                            id = sub_str.Substring(indexOfid + 1, lastindexOfid - indexOfid - 1);
                        }
                        // The marker's form picks the source. A '.' means whole-element lines and
                        // a '!' means a stairs part. Empty or longer than two characters means the
                        // lines collected with the true flag. One or two characters mean a layer
                        // id, so "#4#" reads layer 4 through GetCodeVolumeMulti.
                        if (id.Contains('.')) {
                            //слой стены/перекрытия этого проекта
                            string strInmm = Class1.CollectParametersForABC(cData, elm, false, "высота", Class1.Action.export).Replace("*", "");
                            char strspl = '\n';
                            strArr = strInmm.Split(strspl);
                            GetCodeVolumeOne(sub_str, strArr, out Err);
                        } else if (id.Contains('!')) {
                            GetCodeVolumeStairs(sub_str, out err, id);
                        } else if (id == string.Empty || id.Length > 2) {
                            // The true flag, passed as the third argument of
                            // CollectParametersForABC, is the only difference from the '.' case.
                            string strInmm = Class1.CollectParametersForABC(cData, elm, true, "высота", Class1.Action.export).Replace("*", "");
                            char strspl = '\n';
                            strArr = strInmm.Split(strspl);
                            GetCodeVolumeOne(sub_str, strArr, out Err);
                        } else {
                            GetCodeVolumeMulti(sub_str, out err, out material_ID);
                            string materialName = string.Empty;
                            if (material_ID == new Autodesk.Revit.DB.ElementId(Const.idInvalid)) materialName = "Не назначено"; else materialName = doc.GetElement(material_ID).Name;
                        }
                        // Every found source gives the separator, not only the whole element.
                        result = result + "?" + errors;
                        // Err receives err, so only the stairs and per-layer branches pass their
                        // messages back; the Err that GetCodeVolumeOne sets is overwritten here.
                        Err = err;
                        return result;

                    } catch (System.IndexOutOfRangeException er) {
                        Err = "\r\nВыход за границы массива" + SOLMEREN.Class1.Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                        return string.Empty;
                    } catch (System.Exception er) {
                        Err = "\r\nОшибка выгрузки" + SOLMEREN.Class1.Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                        return string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Example: "A1'RVT_Volume'" together with a line "Volume=12.5" sets code to "A1" and
        /// volume to Class1.Only_Digital of "12.5" converted to double. Names must match exactly
        /// and the first matching line wins.
        /// </summary>
        private void GetCodeVolumeOne(string sub_str, string[] I, out string Err) {
            Err = string.Empty;
            int indexOfcode = sub_str.IndexOf("'");
            // Adding 4 skips the "RVT_" prefix; when the prefix is absent the value is 3, and the
            // name is then cut from the fourth character.
            int indexOfIDWBS = sub_str.IndexOf("RVT_")+4;
            int lastindexOfId = sub_str.IndexOf("'", indexOfcode+1);
            if(indexOfcode == -1 || indexOfIDWBS==-1 || lastindexOfId==-1) {
                code = "-1";
                volume = -1;
            }
            // Without an apostrophe this Substring gets length -1 and throws
            // ArgumentOutOfRangeException, which the caller's generic catch reports.
            code = sub_str.Substring(0, indexOfcode);
            string id = sub_str.Substring(indexOfIDWBS, lastindexOfId-indexOfIDWBS);
            string errors = string.Empty;
            string account, numberStr;
            int count = I.Count();
            for (int i = 0; i < count; i++) {
                string param = I[i];
                if (string.IsNullOrEmpty(I[i]) || string.IsNullOrWhiteSpace(I[i])) continue;
                int index_check_Value_Equal = param.IndexOf("=");
                if (index_check_Value_Equal == -1) continue;
                // The split happens at the first '=' only, so "H=1=2" gives account "H" and
                // numberStr "1=2".
                numberStr = param.Remove(0, index_check_Value_Equal + 1);
                account = param.Remove(index_check_Value_Equal);
                if (id == account) {
                    volume = Convert.ToDouble(SOLMEREN.Class1.Only_Digital(numberStr));

                    break;
                }
            }
        }

        //если составная стена - объеммы по слоям материалов
        public void GetCodeVolumeStackedWall(string sub_str, string stParam, out string Err, out Autodesk.Revit.DB.ElementId materialID) {
            // Works on this.elem, the stacked-wall member the caller stored. listOfLayers.First()
            // throws when the list is empty, and the caller's generic catch reports it.
            Autodesk.Revit.DB.Document doc = elem.Document;
            System.Collections.Generic.IList<Autodesk.Revit.DB.CompoundStructureLayer> listOfLayers;
            bool isMultyLayer = SetABCMain.IsMultiLayers(doc, elem, out listOfLayers);
            string Mvolume = string.Empty;
            string errors = string.Empty;
            string id = string.Empty;
            int IDInt = 0;
            string result = string.Empty;
            string comment = string.Empty;
            materialID = new Autodesk.Revit.DB.ElementId(Const.idInvalid);
            string saveModifString = sub_str;
            Autodesk.Revit.DB.CompoundStructureLayer el = listOfLayers.First();
            // The layer id is the text between the first two '#' characters. A non-numeric id
            // makes Convert.ToInt32 throw, and an id matching no LayerId makes First() throw.
            // Mvolume is the layer width times 304.8, which gives millimetres from Revit's
            // internal feet. Without a '#', Mvolume stays empty and materialID stays invalid.
            int indexOfid = sub_str.IndexOf("#");
            if (indexOfid != -1) {
                id = sub_str.Substring(indexOfid + 1);
                var index2 = id.IndexOf("#");
                id = id.Remove(index2);
                IDInt = Convert.ToInt32(id);
                el = listOfLayers.Where(x => x.LayerId.Equals(IDInt)).First();
                materialID = el.MaterialId;
                Mvolume = (el.Width * 304.8).ToString();
            }

            //работа с основной формулой 
            string id_2 = string.Empty;
            int indexOfcode2 = sub_str.IndexOf("'");
            int indexOfIDWBS = sub_str.IndexOf("RVT_") + 4;
            int lastindexOfId2 = sub_str.IndexOf("'", indexOfcode2 + 1);
            code = sub_str.Substring(0, indexOfcode2);
            string id2 = sub_str.Substring(indexOfIDWBS, lastindexOfId2 - indexOfIDWBS);
            // The matched layer, or the first one when the code names none.
            string strInmm = Class1.CollectParametersForSOLMEREN_multy(cData, elem, el, 
                Mvolume, stParam, Class1.Action.export).Replace("*", "");
            char strspl = '\n';
            string[] strArr = strInmm.Split(strspl);
            string[] I = strArr;
            string account, numberStr;
            int count = I.Count<string>();
            // This is the same first-match search as in GetCodeVolumeOne, over the lines built for
            // the chosen layer.
            for (int i = 0; i < count; i++) {
                string param = I[i];
                if (string.IsNullOrEmpty(I[i]) || string.IsNullOrWhiteSpace(I[i])) continue;
                int index_check_Value_Equal = param.IndexOf("=");
                if (index_check_Value_Equal == -1) continue;
                numberStr = param.Remove(0, index_check_Value_Equal + 1);
                account = param.Remove(index_check_Value_Equal);
                if (id2 == account) {
                    volume = Convert.ToDouble(SOLMEREN.Class1.Only_Digital(numberStr));

                    break;
                }
            }
            // comment is never filled, so Err always comes back empty from this method.
            Err = comment;
        }

        //Выгрузка составной лестницы
        public void GetCodeVolumeStairs(string sub_str, out string Err, string idPartStairs) {
            string elements;
            // ParametersFromRevit.GetParametersStairs builds the name=value lines for the part
            // named by idPartStairs, and its return value is what gets split and searched below.
            // The Err it produced is discarded by the reset that follows.
            string listErrors = ParametersFromRevit.GetParametersStairs(cData, elem, idPartStairs, out Err, out elements);
            Err = string.Empty;

            string saveModifString = sub_str;
            string account, numberStr;
            string errors = string.Empty;
            string formula = string.Empty;
            char strspl = '\n';
            string[] strArr = listErrors.Split(strspl);
            string[] I = strArr;

            int indexOfcode = sub_str.IndexOf("'");
            int indexOfIDWBS = sub_str.IndexOf("RVT_") + 4;
            int lastindexOfId = sub_str.IndexOf("'", indexOfcode + 1);
            if (indexOfcode == -1 || indexOfIDWBS == -1 || lastindexOfId == -1) {
                code = "-1";
                volume = -1;
            }
            code = sub_str.Substring(0, indexOfcode);
            // The apostrophe and "RVT_" parsing is the same as in GetCodeVolumeOne, and so is the
            // exception when the first apostrophe is missing.
            string id = sub_str.Substring(indexOfIDWBS, lastindexOfId - indexOfIDWBS);

            int count = I.Count();
            for (int i = 0; i < count; i++) {
                string param = I[i];
                if (string.IsNullOrEmpty(I[i]) || string.IsNullOrWhiteSpace(I[i])) continue;
                int index_check_Value_Equal = param.IndexOf("=");
                if (index_check_Value_Equal == -1) continue;
                numberStr = param.Remove(0, index_check_Value_Equal + 1);
                account = param.Remove(index_check_Value_Equal);
                if (id == account) {
                    volume = Convert.ToDouble(Class1.Only_Digital(numberStr));

                    break;
                }
            }
        }

        /// <summary>
        /// code comes from before the first apostrophe, and the paint element id is the text after
        /// '!' in id; for example "!456" gives ElementId 456. "брутто" is tested before "площадь",
        /// so a descriptor containing both uses Paint.GetAreaPaintBrutto. Any exception, such as a
        /// non-numeric id, leaves a message with the element id in Err.
        /// </summary>
        public void GetCodeVolumePaint(string sub_str, string id, out string Err) {
            try {
                Err = string.Empty;
                int indexOfid = id.IndexOf('!');
                int indexOfcode = sub_str.IndexOf("'");
                string volume2 = string.Empty;
                if (indexOfcode != -1) code = sub_str.Substring(0, indexOfcode);
                else {
                    volume = -1;
                    code = "-1";
                }
                if (indexOfid != -1) {
                    string id2 = id.Substring(indexOfid + 1);
                    Autodesk.Revit.DB.ElementId idPaint = new Autodesk.Revit.DB.ElementId(Convert.ToInt32(id2));
                    if (sub_str.Contains("брутто")) volume2 = Paint.GetAreaPaintBrutto(elem, idPaint).ToString();
                    else if (sub_str.Contains("площадь")) volume2 = Paint.GetAreaPaint(elem, idPaint).ToString();
                    else {
                        volume = -1;
                        code = "-1";
                    }
                    volume = Convert.ToDouble(SOLMEREN.Class1.Only_Digital(volume2));
                }
            } catch(System.Exception) {
                Err = elem.Id + " Не получены необходимые параметры краски";
            }
        }

        //элемент многослоен,нужно считать слой, если нет составной стены
        public void GetCodeVolumeMulti(string sub_str, out string Err, out Autodesk.Revit.DB.ElementId materialID) {
            string account, numberStr;
            // Unlike the main method, this choice of multyparam tests the string returned by
            // Class1.GetStringParameterWBS(elem), not the descriptor; the same categories and
            // substrings switch it from "высота" to "1".
            string workset = SOLMEREN.Class1.GetStringParameterWBS(elem);
            Autodesk.Revit.DB.Document doc = elem.Document;
            System.Collections.Generic.IList<Autodesk.Revit.DB.CompoundStructureLayer> listOfLayers;
            bool isMultyLayer = SetABCMain.IsMultiLayers(doc, elem, out listOfLayers);
            string Mvolume = string.Empty;
            string id = string.Empty;
            string multyparam = "высота";
            Autodesk.Revit.DB.BuiltInCategory enumCategory = SetABCMain.GetBuiltInCategory(elem.Category);
            if (enumCategory == Autodesk.Revit.DB.BuiltInCategory.OST_Walls) {
                if (workset.Contains("брутто") || workset.Contains("опалубки")) {
                    multyparam = "1";
                }
            } else if (enumCategory == Autodesk.Revit.DB.BuiltInCategory.OST_Floors) {
                if (workset.Contains("опалубки")) {
                    multyparam = "1";
                }
            } else if (enumCategory == Autodesk.Revit.DB.BuiltInCategory.OST_Windows || enumCategory == Autodesk.Revit.DB.BuiltInCategory.OST_Doors) {
                if (workset.ToLower().Contains("площадь проема")) {
                    multyparam = "1";
                }
            }
            //work with main formula
            int indexOfcode = sub_str.IndexOf("'");
            int indexOfIDWBS = sub_str.IndexOf("RVT_") + 4;
            int lastindexOfId = sub_str.IndexOf("'", indexOfcode + 1);
            if (indexOfcode == -1 || indexOfIDWBS == -1 || lastindexOfId == -1) {
                code = "-1";
                volume = -1;
            }
            code = sub_str.Substring(0, indexOfcode);
            string id2 = sub_str.Substring(indexOfIDWBS, lastindexOfId - indexOfIDWBS);
            int IDInt = 0;
            string comment = string.Empty;
            string result = string.Empty;
            Autodesk.Revit.DB.CompoundStructureLayer i = null;
            materialID = new Autodesk.Revit.DB.ElementId(Const.idInvalid);
            string modifstr = sub_str, saveModifString = sub_str;
            // From GetValueParameterWBS this always finds a '#', so i is the matched layer. Called
            // without a '#', i stays null and null is passed on as the layer.
            int indexOfid = sub_str.IndexOf("#");
            if (indexOfid != -1) {
                id = sub_str.Substring(indexOfid + 1);
                var index2 = id.IndexOf("#");
                id = id.Remove(index2);
                IDInt = Convert.ToInt32(id);
                i = listOfLayers.Where(x => x.LayerId.Equals(IDInt)).First();
                materialID = i.MaterialId;
                Mvolume = (i.Width * 304.8).ToString();
            }

            string tmpparam = string.Empty;
            string tmpparam2 = string.Empty;
            // The layer, its width in millimetres and multyparam all go to
            // CollectParametersForSOLMEREN_multy; the lines it returns are searched for id2 the
            // same way as in GetCodeVolumeOne.
            string strInmm = Class1.CollectParametersForSOLMEREN_multy(cData, elem, i, Mvolume, multyparam, Class1.Action.export).Replace("*", "");
            char strspl = '\n';
            string[] strArr = strInmm.Split(strspl);
            string[] I = strArr;
            int count = I.Count();
            for (int i_ = 0; i_ < count; i_++) {
                string param = I[i_];
                if (string.IsNullOrEmpty(I[i_]) || string.IsNullOrWhiteSpace(I[i_])) continue;
                int index_check_Value_Equal = param.IndexOf("=");
                if (index_check_Value_Equal == -1) continue;
                numberStr = param.Remove(0, index_check_Value_Equal + 1);
                account = param.Remove(index_check_Value_Equal);
                if (id2 == account) {
                    volume = Convert.ToDouble(SOLMEREN.Class1.Only_Digital(numberStr));

                    break;
                }

            }
            Err = comment;


        }
    }
}
