/*
 * Builds a not-supported screen whose data context is a fresh view model that wraps the caller's
 * close command, so the markup's bindings read from it.
 */
using BootstrapperUI.ViewModels;
using GalaSoft.MvvmLight.Command;
using System.Windows.Controls;

namespace BootstrapperUI.Views
{
    /// <summary>
    /// Interaction logic for NotSupportedView.xaml
    /// </summary>
    public partial class NotSupportedView : UserControl
    {
        public NotSupportedView(RelayCommand closeCommand)
        {
            var vm = new NotSupportedVM(closeCommand);
            DataContext = vm;
            InitializeComponent();
        }
    }
}
