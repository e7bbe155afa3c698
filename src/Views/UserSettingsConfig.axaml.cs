using Avalonia.Controls;

namespace AldeZa.Views;

public partial class UserSettingsConfig : Window
{
    public UserSettingsConfig()
    {
        InitializeComponent();
    }
}
