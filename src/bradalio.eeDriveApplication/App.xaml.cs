/*
 * Prepares the process at startup. It sets up log4net from the log4net.config file and reads the
 * saved language. It then makes that language the culture of the resource strings, the current
 * thread, new threads and every WPF element, and initialises the license manager last.
 */
using bradalio.Language.Properties;
using log4net;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The config path is relative, so it is resolved against the current working
            // directory.
            log4net.Config.XmlConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()), new System.IO.FileInfo("log4net.config"));
            ILog logger = LogManager.GetLogger(typeof(App));

            Languages currentLanguage = LanguageSettings.GetLanguage();
            logger.Info("Starting application with language: " + currentLanguage);
            logger.Debug("EEDrive App Version 1.2.12");

            // Setzen der Sprache in der Weise, dass jede View die richtige Sprache anzeigt und die CultureInfo im \<....\>.cs korrekt ist
            if (currentLanguage == Languages.German)
            {
                // GetLanguage only returns German or English, so one of these branches always sets
                // Resources.Culture before the thread cultures below copy it.
                bradalio.Language.Properties.Resources.Culture = new CultureInfo("de-DE");
            }
            else if (currentLanguage == Languages.English)
            {
                bradalio.Language.Properties.Resources.Culture = new CultureInfo("en-US");
            }

            Thread.CurrentThread.CurrentCulture = bradalio.Language.Properties.Resources.Culture;
            Thread.CurrentThread.CurrentUICulture = bradalio.Language.Properties.Resources.Culture;
            CultureInfo.DefaultThreadCurrentCulture = bradalio.Language.Properties.Resources.Culture;

            // Without this override WPF elements use en-US for formatting in bindings, whatever
            // the thread culture; the override can be made only once per process.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(
                    System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

            LicenseManager.Instance.Init();
        }
    }
}
