/*
 * Two possible dialog outcomes, Yes and Cancel; Yes is the default value 0.
 */
namespace SOLMEREN
{
    public enum DialogRes
    {
        Yes,
        Cancel
    }
}
