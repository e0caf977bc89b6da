/*
 * Holds one NgDP organisation for editing and shows its contact points ten at a time.
 * firstContactPointInList is the only paging state. The ContactPoints setter resets it to 0 and
 * the Back and Forward handlers move it by one page, so it stays a multiple of ten. Every setter
 * reports through Changed, which raises PropertyChanged and then asks the owner view model, when
 * there is one, to re-evaluate its commands.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RentaRex.Annotations;
using DorneNia;

namespace RentaRex.ViewModel.Dto
{
    /// <summary>
    /// One NgDP organisation as edited in the client. Its contact points are shown a page at a
    /// time; the Back and Forward buttons move between pages. Changes are reported to the owning
    /// view model (if any) so it re-evaluates its commands.
    /// </summary>
    public class NgDpOrganisationDto : INotifyPropertyChanged
    {
        /// <summary>
        /// Page size used by ContactPointsInList, by both visibility flags and by the Back and
        /// Forward steps.
        /// </summary>
        private const int ContactPointsPerPage = 10;

        private readonly NgDpOrganisationViewModel owner;
        private string cvr;
        private string name;
        private string forcedLabelAsSender;
        private string receiverSystemApiKey;
        private string senderSystemApiKey;
        private bool isPrivateCompany;
        private List<ContactPointDto> contactPoints;
        /// <summary>
        /// Index into ContactPoints of the first contact point on the shown page.
        /// </summary>
        private int firstContactPointInList;

        public NgDpOrganisationDto(NgDpOrganisationViewModel owner)
        {
            // owner may be null, in which case Changed only raises PropertyChanged.
            this.owner = owner;
        }

        public string Cvr
        {
            get => cvr;
            set
            {
                cvr = value;
                Changed(Reflect.Path<NgDpOrganisationDto>(m => m.Cvr));
            }
        }

        public string Name
        {
            get => name;
            set
            {
                name = value;
                Changed(Reflect.Path<NgDpOrganisationDto>(m => m.Name));
            }
        }

        public string ForcedLabelAsSender
        {
            get => forcedLabelAsSender;
            set
            {
                forcedLabelAsSender = value;
                Changed(Reflect.Path<NgDpOrganisationDto>(m => m.ForcedLabelAsSender));
            }
        }

        public string ReceiverSystemApiKey
        {
            get => receiverSystemApiKey;
            set
            {
                receiverSystemApiKey = value;
                Changed(Reflect.Path<NgDpOrganisationDto>(m => m.ReceiverSystemApiKey));
            }
        }

        public string SenderSystemApiKey
        {
            get => senderSystemApiKey;
            set
            {
                senderSystemApiKey = value;
                Changed(Reflect.Path<NgDpOrganisationDto>(m => m.SenderSystemApiKey));
            }
        }

        public bool IsPrivateCompany
        {
            get => isPrivateCompany;
            set
            {
                isPrivateCompany = value;
                // IsPublicCompany is derived, so its change is raised here directly. Only the
                // IsPrivateCompany notification goes through Changed, so the owner is told once.
                OnPropertyChanged(Reflect.Path<NgDpOrganisationDto>(m => m.IsPublicCompany));
                Changed(Reflect.Path<NgDpOrganisationDto>(m => m.IsPrivateCompany));
            }
        }

        public bool IsPublicCompany => !IsPrivateCompany;

        /// <summary>
        /// Setting the list shows its first page.
        /// </summary>
        public List<ContactPointDto> ContactPoints
        {
            get => contactPoints;
            set
            {
                // Only assigning a new list notifies and resets the page. Adding or removing items
                // in place raises nothing and keeps the current offset.
                contactPoints = value;
                // A new list starts at its first page; otherwise an old offset could point past
                // the end of a shorter list.
                firstContactPointInList = 0;
                OnPropertyChanged(Reflect.Path<NgDpOrganisationDto>(m => m.ContactPoints));
                // ContactPoints itself is raised with OnPropertyChanged, and the owner is told
                // once, through ListChanged.
                ListChanged();
            }
        }

        /// <summary>
        /// The contact points on the page shown.
        /// </summary>
        public List<ContactPointDto> ContactPointsInList =>
            (ContactPoints ?? new List<ContactPointDto>()).Skip(firstContactPointInList).Take(ContactPointsPerPage).ToList();

        public bool ContactpointsInListBackVisible => firstContactPointInList > 0;

        /// <summary>
        /// Example with 25 contact points: at offset 10, 10+10 &lt; 25 holds, so Forward shows. At
        /// offset 20 the test fails, and the page holds the last five.
        /// </summary>
        public bool ContactpointsInListForwardVisible => ContactPoints != null && firstContactPointInList + ContactPointsPerPage < ContactPoints.Count;

        public void BackButtonClicked()
        {
            // The guard keeps the offset from dropping below zero if the handler runs while Back
            // is hidden.
            if (ContactpointsInListBackVisible)
            {
                firstContactPointInList -= ContactPointsPerPage;
                ListChanged();
            }
        }

        public void ForwardButtonClicked()
        {
            // Likewise, the offset advances only while a further page exists.
            if (ContactpointsInListForwardVisible)
            {
                firstContactPointInList += ContactPointsPerPage;
                ListChanged();
            }
        }

        private void ListChanged()
        {
            OnPropertyChanged(Reflect.Path<NgDpOrganisationDto>(m => m.ContactpointsInListBackVisible));
            OnPropertyChanged(Reflect.Path<NgDpOrganisationDto>(m => m.ContactpointsInListForwardVisible));
            // The page contents go through Changed, so every page move also makes the owner
            // re-evaluate its commands.
            Changed(Reflect.Path<NgDpOrganisationDto>(m => m.ContactPointsInList));
        }

        private void Changed(string propertyName)
        {
            OnPropertyChanged(propertyName);
            owner?.OnCanExecuteChanged();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
