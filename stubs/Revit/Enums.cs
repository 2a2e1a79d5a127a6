// Stand-in of the CAD program's API (not the real program): the enumerations the add-in uses.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011, OST_Windows = -2000014, OST_Doors = -2000023, OST_Floors = -2000032,
        OST_Roofs = -2000035, OST_Ceilings = -2000038, OST_Furniture = -2000080, OST_IOSModelGroups = -2000095,
        OST_Columns = -2000100, OST_Stairs = -2000120, OST_StairsRailing = -2000126, OST_GenericModel = -2000151,
        OST_Rooms = -2000160, OST_Assemblies = -2000267, OST_StructuralFoundation = -2001300,
        OST_StructuralFraming = -2001320, OST_StructuralColumns = -2001330, OST_Topography = -2001340,
        OST_MechanicalEquipment = -2001140, OST_StructuralColumnLocationMark = -2001393,
        OST_Parts = -2002000, OST_StackedWalls = -2003500, OST_StackedWalls_Obsolete_IdInWrongRange = -2003500,
        OST_PipeFitting = -2008049, OST_Rebar = -2009000, OST_PathRein = -2009003,
        OST_FabricReinforcement = -2009016, OST_AreaRein = -2009038, OST_MechanicalEquipmentSet = -2009630,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        HOST_AREA_COMPUTED = -1012805, HOST_VOLUME_COMPUTED = -1012806, HOST_PERIMETER_COMPUTED = -1012807,
        CURVE_ELEM_LENGTH = -1004005, ELEM_FAMILY_AND_TYPE_PARAM = -1002052, SYMBOL_NAME_PARAM = -1002002,
        FAMILY_HEIGHT_PARAM = -1001300, FAMILY_WIDTH_PARAM = -1001301, FLOOR_ATTR_DEFAULT_THICKNESS_PARAM = -1001408,
        FLOOR_ATTR_THICKNESS_PARAM = -1001407, ID_PARAM = -1002100, IFC_GUID = -1019000,
        INSTANCE_ELEVATION_PARAM = -1001363, ROOM_NUMBER = -1006901, STRUCTURAL_MATERIAL_PARAM = -1001336,
        WALL_ATTR_WIDTH_PARAM = -1001000, WALL_BASE_CONSTRAINT = -1001107, WALL_HEIGHT_TYPE = -1001108, WALL_USER_HEIGHT_PARAM = -1001109,
        LANDING_PARAM_MATERIAL = -1007201, STAIRS_ACTUAL_RISER_HEIGHT = -1007202, STAIRS_LANDING_HAS_SUPPORTS = -1007203,
        STAIRS_LANDING_MATERIAL = -1007204, STAIRS_LANDING_PARAM_RISER_HEIGHT = -1007205, STAIRS_LANDING_PARAM_STEP_MAT = -1007206,
        STAIRS_LANDING_PARAM_THICKNESS = -1007207, STAIRS_LANDING_RISER_THICKNESS = -1007208, STAIRS_MATERIAL_ID_RISER = -1007209,
        STAIRS_MATERIAL_ID_TREAD = -1007210, STAIRS_RUN_HAS_RISERS = -1007211, STAIRS_RUN_IS_MONOLITHIC = -1007212,
        STAIRS_RUN_MATERIAL = -1007213, STAIRS_RUN_RISER_MATERIAL = -1007214, STAIRS_RUN_THICKNESS = -1007215,
        STAIRS_RUN_TREAD_DEPTH = -1007216, STAIRS_RUN_TREAD_MATERIAL = -1007217, STAIRS_TREAD_PARAM_THICKNESS = -1007218,
        STAIRS_TYPE_PARAM_RISER_THICKNESS = -1007219,
    }

    public enum StorageType { None, Integer, Double, String, ElementId }
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }
    public enum MaterialFunctionAssignment { None, Structure, Substrate, Insulation, Finish1, Finish2, Membrane, StructuralDeck }
    public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }
    public enum TemporaryViewMode { RevealHiddenElements, TemporaryHideIsolate, WorksharingDisplay }
    public enum SpatialElementBoundaryLocation { Finish, Center, CoreBoundary, CoreCenter }
    public enum SubfaceType { Top, Bottom, Side }
}

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public, Vendor, Application }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }
    public enum RegenerationOption { Manual }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class TransactionAttribute : System.Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class RegenerationAttribute : System.Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class OperationCanceledException : System.Exception
    {
        public OperationCanceledException(string message) : base(message) { }
    }
    public class InvalidObjectException : System.Exception
    {
        public InvalidObjectException(string message) : base(message) { }
    }
    public class ArgumentException : System.Exception
    {
        public ArgumentException(string message) : base(message) { }
    }
}
