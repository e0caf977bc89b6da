/*
 * Exposes the running assembly's version as a bindable string for an about view; the constructor
 * and Initialize do nothing.
 */
using DorneNia.Container;
using GalaSoft.MvvmLight;
using System;
using System.Reflection;

namespace RentaRex.ViewModel
{
    [Service(typeof(CcAboutViewModel))]
    public class CcAboutViewModel : ViewModelBase
    {
        public CcAboutViewModel()
        {
        }      

        public string Version
        {
            get
            {
                // Reads the version on every get, formatted as dot-separated numbers.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public void Initialize()
        {
        }
    }
}
