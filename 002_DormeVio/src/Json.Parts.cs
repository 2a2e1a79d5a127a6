/*
 * Holds two plain data shapes: an attribute made of name, unit and value strings, and a material
 * made of name and ID.
 */
namespace DormeVio
{
    public partial class JSON
    {
        public class Attribut
        {
            public string Name { get; set; }
            public string Unit { get; set; }
            public string Value { get; set; }
        }
        public class MaterialEl
        {
            public string Name { get; set; }
            public string ID { get; set; }
        }
    }
}
