using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

// Client proxy (web reference) for the SAP delivery detail service, document/literal.
// Only the operation, types and fields that SAPConnection uses are declared.
namespace WebDAL.SAPDeliveryDetail
{
    [WebServiceBinding(Name = "DeliveryDetail_OBinding", Namespace = ESAPDeliveryDetail.NS)]
    public class ESAPDeliveryDetail : SoapHttpClientProtocol
    {
        public const string NS = "urn:info:global";

        [SoapDocumentMethod(NS + "/DeliveryDetail_O", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("DeliveryDetailResponse", Namespace = NS)]
        public ct_DeliveryDetailResponse_V3 DeliveryDetail_O([XmlElement("DeliveryDetailRequest", Namespace = NS)] ct_DeliveryDetailRequest_V1 request)
        {
            return (ct_DeliveryDetailResponse_V3)Invoke("DeliveryDetail_O", new object[] { request })[0];
        }
    }

    [XmlType(Namespace = ESAPDeliveryDetail.NS)]
    public class ct_DeliveryDetailRequest_V1
    {
        public string CustomerId { get; set; }
        public string DeliveryNumber { get; set; }
        public string PodCode { get; set; }
        public string LongHandlingUnitId { get; set; }
    }

    [XmlType(Namespace = ESAPDeliveryDetail.NS)]
    public class ct_DeliveryDetailResponse_V3
    {
        public ct_DeliveryDetailResponse_V3Rows Rows { get; set; }
    }

    [XmlType(Namespace = ESAPDeliveryDetail.NS)]
    public class ct_DeliveryDetailResponse_V3Rows
    {
        [XmlElement("Row")]
        public ct_DeliveryDetailResponseRow[] Row { get; set; }
    }

    [XmlType(Namespace = ESAPDeliveryDetail.NS)]
    public class ct_DeliveryDetailResponseRow
    {
        [XmlElement(DataType = "date")]
        public DateTime DeliveryDate { get; set; }
        public ct_DeliveryDetailResponseRowPositions Positions { get; set; }
        public ct_DeliveryDetailResponseRowArchiveDocuments ArchiveDocuments { get; set; }
    }

    [XmlType(Namespace = ESAPDeliveryDetail.NS)]
    public class ct_DeliveryDetailResponseRowPositions
    {
        [XmlElement("Position")]
        public ct_DeliveryDetailResponsePosition[] Position { get; set; }
    }

    [XmlType(Namespace = ESAPDeliveryDetail.NS)]
    public class ct_DeliveryDetailResponsePosition
    {
        public string PositionNumber { get; set; }
        public string CentralPharmaNumber { get; set; }
        public string ProductName { get; set; }
        public decimal Quantity { get; set; }
    }

    [XmlType(Namespace = ESAPDeliveryDetail.NS)]
    public class ct_DeliveryDetailResponseRowArchiveDocuments
    {
        [XmlElement("ArchiveDocument")]
        public ct_DeliveryDetailResponseArchiveDocument[] ArchiveDocument { get; set; }
    }

    [XmlType(Namespace = ESAPDeliveryDetail.NS)]
    public class ct_DeliveryDetailResponseArchiveDocument
    {
        public string ArchiveObjectType { get; set; }
        public string ArchiveDocumentId { get; set; }
        public string ArchiveDocumentType { get; set; }
        public string ArchiveId { get; set; }
    }
}
