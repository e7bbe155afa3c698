using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.ViewModels;

/// <summary>
/// Base class for all view models implementing MVVM pattern
/// </summary>
public abstract class ViewModelBase : ObservableObject
{
    // Inherits from ObservableObject which provides:
    // - INotifyPropertyChanged
    // - SetProperty<T>(ref field, value, propertyName)
}
