/*
 * Holds the state behind InputWithDescription: text, description and click command, each as a
 * source-generated property that raises change notifications. It also keeps a reference to its
 * view.
 */
using System.Windows.Input;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Plugin.Sdk.Wpf.Controls;

/// <summary>
/// Вью-модель для <see cref="InputWithDescription"/>
/// </summary>
public partial class InputWithDescriptionViewModel : ReactiveObject
{
    private InputWithDescription _view;
    
    public InputWithDescriptionViewModel(InputWithDescription view)
    {
        _view = view;
    }

    [Reactive] public partial string? Text { get; set; }
    
    [Reactive] public partial string? Description { get; set; }

    [Reactive] public partial ICommand ClickCommand { get; set; }
}
