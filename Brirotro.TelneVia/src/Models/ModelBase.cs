using System.ComponentModel;

namespace Brirotro.TelneVia.Models
{
    /// <summary>
    /// Base of the models that notify their views about changed properties.
    /// </summary>
    public class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
