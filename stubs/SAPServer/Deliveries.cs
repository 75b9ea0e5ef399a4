// Stand-in for the SAP web-service host: the deliveries the stand-in server keeps and the
// confirmations it records. Not part of the program; see SAPServer.cs.
using System;
using System.Collections.Generic;

namespace SAPServer
{
    public class Delivery
    {
        public string CustomerId { get; set; }
        public string DeliveryNumber { get; set; }
        public DateTime DeliveryDate { get; set; }
        /// <summary>An invoiced delivery takes no more confirmations.</summary>
        public bool Invoiced { get; set; }
        public List<Position> Positions { get; set; } = new List<Position>();
        public List<ArchiveDocument> ArchiveDocuments { get; set; } = new List<ArchiveDocument>();
    }

    public class Position
    {
        public string PositionNumber { get; set; }
        public string CentralPharmaNumber { get; set; }
        public string ProductName { get; set; }
        public decimal Quantity { get; set; }
    }

    public class ArchiveDocument
    {
        public string ArchiveObjectType { get; set; }
        public string ArchiveDocumentId { get; set; }
        public string ArchiveDocumentType { get; set; }
        public string ArchiveId { get; set; }
        public byte[] Content { get; set; }
    }

    /// <summary>One accepted narcotic confirmation, as the client sent it.</summary>
    public class Upload
    {
        public string CustomerId { get; set; }
        public string DeliveryNumber { get; set; }
        public string LongHandlingUnitId { get; set; }
        public string PodCode { get; set; }
        public string PdfSource { get; set; }
        public List<Position> Items { get; set; } = new List<Position>();
    }
}
