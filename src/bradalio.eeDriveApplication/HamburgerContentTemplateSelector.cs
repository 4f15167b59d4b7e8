/*
 * Chooses the DataTemplate for hamburger menu content from the menu item's Tag. Each template is a
 * settable property, normally filled from XAML. SelectTemplate maps one fixed Tag string to each
 * template and falls back to the base selector for anything it does not recognize.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace bradalio.eeDriveApplication
{
    public class HamburgerContentTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// A template property left unset stays null, so its tag then yields a null template rather
        /// than the base fallback.
        /// </summary>
        public DataTemplate InfoTemplate
        {
            get;
            set;
        }

        public DataTemplate OperatingModeTemplate
        {
            get;
            set;
        }

        public DataTemplate RampsTemplate
        {
            get;
            set;
        }

        public DataTemplate TwoStageTemplate
        {
            get;
            set;
        }

        public DataTemplate AnalogTemplate
        {
            get;
            set;
        }

        public DataTemplate MiscellaneousTemplate
        {
            get;
            set;
        }

        public DataTemplate LicenseTemplate
        {
            get;
            set;
        }

        public DataTemplate SettingsTemplate
        {
            get;
            set;
        }

        public DataTemplate Modul1Template
        {
            get;
            set;
        }

        public DataTemplate Modul23Template
        {
            get;
            set;
        }

        public DataTemplate Modul4Template
        {
            get;
            set;
        }

        public DataTemplate Modul5Template
        {
            get;
            set;
        }

        public DataTemplate Modul6Template
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the template of the chosen menu item, named by its Tag
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items that are not a HamburgerMenuItem, or whose Tag is not a string, give null here
            // and land in the default branch; matching is exact and case-sensitive, so a Tag of
            // "info" also falls through to the base selector.
            switch ((item as HamburgerMenuItem)?.Tag as string)
            {
                case "Info":
                    return InfoTemplate;
                case "OperatingMode":
                    return OperatingModeTemplate;
                case "Ramps":
                    return RampsTemplate;
                case "TwoStage":
                    return TwoStageTemplate;
                case "Analog":
                    return AnalogTemplate;
                case "Miscellaneous":
                    return MiscellaneousTemplate;
                // Modul23 is a single tag served by a single template.
                case "Modul1":
                    return Modul1Template;
                case "Modul23":
                    return Modul23Template;
                case "Modul4":
                    return Modul4Template;
                case "Modul5":
                    return Modul5Template;
                case "Modul6":
                    return Modul6Template;
                case "License":
                    return LicenseTemplate;
                case "Settings":
                    return SettingsTemplate;
                // Unknown tags are handed to the base DataTemplateSelector, whose implementation
                // returns null.
                default:
                    return base.SelectTemplate(item, container);
            }
        }
    }
}
