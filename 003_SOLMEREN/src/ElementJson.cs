using static DormeVio.JSON;

namespace SOLMEREN
{
    /// <summary>
    /// One element as the estimating system receives it: its attributes, material and parts
    /// (rebar, paint, layers), each part shaped the same way.
    /// </summary>
    public class ElementJson
    {
        public Attribut[] Attributes { get; set; }
        public string EstimateProperties { get; set; }
        public string ID { get; set; }
        public MaterialEl Material { get; set; }
        public string Name { get; set; }
        public Parts_[] Parts { get; set; }
        public string Type { get; set; }
    }

    public class Parts_
    {
        public Attribut[] Attributes { get; set; }
        public MaterialEl Material { get; set; }
        public string ID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public Parts_[] Parts { get; set; }
    }
}
