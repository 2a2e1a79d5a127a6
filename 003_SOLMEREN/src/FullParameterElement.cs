using Autodesk.Revit.DB;

namespace SOLMEREN
{
    /// <summary>
    /// Holds one parameter of an element together with its group, which is stored as a ForgeTypeId
    /// for Revit 2021 and later and as a string otherwise (see is21).
    /// </summary>
    public class FullParameterElement
    { //полные данные всех элементов
        public Parameter p;
        public ForgeTypeId GroupParameter; //параметр из группы (revit 2021 и выше)
        public string GroupParameterS;
        public int IndexArray; //номер массива выбранного параметра
        public string nameValue; //включает название параметра и его значение
    }

    /// <summary>
    /// Describes a character range chosen by the user within a parameter value. begin and end apply
    /// only when HasRange is true.
    /// </summary>
    public class IndexText //описывает выбранный пользователем прямоугольник
    {
        public int index; //индекс слоя нагрузки
        public bool HasRange = false;  //true-указан начальный и конечный символ, false-всё значение параметра
        public double begin;  //с какой буквы и строки
        public double end;  //о какой буквы и строки
    }
}
