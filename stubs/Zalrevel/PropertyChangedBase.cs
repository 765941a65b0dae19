// Stand-in for the Zalrevel user-controls library: a plain stand-in that lets SimStore run.
using System.ComponentModel;

namespace ZalrevelUserControlsPublic.Tools
{
    /// <summary>Base class for view models that raise PropertyChanged by property name.</summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
