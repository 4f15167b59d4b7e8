/*
 * Renders a help string written in a small tag markup into a TextBlock, and mirrors a collection
 * of header inlines into a second TextBlock. Setting Text stores the value in a HelpViewModel, the
 * grid's DataContext, and then rebuilds the body inlines from that stored text. Any change to the
 * HeaderList collection rebuilds the header.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// Interaktionslogik für HelpControl.xaml
    /// </summary>
    public partial class HelpControl : UserControl
    {
        private ObservableCollection<Inline> headerList;
        /// <summary>
        /// Only the collection created in the constructor has the CollectionChanged handler
        /// attached; a collection assigned through this setter is not watched.
        /// </summary>
        public ObservableCollection<Inline> HeaderList
        {
            get => headerList;
            set => headerList = value;
        }
        #region Dependency Properties
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(HelpControl), new PropertyMetadata(updateProperty));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void updateProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var helpcontrol = d as HelpControl;
            // Null is stored as an empty string, so showText receives a string; an empty text
            // yields a single empty Run.
            if (e.NewValue != null)
                helpcontrol.viewModel.Text = (string)e.NewValue;
            else
                helpcontrol.viewModel.Text = string.Empty;
            helpcontrol.showText(helpcontrol.viewModel.Text);
        }
        #endregion

        private HelpViewModel viewModel;

        public HelpControl()
        {
            this.headerList = new ObservableCollection<Inline>();
            this.headerList.CollectionChanged += HeaderList_CollectionChanged;
            InitializeComponent();
            viewModel = new HelpViewModel();
            grid.DataContext = viewModel;
        }

        /// <summary>
        /// Shows the help text with its markup as formatting: bold, italic, line breaks and a bullet for each list item
        /// </summary>
        private void showText(string text)
        {
            textBlock.Inlines.Clear();
            bool bold = false;
            bool italic = false;
            // Tags inside the capturing group (b, i, br, li) come back as separate parts, while ul
            // tags and closing li tags are dropped. For example, "a<b>x</b><li>y</li>" splits into
            // "a", "<b>", "x", "</b>", "", "<li>", "y", ""; empty parts become empty Runs.
            foreach (string part in Regex.Split(text, "</?ul>|</li>|(</?[bi]>|<br/>|<li>)"))
            {
                // The bold and italic flags stay set until the matching closing tag, so they apply
                // to every following text run and bullet.
                if (part == "<b>" || part == "</b>")
                {
                    bold = (part == "<b>");
                }
                else if (part == "<i>" || part == "</i>")
                {
                    italic = (part == "<i>");
                }
                else if (part == "<br/>")
                {
                    textBlock.Inlines.Add(new LineBreak());
                }
                else
                {
                    textBlock.Inlines.Add(new Run(part == "<li>" ? "• " : part)
                    {
                        FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
                        FontStyle = italic ? FontStyles.Italic : FontStyles.Normal
                    });
                }
            }
        }

        private void HeaderList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            headerTextBlock.Inlines.Clear();
            headerTextBlock.Inlines.AddRange(headerList);
        }
    }
}
