/*
 * Holds one contact point for data binding, with change notices from the id, name, mailbox and
 * ActiveInIxnebex setters. The constructor fixes the mailbox choices, and the
 * SecureMailBoxMailAddress setter keeps only values from them. GetVisibleGroups walks each contact
 * group up through its parents to gather visible group names, while DisplayContactGroups shows the
 * same groups as indented JSON.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using RentaRex.Annotations;
using DorneNia;
using DorneNia.Types;
using Newtonsoft.Json;

namespace RentaRex.ViewModel.Dto
{
    public class ContactPointDto : INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// Choices for SecureMailBoxMailAddress, with an empty entry first as set by the
        /// constructor.
        /// </summary>
        public List<string> SecureMailboxItems { get; set; }

        private string contactPointId;

        private string name;

        private string secureMailBoxMailAddress;

        private bool activeInIxnebex;
        public string ContactPointId
        {
            get => contactPointId;
            set
            {
                this.contactPointId = value;
                OnPropertyChanged(Reflect.Path<ContactPointDto>(m => m.ContactPointId));
            }
        }

        public List<ContactGroup> ContactGroups { get; set; }

        /// <summary>
        /// Read-only text of the whole ContactGroups list as indented JSON; a null list gives an
        /// empty string.
        /// </summary>
        public string DisplayContactGroups
        {
            get
            {
                if (ContactGroups == null)
                {
                    return "";
                }

                return JsonConvert.SerializeObject(ContactGroups, Formatting.Indented);
            }
        }

        public string Name
        {
            get => name;
            set
            {
                this.name = value;
                OnPropertyChanged(Reflect.Path<ContactPointDto>(m => m.Name));
            }
        }
        /// <summary>
        /// Any value not in SecureMailboxItems is stored as null, and so is the blank first entry:
        /// with items ["", "a@x"], setting "b@x" or "" stores null, while setting "a@x" keeps it.
        /// </summary>
        public string SecureMailBoxMailAddress
        {
            get => secureMailBoxMailAddress;
            set
            {
                // Validate that inputted value is white space or is part of the SecureMailboxItems list
                this.secureMailBoxMailAddress = string.IsNullOrWhiteSpace(value) || !this.SecureMailboxItems.Contains(value) ? null : value;
                OnPropertyChanged(Reflect.Path<ContactPointDto>(m => m.SecureMailBoxMailAddress));
            }
        }
        
        public bool Active { get; set; }
        
        public bool IsVisible { get; set; }

        public bool ActiveInIxnebex
        {
            get => activeInIxnebex;
            set
            {
                activeInIxnebex = value;
                OnPropertyChanged(Reflect.Path<ContactPointDto>(m => m.ActiveInIxnebex));
            }
        }

        #endregion

        /// <summary>
        /// Prepends an empty string to the given choices, so ["a", "b"] becomes ["", "a", "b"],
        /// giving a blank pick that the mailbox setter turns into null.
        /// </summary>
        public ContactPointDto(List<string> secureMailboxItems)
        {
            this.SecureMailboxItems = new List<string>() { string.Empty }.Concat(secureMailboxItems).ToList();
        }

        public List<string> GetVisibleGroups()
        {
            var groups = new List<string>();
            if (ContactGroups == null)
            {
                return groups;
            }
            groups.AddRange(ContactGroups.SelectMany(GetGroups));
            // A name reached through several groups or parents appears once, in order of first
            // sight.
            return groups.Distinct().ToList();
        }

        private List<string> GetGroups(ContactGroup group)
        {
            var lst = new List<string>();

            // Anything but an explicit false counts as visible; the recursion below then climbs
            // the Parent chain, so group A (visible) under B (Visible false) under C gives [A, C].
            if (group.Visible != false)
            {
                lst.Add(group.Name);
            }

            if (group.Parent != null)
            {
                lst.AddRange(GetGroups(group.Parent));
            }

            return lst;
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
