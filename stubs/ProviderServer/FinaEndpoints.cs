// Stand-in for FINA's e-invoice web services and the external UBL signing service, not the real services: it answers
// the SDK's FinaEInvoiceProvider (Net4 and Net8) from the shared DocumentStore.
// - The two SOAP 1.1 services (send: SendB2BOutgoingInvoicePKIWebService, receive: B2BFinaInvoiceWebService) accept a
//   request only when the WS-Security signature over its soap:Body verifies against the certificate in the header's
//   wsse:BinarySecurityToken (else a soap:Fault, HTTP 500). The caller is the organisation named in HeaderSupplier/SupplierID
//   or HeaderBuyer/BuyerID. Requests are read by local name; answers are unsigned.
// - The signing service (/api/ubl/sign-document) signs the UBL it is sent with the PFX it is sent (enveloped XML signature,
//   RSA-SHA256, in ext:UBLExtensions) and keeps neither the certificate nor its password.
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;

namespace ProviderServer;

public static class FinaEndpoints
{
    public const string SendPath = "/SendB2BOutgoingInvoicePKIWebService/services/SendB2BOutgoingInvoicePKIWebService";
    public const string ReceivePath = "/B2BFinaInvoiceWebService/services/B2BFinaInvoiceWebService";

    private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
    private const string WsseNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
    private const string WsuNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
    private const string ExtNs = "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2";
    private static readonly XNamespace Soap = SoapNs;
    private static readonly XNamespace Iwsc = "http://fina.hr/eracun/b2b/invoicewebservicecomponents/v0.1";

    public record SignDocumentRequest(string? Xml, string? TagName, string? CertificateBase64, string? CertificatePassword);

    /// <summary>A request the service does not accept (a soap:Fault).</summary>
    private class FaultException(string code, string message) : Exception(message)
    {
        public string Code { get; } = code;
    }

    private delegate XElement Operation(DocumentStore store, XElement message, XNamespace ns, Organization caller);

    public static void MapFina(this WebApplication app, DocumentStore store)
    {
        var send = new Dictionary<string, Operation>
        {
            ["EchoMsg"] = Echo,
            ["SendB2BOutgoingInvoiceMsg"] = SendInvoice,
            ["SendB2BOutgoingInvoiceReportingMsg"] = ReportInvoice,
        };
        var receive = new Dictionary<string, Operation>
        {
            ["GetB2BIncomingInvoiceListMsg"] = (s, m, ns, c) => List(s, m, ns, c, incoming: true),
            ["GetB2BOutgoingInvoiceListMsg"] = (s, m, ns, c) => List(s, m, ns, c, incoming: false),
            ["GetB2BIncomingInvoiceMsg"] = (s, m, ns, c) => GetInvoice(s, m, ns, c, incoming: true),
            ["GetB2BOutgoingInvoiceMsg"] = (s, m, ns, c) => GetInvoice(s, m, ns, c, incoming: false),
            ["ChangeB2BIncomingInvoiceStatusMsg"] = ChangeIncomingStatus,
            ["ChangeB2BOutgoingInvoiceStatusMsg"] = ChangeOutgoingStatus,
            ["GetB2BIncomingInvoiceFiskStatusMsg"] = (s, m, ns, c) => FiskStatus(s, m, ns, c, incoming: true),
            ["GetB2BOutgoingInvoiceFiskStatusMsg"] = (s, m, ns, c) => FiskStatus(s, m, ns, c, incoming: false),
        };
        app.MapPost(SendPath, (HttpRequest http) => Service(store, http, send));
        app.MapPost(ReceivePath, (HttpRequest http) => Service(store, http, receive));
        app.MapPost("/api/ubl/sign-document", (SignDocumentRequest request) => SignDocument(request));
    }

    #region SOAP services

    private static async Task<IResult> Service(DocumentStore store, HttpRequest http, Dictionary<string, Operation> operations)
    {
        using var reader = new StreamReader(http.Body);
        var text = await reader.ReadToEndAsync();
        try
        {
            var envelope = new XmlDocument { PreserveWhitespace = true };
            try
            {
                envelope.LoadXml(text);
            }
            catch (XmlException ex)
            {
                throw new FaultException("soap:Client", "Request is not well-formed XML: " + ex.Message);
            }
            var body = envelope.DocumentElement?.LocalName == "Envelope" && envelope.DocumentElement.NamespaceURI == SoapNs
                ? envelope.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Body" && e.NamespaceURI == SoapNs)
                : null;
            var messageNode = body?.ChildNodes.OfType<XmlElement>().FirstOrDefault() ?? throw new FaultException("soap:Client", "Request is not a SOAP 1.1 envelope with a message in its Body");
            VerifySecurity(envelope, body);

            var message = XElement.Parse(messageNode.OuterXml);
            if (!operations.TryGetValue(message.Name.LocalName, out var operation))
                throw new FaultException("soap:Client", $"Operation {message.Name.LocalName} is not served at {http.Path}");
            var header = message.Elements().FirstOrDefault(e => e.Name.LocalName is "HeaderSupplier" or "HeaderBuyer")
                ?? throw new FaultException("soap:Client", "HeaderSupplier or HeaderBuyer is missing");
            var ns = message.Name.Namespace;
            var ackName = ns + (message.Name.LocalName[..^"Msg".Length] + "AckMsg");
            try
            {
                var id = Value(header, "SupplierID") ?? Value(header, "BuyerID");
                var caller = store.FindOrganization(id) ?? throw new StoreException(403, $"Organisation {id} is not known to the service");
                return Answer(new XElement(ackName, MessageAck(message, "ACCEPTED", null, null), operation(store, message, ns, caller).Elements()));
            }
            catch (StoreException ex)
            {
                var code = "S" + ex.Status.ToString(CultureInfo.InvariantCulture);
                return Answer(new XElement(ackName, MessageAck(message, "MSG_NOT_VALID", code, ex.Message),
                    new XElement(Iwsc + "Error", new XElement(Iwsc + "ErrorCode", code), new XElement(Iwsc + "ErrorMessage", ex.Message))));
            }
        }
        catch (FaultException ex)
        {
            var fault = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XAttribute(XNamespace.Xmlns + "wsse", WsseNs),
                new XElement(Soap + "Body", new XElement(Soap + "Fault", new XElement("faultcode", ex.Code), new XElement("faultstring", ex.Message))));
            return Results.Text(fault.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8", statusCode: 500);
        }
    }

    /// <summary>The header's signature must cover the soap:Body and verify with the key of the header's BinarySecurityToken.</summary>
    private static void VerifySecurity(XmlDocument envelope, XmlElement body)
    {
        var names = new XmlNamespaceManager(envelope.NameTable);
        names.AddNamespace("soap", SoapNs);
        names.AddNamespace("wsse", WsseNs);
        names.AddNamespace("wsu", WsuNs);
        names.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
        var security = envelope.SelectSingleNode("/soap:Envelope/soap:Header/wsse:Security", names) as XmlElement
            ?? throw new FaultException("wsse:InvalidSecurity", "wsse:Security header is missing");
        var signature = security.SelectSingleNode("ds:Signature", names) as XmlElement
            ?? throw new FaultException("wsse:InvalidSecurity", "ds:Signature is missing from the wsse:Security header");
        var tokenUri = signature.SelectSingleNode("ds:KeyInfo/wsse:SecurityTokenReference/wsse:Reference/@URI", names)?.Value;
        var token = (tokenUri is ['#', .. var tokenId]
                ? security.SelectNodes("wsse:BinarySecurityToken", names)!.OfType<XmlElement>().FirstOrDefault(t => t.GetAttribute("Id", WsuNs) == tokenId)
                : security.SelectSingleNode("wsse:BinarySecurityToken", names) as XmlElement)
            ?? throw new FaultException("wsse:SecurityTokenUnavailable", "The signature's wsse:BinarySecurityToken is missing");
        X509Certificate2 certificate;
        try
        {
            certificate = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(token.InnerText.Trim()));
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException)
        {
            throw new FaultException("wsse:InvalidSecurityToken", "wsse:BinarySecurityToken is not an X.509 certificate: " + ex.Message);
        }

        var signed = new WsuSignedXml(envelope);
        try
        {
            signed.LoadXml(signature);
            var bodyId = body.GetAttribute("Id", WsuNs);
            if (bodyId.Length == 0 || !signed.SignedInfo!.References.OfType<Reference>().Any(r => r.Uri == "#" + bodyId))
                throw new FaultException("wsse:FailedCheck", "The signature does not cover the soap:Body");
            if (signed.CheckSignature(certificate, verifySignatureOnly: true)) return;
        }
        catch (CryptographicException ex)
        {
            throw new FaultException("wsse:FailedCheck", "The signature cannot be checked: " + ex.Message);
        }
        throw new FaultException("wsse:FailedCheck", $"The signature does not verify against the certificate {certificate.Subject} in the header");
    }

    /// <summary>SignedXml that finds the elements WS-Security references by wsu:Id.</summary>
    private class WsuSignedXml(XmlDocument document) : SignedXml(document)
    {
        public override XmlElement? GetIdElement(XmlDocument? document, string idValue) =>
            base.GetIdElement(document, idValue)
            ?? document?.SelectNodes("//*[@*[local-name()='Id' and namespace-uri()='" + WsuNs + "']]")!.OfType<XmlElement>().FirstOrDefault(e => e.GetAttribute("Id", WsuNs) == idValue);
    }

    private static IResult Answer(XElement ack)
    {
        var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XAttribute(XNamespace.Xmlns + "iwsc", Iwsc),
            new XElement(Soap + "Body", ack));
        return Results.Text(new XDeclaration("1.0", "utf-8", null) + envelope.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
    }

    private static XElement MessageAck(XElement message, string status, string? code, string? text)
    {
        var header = message.Elements().First(e => e.Name.LocalName is "HeaderSupplier" or "HeaderBuyer");
        return new XElement(Iwsc + "MessageAck",
            new XElement(Iwsc + "MessageID", Guid.NewGuid().ToString("N")),
            new XElement(Iwsc + "MessageAckID", Value(header, "MessageID")),
            new XElement(Iwsc + "MessageType", Value(header, "MessageType")),
            new XElement(Iwsc + "AckStatus", status),
            code == null ? null : new XElement(Iwsc + "AckStatusCode", code),
            text == null ? null : new XElement(Iwsc + "AckStatusText", text));
    }

    private static XElement Echo(DocumentStore store, XElement message, XNamespace ns, Organization caller) =>
        new("Ack", new XElement(ns + "EchoData", new XElement(ns + "Echo", Value(message, "Echo"))));

    private static XElement SendInvoice(DocumentStore store, XElement message, XNamespace ns, Organization caller)
    {
        var envelope = Descendant(message, "B2BOutgoingInvoiceEnvelope");
        var supplierInvoiceId = Value(envelope, "SupplierInvoiceID");
        XElement processing;
        try
        {
            var xml = Document(envelope);
            var ubl = XDocument.Load(new MemoryStream(xml)).Root!;
            var buyer = DocumentStore.PartyOib(ubl.Element(Cac + "AccountingCustomerParty")?.Element(Cac + "Party"));
            if (ubl.Element(Cbc + "ID")?.Value.Trim() != supplierInvoiceId || buyer != DocumentStore.Oib(Value(envelope, "BuyerID")))
                throw new StoreException(400, $"SupplierInvoiceID {supplierInvoiceId} and BuyerID {Value(envelope, "BuyerID")} are not the document's number and buyer {buyer}");
            var document = store.Send(xml, caller.Oib);
            processing = new XElement(ns + "CorrectB2BOutgoingInvoice", new XElement(ns + "SupplierInvoiceID", supplierInvoiceId), new XElement(ns + "InvoiceID", document.Id));
        }
        catch (StoreException ex)
        {
            processing = new XElement(ns + "IncorrectB2BOutgoingInvoice", new XElement(ns + "SupplierInvoiceID", supplierInvoiceId),
                new XElement(ns + "ErrorCode", "S" + ex.Status.ToString(CultureInfo.InvariantCulture)), new XElement(ns + "ErrorMessage", ex.Message));
        }
        return new XElement("Ack", new XElement(ns + "B2BOutgoingInvoiceEnvelope", new XElement(ns + "B2BOutgoingInvoiceProcessing", processing)));
    }

    /// <summary>A report of a document not delivered through the exchange: the signed UBL must be the caller's; it is not stored.</summary>
    private static XElement ReportInvoice(DocumentStore store, XElement message, XNamespace ns, Organization caller)
    {
        var envelope = Descendant(message, "B2BOutgoingInvoiceEnvelope");
        var ubl = XDocument.Load(new MemoryStream(Document(envelope))).Root!;
        var supplier = DocumentStore.PartyOib(ubl.Element(Cac + "AccountingSupplierParty")?.Element(Cac + "Party"));
        if (supplier != caller.Oib) throw new StoreException(403, $"Supplier {supplier} in the document is not the sender {caller.Oib}");
        if (ubl.Element(Cbc + "ID")?.Value.Trim() != Value(envelope, "SupplierInvoiceID")) throw new StoreException(400, "SupplierInvoiceID is not the document's number");
        return new XElement("Ack");
    }

    private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
    private static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";

    /// <summary>The base64 UBL of an InvoiceEnvelope/CreditNoteEnvelope; its last signature (the signing service's) must verify.</summary>
    private static byte[] Document(XElement envelope)
    {
        var item = envelope.Elements().FirstOrDefault(e => e.Name.LocalName is "InvoiceEnvelope" or "CreditNoteEnvelope")
            ?? throw new StoreException(400, "InvoiceEnvelope or CreditNoteEnvelope is missing");
        byte[] xml;
        try
        {
            xml = Convert.FromBase64String(item.Value);
        }
        catch (FormatException)
        {
            throw new StoreException(400, $"{item.Name.LocalName} is not base64");
        }
        var document = new XmlDocument { PreserveWhitespace = true };
        try
        {
            document.Load(new MemoryStream(xml));
        }
        catch (XmlException ex)
        {
            throw new StoreException(400, "Document is not well-formed XML: " + ex.Message);
        }
        if (document.DocumentElement!.LocalName != item.Name.LocalName[..^"Envelope".Length])
            throw new StoreException(400, $"{item.Name.LocalName} holds a {document.DocumentElement.LocalName}");
        var signature = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).OfType<XmlElement>().LastOrDefault()
            ?? throw new StoreException(400, "Document is not signed");
        var signed = new SignedXml(document);
        try
        {
            signed.LoadXml(signature);
            var certificate = signed.KeyInfo.OfType<KeyInfoX509Data>().SelectMany(d => d.Certificates!.OfType<X509Certificate2>()).FirstOrDefault();
            if (certificate != null && signed.CheckSignature(certificate, verifySignatureOnly: true)) return xml;
        }
        catch (CryptographicException)
        {
        }
        throw new StoreException(400, "Document signature does not verify");
    }

    private static XElement List(DocumentStore store, XElement message, XNamespace ns, Organization caller, bool incoming)
    {
        var documents = incoming ? store.Inbox(caller.Oib) : store.Outbox(caller.Oib);
        var range = Optional(message, "DateRange");
        if (range != null)
        {
            var from = Date(Value(range, "From"));
            var to = Date(Value(range, "To"));
            bool In(DateTime d) => (from == null || d >= from) && (to == null || d <= to);
            documents = documents.Where(d => In(d.IssueDate) || In(d.Created.LocalDateTime)).ToList();
        }
        var status = Value(Optional(message, "InvoiceStatus"), "StatusCode");
        if (status != null)
            documents = documents.Where(d => StatusCode(d) == status || status == "PAYMENT_RECEIVED" && d.State is DocumentState.Paid or DocumentState.PartiallyPaid).ToList();
        var ids = Optional(message, "InvoiceIDRange");
        if (ids != null)
        {
            long Id(string? v) => long.TryParse(v, NumberStyles.None, CultureInfo.InvariantCulture, out var id) ? id : throw new StoreException(400, $"InvoiceIDRange value {v} is not a number");
            var (from, to) = (Id(Value(ids, "From")), Id(Value(ids, "To")));
            documents = documents.Where(d => Id(d.Id) > from && Id(d.Id) <= to).ToList();
        }

        var list = incoming ? "B2BIncomingInvoice" : "B2BOutgoingInvoice";
        return new XElement("Ack", new XElement(ns + (list + "List"), documents.Select(d => new XElement(ns + list,
            new XElement(ns + "InvoiceID", d.Id),
            incoming ? new XElement(ns + "SupplierID", "9934:" + d.SupplierOib) : new XElement(ns + "BuyerID", "9934:" + d.BuyerOib),
            incoming || d.BuyerBu == null ? null : new XElement(ns + "AdditionalBuyerID", d.BuyerBu),
            new XElement(ns + "SupplierInvoiceID", d.Number),
            new XElement(ns + (incoming ? "SupplierRegistrationName" : "BuyerRegistrationName"), incoming ? d.SupplierName : d.BuyerName),
            new XElement(ns + "InvoiceIssueDate", d.IssueDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
            new XElement(ns + "DocumentCurrencyCode", d.Currency),
            new XElement(ns + "InvoicePayableAmount", d.Amount.ToString(CultureInfo.InvariantCulture)),
            InvoiceStatus(d)))));
    }

    private static XElement GetInvoice(DocumentStore store, XElement message, XNamespace ns, Organization caller, bool incoming)
    {
        var d = Own(store, message, caller, incoming);
        return new XElement("Ack", new XElement(ns + (incoming ? "B2BIncomingInvoice" : "B2BOutgoingInvoice"),
            new XElement(ns + "InvoiceID", d.Id),
            InvoiceStatus(d),
            new XElement(ns + (incoming ? "IncomingInvoiceEnvelope" : "OutgoingInvoiceEnvelope"),
                new XElement(ns + (d.Type + "Envelope"), Convert.ToBase64String(d.Xml)))));
    }

    private static XElement ChangeIncomingStatus(DocumentStore store, XElement message, XNamespace ns, Organization caller)
    {
        var d = Own(store, message, caller, incoming: true);
        var status = Descendant(message, "InvoiceStatus");
        var note = Value(status, "Note");
        switch (Value(status, "StatusCode"))
        {
            case "RECEIVING_CONFIRMED":
                store.ChangeStatus(d, caller.Oib, DocumentState.Delivered, note, DateTimeOffset.Now);
                break;
            case "APPROVED":
                store.ChangeStatus(d, caller.Oib, DocumentState.Approved, note, DateTimeOffset.Now);
                break;
            case "REJECTED":
                store.Reject(d, caller.Oib, Value(status, "CodeReason"), note, DateTimeOffset.Now);
                break;
            case var other:
                throw new StoreException(400, $"The buyer cannot set status {other}");
        }
        return new XElement("Ack");
    }

    private static XElement ChangeOutgoingStatus(DocumentStore store, XElement message, XNamespace ns, Organization caller)
    {
        var d = Own(store, message, caller, incoming: false);
        var status = Descendant(message, "OutgoingInvoiceStatus");
        if (Value(status, "StatusCode") != "PAYMENT_RECEIVED") throw new StoreException(400, $"The supplier cannot set status {Value(status, "StatusCode")}");
        if (!decimal.TryParse(Value(status, "PayedAmount"), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount)) throw new StoreException(400, "PayedAmount is not a number");
        store.MarkPaid(d, caller.Oib, amount, Value(status, "PaymentMeansCode"), Date(Value(status, "PayedDate")) is { } paid ? new DateTimeOffset(paid) : DateTimeOffset.Now);
        return new XElement("Ack");
    }

    private static XElement FiskStatus(DocumentStore store, XElement message, XNamespace ns, Organization caller, bool incoming)
    {
        var d = Own(store, message, caller, incoming);
        XElement? Record(string name, RecordKind kind) => d.Latest(kind) is { } r
            ? new XElement(ns + name, new XElement(ns + "Status", r.Successful ? "true" : "false"), new XElement(ns + "StatusTimestamp", XmlConvert.ToString(r.Timestamp)))
            : null;
        return new XElement("Ack", new XElement(ns + (incoming ? "B2BIncomingInvoiceFiskStatus" : "B2BOutgoingInvoiceFiskStatus"),
            new XElement(ns + "InvoiceID", d.Id),
            Record("FiskStatus", incoming ? RecordKind.IncomingFiscalization : RecordKind.OutgoingFiscalization),
            incoming ? Record("ReportRejectionStatus", RecordKind.RejectionReport) : Record("ReportPaymentStatus", RecordKind.PaymentReport)));
    }

    /// <summary>The document the message's InvoiceID names, which the caller received (incoming) or sent.</summary>
    private static StoredDocument Own(DocumentStore store, XElement message, Organization caller, bool incoming)
    {
        var id = Value(message, "InvoiceID");
        var d = store.Get(id, caller.Oib);
        if ((incoming ? d.BuyerOib : d.SupplierOib) != caller.Oib)
            throw new StoreException(404, $"Document {id} is not an {(incoming ? "incoming" : "outgoing")} document of {caller.Oib}");
        return d;
    }

    private static string StatusCode(StoredDocument d) => d.State switch
    {
        DocumentState.New => "RECEIVED",
        DocumentState.Delivered => "RECEIVING_CONFIRMED",
        DocumentState.Approved => "APPROVED",
        DocumentState.Rejected => "REJECTED",
        DocumentState.PartiallyPaid => "PAYMENT_PARTIALLY_FULFILLED",
        _ => "PAYMENT_FULFILLED",
    };

    private static XElement InvoiceStatus(StoredDocument d)
    {
        var last = d.History.LastOrDefault(h => h.State == d.State);
        return new XElement(Iwsc + "InvoiceStatus",
            new XElement(Iwsc + "StatusCode", StatusCode(d)),
            last?.Note == null ? null : new XElement(Iwsc + "Note", last.Note),
            last?.Code is "VAT_REASON" or "NOT_VAT_REASON" or "OTHER_REASON" ? new XElement(Iwsc + "CodeReason", last.Code) : null);
    }

    private static XElement Descendant(XElement element, string name) =>
        Optional(element, name) ?? throw new StoreException(400, $"{name} is missing");

    private static XElement? Optional(XElement? element, string name) => element?.Descendants().FirstOrDefault(e => e.Name.LocalName == name);

    private static string? Value(XElement? element, string name) => Optional(element, name)?.Value;

    private static DateTime? Date(string? value) =>
        string.IsNullOrEmpty(value) ? null : XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Local);

    #endregion

    #region Signing service

    private static IResult SignDocument(SignDocumentRequest request)
    {
        if (string.IsNullOrEmpty(request.Xml) || string.IsNullOrEmpty(request.TagName) || string.IsNullOrEmpty(request.CertificateBase64))
            return Results.Json(new { error = "Xml, TagName and CertificateBase64 are required" }, statusCode: 400);
        X509Certificate2 certificate;
        try
        {
            // EphemeralKeySet: the private key stays in memory only and is gone with the certificate
            certificate = X509CertificateLoader.LoadPkcs12(Convert.FromBase64String(request.CertificateBase64), request.CertificatePassword, X509KeyStorageFlags.EphemeralKeySet);
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException)
        {
            return Results.Json(new { error = "CertificateBase64 with CertificatePassword is not a PKCS#12 certificate: " + ex.Message }, statusCode: 400);
        }
        using (certificate)
        using (var key = certificate.GetRSAPrivateKey())
        {
            if (key == null) return Results.Json(new { error = "The certificate has no RSA private key" }, statusCode: 400);
            var document = new XmlDocument { PreserveWhitespace = true };
            try
            {
                document.LoadXml(request.Xml);
            }
            catch (XmlException ex)
            {
                return Results.Json(new { error = "Xml is not well-formed: " + ex.Message }, statusCode: 400);
            }
            var root = document.DocumentElement!;
            if (root.LocalName != request.TagName) return Results.Json(new { error = $"The document is a {root.LocalName}, not a {request.TagName}" }, statusCode: 400);

            // ext:UBLExtensions is the first child of the UBL root; the signature goes into a new ext:UBLExtension of it
            var extensions = root.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "UBLExtensions" && e.NamespaceURI == ExtNs);
            if (extensions == null)
            {
                extensions = document.CreateElement("ext", "UBLExtensions", ExtNs);
                root.PrependChild(extensions);
            }
            var content = document.CreateElement("ext", "ExtensionContent", ExtNs);
            var extension = document.CreateElement("ext", "UBLExtension", ExtNs);
            extensions.AppendChild(extension);
            extension.AppendChild(content);

            var signed = new SignedXml(document) { SigningKey = key };
            signed.SignedInfo!.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            signed.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
            var reference = new Reference("") { DigestMethod = SignedXml.XmlDsigSHA256Url };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigExcC14NTransform());
            signed.AddReference(reference);
            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificate));
            signed.KeyInfo = keyInfo;
            signed.ComputeSignature();
            content.AppendChild(document.ImportNode(signed.GetXml(), true));

            return Results.Json(new { SignedXml = document.OuterXml });
        }
    }

    #endregion
}
