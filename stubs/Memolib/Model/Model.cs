// Stand-in for the MeMo library (Dk.Digst.Digital.Post.Memolib.Model), written from the project's callers.
// Only the members TalriRel uses. The member names are also the JSON names of the customers'
// MemoHeaderInfo.json / MemoHeader.json files (Newtonsoft) and the XML element names (XmlSerializer),
// so they are kept exactly as the callers write them. A "...Specified" flag says whether its value is
// written to XML.
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace Dk.Digst.Digital.Post.Memolib.Model
{
    /// <summary>
    /// These are XmlSerializer types in the MeMo namespace. Message is the root element, with
    /// memoVersion and memoSchVersion as attributes and the header and body as child elements.
    /// Arrays marked XmlElement are written as repeated elements with no wrapper element, and enum
    /// values are written by name. doNotDeliverUntilDate is written as a date with no time part.
    /// File holds its data only in content, and the serializer reads and writes it through
    /// contentBase64, which trims whitespace around the text when reading.
    /// </summary>
    [XmlType(Namespace = MeMoXml.Namespace)]
    public enum memoMessageType
    {
        DIGITALPOST,
        NEMSMS
    }

    [XmlType(Namespace = MeMoXml.Namespace)]
    [XmlRoot("Message", Namespace = MeMoXml.Namespace)]
    public class Message
    {
        public MessageHeader MessageHeader { get; set; }
        public MessageBody MessageBody { get; set; }

        [XmlAttribute]
        public decimal memoVersion { get; set; }

        [XmlAttribute]
        public string memoSchVersion { get; set; }
    }

    [XmlType(Namespace = MeMoXml.Namespace)]
    public class MessageHeader
    {
        public memoMessageType messageType { get; set; }
        public string messageUUID { get; set; }
        public string messageID { get; set; }
        public string label { get; set; }
        public string notification { get; set; }
        public string additionalNotification { get; set; }
        public bool reply { get; set; }
        public DateTime replyByDateTime { get; set; }
        [XmlIgnore]
        public bool replyByDateTimeSpecified { get; set; }
        [XmlElement(DataType = "date")]
        public DateTime doNotDeliverUntilDate { get; set; }
        [XmlIgnore]
        public bool doNotDeliverUntilDateSpecified { get; set; }
        public string postType { get; set; }
        public bool legalNotification { get; set; }
        public Sender Sender { get; set; }
        public Recipient Recipient { get; set; }
        public ContentData ContentData { get; set; }
        public ForwardData ForwardData { get; set; }
        [XmlElement("ReplyData")]
        public ReplyData[] ReplyData { get; set; }
    }

    [XmlType(Namespace = MeMoXml.Namespace)]
    public class Sender
    {
        public string senderID { get; set; }
        public string idType { get; set; }
        public string label { get; set; }
        public AttentionData AttentionData { get; set; }
        public ContactPoint ContactPoint { get; set; }
    }

    [XmlType(Namespace = MeMoXml.Namespace)]
    public class Recipient
    {
        public string recipientID { get; set; }
        public string idType { get; set; }
        public string label { get; set; }
        public AttentionData AttentionData { get; set; }
        public ContactPoint ContactPoint { get; set; }
    }

    [XmlType(Namespace = MeMoXml.Namespace)]
    public class ContactPoint
    {
        public string contactGroup { get; set; }
        public string contactPointID { get; set; }
        public string label { get; set; }
    }

    [XmlType(Namespace = MeMoXml.Namespace)]
    public class AttentionData
    {
        public AttentionPerson AttentionPerson { get; set; }
        public ProductionUnit ProductionUnit { get; set; }
    }

    [XmlType(Namespace = MeMoXml.Namespace)]
    public class AttentionPerson
    {
        public string label { get; set; }
    }

    [XmlType(Namespace = MeMoXml.Namespace)]
    public class ProductionUnit
    {
        public long productionUnitNumber { get; set; }
    }

    [XmlType(Namespace = MeMoXml.Namespace)]
    public class ContentData
    {
        public CPRdata CPRdata { get; set; }
        public CVRdata CVRdata { get; set; }
    }

    [XmlType(Namespace = MeMoXml.Namespace)]
    public class CPRdata
    {
        public string cprNumber { get; set; }
    }

    [XmlType(Namespace = MeMoXml.Namespace)]
    public class CVRdata
    {
        public string cvrNumber { get; set; }
    }

    [XmlType(Namespace = MeMoXml.Namespace)]
    public class ForwardData
    {
        public string comment { get; set; }
    }

    [XmlType(Namespace = MeMoXml.Namespace)]
    public class ReplyData
    {
        public string messageID { get; set; }
        public string messageUUID { get; set; }
        public string replyUUID { get; set; }
        public string senderID { get; set; }
        public string recipientID { get; set; }
        public string caseID { get; set; }
        public string contactPointID { get; set; }
        public string generatingSystemID { get; set; }
        public string comment { get; set; }
        [XmlElement("AdditionalReplyData")]
        public AdditionalReplyData[] AdditionalReplyData { get; set; }
    }

    [XmlType(Namespace = MeMoXml.Namespace)]
    public class AdditionalReplyData
    {
        public string label { get; set; }
        public string value { get; set; }
    }

    [XmlType(Namespace = MeMoXml.Namespace)]
    public class MessageBody
    {
        public DateTime createdDateTime { get; set; }
        public MainDocument MainDocument { get; set; }
        [XmlElement("AdditionalDocument")]
        public AdditionalDocument[] AdditionalDocument { get; set; }
        [XmlElement("TechnicalDocument")]
        public TechnicalDocument[] TechnicalDocument { get; set; }
    }

    [XmlType(Namespace = MeMoXml.Namespace)]
    public class MainDocument
    {
        public string mainDocumentID { get; set; }
        [XmlElement("File")]
        public File[] File { get; set; }
    }

    [XmlType(Namespace = MeMoXml.Namespace)]
    public class AdditionalDocument
    {
        [XmlElement("File")]
        public File[] File { get; set; }
    }

    [XmlType(Namespace = MeMoXml.Namespace)]
    public class TechnicalDocument
    {
        [XmlElement("File")]
        public File[] File { get; set; }
    }

    [XmlType(Namespace = MeMoXml.Namespace)]
    public class File
    {
        public string encodingFormat { get; set; }
        public string filename { get; set; }
        public string language { get; set; }

        /// <summary>
        /// The file's data as base64 text, held as its ASCII bytes (FileContentBuilder.Base64Content);
        /// decode with Convert.FromBase64String(Encoding.ASCII.GetString(content)).
        /// </summary>
        [XmlIgnore]
        public byte[] content { get; set; }

        /// <summary>The XML text of the content element: the base64 text itself, not encoded again.</summary>
        [XmlElement("content")]
        [IgnoreDataMember]
        public string contentBase64
        {
            get { return content == null ? null : Encoding.ASCII.GetString(content); }
            set { content = value == null ? null : Encoding.ASCII.GetBytes(value.Trim()); }
        }
    }
}
