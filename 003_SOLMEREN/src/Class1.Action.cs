namespace SOLMEREN
{
    public partial class Class1
    {
        /// <summary>
        /// What the parameters are collected for: assigning, duplicating or exporting the estimate
        /// property.
        /// </summary>
        public enum Action { set, copy, export }
    }
}
