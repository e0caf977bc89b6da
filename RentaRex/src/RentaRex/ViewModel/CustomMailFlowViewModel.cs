/*
 * Backs an editor for a list of mail addresses or domains, each tagged with a flow type (Internal,
 * ForcedTls or AssumeTlsTrue), which is loaded from and saved through an injected data-access
 * service. The view model is its own ICommand: each button passes a command name as a string,
 * CanExecute decides from that name whether the button is enabled, and Execute dispatches on it in
 * one switch. The full list lives in CustomMailFlowItems, and the grid shows
 * FilteredCustomMailFlowItems, which most commands reset to that same instance after clearing
 * Filter; only DoFilter builds a separate filtered copy. Initialize performs the first load, which
 * the list-based commands rely on. Saving runs asynchronously and clears IsViewEnabled while it
 * runs, and each import replaces only the entries of one type with those read from a
 * header-checked text file.
 */
using DorneNia;
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Extensions;
using DorneNia.Types;
using RentaRex.Services;
using RentaRex.ViewModel.Dto;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace RentaRex.ViewModel
{
    [Service(typeof(CustomMailFlowViewModel))]
    public class CustomMailFlowViewModel : ViewModelBase, ICommand
    {
        /// <summary>
        /// The logger is named after the declaring type, found by reflection, so log entries carry
        /// this class's name.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Stays null when the parameterless design-data constructor is used, so loading and saving
        /// need the constructor that takes the service.
        /// </summary>
        private readonly ICustomMailFlowDataAccess dataAccess;
        /// <summary>
        /// Full, unfiltered list; null until Initialize loads it. It is the source for saving,
        /// exporting and filtering.
        /// </summary>
        private ObservableCollection<CustomMailFlowDto> customMailFlowItems;
        /// <summary>
        /// List the grid binds to. After most commands it is the same instance as the full list, so
        /// adding to or removing from one changes both; DoFilter replaces it with a separate copy.
        /// </summary>
        private ObservableCollection<CustomMailFlowDto> filteredCustomMailFlowItems;
        /// <summary>
        /// Current filter text. DoFilter reads this field directly, and setting the property alone
        /// does not re-filter the grid.
        /// </summary>
        private string filter;
        private CustomMailFlowDto selectedCustomMailFlowItem;
        /// <summary>
        /// Starts true so that the view is usable before any save has run.
        /// </summary>
        private bool isViewEnabled = true;

        public CustomMailFlowViewModel()
        { /* Used as design data */ }

        public CustomMailFlowViewModel(ICustomMailFlowDataAccess dataAccess)
        {
            this.dataAccess = dataAccess;
        }

        /// <summary>
        /// False while a save is in progress; the view binds its enabled state to this property and
        /// its busy indicator to TaskIsBeingProcessed.
        /// </summary>
        public bool IsViewEnabled
        {
            get { return isViewEnabled; }
            set
            {
                isViewEnabled = value;

                // The setter is also called from the save continuation, which may run off the UI
                // thread, so the notifications are posted to the application dispatcher at
                // background priority; they are raised after the field has already changed.
                if (Application.Current != null && Application.Current.Dispatcher != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                        new Action(() =>
                        {
                            // TaskIsBeingProcessed is derived from the same field and has no
                            // setter, so its change must be announced here as well.
                            RaisePropertyChanged(Reflect.Path<CustomMailFlowViewModel>(m => m.IsViewEnabled));
                            RaisePropertyChanged(Reflect.Path<CustomMailFlowViewModel>(m => m.TaskIsBeingProcessed));
                        }));
                }
                else
                {
                    // Without a running WPF application, for example in design mode, the
                    // notifications are raised directly on the calling thread.
                    RaisePropertyChanged(Reflect.Path<CustomMailFlowViewModel>(m => m.IsViewEnabled));
                    RaisePropertyChanged(Reflect.Path<CustomMailFlowViewModel>(m => m.TaskIsBeingProcessed));
                }

            }
        }

        public bool TaskIsBeingProcessed
        {
            // Always the inverse of IsViewEnabled.
            get { return !isViewEnabled; }
        }

        /// <summary>
        /// Replacing the list also moves the selection to its first entry, or to null when the list
        /// is empty; the value must not be null, because FirstOrDefault is called on it.
        /// </summary>
        public ObservableCollection<CustomMailFlowDto> CustomMailFlowItems
        {
            get { return customMailFlowItems; }
            set
            {
                customMailFlowItems = value;

                SelectedCustomMailFlowItem = customMailFlowItems.FirstOrDefault();
                RaisePropertyChanged(Reflect.Path<CustomMailFlowViewModel>(m => m.CustomMailFlowItems));

                // SaveCmd is only enabled while a list is assigned, so buttons must re-query their
                // state.
                OnCanExecuteChanged();
            }
        }

        /// <summary>
        /// Assigning this collection shows it as it is; no filter is applied here.
        /// </summary>
        public ObservableCollection<CustomMailFlowDto> FilteredCustomMailFlowItems
        {
            get { return filteredCustomMailFlowItems; }
            set
            {
                filteredCustomMailFlowItems = value;
                RaisePropertyChanged(Reflect.Path<CustomMailFlowViewModel>(m => m.FilteredCustomMailFlowItems));
            }
        }

        public string Filter
        {
            get { return filter; }
            set
            {
                // Commands set this to an empty string to clear the filter box before they show
                // the full list again.
                filter = value;
                RaisePropertyChanged(Reflect.Path<CustomMailFlowViewModel>(m => m.Filter));
                OnCanExecuteChanged();
            }
        }

        /// <summary>
        /// The details panel is shown only while an entry is selected.
        /// </summary>
        public bool IsDetailsVisible
        {
            get { return SelectedCustomMailFlowItem != null; }
        }

        public CustomMailFlowDto SelectedCustomMailFlowItem
        {
            get { return selectedCustomMailFlowItem; }
            set
            {
                selectedCustomMailFlowItem = value;
                RaisePropertyChanged(Reflect.Path<CustomMailFlowViewModel>(m => m.SelectedCustomMailFlowItem));
                RaisePropertyChanged(Reflect.Path<CustomMailFlowViewModel>(m => m.IsDetailsVisible));
                // DeleteCmd depends on having a selection, so buttons must re-query their state.
                OnCanExecuteChanged();
            }
        }

        /// <summary>
        /// Waits synchronously for the async query through Result, then maps each record to a DTO
        /// with Changed set to false. The DTOs are sorted by the numeric value of the flow type and
        /// then alphabetically by address.
        /// </summary>
        private void GetDataFromDatabase()
        {
            CustomMailFlowItems = new ObservableCollection<CustomMailFlowDto>(
                dataAccess.GetCustomMailFlowItems().Result
                .Select(i => new CustomMailFlowDto()
                {
                    MailAddressOrDomain = i.MailAddressOrDomain,
                    MailFlowType = i.MailFlowType,
                    Changed = false,
                }).OrderBy(i => i.MailFlowType)
                .ThenBy(i => i.MailAddressOrDomain));

            // The grid shows the full list itself, not a copy.
            FilteredCustomMailFlowItems = CustomMailFlowItems;
        }

        /// <summary>
        /// Unknown command names return false, and so do null or non-string parameters, because the
        /// as-cast yields null and no case matches it.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            switch (parameter as string)
            {
                case "AddCmd":
                    return true;
                case "DeleteCmd":
                    // Deleting needs a selected entry to remove.
                    return SelectedCustomMailFlowItem != null;
                case "SaveCmd":
                    // Saving needs a loaded list; the field is checked here and not the property.
                    return customMailFlowItems != null;
                case "ImportInternalCmd":
                    return true;
                case "ExportInternalCmd":
                    return true;
                case "ImportForcedTlsCmd":
                    return true;
                case "ExportForcedTlsCmd":
                    return true;
                case "ImportAssumeTlsTrueCmd":
                    return true;
                case "ExportAssumeTlsTrueCmd":
                    return true;
                case "DoFilter":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Runs the command named by the string parameter. Every branch that changes the list ends
        /// by clearing the filter and showing the full list, so the grid never keeps a stale
        /// filtered copy.
        /// </summary>
        public void Execute(object parameter)
        {
            string cmd = parameter as string;

            Logger.Info($"Execution cmd {cmd}");

            switch (cmd)
            {
                case "AddCmd":
                    {
                        // New entries start empty and are marked as changed; validation on save
                        // will stop on them until an address is filled in.
                        var item = new CustomMailFlowDto();
                        item.Changed = true;
                        CustomMailFlowItems.Add(item);
                        // The filter is cleared and the full list is shown so that the new row is
                        // visible even when a filter was active.
                        Filter = "";
                        FilteredCustomMailFlowItems = CustomMailFlowItems;
                        SelectedCustomMailFlowItem = item;
                        OnCanExecuteChanged();
                        break;
                    }
                case "DeleteCmd":
                    {
                        // Index is taken from the filtered list before the item is removed and the
                        // filter is cleared, so it is only an approximation in the full list
                        // afterwards. Subtracting one selects the entry above the deleted one;
                        // when the first row is deleted the index is -1 and the first remaining
                        // entry, if any, is selected instead.
                        var currentIndex = FilteredCustomMailFlowItems.IndexOf(SelectedCustomMailFlowItem) - 1; 

                        // Removal happens in the full list; when the grid shows the same instance
                        // the row disappears from it too.
                        CustomMailFlowItems.Remove(SelectedCustomMailFlowItem);
                        Filter = "";
                        FilteredCustomMailFlowItems = CustomMailFlowItems;

                        // Guard needed because ElementAt throws on a negative index; when the
                        // deleted row was at the top, the first remaining entry is selected.
                        if (currentIndex >= 0)
                            SelectedCustomMailFlowItem = FilteredCustomMailFlowItems.ElementAt(currentIndex);
                        else
                            SelectedCustomMailFlowItem = FilteredCustomMailFlowItems.FirstOrDefault();

                        OnCanExecuteChanged();
                        break;
                    }
                case "SaveCmd":
                    {
                        // Any answer other than Yes leaves the list untouched and sends nothing to
                        // the data-access service.
                        if (MessageBox.Show(
                                  "IMPORTANT:\r\n\r\nEntries of the type \"Internal\" are ONLY for mail domains inside your own Exchange organization. Valid entries are ONLY domains and not individual mail addresses.\r\n\r\nEntries of type \"ForcedTls\" will disable SMIME and Tunnelmail and always send only as ForcedTls. Valid entries are mail domains and individual mail addresses.\r\n\r\nEntries of type \"AssumeTlsTrue\" will keep SMIME and Tunnelmail enabled but assume TLS is possible without performing TLS lookup. Valid entries are ONLY domains and not individual mail addresses.\r\n\r\nIf you have questions please contact IXNEBEX Servicecenter.\r\n\r\nDo you wish to continue anyway and save changes ?",
                                  "Are you sure you want save changes?",
                                  MessageBoxButton.YesNo,
                                  MessageBoxImage.Question) != MessageBoxResult.Yes)
                            break;

                        // test if we can validate all entries
                        foreach (CustomMailFlowDto item in CustomMailFlowItems)
                        {
                            // Stops at the first entry whose Validate returns a non-blank message
                            // for the address property. The full list is then shown, that entry is
                            // selected so the user can see it, and nothing is saved.
                            if (!string.IsNullOrWhiteSpace(item.Validate(Reflect.Path<CustomMailFlowDto>(p => p.MailAddressOrDomain))))
                            {
                                FilteredCustomMailFlowItems = CustomMailFlowItems;
                                App.Messenger.Send(new NotificationMessage("Could not save because of validation errors!"));
                                SelectedCustomMailFlowItem = item;
                                return;
                            }

                        }

                        try
                        {
                            // The view is disabled before the call starts and is enabled again in
                            // the continuation once the task finishes.
                            IsViewEnabled = false;
                            // The whole list is sent, unchanged entries included, so the stored
                            // set is replaced with exactly what the editor holds.
                            dataAccess
                                .SaveCustomMailFlowItems(CustomMailFlowItems.Select(i => new CustomMailFlow()
                                {
                                    MailAddressOrDomain = i.MailAddressOrDomain,
                                    MailFlowType = i.MailFlowType,
                                }).ToList())
                                .ContinueWith(o =>
                                {
                                    try
                                    {
                                        // Wait rethrows a faulted task as an AggregateException,
                                        // so the handler below reports the inner exception's
                                        // message when there is one.
                                        o.Wait();

                                        App.Messenger.Send(new NotificationMessage("CustomMailFlow items were updated sucessfully"));

                                        // Changed flags are cleared only after the save has
                                        // succeeded, so entries keep their marks after a failure.
                                        CustomMailFlowItems.ForEach(c => c.Changed = false);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error("Error saving CustomMailFlow items", ex);
                                        IsViewEnabled = true;
                                        App.Messenger.Send(new NotificationMessage(ex.InnerException?.Message ?? ex.Message));
                                    }

                                    // Reached after both the success path and the catch block, so
                                    // the view is enabled again whatever the outcome.
                                    IsViewEnabled = true;
                                });
                        }
                        catch (Exception ex)
                        {
                            // Handles exceptions raised synchronously while the save is being
                            // started, such as those thrown from the mapping or thrown by the
                            // data-access call before it returns a task.
                            Logger.Error("Unexpected error when saving secure mailboxes.", ex);
                            IsViewEnabled = true;
                            App.Messenger.Send(new NotificationMessage(ex.Message));
                        }

                        // Runs right after the save has been started, without waiting for it, so
                        // the filter reset and the new selection happen while the save may still
                        // be running.
                        Filter = "";
                        FilteredCustomMailFlowItems = CustomMailFlowItems;
                        SelectedCustomMailFlowItem = FilteredCustomMailFlowItems.FirstOrDefault();

                        break;
                    }
                case "ImportInternalCmd":
                    {
                        // Imports Internal entries from a text file whose first line is the header
                        // and whose other lines hold one address or domain each.
                        OpenFileDialog openFileDialog = new OpenFileDialog();
                        if (openFileDialog.ShowDialog() == true && openFileDialog.CheckFileExists)
                        {
                            // Lines are split on Environment.NewLine and blank lines are dropped;
                            // for example "internal", "example.com", "", "example.org" gives a
                            // header and two entries.
                            var lines = File.ReadAllText(openFileDialog.FileName, Encoding.UTF8)
                                .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                            // The header is compared without regard to case but is not trimmed, so
                            // "Internal" passes while "internal" with a trailing space fails.
                            if (lines.Length < 1 || lines.First().ToLowerInvariant() != "internal")
                            {
                                var error = $"Import failed: {Environment.NewLine}first line in the file should contain the header text internal";
                                Logger.Error($"Failed to import internal mail flow items: {error}");
                                App.Messenger.Send(new NotificationMessage(error));
                                break;
                            }

                            // Each entry is trimmed and lowercased; a line of only spaces becomes
                            // an empty address, which then goes through validation like any other.
                            var importDtos = lines.Skip(1)
                                .Select(l => l.Trim().ToLowerInvariant())
                                .Select(l => new CustomMailFlowDto()
                                {
                                    MailAddressOrDomain = l,
                                    MailFlowType = CustomMailFlowType.Internal,
                                    Changed = true,
                                }).ToList();

                            // Collects every invalid entry as "value => message", one per line, so
                            // the user sees all problems at once instead of only the first.
                            var error2 = importDtos.Select(i => new { Dto = i, Error = i.Validate(Reflect.Path<CustomMailFlowDto>(p => p.MailAddressOrDomain)) })
                                .Where(i => !string.IsNullOrWhiteSpace(i.Error))
                                .Select(i => i.Dto.MailAddressOrDomain + " => " + i.Error).JoinToString(Environment.NewLine);

                            // A single invalid entry aborts the whole import, and the current list
                            // stays as it was.
                            if (!string.IsNullOrWhiteSpace(error2))
                            {
                                Logger.Error($"Failed to import internal mail flow items: {error2}");
                                App.Messenger.Send(new NotificationMessage($"Import failed: {Environment.NewLine}" + error2));
                                break;
                            }

                            // All existing Internal entries, unsaved ones included, are replaced
                            // by the imported ones, which come first; entries of the other two
                            // types are kept after them. Duplicates are not removed.
                            CustomMailFlowItems = new ObservableCollection<CustomMailFlowDto>(
                                importDtos.Concat(CustomMailFlowItems.Where(i => i.MailFlowType == CustomMailFlowType.ForcedTls || i.MailFlowType == CustomMailFlowType.AssumeTlsTrue)));

                            Filter = "";
                            FilteredCustomMailFlowItems = CustomMailFlowItems;
                            SelectedCustomMailFlowItem = FilteredCustomMailFlowItems.FirstOrDefault();
                            // The list changed, so buttons must re-query their state.
                            OnCanExecuteChanged();
                            App.Messenger.Send(new NotificationMessage("Internal elements imported successfully (remember to save changes)."));
                        }

                        break;
                    }
                case "ExportInternalCmd":
                    {
                        // The dialog defaults to the csv filter and returns to the starting folder
                        // afterwards.
                        SaveFileDialog saveFileDialog = new SaveFileDialog();
                        saveFileDialog.Filter = "csv files (*.csv)|*.csv|All files (*.*)|*.*";
                        saveFileDialog.FilterIndex = 1;
                        saveFileDialog.RestoreDirectory = true;

                        if (saveFileDialog.ShowDialog() == true)
                        {
                            // Writes the header and then one Internal entry per line, the format
                            // the import expects, so an exported file can be imported again. There
                            // is no trailing newline, and a list without Internal entries yields
                            // the header followed by a newline.
                            var export = $"internal{Environment.NewLine}" + CustomMailFlowItems.Where(t => t.MailFlowType == CustomMailFlowType.Internal).Select(t => t.MailAddressOrDomain).JoinToString(Environment.NewLine);

                            File.WriteAllText(saveFileDialog.FileName, export, Encoding.UTF8);

                            App.Messenger.Send(new NotificationMessage("Internal elements was exported successfully"));
                        }

                        break;
                    }
                case "ImportForcedTlsCmd":
                    {
                        // Same flow as the Internal import, but checks for the header forcedtls
                        // and creates ForcedTls entries.
                        OpenFileDialog openFileDialog = new OpenFileDialog();
                        if (openFileDialog.ShowDialog() == true && openFileDialog.CheckFileExists)
                        {
                            var lines = File.ReadAllText(openFileDialog.FileName, Encoding.UTF8)
                                .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                            // The header check ignores case and does not trim the line.
                            if (lines.Length < 1 || lines.First().ToLowerInvariant() != "forcedtls")
                            {
                                var error = $"Import failed: {Environment.NewLine}first line in the file should contain the header text forcedtls";
                                Logger.Error($"Failed to import internal mail flow items: {error}");
                                App.Messenger.Send(new NotificationMessage(error));
                                break;
                            }

                            var importDtos = lines.Skip(1)
                                .Select(l => l.Trim().ToLowerInvariant())
                                .Select(l => new CustomMailFlowDto()
                                {
                                    MailAddressOrDomain = l,
                                    MailFlowType = CustomMailFlowType.ForcedTls,
                                    Changed = true,
                                }).ToList();

                            // Every invalid entry is listed in one message; any error cancels the
                            // import.
                            var error2 = importDtos.Select(i => new { Dto = i, Error = i.Validate(Reflect.Path<CustomMailFlowDto>(p => p.MailAddressOrDomain)) })
                                .Where(i => !string.IsNullOrWhiteSpace(i.Error))
                                .Select(i => i.Dto.MailAddressOrDomain + " => " + i.Error).JoinToString(Environment.NewLine);

                            if (!string.IsNullOrWhiteSpace(error2))
                            {
                                Logger.Error($"Failed to import forced tls mail flow items: {error2}");
                                App.Messenger.Send(new NotificationMessage($"Import failed: {Environment.NewLine}" + error2));
                                break;
                            }

                            // Entries of the other two types are kept first and the imported
                            // ForcedTls entries are appended after them, replacing all earlier
                            // ForcedTls entries.
                            CustomMailFlowItems = new ObservableCollection<CustomMailFlowDto>(
                                CustomMailFlowItems.Where(i => i.MailFlowType == CustomMailFlowType.Internal || i.MailFlowType == CustomMailFlowType.AssumeTlsTrue).Concat(importDtos));

                            Filter = "";
                            FilteredCustomMailFlowItems = CustomMailFlowItems;
                            SelectedCustomMailFlowItem = FilteredCustomMailFlowItems.FirstOrDefault();
                            OnCanExecuteChanged();
                            App.Messenger.Send(new NotificationMessage("ForcedTls elements imported successfully (remember to save changes)."));
                        }
                        break;
                    }
                case "ExportForcedTlsCmd":
                    {
                        SaveFileDialog saveFileDialog = new SaveFileDialog();
                        saveFileDialog.Filter = "csv files (*.csv)|*.csv|All files (*.*)|*.*";
                        saveFileDialog.FilterIndex = 1;
                        saveFileDialog.RestoreDirectory = true;

                        if (saveFileDialog.ShowDialog() == true)
                        {
                            // Exports ForcedTls entries under their own header, so the file can be
                            // imported again with ImportForcedTlsCmd.
                            var export = $"forcedtls{Environment.NewLine}" + CustomMailFlowItems.Where(t => t.MailFlowType == CustomMailFlowType.ForcedTls).Select(t => t.MailAddressOrDomain).JoinToString(Environment.NewLine);

                            File.WriteAllText(saveFileDialog.FileName, export, Encoding.UTF8);

                            App.Messenger.Send(new NotificationMessage("ForcedTls elements was exported successfully"));
                        }

                        break;
                    }
                case "ImportAssumeTlsTrueCmd":
                    {
                        // Same flow as the other imports, with the header assumetlstrue and
                        // entries of type AssumeTlsTrue.
                        OpenFileDialog openFileDialog = new OpenFileDialog();
                        if (openFileDialog.ShowDialog() == true && openFileDialog.CheckFileExists)
                        {
                            var lines = File.ReadAllText(openFileDialog.FileName, Encoding.UTF8)
                                .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                            // The header check ignores case and does not trim the line.
                            if (lines.Length < 1 || lines.First().ToLowerInvariant() != "assumetlstrue")
                            {
                                var error = $"Import failed: {Environment.NewLine}first line in the file should contain the header text assumetlstrue";
                                Logger.Error($"Failed to import assumetlstrue mail flow items: {error}");
                                App.Messenger.Send(new NotificationMessage(error));
                                break;
                            }

                            var importDtos = lines.Skip(1)
                                .Select(l => l.Trim().ToLowerInvariant())
                                .Select(l => new CustomMailFlowDto()
                                {
                                    MailAddressOrDomain = l,
                                    MailFlowType = CustomMailFlowType.AssumeTlsTrue,
                                    Changed = true,
                                }).ToList();

                            // Every invalid entry is listed in one message; any error cancels the
                            // import.
                            var error2 = importDtos.Select(i => new { Dto = i, Error = i.Validate(Reflect.Path<CustomMailFlowDto>(p => p.MailAddressOrDomain)) })
                                .Where(i => !string.IsNullOrWhiteSpace(i.Error))
                                .Select(i => i.Dto.MailAddressOrDomain + " => " + i.Error).JoinToString(Environment.NewLine);

                            if (!string.IsNullOrWhiteSpace(error2))
                            {
                                Logger.Error($"Failed to import assumetlstrue mail flow items: {error2}");
                                App.Messenger.Send(new NotificationMessage($"Import failed: {Environment.NewLine}" + error2));
                                break;
                            }

                            // Internal and ForcedTls entries are kept first and the imported
                            // AssumeTlsTrue entries are appended, replacing all earlier ones of
                            // that type.
                            CustomMailFlowItems = new ObservableCollection<CustomMailFlowDto>(
                                CustomMailFlowItems.Where(i => i.MailFlowType == CustomMailFlowType.Internal || i.MailFlowType == CustomMailFlowType.ForcedTls).Concat(importDtos));

                            Filter = "";
                            FilteredCustomMailFlowItems = CustomMailFlowItems;
                            SelectedCustomMailFlowItem = FilteredCustomMailFlowItems.FirstOrDefault();
                            OnCanExecuteChanged();
                            App.Messenger.Send(new NotificationMessage("AssumeTlsTrue elements imported successfully (remember to save changes)."));
                        }
                        break;
                    }
                case "ExportAssumeTlsTrueCmd":
                    {
                        SaveFileDialog saveFileDialog = new SaveFileDialog();
                        saveFileDialog.Filter = "csv files (*.csv)|*.csv|All files (*.*)|*.*";
                        saveFileDialog.FilterIndex = 1;
                        saveFileDialog.RestoreDirectory = true;

                        if (saveFileDialog.ShowDialog() == true)
                        {
                            // Exports AssumeTlsTrue entries under their own header, so the file
                            // can be imported again with ImportAssumeTlsTrueCmd.
                            var export = $"assumetlstrue{Environment.NewLine}" + CustomMailFlowItems.Where(t => t.MailFlowType == CustomMailFlowType.AssumeTlsTrue).Select(t => t.MailAddressOrDomain).JoinToString(Environment.NewLine);

                            File.WriteAllText(saveFileDialog.FileName, export, Encoding.UTF8);

                            App.Messenger.Send(new NotificationMessage("AssumeTlsTrue elements was exported successfully"));
                        }

                        break;
                    }
                case "DoFilter":
                    {
                        // Keeps entries whose address contains the filter text, both lowercased,
                        // with a null address treated as empty. A null or empty filter matches
                        // everything; for example the filter "EXAMPLE" matches "mail.example.org".
                        // The result is a new collection, but it holds the same DTO objects, so
                        // edits in the grid reach the full list.
                        FilteredCustomMailFlowItems =
                            new ObservableCollection<CustomMailFlowDto>(
                                CustomMailFlowItems.Where(m => (m.MailAddressOrDomain??"").ToString().ToLower().Contains(filter?.ToLower() ?? "")
                                    ));

                        // The first match is selected, or none when nothing matches, which also
                        // hides the details panel.
                        SelectedCustomMailFlowItem = FilteredCustomMailFlowItems.FirstOrDefault();
                        break;
                    }
            }
        }

        /// <summary>
        /// Raised through OnCanExecuteChanged so that WPF re-queries CanExecute for every button
        /// bound to this command.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        protected virtual void OnCanExecuteChanged()
        {
            // The handler is copied to a local first so that a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var handler = CanExecuteChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Loads from the database only while no list is assigned, so repeated calls neither reload
        /// nor discard unsaved edits.
        /// </summary>
        public void Initialize()
        {
            if (customMailFlowItems == null)
            {
                GetDataFromDatabase();

                OnCanExecuteChanged();
            }
        }
    }
}
