/*
 * Manages a whitelist of mail addresses or domains: it loads the entries through the data access
 * service, keeps them in a full list and a filtered view, and tracks one selected entry. The view
 * model is itself the ICommand, so views pass a string parameter and Execute branches on it.
 * Property setters raise change notifications and CanExecuteChanged so that bound controls
 * re-query their enabled state. MailGuardItems stays null until Initialize loads it, and Add and
 * DoFilter read it without a null check. Save validates every entry first and reports the outcome
 * through App.Messenger notifications.
 */
using DorneNia.Container;
using RentaRex.Services;
using RentaRex.ViewModel.Dto;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace RentaRex.ViewModel
{
    [Service(typeof(MailGuardWhitelistViewModel))]
    public class MailGuardWhitelistViewModel : ViewModelBase, ICommand
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Only the one-argument constructor sets this; the parameterless constructor leaves it
        /// null.
        /// </summary>
        private readonly IMailGuardWhitelistDataAccess dataAccess;
        private ObservableCollection<MailGuardWhitelistItemDto> mailGuardItems;
        /// <summary>
        /// Holds either the same instance as mailGuardItems or a new filtered copy of it; Add and
        /// Delete always change mailGuardItems.
        /// </summary>
        private ObservableCollection<MailGuardWhitelistItemDto> filteredMailGuardItems;
        private string filter;
        private MailGuardWhitelistItemDto selectedMailGuardItem;

        public MailGuardWhitelistViewModel()
        {
        }

        public MailGuardWhitelistViewModel(IMailGuardWhitelistDataAccess dataAccess)
        {
            this.dataAccess = dataAccess;
        }

        public ObservableCollection<MailGuardWhitelistItemDto> MailGuardItems
        {
            get => mailGuardItems;
            set
            {
                mailGuardItems = value;
                // Replacing the list resets the selection to its first entry, or to null when it
                // is empty, which also hides the details.
                SelectedMailGuardItem = mailGuardItems.FirstOrDefault();
                RaisePropertyChanged(DorneNia.Reflect.Path<MailGuardWhitelistViewModel>(m => m.MailGuardItems));
                OnCanExecuteChanged();
            }
        }

        public ObservableCollection<MailGuardWhitelistItemDto> FilteredMailGuardItems
        {
            get => filteredMailGuardItems;
            set
            {
                filteredMailGuardItems = value;
                RaisePropertyChanged(DorneNia.Reflect.Path<MailGuardWhitelistViewModel>(m => m.FilteredMailGuardItems));
            }
        }

        public string Filter
        {
            get => filter;
            set
            {
                filter = value;
                RaisePropertyChanged(DorneNia.Reflect.Path<MailGuardWhitelistViewModel>(m => m.Filter));
                OnCanExecuteChanged();
            }
        }

        public bool IsDetailsVisible => SelectedMailGuardItem != null;

        public MailGuardWhitelistItemDto SelectedMailGuardItem
        {
            get => selectedMailGuardItem;
            set
            {
                selectedMailGuardItem = value;
                RaisePropertyChanged(DorneNia.Reflect.Path<MailGuardWhitelistViewModel>(m => m.SelectedMailGuardItem));
                // IsDetailsVisible has no backing field, so its change is raised here whenever the
                // selection changes.
                RaisePropertyChanged(DorneNia.Reflect.Path<MailGuardWhitelistViewModel>(m => m.IsDetailsVisible));
                OnCanExecuteChanged();
            }
        }


        private void GetMailAddressesFromDatabase()
        {
            // Result blocks the calling thread until the data access task completes.
            MailGuardItems =
                new ObservableCollection<MailGuardWhitelistItemDto>(dataAccess.GetMailGuardWhitelistItems().Result);
            // Both properties now reference one collection, so additions show in the view until a
            // filter builds a separate copy.
            FilteredMailGuardItems = MailGuardItems;
        }

        /// <summary>
        /// Any parameter that is not a string, or is an unknown command name, returns false and
        /// disables the bound control.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            if (parameter is string cmd)
            {
                if (cmd == "AddCmd")
                    return true;
                else if (cmd == "DeleteCmd")
                    return SelectedMailGuardItem != null;
                else if (cmd == "SaveCmd")
                    return MailGuardItems != null;
                else if (cmd == "DoFilter")
                    return true;
            }

            return false;
        }

        public void Execute(object parameter)
        {
            // A non-string parameter gives a null cmd, which is logged and matches no branch.
            string cmd = parameter as string;
            Logger.Info("Execution cmd " + cmd);

            if (cmd == "AddCmd")
            {
                MailGuardWhitelistItemDto newItem = new MailGuardWhitelistItemDto();
                MailGuardItems.Add(newItem);
                // Clearing the filter and pointing the view back at the full list makes the new
                // blank entry visible before it is selected.
                Filter = "";
                FilteredMailGuardItems = MailGuardItems;
                SelectedMailGuardItem = newItem;
                OnCanExecuteChanged();
            }
            else if (cmd == "DeleteCmd")
            {
                // Index of the entry just above the deleted one, taken before removal; a deleted
                // first entry gives -1 and the first remaining entry, if any, is selected instead.
                int index = FilteredMailGuardItems.IndexOf(SelectedMailGuardItem) - 1;
                MailGuardItems.Remove(SelectedMailGuardItem);
                Filter = "";
                FilteredMailGuardItems = MailGuardItems;
                if (index >= 0)
                {
                    // For example, deleting the third visible entry gives index 1, so the entry at
                    // position 1 of the list after removal is selected.
                    SelectedMailGuardItem = FilteredMailGuardItems.ElementAt(index);
                }
                else
                {
                    SelectedMailGuardItem = FilteredMailGuardItems.FirstOrDefault();
                }
                OnCanExecuteChanged();
            }
            else if (cmd == "SaveCmd")
            {
                //Validate all elements
                foreach (var mailAddress in MailGuardItems)
                {
                    // Any non-blank validation text counts as a failure. The first invalid entry
                    // stops the save, the full list is shown and that entry is selected, and
                    // nothing is written.
                    if (!string.IsNullOrWhiteSpace(mailAddress.Validate(DorneNia.Reflect.Path<MailGuardWhitelistItemDto>(p => p.MailAddressOrDomain))))
                    {
                        FilteredMailGuardItems = MailGuardItems;
                        App.Messenger.Send(
                            new NotificationMessage("Could not save because of validation errors!"));
                        SelectedMailGuardItem = mailAddress;
                        return;
                    }
                }

                //Save
                try
                {
                    // ToList passes a separate list object, not the observable collection itself.
                    dataAccess.SaveMailGuardWhitelistItems(MailGuardItems.ToList());
                    App.Messenger.Send(new NotificationMessage("Mailboxes were updated sucessfully"));
                }
                catch (Exception ex)
                {
                    // On failure the error is logged and its message is shown, and the edited
                    // entries stay in memory.
                    Logger.Error("Unexpected error when saving secure mailboxes.", ex);
                    App.Messenger.Send(new NotificationMessage(ex.Message));
                }
                // Runs after both success and failure: it clears the filter, shows every entry and
                // selects the first one.
                Filter = "";
                FilteredMailGuardItems = MailGuardItems;
                SelectedMailGuardItem = FilteredMailGuardItems.FirstOrDefault();
            }
            else if (cmd == "DoFilter")
            {
                FilteredMailGuardItems = new ObservableCollection<MailGuardWhitelistItemDto>(
                    MailGuardItems.Where(m => (m.MailAddressOrDomain ?? "").ToString().ToLower().Contains(filter?.ToLower() ?? "")));               
                // Moves the selection to the first match, or to null when nothing matches.
                SelectedMailGuardItem = FilteredMailGuardItems.FirstOrDefault();
            }
        }

        public event EventHandler CanExecuteChanged;

        protected virtual void OnCanExecuteChanged()
        {
            // Copying the delegate to a local keeps a handler removed on another thread from
            // nulling it between the check and the call.
            EventHandler handler = CanExecuteChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }

        public void Initialize()
        {
            // Loads only on the first call, so later calls keep unsaved edits.
            if (mailGuardItems == null)
            {
                GetMailAddressesFromDatabase();
                OnCanExecuteChanged();
            }
        }
    }
}
