using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

// Client proxy (web reference) for the SAP delivery list service, document/literal.
// Only the operation, types and fields that SAPConnection uses are declared.
namespace WebDAL.SAPDeliveryOverview
{
    [WebServiceBinding(Name = "DeliveryOverview_OBinding", Namespace = ESAPDeliveryOverview.NS)]
    public class ESAPDeliveryOverview : SoapHttpClientProtocol
    {
        public const string NS = "urn:info:global";

        [SoapDocumentMethod(NS + "/DeliveryOverview_O", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("DeliveryOverviewResponse", Namespace = NS)]
        public ct_DeliveryOverviewResponse_V1 DeliveryOverview_O([XmlElement("DeliveryOverviewRequest", Namespace = NS)] ct_DeliveryOverviewRequest_V1 request)
        {
            return (ct_DeliveryOverviewResponse_V1)Invoke("DeliveryOverview_O", new object[] { request })[0];
        }
    }

    [XmlType(Namespace = ESAPDeliveryOverview.NS)]
    public class ct_DeliveryOverviewRequest_V1
    {
        public string CustomerId { get; set; }

        [XmlElement(DataType = "date")]
        public DateTime FromDate { get; set; }

        [XmlElement(DataType = "date")]
        public DateTime ToDate { get; set; }
    }

    [XmlType(Namespace = ESAPDeliveryOverview.NS)]
    public class ct_DeliveryOverviewResponse_V1
    {
        public ct_DeliveryOverviewResponse_V1Rows Rows { get; set; }
        public ct_DeliveryOverviewResponse_V1Status Status { get; set; }
    }

    [XmlType(Namespace = ESAPDeliveryOverview.NS)]
    public class ct_DeliveryOverviewResponse_V1Rows
    {
        [XmlElement("Row")]
        public ct_DeliveryOverviewResponse_V1RowsRow[] Row { get; set; }
    }

    [XmlType(Namespace = ESAPDeliveryOverview.NS)]
    public class ct_DeliveryOverviewResponse_V1RowsRow
    {
        public string DeliveryNumber { get; set; }

        [XmlElement(DataType = "date")]
        public DateTime DeliveryDate { get; set; }
    }

    [XmlType(Namespace = ESAPDeliveryOverview.NS)]
    public class ct_DeliveryOverviewResponse_V1Status
    {
        public string MessageNumber { get; set; }
    }
}
