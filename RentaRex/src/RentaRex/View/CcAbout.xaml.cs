/*
 * Menu-item user control for the about screen. The injected view model becomes the data context
 * before the XAML loads, and Initialize hands setup to that view model.
 */
using System.Windows.Controls;
using DorneNia.Container;
using RentaRex.MainMenu;
using RentaRex.ViewModel;
using log4net;

namespace RentaRex.View
{
  /// <summary>
  ///   Interaction logic for CcAbout.xaml
  /// </summary>
  [Service(typeof(IMenuItemService))]
  public partial class CcAbout : UserControl, IMenuItemService
  {
    CcAboutViewModel viewModel;

    public CcAbout(CcAboutViewModel viewModel)
    {
      this.viewModel = viewModel;
      DataContext = viewModel;
      InitializeComponent();
    }

    public int MainId => 3;

    public int SubId => 0;

    public string DisplayName => "About";

    public void Initialize()
    {
      viewModel.Initialize();
    }
  }
}
