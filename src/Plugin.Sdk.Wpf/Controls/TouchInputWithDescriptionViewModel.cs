/*
 * Holds the state behind TouchInputWithDescription: the text, the caption, the length counter and
 * the clear and edit commands. Edit asks the ViewManager for keyboard input on a task-pool thread
 * and writes the result back through the view's Dispatcher. ClearText empties Text the same way.
 * Any change to IsCountable, MaxSize or Text recomputes CountText in OnTextChange.
 */
namespace Plugin.Sdk.Wpf.Controls
{
    using System;
    using System.Reactive;
    using System.Reactive.Linq;

    using Extensions;
    using ReactiveUI;
    using ReactiveUI.SourceGenerators;
    using Resto.Front.Api.UI;

    public partial class TouchInputWithDescriptionViewModel : ReactiveObject
    {
        /// <summary>
        /// Used only for its Dispatcher, so that property writes from background tasks happen on
        /// the UI thread.
        /// </summary>
        private readonly TouchInputWithDescription _view;


        [Reactive]
        public partial string Text { get; set; }

        [Reactive]
        public partial string Description { get; set; }

        [Reactive]
        public partial string CountText { get; set; }

        [Reactive]
        public partial bool IsCleanable { get; set; }

        [Reactive]
        public partial bool IsCountable { get; set; }

        [Reactive]
        public partial int MaxSize { get; set; }

        public IViewManager ViewManager { get; set; }

        public ReactiveCommand<Unit, Unit> ClearTextCommand { get; }

        public ReactiveCommand<Unit, Unit> EditCommand { get; }

        public IObservable<bool> CanClearPromocodeObservable { get; }


        public TouchInputWithDescriptionViewModel(TouchInputWithDescription view)
        {
            this._view = view;
            // Clear is enabled only when IsCleanable is true and Text is non-empty, as decided by
            // CanClearText.
            this.CanClearPromocodeObservable = this.WhenAnyValue(x => x.IsCleanable, x => x.Text, this.CanClearText);

            this.ClearTextCommand = ReactiveCommand
                .CreateFromObservable(this.ClearText, this.CanClearPromocodeObservable);

            this.EditCommand = ReactiveCommand.CreateFromObservable(this.Edit);

            var disposable = new System.Reactive.Disposables.CompositeDisposable();
            disposable.Add(this.WhenAnyValue(vm => vm.IsCountable, vm => vm.MaxSize, vm => vm.Text)
                .Subscribe(this.OnTextChange));

            // Exceptions from ClearTextCommand are observed and ignored here, so they do not reach
            // ReactiveUI's default exception handler.
            disposable.Add(this.ClearTextCommand.ThrownExceptions
                .Subscribe(ex => { }));
        }

        public IObservable<Unit> ClearText()
        {
            return Observable.StartAsync(() => System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                this._view.Dispatcher.Invoke(() => { this.Text = string.Empty; });
            }), RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> Edit()
        {
            return Observable.StartAsync(() => System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (this.ViewManager != null)
                {
                    // A MaxSize of zero or less means no limit: MaxSize 0 passes int.MaxValue, and
                    // MaxSize 6 passes 6.
                    int maxSize = this.MaxSize > 0 ? this.MaxSize : int.MaxValue;
                    string result = this.ViewManager.FromKeyboard(
                        this.Description,
                        this.Text,
                        true,
                        maxSize,
                        false,
                        false);

                    // The keyboard result replaces Text on the UI thread, even when it is
                    // unchanged; through the bindings this also updates the counter and the view's
                    // Text.
                    this._view.Dispatcher.Invoke(() => { this.Text = result; });
                }
            }), RxApp.MainThreadScheduler);
        }

        public bool CanClearText(bool isCleanable, string text)
        {
            if (!isCleanable)
            {
                return false;
            }

            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// With counting on, text "abc" gives "3/20" when MaxSize is 20 and "3" when MaxSize is 0,
        /// and null or empty text gives an empty string; with counting off the result is an empty
        /// string.
        /// </summary>
        private void OnTextChange((bool isCountable, int maxSize, string text) arg)
        {
            // Each branch writes through the Dispatcher because the change that triggers this can
            // come from a background task.
            if (arg.isCountable)
            {
                int textLength = arg.text?.Length ?? 0;
                if (textLength <= 0)
                {
                    this._view.Dispatcher.Invoke(() => { this.CountText = string.Empty; });
                }
                else if (arg.maxSize > 0)
                {
                    this._view.Dispatcher.Invoke(() =>
                    {
                        this.CountText = string.Format("{0}/{1}", textLength, arg.maxSize);
                    });
                }
                else
                {
                    this._view.Dispatcher.Invoke(() => { this.CountText = string.Format("{0}", textLength); });
                }
            }
            else
            {
                this._view.Dispatcher.Invoke(() => { this.CountText = string.Empty; });
            }
        }
    }
}
