using System.ComponentModel;

namespace SHIELD.Model
{
    /// <summary>
    /// Base of the list items whose shown values change after display.
    /// </summary>
    public class INotifyImpl : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyRaised(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
