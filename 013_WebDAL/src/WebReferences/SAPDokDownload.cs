using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

// Client proxy (web reference) for the SAP archive document download service, document/literal.
// Only the operation, types and fields that SAPConnection uses are declared.
namespace WebDAL.SAPDokDownload
{
    [WebServiceBinding(Name = "ArchiveDocDownload_OBinding", Namespace = ESAPDokDownload.NS)]
    public class ESAPDokDownload : SoapHttpClientProtocol
    {
        public const string NS = "urn:info:global";

        [SoapDocumentMethod(NS + "/ArchiveDocDownload_O", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("ArchiveDocDownloadResponse", Namespace = NS)]
        public ct_ArchiveDocDownloadResponse_V1 ArchiveDocDownload_O([XmlElement("ArchiveDocDownloadRequest", Namespace = NS)] ct_ArchiveDocDownloadRequest_V1 request)
        {
            return (ct_ArchiveDocDownloadResponse_V1)Invoke("ArchiveDocDownload_O", new object[] { request })[0];
        }
    }

    [XmlType(Namespace = ESAPDokDownload.NS)]
    public class ct_ArchiveDocDownloadRequest_V1
    {
        public string CustomerId { get; set; }
        public string ArchiveDocumentId { get; set; }
        public string ArchiveDocumentType { get; set; }
        public string ArchiveId { get; set; }
    }

    [XmlType(Namespace = ESAPDokDownload.NS)]
    public class ct_ArchiveDocDownloadResponse_V1
    {
        public string DocumentSource { get; set; }
    }
}
