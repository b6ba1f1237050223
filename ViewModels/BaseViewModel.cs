namespace KidsSafeDesktop.ViewModels;

using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

/// <summary>所有 ViewModel 的基类。</summary>
public class BaseViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Base for every view model here; the View binds through this event.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>设置属性值，变化时触发通知。</summary>
    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Returning false on an equal value lets callers skip follow-up work, such as dependent
        // notifications, when nothing changed.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    /// <summary>触发属性变更通知。</summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
