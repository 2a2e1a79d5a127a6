/*
 * Registers the add-in with Revit at startup. It subscribes to selection changes and to idle
 * events, records the Revit version, and builds one ribbon tab of buttons and pull-downs through
 * VCRevitRibbonUtil, each bound to a command class, with icons read from embedded resources by
 * GetIcon. OnIdling caches the first active document in the static doc field and then detaches
 * itself, so other classes reading doc see null until Revit has idled with a document open.
 * Application_SelectionChanged passes the selected element ids to subscribers of the static
 * onCountSelect event, but only while NavigatorForm.formCreate is true.
 */
using System;
using System.IO;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.DB;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VCRevitRibbonUtil;
using System.Windows.Media.Imaging;
using Properties = global::PropSOLMEREN.Properties;

namespace SOLMEREN
{
    /// <summary>
    /// Revit creates an instance of an IExternalApplication when it loads the add-in, calls
    /// OnStartup then and OnShutdown when it closes; the static members below are read by other
    /// classes without a reference to this instance.
    /// </summary>
    public class Revit_SOLMEREN : IExternalApplication
    {
        /// <summary>
        /// Signature required of onCountSelect handlers: each receives the ids of the elements
        /// selected at the moment Revit raised the selection event.
        /// </summary>
        public delegate void MethodContainer(List<ElementId> list);

        public string version { get; set; }
        /// <summary>
        /// Static so a form can subscribe without holding this object; in this class it is raised
        /// only from Application_SelectionChanged.
        /// </summary>
        public static event MethodContainer onCountSelect;
        public SelectionChangedWatcher selectionChangedWatcher; //слежение за выделением элементов
        /// <summary>
        /// Kept statically so OnIdling, whose sender is the UIApplication rather than this object,
        /// can detach itself from the same Idling event it was attached to.
        /// </summary>
        public static UIControlledApplication _cachedUiCtrApp;
        public UIControlledApplication application;
        private UIApplication uiapp;
        /// <summary>
        /// Shared document reference; this class assigns it only in OnIdling, so it is null until
        /// Revit has idled with an active document.
        /// </summary>
        public static Document doc;

        public Result OnStartup(UIControlledApplication application)
        {
            string date = application.ControlledApplication.VersionBuild;
            // Subscribed before the ribbon is built and outside the try, so selection forwarding
            // stays attached even when building the ribbon fails and OnStartup returns Cancelled.
            application.SelectionChanged += Application_SelectionChanged; //событие выделения
            bool VCRevitRibbon_AllTabs = false;
            string str = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
            VCRevitRibbon_AllTabs = true;
            // The assembly version string is used further down as the caption of the settings
            // panel, so that panel's title follows the add-in's build version.
            string expandstring = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            version = application.ControlledApplication.VersionName;
            // VersionRevit receives the Revit version name before any command button is created,
            // so commands can read it from their first run.
            VersionRevit.SetVersion(version);
            // Must be assigned before the try, where its Idling event is subscribed, and it stays
            // available to OnIdling for the unsubscribe.
            _cachedUiCtrApp = application;
            int digitalVersion = 0;
            string date2 = application.ControlledApplication.VersionBuild;
            string digital = Class1.Only_Digital(version);
            // Convert.ToInt32 throws on an empty, non-numeric or too-large string; this step sits
            // outside the try, so such an exception leaves OnStartup instead of producing
            // Result.Cancelled.
            digitalVersion = Convert.ToInt32(digital);
            // PropSOLMEREN.is21 is set before any button exists. Example: VersionName with digits
            // "2021" gives 2021 > 2020, so is21 = true; "2020" gives false.
            if (digitalVersion > 2020) PropSOLMEREN.is21 = true; // если 2021 и выше - ставим параметр = да
            else PropSOLMEREN.is21 = false;

            // Any exception while attaching Idling or building the ribbon makes OnStartup return
            // Result.Cancelled; Idling is attached first and nothing here detaches it on that
            // path.
            try
            {
                _cachedUiCtrApp.Idling += new EventHandler<IdlingEventArgs>(OnIdling);
                // The wrapper returned for the named tab is reused for every panel below, so all
                // panels land on this single tab.
                VCRevitRibbonUtil.Tab tab = VCRevitRibbonUtil.Ribbon.GetApplicationRibbon(application).Tab("Сметная система FENRENO");

                ContextualHelp contextHelp = new ContextualHelp(ContextualHelpType.Url, "http://www.autodesk.com");

                if (VCRevitRibbon_AllTabs)
                {
                    // Each pull-down takes a string id, a caption and a lambda that sets its own
                    // icon and adds child buttons; CreateButton<T> binds a button to command class
                    // T, and the calls chain on each returned object. A \n in a caption splits the
                    // label over two lines.
                    tab.Panel("Технология")
                        .CreatePullDownButton("1", "Сметное свойство", col =>
                        {
                            col
                            .SetLargeImage(GetIcon("Ico_set.png"));
                            // Every string id passed to CreateButton or CreatePullDownButton in
                            // this branch, from 1 and 1100 through 14, differs from all the others
                            // across all panels.
                            col.CreateButton<PropSOLMEREN>("1100",
                            "Назначить\nсметное свойство",
                            b => b.SetLargeImage(GetIcon("Ico_set.png")))
                             .CreateButton<CopyProperty>("2100",
                            "Дублировать сметное свойство",
                            b => b.SetLargeImage(GetIcon("Ico_copy.png")))
                            .CreateButton<CleaningProperty>("3100",
                            "Удалить сметное свойство",
                            b => b.SetLargeImage(GetIcon("Ico_clear.png")))
                            .CreateButton<LikeSetSOLMEREN>("4100",
                            "Отметить как назначенные",
                            b => b.SetLargeImage(GetIcon("Ico_noSmet.png")));
                        });


                    tab.Panel("Структуризация")
                        .CreatePullDownButton("2",
                        "Сметная структура",
                        col =>
                        {
                            // The pull-down's own icon is set separately from its children, so
                            // each child button calls GetIcon for its own image.
                            col.SetLargeImage(GetIcon("Ico_estimateStructure.png"));
                            col.CreateButton<CommandWriteSettings>("20",
                                        "Назначить раздел",
                                        b => b.SetLargeImage(GetIcon("Ico_setSection.png")))

                                        .CreateButton<CommandReadSettings>("21", "Показать структуру", b => b.SetLargeImage(GetIcon("Ico_showStructure.png")))

                                        .CreateButton<DeleteStructure>("22", "Очистить структуру ", b => b.SetLargeImage(GetIcon("Ico_clearStructure.png")))

                                        .CreateButton<RemoveElement>("23", "Удалить элемент ", b => b.SetLargeImage(GetIcon("Ico_deleteElementFromStructure.png")));

                        });

                    // Two pull-downs are chained on one panel: the first groups the hide commands,
                    // the second the show and isolate commands.
                    tab.Panel("Визуализация")
                        .CreatePullDownButton("3", "Скрыть готовые", col =>
                        {
                            col.SetLargeImage(GetIcon("Ico_invisible.png"));
                            // Each CreateButton here passes a lambda that sets only the large
                            // image, read through GetIcon from the embedded resources.
                            col.CreateButton<WithoutABC>("30", "Со сметным свойством", b => b.SetLargeImage(GetIcon("Ico_invisibleSOLMEREN.png")))
                           .CreateButton<HideSmetElements>("31", "Отнесенные к сметной структуре", b => b.SetLargeImage(GetIcon("Ico_invisibleStructure.png")));
                        })
                       .CreatePullDownButton("4", "Показать элементы", col =>
                       {
                           col.SetLargeImage(GetIcon("Ico_visibleSOLMEREN.png"));
                           col.CreateButton<ViewElements>("40", "Скрытые FENRENO", b => b.SetLargeImage(GetIcon("Ico_visibleSOLMEREN.png")))
                           .CreateButton<ViewAllElements>("41", "Все элементы", b => b.SetLargeImage(GetIcon("Ico_visibleAll.png")))
                           .CreateButton<IzolABC>("43", "Изолировать назначенные", b => b.SetLargeImage(GetIcon("Ico_izolSet.png")))
                           .CreateButton<IzolSmetElements>("44", "Изолировать отнесенные", b => b.SetLargeImage(GetIcon("Ico_izolStruct.png")));
                       });

                    // This panel chains three pull-downs, for export, for data exchange and for
                    // cost import, so they appear side by side.
                    tab.Panel("Импорт/Экспорт")
                        .CreatePullDownButton("5",
                        "Экспорт \nданных в Рекомпозитор", col =>
                        {
                            col
                            .SetLargeImage(GetIcon("Ico_export.png"));
                            col.CreateButton<ExportAlias>("50", "Со сметным свойством", b => b.SetLargeImage(GetIcon("Ico_exportWithProperty.png")))
                            .CreateButton<LoadAllElementsParametersXML_All>("51", "Без сметного свойства", b => b.SetLargeImage(GetIcon("Ico_exportWithoutProperty.png")));
                        })
                      .CreatePullDownButton("6", "Обмен данными", col =>
                      {
                          col.SetLargeImage(GetIcon("Ico_dataExchange.png"));
                          // Export and import of properties and of the structure each get their
                          // own command class, bound in this order under one pull-down.
                          col.CreateButton<WriteTypesFile>("60", "Экспорт сметных свойств", b => b.SetLargeImage(GetIcon("Ico_dataExport.png")))
                          .CreateButton<SetSOLMERENFromFile>("61", "Импорт сметных свойств", b => b.SetLargeImage(GetIcon("Ico_dataImport.png")))
                          .CreateButton<ExportSmetStructure>("62", "Экспорт сметной структуры", b => b.SetLargeImage(GetIcon("Ico_structureExport.png")))
                          .CreateButton<ImportSmetStructure>("63", "Импорт сметной структуры", b => b.SetLargeImage(GetIcon("Ico_structureImport.png")));
                      })
                    .CreatePullDownButton("15", "Импорт стоимости", col =>
                    {
                        col.SetLargeImage(GetIcon("Ico_cost.png"));
                        col.CreateButton<CostExecute>("151", "Импорт сметной стоимости элементов", b => b.SetLargeImage(GetIcon("Ico_costImport.png")))
                        .CreateButton<CostClearExecute>("152", " Очистка сметной стоимости", b => b.SetLargeImage(GetIcon("Ico_costClear.png")));
                    });

                    // Plain buttons and a search pull-down are chained on the same panel, so the
                    // two buttons sit beside the pull-down.
                    tab.Panel("Аудит")
                  .CreateButton<NavigatorElements>("7", "Cтруктура\nпроекта", b => b.SetLargeImage(GetIcon("Ico_projectStructure.png")))
                  .CreateButton<SeedataStorage>("9", "Посмотреть\nданные", b => b.SetLargeImage(GetIcon("Ico_seeData.png"))).
                   CreatePullDownButton("10", "Поиск", col =>
                   {
                       col.SetLargeImage(GetIcon("Ico_search.png"));
                       col.CreateButton<FindElementExecute>("100", "Код элемента", b => b.SetLargeImage(GetIcon("Ico_idElement.png")))
                       .CreateButton<FindTypeExecute>("101", "Код типа", b => b.SetLargeImage(GetIcon("Ico_idType.png")))
                       .CreateButton<FindShapeExecute>("102", "Код формы", b => b.SetLargeImage(GetIcon("Ico_idShape.png")))
                       .CreateButton<FindHostExecute>("103", "Код родительского элемента", b => b.SetLargeImage(GetIcon("Ico_idParentElement.png")))
                       .CreateButton<FindIFCGuidExecute>("104", "IFC GUID", b => b.SetLargeImage(GetIcon("Ico_IFCGuid.png")));
                   });

                    // The panel title is expandstring, the assembly version, rather than a fixed
                    // caption.
                    tab.Panel(expandstring)
                        .CreatePullDownButton("11", "Настройки", col =>
                        {
                            col.SetLargeImage(GetIcon("Ico_setting.png"));
                            col.CreateButton<Settings>("110", "Изменить путь к сметной системе FENRENO", b => b.SetLargeImage(GetIcon("Ico_pathSOLMEREN.png")))
                            .CreateButton<UserParams>("111", "Изменить путь к файлу с\nпользовательскими параметрами", b => b.SetLargeImage(GetIcon("Ico_pathUserParams.png")));
                        });

                    // Three plain buttons, each bound to its own command class and icon, close the
                    // ribbon.
                    tab.Panel("Справка")
                           .CreateButton<Help>("12", "Справка", b => b.SetLargeImage(GetIcon("Ico_help.png")))
                           .CreateButton<LinkSOLMEREN>("13", "Продукты FENRENO", b => b.SetLargeImage(GetIcon("Ico_link.png")))
                           .CreateButton<ToYouTube>("14", "Канал FENRENO", b => b.SetLargeImage(GetIcon("Ico_YouTube.png")));
                }
                else
                {
                    tab.Panel("Визуализация").CreatePullDownButton("21", "Скрыть готовые", col =>
            {
                col.SetLargeImage(Properties.Resources.invisible).SetSmallImage(Properties.Resources.invisible);
                col.CreateButton<WithoutABC>("4", "Со сметным свойством").CreateButton<HideSmetElements>("18", "Отнесенные к сметной структуре").CreateButton<HideWBS>("61", "С кодом вида работ");
            }).CreatePullDownButton("20", "Показать элементы", col =>
            {
                col.SetLargeImage(Properties.Resources.visible).SetSmallImage(Properties.Resources.visible);
                col.CreateButton<ViewElements>("36", "Скрытые FENRENO").CreateButton<ViewAllElements>("37", "Все элементы");
            });
                    tab.Panel("Объемы").CreatePullDownButton("54", "Коды видов работ", col =>
            {
                col.SetLargeImage(Properties.Resources.test4).SetSmallImage(Properties.Resources.test4);
                col.CreateButton<AddWBS>("55", "Назначить виды работ", b => b.SetLargeImage(Properties.Resources.Copy2)).CreateButton<DuplicateWB>("56", "Дублировать виды работ", b => b.SetLargeImage(Properties.Resources.Copy)).CreateButton<DeleteWBS>("57", "Удалить виды работ", b => b.SetLargeImage(Properties.Resources.IdElem));
            }).
                                CreatePullDownButton("58", "Ведомость объемов", col =>
                                {
                                    col.SetLargeImage(Properties.Resources.test2).SetSmallImage(Properties.Resources.test2);
                                    col.CreateButton<Export>("59", "Экспорт во внешний файл").CreateButton<ViewAllElements>("60", "Разместить на лист");
                                });
                    tab.Panel("Аудит").CreateButton<NavigatorElements>("17", "Cтруктура\nпроекта", b => b.SetLargeImage(Properties.Resources.grey_new_seo2_31_32)).CreateButton<LoadAllElementsParametersXML>("24", "Расчёт LOD", b => b.SetLargeImage(Properties.Resources.LOD_32)).CreateButton<SeedataStorage>("15", "Посмотреть\nданные", b => b.SetLargeImage(Properties.Resources.seeData)).
                                CreatePullDownButton("30", "Поиск", col =>
                                {
                                    col.SetLargeImage((Properties.Resources.Duplicate));
                                    col.CreateButton<FindElementExecute>("49", "Код элемента", b => b.SetLargeImage(Properties.Resources.ID_Element)).CreateButton<FindTypeExecute>("50", "Код типа", b => b.SetLargeImage(Properties.Resources.ID_Type)).CreateButton<FindShapeExecute>("51", "Код формы", b => b.SetLargeImage(Properties.Resources.ID_Shape)).CreateButton<FindHostExecute>("52", "Код родительского элемента", b => b.SetLargeImage(Properties.Resources.ID_Host));
                                });
                    tab.Panel(expandstring).CreatePullDownButton("27", "Настройки", col =>
            {
                col.SetLargeImage((Properties.Resources.setting));
                col.CreateButton<Settings>("28", "Изменить путь к сметной системе FENRENO").CreateButton<UserParams>("53", "Изменить путь к файлу с\nпользовательскими параметрами");
            });
                    tab.Panel("Справка")
                   .CreateButton<Help>("48", "Справка", b => b.SetLargeImage(Properties.Resources.HELP))
                   .CreateButton<LinkSOLMEREN>("46", "Продукты FENRENO", b => b.SetLargeImage(Properties.Resources.LinkSOLMEREN))
                   .CreateButton<ToYouTube>("47", "Канал FENRENO", b => b.SetLargeImage(Properties.Resources.YouTube));
                }


            }
            catch (Exception)
            {
                return Result.Cancelled;
            }
            return Result.Succeeded;
        }


        /// <summary>
        /// Revit calls this on every selection change because OnStartup subscribed it; it reads the
        /// current selection and forwards it only while the navigator form flag is set.
        /// </summary>
        public void Application_SelectionChanged(object sender, SelectionChangedEventArgs e) //обработчик события выделения
        {
            ICollection<ElementId> selection = e.GetSelectedElements();
            string sel = selection.FirstOrDefault()?.Value.ToString();


            // The invocation assumes at least one handler is attached whenever formCreate is true;
            // ToList gives subscribers a separate List rather than Revit's collection.
            if (NavigatorForm.formCreate == true)
                onCountSelect(selection.ToList()); //будим странных чуваков подписанных на делегат

        }




        /// <summary>
        /// Runs on each idle until it finds an active document, then stores that document in the
        /// static doc and detaches itself.
        /// </summary>
        void OnIdling(object sender, IdlingEventArgs e)
        {
            // The Idling sender is the UIApplication. If it is not, or no document is active at
            // that moment, doc stays null and the next idle tries again.
            uiapp = sender as Autodesk.Revit.UI.UIApplication;
            if (null != uiapp)
            {
                UIDocument uiDoc = uiapp.ActiveUIDocument;
                if (uiDoc != null)
                {
                    // The unsubscribe below passes a new delegate yet still removes the original,
                    // because delegates compare equal by target and method; after it, this class
                    // never reassigns doc when the user switches documents.
                    doc = uiDoc.Document;
                    // Execute code only once
                    _cachedUiCtrApp.Idling -= new EventHandler<IdlingEventArgs>(OnIdling);
                }
            }
        }

        /// <summary>
        /// Returns Succeeded after detaching the dialog handler from the application object Revit
        /// passes in.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            application.DialogBoxShowing -= new EventHandler<Autodesk.Revit.UI.Events.DialogBoxShowingEventArgs>(AppDialogShowing);
            return Result.Succeeded;
        }




        /// <summary>
        /// Loads a PNG embedded in this assembly into a WPF BitmapImage for a ribbon button;
        /// returns null after a message box when the resource name does not match.
        /// </summary>
        public BitmapImage GetIcon(string nameIcon)
        {
            // путь должен иметь регистр букв как в Resources

            string resourcePath = "CyvaTor.IconsRevit." + nameIcon.Trim();
            // Example: GetIcon(" Ico_set.png ") trims to "Ico_set.png" and looks up
            // "CyvaTor.IconsRevit.Ico_set.png" among this assembly's manifest resources.
            var assembly = Assembly.GetExecutingAssembly();

            using (var stream = assembly.GetManifestResourceStream(resourcePath))
            {
                // With no matching resource, the message names the full path tried and the method
                // returns null, which the caller's SetLargeImage receives.
                if (stream == null)
                {
                    System.Windows.Forms.MessageBox.Show($"Ресурс не найден по пути: {resourcePath}\nПроверьте регистр букв и Build Action!");
                    return null;
                }

                // The bytes are copied because the manifest stream is disposed when the using
                // block ends; the MemoryStream stays open as the image's source.
                MemoryStream ImgStream = new MemoryStream();
                stream.CopyTo(ImgStream);
                ImgStream.Position = 0;

                BitmapImage img = new BitmapImage();
                img.BeginInit();
                img.StreamSource = ImgStream;
                // A decode width and height of zero keep the image at its stored pixel size.
                img.DecodePixelWidth = 0;
                img.DecodePixelHeight = 0;
                img.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                // OnLoad makes EndInit read the whole stream into the image, so the returned
                // bitmap no longer needs the stream after the using block closes.
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.EndInit();

                return img;
            }
        }

        /// <summary>
        /// Shows an OK/Cancel task dialog each time it runs for a pending Revit dialog and acts on
        /// that choice.
        /// </summary>
        private void AppDialogShowing(object sender, Autodesk.Revit.UI.Events.DialogBoxShowingEventArgs args)
        {
            string message = "A revit dialogo will be opened.\n";
            message += "if you dont want to open, please press cancel button";

            TaskDialog taskDialog = new TaskDialog("revit");
            taskDialog.MainContent = message;

            TaskDialogCommonButtons buttons = TaskDialogCommonButtons.Ok | TaskDialogCommonButtons.Cancel;
            taskDialog.CommonButtons = buttons;

            TaskDialogResult result = taskDialog.Show();

            // Cancel leaves args untouched, so Revit goes on to show its own dialog; any other
            // result calls OverrideResult with Result.Succeeded cast to int, which answers Revit's
            // dialog without showing it.
            if (TaskDialogResult.Cancel == result)
            {
            }
            else
            {
                args.OverrideResult((int)Autodesk.Revit.UI.Result.Succeeded);
            }
        }
    }

}
