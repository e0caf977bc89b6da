using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace SydaFen.ViewModel;

/// <summary>
/// This class contains static references to all the view models in the
/// application and provides an entry point for the bindings.
/// <para>
/// See http://www.mvvmlight.net
/// </para>
/// </summary>
public class ViewModelLocator
{
    /// <summary>
    /// Initializes a new instance of the ViewModelLocator class.
    /// </summary>
    public ViewModelLocator()
    {
        // Routes ServiceLocator lookups to the SimpleIoc default container, so this must run
        // before Main is read.
        ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

        // Registered once here; Main then resolves the same instance on every read.
        SimpleIoc.Default.Register<MainViewModel>();
    }
    public MainViewModel Main
    {
        get
        {
            return ServiceLocator.Current.GetInstance<MainViewModel>();
        }
    }
    public static void Cleanup()
    {
    }
}
