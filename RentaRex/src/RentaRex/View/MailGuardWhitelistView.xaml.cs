/*
 * Menu-item user control for the mail guard whitelist, bound to an injected view model that is set
 * as data context before the XAML loads. Initialize delegates to the view model. A key handler
 * lets the Return key run the view model's DoFilter command by name.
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
  /// Interaction logic for MailGuardWhitelistView.xaml
  /// </summary>
  [Service(typeof(IMenuItemService))]
  public partial class MailGuardWhitelistView : UserControl, IMenuItemService
  {
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly MailGuardWhitelistViewModel viewModel;

    public MailGuardWhitelistView(MailGuardWhitelistViewModel viewModel)
    {
      this.viewModel = viewModel;
      DataContext = viewModel;
      InitializeComponent();
    }

    public int MainId => 1;

    public int SubId => 5;

    public string DisplayName => "Mail guard whitelist";

    public void Initialize()
    {
      viewModel.Initialize();
    }

    /// <summary>
    /// Only Return triggers filtering; every other key passes through untouched.
    /// </summary>
    private void UIElement_OnKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return || e.Key == Key.Return) viewModel.Execute("DoFilter");
    }
  }
}
