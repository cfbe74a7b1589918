namespace Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService {
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://fina.hr/eracun/b2b/invoicewebservicecomponents/v0.1")]
    public enum DocumentTypeTypeSpecificationIdentifier {
        
        FinaInvoice,
        
        [System.Xml.Serialization.XmlEnumAttribute("urn:cen.eu:en16931:2017")]
        urnceneuen169312017,
        
        [System.Xml.Serialization.XmlEnumAttribute("urn:cen.eu:en16931:2017#compliant#urn:fdc:peppol.eu:2017:poacc:billing:3.0")]
        urnceneuen169312017complianturnfdcpeppoleu2017poaccbilling30,
        
        [System.Xml.Serialization.XmlEnumAttribute("urn:cen.eu:en16931:2017#compliant#urn:mfin.gov.hr:cius-2025:1.0#conformant#urn:mfin.gov.hr:ext-2025:1.0")]
        urnceneuen169312017complianturnmfingovhrcius202510conformanturnmfingovhrext202510,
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
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://fina.hr/eracun/b2b/invoicewebservicecomponents/v0.1")]
    public enum CustomizationTypeID {
        
        HRINVOICE,
        
        UBL_EN16931,
        
        CII_EN16931,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fina.hr/eracun/b2b/invoicewebservicecomponents/v0.1")]
    public enum AckStatusType {
        
        ACCEPTED,
        
        MSG_NOT_VALID,
        
        SYSTEM_ERROR,
    }
}
