/*
 * Result shape for a fiscalization query: each item describes one electronic document and its
 * recipient, and lists the fiscalization messages recorded for it.
 */
using System;
using System.Collections.Generic;

namespace Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging
{
    public class MerFiscalizationQueryResponseItem
    {
        public string ElectronicID { get; set; }
        public string RecipientIdentificationValue { get; set; }
        public string RecipientName { get; set; }
        public int ChannelType { get; set; }
        public string ChannelTypeDescription { get; set; }
        public string BusinessStatusReason { get; set; }
        /// <summary>
        /// This list has no initializer, so it stays null unless it is set; check it before
        /// iterating.
        /// </summary>
        public List<MerFiscalizationQueryResponseItemMessage> Messages { get; set; }
    }

    public class MerFiscalizationQueryResponseItemMessage
    {
        public int Status { get; set; }
        public string StatusDescription { get; set; }
        public string FiscalizationRequestId { get; set; }
        /// <summary>
        /// This is a non-nullable DateTime, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime DateOfFiscalization { get; set; }
        public string EncodedXml { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorCodeDescription { get; set; }
        public int MessageType { get; set; }
        public string MessageTypeDescription { get; set; }
    }
}
