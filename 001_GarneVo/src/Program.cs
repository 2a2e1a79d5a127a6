/*
 * Acts as a console bridge that takes one request, calls one of four functions exported by
 * solmeren_kb_connector.dll, and prints one JSON object to stdout. The preferred request is a
 * single base64 line on redirected stdin holding UTF-8 JSON whose "operation" field picks the
 * native call. The four structure operations and "assign_estimate" each print their answer and
 * return. Anything else, including an empty stdin, a missing or unknown operation or a decoding
 * failure, falls through to the older mode where args[0] is raw JSON. Debug and error text goes to
 * stderr, so every stdout line is a JSON object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.IO;

namespace GarneVo
{
    /// <summary>
    /// Holds the native entry points and Main; there are no fields, so every call depends only on
    /// the request it is given.
    /// </summary>
    class Program
    {
        // Импорт функций из DLL
        [DllImport("solmeren_kb_connector.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int SOLMEREN_GET_BIM_PARAM(
            [MarshalAs(UnmanagedType.LPWStr)] string dir,
            [MarshalAs(UnmanagedType.LPWStr)] string input,
            [MarshalAs(UnmanagedType.LPWStr)] string estimateCurrent,
            int style,
            [MarshalAs(UnmanagedType.LPWStr)] string ids, 
            out IntPtr paramPtr, 
            out IntPtr estimateNewPtr, 
            ref bool changed);

        /// <summary>
        /// Serves both "show_structure" (empty ids) and "assign_structure"; by default the bool
        /// return is marshalled as a 4-byte Win32 BOOL, and the out pointer is read as a
        /// null-terminated UTF-16 string.
        /// </summary>
        [DllImport("solmeren_kb_connector.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern bool SOLMEREN_GET_ESTIMATE_STRUCTURE(
            [MarshalAs(UnmanagedType.LPWStr)] string ids,
            [MarshalAs(UnmanagedType.LPWStr)] string currentStructure,
            out IntPtr outStructure);
        
        /// <summary>
        /// The trailing bool carries the removeFromLayer flag parsed from the request, marshalled
        /// as a 4-byte BOOL like the return value.
        /// </summary>
        [DllImport("solmeren_kb_connector.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern bool DELETE_ITEM_FROM_ES_BY_ID(
            [MarshalAs(UnmanagedType.LPWStr)] string ids,
            [MarshalAs(UnmanagedType.LPWStr)] string currentStructure,
            out IntPtr outStructure,
            bool removeFromLayer);

        /// <summary>
        /// Takes only the current structure, with no ids, and returns the new structure through the
        /// out pointer.
        /// </summary>
        [DllImport("solmeren_kb_connector.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern bool CLEAR_ESTIMATE_STRUCTURE(
            [MarshalAs(UnmanagedType.LPWStr)] string currentStructure,
            out IntPtr outStructure);

        /// <summary>
        /// Tries stdin mode first, then args mode; stdin mode returns early only when it handles a
        /// known operation.
        /// </summary>
        static void Main(string[] args)
        {
            // The outer catch reports failures outside the inner stdin handler as {"Error":
            // message}, for example a native call failing in args mode.
            try
            {
                // Определяем директорию, где лежит наш C# коннектор
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                // The DLL is looked for only next to the executable, not on PATH.
                string dllPath = Path.Combine(baseDir, "solmeren_kb_connector.dll");

                if (!File.Exists(dllPath))
                {
                    // Without the DLL no mode runs; the caller receives only this Error object.
                    Console.WriteLine(JsonSerializer.Serialize(new { Error = $"DLL not found: {dllPath}" }));
                    return;
                }

                // Убеждаемся, что DLL загружается из нужной директории
                string currentPath = Environment.GetEnvironmentVariable("PATH") ?? "";
                // baseDir is appended with a Windows ';' separator, so directories already on PATH
                // are searched first; the change lasts only for this process.
                Environment.SetEnvironmentVariable("PATH", currentPath + ";" + baseDir);

                // Читаем JSON через stdin
                string? inputLine = null;
                // Reading only when input is redirected keeps an interactive run from blocking;
                // just one line is read, so the request must not contain line breaks.
                if (Console.IsInputRedirected)
                {
                    inputLine = Console.ReadLine();
                }

                // Null or empty input skips directly to args mode.
                if (!string.IsNullOrEmpty(inputLine))
                {
                    try
                    {
                        // Декодируем JSON с операцией из base64
                        byte[] jsonBytes = Convert.FromBase64String(inputLine);
                        // The outer payload is decoded as UTF-8 JSON.
                        string jsonString = Encoding.UTF8.GetString(jsonBytes);
                        // With object values, each field arrives as a JsonElement; ToString gives
                        // the text of a string or the raw JSON of other kinds.
                        var jsonData = JsonSerializer.Deserialize<Dictionary<string, object>>(jsonString);
                        
                        // A null document or a missing "operation" key falls through to args mode.
                        if (jsonData != null && jsonData.TryGetValue("operation", out var opValue))
                        {
                            string? operation = opValue?.ToString();
                            // Logged on stderr so the stdout answer stays pure JSON.
                            Console.Error.WriteLine($"DEBUG: operation = {operation}");

                            // Работа со структурой сметы
                            if (operation == "show_structure" || operation == "assign_structure" || operation == "delete_item" || operation == "clear_structure")
                            {
                                // A missing key yields "", so the native function then receives an
                                // empty structure.
                                string currentStructureEncoded = jsonData.GetValueOrDefault("currentStructure", "")?.ToString() ?? "";
                                string currentStructure = "";

                                if (!string.IsNullOrEmpty(currentStructureEncoded))
                                {
                                    var encodedBytes = Convert.FromBase64String(currentStructureEncoded);
                                    currentStructure = Encoding.UTF8.GetString(encodedBytes);
                                }

                                // If the native call reports nothing, the defaults give Success
                                // false and an empty Structure.
                                bool result = false;
                                IntPtr outStructurePtr = IntPtr.Zero;

                                // The enclosing condition limits operation to these four cases, so
                                // one of them always runs.
                                switch (operation)
                                {
                                    case "show_structure":
                                        // Для show передаем пустой id.
                                        result = SOLMEREN_GET_ESTIMATE_STRUCTURE("", currentStructure, out outStructurePtr);
                                        break;
                                    case "assign_structure":
                                        // If "ids" is an array or number, its raw JSON text is
                                        // passed on, e.g. [1,2] arrives as "[1,2]".
                                        string assignIds = jsonData.GetValueOrDefault("ids", "")?.ToString() ?? "";
                                        result = SOLMEREN_GET_ESTIMATE_STRUCTURE(assignIds, currentStructure, out outStructurePtr);
                                        break;
                                    case "delete_item":
                                        string deleteIds = jsonData.GetValueOrDefault("ids", "")?.ToString() ?? "";
                                        bool removeFromLayer = false;
                                        if (jsonData.TryGetValue("removeFromLayer", out var removeFromLayerObj))
                                        {
                                            // With Dictionary<string, object> a JSON value arrives
                                            // as JsonElement: a boolean or a string is taken out of it.
                                            if (removeFromLayerObj is JsonElement removeFlagJson)
                                            {
                                                // A JSON string is kept as text; any other kind
                                                // becomes true only for literal true, so 1 or null
                                                // gives false.
                                                removeFromLayerObj = removeFlagJson.ValueKind == JsonValueKind.String ? removeFlagJson.GetString() : (object)(removeFlagJson.ValueKind == JsonValueKind.True);
                                            }
                                            if (removeFromLayerObj is bool removeFlag)
                                            {
                                                removeFromLayer = removeFlag;
                                            }
                                            else if (removeFromLayerObj is string removeFlagText)
                                            {
                                                // The comparison is case-sensitive: "true" sets the
                                                // flag, "True" or "1" leave it false.
                                                removeFromLayer = removeFlagText == "true";
                                            }
                                        }
                                        result = DELETE_ITEM_FROM_ES_BY_ID(deleteIds, currentStructure, out outStructurePtr, removeFromLayer);
                                        break;
                                    case "clear_structure":
                                        result = CLEAR_ESTIMATE_STRUCTURE(currentStructure, out outStructurePtr);
                                        break;
                                }

                                // A zero pointer gives an empty string, which base64-encodes to
                                // "".
                                string outStructureString = outStructurePtr != IntPtr.Zero ? 
                                    Marshal.PtrToStringUni(outStructurePtr) : "";
                                
                                // Кодируем строку обратно в base64
                                string outStructureEncoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(outStructureString ?? ""));
                                
                                // Result mirrors Success as 0 or -1, and Structure is included
                                // even when the operation failed.
                                var structureResult = new
                                {
                                    Success = result,
                                    Structure = outStructureEncoded,
                                    Result = result ? 0 : -1,
                                    Message = result ? "" : "Операция не выполнена"
                                };

                                string jsonResult = JsonSerializer.Serialize(structureResult);
                                Console.WriteLine(jsonResult);
                                // Returning here keeps args mode from also running.
                                return;
                            }
                            // Работа со сметой
                            else if (operation == "assign_estimate")
                            {
                                // inputJson stays base64-encoded and goes to the native call that
                                // way, whereas args mode passes raw JSON text.
                                string inputJsonEncoded = jsonData.GetValueOrDefault("inputJson", "")?.ToString() ?? "";
                                string estimateCurrentEncoded = jsonData.GetValueOrDefault("estimateCurrent", "")?.ToString() ?? "";
                                string estimateCurrent = "";
                                
                                // Отладка: логируем входы
                                if (!string.IsNullOrEmpty(estimateCurrentEncoded))
                                {
                                    var encodedBytes = Convert.FromBase64String(estimateCurrentEncoded);
                                    // estimateCurrent is decoded as UTF-16, not UTF-8 like
                                    // currentStructure.
                                    estimateCurrent = Encoding.Unicode.GetString(encodedBytes);
                                    Console.Error.WriteLine($"DEBUG: estimateCurrent decoded, length = {estimateCurrent.Length}");
                                    if (estimateCurrent.Length > 0)
                                    {
                                        // Math.Min keeps Substring in range for short strings,
                                        // e.g. a 50-character estimate logs all 50 characters.
                                        Console.Error.WriteLine($"DEBUG: estimateCurrent first 200 chars = {estimateCurrent.Substring(0, Math.Min(200, estimateCurrent.Length))}");
                                    }
                                }
                                else
                                {
                                    Console.Error.WriteLine("DEBUG: estimateCurrentEncoded is empty");
                                }

                                // A missing inputJson is answered here and does not fall back to
                                // args mode.
                                if (string.IsNullOrEmpty(inputJsonEncoded))
                                {
                                    Console.WriteLine("{\"Error\":\"No JSON received\"}");
                                    return;
                                }

                                // style 0 and an empty ids string are fixed; the request cannot
                                // change them.
                                int style = 0;
                                string ids = "";
                                IntPtr paramPtr = IntPtr.Zero;
                                IntPtr estimateNewPtr = IntPtr.Zero;
                                // changed is passed by ref, so the native code receives false and
                                // may overwrite it.
                                bool changed = false;

                                // Вызываем C-функцию
                                int result = SOLMEREN_GET_BIM_PARAM(baseDir, inputJsonEncoded, estimateCurrent, style, ids, 
                                                               out paramPtr, out estimateNewPtr, ref changed);

                                // Преобразуем строки из IntPtr
                                string paramString = paramPtr != IntPtr.Zero ? 
                                    Marshal.PtrToStringUni(paramPtr) : "";
                                string estimateNewString = estimateNewPtr != IntPtr.Zero ? 
                                    Marshal.PtrToStringUni(estimateNewPtr) : "";

                                // Отладка: логируем выходы
                                Console.Error.WriteLine($"DEBUG: result = {result}, changed = {changed}");
                                // Lengths are logged rather than contents.
                                Console.Error.WriteLine($"DEBUG: param length = {paramString?.Length ?? 0}");
                                Console.Error.WriteLine($"DEBUG: estimateNew length = {estimateNewString?.Length ?? 0}");

                                // Кодируем строки обратно в base64
                                string paramEncoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(paramString ?? ""));
                                // Both outputs are re-encoded as base64 of UTF-16 bytes, the same
                                // scheme as the structure answer.
                                string estimateNewEncoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(estimateNewString ?? ""));

                                // Формируем ответ в JSON (закодированные строки)
                                var resultObj = new
                                {
                                    Param = paramEncoded,
                                    EstimateNew = estimateNewEncoded,
                                    Changed = changed,
                                    Result = result
                                };

                                // Result is the native int passed through unchanged, unlike the
                                // 0/-1 of the structure operations.
                                string jsonResult = JsonSerializer.Serialize(resultObj);
                                Console.WriteLine(jsonResult);
                                return;
                            }
                        }
                    }
                    catch (Exception jsonEx)
                    {
                        // Bad base64 or JSON ends up here and only reaches stderr; control then
                        // continues into args mode, so without arguments the caller sees "No input
                        // received".
                        Console.Error.WriteLine($"Error processing stdin: {jsonEx.Message}");
                        Console.Error.WriteLine($"Stack trace: {jsonEx.StackTrace}");
                    }
                }
                
                // Старый режим: входной JSON передается как аргумент
                if (args.Length > 0 && args[0].StartsWith("{"))
                {
                    // Входной параметр - JSON строка
                    string inputJson = args[0];
                    
                    // Опциональные параметры
                    string estimateCurrent = args.Length > 1 ? args[1] : "";
                    // Same fixed style and ids as the stdin mode; args[1], if present, is taken as
                    // the estimate text without decoding.
                    int style = 0;
                    string ids = "";

                    IntPtr paramPtr = IntPtr.Zero;
                    IntPtr estimateNewPtr = IntPtr.Zero;
                    bool changed = false;

                    // Вызываем C-функцию
                    int result = SOLMEREN_GET_BIM_PARAM(baseDir, inputJson, estimateCurrent, style, ids, 
                                                   out paramPtr, out estimateNewPtr, ref changed);

                    // Преобразуем строки из IntPtr
                    string paramString = paramPtr != IntPtr.Zero ? 
                        Marshal.PtrToStringUni(paramPtr) : "";
                    // A null pointer from the native call becomes an empty string before encoding.
                    string estimateNewString = estimateNewPtr != IntPtr.Zero ? 
                        Marshal.PtrToStringUni(estimateNewPtr) : "";

                    // Кодируем строки обратно в base64
                    string paramEncoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(paramString ?? ""));
                    // Encoded with the same UTF-16 base64 scheme as the stdin answers.
                    string estimateNewEncoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(estimateNewString ?? ""));

                    // Формируем ответ в JSON (закодированные строки)
                    var resultObj = new
                    {
                        Param = paramEncoded,
                        EstimateNew = estimateNewEncoded,
                        Changed = changed,
                        Result = result
                    };

                    // The answer has the same shape as the "assign_estimate" response, so callers
                    // can parse both modes alike.
                    string jsonResult = JsonSerializer.Serialize(resultObj);
                    Console.WriteLine(jsonResult);
                }
                else
                {
                    // Reached when stdin gave no handled request and args[0] is missing or does
                    // not begin with "{".
                    Console.WriteLine("{\"Error\":\"No input received\"}");
                }
            }
            catch (Exception ex)
            {
                // Выводим ошибку в JSON формате
                Console.WriteLine(JsonSerializer.Serialize(new { Error = ex.Message }));
            }
        }
    }
}
