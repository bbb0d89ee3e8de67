using System.Windows.Input;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Plugin.Sdk.Wpf.Controls;

/// <summary>
/// Вью-модель для <see cref="InputWithDescription"/>
/// </summary>
public class InputWithDescriptionViewModel : ReactiveObject
{
    private InputWithDescription _view;
    
    public InputWithDescriptionViewModel(InputWithDescription view)
    {
        _view = view;
    }

    [Reactive] public string? Text { get; set; }
    
    [Reactive] public string? Description { get; set; }

    [Reactive] public ICommand ClickCommand { get; set; }
}
