/*
 * Base for bindable classes: a derived class calls RaisePropertyChanged with a property's name so
 * subscribed bindings refresh; without subscribers nothing happens.
 */
using System.ComponentModel;

namespace PDUManager
{
    /// <summary>
    /// 属性变更通知基类
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
