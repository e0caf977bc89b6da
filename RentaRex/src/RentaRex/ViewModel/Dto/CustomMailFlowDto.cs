/*
 * Backs one editable custom mail flow row: an address or domain plus one of three flow types, with
 * errors reported through IDataErrorInfo. The indexer hands each column name to Validate, which
 * checks only MailAddressOrDomain but whose result depends on both fields. Setting MailFlowType
 * therefore also raises a change for MailAddressOrDomain so a bound view asks for that column's
 * error again, and setting the address raises one for the derived Type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RentaRex.Annotations;
using DorneNia;
using DorneNia.EnumTypes;

namespace RentaRex.ViewModel.Dto
{
    public class CustomMailFlowDto : INotifyPropertyChanged, IDataErrorInfo
    {
        public string MailAddressOrDomain
        {
            get => mailAddressOrDomain;
            set
            {
                // Set on every assignment, even to the same value, and never cleared here.
                Changed = true;
                mailAddressOrDomain = value;
                OnPropertyChanged(Reflect.Path<CustomMailFlowDto>(m => m.MailAddressOrDomain));
                OnPropertyChanged(Reflect.Path<CustomMailFlowDto>(m => m.Type));
            }
        }

        public bool Changed { get; set; }

        /// <summary>
        /// The three flow type names, built anew on each read.
        /// </summary>
        public List<string> MailFlowTypeList
        {
            get
            {
                return new List<string>()
                {
                    DorneNia.EnumTypes.CustomMailFlowType.Internal.ToString(),
                    DorneNia.EnumTypes.CustomMailFlowType.ForcedTls.ToString(),
                    DorneNia.EnumTypes.CustomMailFlowType.AssumeTlsTrue.ToString()
                }; 
            }
        }

        public string MailFlowTypeAsString
        {
            get => MailFlowType.ToString();
            // A string matching none of the three names leaves MailFlowType unchanged; a match
            // goes through the MailFlowType setter and its notices.
            set
            {
                if (value == DorneNia.EnumTypes.CustomMailFlowType.Internal.ToString())
                {
                    MailFlowType = CustomMailFlowType.Internal;
                }

                if (value == DorneNia.EnumTypes.CustomMailFlowType.ForcedTls.ToString())
                {
                    MailFlowType = CustomMailFlowType.ForcedTls;
                }

                if (value == DorneNia.EnumTypes.CustomMailFlowType.AssumeTlsTrue.ToString())
                {
                    MailFlowType = CustomMailFlowType.AssumeTlsTrue;
                }
            }
        }

        public DorneNia.EnumTypes.CustomMailFlowType MailFlowType
        {
            get => mailFlowType;
            set
            {
                this.mailFlowType = value;
                OnPropertyChanged(Reflect.Path<CustomMailFlowDto>(m => m.MailFlowType));
                OnPropertyChanged(Reflect.Path<CustomMailFlowDto>(m => m.MailFlowTypeAsString));
                OnPropertyChanged(Reflect.Path<CustomMailFlowDto>(m => m.MailAddressOrDomain));
            }
        }

        public string Type
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(mailAddressOrDomain))
                {
                    return mailAddressOrDomain.Contains("@") ? "Mail" : "Domain";
                }
                return "N/A";
            }
        }

        public string Validate(string parameterName)
        {
            if (parameterName == Reflect.Path<CustomMailFlowDto>(p => p.MailAddressOrDomain))
            {
                // Checked first so the Contains calls below never see null.
                if (String.IsNullOrWhiteSpace(MailAddressOrDomain))
                {
                    return "Must be specified";
                }

                if (MailAddressOrDomain.Contains("@") && !DorneNia.Validation.EmailValidation.IsValid(MailAddressOrDomain))
                {
                    return "Not a valid mailaddress or domain";
                }

                if (!MailAddressOrDomain.Contains("@") && !DorneNia.Validation.EmailValidation.IsValid("abc@" + MailAddressOrDomain))
                {
                    return "Not a valid mailaddress or domain";
                }

                // Full addresses may only use ForcedTls; Internal and AssumeTlsTrue are accepted
                // for domains alone.
                if (MailAddressOrDomain.Contains("@") && MailFlowType == CustomMailFlowType.Internal)
                {
                    return ("Mail flow type Internal is only intended for domains");
                }

                if (MailAddressOrDomain.Contains("@") && MailFlowType == CustomMailFlowType.AssumeTlsTrue)
                {
                    return ("Mail flow type AssumeTlsTrue is only intended for domains");
                }
            }
            // Empty means no error, also for any other column name.
            return string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Column lookup required by IDataErrorInfo; the text returned is Validate's message for
        /// that property name.
        /// </summary>
        public string this[string columnName]
        {
            get { return Validate(columnName); }
        }

        public string Error { get; }

        private string mailAddressOrDomain;

        private DorneNia.EnumTypes.CustomMailFlowType mailFlowType;
    }
}
