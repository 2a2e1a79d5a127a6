using DormeVio;
using Ascon.Pilot.Bim.SDK;
using Ascon.Pilot.SDK;
using Ascon.Pilot.Themes;
using System.ComponentModel.Composition;

namespace DormeVio
{
    [Export(typeof(IDataPlugin))] // обязательно добавляем ссылку на плагины PilotSDK в References
                                  // ImportingConstructor - обязателен, чтобы подключить при запуске программы плагин
    public class ThemSolmeren : IDataPlugin
    {
        public IPilotDialogService _pilotDialogService;

        private PluginIni pluginIni;

        /// <summary>
        /// MEF calls this constructor at load, so the theme is read once here; a later theme change
        /// is not picked up.
        /// </summary>
        [ImportingConstructor]
        public ThemSolmeren(IPilotDialogService pilotDialogService)
        {

            var thme = pilotDialogService.Theme;
            // Reset to false first so a theme other than Dark always leaves the shared flag off,
            // whatever an earlier value was.
            AbcEnv.themDark = false;
            if (thme == ThemeNames.Dark)
            {
                AbcEnv.themDark = true;
            }

        }

    }


}
