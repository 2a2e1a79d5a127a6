/*
 * Loads icon bytes through Icons.GetIcon when an instance is constructed. The parameterless
 * constructor loads one set of resource files, while the bool constructor loads the _D named files
 * and ignores the bool's value. The settings icon uses the same file in both. Fields neither
 * constructor assigns, such as iconCopy, iconDelete, iconProject and exportRekompose, stay null.
 * An icon whose resource is missing is also null.
 */
namespace DormeVio
{
    public class IconsConst
    {
        public readonly byte[] iconAddEdit;
        public readonly byte[] iconCopy;
        public readonly byte[] iconDelete;
        public readonly byte[] iconExportEstimateProperty;
        public readonly byte[] iconCheckEstimated;
        public readonly byte[] iconImportEstimateProperty;
        public readonly byte[] iconProject;
        public readonly byte[] exportRekompose;
        public readonly byte[] iconSettings;
        public readonly byte[] smet;
        public readonly byte[] iconHide;
        public readonly byte[] iconView;
        public readonly byte[] iconFind;
        public IconsConst()
        {
            iconAddEdit = Icons.GetIcon("Назначить сметное свойство.svg");
            iconHide = Icons.GetIcon("Скрыть-со-сметным-свойством.svg");
            smet = Icons.GetIcon("Сметная-структура.svg");
            iconSettings = Icons.GetIcon("Настройки.svg");
            iconView = Icons.GetIcon("Показать элементы.svg");
            iconFind = Icons.GetIcon("Поиск.svg");
        }
        public IconsConst(bool thems)
        {
            iconAddEdit = Icons.GetIcon("Назначить сметное свойство_D.svg");
            iconSettings = Icons.GetIcon("Настройки.svg");
            iconHide = Icons.GetIcon("Скрыть элементы_D.svg");
            smet = Icons.GetIcon("Сметная структура_D.svg");
            iconView = Icons.GetIcon("Показать элементы_D.svg");
            iconFind = Icons.GetIcon("Поиск_D.svg");
        }

    }
}
