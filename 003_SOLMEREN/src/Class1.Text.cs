/*
 * Static text helpers with no shared state: a unit lookup for parameter names, a
 * digits-and-separators check, a UTF-8 file writer, and an evaluator for coefficient rules. The
 * evaluator walks a rule string one character at a time. For each condition it gets the parameter
 * name through SubSimbol, looks that name up in "name=value" lines, and tests the condition with
 * ParserCoeff. It returns the text after '~' of the first rule whose combined conditions hold.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SOLMEREN
{
    // The plain-text rules of Class1, with no host API: 002_DormeVio compiles this file too.
    public partial class Class1
    {
        /// <summary>
        /// Maps a parameter name to its unit text, or to an empty string when the name is unknown;
        /// a null name throws from Contains.
        /// </summary>
        public static string GetUnit(string parameter)
        {
            // Each root leaves out its first letter, so both capitalised and lower-case spellings
            // match. The checks are not exclusive, so a name matching several roots ends as the
            // canonical word of the last root it matches: "Толщина стенки" becomes "Толщина" and
            // then gives "мм".
            if (parameter.Contains("лина"))
            {
                parameter = "Длина";
            }
            if (parameter.Contains("ирина"))
            {
                parameter = "Ширина";
            }
            if (parameter.Contains("олщина"))
            {
                parameter = "Толщина";
            }
            if (parameter.Contains("ысота"))
            {
                parameter = "Высота";
            }
            if (parameter.Contains("олщина"))
            {
                parameter = "Толщина";
            }
            if (parameter.Contains("лощад"))
            {
                parameter = "Площадь";
            }
            if (parameter.Contains("бъ"))
            {
                parameter = "Объем";
            }
            if (parameter.Contains("асса"))
            {
                parameter = "Масса";
            }

            if (parameter.Contains("оличество"))
            {
                parameter = "Количество";
            }
            if (parameter.Contains("лубина"))
            {
                parameter = "Глубина";
            }
            if (parameter.Contains("ощность"))
            {
                parameter = "Мощность";
            }
            if (parameter.Contains("авление"))
            {
                parameter = "Давление";
            }
            // Only names that match no root reach the switch unchanged, such as "Диаметр", "Ток"
            // or "Напряжение"; any name not listed leaves unit empty.
            string unit = string.Empty;
            switch (parameter)
            {
                case "Диаметр":
                case "Внутренний диаметр":
                case "Внешний диаметр":
                case "Периметр":
                case "Длина":
                case "Длина наличника":
                case "Длина плинтуса":
                case "Ширина":
                case "Высота":
                case "Высота от опорной площадки":
                case "Высота проема":
                case "Толщина стенки":
                case "Глубина":
                case "Толщина":
                case "Толщина изоляции":
                    unit = "мм";
                    break;
                case "Площадь":
                case "Площадь брутто":
                case "Площадь проема":
                case "Площадь полотна":
                case "Площадь нетто":
                case "Площадь остекления":
                case "Площадь конструкций опалубки":
                case "Площадь стен брутто":
                case "Площадь стен":
                case "Площадь поверхности":
                    unit = "м2";
                    break;
                case "Масса":
                case "Масса арматуры":
                case "Масса 1 м":
                    unit = "кг";
                    break;
                case "Давление":
                    unit = "Па"; break;
                case "Мощность":
                    unit = "Вт"; break;
                case "Количество":
                case "Количество отверстий":
                    unit = "шт"; break;

                case "Объем":
                case "Объем изоляции":
                case "Объем арматуры":
                case "Предполагаемый объем арматуры":
                    unit = "м3";
                    break;
                case "ADSK_Масса на единицу длины":
                case "Масса на единицу длины":
                    unit = "кг/м"; break;
                case "Ток":
                    unit = "А";
                    break;
                case "Напряжение":
                    unit = "В";
                    break;
            }
            return unit;
        }
        /// <summary>
        /// Проверка строки на наличие только цифр
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool Has_Only_Digital(string str)
        {
            // An empty string passes, because the loop does not run and both counts are zero;
            // char.IsNumber also accepts Unicode numeric characters beyond 0-9.
            foreach (char c in str)
            {
                // проверка на наличие только цифр и разделителей
                if (char.IsNumber(c) || c.ToString() == "." || c.ToString() == "," || c.ToString() == "(" || c.ToString() == ")" || c.ToString() == "-")
                {
                    continue;
                }
                else
                {
                    return false;
                }
            }
            // At most one point and at most one comma are allowed, counted separately: "1.5,2"
            // passes and "1.2.3" fails. The positions of '-' and the brackets are not checked, so
            // "(-3)" passes.
            var countpointer = str.Count(c => (c.ToString() == "."));
            var countzapyataia = str.Count(c => (c.ToString() == ","));
            if ((countpointer > 1) || (countzapyataia > 1))
                return false;
            return true;
        }
        /// <summary>
        /// Writes text plus a line break, creating the file or truncating an existing one; a null,
        /// empty or whitespace path writes nothing, and errors opening the file propagate to the
        /// caller.
        /// </summary>
        public static void SaveTextToFilePath(string path, string text)
        {
            string Path = path;

            if (string.IsNullOrEmpty(Path) | string.IsNullOrWhiteSpace(Path)) return;

            using (FileStream fstream = new FileStream(Path, FileMode.Create))
            {

                // Encoding.UTF8 writes a byte order mark first; closing the writer flushes its
                // buffer into the stream.
                StreamWriter sw = new StreamWriter(fstream, Encoding.UTF8);
                sw.WriteLine(text);
                sw.Close();
                fstream.Close();
                fstream.Dispose();
            }
        }
        /// <summary>
        /// Обработка параметра FCoefficient для перемножениия, если двойное значение
        /// </summary>
        public static void ReplaceCoeffInEstimatePropertyDouble(string[] I, string coeff, out string valueCoeff)
        {
            // Rules are separated by ':'. A rule is conditions joined by '|' (or) or '&' (and),
            // then '~' and the result text. With I = {"Толщина=120"} and coeff
            // "Толщина>=100~1.2:Толщина<100~1.5", the first condition gives the name "Толщина" and
            // the value "120", and ParserCoeff returns true, so valueCoeff becomes "1.2". If no
            // rule holds, valueCoeff stays empty.
            string temp = "";
            string readTer = "";
            valueCoeff = "";
            bool result = false;
            // Holds the separator read before the current condition; "t" marks a rule's first
            // condition, whose result replaces result instead of being combined with it.
            string type_znack = "t";
            int i = 0;
            while (true)
            {
                // A rule ending in a separator, or a one-character coefficient after a failed
                // condition, moves i past the end.
                if (i >= coeff.Length) break;
                string value = "";
                char c = coeff[i];
                readTer += c;
                if (c == '|' || c == '&' || c == '~')
                {
                    if (temp != string.Empty)//prov stroki
                    {
                        
                        var ind = temp.IndexOf('\n');
                        if (ind > 0) temp = temp.Replace("\n", "");
                        string temp_param = SubSimbol(temp); //убираем математические символы
                        // Every non-blank line containing "name=" is read, and the text after its
                        // first '=' is taken, so a later match overwrites an earlier one. The test
                        // is a substring test, so "ADSK_Толщина=5" also matches "Толщина". With no
                        // match, value stays empty and ParserCoeff throws FormatException on a
                        // numeric comparison.
                        for (int j = 0; j < I.Count(); j++)
                        {
                            string s = I[j];
                            if (String.IsNullOrEmpty(s)||(String.IsNullOrWhiteSpace(s)))
                            {
                                continue;
                            }
                            if (s.Contains(temp_param + "="))
                            {
                                int index = s.IndexOf("=");
                                int length = s.Length - index - 1;
                                value = s.Substring(index + 1, length);
                            }
                        }
                        //проверка условия
                        if (type_znack == "t")
                        {
                            result = ParserCoeff(temp, value);
                        }
                        else if (type_znack == "|")
                        {
                            // Conditions combine left to right with no precedence, and || and &&
                            // short-circuit, so once the result is decided the remaining condition
                            // is not parsed.
                            result = result || ParserCoeff(temp, value);
                        }
                        else if (type_znack == "&")
                        {
                            result = result && ParserCoeff(temp, value);
                        }
                        // The separator just read becomes the operator for the next condition.
                        type_znack = c.ToString();
                        i++;

                        temp = string.Empty;

                    }
                    if (c == '~')
                    {
                        if (result)
                        {
                            // ind is the '~' just read. The result text runs from after it to the
                            // next ':' or to the end, so "~1.2:…" gives "1.2" and a trailing
                            // "~1.5" gives "1.5".
                            int ind = coeff.IndexOf('~', i - 1);
                            int ind_end = coeff.Length;
                            int ind_colon = coeff.IndexOf(':', ind);
                            if (ind_colon > 0) ind_end = ind_colon;
                            valueCoeff = coeff.Substring(ind + 1, ind_end - ind - 1);
                            break;
                        }
                    }
                    i++;
                }
                else if (c == ':')
                {
                    // ':' starts a new rule: pending text, including the result text of a failed
                    // rule, is dropped, and the next condition sets result afresh.
                    temp = string.Empty;
                    type_znack = "t";
                    i++;
                }
                else
                {
                    temp += c;
                    i++;
                    if (i >= coeff.Length) break;                    
                }
            }
        }
        /// <summary>
        /// Returns a condition's parameter name, the trimmed text before its first '=', '&gt;',
        /// '&lt;' or '!': "Толщина&gt;=100" gives "Толщина". With no operator, the match value is
        /// empty, IndexOf returns 0 and the string comes back unchanged; an operator at position 0
        /// also leaves it unchanged.
        /// </summary>
        public static string SubSimbol(String str)
        {
            string pattern = @"[=><!]";
            Regex regex = new Regex(pattern);
            Match match = regex.Match(str);
            if (match == null) return ("-1");
            int i = 0;
            i = str.IndexOf(match.Value);
            if (i > 0) str = str.Trim().Substring(0, i);
            return str;
        }
        /// <summary>
        /// Метод проверки условия coeff из параметра FCoefficient для перемножения 
        /// </summary>
        public static bool ParserCoeff(string conditionString, string checkedValueS)
        {
           
            // Tests one condition of the form name, operator, number against the looked-up value,
            // and returns false when no operator is found.
            int indexOf;
            // Ищем знак сравнения
            //если двойное значение
            if ((indexOf = conditionString.IndexOf(">=")) > -1)
            {
                string substring = conditionString.Substring(indexOf + 2, conditionString.Length - indexOf - 2);
                double checkedValue = Convert.ToDouble(substring);
                double valueFromModelObj = Convert.ToDouble(checkedValueS);
                if (valueFromModelObj > checkedValue || valueFromModelObj == checkedValue)
                    return true;
                else
                    return false;
            }
            if ((indexOf = conditionString.IndexOf("<=")) > -1)
            {
                string substring = conditionString.Substring(indexOf + 2, conditionString.Length - indexOf - 2);
                double checkedValue = Convert.ToDouble(substring);
                double valueFromModelObj = Convert.ToDouble(checkedValueS);
                if (valueFromModelObj < checkedValue || valueFromModelObj == checkedValue)
                    return true;
                else
                    return false;
            }
            if ((indexOf = conditionString.IndexOf("!=")) > -1)
            {
                string substring = conditionString.Substring(indexOf + 2, conditionString.Length - indexOf - 2);
                double checkedValue = Convert.ToDouble(substring);
                double valueFromModelObj = Convert.ToDouble(checkedValueS);
                if (valueFromModelObj != checkedValue)
                    return true;
                else
                    return false;
            }
            // '=' alone compares text exactly, not as numbers: the value "100.0" does not satisfy
            // "Толщина=100".
            if ((indexOf = conditionString.IndexOf("=")) > -1)
            {
                string substring = conditionString.Substring(indexOf + 1, conditionString.Length - indexOf - 1);
                if (checkedValueS == substring)
                    return true;
                else return false;
            }
            if ((indexOf = conditionString.IndexOf(">")) > -1)
            {
                string substring = conditionString.Substring(indexOf + 1, conditionString.Length - indexOf - 1);
                double checkedValue = Convert.ToDouble(substring);
                double valueFromModelObj = Convert.ToDouble(checkedValueS);
                if (valueFromModelObj > checkedValue)
                    return true;
                else return false;
            }
            if ((indexOf = conditionString.IndexOf("<")) > -1)
            {
                string substring = conditionString.Substring(indexOf + 1, conditionString.Length - indexOf - 1);
                double checkedValue = Convert.ToDouble(substring);
                double valueFromModelObj = Convert.ToDouble(checkedValueS);
                if (valueFromModelObj < checkedValue)
                    return true;
                else return false;
            }
            return false;
        }
    }
}
