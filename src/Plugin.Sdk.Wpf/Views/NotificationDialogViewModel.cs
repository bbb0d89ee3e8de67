/*
 * Holds the text shown by NotificationDialog and a command that closes that dialog through the
 * view reference it keeps.
 */
using System.Reactive;
using System.Windows.Controls;
using Plugin.Sdk.Wpf.Controls;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Control = System.Windows.Controls.Control;

namespace Plugin.Sdk.Wpf.Views;

public partial class NotificationDialogViewModel : ReactiveObject
{
    public NotificationDialogViewModel(NotificationDialog view,
        string title,
        string text,
        string? buttonText)
    {
        View = view;
        Title = title;
        Text = text;
        // A missing button label falls back to a fixed default string.
        ButtonText = buttonText ?? "Хорошо";
    }

    public NotificationDialog View { get; }

    [Reactive] public partial string Title { get; set; }

    [Reactive] public partial string Text { get; set; }

    [Reactive] public partial string? ButtonText { get; set; }

    /// <summary>
    /// The expression body builds a new command on each read. Each one calls Close on the dialog.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.Create(View.Close);
}
