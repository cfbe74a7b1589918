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
}
#pragma warning restore 1591
