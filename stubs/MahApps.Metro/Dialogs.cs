// Stand-in for MahApps.Metro (not served by any registry here): the dialogs that the eeDrive application uses,
// written in plain WPF from the application's callers. A metro dialog is shown in a window owned by the MetroWindow,
// a modal message in a modal window with the affirmative and negative buttons.
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; } = "OK";

        public string NegativeButtonText { get; set; } = "Cancel";
    }

    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative
    }

    public enum MessageDialogResult
    {
        Canceled = -1,
        Negative = 0,
        Affirmative = 1
    }

    public abstract class BaseMetroDialog : ContentControl
    {
        private readonly TaskCompletionSource<bool> unloaded = new TaskCompletionSource<bool>();

        protected BaseMetroDialog(MetroDialogSettings settings)
        {
            // The settings argument is ignored in this stub, while MahApps applies it to the
            // dialog.
            Unloaded += (sender, e) => unloaded.TrySetResult(true);
        }

        public string Title { get; set; }

        /// <summary>
        /// Completes when the dialog has been hidden
        /// </summary>
        public Task WaitUntilUnloadedAsync()
        {
            return unloaded.Task;
        }
    }

    public class CustomDialog : BaseMetroDialog
    {
        public CustomDialog() : this(null)
        {
        }

        public CustomDialog(MetroDialogSettings settings) : base(settings)
        {
        }
    }

    public static class DialogManager
    {
        public static Task ShowMetroDialogAsync(MetroWindow window, BaseMetroDialog dialog)
        {
            // Here the dialog opens in a separate owned window and the returned task is already
            // complete, while MahApps shows it as an overlay inside the MetroWindow and completes
            // the task once it is shown.
            Window host = new Window
            {
                Owner = window,
                Title = dialog.Title,
                Content = dialog,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            host.Show();
            return Task.CompletedTask;
        }

        public static Task HideMetroDialogAsync(MetroWindow window, BaseMetroDialog dialog)
        {
            // The window argument is ignored here: closing the dialog's host window unloads it,
            // which completes WaitUntilUnloadedAsync, whereas MahApps removes the overlay from the
            // given MetroWindow.
            Window.GetWindow(dialog)?.Close();
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Registers a view model (the dialog context) with the element of the window that shows its dialogs
    /// </summary>
    public static class DialogParticipation
    {
        private static readonly Dictionary<object, DependencyObject> contexts = new Dictionary<object, DependencyObject>();

        public static readonly DependencyProperty RegisterProperty = DependencyProperty.RegisterAttached("Register", typeof(object), typeof(DialogParticipation),
            new PropertyMetadata(null, (d, e) =>
            {
                if (e.OldValue != null)
                {
                    contexts.Remove(e.OldValue);
                }
                if (e.NewValue != null)
                {
                    contexts[e.NewValue] = d;
                }
            }));

        public static void SetRegister(DependencyObject element, object context)
        {
            element.SetValue(RegisterProperty, context);
        }

        public static object GetRegister(DependencyObject element)
        {
            return element.GetValue(RegisterProperty);
        }

        internal static Window GetWindow(object context)
        {
            if (!contexts.TryGetValue(context, out DependencyObject element))
            {
                throw new System.InvalidOperationException("The context is not registered through DialogParticipation.Register");
            }
            return Window.GetWindow(element);
        }
    }

    public class DialogCoordinator
    {
        public static readonly DialogCoordinator Instance = new DialogCoordinator();

        public Task ShowMetroDialogAsync(object context, BaseMetroDialog dialog)
        {
            return DialogManager.ShowMetroDialogAsync((MetroWindow)DialogParticipation.GetWindow(context), dialog);
        }

        public Task HideMetroDialogAsync(object context, BaseMetroDialog dialog)
        {
            return DialogManager.HideMetroDialogAsync((MetroWindow)DialogParticipation.GetWindow(context), dialog);
        }

        /// <summary>
        /// Shows a message in a modal window and returns the button that the user pressed
        /// </summary>
        public MessageDialogResult ShowModalMessageExternal(object context, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            settings = settings ?? new MetroDialogSettings();
            MessageDialogResult result = MessageDialogResult.Canceled;
            // The message appears in a plain WPF window rather than the MahApps-styled external
            // dialog window.
            Window window = new Window
            {
                Owner = DialogParticipation.GetWindow(context),
                Title = title,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            Button affirmative = new Button { Content = settings.AffirmativeButtonText, IsDefault = true, Margin = new Thickness(4) };
            affirmative.Click += (sender, e) => { result = MessageDialogResult.Affirmative; window.Close(); };
            buttons.Children.Add(affirmative);
            if (style == MessageDialogStyle.AffirmativeAndNegative)
            {
                Button negative = new Button { Content = settings.NegativeButtonText, IsCancel = true, Margin = new Thickness(4) };
                negative.Click += (sender, e) => { result = MessageDialogResult.Negative; window.Close(); };
                buttons.Children.Add(negative);
            }

            DockPanel panel = new DockPanel { Margin = new Thickness(12) };
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 400, Margin = new Thickness(4) });
            window.Content = panel;
            window.ShowDialog();
            return result;
        }
    }
}
