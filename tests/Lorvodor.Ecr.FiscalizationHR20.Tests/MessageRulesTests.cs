/*
 * Pins formatting rules that must not depend on the machine's time zone or culture, and checks two
 * provider answers as the message handlers read them. One test sets CurrentCulture to hr-HR and
 * restores it, while the other two pass hand-built MojERacun and Fina answers straight to the
 * handlers' fill or process methods, with default settings and no network.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Exceptions;
using Lorvodor.Ecr.FiscalizationHR20.Helpers;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Providers.Fina;
using Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun;
using Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging.Enums;
using Xunit;

namespace Lorvodor.Ecr.FiscalizationHR20.Tests
{
    /// <summary>Rules the providers' requests and answers rest on: dates and query values as sent, and provider answers read by the message handlers.</summary>
    public class MessageRulesTests
    {
        [Fact]
        public void Dates_and_query_values_are_written_the_same_in_every_time_zone_and_culture()
        {
            var utc = new DateTime(2026, 12, 1, 10, 30, 0, DateTimeKind.Utc);
            // Parsing the written string back must give the same instant, so the offset or UTC
            // marker is written correctly.
            Assert.Equal(new DateTimeOffset(utc), DateTimeOffset.Parse(utc.ToIso8601String(), CultureInfo.InvariantCulture));

            var culture = CultureInfo.CurrentCulture;
            try
            {
                // hr-HR writes decimals with a comma, so a culture-sensitive conversion would
                // produce 12,5 instead of 12.5.
                CultureInfo.CurrentCulture = new CultureInfo("hr-HR");
                // The boolean stays lowercase true, as in the JSON.
                Assert.Equal("amount=12.5&paid=true", JsonToQueryStringConverter.Convert("{\"amount\":12.5,\"paid\":true}"));
            }
            finally
            {
                // Restored in finally so that a failed assertion does not leave hr-HR for other
                // tests on the same thread.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void MojERacun_outgoing_fisk_status_without_a_fiscalization_message_is_none()
        {
            // The only message is a rejection document with status Ok, and there is no
            // fiscalization message at all.
            var answer = new List<MerFiscalizationQueryResponseItem>
            {
                new MerFiscalizationQueryResponseItem
                {
                    ElectronicID = "42", ChannelType = (int)ElectronicInvoiceChannelTypeEnum.Outgoing,
                    Messages = new List<MerFiscalizationQueryResponseItemMessage>
                    {
                        new MerFiscalizationQueryResponseItemMessage { MessageType = (int)ElectronicInvoiceMessageTypeEnum.RejectionDocument, Status = (int)ElectronicInvoiceMessageResponseStatusEnum.Ok }
                    }
                }
            };

            var response = new MojERacunMessageHandler(new FiscalizationProviderSettings())
                .FillGetOutgoingDocumentStatusResponse(new GetOutgoingDocumentFiskStatusResponse(), answer, new GetOutgoingDocumentFiskStatusRequest { DocumentIdentifier = "42" });

            // With no fiscalization message, the status is None rather than an error, and the
            // identifier is taken from the request.
            Assert.Equal(("42", FiscalizationStatusEnum.None), (response.DocumentIdentifier, response.Fiscalization.Status));
        }

        [Fact]
        public void Fina_incoming_status_change_that_is_not_accepted_fails_without_an_error_element()
        {
            // The ack reports SYSTEM_ERROR with only a status code and text, and no error element
            // to read.
            var answer = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                "<ChangeB2BIncomingInvoiceStatusAckMsg xmlns=\"http://fina.hr/eracun/b2b/ChangeB2BIncomingInvoiceStatus/v0.1\" xmlns:iwsc=\"http://fina.hr/eracun/b2b/invoicewebservicecomponents/v0.1\">" +
                "<iwsc:MessageAck><iwsc:AckStatus>SYSTEM_ERROR</iwsc:AckStatus><iwsc:AckStatusCode>S500</iwsc:AckStatusCode><iwsc:AckStatusText>Sustav nije dostupan</iwsc:AckStatusText></iwsc:MessageAck>" +
                "</ChangeB2BIncomingInvoiceStatusAckMsg></soap:Body></soap:Envelope>";

            var error = Assert.Throws<FiscalizationException>(() => new FinaMessageHandler(new FiscalizationProviderSettings()).ProcessChangeB2BIncomingInvoiceStatus(answer));

            // The single error carries the AckStatusCode, so the failure is still explained
            // without an error element.
            Assert.Contains("S500", Assert.Single(error.Errors).Message);
        }
    }
}
