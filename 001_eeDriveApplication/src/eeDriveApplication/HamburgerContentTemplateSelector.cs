using System.Windows;
using System.Windows.Controls;

namespace bradalio.eeDriveApplication
{
    public class HamburgerContentTemplateSelector : DataTemplateSelector
    {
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
    }
}
