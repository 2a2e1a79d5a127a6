using System;
using Autodesk.Revit.DB;

namespace SOLMEREN
{
    /// <summary>
    /// Keeps the estimate property of a stacked wall, or of one of its member walls, on that wall
    /// under its own schema, as ABCForDataStorage keeps it for the other elements.
    /// </summary>
    class ABCStackedWall : ABCForDataStorage
    {
        public ABCStackedWall() : base(new Guid("B07083CD-BB06-47AC-88E0-717D5412F920"), "ABCStackedWall") { }

        /// <summary>
        /// The caller must have a transaction open on the wall's document.
        /// </summary>
        public bool StoreDataInWall(Wall wall, string dataToStore)
        {
            return StoreABC(wall, dataToStore);
        }
    }
}
