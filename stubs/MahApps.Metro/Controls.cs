// Stand-in for MahApps.Metro (not served by any registry here): the window, flyout and hamburger menu that the
// eeDrive application uses, written in plain WPF from the application's callers.
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls.Dialogs")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A window that shows metro dialogs
    /// </summary>
    public class MetroWindow : Window
    {
        public MetroDialogSettings MetroDialogOptions { get; } = new MetroDialogSettings();
    }

    /// <summary>
    /// Content that is shown while IsOpen is set
    /// </summary>
    public class Flyout : ContentControl
    {
        /// <summary>
        /// Opening only toggles Visibility in this stub, while the MahApps flyout also slides in
        /// from the side set by its Position and shows a header and a close button.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(Flyout),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((Flyout)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public Flyout()
        {
            Visibility = Visibility.Collapsed;
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }
    }

    /// <summary>
    /// An entry of the hamburger menu
    /// </summary>
    public class HamburgerMenuItem
    {
        public string Label { get; set; }

        public object Tag { get; set; }
    }

    public class HamburgerMenuItemInvokedEventArgs : EventArgs
    {
        public HamburgerMenuItemInvokedEventArgs(object invokedItem)
        {
            InvokedItem = invokedItem;
        }

        public object InvokedItem { get; }
    }

    /// <summary>
    /// A list of items beside the content; picking an item raises ItemInvoked
    /// </summary>
    public class HamburgerMenu : DockPanel
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(nameof(SelectedIndex), typeof(int), typeof(HamburgerMenu),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((HamburgerMenu)d).itemList.SelectedIndex = (int)e.NewValue));

        private readonly ListBox itemList = new ListBox { DisplayMemberPath = nameof(HamburgerMenuItem.Label) };

        private readonly ContentControl contentControl = new ContentControl();

        public event EventHandler<HamburgerMenuItemInvokedEventArgs> ItemInvoked;

        public HamburgerMenu()
        {
            SetDock(itemList, Dock.Left);
            Children.Add(itemList);
            Children.Add(contentControl);
            // ItemInvoked fires on any selection change here, including one made through
            // SelectedIndex or ItemsSource, unlike MahApps, which raises it when the user clicks
            // an item.
            itemList.SelectionChanged += (sender, e) =>
            {
                SelectedIndex = itemList.SelectedIndex;
                if (itemList.SelectedItem != null)
                {
                    ItemInvoked?.Invoke(this, new HamburgerMenuItemInvokedEventArgs(itemList.SelectedItem));
                }
            };
        }

        public IEnumerable ItemsSource
        {
            get => itemList.ItemsSource;
            set
            {
                itemList.ItemsSource = value;
                itemList.SelectedIndex = SelectedIndex;
            }
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public object Content
        {
            get => contentControl.Content;
            set => contentControl.Content = value;
        }

        public DataTemplateSelector ContentTemplateSelector
        {
            get => contentControl.ContentTemplateSelector;
            set => contentControl.ContentTemplateSelector = value;
        }
    }
}
