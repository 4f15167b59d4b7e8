using System.Collections.ObjectModel;
using System.Collections.Specialized;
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
            if (e.NewValue != null)
                helpcontrol.viewModel.Text = (string)e.NewValue;
            else
                helpcontrol.viewModel.Text = string.Empty;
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

        private void HeaderList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            headerTextBlock.Inlines.Clear();
            headerTextBlock.Inlines.AddRange(headerList);
        }
    }
}
