/*
 * Reads an embedded resource from this assembly under the AbcPluginPilot.Resources prefix and
 * returns its bytes. Any failure returns null, including a missing resource, where the null stream
 * makes CopyTo throw and the catch block handles it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DormeVio
{
    public static class Icons
    {

        public static byte[] GetIcon(string resourceName)
        {       
                try
                {
                    string adr = ($"AbcPluginPilot.Resources.{resourceName}");
                    using (Stream stream = typeof(Icons).Assembly.GetManifestResourceStream(adr))
                    {
                        byte[] data = ReadBytes(stream);
                        return data;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            
        }
        /// <summary>
        /// Copies the whole stream into memory and returns it as an array. The caller's using block
        /// disposes the input stream.
        /// </summary>
        private static byte[] ReadBytes(Stream input)
        {
            using (var ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
