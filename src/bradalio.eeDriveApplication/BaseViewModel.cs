using System.ComponentModel;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// Base class of the view models: tells the views which properties changed
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged; "" refreshes every property
        /// </summary>
        /// <param name="propertyName">name of the changed property</param>
        protected void onPropertyChanged(string propertyName)
        {
            // "?." reads the handler once, so raising the event with no listener does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
