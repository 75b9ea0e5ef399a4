using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

// Client proxy (web reference) for the SAP narcotic confirmation upload service, document/literal.
// Only the operation, types and fields that SAPConnection uses are declared.
namespace WebDAL.SAPConfUpload
{
    [WebServiceBinding(Name = "NarcoticConfUpload_OBinding", Namespace = ESAPConfUpload.NS)]
    public class ESAPConfUpload : SoapHttpClientProtocol
    {
        public const string NS = "urn:info:global";

        [SoapDocumentMethod(NS + "/NarcoticConfUpload_O", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("NarcoticConfUploadResponse", Namespace = NS)]
        public ct_NarcoticConfUploadResponse_V1 NarcoticConfUpload_O([XmlElement("NarcoticConfUploadRequest", Namespace = NS)] ct_NarcoticConfUploadRequest_V1 request)
        {
            return (ct_NarcoticConfUploadResponse_V1)Invoke("NarcoticConfUpload_O", new object[] { request })[0];
        }
    }

    [XmlType(Namespace = ESAPConfUpload.NS)]
    public class ct_NarcoticConfUploadRequest_V1
    {
        public string CustomerId { get; set; }
        public string DeliveryNumber { get; set; }
        public string LongHandlingUnitId { get; set; }
        public string PodCode { get; set; }
        public string PdfSource { get; set; }
        public ct_NarcoticConfUploadRequest_V1Items Items { get; set; }
    }

    [XmlType(Namespace = ESAPConfUpload.NS)]
    public class ct_NarcoticConfUploadRequest_V1Items
    {
        [XmlElement("Item")]
        public ct_NarcoticConfUploadRequestItem_V1[] Item { get; set; }
    }

    [XmlType(Namespace = ESAPConfUpload.NS)]
    public class ct_NarcoticConfUploadRequestItem_V1
    {
        public string CentralPharmaNumber { get; set; }
        public decimal Quantity { get; set; }
    }

    [XmlType(Namespace = ESAPConfUpload.NS)]
    public class ct_NarcoticConfUploadResponse_V1
    {
        public ct_NarcoticConfUploadResponse_V1Status Status { get; set; }
    }

    [XmlType(Namespace = ESAPConfUpload.NS)]
    public class ct_NarcoticConfUploadResponse_V1Status
    {
        public string MessageType { get; set; }
        public string MessageClass { get; set; }
        public string MessageNumber { get; set; }
        public string MessageText { get; set; }
    }
}
