/*
 * Groups reinforcement bars. A Reinforcement starts from one bar, adds further bars, sums their
 * length and mass and keeps each bar's IFC GUID. ObjectAbcWithReinforcement collects such layers
 * for one host.
 */
using System.Collections.Generic;

namespace DormeVio
{
    /// <summary>
    /// Слой армирования: стержни одного элемента с одинаковым nameSpec и их суммы.
    /// </summary>
    public class Reinforcement
    {
        public string name;
        public string rebarStyle;
        public string ifcGuidParent;
        public string ifcGuidParentAPI;
        public string materialReinforcement;
        public string attributes;
        public string nameSpec;
        public int diameter;
        public double totalLength;
        public double totalMass;
        public List<string> listIfcGuidReinforcement = new List<string>();

        /// <summary>
        /// Name, style and diameter come from the first bar only. ifcGuidParent, nameSpec, material
        /// and attributes are left for the caller to fill.
        /// </summary>
        public Reinforcement(AbcObject bar)
        {
            name = bar.name;
            rebarStyle = bar.RebarStyle;
            diameter = bar.diameterRebar;
            totalLength = bar.lengthRebar;
            totalMass = bar.massRebar;
            listIfcGuidReinforcement.Add(bar.elemIfcGuidS);
        }

        public void AddToListReinforcement(AbcObject bar)
        {
            listIfcGuidReinforcement.Add(bar.elemIfcGuidS);
            // Two bars of length 2.5 and 3.0 give totalLength 5.5; the diameter is not checked
            // against the first bar.
            totalLength += bar.lengthRebar;
            totalMass += bar.massRebar;
        }
    }

    /// <summary>
    /// Элемент-основа со слоями армирования, ключ - IFC GUID основы.
    /// </summary>
    public class ObjectAbcWithReinforcement
    {
        public string ifcGuidParent;
        public List<Reinforcement> listReinforcements = new List<Reinforcement>();

        public ObjectAbcWithReinforcement(Reinforcement first)
        {
            // ifcGuidParent is copied once here, so it must be set on the first layer before
            // wrapping; later layers are not compared with it.
            ifcGuidParent = first.ifcGuidParent;
            listReinforcements.Add(first);
        }

        public void AddReinforcement(Reinforcement r)
        {
            listReinforcements.Add(r);
        }
    }
}
