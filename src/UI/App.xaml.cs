using System.Windows;

namespace PipefyAddCompanies.UI;
public partial class App : Application
{
}
