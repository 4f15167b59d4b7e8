/*
 * Holds the help text shown by HelpControl and raises a change notification whenever it is set.
 */
namespace bradalio.eeDriveApplication
{
    class HelpViewModel : BaseViewModel
    {
        private string text;
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                onPropertyChanged("Text");
            }
        }
    }
}
