/*
 * Defines the catalogue of user-facing notices for secure mail handling: each MessageType member
 * is one notice, and its DefaultDescription attribute holds the default Danish text for it. The
 * texts cover signature and certificate check results, receipts and error reports for secure
 * sending, and delivery notes for e-Boks, NgDP and mit.dk digital post. Some texts are whole
 * sentences, while others are labels or prefixes ending in a space or colon so that a value or
 * another text can follow. Several hold placeholders in one of three styles: numbered braces such
 * as {0}, named braces such as {SUBJECT}, or names between hash signs such as #SECUREMAILBOX#.
 */
namespace DorneNia.EnumTypes
{
    /// <summary>
    /// Every member has an explicit value, running without gaps or repeats from 0 to 184, so adding
    /// a member elsewhere never renumbers the others. C# allows two members to share a value, but a
    /// shared value would make ToString and Enum.GetName return only one of the two names.
    /// default(MessageType), and any field never assigned, reads as MsgEncryptedAndSigned. Casting
    /// an int above 184 gives a value with no member and no attribute, and Enum.IsDefined reports
    /// false for it.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Value 0 is the default of the enum, so an unset MessageType shows the "encrypted and
        /// signed" notice rather than failing; members 0, 1, 2 and 89 together name the four
        /// combinations of encryption and signing.
        /// </summary>
        [DefaultDescription(Description = "Denne e-mail er modtaget krypteret samt digitalt underskrevet.")]
        MsgEncryptedAndSigned = 0,
        [DefaultDescription(Description = "Denne e-mail er modtaget med digital underskrift.")]
        MsgReceivedSigned = 1,
        [DefaultDescription(Description = "Denne e-mail er modtaget krypteret.")]
        MsgReceivedEncrypted = 2,
        /// <summary>
        /// The text spans three lines joined by CRLF and ends on a label for a processing time with
        /// no colon or trailing space, so anything placed directly after it runs on from the word
        /// "time)".
        /// </summary>
        [DefaultDescription(Description = "Du har modtaget en sikker e-mail.\r\nDu bør besvare denne e-mail på tilsvarende sikre måde.\r\nE-mailens behandlingstidspunkt (UTC + 1 time)")]
        MsgSecureMailInfo = 3,
        /// <summary>
        /// Members 4 and 5 are the positive signature and integrity results, and 6 and 7 further
        /// down are their warning counterparts; 118 adds a third warning for a signature that is
        /// not bound to the sender's address.
        /// </summary>
        [DefaultDescription(Description = "Resultatet af signaturkontrollen: Digital signatur fra afsender er godkendt.")]
        MsgSignatureApproved = 4,
        [DefaultDescription(Description = "E-mail er ikke ændret mellem afsender og modtager")]
        MsgNoAlteration = 5,
        [DefaultDescription(Description = "ADVARSEL! Resultatet af signaturkontrollen: Digital signatur fra afsender er IKKE Godkendt.")]
        MsgWarningAboutInvalidSignature = 6,
        [DefaultDescription(Description = "ADVARSEL! Denne e-mail er ændret!")]
        MsgAlterations = 7,
        [DefaultDescription(Description = "Tidspunktet for signaturkontrollen  (UTC + 1 time)")]
        MsgTimeOfSignatureValidation = 8,
        /// <summary>
        /// Members 9 to 17 are short labels for sender and certificate details, written without
        /// colons, so the text that shows them has to add its own separator before the value.
        /// </summary>
        [DefaultDescription(Description = "Afsenderens navn")]
        MsgSenderName = 9,
        [DefaultDescription(Description = "Afsenderens e-mail")]
        MsgSenderEmail = 10,
        [DefaultDescription(Description = "E-mailen er sendt til flg. modtagere")]
        MsgMailSendToFollowingReceivers = 11,
        [DefaultDescription(Description = "E-Mail er modtaget signeret med følgende certifikats private nøgle")]
        MsgPrivateKeyCertificate = 12,
        [DefaultDescription(Description = "Certifikatets serie nummer")]
        MsgCertificateSerialNumber = 13,
        [DefaultDescription(Description = "E-mail adresse")]
        MsgEmailAddress = 14,
        [DefaultDescription(Description = "Er udstedt til virksomhed i flg. land")]
        MsgIssuedToCompanyInContries = 15,
        [DefaultDescription(Description = "Er udstedt til")]
        MsgIssuedTo = 16,
        [DefaultDescription(Description = "Er udstedt til flg. virksomhed")]
        MsgIssuedToCompany = 17,
        /// <summary>
        /// Certificate validity notices follow: 18 and 20 are the failing and passing date checks,
        /// 21 and 22 the revoked and not-revoked results, and 65 further down covers a revocation
        /// check that could not be made at all.
        /// </summary>
        [DefaultDescription(Description = "Certifikatet har ikke en valid tidsperiode")]
        MsgCertificateIsNotValidInPeriod = 18,
        [DefaultDescription(Description = "Til")]
        MsgTo = 19,
        [DefaultDescription(Description = "Er validt datomæssigt")]
        MsgIsValidDateWise = 20,
        /// <summary>
        /// After its CRLF the second line starts with four spaces, and those spaces are part of the
        /// text, so the second line shows up indented wherever the text is displayed as it stands.
        /// </summary>
        [DefaultDescription(Description = "Advarsel! Certifikatet er ikke gyldigt!\r\n    Spærrings check viser at certifikatet er spærret på kontroltidspunktet")]
        MsgCertificateRevoked = 21,
        [DefaultDescription(Description = "Er ikke spærret på kontroltidspunktet")]
        MsgIsNotRevokedAtChecktime = 22,
        [DefaultDescription(Description = "Er udstedt af CA fra flg. land")]
        MsgIsIssuedByCa = 23,
        [DefaultDescription(Description = "Er udstedt af flg. enhed")]
        MsgIsIssuedByUnit = 24,
        [DefaultDescription(Description = "Er udstedt af flg. virksomhed")]
        MsgIsIssuedByCompany = 25,
        [DefaultDescription(Description = "Certifikats offentlige nøgle der er anvendt til kryptering er valideret på modtagelsestidpunktet")]
        MsgPublicKeyCertValidated = 26,
        [DefaultDescription(Description = "E-postens modtagelsestidspunkt  (UTC + 1 time) som reference tid")]
        MsgEmailReceived = 27,
        /// <summary>
        /// The line break splits the missing-certificate notice from a second sentence that points
        /// the reader to support.
        /// </summary>
        [DefaultDescription(Description = "Certifikatet der skal anvendes til kryptering af denne e-mail er ikke fundet.\r\nHvis dette ikke er forventet, kontakt venligst din support for Verified Mail Gateway")]
        MsgEncryptionCertNotFound = 28,
        [DefaultDescription(Description = "E-mail er afsendt, men kun digitalt underskrevet.")]
        MsgEmailOnlySigned = 29,
        /// <summary>
        /// The text ends with "Email adresse: " including the trailing space, so an address
        /// appended directly to it reads cleanly on the last of its three CRLF-separated lines.
        /// </summary>
        [DefaultDescription(Description = "Der kan ikke sendes sikker e-post da der ikke findes et certifikat med privat nøgle til nedenstående email adresse\r\nKontakt din support på sikker post\r\nEmail adresse: ")]
        MsgUnableToSendMailSecure = 30,
        [DefaultDescription(Description = "Til e-mail adresse")]
        MsgToEmailAddress = 31,
        [DefaultDescription(Description = "Til e-mail Cc adresse")]
        MsgToEmailCcAddress = 32,
        /// <summary>
        /// The trailing space after the colon lets a subject be appended directly, for example the
        /// text followed by a subject "Test" reads "Kvittering for: Test".
        /// </summary>
        [DefaultDescription(Description = "Kvittering for: ")]
        MsgReceiptFor = 33,
        [DefaultDescription(Description = "Kvittering for sikker afsendelse.\r\n")]
        MsgReceiptForSuccesfullDelivery = 34,
        [DefaultDescription(Description = "Fejlrapport for sikker afsendelse")]
        MsgErrorReportForMail = 35,
        [DefaultDescription(Description = "Din sikre afsendelse er ikke lykkedes. Se fejlbesked")]
        MsgSecureMailWasNotSend = 36,
        [DefaultDescription(Description = "Du har modtaget en sikker post ")]
        MsgYouHaveReceivedSecureMail = 37,
        [DefaultDescription(Description = "Du har modtaget en sikker e-post der er sendt via tunnelmail.\r\nDenne e-post er vedhæftet til denne mail.\r\nI signaturbeviset kan du se med hvilken sikkerhed e-posten blev modtaget.\r\nHvis du returnerer svar på denne e-post bliver den ligeledes afleveret digital underskrevet og krypteret.")]
        MsgYouHaveReceivedTunnelMail = 38,
        [DefaultDescription(Description = "Sikkerhedsadvarsel! Certifikatet er ikke gyldigt. Certifikatet er gyldigt fra flg. dato:")]
        MsgWarningCertificateNotValid = 39,
        [DefaultDescription(Description = "Certifikatet er spærret")]
        MsgCertificateIsRevoked = 40,
        [DefaultDescription(Description = "Certifikatet er udløbet")]
        MsgCertificateHasExpired = 41,
        [DefaultDescription(Description = "Kun sikker post er tilladt og følgende e-mail adresser har ingen certifikater")]
        MsgOnlySecureOutbound = 42,
        [DefaultDescription(Description = "Der kan ikke findes et certifikat til modtagerens e-mail adresse")]
        MsgNoCertificateFound = 43,
        /// <summary>
        /// The three-line receipt ends mid-sentence with "er " and a trailing space, so it only
        /// reads as a whole once the recipient addresses follow it.
        /// </summary>
        [DefaultDescription(Description = "Kvittering for afsendelse af e-mail fra funktionspostkasse.\r\nPosten er ikke fremsendt sikkert til alle modtagere.\r\nModtageren/erne af e-posten er ")]
        MsgReceiptForMailSend = 44,
        [DefaultDescription(Description = "Du har forsøgt at sende en email som en sikkerpost.\r\nDer er sket en fejl under afsendelse, kontakt derfor din sikre postadministrator")]
        MsgFailedToSendSecureMail = 45,
        [DefaultDescription(Description = "Fejlmeddelelse fra sikker post vedr. ")]
        MsgErrorMessage = 46,
        /// <summary>
        /// Members 47, 48 and 49 build one block when joined in order: 47 ends with "Tunnelmail
        /// fra: ", while 48 and 49 start with CRLF. Joined as 47, then a sender, then 48, then the
        /// recipients, they give "...Tunnelmail fra: &lt;sender&gt;", a line break, and then "Til:
        /// &lt;recipients&gt;". If the CRLF is dropped from 48 or 49, the labels run onto the line
        /// before them.
        /// </summary>
        [DefaultDescription(Description = "Denne email er sendt vha IXNEBEX tunnel kryptering til nedenstående modtagere.\r\n\r\nTunnelmail fra: ")]
        MsgIxnebexTunnelMail = 47,
        [DefaultDescription(Description = "\r\nTil: ")]
        MsgTunnelMailTo = 48,
        [DefaultDescription(Description = "\r\nTunnelmail afsender:")]
        MsgTunnelMailSender = 49,
        [DefaultDescription(Description = "Uventet fejl: mail blev ikke håndteret korrekt!")]
        MsgUnexpectedError = 50,
        /// <summary>
        /// Members 51 to 55, and later 76, 93, 114, 121, 134, 139, 163 and 165, name one delivery
        /// part of a message and end with a space. Either 56 or 57 then follows them to give the
        /// outcome, for example 53 followed by 56 reads "Tunnel mail del af besked blev håndteret
        /// korrekt:".
        /// </summary>
        [DefaultDescription(Description = "e-Boks mail del af besked ")]
        MsgOutboundDigitalpostPart = 51,
        [DefaultDescription(Description = "Intern Post mail del af besked ")]
        MsgOutboundInternalPart = 52,
        [DefaultDescription(Description = "Tunnel mail del af besked ")]
        MsgOutboundTunnelPart = 53,
        [DefaultDescription(Description = "Sikker mail del af besked ")]
        MsgOutboundSecurePart = 54,
        [DefaultDescription(Description = "Usikker mail del af besked ")]
        MsgOutboundUnsecurePart = 55,
        /// <summary>
        /// Both outcome texts start in lower case and end with a colon, because they are meant to
        /// follow a part label and come before the detail of that part.
        /// </summary>
        [DefaultDescription(Description = "blev håndteret korrekt:")]
        MsgOutboundPartSuccess = 56,
        [DefaultDescription(Description = "blev ikke håndteret korrekt:")]
        MsgOutboundPartError = 57,
        [DefaultDescription(Description = "System Postkassen må ikke stå som modtager af en mail: ")]
        MsgSystemMailBoxMayNoBeAReceiver = 58,
        [DefaultDescription(Description = "Den originale mail indeholder mailadresser uden certifikater og systemet er konfigureret til kun at tillade sikker afsendelse: ")]
        MsgUnsecureMailsNotAllowed = 59,
        [DefaultDescription(Description = "Følgende sikre postkasse blev anvendt: ")]
        MsgTryingToSendMailFromMailbox = 60,
        [DefaultDescription(Description = "Den sikre mail modtaget kunne ikke håndteres. Check at der er brugt korrekt certifikat til signering og kryptering.")]
        MsgUnwrapSecurityFailedReplyBody = 61,
        [DefaultDescription(Description = "Modtaget Mail kunne ikke håndteres: ")]
        MsgUnwrapSecurityFailedReplySubject = 62,
        [DefaultDescription(Description = "Vi har modtaget din sikre e-post.")]
        MsgAutoReplyBody = 63,
        [DefaultDescription(Description = "Kvittering: ")]
        MsgAutoReplySubjectPrefix = 64,
        [DefaultDescription(Description = "Advarsel! Certifikatets gyldighed kunne ikke verificeres!\r\n    Spærrings check var ikke muligt at foretage på kontroltidspunktet")]
        MsgCertificateRevokedCheckFailed = 65,
        [DefaultDescription(Description = "Det er ikke mulig at levere til modtager i eboks")]
        MsgKmdDeliveryNotPossible = 66,
        [DefaultDescription(Description = "En mail leveret til eboks skal indeholde et og kun et PDF dokument")]
        MsgKmdInvalidNumberOfPdfFiles = 67,
        [DefaultDescription(Description = "Uventet fejl ved levering af dokument til eboks: ")]
        MsgKmdUnexpectedError = 68,
        [DefaultDescription(Description = "cpr/cvr kunne ikke valideres korrekt før afsendelse")]
        MsgEboksDeliveryCheckFailed = 69,
        [DefaultDescription(Description = "cpr/cvr må ikke afsendes til eboks")]
        MsgEboksDeliveryNotAllowed = 70,
        /// <summary>
        /// Members 66 to 75 are e-Boks delivery and signing errors. The texts fix the rules they
        /// report: exactly one PDF per e-Boks mail, at most 10 signers per PDF, and a content type
        /// and signing setup that must exist before signing is possible.
        /// </summary>
        [DefaultDescription(Description = "Det var ikke muligt at sende beskeden da office365 ATP fandt filer der betragtes som usikre som dermed blokeres")]
        MsgATPUnsafeAttachmentsBlocked = 71,
        [DefaultDescription(Description = "For at bede om dokument underskrift via Eboks skal eboks content type defineres i IXNEBEX systemet")]
        MsgEboksSignatureReguiresContentType = 72,
        [DefaultDescription(Description = "For at bede om dokument underskrift via Eboks skal eboks signatur funktionaliteten konfigureres i IXNEBEX systemet")]
        MsgEboksSignatureReguiresConfiguration = 73,
        /// <summary>
        /// The text names an exception to the one-PDF rule: a document with a specific file name is
        /// the one to sign, and the rest count as attachments.
        /// </summary>
        [DefaultDescription(Description = "En mail der skal anvendes til Eboks underskrift skal indeholde et og kun et pdf dokument som vil bliver underskrevet, med mindre et af dokumenterne har navnet tilunderskrift.pdf (resten er så bilag)")]
        MsgEboksSignatureRequiresOnePdfFileExactly = 74,
        [DefaultDescription(Description = "Det er ikke muligt at underskrive dokumentet da det maksimale antal underskriver af et PDF dokument er 10")]
        MsgEboksSignatureMaxSignersExeeded = 75,
        [DefaultDescription(Description = "TLS leveret mail del af besked ")]
        MsgOutboundTlsPart = 76,
        /// <summary>
        /// Members 77 to 88 use named placeholders in braces, such as {MAILTYPE}, {FROM},
        /// {SUBJECT}, {MESSAGEID}, {RECIPIENT} and {TO}. string.Format would throw a
        /// FormatException on these texts, because a format item there must start with a number.
        /// </summary>
        [DefaultDescription(Description = "{MAILTYPE} fra {FROM}: {SUBJECT}")]
        MsgInboundMailAsAttachmentSubject = 77,
        [DefaultDescription(Description = "Modtaget {MAILTYPE} er vedhæftet.")]
        MsgInboundMailAsAttachmentBody = 78,
        [DefaultDescription(Description = "Eboks kvittering: {SUBJECT}")]
        MsgEboksReceiptAsAttachmentSubject = 79,
        [DefaultDescription(Description = "Modtaget eboks kvittering er vedhæftet.")]
        MsgEboksReceiptAsAttachmentBody = 80,
        [DefaultDescription(Description = "NDR Tunnelmail - ugyldige modtager adresser")]
        MsgNdrTunnelMailSubject = 81,
        [DefaultDescription(Description = "Der er blevet sendt en mail med følgende ugyldige modtager adresser:")]
        MsgNdrTunnelMailBody = 82,
        /// <summary>
        /// Members 83 and 112 share their opening sentences, and only 83 adds the promise that a
        /// receipt will follow, so choosing between them decides whether the reader waits for a
        /// second message.
        /// </summary>
        [DefaultDescription(Description = "Eboks er konfigureret til batch levering, hvilket betyder at beskeden ikke er leveret til Eboks modtageren. Beskeden leveres mellem 8-17 af Eboks internt og en efterfølgende kvittering på dette vil blive sendt.")]
        MsgEboksBatchDeliveryInfo = 83,
        [DefaultDescription(Description = "Eboks batch kvittering: {SUBJECT}")]
        MsgEboksBatchDeliveryReciptSuccessSubject = 84,
        [DefaultDescription(Description = "Eboks batch beskeden med id={MESSAGEID} blev leveret korrekt af Eboks til {RECIPIENT}")]
        MsgEboksBatchDeliveryReciptSuccessBody = 85,
        [DefaultDescription(Description = "Eboks batch kvittering med fejl: {SUBJECT}")]
        MsgEboksBatchDeliveryReciptFailedSubject = 86,
        [DefaultDescription(Description = "Eboks batch beskeden med id={MESSAGEID} blev afvist af Eboks til {RECIPIENT}")]
        MsgEboksBatchDeliveryReciptFailedBody = 87,
        [DefaultDescription(Description = "Mail videresendt til {TO}: {SUBJECT}")]
        MsgMailForwardedTo = 88,
        [DefaultDescription(Description = "Denne e-mail er modtaget ukrypteret og ikke digitalt underskrevet.")]
        MsgUnencryptedAndUnsigned = 89,
        [DefaultDescription(Description = "Tunnelmail outlook kalender element modtaget!")]
        MsgCalendarInviteAttachmentSubject = 90,
        [DefaultDescription(Description = "Konfigurationen af systemet tillader ikke videresendelse af kalender elementer modtaget via tunnelmail. Det modtaget element er vedhæftet!")]
        MsgCalendarInviteAttachmentBody = 91,
        [DefaultDescription(Description = "Den sikre postkasse der er konfigureret som SendAs via emne tag, supportere ikke beskeder til Eboks")]
        MsgSendAsMailBoxDoesNotSupportEboks = 92,
        [DefaultDescription(Description = "OME mail del af besked ")]
        MsgOutboundOmePart = 93,
        [DefaultDescription(Description = "Mailen indeholder en modtager hvor domænet ikke er gyldig: ")]
        MsgInvalidMailDomain = 94,
        /// <summary>
        /// Members 95 to 98 use a bare "\n" rather than the CRLF used elsewhere. The first line is
        /// a heading naming the transport, and the second line describes how the mail was sent.
        /// </summary>
        [DefaultDescription(Description = "SMIME\nDenne mail blev sendt krypteret med certifikat (SMIME)")]
        MsgOutboundReceiptSmime = 95,
        [DefaultDescription(Description = "Tunnelmail\nDenne mail blev sendt krypteret som tunnelmail")]
        MsgOutboundReceiptTunnelmail = 96,
        [DefaultDescription(Description = "TLS\nDenne mail blev sendt sikkert via TLS")]
        MsgOutboundReceiptTls = 97,
        [DefaultDescription(Description = "OME\nDenne mail blev sendt sikkert via OME")]
        MsgOutboundReceiptOme = 98,
        /// <summary>
        /// Members 99 to 103 cover calendar invitations, and 101 to 103 are part labels with
        /// trailing spaces that work like the message part labels above.
        /// </summary>
        [DefaultDescription(Description = "DigitalPost modtager kan ikke modtage kalenderinvitationer")]
        MsgCalendarInviteNotSupportForEboks = 99,
        [DefaultDescription(Description = "Alle eksterne modtager af kalenderinvitationen understøtter ikke TLS, hvilket systemet kræver")]
        MsgCalendarInvitesRecipientsDoesNotSupportTls = 100,
        [DefaultDescription(Description = "TLS leveret del af kalenderinvitation ")]
        MsgOutboundTlsCalendarInvitePart = 101,
        [DefaultDescription(Description = "Usikker leveret del af kalenderinvitation ")]
        MsgOutboundUnsecureCalendarInvitePart = 102,
        [DefaultDescription(Description = "Intern leveret del af kalenderinvitation ")]
        MsgOutboundInternalCalendarInvitePart = 103,
        [DefaultDescription(Description = "Valideringsresultat: ")]
        MsgEboksMassValidationSubjectPrefix = 104,
        [DefaultDescription(Description = "Se vedhæftet resultat.")]
        MsgEboksMassValidationBody = 105,
        /// <summary>
        /// Members 106 to 109 are not sentences but attachment file names ending in .txt. Changing
        /// these texts changes the names of files that recipients receive.
        /// </summary>
        [DefaultDescription(Description = "ModtagerAccepteret.txt")]
        MsgEboksMassRecipientsSuccessFileName = 106,
        [DefaultDescription(Description = "ModtagerIkkeAccepteret.txt")]
        MsgEboksMassRecipientsUnsuccessFileName = 107,
        [DefaultDescription(Description = "ModtagerMedFejl.txt")]
        MsgEboksMassRecipientsErrorFileName = 108,
        [DefaultDescription(Description = "MasseleveringsDetaljer.txt")]
        MsgEboksMassRecipientsDetailsFileName = 109,
        [DefaultDescription(Description = "Resultatet for eBoks masse forsendelse er vedhæftet")]
        MsgEboksMassResultAttached = 110,
        [DefaultDescription(Description = "Modtageren af e-posten er ")]
        MsgEboksRecipientsAre = 111,
        [DefaultDescription(Description = "Eboks er konfigureret til batch levering, hvilket betyder at beskeden ikke er leveret til Eboks modtageren. Beskeden leveres mellem 8-17 af Eboks internt.")]
        MsgEboksBatchMassDeliveryInfo = 112,
        [DefaultDescription(Description = "Mailen kunne ikke afsendes, da den blev blokeret af en politik i din organisation.")]
        MsgInvalidMailtypeHeader = 113,
        [DefaultDescription(Description = "NgDP MeMo ")]
        MsgOutboundNgDpPart = 114,
        /// <summary>
        /// Numbered placeholders start here. With string.Format, arguments ("Digital Post", "Test")
        /// would give "Digital Post kvittering fra NgDP - Test". Member 129 has exactly the same
        /// text, so a description cannot be traced back to a single member.
        /// </summary>
        [DefaultDescription(Description = "{0} kvittering fra NgDP - {1}")]
        MsgNgDpReceiptSubject = 115,
        [DefaultDescription(Description = "Detaljer for levering: ")]
        MsgNgDpReceiptBody = 116,
        [DefaultDescription(Description = "NgDP mails må ud over NgDP leveringen kun sendes til interne mail addresser.")]
        MsgNgDpReceiptError = 117,
        [DefaultDescription(Description = "ADVARSEL! Resultatet af signaturkontrollen: Digital signatur er ikke tilknyttet afsenders E-mail adresse.")]
        MsgWarningAboutWrongSigner = 118,
        [DefaultDescription(Description = "Modtager som beskeden var tiltænkt:")]
        MsgExpectedRecipients = 119,
        /// <summary>
        /// The text names two JSON attachment file names that mark a mail as NgDP, and 138 gives
        /// the same rule with the mit.dk file names.
        /// </summary>
        [DefaultDescription(Description = "NgDP mails eller mails der indeholder filen MemoHeader.json eller MemoHeaderInfo.json, må ud over NgDP leveringen kun sendes til interne mail addresser samt specifikke sikre og specifikke tunnelmail adresser.")]
        MsgNgDpAttachementError = 120,
        [DefaultDescription(Description = "NgDP NemSms ")]
        MsgOutboundNgDpNemSmsPart = 121,
        [DefaultDescription(Description = "Detaljer for NgDP forsendelsen er vedhæftet.")]
        MsgNgDpSendDetails = 122,
        [DefaultDescription(Description = "NgDpModtagerDetaljer.txt")]
        MsgNgDpSendDetailsFileName = 123,
        /// <summary>
        /// Only {0} appears here, so a subject built from this text takes a single argument, unlike
        /// 115 and 129, which take two.
        /// </summary>
        [DefaultDescription(Description = "Kvittering fra NgDP med fejl - {0}")]
        MsgNgDpReceiptSubjectWithFail = 124,
        [DefaultDescription(Description = "Beskeder med ugyldig modtager: ")]
        MsgNgDpReceiptInvalidRecipients = 125,
        [DefaultDescription(Description = "Beskeder hvor der ikke må leveres til modtager: ")]
        MsgNgDpReceiptNotAllowedRecipients = 126,
        [DefaultDescription(Description = "Beskeder som er leveret til modtager: ")]
        MsgNgDpReceiptCompletedRecipients = 127,
        [DefaultDescription(Description = "NgDpKvitteringsDetaljer.txt")]
        MsgNgDpReceiptDetailsFileName = 128,
        [DefaultDescription(Description = "{0} kvittering fra NgDP - {1}")]
        MsgNgDpReceiptSubjectSuccess = 129,
        /// <summary>
        /// {0} and {1} stand for two moments, created and not finished, and the text ends with a
        /// colon and space before the list of recipients still open.
        /// </summary>
        [DefaultDescription(Description = "Dette er en ufuldstændig levering oprettet {0}, men ikke afsluttet {1}: ")]
        MsgNgDpReceiptUnfinishedBody = 130,
        [DefaultDescription(Description = "Beskeder med modtager, hvor vi ikke har modtaget en kvittering: ")]
        MsgNgDpReceiptIncompleteRecipients = 131,
        [DefaultDescription(Description = "Navn kan ikke fremsøges")]
        MsgNgDpCprToNameNotAvailable = 132,
        [DefaultDescription(Description = "NgDpKvitteringsDetaljerMedFejl.txt")]
        MsgNgDpReceiptDetailsWithErrorsFileName = 133,
        /// <summary>
        /// Members 134 to 151 repeat the NgDP texts 114 to 133 for mit.dk, but the offset between
        /// the two is not fixed. 115 plus 20 is 135, the matching subject, yet 120 plus 20 is 140,
        /// the send-details note, while the matching attachment rule is 138, because 118 and 119
        /// have no mit.dk counterpart.
        /// </summary>
        [DefaultDescription(Description = "mit.dk MeMo ")]
        MsgOutboundMitdkPart = 134,
        [DefaultDescription(Description = "{0} kvittering fra mit.dk - {1}")]
        MsgMitdkReceiptSubject = 135,
        [DefaultDescription(Description = "Detaljer for levering: ")]
        MsgMitdkReceiptBody = 136,
        [DefaultDescription(Description = "mit.dk mails må ud over mit.dk leveringen kun sendes til interne mail addresser.")]
        MsgMitdkReceiptError = 137,
        [DefaultDescription(Description = "mit.dk mails eller mails der indeholder filen MitdkMemoHeader.json eller MitdkMemoHeaderInfo.json, må ud over mit.dk leveringen kun sendes til interne mail addresser samt specifikke sikre og specifikke tunnelmail adresser.")]
        MsgMitdkAttachementError = 138,
        [DefaultDescription(Description = "mit.dk NemSms ")]
        MsgOutboundMitdkNemSmsPart = 139,
        [DefaultDescription(Description = "Detaljer for mit.dk forsendelsen er vedhæftet.")]
        MsgMitdkSendDetails = 140,
        [DefaultDescription(Description = "MitdkModtagerDetaljer.txt")]
        MsgMitdkSendDetailsFileName = 141,
        [DefaultDescription(Description = "Kvittering fra mit.dk med fejl - {0}")]
        MsgMitdkReceiptSubjectWithFail = 142,
        [DefaultDescription(Description = "Beskeder med ugyldig modtager: ")]
        MsgMitdkReceiptInvalidRecipients = 143,
        [DefaultDescription(Description = "Beskeder hvor der ikke må leveres til modtager: ")]
        MsgMitdkReceiptNotAllowedRecipients = 144,
        [DefaultDescription(Description = "Beskeder som er leveret til modtager: ")]
        MsgMitdkReceiptCompletedRecipients = 145,
        [DefaultDescription(Description = "MitdkKvitteringsDetaljer.txt")]
        MsgMitdkReceiptDetailsFileName = 146,
        [DefaultDescription(Description = "{0} kvittering fra mit.dk - {1}")]
        MsgMitdkReceiptSubjectSuccess = 147,
        [DefaultDescription(Description = "Dette er en ufuldstændig levering oprettet {0}, men ikke afsluttet {1}: ")]
        MsgMitdkReceiptUnfinishedBody = 148,
        [DefaultDescription(Description = "Beskeder med modtager, hvor vi ikke har modtaget en kvittering: ")]
        MsgMitdkReceiptIncompleteRecipients = 149,
        [DefaultDescription(Description = "Navn kan ikke fremsøges")]
        MsgMitdkCprToNameNotAvailable = 150,
        [DefaultDescription(Description = "MitdkKvitteringsDetaljerMedFejl.txt")]
        MsgMitdkReceiptDetailsWithErrorsFileName = 151,
        /// <summary>
        /// These two texts break lines with an HTML "&lt;br/&gt;" tag instead of CRLF, so the break
        /// only shows where the text is rendered as HTML.
        /// </summary>
        [DefaultDescription(Description = "OBS! Beskeden er forsøgt afleveret til organisationens (NgDP) Digital Post hovedpostkasse, da der ikke fandtes en gyldig konfiguration i IXNEBEX systemets kontaktpunktopsætning.<br/>VIGTIGT! Kontakt organisationens IXNEBEX administrator for at få tilrettet kontaktpunktsopsætningen!")]
        MsgNgDpContactPointNotFound = 152,
        [DefaultDescription(Description = "OBS! Beskeden er forsøgt afleveret til organisationens Mit.dk hovedpostkasse, da der ikke fandtes en gyldig konfiguration i IXNEBEX systemets kontaktpunktopsætning.<br/>VIGTIGT! Kontakt organisationens IXNEBEX administrator for at få tilrettet kontaktpunktsopsætningen!")]
        MsgMitdkContactPointNotFound = 153,
        /// <summary>
        /// Members 154 and 155 share identical text; {0} takes the rejected attachment type and {1}
        /// the list of supported types.
        /// </summary>
        [DefaultDescription(Description = "Mailen indeholder en vedhæftning af typen '{0}' som ikke er supporteret. Følgende typer vedhæftninger er supporteret: {1}")]
        MsgNgDpUnsupportedFiletype = 154,
        [DefaultDescription(Description = "Mailen indeholder en vedhæftning af typen '{0}' som ikke er supporteret. Følgende typer vedhæftninger er supporteret: {1}")]
        MsgMitdkUnsupportedFiletype = 155,
        /// <summary>
        /// Members 156 to 158 state the same limit for three channels: at most 10 attachments
        /// besides the main document.
        /// </summary>
        [DefaultDescription(Description = "Digital Post (NgDP) beskeden må max have 10 vedhæftninger ud over hoveddokumentet")]
        MsgNgDpMaxNumberOfAttachments = 156,
        [DefaultDescription(Description = "Mit.dk beskeden må max have 10 vedhæftninger ud over hoveddokumentet")]
        MsgMitdkMaxNumberOfAttachments = 157,
        [DefaultDescription(Description = "eBoks beskeden må max have 10 vedhæftninger ud over hoveddokumentet")]
        MsgEboksMaxNumberOfAttachments = 158,
        [DefaultDescription(Description = "Beskeden til Digital Post (NgDP) indeholder reply data som ikke kunne fjernes korrekt. Afsendelsen er derfor ikke udført")]
        MsgNgDpInvalidBody = 159,
        [DefaultDescription(Description = "Beskeden til MitDK indeholder reply data som ikke kunne fjernes korrekt. Afsendelsen er derfor ikke udført")]
        MsgMitDkInvalidBody = 160,

        /// <summary>
        /// This label ends with a colon and is followed by the recipients that break the policy;
        /// 113 is the matching sentence for a blocked mail.
        /// </summary>
        [DefaultDescription(Description = "Følgende modtager opfylder ikke den pågældende politik:")]
        MsgInvalidMailtypeHeaderRecipientsWithIssue = 161,
        [DefaultDescription(Description = "Kalenderinvitationen kunne ikke afsendes, da den blev blokeret af en politik i din organisation.")]
        MsgCalendarInvitesRecipientsNotAllowedByPolicy = 162,

        [DefaultDescription(Description = "mit.dk MeMo underskrift ")]
        MsgOutboundMitdkSignPart = 163,

        /// <summary>
        /// Unlike the part labels around it, this is a complete error sentence with no trailing
        /// space, used when the main document for a mit.dk signature cannot be found.
        /// </summary>
        [DefaultDescription(Description = "mit.dk MeMo underskrift kunne ikke håndteres. Det var ikke muligt at finde hoveddokumentet")]
        MsgOutboundMitdkSignMissingMainDocument = 164,

        [DefaultDescription(Description = "mit.dk MeMo underskrift med fast rækkefølge ")]
        MsgOutboundMitdkOrderSignPart = 165,
        [DefaultDescription(Description = "Tunnelmail er ikke supporteret pga. opsætning")]
        MsgTunnelmailIsNotSupported = 166,
        [DefaultDescription(Description = "Man kan kun sende på vegene af med mindre fra adressen er en sikker postkasse (fra adresse er ikke den samme som afsender)")]
        MsgInvalidOnbehalf = 167,
        /// <summary>
        /// Subjects 168, 170, 172 and 174 take {0}, while their bodies use hash tokens such as
        /// #USERMAILBOX#, #SECUREMAILBOX#, #MAINSECUREMAILBOX# and #NGDPORMITDK#. string.Format
        /// leaves these tokens untouched, so they have to be replaced separately, and the two
        /// styles must not be mixed.
        /// </summary>
        [DefaultDescription(Description = "Digital Post levering ikke muligt: {0}")]
        MsgReceiveNgDpMemoUserMailboxDeliveryNotPossibleSubject = 168,
        /// <summary>
        /// The body repeats #USERMAILBOX# three times and also names the 150 MB size a mailbox
        /// should accept. Every occurrence of a token must be replaced, or the raw token appears in
        /// the mail.
        /// </summary>
        [DefaultDescription(Description = "Digital Post beskeden er for stor til at levere i postkassen #USERMAILBOX#. Beskeden kan i stedet findes i funktionspostkassen #SECUREMAILBOX#. Årsagen til at beskeden er forsøgt leveret til #USERMAILBOX# er, at beskeden oprindelig blev opmærket med ”Videresend også svar til egen postkasse”. Hvis du har behov for at kunne modtage store videresendte #NGDPORMITDK# beskeder i egen postkasse, skal du kontakte din mail-administrator og have konfigureret din postkasse til at kunne modtage mail på op til 150 MB.")]
        MsgReceiveNgDpMemoUserMailboxDeliveryNotPossibleBody = 169,
        [DefaultDescription(Description = "mit.dk levering ikke muligt: {0}")]
        MsgReceiveMitdkMemoUserMailboxDeliveryNotPossibleSubject = 170,
        [DefaultDescription(Description = "mit.dk beskeden er for stor til at levere i postkassen #USERMAILBOX#. Beskeden kan i stedet findes i funktionspostkassen #SECUREMAILBOX#. Årsagen til at beskeden er forsøgt leveret til #USERMAILBOX# er, at beskeden oprindelig blev opmærket med ”Videresend også svar til egen postkasse”. Hvis du har behov for at kunne modtage store videresendte #NGDPORMITDK# beskeder i egen postkasse, skal du kontakte din mail-administrator og have konfigureret din postkasse til at kunne modtage mail på op til 150 MB.")]
        MsgReceiveMitdkMemoUserMailboxDeliveryNotPossibleBody = 171,
        [DefaultDescription(Description = "Digital Post levering ikke muligt: {0}")]
        MsgReceiveNgDpMemoSecureMailboxDeliveryNotPossibleSubject = 172,
        [DefaultDescription(Description = "Digital Post beskeden er for stor til at levere i funktionspostkassen #SECUREMAILBOX#. Beskeden vil i stedet forsøges leveret i organisationens hovedpostkasse #MAINSECUREMAILBOX#. Bemærk dog, at der kan gå nogle timer, da #NGDPORMITDK# retry procedure først skal udføres. Du skal kontakte din mail-administrator med det samme og sikre at funktionspostkassen #SECUREMAILBOX# fremover tillader modtagelse af mail på op til 150 MB.")]
        MsgReceiveNgDpMemoSecureMailboxDeliveryNotPossibleBody = 173,
        [DefaultDescription(Description = "mit.dk levering ikke muligt: {0}")]
        MsgReceiveMitdkMemoSecureMailboxDeliveryNotPossibleSubject = 174,
        [DefaultDescription(Description = "mit.dk beskeden er for stor til at levere i funktionspostkassen #SECUREMAILBOX#. Beskeden vil i stedet forsøges leveret i organisationens hovedpostkasse #MAINSECUREMAILBOX#. Bemærk dog, at der kan gå nogle timer, da #NGDPORMITDK# retry procedure først skal udføres. Du skal kontakte din mail-administrator med det samme og sikre at funktionspostkassen #SECUREMAILBOX# fremover tillader modtagelse af mail på op til 150 MB.")]
        MsgReceiveMitdkMemoSecureMailboxDeliveryNotPossibleBody = 175,
        [DefaultDescription(Description = "Beskeden (MeMo) var for stor til af afsende for følgende modtager:")]
        MsgSendMemoFailedBecauseOfLimitations = 176,
        /// <summary>
        /// This text takes five arguments. string.Format(text, "mit.dk", 10, 10, 12, 3) gives
        /// "mit.dk er begrænset til 10 MB og 10 bilag (aktuelle størrelse er 12 MB med 3 bilag)".
        /// Passing fewer than five arguments makes string.Format throw a FormatException.
        /// </summary>
        [DefaultDescription(Description = "{0} er begrænset til {1} MB og {2} bilag (aktuelle størrelse er {3} MB med {4} bilag)")]
        MsgSendMemoFailedBecauseOfLimitationsRecipeint = 177,
        /// <summary>
        /// Unlike 177, this text has no recipient argument, so {0} is the size limit and only four
        /// arguments are needed.
        /// </summary>
        [DefaultDescription(Description = "Beskeden er større end max grænsen på {0} MB og {1} bilag (aktuelle størrelse er {2} MB med {3} bilag)")]
        MsgSendMemoFailedBecauseOfMaxLimitations = 178,
        [DefaultDescription(Description = "Størrelsen på et bilag til beskeden må være max 10 MB")]
        MsgSendMemoFailedBecauseOfMaxLimitationOnAttachment = 179,
        [DefaultDescription(Description = "Konvertering af Html mail fejlede")]
        MsgInvalidHtmlMailBody = 180,
        /// <summary>
        /// Members 181 to 183 describe fallback routing from a function mailbox to the main
        /// mailbox. 183 also adds #NGDPORMITDKPORTAL# and says delivery moves to the portal after 8
        /// days.
        /// </summary>
        [DefaultDescription(Description = "Denne #NGDPORMITDK# besked er for stor til at kunne leveres i funktionspostkassen #SECUREMAILBOX#. Der er sendt information om dette til funktionspostkassen. Derfor leveres beskeden i stedet i organisationens hovedpostkasse #MAINSECUREMAILBOX#. Du skal kontakte din mail-administrator med det samme og sikre, at funktionspostkassen #SECUREMAILBOX# fremover tillader modtagelse af mail på op til 150 MB.")]
        MsgReceiveMemoMainSecureMailboxRedirectNdr = 181,
        [DefaultDescription(Description = "Denne #NGDPORMITDK# besked kunne ikke leveres i funktionspostkassen #SECUREMAILBOX#. Derfor leveres beskeden i stedet i organisationens hovedpostkasse #MAINSECUREMAILBOX#. Du skal kontakte din mail-administrator med det samme og undersøge hvorfor levering til #SECUREMAILBOX# ikke er muligt.")]
        MsgReceiveMemoMainSecureMailboxRedirectSmtpError = 182,
        [DefaultDescription(Description = "#NGDPORMITDK# beskeden er for stor til at levere i funktionspostkassen #SECUREMAILBOX# og samtidig også for stor til at levere i organisationens hovedpostkasse #MAINSECUREMAILBOX#. Da den ikke kunne leveres i løbet af de sidste 8 dage vil den blive leveret i portalen #NGDPORMITDKPORTAL# og ikke forsøgt leveret mere. Du skal kontakte din mail-administrator med det samme og sikre at funktionspostkassen #SECUREMAILBOX# samt organisationens hovedpostkasse #MAINSECUREMAILBOX# fremover tillader modtagelse af mail på op til 150 MB.")]
        MsgReceiveMemoOrganisationMailboxDeliveryNotPossibleBody = 183,
        /// <summary>
        /// This is the highest value, and its name lacks the Msg prefix that every other member
        /// has. A new member added after it would take 185 to keep the values free of gaps.
        /// </summary>
        [DefaultDescription(Description = "Mailen kunne ikke håndteres, da modtagerens postkasse ikke findes i IXNEBEX systemets opsætning.")]
        ImapErrorMailboxNotFoundInIxnebexDatabase = 184,
    }
}
