/*
 * Main window; its constructor only builds the content its XAML declares.
 */
using System.Windows;

namespace PipefyAddCompanies.UI.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
