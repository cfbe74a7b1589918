#pragma warning disable 1591

namespace Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://fina.hr/eracun/b2b/sync/GetB2BIncomingInvoice/v0.1")]
    public enum GetB2BIncomingInvoiceAckMsgB2BIncomingInvoiceDataInterchangeMethod {
        
        PKI,
        
        EDI,
        
        OTHER,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://fina.hr/eracun/b2b/sync/GetB2BOutgoingInvoice/v0.1")]
    public enum GetB2BOutgoingInvoiceAckMsgB2BOutgoingInvoiceDataInterchangeMethod {
        
        PKI,
        
        EDI,
        
        OTHER,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://fina.hr/eracun/b2b/sync/GetB2BIncomingInvoiceList/v0.1")]
    public enum GetB2BIncomingInvoiceListAckMsgB2BIncomingInvoiceListB2BIncomingInvoiceDataInterchangeMethod {
        
        PKI,
        
        EDI,
        
        OTHER,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://fina.hr/eracun/b2b/sync/GetB2BOutgoingInvoiceList/v0.1")]
    public enum GetB2BOutgoingInvoiceListAckMsgB2BOutgoingInvoiceListB2BOutgoingInvoiceDataInterchangeMethod {
        
        PKI,
        
        EDI,
        
        OTHER,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://fina.hr/eracun/b2b/invoicewebservicecomponents/v0.1")]
    public enum InvoiceStatusTypeCodeReason {
        
        VAT_REASON,
        
        NOT_VAT_REASON,
        
        OTHER_REASON,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://fina.hr/eracun/b2b/invoicewebservicecomponents/v0.1")]
    public enum InvoiceStatusTypeStatusCode {
        
        RECEIVED,
        
        RECEIVING_CONFIRMED,
        
        APPROVED,
        
        REJECTED,
        
        PAYMENT_RECEIVED,
        
        PAYMENT_FULFILLED,
        
        PAYMENT_PARTIALLY_FULFILLED,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://fina.hr/eracun/b2b/invoicewebservicecomponents/v0.1")]
    public enum OutgoingInvoiceStatusTypeStatusCode {
        
        PAYMENT_RECEIVED,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fina.hr/eracun/b2b/sync/GetB2BIncomingInvoice/v0.1", IncludeInSchema=false)]
    public enum ItemChoiceType {
        
        CreditNoteEnvelope,
        
        InvoiceEnvelope,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fina.hr/eracun/b2b/sync/GetB2BOutgoingInvoice/v0.1", IncludeInSchema=false)]
    public enum ItemChoiceType1 {
        
        CreditNoteEnvelope,
        
        InvoiceEnvelope,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://fina.hr/eracun/b2b/ws/erp/v0.1", ConfigurationName="Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.FinaInvoiceB2BPortType")]
    public interface FinaInvoiceB2BPortType {
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/EchoBuyer", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.echoResponse echo(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.echoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/EchoBuyer", ReplyAction="*")]
        System.Threading.Tasks.Task<Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.echoResponse> echoAsync(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.echoRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (changeB2BIncomingInvoiceStatus) of message changeB2BIncomingInvoiceStatusRequest does not match the default value (ChangeB2BIncomingInvoiceStatus)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/ChangeB2BIncomingInvoiceStatus", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.changeB2BIncomingInvoiceStatusResponse changeB2BIncomingInvoiceStatus(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.changeB2BIncomingInvoiceStatusRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (changeB2BIncomingInvoiceStatus) of message changeB2BIncomingInvoiceStatusRequest does not match the default value (ChangeB2BIncomingInvoiceStatus)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/ChangeB2BIncomingInvoiceStatus", ReplyAction="*")]
        System.Threading.Tasks.Task<Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.changeB2BIncomingInvoiceStatusResponse> changeB2BIncomingInvoiceStatusAsync(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.changeB2BIncomingInvoiceStatusRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (changeB2BOutgoingInvoiceStatus) of message changeB2BOutgoingInvoiceStatusRequest does not match the default value (ChangeB2BOutgoingInvoiceStatus)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/ChangeB2BOutgoingInvoiceStatus", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.changeB2BOutgoingInvoiceStatusResponse changeB2BOutgoingInvoiceStatus(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.changeB2BOutgoingInvoiceStatusRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (changeB2BOutgoingInvoiceStatus) of message changeB2BOutgoingInvoiceStatusRequest does not match the default value (ChangeB2BOutgoingInvoiceStatus)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/ChangeB2BOutgoingInvoiceStatus", ReplyAction="*")]
        System.Threading.Tasks.Task<Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.changeB2BOutgoingInvoiceStatusResponse> changeB2BOutgoingInvoiceStatusAsync(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.changeB2BOutgoingInvoiceStatusRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (getB2BIncomingInvoiceList) of message getB2BIncomingInvoiceListRequest does not match the default value (GetB2BIncomingInvoiceList)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/GetB2BIncomingInvoiceList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BIncomingInvoiceListResponse getB2BIncomingInvoiceList(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BIncomingInvoiceListRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (getB2BIncomingInvoiceList) of message getB2BIncomingInvoiceListRequest does not match the default value (GetB2BIncomingInvoiceList)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/GetB2BIncomingInvoiceList", ReplyAction="*")]
        System.Threading.Tasks.Task<Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BIncomingInvoiceListResponse> getB2BIncomingInvoiceListAsync(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BIncomingInvoiceListRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (getB2BIncomingInvoice) of message getB2BIncomingInvoiceRequest does not match the default value (GetB2BIncomingInvoice)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/GetB2BIncomingInvoice", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BIncomingInvoiceResponse getB2BIncomingInvoice(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BIncomingInvoiceRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (getB2BIncomingInvoice) of message getB2BIncomingInvoiceRequest does not match the default value (GetB2BIncomingInvoice)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/GetB2BIncomingInvoice", ReplyAction="*")]
        System.Threading.Tasks.Task<Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BIncomingInvoiceResponse> getB2BIncomingInvoiceAsync(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BIncomingInvoiceRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (getB2BOutgoingInvoiceList) of message getB2BOutgoingInvoiceListRequest does not match the default value (GetB2BOutgoingInvoiceList)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/GetB2BOutgoingInvoiceList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BOutgoingInvoiceListResponse getB2BOutgoingInvoiceList(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BOutgoingInvoiceListRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (getB2BOutgoingInvoiceList) of message getB2BOutgoingInvoiceListRequest does not match the default value (GetB2BOutgoingInvoiceList)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/GetB2BOutgoingInvoiceList", ReplyAction="*")]
        System.Threading.Tasks.Task<Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BOutgoingInvoiceListResponse> getB2BOutgoingInvoiceListAsync(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BOutgoingInvoiceListRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (getB2BOutgoingInvoice) of message getB2BOutgoingInvoiceRequest does not match the default value (GetB2BOutgoingInvoice)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/GetB2BOutgoingInvoice", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BOutgoingInvoiceResponse getB2BOutgoingInvoice(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BOutgoingInvoiceRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (getB2BOutgoingInvoice) of message getB2BOutgoingInvoiceRequest does not match the default value (GetB2BOutgoingInvoice)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/GetB2BOutgoingInvoice", ReplyAction="*")]
        System.Threading.Tasks.Task<Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BOutgoingInvoiceResponse> getB2BOutgoingInvoiceAsync(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BOutgoingInvoiceRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (getReceiverList) of message getReceiverListRequest does not match the default value (GetReceiverList)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/GetReceiverList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getReceiverListResponse getReceiverList(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getReceiverListRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (getReceiverList) of message getReceiverListRequest does not match the default value (GetReceiverList)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/GetReceiverList", ReplyAction="*")]
        System.Threading.Tasks.Task<Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getReceiverListResponse> getReceiverListAsync(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getReceiverListRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (getReceiverListJT) of message getReceiverListJTRequest does not match the default value (GetReceiverListJT)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/GetReceiverListJT", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getReceiverListJTResponse getReceiverListJT(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getReceiverListJTRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (getReceiverListJT) of message getReceiverListJTRequest does not match the default value (GetReceiverListJT)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/GetReceiverListJT", ReplyAction="*")]
        System.Threading.Tasks.Task<Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getReceiverListJTResponse> getReceiverListJTAsync(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getReceiverListJTRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (getReceiverListOIB) of message getReceiverListOIBRequest does not match the default value (GetReceiverListOIB)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/GetReceiverListOIB", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getReceiverListOIBResponse getReceiverListOIB(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getReceiverListOIBRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (getReceiverListOIB) of message getReceiverListOIBRequest does not match the default value (GetReceiverListOIB)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/GetReceiverListOIB", ReplyAction="*")]
        System.Threading.Tasks.Task<Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getReceiverListOIBResponse> getReceiverListOIBAsync(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getReceiverListOIBRequest request);
        
        // CODEGEN: Generating message contract since the wrapper namespace (http://fina.hr/eracun/b2b/ws/erp/v0.1) of message getB2BOutgoingInvoiceFiskStatusRequest does not match the default value (http://fina.hr/eracun/b2b/sync/GetB2BOutgoingInvoiceFiskStatus/v0.1)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/GetB2BOutgoingInvoiceFiskStatus", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BOutgoingInvoiceFiskStatusResponse getB2BOutgoingInvoiceFiskStatus(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BOutgoingInvoiceFiskStatusRequest request);
        
        // CODEGEN: Generating message contract since the wrapper namespace (http://fina.hr/eracun/b2b/ws/erp/v0.1) of message getB2BOutgoingInvoiceFiskStatusRequest does not match the default value (http://fina.hr/eracun/b2b/sync/GetB2BOutgoingInvoiceFiskStatus/v0.1)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/GetB2BOutgoingInvoiceFiskStatus", ReplyAction="*")]
        System.Threading.Tasks.Task<Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BOutgoingInvoiceFiskStatusResponse> getB2BOutgoingInvoiceFiskStatusAsync(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BOutgoingInvoiceFiskStatusRequest request);
        
        // CODEGEN: Generating message contract since the wrapper namespace (http://fina.hr/eracun/b2b/ws/erp/v0.1) of message getB2BIncomingInvoiceFiskStatusRequest does not match the default value (http://fina.hr/eracun/b2b/sync/GetB2BIncomingInvoiceFiskStatus/v0.1)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/GetB2BIncomingInvoiceFiskStatus", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BIncomingInvoiceFiskStatusResponse getB2BIncomingInvoiceFiskStatus(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BIncomingInvoiceFiskStatusRequest request);
        
        // CODEGEN: Generating message contract since the wrapper namespace (http://fina.hr/eracun/b2b/ws/erp/v0.1) of message getB2BIncomingInvoiceFiskStatusRequest does not match the default value (http://fina.hr/eracun/b2b/sync/GetB2BIncomingInvoiceFiskStatus/v0.1)
        [System.ServiceModel.OperationContractAttribute(Action="http://fina.hr/eracun/b2b/GetB2BIncomingInvoiceFiskStatus", ReplyAction="*")]
        System.Threading.Tasks.Task<Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BIncomingInvoiceFiskStatusResponse> getB2BIncomingInvoiceFiskStatusAsync(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService.getB2BIncomingInvoiceFiskStatusRequest request);
    }
}
#pragma warning restore 1591
