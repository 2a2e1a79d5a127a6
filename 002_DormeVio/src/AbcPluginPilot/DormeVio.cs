namespace AbcPluginPilot
{
    public class DormeVio
    {
        public DormeVio()
        {
        }
    }
}
