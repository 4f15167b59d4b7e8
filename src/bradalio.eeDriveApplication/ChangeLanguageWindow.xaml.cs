/*
 * Lets the user pick the interface language and stores it in the application settings.
 * LanguageSettings maps between the Languages enum and the short codes kept in
 * Settings.Default.Language. The view model starts from the stored value and shows the accept
 * controls only after the selection changes. Accept writes the choice back before calling the
 * close handler, while cancel only closes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using System;
using log4net;
using System.Collections;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// Interaktionslogik für ChangeLanguageWindow.xaml
    /// </summary>
    public partial class ChangeLanguageWindow : UserControl
    {
        public ChangeLanguageWindow()
        {
            InitializeComponent();
        }

    }

    /// <summary>
    /// provides access to language settings routines
    /// </summary>
    public static class LanguageSettings
    {
        /// <summary>
        /// Reads the language setting and return an enum with the read value
        /// </summary>
        /// <returns>Enum value with language from settings</returns>
        public static Languages GetLanguage()
        {
            // Only the exact codes "de" and "en" are recognised; an unset or any other stored
            // value falls back to German.
            string languageString = Properties.Settings.Default.Language;
            if (languageString == "de")
            {
                return Languages.German;
            }
            else if (languageString == "en")
            {
                return Languages.English;
            }

            return Languages.German;
        }

        /// <summary>
        /// Saves a new language as the application settings
        /// </summary>
        /// <param name="newLanguage">new language to be saved</param>
        public static void SetLanguage(Languages newLanguage)
        {
            // Any enum value other than German or English stores a string that matches neither
            // code, which GetLanguage then reads back as German.
            string languageString = string.Empty;

            if (newLanguage == Languages.German)
            {
                languageString = "de";
            }
            else if (newLanguage == Languages.English)
            {
                languageString = "en";
            }

            Properties.Settings.Default.Language = languageString;
            // Save persists the change so later reads, including the one in App.OnStartup, see it.
            Properties.Settings.Default.Save();
        }
    }

    /// <summary>
    /// The view model for the language chooser view
    /// </summary>
    class ChangeLanguageViewModel : BaseViewModel
    {
        /// <summary>
        /// logger for information purposes
        /// </summary>
        private readonly ILog logger;

        // Variablen
        private bool isDifferent;

        // Properties
        /// <summary>
        /// Available items for the language combobox
        /// </summary>
        public IEnumerable<Languages> AvailableLanguages
        {
            get
            {
                yield return Languages.German;
                yield return Languages.English;
            }
        }

        private Languages selectedLanguage;
        public Languages SelectedLanguage
        {
            get
            {
                return selectedLanguage;
            }
            set
            {
                // isDifferent is set on any change and never cleared, so selecting the original
                // language again still leaves the accept controls visible.
                if (selectedLanguage != value)
                {
                    selectedLanguage = value;
                    isDifferent = true;

                    onPropertyChanged("SelectedLanguage");

                    // ChangeVisibility is computed from isDifferent, so it has to be announced
                    // here for the view to re-read it.
                    onPropertyChanged("ChangeVisibility");
                }
            }
        }

        public Visibility ChangeVisibility
        {
            get
            {
                if (!isDifferent)
                {
                    // Hidden rather than Collapsed, so the element keeps its layout space.
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }
        
        // constructor
        private Action closeHandler;
        public ChangeLanguageViewModel(Action closeHandler)
        {
            this.closeHandler = closeHandler;

            logger = LogManager.GetLogger(typeof(ChangeLanguageWindow));
            // The field is set directly instead of through SelectedLanguage, so loading the stored
            // value does not count as a change.
            selectedLanguage = LanguageSettings.GetLanguage();

            AcceptCommand = new StandardCommand(null, accept);
            CancelCommand = new StandardCommand(null, cancel);
        }

        // Command
        public StandardCommand AcceptCommand { get; }
        public StandardCommand CancelCommand { get; }

        // Command Implementierungen
        private void cancel(object obj)
        {
            logger.Info("Canceled changing language settings");

            closeHandler.Invoke();
        }

        private void accept(object obj)
        {
            // Only the setting is saved here; Resources.Culture and the thread cultures are set
            // from it in App.OnStartup, not by this method.
            logger.Info("Accepted changing language settings - new language: " + selectedLanguage);

            SaveSettings();

            closeHandler.Invoke();
        }

        public void SaveSettings()
        {
            LanguageSettings.SetLanguage(selectedLanguage);
        }

    }
}
