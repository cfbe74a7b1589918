#pragma warning disable 1591

namespace Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.SendB2BWebService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fina.hr/eracun/b2b/invoicewebservicecomponents/v0.1")]
    public enum AckStatusType {
        
        ACCEPTED,
        
        MSG_NOT_VALID,
        
        SYSTEM_ERROR,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://fina.hr/eracun/b2b/invoicewebservicecomponents/v0.1")]
    public enum DocumentStatusTypeStatusCode {
        
        RECEIVED,
        
        PAYMENT_RECEIVED,
        
        RECEIVING_CONFIRMED,
        
        APPROVED,
        
        REJECTED,
        
        PAYMENT_FULFILLED,
        
        PAYMENT_PARTIALLY_FULFILLED,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fina.hr/eracun/b2b/pki/SendB2BOutgoingInvoice/v0.1", IncludeInSchema=false)]
    public enum ItemChoiceType {
        
        CreditNoteEnvelope,
        
        InvoiceEnvelope,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fina.hr/eracun/b2b/pki/SendB2BOutgoingInvoiceReporting/v0.1", IncludeInSchema=false)]
    public enum ItemChoiceType1 {
        
        CreditNoteEnvelope,
        
        InvoiceEnvelope,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://fina.hr/eracun/b2b/pki/SendB2BOutgoingInvoice/v0.1")]
    public enum SendB2BOutgoingInvoiceMsgDataB2BOutgoingInvoiceEnvelopeSpecificationIdentifier {
        
        [System.Xml.Serialization.XmlEnumAttribute("urn:cen.eu:en16931:2017")]
        urnceneuen169312017,
        
        [System.Xml.Serialization.XmlEnumAttribute("urn:cen.eu:en16931:2017#compliant#urn:fdc:peppol.eu:2017:poacc:billing:3.0")]
        urnceneuen169312017complianturnfdcpeppoleu2017poaccbilling30,
        
        [System.Xml.Serialization.XmlEnumAttribute("urn:cen.eu:en16931:2017#compliant#urn:mfin.gov.hr:cius-2025:1.0#conformant#urn:mfin.gov" +
            ".hr:ext-2025:1.0")]
        urnceneuen169312017complianturnmfingovhrcius202510conformanturnmfingovhrext202510,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://fina.hr/eracun/b2b/pki/SendB2BOutgoingInvoice/v0.1")]
    public enum SendB2BOutgoingInvoiceMsgDataB2BOutgoingInvoiceEnvelopeXMLStandard {
        
        UBL,
        
        CII,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://fina.hr/eracun/b2b/pki/SendB2BOutgoingInvoiceReporting/v0.1")]
    public enum SendB2BOutgoingInvoiceReportingMsgDataB2BOutgoingInvoiceEnvelopeSpecificationIdentifier {
        
        [System.Xml.Serialization.XmlEnumAttribute("urn:cen.eu:en16931:2017")]
        urnceneuen169312017,
        
        [System.Xml.Serialization.XmlEnumAttribute("urn:cen.eu:en16931:2017#compliant#urn:fdc:peppol.eu:2017:poacc:billing:3.0")]
        urnceneuen169312017complianturnfdcpeppoleu2017poaccbilling30,
        
        [System.Xml.Serialization.XmlEnumAttribute("urn:cen.eu:en16931:2017#compliant#urn:mfin.gov.hr:cius-2025:1.0#conformant#urn:mfin.gov" +
            ".hr:ext-2025:1.0")]
        urnceneuen169312017complianturnmfingovhrcius202510conformanturnmfingovhrext202510,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://fina.hr/eracun/b2b/pki/SendB2BOutgoingInvoiceReporting/v0.1")]
    public enum SendB2BOutgoingInvoiceReportingMsgDataB2BOutgoingInvoiceEnvelopeXMLStandard {
        
        UBL,
        
        CII,
    }
}
#pragma warning restore 1591
