/*
 * Backs a screen for editing an ordered list of mail forwarding rules and for trying them against
 * a composed test message. Initialize loads the rules through the injected data access, wraps each
 * in a DTO sorted by RuleOrder, and shows them unfiltered. The class is its own ICommand: every
 * button passes a command name string, which CanExecute and Execute switch on. Edits to the rule
 * list end by renumbering the rules, which replaces the collection, clears the filter and restores
 * the selection. The test fields build an Email that ForwardRuleEngine matches against the current
 * rules, and they can be saved to or loaded from a JSON file.
 */
using Chilkat;
using DorneNia;
using DorneNia.Container;
using DorneNia.Types;
using DorneNia.Validation;
using RentaRex.ViewModel.Dto;
using BraraTor;
using TelleZa;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace RentaRex.ViewModel
{
	[Service(typeof(ForwardRulesViewModel))]
	public class ForwardRulesViewModel : ViewModelBase, ICommand
    {
        /// <summary>
        /// Set only by the injecting constructor; with the parameterless constructor it stays null,
        /// so loading and saving need the other constructor.
        /// </summary>
        private readonly IForwardRuleDataAccess forwardRuleDataAccess;
        /// <summary>
        /// Master list of every rule; the ForwardRules setter replaces it as a whole and selects
        /// its first element.
        /// </summary>
        private ObservableCollection<ForwardRuleDto> forwardRules;
        /// <summary>
        /// What the list view shows: either the same instance as forwardRules or a separate
        /// filtered copy built by DoFilter.
        /// </summary>
        private ObservableCollection<ForwardRuleDto> filteredForwardRules;
        private string filter;
        private ForwardRuleDto selectedForwardRule;
        /// <summary>
        /// This and the following test fields feed the validate view; SaveValidateViewData and
        /// LoadValidateViewData copy them to and from a TestData JSON file.
        /// </summary>
        private string testBody;
        private string testSubject;
		private string testFileName1;
		private string testFileContent1;
		private string testFileName2;
		private string testFileContent2;
		private string testHeaderField1;
		private string testHeaderValue1;
		private string testHeaderField2;
		private string testHeaderValue2;
		private string testHeaderField3;
		private string testHeaderValue3;
		private string testHeaderField4;
		private string testHeaderValue4;
		private string testFrom;
		private string testOriginalFrom;
		private string testRecipients;

		/// <summary>
		/// Gates the four validate-view commands, and OpenValidateViewCmd is allowed only while
		/// this is false.
		/// </summary>
		private bool validateViewVisible;
		/// <summary>
		/// Target position for UpdateOrderCmd, bound from the view.
		/// </summary>
		private int updateOrderValue;

		public event EventHandler CanExecuteChanged;
        protected virtual void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

		/// <summary>
		/// Leaves the data access null, so Initialize would fail with this constructor.
		/// </summary>
		public ForwardRulesViewModel()
		{ }

		public ForwardRulesViewModel(IForwardRuleDataAccess forwardRuleDataAccess)
		{
			this.forwardRuleDataAccess = forwardRuleDataAccess;
		}

		/// <summary>
		/// Derived and without a backing field, so the SelectedForwardRule and ForwardRules setters
		/// raise its change notification themselves.
		/// </summary>
		public bool DetailsAreVisible
        {
            get
            {
                return selectedForwardRule != null;
            }
        }

		public string TestBody
        {
            get { return testBody; }
            set 
            { 
                testBody = value;
                RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.TestBody));
            }
        }

        public string TestSubject
        {
            get { return testSubject; }
            set 
            { 
                testSubject = value;
                RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.TestSubject));
            }
        }

		public string TestFileName1
		{
			get { return testFileName1; }
			set
			{
				testFileName1 = value;
				RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.TestFileName1));
			}
		}

		public string TestFileContent1
		{
			get { return testFileContent1; }
			set
			{
				testFileContent1 = value;
				RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.TestFileContent1));
			}
		}

		public string TestFileName2
		{
			get { return testFileName2; }
			set
			{
				testFileName2 = value;
				RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.TestFileName2));
			}
		}

		public string TestFileContent2
		{
			get { return testFileContent2; }
			set
			{
				testFileContent2 = value;
				RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.TestFileContent2));
			}
		}

		public string TestHeaderField1
		{
			get { return testHeaderField1; }
			set
			{
				testHeaderField1 = value;
				RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.TestHeaderField1));
			}
		}

		public string TestHeaderValue1
		{
			get { return testHeaderValue1; }
			set
			{
				testHeaderValue1 = value;
				RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.TestHeaderValue1));
			}
		}

		public string TestHeaderField2
		{
			get { return testHeaderField2; }
			set
			{
				testHeaderField2 = value;
				RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.TestHeaderField2));
			}
		}

		public string TestHeaderValue2
		{
			get { return testHeaderValue2; }
			set
			{
				testHeaderValue2 = value;
				RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.TestHeaderValue2));
			}
		}

		public string TestHeaderField3
		{
			get { return testHeaderField3; }
			set
			{
				testHeaderField3 = value;
				RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.TestHeaderField3));
			}
		}

		public string TestHeaderValue3
		{
			get { return testHeaderValue3; }
			set
			{
				testHeaderValue3 = value;
				RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.TestHeaderValue3));
			}
		}

		public string TestHeaderField4
		{
			get { return testHeaderField4; }
			set
			{
				testHeaderField4 = value;
				RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.TestHeaderField4));
			}
		}

		public string TestHeaderValue4
		{
			get { return testHeaderValue4; }
			set
			{
				testHeaderValue4 = value;
				RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.TestHeaderValue4));
			}
		}

		public string TestFrom
		{
			get { return testFrom; }
			set
			{
				testFrom = value;
				RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.TestFrom));
			}
		}

		public string TestOriginalFrom
		{
			get { return testOriginalFrom; }
			set
			{
				testOriginalFrom = value;
				RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.TestOriginalFrom));
			}
		}

		public string TestRecipients
		{
			get { return testRecipients; }
			set
			{
				testRecipients = value;
				RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.TestRecipients));
			}
		}

		public bool ValidateViewVisible
		{
			get { return validateViewVisible; }
			set
			{
				validateViewVisible = value;
				RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.ValidateViewVisible));
				// Needed because ValidateCmd, OpenValidateViewCmd, CloseValidateViewCmd and both
				// data commands depend on this flag.
				OnCanExecuteChanged();
			}
		}

		public int UpdateOrderValue
		{
			get { return updateOrderValue; }
			set
			{
				updateOrderValue = value;
				RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.UpdateOrderValue));
			}
		}

		/// <summary>
		/// Taken from the loaded rule data and passed to the rule engine as its time limit when
		/// testing.
		/// </summary>
		public int ForwardRuleMaxExecutionTimeInMilliSec { get; set; }

		public ObservableCollection<ForwardRuleDto> ForwardRules
        {
            get
            {
                return forwardRules;
            }
            set
            {
                forwardRules = value;
                // An empty list yields a null selection, which hides the details. A null value is
                // not accepted here, because FirstOrDefault throws on a null source.
                SelectedForwardRule = forwardRules.FirstOrDefault();
                RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.ForwardRules));
                RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.DetailsAreVisible));
                // Raised even though the flag itself is unchanged, so that bindings and commands
                // refresh against the new list.
                RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.ValidateViewVisible));
				OnCanExecuteChanged();
            }
		}


		private void GetForwardRuleFromDatabase()
		{ 
			var forwardRuleData = forwardRuleDataAccess.GetAllForwardRules();
			ForwardRuleMaxExecutionTimeInMilliSec = forwardRuleData.ForwardRuleMaxExecutionTimeInMilliSec;
			// Sorted by RuleOrder before wrapping, so the list starts in execution order; the
			// setter then selects the first rule.
			ForwardRules = new ObservableCollection<ForwardRuleDto>( forwardRuleData.ForwardRules.OrderBy(f => f.RuleOrder).Select(m => new ForwardRuleDto(m)));
			// Shares the same instance, so adding or removing in ForwardRules shows up in the list
			// view directly while no filter is applied.
			FilteredForwardRules = ForwardRules;
		}

		public ObservableCollection<ForwardRuleDto> FilteredForwardRules
        {
            get
            {
                return filteredForwardRules;
            }
            set
            {
                filteredForwardRules = value;
                RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.FilteredForwardRules));
            }
        }

		public string Filter
        {
            get
            {
                return filter;
            }
            set
            {
                // Only stores the text; the list is filtered when DoFilter runs.
                filter = value;
                RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.Filter));
				OnCanExecuteChanged();
			}
        }

		public ForwardRuleDto SelectedForwardRule
        {
            get
            {
                return selectedForwardRule;
            }
            set
            {
                selectedForwardRule = value;
                RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.SelectedForwardRule));
                RaisePropertyChanged(Reflect.Path<ForwardRulesViewModel>(m => m.DetailsAreVisible));
				OnCanExecuteChanged();
			}
        }

        public bool CanExecute(object parameter)
        {
            // Unknown names, including null, return false. Opening the validate view needs at
            // least one loaded rule, and saving needs the list to be loaded.
            switch(parameter as string)
            {
                case "AddCmd":
                    return true;
                case "ValidateCmd":
                    return ValidateViewVisible;
                case "OpenValidateViewCmd":
                    return ForwardRules != null && ForwardRules.Count > 0 && !ValidateViewVisible;
                case "CloseValidateViewCmd":
                    return ValidateViewVisible;
                case "DeleteCmd":
                    return SelectedForwardRule != null;
                case "UpdateOrderCmd":
                    return SelectedForwardRule != null;
				case "SaveCmd":
                    return ForwardRules != null;
                case "DoFilter":
                    return true;
                case "SaveValidateViewData":
					return ValidateViewVisible;
                case "LoadValidateViewData":
                    return ValidateViewVisible;
				default:
                    return false;
            }
        }

		private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		public void Execute(object parameter)
        {
			string parameterAsString = parameter as string;
			Logger.Info("Execution cmd " + parameterAsString);
			switch (parameterAsString) 
            {
                case "AddCmd":
                    var forwardRuleDto = new ForwardRuleDto();
                    // New order is one past the last rule's order; with orders 0, 1, 2 it gets 3,
                    // and with an empty list it gets -1 + 1 = 0.
                    forwardRuleDto.RuleOrder = (ForwardRules.LastOrDefault()?.RuleOrder ?? -1) + 1;
					ForwardRules.Add(forwardRuleDto);
                    SelectedForwardRule = forwardRuleDto;
					// Renumbering replaces the collection and clears the filter, so the new rule
					// is visible and stays selected.
					UpdateOrderNumbersOnRules();
					OnCanExecuteChanged();
					break;
                case "ValidateCmd":
					ValidateRulesViaTestMail();
					break;
				case "OpenValidateViewCmd":
                    ValidateViewVisible = true;
					break;
				case "CloseValidateViewCmd":
					ValidateViewVisible = false;
					break;
				case "SaveValidateViewData":
					var saveFileDialog = new SaveFileDialog();
					saveFileDialog.Filter = "json files (*.json)|*.json|All files (*.*)|*.*";
					// FilterIndex is 1-based, so 2 preselects "All files".
					saveFileDialog.FilterIndex = 2;
					saveFileDialog.RestoreDirectory = true;
					if (saveFileDialog.ShowDialog() == true)
					{
                        var testData = new TestData
                        {
                            TestFrom = TestFrom,
                            TestSubject = TestSubject,
                            TestOriginalFrom = TestOriginalFrom,
                            TestRecipients = TestRecipients,
                            TestBody = TestBody,
                            TestFileContent1 = TestFileContent1,
                            TestFileContent2 = TestFileContent2,
                            TestFileName1 = TestFileName1,
                            TestFileName2 = TestFileName2,
                            TestHeaderField1 = TestHeaderField1,
                            TestHeaderField2 = TestHeaderField2,
                            TestHeaderField3 = TestHeaderField3,
                            TestHeaderField4 = TestHeaderField4,
                            TestHeaderValue1 = TestHeaderValue1,
                            TestHeaderValue2 = TestHeaderValue2,
                            TestHeaderValue3 = TestHeaderValue3,
                            TestHeaderValue4 = TestHeaderValue4
                        };
                        // Writes all test fields as indented UTF-8 JSON, replacing any existing
                        // file of that name.
                        File.WriteAllText(saveFileDialog.FileName, JsonConvert.SerializeObject(testData, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8);
					}
					break;
				case "LoadValidateViewData":
					var openFileDialog = new OpenFileDialog();
					openFileDialog.Filter = "json files (*.json)|*.json|All files (*.*)|*.*";
					openFileDialog.FilterIndex = 2;
					if (openFileDialog.ShowDialog() == true)
					{
						// Fields missing from the file come back null, and each setter below
						// raises its own change notification.
						var testData = JsonConvert.DeserializeObject<TestData>(File.ReadAllText(openFileDialog.FileName, Encoding.UTF8));
                        TestFrom = testData.TestFrom;
                        TestSubject = testData.TestSubject;
                        TestOriginalFrom = testData.TestOriginalFrom;
                        TestRecipients = testData.TestRecipients;
                        TestBody = testData.TestBody;
                        TestFileContent1 = testData.TestFileContent1;
                        TestFileContent2 = testData.TestFileContent2;
                        TestFileName1 = testData.TestFileName1;
                        TestFileName2 = testData.TestFileName2;
                        TestHeaderField1 = testData.TestHeaderField1;
                        TestHeaderField2 = testData.TestHeaderField2;
                        TestHeaderField3 = testData.TestHeaderField3;
                        TestHeaderField4 = testData.TestHeaderField4;
                        TestHeaderValue1 = testData.TestHeaderValue1;
                        TestHeaderValue2 = testData.TestHeaderValue2;
                        TestHeaderValue3 = testData.TestHeaderValue3;
                        TestHeaderValue4 = testData.TestHeaderValue4;
					}
					break;
                case "DeleteCmd":
					// The index is taken in the visible list before removal. Unfiltered, that list
					// is the same instance, so it shrinks as well; with index 2 selected, index 1
					// becomes selected.
					var indexOfCurrentRule = FilteredForwardRules.IndexOf(SelectedForwardRule);
					ForwardRules.Remove(SelectedForwardRule);
					// When the first visible rule is deleted, the first remaining visible rule is
					// selected instead.
					if(indexOfCurrentRule - 1 >= 0)
                    {
                        SelectedForwardRule = FilteredForwardRules.ElementAt(indexOfCurrentRule - 1);
                    }
                    else
                    {
                        SelectedForwardRule = FilteredForwardRules.FirstOrDefault(r => r != SelectedForwardRule);
                    }

					// Closes the gap left by the deleted rule, so orders 0, 1, 3 become 0, 1, 2.
					UpdateOrderNumbersOnRules();
					OnCanExecuteChanged();
					break;
                case "UpdateOrderCmd":
					if (SelectedForwardRule != null)
					{
						// update all from here and above
						foreach (var forwardRule in ForwardRules)
                        {
                            // Example: with orders 0, 1, 2, 3, the last rule selected and
                            // UpdateOrderValue 1, the others become 0, 2, 3, the selected rule
                            // gets 1, and renumbering leaves 0, selected, old 1, old 2.
                            if(forwardRule != SelectedForwardRule && forwardRule.RuleOrder >= UpdateOrderValue)
                            {
                                forwardRule.RuleOrder++;
                            }
                        }
						SelectedForwardRule.RuleOrder = UpdateOrderValue;

						// Normalizes to 0..n-1, so a target beyond the end, such as 99, just makes
						// the selected rule the last one.
						UpdateOrderNumbersOnRules();
						OnCanExecuteChanged();
					}
					break;
                case "SaveCmd":
                    // Every rule must validate before anything is saved; the first invalid one is
                    // shown in the unfiltered list and selected, and the method returns without
                    // saving or resetting the filter.
                    foreach(var m in ForwardRules)
                    {
                        if (!m.IsValid())
                        {
                            Logger.Error("Mail boxes could not be saved because of validation errors");
                            var msg = new NotificationMessage
                            ("Could not save to file because of validation errors!");
                            App.Messenger.Send(msg);
                            FilteredForwardRules = ForwardRules;
                            SelectedForwardRule = m;
                            return;
                        }
                    }
                    try
                    {
						// The whole list is converted back to rule objects and saved in its
						// current order.
						forwardRuleDataAccess.SaveAllForwardRules(ForwardRules.Select(m => m.ToForwardRule()).ToList());
                        var msg = new NotificationMessage
                        ("ForwardRules were updated sucessfully");
                        App.Messenger.Send(msg);
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Unexpected error when saving secure mailboxes.", e);
                        var msg = new NotificationMessage
                        (e.Message);
                        App.Messenger.Send(msg);
                    }
					// After a save attempt, whether it succeeded or not, the filter is cleared and
					// the first rule selected.
					Filter = "";
					FilteredForwardRules = ForwardRules;
					SelectedForwardRule = FilteredForwardRules.FirstOrDefault(); ;
					break;
                case "DoFilter":
					// Case-insensitive substring match on name or description, in RuleOrder order;
					// a null or empty filter matches everything because Contains("") is true. The
					// result is a new collection, so later additions to ForwardRules do not appear
					// in it until renumbering resets it.
					FilteredForwardRules = new ObservableCollection<ForwardRuleDto>(ForwardRules.OrderBy(f => f.RuleOrder).Where(m => (m.RuleName ?? "").ToString().ToLower().Contains(filter?.ToLower() ?? "") ||
                                                                                                      (m.RuleDescription ?? "").ToString().ToLower().Contains(filter?.ToLower() ?? "")));
					SelectedForwardRule = FilteredForwardRules.FirstOrDefault(); ;
					break;
			}
        }

		private void UpdateOrderNumbersOnRules()
		{
			// Kept because assigning ForwardRules below moves the selection to the first rule.
			var origSelectedForwardRule = SelectedForwardRule;
			var counter = 0;
			// OrderBy is stable, so rules with equal orders, such as after an UpdateOrderCmd
			// shift, keep their current relative order before they are numbered 0, 1, 2 and so on.
			var forwardRulesSortedByOrder = ForwardRules.OrderBy(r => r.RuleOrder).ToList();
			foreach (var rule in forwardRulesSortedByOrder)
			{
				rule.RuleOrder = counter++;
			}
			ForwardRules = new ObservableCollection<ForwardRuleDto>(forwardRulesSortedByOrder);
			// Clearing the filter keeps FilteredForwardRules and ForwardRules the same instance
			// after every reorder.
			Filter = "";
			FilteredForwardRules = ForwardRules;
			SelectedForwardRule = origSelectedForwardRule;
		}

		private void ValidateRulesViaTestMail()
		{
			try
			{
				// Composes a test message from the validate view fields and reports the first rule
				// that matches it.
				var message = new Email();

                message.Subject = TestSubject ?? "";
                message.Body = TestBody ?? "";

				// Header slots are used only when a field name is given; a missing value is sent
				// as an empty string.
				if (!string.IsNullOrWhiteSpace(TestHeaderField1))
				{
					message.AddHeaderField(TestHeaderField1, TestHeaderValue1 ?? "");
				}
				if (!string.IsNullOrWhiteSpace(TestHeaderField2))
				{
					message.AddHeaderField(TestHeaderField2, TestHeaderValue2 ?? "");
				}
				if (!string.IsNullOrWhiteSpace(TestHeaderField3))
				{
					message.AddHeaderField(TestHeaderField3, TestHeaderValue3 ?? "");
				}
				if (!string.IsNullOrWhiteSpace(TestHeaderField4))
				{
					message.AddHeaderField(TestHeaderField4, TestHeaderValue4 ?? "");
				}

				if (!string.IsNullOrWhiteSpace(TestFileName1))
				{
					// Attachment content is the typed text encoded as UTF-8 bytes, and an empty
					// name skips the slot.
					message.AddDataAttachment(TestFileName1, Encoding.UTF8.GetBytes(TestFileContent1 ?? ""));
				}
				if (!string.IsNullOrWhiteSpace(TestFileName2))
				{
					message.AddDataAttachment(TestFileName2, Encoding.UTF8.GetBytes(TestFileContent2 ?? ""));
				}

				if (!string.IsNullOrWhiteSpace(TestFrom))
                {
                    // An invalid address throws, and the catch below turns it into a user
                    // notification instead of a test result.
                    if (!EmailValidation.IsValid(TestFrom))
                    {
                        throw new Exception("From " + TestFrom + " is not a valid mail address");
                    }
                    message.AddHeaderField("From", TestFrom);
				}

				if (!string.IsNullOrWhiteSpace(TestOriginalFrom))
				{
					if (!EmailValidation.IsValid(TestOriginalFrom))
					{
						throw new Exception("OriginalFrom " + TestOriginalFrom + " is not a valid mail address");
					}
					// The original sender goes into the Sender header, while TestFrom fills From.
					message.AddHeaderField("Sender", TestOriginalFrom);
				}

				if (!string.IsNullOrWhiteSpace(TestRecipients))
				{
					foreach (var rec in TestRecipients.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
					{
						if (!EmailValidation.IsValid(rec))
						{
							throw new Exception("Recipients " + TestRecipients + " must be valid mail addresses separated by ';'");
						}
						message.AddTo(rec, rec);
					}
				}

				// Rules are converted and sorted by RuleOrder, then by RuleName for ties, and
				// passed with the time limit; the last three arguments are passed as null.
				var matchingRule = ForwardRuleEngine.MatchRules(
                    message,
					ForwardRules.OrderBy(f => f.RuleOrder)
								.ThenBy(f => f.RuleName)
								.Select(r => r.ToForwardRule()).ToList(), ForwardRuleMaxExecutionTimeInMilliSec, (IDataAccessCache)null, (IDiagnosticImmediateErrorCache)null, (string)null);

                // A null result means none of the rules matched the message.
                if(matchingRule != null)
                {
					var msg = new NotificationMessage("First ordered match found for rule: " + matchingRule.RuleName);
					App.Messenger.Send(msg);
				}
				else
				{
					var msg = new NotificationMessage("No match found!");
					App.Messenger.Send(msg);
				}
			}
			catch (Exception e)
			{
				// Address checks and engine errors both end up here, so the user always gets a
				// notification.
				Logger.Error("Unexpected error validating ForwardRules.", e);
				var msg = new NotificationMessage
				("Unexpected error validating ForwardRules: " + e.Message);
				App.Messenger.Send(msg);
			}
		}


		/// <summary>
		/// Must run before the rule commands are used, since the rule collections stay null until
		/// it has loaded them.
		/// </summary>
		public void Initialize()
        {
            GetForwardRuleFromDatabase();
			OnCanExecuteChanged();
		}
	}
}
