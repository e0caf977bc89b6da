/*
 * Holds the organisation list behind an organisation-editing view and acts as one ICommand whose
 * string parameter picks the action. Initialize loads secure mailbox addresses and organisations
 * through the data-access service, rebuilding each organisation and its contact points as DTOs
 * tied back to this view model, and selects the first one. The command handlers add, remove,
 * refresh contact points and save the whole list. Refresh and save run as tasks with IsViewEnabled
 * false until a continuation sets it back. Initialize fills secureMailboxAddresses, which later
 * contact points and service calls receive.
 */
using DorneNia;

using DorneNia.Container;

using RentaRex.Services;
using RentaRex.ViewModel.Dto;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;

using log4net;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace RentaRex.ViewModel
{
  [Service(typeof(NgDpOrganisationViewModel))]
  public class NgDpOrganisationViewModel : ViewModelBase, ICommand
  {
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly INgDpDataAccess ngDpDataAccess;

    private List<string> secureMailboxAddresses;
    private NgDpOrganisationDto selectedOrganisation;
    private bool isViewEnabled;
    private ObservableCollection<NgDpOrganisationDto> organisations = new ObservableCollection<NgDpOrganisationDto>();

    public NgDpOrganisationViewModel(INgDpDataAccess ngDpDataAccess)
    {
      this.ngDpDataAccess = ngDpDataAccess;

      this.IsViewEnabled = true;
      // Read once for binding, while CanExecute asks the service again on every query.
      this.SupportsGeneralNgDpConfiguration = ngDpDataAccess.SupportsGeneralNgDpConfiguration();
    }

    public bool SupportsGeneralNgDpConfiguration { get; }

    public bool EditDetailsEnabled => this.SelectedOrganisation != null;

    public bool IsViewEnabled
    {
      get { return this.isViewEnabled; }
      set
      {
        this.isViewEnabled = value;

        // Without a running Application, for example in tests, the notifications fire at once.
        // Otherwise they are queued on the dispatcher at Background priority, so setting the flag
        // from a task continuation still notifies on the UI thread.
        if (Application.Current == null || Application.Current.Dispatcher == null)
        {
          this.RaisePropertyChanged(Reflect.Path<NgDpOrganisationViewModel>(m => m.IsViewEnabled));
          this.RaisePropertyChanged(Reflect.Path<NgDpOrganisationViewModel>(m => m.TaskIsBeingProcessed));
        }
        else
        {
          Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
          {
            this.RaisePropertyChanged(Reflect.Path<NgDpOrganisationViewModel>(m => m.IsViewEnabled));
            this.RaisePropertyChanged(Reflect.Path<NgDpOrganisationViewModel>(m => m.TaskIsBeingProcessed));
          }));
        }
      }
    }

    /// <summary>
    /// Raised together with IsViewEnabled, because it is always the inverse of that flag.
    /// </summary>
    public bool TaskIsBeingProcessed => !this.isViewEnabled;

    public ObservableCollection<NgDpOrganisationDto> Organisations
    {
      get { return this.organisations; }
      set
      {
        this.organisations = value;

        this.RaisePropertyChanged(Reflect.Path<NgDpOrganisationViewModel>(m => m.Organisations));

        // Replacing the whole collection can change command availability, so bound controls are
        // told to query CanExecute again.
        this.OnCanExecuteChanged();
      }
    }

    public NgDpOrganisationDto SelectedOrganisation
    {
      get { return this.selectedOrganisation; }
      set
      {
        this.selectedOrganisation = value;
        this.RaisePropertyChanged(Reflect.Path<NgDpOrganisationViewModel>(m => m.SelectedOrganisation));
        this.RaisePropertyChanged(Reflect.Path<NgDpOrganisationViewModel>(m => m.EditDetailsEnabled));

        // Back, Forward, Delete and Update all depend on the selection, so their state is
        // refreshed here.
        this.OnCanExecuteChanged();
      }
    }

    private void GetOrganisationsFromDatabase()
    {
      try
      {
        // Result blocks until each task finishes, and a failure arrives as an exception that the
        // catch below logs and reports.
        this.secureMailboxAddresses = this.ngDpDataAccess.GetAllSecureMailboxAddresses().Result;

        List<NgDpOrganisationDto> organisations = this.ngDpDataAccess.GetNgDpOrganisations(this.secureMailboxAddresses).Result;

        this.Organisations = new ObservableCollection<NgDpOrganisationDto>(organisations.Select(
          o =>
          {
            // Each organisation is copied into a new DTO owned by this view model, and a null
            // ContactPoints list stays null. Sorting gives the contact point whose id equals the
            // Cvr the key "1" and every other point "2" plus its name. For Cvr "100" with points
            // ("100", Main), ("7", Beta) and ("8", Alpha), the order is Main, Alpha, Beta.
            NgDpOrganisationDto retVal =
              new NgDpOrganisationDto(this)
              {
                Cvr = o.Cvr,
                Name = o.Name,
                ForcedLabelAsSender = o.ForcedLabelAsSender,
                IsPrivateCompany = o.IsPrivateCompany,
                ReceiverSystemApiKey = o.ReceiverSystemApiKey,
                SenderSystemApiKey = o.SenderSystemApiKey,
                ContactPoints = o.ContactPoints?.Select(
                  c =>
                    new ContactPointDto(this.secureMailboxAddresses)
                    {
                      ContactPointId = c.ContactPointId,
                      Name = c.Name,
                      Active = c.Active,
                      IsVisible = c.IsVisible,
                      SecureMailBoxMailAddress = c.SecureMailBoxMailAddress,
                      ActiveInIxnebex = c.ActiveInIxnebex,
                      ContactGroups = c.ContactGroups
                    }).OrderBy(c => c.ContactPointId == o.Cvr ? "1" : "2" + c.Name).ToList()
              };

            return retVal;
          }));

        // Null when nothing was loaded, which leaves EditDetailsEnabled false.
        this.SelectedOrganisation = this.Organisations.FirstOrDefault();
      }
      catch (Exception e)
      {
        Logger.Error("Unexpected error when extracting NgDP organisations.", e);
        App.Messenger.Send<NotificationMessage>(new NotificationMessage("Unexpected error when extracting NgDP organisations: " + e.Message));
      }
    }

    public bool CanExecute(object parameter)
    {
      switch (parameter as string)
      {
        case "BackListCmd":
          // Comparing with true turns the null from an empty selection into false.
          return this.selectedOrganisation?.ContactpointsInListBackVisible == true;
        case "ForwardListCmd":
          return this.selectedOrganisation?.ContactpointsInListForwardVisible == true;
        case "AddCmd":
          return this.ngDpDataAccess.SupportsGeneralNgDpConfiguration();
        case "DeleteCmd":
          return this.SelectedOrganisation != null && this.ngDpDataAccess.SupportsGeneralNgDpConfiguration();
        case "UpdateCmd":
          // Update needs a Cvr. A sender key is required only when general configuration is
          // supported. A blank name is allowed for a public company.
          return this.SelectedOrganisation != null
            && !string.IsNullOrWhiteSpace(this.SelectedOrganisation.Cvr)
            && (!String.IsNullOrWhiteSpace(this.SelectedOrganisation.SenderSystemApiKey) || !this.ngDpDataAccess.SupportsGeneralNgDpConfiguration())
            && (!string.IsNullOrWhiteSpace(SelectedOrganisation.Name) || SelectedOrganisation.IsPublicCompany)
          ;
        case "SaveCmd":
          // Save is offered even when the list is empty.
          return true;
        default:
          return false;
      }
    }

    public void Execute(object parameter)
    {
      string cmd = parameter as string;

      // A parameter that is not a string gives null, which matches no case and does nothing.
      Logger.Info("Execution cmd " + cmd);

      switch (cmd)
      {
        case "BackListCmd":
          this.selectedOrganisation?.BackButtonClicked();
          break;
        case "ForwardListCmd":
          this.selectedOrganisation?.ForwardButtonClicked();
          break;
        case "AddCmd":
          // Setting the selection raises CanExecuteChanged, so Update becomes available once the
          // new entry has its required fields.
          NgDpOrganisationDto org = new NgDpOrganisationDto(this);
          this.Organisations.Add(org);

          this.SelectedOrganisation = org;
          break;
        case "DeleteCmd":
          // The removal goes through the collection rather than the setter, so
          // SelectedOrganisation is left unchanged.
          this.Organisations.Remove(this.SelectedOrganisation);
          break;
        case "UpdateCmd":
          try
          {
            this.IsViewEnabled = false;
            // A private company gets one contact point built from its own name and Cvr without
            // calling the service, so the view is enabled again at once.
            if (this.SelectedOrganisation.IsPrivateCompany)
            {
              this.SelectedOrganisation.ContactPoints = new List<ContactPointDto>()
              {
                new ContactPointDto(this.secureMailboxAddresses)
                {
                  Name = this.SelectedOrganisation.Name,
                  ContactPointId = this.SelectedOrganisation.Cvr,
                  Active = true,
                  IsVisible = true,
                  ActiveInIxnebex = true,
                }
              };
              this.IsViewEnabled = true;
            }
            else
            {
              // The continuation runs whether the task succeeds or fails, so it is the single
              // place where the view is unlocked for this path.
              this.ngDpDataAccess.UpdateContactPointsFromNgDp(this.SelectedOrganisation, this.secureMailboxAddresses).ContinueWith(o =>
                {
                  try
                  {
                    // Wait rethrows a fault as an AggregateException, so the message shown is
                    // taken from its InnerException when one exists.
                    o.Wait();
                  }
                  catch (Exception e)
                  {
                    Logger.Error("Error retrieving CVR details", e);
                    this.IsViewEnabled = true;
                    App.Messenger.Send<NotificationMessage>(new NotificationMessage(e.InnerException?.Message ?? e.Message));
                  }
                  // Reached after success and after the catch alike, so the view is always
                  // re-enabled once the task ends.
                  this.IsViewEnabled = true;
                }
                );
            }
          }
          catch (Exception e)
          {
            // Handles exceptions thrown while starting the update, before any continuation exists.
            Logger.Error("Unexpected error retrieving organisation detalis.", e);
            this.IsViewEnabled = true;
            App.Messenger.Send<NotificationMessage>(new NotificationMessage(e.InnerException?.Message ?? e.Message));
          }
          break;
        case "SaveCmd":
          try
          {
            this.IsViewEnabled = false;

            // ToList passes a new list, so later edits to the observable collection do not change
            // what is being saved.
            this.ngDpDataAccess.SaveNgDpOrganisations(this.organisations.ToList()).ContinueWith(
              t =>
              {
                try
                {
                  t.Wait();
                  // Sent only when Wait returned without throwing.
                  App.Messenger.Send<NotificationMessage>(new NotificationMessage("Organisations were updated sucessfully"));
                }
                catch (Exception e)
                {
                  Logger.Error("Unexpected error when saving Organisations.", e);
                  this.IsViewEnabled = true;
                  App.Messenger.Send<NotificationMessage>(new NotificationMessage(e.InnerException?.Message ?? e.Message));
                }

                // Runs on both the success path and the error path of the continuation.
                this.IsViewEnabled = true;
              });
          }
          catch (Exception e)
          {
            // Handles failures that occur before the save task is created, so the view is not left
            // disabled.
            this.IsViewEnabled = true;
            Logger.Error("Unexpected error when saving Organisations.", e);
            App.Messenger.Send<NotificationMessage>(new NotificationMessage(e.InnerException?.Message ?? e.Message));
          }
          break;
      }
    }

    public event EventHandler CanExecuteChanged;

    public virtual void OnCanExecuteChanged()
    {
      // Bound buttons call CanExecute again with their own command names when this event fires.
      this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Initialize()
    {
      // Loading errors are logged and sent as notifications rather than thrown, so the call below
      // still runs.
      this.GetOrganisationsFromDatabase();

      this.OnCanExecuteChanged();
    }
  }
}
