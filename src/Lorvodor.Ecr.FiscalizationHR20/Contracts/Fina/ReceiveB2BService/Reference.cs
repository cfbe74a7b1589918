#pragma warning disable 1591

namespace Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.ReceiveB2BService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://fina.hr/eracun/b2b/invoicewebservicecomponents/v0.1")]
    public enum DocumentTypeTypeSpecificationIdentifier {
        
        [System.Xml.Serialization.XmlEnumAttribute("urn:cen.eu:en16931:2017")]
        urnceneuen169312017,
        
        FinaInvoice,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://fina.hr/eracun/b2b/invoicewebservicecomponents/v0.1")]
    public enum DocumentTypeTypeXMLStandard {
        
        UBL,
        
        CII,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fina.hr/eracun/b2b/ReceiveB2BIncomingInvoice/v0.1", IncludeInSchema=false)]
    public enum ItemChoiceType {
        
        CreditNoteEnvelope,
        
        InvoiceEnvelope,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fina.hr/eracun/b2b/ReceiveB2BIncomingInvoicePdf/v0.1", IncludeInSchema=false)]
    public enum ItemChoiceType1 {
        
        CreditNoteEnvelope,
        
        InvoiceEnvelope,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://fina.hr/eracun/b2b/ReceiveB2BIncomingInvoicePdf/v0.1")]
    public enum ReceiveB2BIncomingInvoicePdfMsgDataIncomingInvoicePdfEnvelopePdfDocumentMimeCode {
        
        [System.Xml.Serialization.XmlEnumAttribute("application/pdf")]
        applicationpdf,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fina.hr/eracun/b2b/invoicewebservicecomponents/v0.1")]
    public enum AckStatusType {
        
        ACCEPTED,
        
        MSG_NOT_VALID,
        
        SYSTEM_ERROR,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://fina.hr/eracun/b2b/ws/v0.1", ConfigurationName="Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.ReceiveB2BService.B2BFinaInvoicePortT" +
        "ype")]
    public interface B2BFinaInvoicePortType {
        // CODEGEN: Generating message contract since the wrapper namespace (http://fina.hr/eracun/b2b/ws/v0.1) of message receiveIncomingInvoiceRequest does not match the default value (http://fina.hr/eracun/b2b/ReceiveB2BIncomingInvoice/v0.1)
        [System.ServiceModel.OperationContractAttribute(Action="urn:ReceiveIncomingInvoice", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.ReceiveB2BService.receiveIncomingInvoiceResponse receiveIncomingInvoice(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.ReceiveB2BService.receiveIncomingInvoiceRequest request);
        
        // CODEGEN: Generating message contract since the wrapper namespace (http://fina.hr/eracun/b2b/ws/v0.1) of message receiveIncomingInvoiceRequest does not match the default value (http://fina.hr/eracun/b2b/ReceiveB2BIncomingInvoice/v0.1)
        [System.ServiceModel.OperationContractAttribute(Action="urn:ReceiveIncomingInvoice", ReplyAction="*")]
        System.Threading.Tasks.Task<Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.ReceiveB2BService.receiveIncomingInvoiceResponse> receiveIncomingInvoiceAsync(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.ReceiveB2BService.receiveIncomingInvoiceRequest request);
        
        // CODEGEN: Generating message contract since the wrapper namespace (http://fina.hr/eracun/b2b/ws/v0.1) of message receiveIncomingInvoicePdfRequest does not match the default value (http://fina.hr/eracun/b2b/ReceiveB2BIncomingInvoicePdf/v0.1)
        [System.ServiceModel.OperationContractAttribute(Action="urn:ReceiveIncomingInvoicePdf", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.ReceiveB2BService.receiveIncomingInvoicePdfResponse receiveIncomingInvoicePdf(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.ReceiveB2BService.receiveIncomingInvoicePdfRequest request);
        
        // CODEGEN: Generating message contract since the wrapper namespace (http://fina.hr/eracun/b2b/ws/v0.1) of message receiveIncomingInvoicePdfRequest does not match the default value (http://fina.hr/eracun/b2b/ReceiveB2BIncomingInvoicePdf/v0.1)
        [System.ServiceModel.OperationContractAttribute(Action="urn:ReceiveIncomingInvoicePdf", ReplyAction="*")]
        System.Threading.Tasks.Task<Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.ReceiveB2BService.receiveIncomingInvoicePdfResponse> receiveIncomingInvoicePdfAsync(Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.ReceiveB2BService.receiveIncomingInvoicePdfRequest request);
    }
}
#pragma warning restore 1591
