/*
 * Simulates an e-invoice exchange entirely in memory: documents sent through SendOutgoingDocument
 * and documents parsed from XML files in an optional configured folder live in one static
 * dictionary shared by every instance in the process. Each entry has a generated GUID key plus
 * supplier and buyer tax numbers in "scheme:value" form, and the configured organization's full
 * tax number decides whether an entry is in its outbox (as supplier) or its inbox (as buyer). The
 * get and query methods read entries, the buyer changes status and the supplier records payment,
 * all under one lock. Private helpers pull amounts, ids, dates and names from the Invoice or
 * CreditNote part selected by DocumentType. The remaining operations return fixed outcomes: one
 * literal input fails, other inputs succeed with fresh GUIDs, or OperationNotSupported is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using Lorvodor.Ecr.FiscalizationHR20.Contracts.Ubl;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Providers.Test;

/// <summary>
/// Provider za test mode
/// Koristi in-memory storage za simulaciju e-invoice operacija
/// </summary>
internal class TestEInvoiceProvider : FiscalizationProviderBase
{
    /// <summary>
    /// Konstruktor za TestEInvoiceProvider
    /// </summary>
    /// <param name="settings">Postavke providera (OIB, poslovnica, token, endpoint URL)</param>
    public TestEInvoiceProvider(FiscalizationProviderSettings settings) 
        : base(FiscalizationProviderType.Test, settings)
    {
        // Učitaj test XML datoteke iz mape samo jednom pri inicijalizaciji
        if (!_filesInitialized && settings.ProviderCustomConfiguration is not null &&
             settings.ProviderCustomConfiguration.ContainsKey("TestEInvoiceProvider.FolderPath"))
        {
            // The folder path comes only from the "TestEInvoiceProvider.FolderPath" entry of the
            // custom configuration; without it nothing is loaded and the instance sees whatever
            // the shared store already holds. The unlocked _filesInitialized check is only a
            // shortcut, because the loader checks it again under the lock, so two instances built
            // at once walk the folder once.
            string testFilesDirectory = settings.ProviderCustomConfiguration["TestEInvoiceProvider.FolderPath"];
            LoadTestFilesFromFolder(testFilesDirectory);
        }
    }

    /// <summary>
    /// Default konstruktor (iz preporuke za implementaciju proizvoda)
    /// </summary>
    private TestEInvoiceProvider()
    {
    }

    /// <summary>
    /// Učitava test XML datoteke iz zadane mape u in-memory storage
    /// </summary>
    /// <param name="folderPath">Putanja do mape s XML datotekama</param>
    private void LoadTestFilesFromFolder(string folderPath)
    {
        // A null, empty or missing folder returns before taking the lock and leaves
        // _filesInitialized false, so a later instance with a valid path can still load.
        if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
            return;

        lock (_lockObject)
        {
            // Checked again inside the lock because another thread may have finished loading
            // between the constructor's unlocked check and acquiring the lock.
            if (_filesInitialized)
                return;

            try
            {
                // Only *.xml files directly in the folder are read and subfolders are ignored; the
                // order follows Directory.GetFiles and is not sorted.
                foreach (var file in Directory.GetFiles(folderPath, "*.xml", SearchOption.TopDirectoryOnly))
                {
                    var fullPath = Path.GetFullPath(file);
                    // Full paths let a retried load skip files already read when an earlier
                    // attempt threw before _filesInitialized was set.
                    if (_loadedFiles.Contains(fullPath))
                        continue;

                    try
                    {
                        var xml = File.ReadAllText(fullPath);
                        // The path is recorded after the text is read but before parsing, so a
                        // file that reads but then fails to parse or extract is still marked as
                        // loaded and is not tried again on a retry.
                        _loadedFiles.Add(fullPath);

                        // Any exception from parsing or from the extraction helpers, such as a
                        // missing ID or EndpointID element, jumps to the inner catch, so only that
                        // file is dropped and the loop goes on.
                        var document = new ElectronicDocument(xml, false);
                        // Each loaded file becomes an entry with a fresh GUID key, status Received
                        // and nothing paid. Whether it later shows up in an inbox or an outbox
                        // depends only on which party's "scheme:value" tax number equals the
                        // configured organization's.
                        var documentData = new DocumentData
                        {
                            DocumentId = Guid.NewGuid().ToString(),
                            SupplierInvoiceId = GetDocumentIdentifier(document),
                            SupplierId = GetSupplierTaxNumber(document),
                            SupplierName = GetSupplierName(document),
                            BuyerId = GetBuyerTaxNumber(document),
                            BuyerName = GetBuyerName(document),
                            Document = document,
                            DocumentStatus = DocumentStatusEnum.Received,
                            PayableAmount = GetPayableAmount(document),
                            PartialAmount = 0,
                            Timestamp = DateTime.Now,
                            DocumentDate = GetDocumentDate(document),
                            DocumentIssued = GetDocumentDateTimeIssued(document)
                        };

                        // Add does not collide in practice because the key is a newly generated
                        // GUID.
                        _documents.Add(documentData.DocumentId, documentData);
                    }
                    catch (Exception)
                    {
                        // Neispravne datoteke se preskaču
                    }
                }

                // Set only after the whole folder has been walked. If Directory.GetFiles itself
                // throws, the outer catch swallows it, the flag stays false and the next
                // constructed instance tries again.
                _filesInitialized = true;
            }
            catch (Exception)
            {
            }
        }
    }

    #region E-Invoice metode

    /// <summary>
    /// Dohvaća jedan upit iz vaše ulaznog pregledničnog okruženja (Inbox)
    /// </summary>
    public override GetIncomingDocumentResponse GetIncomingDocument(GetIncomingDocumentRequest request)
    {
        // Failures are reported through Success and Errors rather than exceptions. The outer catch
        // turns anything thrown, such as an ArgumentNullException when a null identifier reaches
        // ContainsKey, into a GetIncomingDocumentFailed error.
        var response = new GetIncomingDocumentResponse();
        try
        {
            // The identifier is the GUID key handed out by SendOutgoingDocument or by folder
            // loading, not the supplier's own invoice number.
            var documentIdentifier = request.DocumentIdentifier;
            // The comparison below uses exact string equality, so this value must have the same
            // "scheme:value" form that GetBuyerTaxNumber builds from the customer endpoint, or
            // that the sender passed as BuyerId.
            var buyerTaxNumber = ProviderSettings.Organization.GetFullTaxNumber();

            lock (_lockObject)
            {
                // Proverava da upit postoji
                if (!_documents.ContainsKey(documentIdentifier))
                {
                    response.Success = false;
                    response.Errors.Add(new FiscalizationError("DocumentNotFound", "Document not found"));
                    return response;
                }

                // Indexing cannot fail here because existence was checked under the same lock.
                var documentData = _documents[documentIdentifier];

                // Proverava da li je ovo upit iz inbox-a (buyer)
                if (documentData.BuyerId != buyerTaxNumber)
                {
                    response.Success = false;
                    // A document that exists but belongs to another buyer gets Unauthorized, a
                    // different code from DocumentNotFound, so callers can tell the two cases
                    // apart.
                    response.Errors.Add(new FiscalizationError("Unauthorized", "Document not found in inbox"));
                    return response;
                }

                response.DocumentIdentifier = documentData.DocumentId;
                response.DocumentStatus = documentData.DocumentStatus;
                response.Document = documentData.Document;
                // The XML is re-serialized from the parsed document rather than taken from the
                // text read at load time, so its formatting may differ from the source file. A
                // null Document yields null here instead of an exception.
                response.OriginalXmlDocument = documentData.Document?.SerializeToXmlString();
            }

            // Reached only when no early return fired inside the lock; those returns leave Success
            // false.
            response.Success = true;
        }
        catch (Exception ex)
        {
            response.Success = false;
            response.Errors.Add(new FiscalizationError("GetIncomingDocumentFailed", ex.Message));
        }
        return response;
    }

    /// <summary>
    /// Dohvaća jedan upit iz vaše upitničkog okruženja (Outbox)
    /// </summary>
    public override GetOutgoingDocumentResponse GetOutgoingDocument(GetOutgoingDocumentRequest request)
    {
        // Mirrors GetIncomingDocument from the supplier side: the same lookup by GUID key, after
        // which the entry must have been sent by the configured organization.
        var response = new GetOutgoingDocumentResponse();
        try
        {
            var documentIdentifier = request.DocumentIdentifier;
            // Must equal the stored SupplierId exactly. For entries created by
            // SendOutgoingDocument this holds by construction, because SupplierId was set from
            // this same call.
            var supplierTaxNumber = ProviderSettings.Organization.GetFullTaxNumber();

            lock (_lockObject)
            {
                // Proverava da li je document postoji
                if (!_documents.ContainsKey(documentIdentifier))
                {
                    response.Success = false;
                    response.Errors.Add(new FiscalizationError("DocumentNotFound", "Document not found"));
                    return response;
                }

                var documentData = _documents[documentIdentifier];

                // Proverava da li je ovo upit iz outbox-a (supplier)
                if (documentData.SupplierId != supplierTaxNumber)
                {
                    response.Success = false;
                    // An existing document from another supplier is reported as Unauthorized
                    // rather than as not found.
                    response.Errors.Add(new FiscalizationError("Unauthorized", "Document not found in outbox"));
                    return response;
                }

                response.DocumentIdentifier = documentData.DocumentId;
                response.DocumentStatus = documentData.DocumentStatus;
                response.Document = documentData.Document;
                // As in the inbox path, a null Document gives null XML, and the text is
                // re-serialized rather than taken from the original input.
                response.OriginalXmlDocument = documentData.Document?.SerializeToXmlString();
            }

            response.Success = true;
        }
        catch (Exception ex)
        {
            response.Success = false;
            response.Errors.Add(new FiscalizationError("GetOutgoingDocumentFailed", ex.Message));
        }
        return response;
    }

    /// <summary>
    /// Označava cijelu ili djelomičnu plaćenost računa
    /// Adds paid amount as partial payment
    /// </summary>
    public override MarkInvoiceAsPaidResponse MarkInvoiceAsPaid(MarkInvoiceAsPaidRequest request)
    {
        // The checks run in a fixed order under one lock: existence, supplier ownership, amount
        // above zero, and amount not above PayableAmount. The first failing check returns its
        // error and leaves the entry unchanged.
        var response = new MarkInvoiceAsPaidResponse();
        try
        {
            var documentIdentifier = request.DocumentIdentifier;
            var paidAmount = request.PaidAmount;
            // Only the supplier may record payment, so the configured organization's full tax
            // number must equal the stored SupplierId.
            var supplierTaxNumber = ProviderSettings.Organization.GetFullTaxNumber();

            lock (_lockObject)
            {
                // Proverava da li je document postoji
                if (!_documents.ContainsKey(documentIdentifier))
                {
                    response.Success = false;
                    response.Errors.Add(new FiscalizationError("DocumentNotFound", "Document not found"));
                    return response;
                }

                var documentData = _documents[documentIdentifier];

                // Proverava da li je ovo supplier koji označava plaćenost
                if (documentData.SupplierId != supplierTaxNumber)
                {
                    response.Success = false;
                    response.Errors.Add(new FiscalizationError("Unauthorized", "Only the supplier can mark invoice as paid"));
                    return response;
                }

                // Proverava valaznost amount-a
                if (paidAmount <= 0)
                {
                    // Zero and negative amounts are rejected here with InvalidAmount.
                    response.Success = false;
                    response.Errors.Add(new FiscalizationError("InvalidAmount", "Paid amount must be greater than zero"));
                    return response;
                }

                // Proverava da amount ne prelazi payable amount
                if (paidAmount > documentData.PayableAmount)
                {
                    // Example: with PayableAmount 100, a PaidAmount of 120 stops here. An entry
                    // whose PayableAmount is 0, as happens when the document had no
                    // LegalMonetaryTotal, rejects every positive amount and so can never be marked
                    // paid.
                    response.Success = false;
                    response.Errors.Add(new FiscalizationError("InvalidAmount", "Paid amount cannot exceed payable amount"));
                    return response;
                }

                // Ažurira partial amount
                documentData.PartialAmount = paidAmount;

                // Ako je paid amount = payable amount, označi kao plaćen
                // Ako je paid amount < payable amount, označi kao partial payment
                if (paidAmount < documentData.PayableAmount)
                {
                    // PartialAmount is replaced by this call's amount, not added to earlier calls.
                    // On a payable of 100, paying 40 and then 60 leaves PartialAmount 60 and
                    // status PaymentPartiallyFulfilled, while a single call with 100 reaches
                    // PaymentFulfilled.
                    documentData.DocumentStatus = DocumentStatusEnum.PaymentPartiallyFulfilled;
                }
                else
                {
                    documentData.DocumentStatus = DocumentStatusEnum.PaymentFulfilled;
                }

                // Timestamp marks the latest change to the entry, in local time from DateTime.Now.
                documentData.Timestamp = DateTime.Now;
            }

            response.Success = true;
        }
        catch (Exception ex)
        {
            response.Success = false;
            response.Errors.Add(new FiscalizationError("MarkInvoiceAsPaidFailed", ex.Message));
        }
        return response;
    }

    /// <summary>
    /// Dohvaća listu dokumenata iz vaše ulaznog pregledničnog okruženja (Inbox)
    /// </summary>
    public override QueryInboxResponse QueryInbox(QueryInboxRequest request)
    {
        var response = new QueryInboxResponse();
        try
        {
            // The inbox is every stored entry whose BuyerId equals the configured organization's
            // full tax number. Because the store is static, this includes entries added through
            // any provider instance.
            var buyerTaxNumber = ProviderSettings.Organization.GetFullTaxNumber();
            // DocumentStatusEnum.Undefined means no status filter; any other value keeps only
            // entries with exactly that status.
            var filterStatus = request.DocumentStatus;

            lock (_lockObject)
            {
                var filteredDocuments = _documents.Values
                    .Where(d => d.BuyerId == buyerTaxNumber);

                // Opcionalni filter po statusu
                if (filterStatus != DocumentStatusEnum.Undefined)
                {
                    filteredDocuments = filteredDocuments.Where(d => d.DocumentStatus == filterStatus);
                }

                // ToList runs inside the lock because the Where chain is deferred; enumerating the
                // dictionary after the lock is released could race with writers. The order follows
                // dictionary enumeration and is not sorted. Each item reads
                // d.Document.DocumentType, so a single entry with a null Document makes the whole
                // query end in QueryInboxFailed. Currency is always "EUR", whatever the document
                // states.
                response.Documents = filteredDocuments
                    .Select(d => new InboxDocumentListItem
                    {
                        DocumentId = d.DocumentId,
                        SupplierDocumentId = d.SupplierInvoiceId,
                        SupplierId = d.SupplierId,
                        SupplierRegistrationName = d.SupplierName,
                        DocumentType = d.Document.DocumentType,
                        DocumentStatus = d.DocumentStatus,
                        PayableAmount = d.PayableAmount,
                        Currency = "EUR",
                        DocumentDate = d.DocumentDate,
                        DocumentIssueDate = d.DocumentIssued,
                        IsPayableAmountSpecified = true,
                        IsDocumentReasonCodeSpecified = false,
                        IsDocumentStatusSpecified = true
                    })
                    .ToList();
            }

            response.Success = true;
        }
        catch (Exception ex)
        {
            response.Success = false;
            response.Errors.Add(new FiscalizationError("QueryInboxFailed", ex.Message));
        }
        return response;
    }

    /// <summary>
    /// Dohvaća listu dokumenata iz vaše upitničkog okruženja (Outbox)
    /// </summary>
    public override QueryOutboxResponse QueryOutbox(QueryOutboxRequest request)
    {
        var response = new QueryOutboxResponse();
        try
        {
            // The outbox is every stored entry whose SupplierId equals the configured
            // organization's full tax number, with the same optional status filter as the inbox.
            var supplierTaxNumber = ProviderSettings.Organization.GetFullTaxNumber();
            var filterStatus = request.DocumentStatus;

            lock (_lockObject)
            {
                var filteredDocuments = _documents.Values
                    .Where(d => d.SupplierId == supplierTaxNumber);

                if (filterStatus != DocumentStatusEnum.Undefined)
                {
                    filteredDocuments = filteredDocuments
                        .Where(d => d.DocumentStatus == filterStatus);
                }

                // Materialized under the lock for the same reason as the inbox query. Currency is
                // again fixed to "EUR", and a null Document on any matching entry fails the whole
                // query.
                response.Documents = filteredDocuments
                    .Select(d => new OutboxDocumentListItem
                    {
                        DocumentId = d.DocumentId,
                        SupplierDocumentId = d.SupplierInvoiceId,
                        BuyerId = d.BuyerId,
                        BuyerRegistrationName = d.BuyerName,
                        Currency = "EUR",
                        DocumentType = d.Document.DocumentType,
                        DocumentStatus = d.DocumentStatus,
                        PayableAmount = d.PayableAmount,
                        DocumentIssueDate = d.DocumentIssued,
                        DocumentDate = d.DocumentDate,
                        IsPayableAmountSpecified = true,
                        IsDocumentReasonCodeSpecified = false,
                        IsDocumentStatusSpecified = true
                    })
                    .ToList();
            }

            response.Success = true;
        }
        catch (Exception ex)
        {
            response.Success = false;
            response.Errors.Add(new FiscalizationError("QueryOutboxFailed", ex.Message));
        }
        return response;
    }

    /// <summary>
    /// Šalje jedan dokument u vađeno upitničko okruženje (Outbox)
    /// </summary>
    public override SendOutgoingDocumentResponse SendOutgoingDocument(SendOutgoingDocumentRequest request)
    {
        var response = new SendOutgoingDocumentResponse();
        try
        {
            // The supplier is always the configured organization, whatever supplier the document
            // itself names; the document's supplier endpoint is not read here.
            var supplierTaxNumber = ProviderSettings.Organization.GetFullTaxNumber();
            // With a null Document the helpers return 0, null or DateTime.MinValue instead of
            // throwing, so an entry is still stored, but its null Document will later make listing
            // queries fail.
            var payableAmount = GetPayableAmount(request.Document!);

            // BuyerId decides which organization sees the entry in its inbox, so it must match
            // that organization's GetFullTaxNumber string exactly; it is not compared with the
            // buyer endpoint inside the document.
            var documentData = new DocumentData
            {
                DocumentId = Guid.NewGuid().ToString(),
                SupplierInvoiceId = request.SupplierInvoiceId,
                SupplierId = supplierTaxNumber,
                SupplierName = GetSupplierName(request.Document),
                BuyerId = request.BuyerId, // Već kompletna OIB:ID formatiran
                BuyerName = GetBuyerName(request.Document),
                Document = request.Document,
                DocumentStatus = DocumentStatusEnum.Received,
                PayableAmount = payableAmount,
                PartialAmount = 0,
                Timestamp = DateTime.Now,
                DocumentDate = GetDocumentDate(request.Document),
                DocumentIssued = GetDocumentDateTimeIssued(request.Document)
            };

            // The entry is built outside the lock because that step only reads the request; only
            // the insert touches shared state.
            lock (_lockObject)
            {
                _documents[documentData.DocumentId] = documentData;
            }

            // The returned GUID is the key that every later get, mark-paid or status-change call
            // needs. request.SupplierInvoiceId is kept only for listings.
            response.DocumentIdentifier = documentData.DocumentId;
            response.Success = true;
        }
        catch (Exception ex)
        {
            response.Success = false;
            response.Errors.Add(new FiscalizationError("SendOutgoingDocumentFailed", ex.Message));
        }
        return response;
    }

    /// <summary>
    /// Promijenja status dokumenta iz strane buyer-a
    /// </summary>
    public override ChangeIncomingDocumentStatusResponse ChangeIncomingDocumentStatus(ChangeIncomingDocumentStatusRequest request)
    {
        var response = new ChangeIncomingDocumentStatusResponse();
        try
        {
            var documentId = request.DocumentIdentifier;
            // The new status is written as given, with no check against the current status, so a
            // buyer can, for example, move an entry out of PaymentFulfilled, or set it to
            // Undefined.
            var newStatus = request.UpdatedDocumentStatus;
            // Only the buyer may change the status: the configured organization must equal the
            // stored BuyerId, so a supplier changing its own outgoing document gets Unauthorized.
            var buyerTaxNumber = ProviderSettings.Organization.GetFullTaxNumber();

            lock (_lockObject)
            {
                // Proverava da document postoji
                if (!_documents.ContainsKey(documentId))
                {
                    response.Success = false;
                    response.Errors.Add(new FiscalizationError("DocumentNotFound", "Document not found"));
                    return response;
                }

                var documentData = _documents[documentId];
                
                // Proverava da li je buyer (provera OIB-a)
                if (documentData.BuyerId != buyerTaxNumber)
                {
                    response.Success = false;
                    response.Errors.Add(new FiscalizationError("Unauthorized", "Only the buyer can change document status"));
                    return response;
                }

                documentData.DocumentStatus = newStatus;
                documentData.Timestamp = DateTime.Now;
            }

            response.Success = true;
        }
        catch (Exception ex)
        {
            response.Success = false;
            response.Errors.Add(new FiscalizationError("ChangeStatusFailed", ex.Message));
        }
        return response;
    }

    #endregion

    #region Ostale E-Invoice metode

    /// <summary>
    /// Provjerava stanje i spremnost sustava
    /// </summary>
    public override EchoResponse Echo(EchoRequest request)
    {
        var response = new EchoResponse();
        // Succeeds only when the organization's full tax number is one of the entries in
        // OkOrganizationTaxNumbers. There is no try/catch here, so an exception raised while
        // reading the organization reaches the caller instead of becoming an error entry.
        if (OkOrganizationTaxNumbers.Contains(ProviderSettings.Organization.GetFullTaxNumber()))
        {
            response.Success = true;
        }
        else
        {
            response.Success = false;
            response.Errors.Add(new FiscalizationError("InvalidTaxNumber", "Organization tax number is invalid"));
        }
        return response;
    }

    /// <summary>
    /// Registracija organizacije (nije podržano u test modu)
    /// </summary>
    public override RegisterOrganizationResponse RegisterOrganization(RegisterOrganizationRequest request)
    {
        // Returns the same OperationNotSupported error on every call without reading the request
        // or the store.
        var response = new RegisterOrganizationResponse();
        
        // Stub: Vraćamo "not supported" odgovor
        var error = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
        response.Errors.Add(error);
        response.Success = false;
        return response;
    }

    /// <summary>
    /// Dohvaća API usage informaciju (nije podržano u test modu)
    /// </summary>
    public override GetApiUsageInfoResponse GetApiUsageInfo(GetApiUsageInfoRequest request)
    {
        // Like RegisterOrganization, this always fails with OperationNotSupported and ignores the
        // request.
        var response = new GetApiUsageInfoResponse();
        
        // Stub: Vraćamo "not supported" odgovor
        var error = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
        response.Errors.Add(error);
        response.Success = false;
        return response;
    }

    #endregion

    /// <summary>
    /// Helper metoda za dobijanje payable amount-a iz document-a
    /// </summary>
    private decimal GetPayableAmount(ElectronicDocument? document)
    {
        // A null document gives 0, which SendOutgoingDocument then stores as the payable amount.
        if (document == null)
            return 0;

        // DocumentType must agree with the populated part: a document typed Invoice whose Invoice
        // is null falls through both checks and yields 0.
        if (document.DocumentType == DocumentTypeEnum.Invoice && document.Invoice is not null)
        {
            // A missing LegalMonetaryTotal or PayableAmount gives 0 rather than throwing, which
            // later blocks MarkInvoiceAsPaid for that entry.
            return document.Invoice.LegalMonetaryTotal?.PayableAmount?.Value ?? 0;
        }

        if (document.DocumentType == DocumentTypeEnum.CreditNote && document.CreditNote is not null)
        {
            return document.CreditNote.LegalMonetaryTotal?.PayableAmount?.Value ?? 0;
        }

        return 0;
    }

    /// <summary>
    /// Helper metoda za dohvaćanje ID-a dokumenta iz ElectronicDocument-a
    /// </summary>
    private string? GetDocumentIdentifier(ElectronicDocument? document)
    {
        // The result is the document's own ID, stored as SupplierInvoiceId. Unlike the amount
        // helper, ID is read without a null check, so a document with no ID throws, which during
        // folder loading drops that file.
        if (document == null)
            return null;

        if (document.DocumentType == DocumentTypeEnum.Invoice && document.Invoice is not null)
        {
            return document.Invoice.ID.Value;
        }

        if (document.DocumentType == DocumentTypeEnum.CreditNote && document.CreditNote is not null)
        {
            return document.CreditNote.ID.Value;
        }

        return null;
    }

    /// <summary>
    /// Helper metoda za dohvaćanje porezne ID-a supplier-a iz ElectronicDocument-a
    /// </summary>
    private string GetSupplierTaxNumber(ElectronicDocument? document)
    {
        if (document == null)
            return null;

        if (document.DocumentType == DocumentTypeEnum.Invoice && document.Invoice is not null)
        {
            // Example: an endpoint with schemeID "S" and Value "V" yields "S:V". This string is
            // what inbox and outbox matching compare with the organization's full tax number.
            // AccountingSupplierParty, Party and EndpointID are not null-checked, so a missing
            // element throws.
            return $"{document.Invoice.AccountingSupplierParty.Party.EndpointID.schemeID}:{document.Invoice.AccountingSupplierParty.Party.EndpointID.Value}";
        }

        if (document.DocumentType == DocumentTypeEnum.CreditNote && document.CreditNote is not null)
        {
            return $"{document.CreditNote.AccountingSupplierParty.Party.EndpointID.schemeID}:{document.CreditNote.AccountingSupplierParty.Party.EndpointID.Value}";
        }

        return null;
    }

    /// <summary>
    /// Helper metoda za dohvaćanje porezne ID-a in-i iz ElectronicDocument-a
    /// </summary>
    private string GetBuyerTaxNumber(ElectronicDocument? document)
    {
        if (document == null)
            return null;

        if (document.DocumentType == DocumentTypeEnum.Invoice && document.Invoice is not null)
        {
            // Same "schemeID:Value" form, built from the customer party's endpoint. It becomes
            // BuyerId only for folder-loaded files; SendOutgoingDocument takes BuyerId from the
            // request instead.
            return $"{document.Invoice.AccountingCustomerParty.Party.EndpointID.schemeID}:{document.Invoice.AccountingCustomerParty.Party.EndpointID.Value}";
        }

        if (document.DocumentType == DocumentTypeEnum.CreditNote && document.CreditNote is not null)
        {
            return $"{document.CreditNote.AccountingCustomerParty.Party.EndpointID.schemeID}:{document.CreditNote.AccountingCustomerParty.Party.EndpointID.Value}";
        }

        return null;
    }

    /// <summary>
    /// Helper metoda za dohvaćanje issue date iz ElectronicDocument-a (čiste date, bez vremena)
    /// </summary>
    private DateTime GetDocumentDate(ElectronicDocument? document)
    {
        // Returns the IssueDate value as stored, without trimming any time part. IssueDate is read
        // without a null check, so a document lacking it throws here even though
        // GetDocumentDateTimeIssued tolerates its absence.
        if (document == null)
            return DateTime.MinValue.Date;

        if (document.DocumentType == DocumentTypeEnum.Invoice && document.Invoice is not null)
        {
            return document.Invoice.IssueDate.Value;
        }

        if (document.DocumentType == DocumentTypeEnum.CreditNote && document.CreditNote is not null)
        {
            return document.CreditNote.IssueDate.Value;
        }

        return DateTime.MinValue.Date;
    }

    /// <summary>
    /// Helper metoda za dohvaćanje issue date-time iz ElectronicDocument-a (datum + vrijeme)
    /// </summary>
    private DateTime GetDocumentDateTimeIssued(ElectronicDocument? document)
    {
        if (document == null)
            return DateTime.MinValue;

        if (document.DocumentType == DocumentTypeEnum.Invoice && document.Invoice is not null)
        {
            // A missing IssueDate becomes DateTime.MinValue here instead of throwing.
            var issueDate = document.Invoice.IssueDate?.Value ?? DateTime.MinValue.Date;
            // An IssueTime equal to default(DateTime) counts as no time, so the bare date is
            // returned.
            if (document.Invoice.IssueTime is not null && 
                document.Invoice.IssueTime.Value != default(DateTime))
            {
                var issueTime = document.Invoice.IssueTime.Value;
                // Only year, month and day come from IssueDate, and only hour, minute and second
                // come from IssueTime. An IssueTime of 14:05:30.250 gives the issue day at
                // 14:05:30 with the milliseconds dropped, and the result has
                // DateTimeKind.Unspecified.
                return new DateTime(issueDate.Year, issueDate.Month, issueDate.Day, 
                    issueTime.Hour, issueTime.Minute, issueTime.Second);
            }
            return issueDate;
        }

        if (document.DocumentType == DocumentTypeEnum.CreditNote && document.CreditNote is not null)
        {
            // The credit note branch applies the same rules as the invoice branch, reading the
            // CreditNote fields.
            var issueDate = document.CreditNote.IssueDate?.Value ?? DateTime.MinValue.Date;
            if (document.CreditNote.IssueTime is not null && 
                document.CreditNote.IssueTime.Value != default(DateTime))
            {
                var issueTime = document.CreditNote.IssueTime.Value;
                return new DateTime(issueDate.Year, issueDate.Month, issueDate.Day, 
                    issueTime.Hour, issueTime.Minute, issueTime.Second);
            }
            return issueDate;
        }

        return DateTime.MinValue;
    }

    /// <summary>
    /// Helper metoda za dohvaćanje imena in-a/buyer-a iz ElectronicDocument-a
    /// </summary>
    public string GetBuyerName(ElectronicDocument? document)
    {
        // The name comes from the first PartyLegalEntity's RegistrationName when present,
        // otherwise from the first PartyName's Name. Later array elements are never read, and null
        // is returned when neither holds a value.
        if (document == null)
            return null;

        if (document.DocumentType == DocumentTypeEnum.Invoice && document.Invoice is not null)
        {
            // A missing customer party is tolerated here through ?., whereas GetBuyerTaxNumber
            // would throw on the same document.
            var party = document.Invoice.AccountingCustomerParty?.Party;
            if (party != null)
            {
                // Pokušaj dohvatiti PartyLegalEntity.RegistrationName
                if (party.PartyLegalEntity != null && party.PartyLegalEntity.Length > 0)
                {
                    var legalEntity = party.PartyLegalEntity[0];
                    if (legalEntity?.RegistrationName?.Value is not null)
                    {
                        return legalEntity.RegistrationName.Value;
                    }
                }
                // Ako nema legal entity, pokušaj PartyName
                if (party.PartyName != null && party.PartyName.Length > 0)
                {
                    var partyName = party.PartyName[0];
                    if (partyName?.Name?.Value is not null)
                    {
                        return partyName.Name.Value;
                    }
                }
            }
        }
        else if (document.DocumentType == DocumentTypeEnum.CreditNote && document.CreditNote is not null)
        {
            // The same preference order as the invoice branch, applied to the credit note's
            // customer party.
            var party = document.CreditNote.AccountingCustomerParty?.Party;
            if (party != null)
            {
                // Pokušaj dohvatiti PartyLegalEntity.RegistrationName
                if (party.PartyLegalEntity != null && party.PartyLegalEntity.Length > 0)
                {
                    var legalEntity = party.PartyLegalEntity[0];
                    if (legalEntity?.RegistrationName?.Value is not null)
                    {
                        return legalEntity.RegistrationName.Value;
                    }
                }
                // Ako nema legal entity, pokušaj PartyName
                if (party.PartyName != null && party.PartyName.Length > 0)
                {
                    var partyName = party.PartyName[0];
                    if (partyName?.Name?.Value is not null)
                    {
                        return partyName.Name.Value;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Helper metoda za dohvaćanje imena supplier-a iz ElectronicDocument-a
    /// </summary>
    public string GetSupplierName(ElectronicDocument? document)
    {
        // Same preference order as GetBuyerName, applied to the supplier party, with the null
        // checks written out in full instead of using ?.
        if (document == null)
            return null;

        if (document.DocumentType == DocumentTypeEnum.Invoice && document.Invoice is not null)
        {
            var party = document.Invoice.AccountingSupplierParty?.Party;
            if (party != null)
            {
                // Pokušaj dohvatiti PartyLegalEntity.RegistrationName
                if (party.PartyLegalEntity != null && party.PartyLegalEntity.Length > 0 && 
                    party.PartyLegalEntity[0] != null && party.PartyLegalEntity[0].RegistrationName != null &&
                    party.PartyLegalEntity[0].RegistrationName.Value != null)
                {
                    return party.PartyLegalEntity[0].RegistrationName.Value;
                }
                // Ako nema legal entity, pokušaj PartyName
                if (party.PartyName != null && party.PartyName.Length > 0 && 
                    party.PartyName[0] != null && party.PartyName[0].Name != null &&
                    party.PartyName[0].Name.Value != null)
                {
                    return party.PartyName[0].Name.Value;
                }
            }
        }
        else if (document.DocumentType == DocumentTypeEnum.CreditNote && document.CreditNote is not null)
        {
            // The credit note branch uses the same two-step fallback as the invoice branch.
            var party = document.CreditNote.AccountingSupplierParty?.Party;
            if (party != null)
            {
                // Pokušaj dohvatiti PartyLegalEntity.RegistrationName
                if (party.PartyLegalEntity != null && party.PartyLegalEntity.Length > 0 && 
                    party.PartyLegalEntity[0] != null && party.PartyLegalEntity[0].RegistrationName != null &&
                    party.PartyLegalEntity[0].RegistrationName.Value != null)
                {
                    return party.PartyLegalEntity[0].RegistrationName.Value;
                }
                // Ako nema legal entity, pokušaj PartyName
                if (party.PartyName != null && party.PartyName.Length > 0 && 
                    party.PartyName[0] != null && party.PartyName[0].Name != null &&
                    party.PartyName[0].Name.Value != null)
                {
                    return party.PartyName[0].Name.Value;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Provjerava da li organizacija sa zadanim OIB:ID postoji u sustavu
    /// </summary>
    /// <param name="request">Zahtjev sa OIB:ID organizacije</param>
    /// <returns>Response sa statusom i podacima organizacije ako postoji</returns>
    public override FindOrganizationByVatNumberResponse FindOrganizationByVatNumber(FindOrganizationByVatNumberRequest request)
    {
        // One fixed VAT number yields Success false with no error entry. Any other value,
        // including null or empty, is reported as found.
        var response = new FindOrganizationByVatNumberResponse();
        if (request.VatNumber == "82551932122")
        {
            // Test mode - simuliramo da organizacija ne postoji
            response.Success = false;
        }
        else
        {
            // Test mode - simuliramo da organizacija postoji
            response.Success = true;
            // The name is the same literal for every organization reported as found.
            response.FullName = "Test Organization d.o.o.";
            // The prefix is prepended to whatever string arrives, so "123" becomes "HR123" with no
            // check of length or digits, and a null VatNumber gives just "HR".
            response.VatNumber = "HR" + request.VatNumber; // Format sa prefiksom HR
            // A new GUID is generated on each call, so the same VAT number gets a different
            // OrganizationId every time, and nothing is stored.
            response.OrganizationId = Guid.NewGuid().ToString();
        }

        return response;
    }

    /// <summary>
    /// Kreira novog korisnika pod organizacijom
    /// </summary>
    /// <param name="request">Zahtjev sa OIB:ID organizacije i emailom korisnika</param>
    /// <returns>Response sa statusom i UserId-jem novog korisnika</returns>
    public override CreateOrganizationUserResponse CreateOrganizationUser(CreateOrganizationUserRequest request)
    {
        // The same fixed VAT number as in FindOrganizationByVatNumber simulates failure, again
        // without an error entry.
        var response = new CreateOrganizationUserResponse();
        // Test mode - simuliramo kreiranje korisnika
        if (request.VatNumber == "82551932122")
        {
            response.Success = false;
        }
        else
        {
            response.Success = true;
            // The generated UserId is not kept anywhere, so no later call can look this user up.
            response.UserId = Guid.NewGuid().ToString();
        }

        return response;
    }

    /// <summary>
    /// Generira novi API ključ za organizaciju
    /// </summary>
    /// <param name="request">Zahtjev sa OIB:ID organizacije</param>
    /// <returns>Response sa statusom i novim ApiKey-om (prikazuje se samo jednom)</returns>
    public override GenerateOrganizationApiKeyResponse GenerateOrganizationApiKey(GenerateOrganizationApiKeyRequest request)
    {
        // The same fixed VAT number produces a failure. Otherwise a new GUID is returned as the
        // key; it is not stored, and Echo does not consult it.
        var response = new GenerateOrganizationApiKeyResponse();

        // Test mode - simuliramo generiranje API ključa
        if (request.VatNumber == "82551932122")
        {
            response.Success = false;
        }
        else
        {
            response.Success = true;
            response.ApiKey = Guid.NewGuid().ToString();
        }

        return response;
    }

    /// <summary>
    /// Compares SupplierId with the same fixed number used by the organization methods. A match
    /// returns Success false with StatusCode "500" and a description but no Errors entry; any other
    /// value succeeds without touching the store.
    /// </summary>
    public override ReportUndeliveredDocumentResponse ReportUndeliveredDocument(ReportUndeliveredDocumentRequest request)
    {
        var response = new ReportUndeliveredDocumentResponse();
        
        // Test mode simulation: supplierId "82551932122" = HTTP 500 (Internal Server Error)
        if (request.SupplierId == "82551932122")
        {
            response.Success = false;
            response.StatusCode = "500";
            response.StatusDescription = "Test: internal server error";
        }
        else
        {
            response.Success = true;
        }

        return response;
    }

    /// <summary>
    /// Succeeds for every DocumentIdentifier except the literal "12345678", which yields Success
    /// false with no error entry. The identifier is not looked up in the stored documents.
    /// </summary>
    public override NotifyImportResponse NotifyImport(NotifyImportRequest request)
    {
        var response = new NotifyImportResponse();
        
        // Test mode simulation: documentIdentifier "12345678" = neuspješan odgovor
        if (request.DocumentIdentifier == "12345678")
        {
            response.Success = false;
        }
        else
        {
            response.Success = true;
        }

        return response;
    }

    /// <summary>
    /// Dohvaća elektronički ID dokumenta (nije podržano u test modu)
    /// </summary>
    /// <param name="request">Zahtjev sa Id-om dokumenta</param>
    /// <returns>Odgovor s greškom OperationNotSupported</returns>
    public override GetDocumentElectronicIdResponse GetDocumentElectronicId(GetDocumentElectronicIdRequest request)
    {
        // Always fails with OperationNotSupported, whatever document id the request carries.
        var response = new GetDocumentElectronicIdResponse();
        var error = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
        response.Errors.Add(error);
        response.Success = false;
        return response;
    }

    /// <summary>
    /// Provjerava status AMS audit log obrade za dokument (nije podržano u test modu)
    /// </summary>
    /// <param name="request">Zahtjev sa Id-om dokumenta</param>
    /// <returns>Odgovor s greškom OperationNotSupported</returns>
    public override CheckAmsStatusResponse CheckAmsStatus(CheckAmsStatusRequest request)
    {
        // Returns the same OperationNotSupported error as the other unsupported operations and
        // does not read the store.
        var response = new CheckAmsStatusResponse();
        var error = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
        response.Errors.Add(error);
        response.Success = false;
        return response;
    }

    /// <summary>
    /// Dohvaća HTML vizualizaciju e-Invoice (nije podržano u test modu)
    /// </summary>
    /// <param name="request">Zahtjev sa Id-om dokumenta</param>
    /// <returns>Odgovor s greškom OperationNotSupported</returns>
    public override GetDocumentVisualizationResponse GetDocumentVisualization(GetDocumentVisualizationRequest request)
    {
        var response = new GetDocumentVisualizationResponse();
        var error = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
        response.Errors.Add(error);
        response.Success = false;
        return response;
    }

    /// <summary>
    /// Dohvaća status fiskalizacije izlaznog dokumenta (nije podržano u test modu)
    /// </summary>
    public override GetOutgoingDocumentFiskStatusResponse GetOutgoingDocumentFiskStatus(GetOutgoingDocumentFiskStatusRequest request)
    {
        // Outgoing fiscalization status is not simulated; every call fails with
        // OperationNotSupported.
        var response = new GetOutgoingDocumentFiskStatusResponse();
        var error = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
        response.Errors.Add(error);
        response.Success = false;
        return response;
    }

    /// <summary>
    /// Dohvaća status fiskalizacije ulaznog dokumenta (nije podržano u test modu)
    /// </summary>
    public override GetIncomingDocumentFiskStatusResponse GetIncomingDocumentFiskStatus(GetIncomingDocumentFiskStatusRequest request)
    {
        // Incoming fiscalization status is not simulated either; the response always carries
        // OperationNotSupported.
        var response = new GetIncomingDocumentFiskStatusResponse();
        var error = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
        response.Errors.Add(error);
        response.Success = false;
        return response;
    }

    #region In-memory storage

    /// <summary>
    /// Mutable entry of the shared store. DocumentId doubles as the dictionary key and must not
    /// change after insertion, while SupplierId and BuyerId hold the "scheme:value" tax numbers
    /// that decide outbox and inbox visibility.
    /// </summary>
    private class DocumentData
    {
        public string DocumentId { get; set; }
        public string SupplierInvoiceId { get; set; }
        public string SupplierId { get; set; }
        public string SupplierName { get; set; }
        public string BuyerId { get; set; }
        public string BuyerName { get; set; }
        public DateTime DocumentDate { get; set; }
        public DateTime DocumentIssued { get; set; }
        public ElectronicDocument Document { get; set; }
        public DocumentStatusEnum DocumentStatus { get; set; }
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// PartialAmount holds the amount from the latest MarkInvoiceAsPaid call, not a running
        /// total; PayableAmount is set once when the entry is created.
        /// </summary>
        public decimal PartialAmount { get; set; }
        public decimal PayableAmount { get; set; }
        public string Note { get; set; }

        /// <summary>
        /// Both creation points shown use object initializers that overwrite these defaults.
        /// </summary>
        public DocumentData()
        {
            DocumentStatus = DocumentStatusEnum.Received;
            Timestamp = DateTime.Now;
            PartialAmount = 0;
            PayableAmount = 0;
        }
    }

    /// <summary>
    /// Read only by Echo and compared by exact string equality with the organization's full tax
    /// number, so each entry must use the same "scheme:value" form.
    /// </summary>
    private static List<string> OkOrganizationTaxNumbers = new List<string>()
    {
        "9934:82551932122",
        "9934:66238130370",
        "9934:56723183815",
        "9934:12345678901" //TEST 
    };
    
    /// <summary>
    /// Static, so all provider instances in the process share one store keyed by the GUID
    /// DocumentId. Nothing in this class removes entries, so they remain for the life of the
    /// process.
    /// </summary>
    private static Dictionary<string, DocumentData> _documents = new Dictionary<string, DocumentData>();
    /// <summary>
    /// Full paths of XML files already read, kept so that a retried folder load skips them.
    /// </summary>
    private static HashSet<string> _loadedFiles = new HashSet<string>();
    /// <summary>
    /// Becomes true only after a folder walk completes. The constructor reads it once without the
    /// lock, and the loader reads it again under the lock.
    /// </summary>
    private static bool _filesInitialized = false;
    /// <summary>
    /// Every access to _documents and _loadedFiles in this class takes this lock. Only the
    /// constructor's first check of _filesInitialized happens outside it.
    /// </summary>
    private static readonly object _lockObject = new object();

    #endregion
}
