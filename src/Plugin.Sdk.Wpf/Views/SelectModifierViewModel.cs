/*
 * Presentation state for SelectModifierDialog: reactive title, text and button label, plus a
 * command that closes the owning dialog.
 */
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Plugin.Sdk.Wpf.Views
{
    public partial class SelectModifierViewModel : ReactiveObject
    {
        public SelectModifierDialog View { get; }
        /// <summary>
        /// ReactiveUI source generators implement these partial properties, which raise change
        /// notifications.
        /// </summary>
        [Reactive] public partial string Title { get; set; }
        [Reactive] public partial string Text { get; set; }
        [Reactive] public partial string ButtonText { get; set; }
        public SelectModifierViewModel(SelectModifierDialog view, string title, string text, string buttonText)
        {
            View = view;
            Title = title;
            Text = text;
            ButtonText = buttonText;
            
            // A null button text is replaced with a fixed default label, so the button is never
            // blank.
            if (buttonText is null)
            {
                ButtonText = "Хорошо";
            }
            else
            {
                ButtonText = buttonText;    
            }
            
        }
        /// <summary>
        /// Each read of this property builds a new command that calls View.Close.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.Create(View.Close);
            

    }
}
