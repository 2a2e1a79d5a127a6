/*
 * Shared compile-time constants: a long sentinel of -1 for an id that names nothing, and the file
 * names of the PNG images used as icons, grouped loosely by feature. Because these are const,
 * their values are copied into each assembly that uses them when that assembly is compiled, so a
 * changed value takes effect in a caller only after that caller is rebuilt.
 */
namespace SOLMEREN
{
    public static class Const
    {
        /// <summary>
        /// Typed long, so comparing it with a long id needs no cast.
        /// </summary>
        public const long idInvalid = -1; // -1

        /// <summary>
        /// Each value is a bare file name with no folder, so whatever loads the image must supply
        /// the directory; most names repeat the constant's own name plus .png.
        /// </summary>
        public const string Ico_set = "Ico_set.png";
        public const string Ico_copy = "Ico_copy.png";
        public const string Ico_clear = "Ico_clear.png";
        public const string Ico_noSmet = "Ico_noSmet.png";
        public const string Ico_estimateStructure = "Ico_estimateStructure.png";
        public const string Ico_showStructure = "Ico_showStructure.png";
        public const string Ico_setSection = "Ico_setSection.png";
        public const string Ico_deleteElementFromStructure = "Ico_deleteElementFromStructure.png";
        /// <summary>
        /// This constant maps to Ico_clearStructure.png rather than to a file named after the
        /// constant, so renaming that image means editing this value.
        /// </summary>
        public const string Ico_clearEstimateStructure = "Ico_clearStructure.png";
        public const string Ico_visibleAll = "Ico_visibleAll.png";
        public const string Ico_visibleABC = "Ico_visibleABC.png";
        public const string Ico_izolSelect = "Ico_izolSelect.png";
        public const string Ico_izolSet = "Ico_izolSet.png";
        public const string Ico_izolStruct = "Ico_izolStruct.png";
        public const string Ico_invisibleStructure = "Ico_invisibleStructure.png";
        /// <summary>
        /// Likewise maps to Ico_invisibleABC.png rather than to a name matching the constant.
        /// </summary>
        public const string Ico_invisibleProperty = "Ico_invisibleABC.png";
        public const string Ico_invisible = "Ico_invisible.png";
        public const string Ico_export = "Ico_export.png";
        public const string Ico_exportWithProperty = "Ico_exportWithProperty.png";
        public const string Ico_exportWithoutProperty = "Ico_exportWithoutProperty.png";
        public const string Ico_dataExchange = "Ico_dataExchange.png";
        public const string Ico_dataExport = "Ico_dataExport.png";
        public const string Ico_dataImport = "Ico_dataImport.png";
        public const string Ico_structureExport = "Ico_structureExport.png";
        public const string Ico_structureImport = "Ico_structureImport.png";
        public const string Ico_cost = "Ico_cost.png";
        public const string Ico_costImport = "Ico_costImport.png";
        public const string Ico_costClear = "Ico_costClear.png";
        public const string Ico_projectStructure = "Ico_projectStructure.png";
        public const string Ico_seeData = "Ico_seeData.png";

        public const string Ico_idElement = "Ico_idElement.png";
        public const string Ico_idParentElement = "Ico_idParentElement.png";
        public const string Ico_idShape = "Ico_idShape.png";
        public const string Ico_idType = "Ico_idType.png";
        public const string Ico_IFCGuid = "Ico_IFCGuid.png";
        public const string Ico_search = "Ico_search.png";


        public const string Ico_setting = "Ico_setting.png";
        public const string Ico_pathABC = "Ico_pathABC.png";
        public const string Ico_pathUserParams = "Ico_pathUserParams.png";
        public const string Ico_help = "Ico_help.png";
        public const string Ico_link = "Ico_link.png";
        public const string Ico_YouTube = "Ico_YouTube.png";
    }
}
