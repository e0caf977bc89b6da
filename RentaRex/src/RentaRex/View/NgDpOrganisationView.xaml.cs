/*
 * Menu-item user control for organizations, bound to an injected view model that is set as data
 * context before the XAML loads; Initialize delegates to it.
 */
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using DorneNia.Container;
using RentaRex.MainMenu;
using RentaRex.ViewModel;
using log4net;

namespace RentaRex.View
{
  /// <summary>
  /// Interaction logic for NgDpOrganisationView.xaml
  /// </summary>
  [Service(typeof(IMenuItemService))]
  public partial class NgDpOrganisationView : UserControl, IMenuItemService
  {
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private NgDpOrganisationViewModel viewModel;

    public NgDpOrganisationView(NgDpOrganisationViewModel viewModel)
    {
      this.viewModel = viewModel;
      DataContext = viewModel;
      InitializeComponent();
    }

    public int MainId => 2;

    public int SubId => 1;

    public string DisplayName => "Organizations";

    public void Initialize()
    {
      viewModel.Initialize();
    }

    /// <summary>
    /// TextBox Text bindings update their source on lost focus by default, so Enter commits the
    /// typed text to the source at once. A box without a Text binding yields null and is skipped.
    /// </summary>
    private void TextBox_KeyEnterUpdate(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Enter)
      {
        var tBox = (TextBox)sender;
        if (tBox != null)
        {
          var bindingExpression = tBox.GetBindingExpression(TextBox.TextProperty);
          bindingExpression?.UpdateSource();
        }
      }
    }
  }
}
