using Autodesk.Revit.DB;

namespace SOLMEREN
{
    /// <summary>
    /// A wall whose estimate property asks for gross measures, with its areas and volumes before
    /// (gross) and after (net) its openings are cut, in internal units.
    /// </summary>
    public class BruttoWall
    {
        public Element el;
        public string estimate;
        public double areaGross;
        public double areaNet;
        public double volumeGross;
        public double volumeNet;
        public int countOpening;
    }
}
