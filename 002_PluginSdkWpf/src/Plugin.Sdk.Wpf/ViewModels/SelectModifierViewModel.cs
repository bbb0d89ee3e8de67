using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Plugin.Sdk.Wpf.Views
{
    public class SelectModifierViewModel : ReactiveObject
    {
        public SelectModifierDialog View { get; }
        [Reactive] public string Title { get; set; }
        [Reactive] public string Text { get; set; }
        [Reactive] public string ButtonText { get; set; }
        public SelectModifierViewModel(SelectModifierDialog view, string title, string text, string buttonText)
        {
            View = view;
            Title = title;
            Text = text;
            ButtonText = buttonText;
            
            if (buttonText is null)
            {
                ButtonText = "Хорошо";
            }
            else
            {
                ButtonText = buttonText;    
            }
            
        }
        public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.Create(View.Close);
            

    }
}
