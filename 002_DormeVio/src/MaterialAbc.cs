/*
 * Declares MaterialAbc with a private string and a private string list, a parameterless
 * constructor and an Add method, both with empty bodies.
 */
using Ascon.Pilot.Bim.SDK;
using Ascon.Pilot.Bim.SDK.ModelViewer;
using Ascon.Pilot.SDK;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Forms;

namespace DormeVio
{
    public class MaterialAbc
    {

        string ifcTypeMaterial;
        List<string> listMaterial;
        public MaterialAbc()
        {
        }
        public void Add()
        {
        }
    }
}
