/*
 * Simulates an e-invoicing provider in memory. Documents come from two places:
 * SendOutgoingDocument, or XML files read at construction from a configured folder. They are kept
 * in one static dictionary keyed by a generated GUID, and every instance in the process shares it.
 * Each instance identifies its organization by ProviderSettings.Organization.GetFullTaxNumber().
 * Documents whose SupplierId equals that string show up in its outbox, and those whose BuyerId
 * equals it show up in its inbox, so one instance can send a document that an instance configured
 * for the buyer then reads, changes or lists. All reads and writes of the store run under a single
 * static lock, and private helpers pull identifiers, names, amounts and dates out of the invoice
 * or credit-note body, while other operations return canned results keyed to fixed input values or
 * report OperationNotSupported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvodor.Ecr.FiscalizationHR20.Contracts.Ubl;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;

namespace Lorvodor.Ecr.FiscalizationHR20.Net8.Providers.Test
{
    // test provider za testiranje integracija i unit testova, sve metode vraćaju simulirane odgovore
    internal class TestEInvoiceProvider : FiscalizationProviderBase
    {
        /// <summary>
        /// Passes the Test provider type and the settings to the base class, then loads XML files
        /// only when ProviderCustomConfiguration holds the TestEInvoiceProvider.FolderPath key and
        /// no earlier instance has finished loading. The unlocked _filesInitialized test only skips
        /// the call. LoadTestFilesFromFolder checks the flag again under the lock, so two instances
        /// built at the same moment still load the folder once.
        /// </summary>
        public TestEInvoiceProvider(FiscalizationProviderSettings settings) : base(FiscalizationProviderType.Test, settings)
        {
            // Load test files from folder if TestEInvoiceProvider.FolderPath is specified in ProviderCustomConfiguration
            if (!_filesInitialized && settings.ProviderCustomConfiguration != null && 
                settings.ProviderCustomConfiguration.ContainsKey("TestEInvoiceProvider.FolderPath"))
            {
                // The key's value is used as given. An empty or nonexistent path makes
                // LoadTestFilesFromFolder return without setting _filesInitialized, so a later
                // instance with a valid path still loads.
                var folderPath = settings.ProviderCustomConfiguration["TestEInvoiceProvider.FolderPath"];
                LoadTestFilesFromFolder(folderPath);
            }
        }

        /// <summary>
        /// Runs the base class's parameterless constructor and loads no files; being private, only
        /// code inside this class can call it.
        /// </summary>
        private TestEInvoiceProvider()
        {
        }

        /// <summary>
        /// Echo compares the organization's full tax number against this fixed list with exact
        /// string equality; only these four strings make Echo succeed.
        /// </summary>
        private static List<string> OkOrganizationTaxNumbers = new()
        {
            "9934:82551932122",
            "9934:66238130370",
            "9934:56723183815",
            "9934:12345678901"
        };

        // ConcurrentDictionary nije nužan jer se sve operacije u provideru izvršavaju sinkronizirano
        // i ne svakim pozivom i stvaranjem nove instance provider će se ponovo učitati iz filea
        private static Dictionary<string, DocumentData> _documents = new Dictionary<string, DocumentData>();
        /// <summary>
        /// Full paths of files already read, so a file is not added to _documents twice even if
        /// loading runs again. A path is recorded after the file is read but before it is parsed,
        /// so a file that fails to parse stays marked and is not read again.
        /// </summary>
        private static HashSet<string> _loadedFiles = new HashSet<string>(); // Track loaded files
        /// <summary>
        /// Set only after the folder loop ends, even when single files failed. If listing the
        /// folder throws, it stays false and a later instance tries again.
        /// </summary>
        private static bool _filesInitialized = false; // Track if files have been loaded
        /// <summary>
        /// Guards _documents and _loadedFiles; every read or write of the store in this class
        /// happens while holding a lock on this object.
        /// </summary>
        private static readonly object _lockObject = new object();

        /// <summary>
        /// Loads XML test files from the specified folder, they will be shared between all provider instances
        /// Files are loaded once, on first use, and are then available to all subsequent instances
        /// </summary>
        /// <param name="folderPath">Folder path to load XML files from</param>
        private void LoadTestFilesFromFolder(string folderPath)
        {
            // Returns before taking the lock and leaves _filesInitialized false, so a missing
            // folder is not remembered as loaded.
            if (string.IsNullOrEmpty(folderPath) || !System.IO.Directory.Exists(folderPath))
                return;

            lock (_lockObject)
            {
                // Check again inside lock to avoid race condition
                if (_filesInitialized)
                    return;

                // The outer catch covers failures of Directory.GetFiles itself, and in that case
                // the line that sets _filesInitialized is skipped.
                try
                {
                    // Only *.xml files directly in the folder are read; subfolders are ignored.
                    var xmlFiles = System.IO.Directory.GetFiles(folderPath, "*.xml", System.IO.SearchOption.TopDirectoryOnly);
                    foreach (var filePath in xmlFiles)
                    {
                        // GetFullPath turns relative and absolute spellings of one file into the
                        // same key for _loadedFiles.
                        var normalizedPath = System.IO.Path.GetFullPath(filePath);
                        
                        // Skip if file already loaded
                        if (_loadedFiles.Contains(normalizedPath))
                            continue;

                        try
                        {
                            var xmlContent = System.IO.File.ReadAllText(normalizedPath);
                            _loadedFiles.Add(normalizedPath); // Mark file as loaded
                            
                            // Parsing happens here. If the XML cannot become an
                            // ElectronicDocument, or any Get helper below throws, the inner catch
                            // drops this file and the loop moves on to the next one.
                            var document = new ElectronicDocument(xmlContent, false);
                            
                            // Create DocumentData from ElectronicDocument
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

                            // The key is a new GUID, so callers can learn it only from QueryInbox
                            // or QueryOutbox; the file's own invoice ID is kept separately as
                            // SupplierInvoiceId. Loaded entries start as Received with
                            // PartialAmount 0.
                            _documents.Add(documentData.DocumentId, documentData);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    
                    // Mark as initialized AFTER successfully loading all available files
                    _filesInitialized = true;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Lets the buyer set a new status on a stored document. The document must exist, and its
        /// BuyerId must equal this organization's full tax number, otherwise the response carries
        /// DocumentNotFound or Unauthorized. Because the store is shared, the change is visible to
        /// every instance. Example: an instance whose tax number equals the document's SupplierId
        /// but not its BuyerId gets Unauthorized.
        /// </summary>
        public override ChangeIncomingDocumentStatusResponse ChangeIncomingDocumentStatus(ChangeIncomingDocumentStatusRequest request)
        {
            var response = new ChangeIncomingDocumentStatusResponse();

            try
            {
                var documentId = request.DocumentIdentifier;
                var newStatus = request.UpdatedDocumentStatus;
                // Read before locking. It is compared below with ordinal string equality, so the
                // stored BuyerId must match this exact text.
                var taxNumber = ProviderSettings.Organization.GetFullTaxNumber();

                // The existence check, ownership check and update all run under one lock, so no
                // other call can change or replace the entry between them.
                lock (_lockObject)
                {
                    if (!_documents.ContainsKey(documentId))
                    {
                        response.Success = false;
                        response.Errors.Add(new FiscalizationError("DocumentNotFound", "Document not found"));
                        // The lock is released when the method returns from inside it, so this
                        // early return needs no cleanup.
                        return response;
                    }

                    var document = _documents[documentId];
                    
                    if (document.BuyerId != taxNumber)
                    {
                        response.Success = false;
                        response.Errors.Add(new FiscalizationError("Unauthorized", "Only the buyer can change document status"));
                        return response;
                    }

                    // No transition rule is checked: any status value is accepted, including the
                    // current one, and PartialAmount is left untouched.
                    document.DocumentStatus = newStatus;
                    document.Timestamp = DateTime.Now;
                }

                // Reached only by paths that did not return early. Exceptions, such as a null
                // DocumentIdentifier making ContainsKey throw, end in ChangeStatusFailed instead.
                response.Success = true;
            }
            catch (Exception ex)
            {
                response.Success = false;
                response.Errors.Add(new FiscalizationError("ChangeStatusFailed", ex.Message));
            }

            return response;
        }

        /// <summary>
        /// Succeeds only when the organization's full tax number is one of
        /// OkOrganizationTaxNumbers; the request is not read at all. Any other value gives
        /// InvalidTaxNumber.
        /// </summary>
        public override EchoResponse Echo(EchoRequest request)
        {
            var response = new EchoResponse();

            // simulacija odgovora string vrijednosti OIBa organizacije
            if(OkOrganizationTaxNumbers.Contains(ProviderSettings.Organization.GetFullTaxNumber()))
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
        /// Returns a stored document only to its buyer. Unknown IDs give DocumentNotFound, and a
        /// document whose BuyerId differs gives Unauthorized. The response holds the stored
        /// ElectronicDocument object plus XML produced from it by SerializeToXmlString, not the
        /// text of a file it may have been loaded from.
        /// </summary>
        public override GetIncomingDocumentResponse GetIncomingDocument(GetIncomingDocumentRequest request)
        {
            var response = new GetIncomingDocumentResponse();
            
            try
            {
                var documentId = request.DocumentIdentifier;
                var taxNumber = ProviderSettings.Organization.GetFullTaxNumber();

                lock (_lockObject)
                {
                    if (!_documents.ContainsKey(documentId))
                    {
                        response.Success = false;
                        response.Errors.Add(new FiscalizationError("DocumentNotFound", "Document not found"));
                        return response;
                    }

                    var documentData = _documents[documentId];
                    
                    if (documentData.BuyerId != taxNumber)
                    {
                        response.Success = false;
                        // The message reads like not-found, but the Unauthorized code still tells
                        // this case apart from DocumentNotFound.
                        response.Errors.Add(new FiscalizationError("Unauthorized", "Document not found in inbox"));
                        return response;
                    }

                    response.DocumentIdentifier = documentData.DocumentId;
                    response.DocumentStatus = documentData.DocumentStatus;
                    response.Document = documentData.Document;
                    // The ?. leaves OriginalXmlDocument null when no document object is stored.
                    response.OriginalXmlDocument = documentData.Document?.SerializeToXmlString();
                }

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
        /// Mirrors GetIncomingDocument from the supplier side: access needs SupplierId to equal
        /// this organization's tax number. One stored document can therefore be read by its
        /// supplier here and by its buyer through GetIncomingDocument.
        /// </summary>
        public override GetOutgoingDocumentResponse GetOutgoingDocument(GetOutgoingDocumentRequest request)
        {
            var response = new GetOutgoingDocumentResponse();
            
            try
            {
                var documentId = request.DocumentIdentifier;
                var taxNumber = ProviderSettings.Organization.GetFullTaxNumber();

                lock (_lockObject)
                {
                    if (!_documents.ContainsKey(documentId))
                    {
                        response.Success = false;
                        response.Errors.Add(new FiscalizationError("DocumentNotFound", "Document not found"));
                        return response;
                    }

                    var documentData = _documents[documentId];
                    
                    if (documentData.SupplierId != taxNumber)
                    {
                        response.Success = false;
                        response.Errors.Add(new FiscalizationError("Unauthorized", "Document not found in outbox"));
                        return response;
                    }

                    response.DocumentIdentifier = documentData.DocumentId;
                    response.DocumentStatus = documentData.DocumentStatus;
                    response.Document = documentData.Document;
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
        /// Records a payment by the supplier. Checks run in this order: existence, supplier
        /// ownership, amount above zero, then amount not above PayableAmount, and the first failure
        /// returns its error. Example with PayableAmount 100: paying 40 stores PartialAmount 40 and
        /// PaymentPartiallyFulfilled. Paying 100 gives PaymentFulfilled, while 0 or 120 give
        /// InvalidAmount.
        /// </summary>
        public override MarkInvoiceAsPaidResponse MarkInvoiceAsPaid(MarkInvoiceAsPaidRequest request)
        {
            var response = new MarkInvoiceAsPaidResponse();

            try
            {
                var documentId = request.DocumentIdentifier;
                var paidAmount = request.PaidAmount;
                var taxNumber = ProviderSettings.Organization.GetFullTaxNumber();

                lock (_lockObject)
                {
                    if (!_documents.ContainsKey(documentId))
                    {
                        response.Success = false;
                        response.Errors.Add(new FiscalizationError("DocumentNotFound", "Document not found"));
                        return response;
                    }

                    var document = _documents[documentId];

                    // Only supplier can mark as paid
                    if (document.SupplierId != taxNumber)
                    {
                        response.Success = false;
                        response.Errors.Add(new FiscalizationError("Unauthorized", "Only the supplier can mark invoice as paid"));
                        return response;
                    }

                    // Validate paid amount
                    if (paidAmount <= 0)
                    {
                        response.Success = false;
                        response.Errors.Add(new FiscalizationError("InvalidAmount", "Paid amount must be greater than zero"));
                        return response;
                    }

                    // A document whose PayableAmount came out as 0, for example a body without
                    // LegalMonetaryTotal, cannot be marked paid, since every positive amount
                    // exceeds it.
                    if (paidAmount > document.PayableAmount)
                    {
                        response.Success = false;
                        response.Errors.Add(new FiscalizationError("InvalidAmount", "Paid amount cannot exceed payable amount"));
                        return response;
                    }

                    // Update document status based on payment amount
                    document.PartialAmount = paidAmount;
                    
                    // PartialAmount above is overwritten, not added to. On a total of 100, a
                    // second call paying 30 after 40 leaves PartialAmount 30 and
                    // PaymentPartiallyFulfilled, because each call compares only its own amount
                    // with the full PayableAmount.
                    if (paidAmount < document.PayableAmount)
                    {
                        // Partial payment
                        document.DocumentStatus = DocumentStatusEnum.PaymentPartiallyFulfilled;
                    }
                    else
                    {
                        // Full payment
                        document.DocumentStatus = DocumentStatusEnum.PaymentFulfilled;
                    }

                    // Timestamp records the time of the last change made through this provider.
                    document.Timestamp = DateTime.Now;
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
        /// Lists stored documents whose BuyerId equals this organization's tax number, optionally
        /// narrowed to one status; DocumentStatusEnum.Undefined in the request means no status
        /// filter. Currency is reported as EUR whatever the document itself states.
        /// </summary>
        public override QueryInboxResponse QueryInbox(QueryInboxRequest request)
        {
            var response = new QueryInboxResponse();

            try
            {
                var buyerTaxNumber = ProviderSettings.Organization.GetFullTaxNumber();
                var filterStatus = request.DocumentStatus;

                lock (_lockObject)
                {
                    var filteredDocuments = _documents.Values
                        .Where(d => d.BuyerId == buyerTaxNumber);

                    // Apply status filter if specified
                    if (filterStatus != DocumentStatusEnum.Undefined)
                    {
                        // Status matching is exact; for example, filtering on PaymentFulfilled
                        // leaves out documents in PaymentPartiallyFulfilled.
                        filteredDocuments = filteredDocuments.Where(d => d.DocumentStatus == filterStatus);
                    }

                    // The Where chain is deferred, so ToList must run here inside the lock.
                    // Enumerating it after the lock is released would read the shared dictionary
                    // while other calls may be writing to it.
                    response.Documents = filteredDocuments.Select(d => new InboxDocumentListItem
                    {
                        DocumentId = d.DocumentId,
                        SupplierDocumentId = d.SupplierInvoiceId,
                        SupplierId = d.SupplierId,
                        SupplierRegistrationName = d.SupplierName,
                        DocumentType = d.Document.DocumentType,
                        DocumentStatus = d.DocumentStatus,
                        PayableAmount = d.PayableAmount,
                        Currency = "EUR", // Default currency for test provider
                        DocumentDate = d.DocumentDate,
                        DocumentIssueDate = d.DocumentIssued,
                        IsPayableAmountSpecified = true,
                        IsDocumentReasonCodeSpecified = false,
                        IsDocumentStatusSpecified = true
                    }).ToList();
                }

                // With no matching documents the result is an empty list and Success is still
                // true.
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
        /// Same as QueryInbox, except it selects documents whose SupplierId equals this
        /// organization's tax number and reports the buyer instead of the supplier.
        /// </summary>
        public override QueryOutboxResponse QueryOutbox(QueryOutboxRequest request)
        {
            var response = new QueryOutboxResponse();

            try
            {
                var supplierTaxNumber = ProviderSettings.Organization.GetFullTaxNumber();
                var filterStatus = request.DocumentStatus;

                lock (_lockObject)
                {
                    var filteredDocuments = _documents.Values
                        .Where(d => d.SupplierId == supplierTaxNumber);

                    // Apply status filter if specified
                    if (filterStatus != DocumentStatusEnum.Undefined)
                    {
                        filteredDocuments = filteredDocuments.Where(d => d.DocumentStatus == filterStatus);
                    }

                    // ToList runs inside the lock for the same reason as in QueryInbox.
                    response.Documents = filteredDocuments.Select(d => new OutboxDocumentListItem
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
                    }).ToList();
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
        /// Stores a new outgoing document with this organization as supplier and request.BuyerId as
        /// buyer. It returns the generated GUID that the Get, ChangeIncomingDocumentStatus and
        /// MarkInvoiceAsPaid methods need as DocumentIdentifier. SupplierInvoiceId and BuyerId come
        /// from the request, while names, dates and the payable amount are read from the document
        /// body. The document is only stored, and it appears in the inbox of any instance whose tax
        /// number equals BuyerId.
        /// </summary>
        public override SendOutgoingDocumentResponse SendOutgoingDocument(SendOutgoingDocumentRequest request)
        {
            var response = new SendOutgoingDocumentResponse();

            try
            {
                var taxNumber = ProviderSettings.Organization.GetFullTaxNumber();
                // The helpers run before the lock is taken. An exception while reading the body,
                // such as GetDocumentDate on a body without IssueDate, ends in
                // SendOutgoingDocumentFailed with nothing stored.
                var payableAmount = GetPayableAmount(request.Document);

                var documentData = new DocumentData
                {
                    DocumentId = Guid.NewGuid().ToString(),
                    SupplierInvoiceId = request.SupplierInvoiceId,
                    SupplierId = taxNumber,
                    SupplierName = GetSupplierName(request.Document),
                    BuyerId = request.BuyerId,
                    BuyerName = GetBuyerName(request.Document),
                    Document = request.Document,
                    DocumentDate = GetDocumentDate(request.Document),
                    DocumentIssued = GetDocumentDateTimeIssued(request.Document),
                    DocumentStatus = DocumentStatusEnum.Received,
                    PayableAmount = payableAmount,
                    PartialAmount = 0,
                    Timestamp = DateTime.Now
                };

                lock (_lockObject)
                {
                    // The indexer assignment would replace an entry with an equal key; with a
                    // fresh GUID key the entry is simply added.
                    _documents[documentData.DocumentId] = documentData;
                }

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
        /// Not supported: fails with an OperationNotSupported error and never reads the request.
        /// </summary>
        public override RegisterOrganizationResponse RegisterOrganization(RegisterOrganizationRequest request)
        {
            var response = new RegisterOrganizationResponse();

            var er = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(er);

            response.Success = false;

            return response;
        }
        /// <summary>
        /// Same fixed OperationNotSupported failure as RegisterOrganization.
        /// </summary>
        public override GetApiUsageInfoResponse GetApiUsageInfo(GetApiUsageInfoRequest request)
        {
            var response = new GetApiUsageInfoResponse();

            var er = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(er);

            response.Success = false;

            return response;
        }

        /// <summary>
        /// Returns LegalMonetaryTotal.PayableAmount from the invoice or credit-note body that
        /// matches DocumentType. A null document, a missing body or any other document type gives
        /// 0, and the ?? turns a null at any step of the ?. chain into 0.
        /// </summary>
        private decimal GetPayableAmount(ElectronicDocument document)
        {
            if (document == null)
                return 0;

            if (document.DocumentType == DocumentTypeEnum.Invoice && document.Invoice != null)
            {
                return document.Invoice.LegalMonetaryTotal?.PayableAmount?.Value ?? 0;
            }
            else if (document.DocumentType == DocumentTypeEnum.CreditNote && document.CreditNote != null)
            {
                return document.CreditNote.LegalMonetaryTotal?.PayableAmount?.Value ?? 0;
            }

            return 0;
        }

        /// <summary>
        /// Returns the body's ID.Value for invoices and credit notes and null for anything else. A
        /// body without ID throws NullReferenceException here, which LoadTestFilesFromFolder's
        /// inner catch turns into skipping the file.
        /// </summary>
        private string? GetDocumentIdentifier(ElectronicDocument document)
        {
            if (document == null)
                return null;

            if (document.DocumentType == DocumentTypeEnum.Invoice && document.Invoice != null)
            {
                return document.Invoice.ID.Value;
            }
            else if (document.DocumentType == DocumentTypeEnum.CreditNote && document.CreditNote != null)
            {
                return document.CreditNote.ID.Value;
            }

            return null;
        }

        /// <summary>
        /// Builds the supplier key as EndpointID.schemeID, a colon, then EndpointID.Value; for
        /// example, schemeID S and Value V give "S:V". For documents loaded from files, this string
        /// is what the ownership checks and outbox filter later compare with GetFullTaxNumber.
        /// Party and EndpointID must be present, or the call throws.
        /// </summary>
        private string? GetSupplierTaxNumber(ElectronicDocument document)
        {
            if (document == null)
                return null;

            if (document.DocumentType == DocumentTypeEnum.Invoice && document.Invoice != null)
            {
                return $"{document.Invoice.AccountingSupplierParty.Party.EndpointID.schemeID}:{document.Invoice.AccountingSupplierParty.Party.EndpointID.Value}";
            }
            else if (document.DocumentType == DocumentTypeEnum.CreditNote && document.CreditNote != null)
            {
                return $"{document.CreditNote.AccountingSupplierParty.Party.EndpointID.schemeID}:{document.CreditNote.AccountingSupplierParty.Party.EndpointID.Value}";
            }

            return null;
        }

        /// <summary>
        /// Same construction as GetSupplierTaxNumber, taken from AccountingCustomerParty; for
        /// loaded files it decides which instance's inbox lists the document.
        /// </summary>
        private string? GetBuyerTaxNumber(ElectronicDocument document)
        {
            if (document == null)
                return null;

            if (document.DocumentType == DocumentTypeEnum.Invoice && document.Invoice != null)
            {
                return $"{document.Invoice.AccountingCustomerParty.Party.EndpointID.schemeID}:{document.Invoice.AccountingCustomerParty.Party.EndpointID.Value}";
            }
            else if (document.DocumentType == DocumentTypeEnum.CreditNote && document.CreditNote != null)
            {
                return $"{document.CreditNote.AccountingCustomerParty.Party.EndpointID.schemeID}:{document.CreditNote.AccountingCustomerParty.Party.EndpointID.Value}";
            }

            return null;
        }

        /// <summary>
        /// Returns IssueDate.Value of the matching body, or DateTime.MinValue for a null document
        /// or another type; MinValue has no time part, so .Date leaves it unchanged. IssueDate is
        /// dereferenced directly, so a missing IssueDate throws.
        /// </summary>
        private DateTime GetDocumentDate(ElectronicDocument document)
        {
            if (document == null)
                return DateTime.MinValue.Date;

            if (document.DocumentType == DocumentTypeEnum.Invoice && document.Invoice != null)
            {
                return document.Invoice.IssueDate.Value;
            }
            else if (document.DocumentType == DocumentTypeEnum.CreditNote && document.CreditNote != null)
            {
                return document.CreditNote.IssueDate.Value;
            }

            return DateTime.MinValue.Date;
        }
        /// <summary>
        /// Combines IssueDate's day with IssueTime's hour, minute and second. Example: issue date D
        /// and IssueTime 14:30:05.250 give D at 14:30:05, with milliseconds dropped and
        /// DateTimeKind.Unspecified. A null IssueTime, or one equal to default(DateTime), leaves
        /// the issue date at midnight, and a null IssueDate falls back to DateTime.MinValue plus
        /// the time.
        /// </summary>
        private DateTime GetDocumentDateTimeIssued(ElectronicDocument document)
        {
            if (document == null)
                return DateTime.MinValue;

            if (document.DocumentType == DocumentTypeEnum.Invoice && document.Invoice != null)
            {
                var issuedDate = document.Invoice.IssueDate?.Value ?? DateTime.MinValue.Date;
                if(document.Invoice.IssueTime != null 
                && document.Invoice.IssueTime.Value != default(DateTime))
                {
                    var issueTime = document.Invoice.IssueTime.Value;
                    return new DateTime(issuedDate.Year, issuedDate.Month, issuedDate.Day, issueTime.Hour, issueTime.Minute, issueTime.Second);
                }
                return issuedDate;
            }
            else if (document.DocumentType == DocumentTypeEnum.CreditNote && document.CreditNote != null)
            {
                var issuedDate = document.CreditNote.IssueDate?.Value ?? DateTime.MinValue.Date;
                if(document.CreditNote.IssueTime != null 
                && document.CreditNote.IssueTime.Value != default(DateTime))
                {
                    var issueTime = document.CreditNote.IssueTime.Value;
                    return new DateTime(issuedDate.Year, issuedDate.Month, issuedDate.Day, issueTime.Hour, issueTime.Minute, issueTime.Second);
                }
                return issuedDate;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Takes the buyer's name from the first PartyLegalEntity's RegistrationName, falling back
        /// to the first PartyName's Name; later array elements are never looked at. Returns null
        /// when the document, matching body or party is missing, or when both names are absent.
        /// Reads no instance state.
        /// </summary>
        public string? GetBuyerName(ElectronicDocument document)
        {
            if (document == null)
                return null;

            if (document.DocumentType == DocumentTypeEnum.Invoice && document.Invoice != null)
            {
                var party = document.Invoice.AccountingCustomerParty?.Party;
                if (party != null)
                {
                    // Try PartyLegalEntity first (required field)
                    if (party.PartyLegalEntity != null && 
                        party.PartyLegalEntity.Length > 0 && 
                        party.PartyLegalEntity[0]?.RegistrationName?.Value != null)
                    {
                        return party.PartyLegalEntity[0].RegistrationName.Value;
                    }
                    
                    // Fallback to PartyName
                    if (party.PartyName != null && 
                        party.PartyName.Length > 0 && 
                        party.PartyName[0]?.Name?.Value != null)
                    {
                        return party.PartyName[0].Name.Value;
                    }
                }
            }
            else if (document.DocumentType == DocumentTypeEnum.CreditNote && document.CreditNote != null)
            {
                var party = document.CreditNote.AccountingCustomerParty?.Party;
                if (party != null)
                {
                    // Try PartyLegalEntity first (required field)
                    if (party.PartyLegalEntity != null && 
                        party.PartyLegalEntity.Length > 0 && 
                        party.PartyLegalEntity[0]?.RegistrationName?.Value != null)
                    {
                        return party.PartyLegalEntity[0].RegistrationName.Value;
                    }
                    
                    // Fallback to PartyName
                    if (party.PartyName != null && 
                        party.PartyName.Length > 0 && 
                        party.PartyName[0]?.Name?.Value != null)
                    {
                        return party.PartyName[0].Name.Value;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetBuyerName, applied to AccountingSupplierParty; the explicit null
        /// checks give the same result as the ?. chains there.
        /// </summary>
        public string? GetSupplierName(ElectronicDocument document)
        {
            if (document == null)
                return null;

            if (document.DocumentType == DocumentTypeEnum.Invoice && document.Invoice != null)
            {
                var party = document.Invoice.AccountingSupplierParty?.Party;
                if (party != null)
                {
                    // Try PartyLegalEntity first (required field)
                    if (party.PartyLegalEntity != null && 
                        party.PartyLegalEntity.Length > 0 && 
                        party.PartyLegalEntity[0] != null &&
                        party.PartyLegalEntity[0].RegistrationName != null &&
                        party.PartyLegalEntity[0].RegistrationName.Value != null)
                    {
                        return party.PartyLegalEntity[0].RegistrationName.Value;
                    }
                    
                    // Fallback to PartyName
                    if (party.PartyName != null && 
                        party.PartyName.Length > 0 && 
                        party.PartyName[0] != null &&
                        party.PartyName[0].Name != null &&
                        party.PartyName[0].Name.Value != null)
                    {
                        return party.PartyName[0].Name.Value;
                    }
                }
            }
            else if (document.DocumentType == DocumentTypeEnum.CreditNote && document.CreditNote != null)
            {
                var party = document.CreditNote.AccountingSupplierParty?.Party;
                if (party != null)
                {
                    // Try PartyLegalEntity first (required field)
                    if (party.PartyLegalEntity != null && 
                        party.PartyLegalEntity.Length > 0 && 
                        party.PartyLegalEntity[0] != null &&
                        party.PartyLegalEntity[0].RegistrationName != null &&
                        party.PartyLegalEntity[0].RegistrationName.Value != null)
                    {
                        return party.PartyLegalEntity[0].RegistrationName.Value;
                    }
                    
                    // Fallback to PartyName
                    if (party.PartyName != null && 
                        party.PartyName.Length > 0 && 
                        party.PartyName[0] != null &&
                        party.PartyName[0].Name != null &&
                        party.PartyName[0].Name.Value != null)
                    {
                        return party.PartyName[0].Name.Value;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Succeeds for every VAT number except the fixed value 82551932122, which fails with no
        /// entry in Errors. On success it returns a fixed company name and the input prefixed with
        /// HR (11111111111 becomes HR11111111111). It also returns a new random OrganizationId, so
        /// two calls give different IDs.
        /// </summary>
        public override FindOrganizationByVatNumberResponse FindOrganizationByVatNumber(FindOrganizationByVatNumberRequest request)
        {
            var response = new FindOrganizationByVatNumberResponse();
            
            // Simulacija scenarija greške
            if (request.VatNumber == "82551932122")
            {
                response.Success = false;
                return response;
            }

            response.Success = true;
            response.FullName = "Test Organization d.o.o.";
            response.VatNumber = "HR" + request.VatNumber;
            response.OrganizationId = Guid.NewGuid().ToString();

            return response;
        }

        /// <summary>
        /// Fails with no Errors entry only for VAT number 82551932122. Otherwise it returns a new
        /// GUID as UserId and stores nothing.
        /// </summary>
        public override CreateOrganizationUserResponse CreateOrganizationUser(CreateOrganizationUserRequest request)
        {
            var response = new CreateOrganizationUserResponse();
            
            // Simulacija scenarija greške
            if (request.VatNumber == "82551932122")
            {
                response.Success = false;
                return response;
            }

            response.Success = true;
            response.UserId = Guid.NewGuid().ToString();
            
            return response;
        }

        /// <summary>
        /// Same failure rule as CreateOrganizationUser. The API key is a new GUID on each call and
        /// is not stored, so no other method checks it.
        /// </summary>
        public override GenerateOrganizationApiKeyResponse GenerateOrganizationApiKey(GenerateOrganizationApiKeyRequest request)
        {
            var response = new GenerateOrganizationApiKeyResponse();
            
            // Simulacija scenarija greške
            if (request.VatNumber == "82551932122")
            {
                response.Success = false;
                return response;
            }

            response.Success = true;
            response.ApiKey = Guid.NewGuid().ToString();
            
            return response;
        }

        /// <summary>
        /// Fails only when SupplierId is exactly 82551932122, and then fills StatusCode 500 and a
        /// description while leaving Errors empty. Any other input succeeds without storing
        /// anything.
        /// </summary>
        public override ReportUndeliveredDocumentResponse ReportUndeliveredDocument(ReportUndeliveredDocumentRequest request)
        {
            var response = new ReportUndeliveredDocumentResponse();

            // Simulacija scenarija greške za posebno polje vrijednosti
            if (request.SupplierId == "82551932122")
            {
                response.Success = false;
                response.StatusCode = "500";
                response.StatusDescription = "Test: internal server error";
                return response;
            }

            response.Success = true;
            
            return response;
        }

        /// <summary>
        /// Fails with no Errors entry only for DocumentIdentifier 12345678; the identifier is not
        /// looked up in the stored documents.
        /// </summary>
        public override NotifyImportResponse NotifyImport(NotifyImportRequest request)
        {
            var response = new NotifyImportResponse();

            // Simulacija scenarija greške za posebno polje vrijednosti
            if (request.DocumentIdentifier == "12345678")
            {
                response.Success = false;
                return response;
            }

            response.Success = true;

            return response;
        }

        /// <summary>
        /// Same fixed OperationNotSupported failure as RegisterOrganization.
        /// </summary>
        public override GetDocumentElectronicIdResponse GetDocumentElectronicId(GetDocumentElectronicIdRequest request)
        {
            var response = new GetDocumentElectronicIdResponse();

            var er = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(er);

            response.Success = false;

            return response;
        }

        /// <summary>
        /// Same fixed OperationNotSupported failure as RegisterOrganization.
        /// </summary>
        public override CheckAmsStatusResponse CheckAmsStatus(CheckAmsStatusRequest request)
        {
            var response = new CheckAmsStatusResponse();

            var er = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(er);

            response.Success = false;

            return response;
        }

        /// <summary>
        /// Same fixed OperationNotSupported failure; the request is not read.
        /// </summary>
        public override GetOutgoingDocumentFiskStatusResponse GetOutgoingDocumentFiskStatus(GetOutgoingDocumentFiskStatusRequest request)
        {
            var response = new GetOutgoingDocumentFiskStatusResponse();
            var er = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(er);
            response.Success = false;
            return response;
        }

        /// <summary>
        /// Same fixed OperationNotSupported failure; the request is not read.
        /// </summary>
        public override GetIncomingDocumentFiskStatusResponse GetIncomingDocumentFiskStatus(GetIncomingDocumentFiskStatusRequest request)
        {
            var response = new GetIncomingDocumentFiskStatusResponse();
            var er = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(er);
            response.Success = false;
            return response;
        }

        /// <summary>
        /// Same fixed OperationNotSupported failure; the request is not read.
        /// </summary>
        public override GetDocumentVisualizationResponse GetDocumentVisualization(GetDocumentVisualizationRequest request)
        {
            var response = new GetDocumentVisualizationResponse();
            var er = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(er);
            response.Success = false;
            return response;
        }

        /// <summary>
        /// One stored document plus the metadata the provider tracks for it. SupplierId and BuyerId
        /// hold the tax-number strings that the ownership checks and queries compare. PartialAmount
        /// holds the amount from the latest MarkInvoiceAsPaid call, and PayableAmount the total
        /// that amount is checked against.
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
            public decimal PartialAmount { get; set; }
            public decimal PayableAmount { get; set; }
            public string? Note { get; set; }

            /// <summary>
            /// Defaults for a bare construction. Both creation paths in this class set all four of
            /// these in their object initializers, and those values replace the defaults.
            /// </summary>
            public DocumentData()
            {
                DocumentStatus = DocumentStatusEnum.Received;
                Timestamp = DateTime.Now;
                PartialAmount = 0;
                PayableAmount = 0;
            }
        }
    }
}
