namespace Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService
{
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Threading.Tasks;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    public class FinaInvoiceB2BPortTypeClient : ClientBase<FinaInvoiceB2BPortType>, FinaInvoiceB2BPortType
    {
        public FinaInvoiceB2BPortTypeClient()
        {
        }
        
        public FinaInvoiceB2BPortTypeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        public FinaInvoiceB2BPortTypeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public FinaInvoiceB2BPortTypeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public FinaInvoiceB2BPortTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        echoResponse FinaInvoiceB2BPortType.echo(echoRequest request)
        {
            return base.Channel.echo(request);
        }
        
        public EchoBuyerAckMsg echo(EchoBuyerMsg EchoBuyerMsg)
        {
            echoRequest inValue = new echoRequest();
            inValue.EchoBuyerMsg = EchoBuyerMsg;
            echoResponse retVal = ((FinaInvoiceB2BPortType)(this)).echo(inValue);
            return retVal.EchoBuyerAckMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<echoResponse> FinaInvoiceB2BPortType.echoAsync(echoRequest request)
        {
            return base.Channel.echoAsync(request);
        }
        
        public System.Threading.Tasks.Task<echoResponse> echoAsync(EchoBuyerMsg EchoBuyerMsg)
        {
            echoRequest inValue = new echoRequest();
            inValue.EchoBuyerMsg = EchoBuyerMsg;
            return ((FinaInvoiceB2BPortType)(this)).echoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        changeB2BIncomingInvoiceStatusResponse FinaInvoiceB2BPortType.changeB2BIncomingInvoiceStatus(changeB2BIncomingInvoiceStatusRequest request)
        {
            return base.Channel.changeB2BIncomingInvoiceStatus(request);
        }
        
        public ChangeB2BIncomingInvoiceStatusAckMsg changeB2BIncomingInvoiceStatus(ChangeB2BIncomingInvoiceStatusMsg ChangeB2BIncomingInvoiceStatusMsg)
        {
            changeB2BIncomingInvoiceStatusRequest inValue = new changeB2BIncomingInvoiceStatusRequest();
            inValue.ChangeB2BIncomingInvoiceStatusMsg = ChangeB2BIncomingInvoiceStatusMsg;
            changeB2BIncomingInvoiceStatusResponse retVal = ((FinaInvoiceB2BPortType)(this)).changeB2BIncomingInvoiceStatus(inValue);
            return retVal.ChangeB2BIncomingInvoiceStatusAckMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<changeB2BIncomingInvoiceStatusResponse> FinaInvoiceB2BPortType.changeB2BIncomingInvoiceStatusAsync(changeB2BIncomingInvoiceStatusRequest request)
        {
            return base.Channel.changeB2BIncomingInvoiceStatusAsync(request);
        }
        
        public System.Threading.Tasks.Task<changeB2BIncomingInvoiceStatusResponse> changeB2BIncomingInvoiceStatusAsync(ChangeB2BIncomingInvoiceStatusMsg ChangeB2BIncomingInvoiceStatusMsg)
        {
            changeB2BIncomingInvoiceStatusRequest inValue = new changeB2BIncomingInvoiceStatusRequest();
            inValue.ChangeB2BIncomingInvoiceStatusMsg = ChangeB2BIncomingInvoiceStatusMsg;
            return ((FinaInvoiceB2BPortType)(this)).changeB2BIncomingInvoiceStatusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        changeB2BOutgoingInvoiceStatusResponse FinaInvoiceB2BPortType.changeB2BOutgoingInvoiceStatus(changeB2BOutgoingInvoiceStatusRequest request)
        {
            return base.Channel.changeB2BOutgoingInvoiceStatus(request);
        }
        
        public ChangeB2BOutgoingInvoiceStatusAckMsg changeB2BOutgoingInvoiceStatus(ChangeB2BOutgoingInvoiceStatusMsg ChangeB2BOutgoingInvoiceStatusMsg)
        {
            changeB2BOutgoingInvoiceStatusRequest inValue = new changeB2BOutgoingInvoiceStatusRequest();
            inValue.ChangeB2BOutgoingInvoiceStatusMsg = ChangeB2BOutgoingInvoiceStatusMsg;
            changeB2BOutgoingInvoiceStatusResponse retVal = ((FinaInvoiceB2BPortType)(this)).changeB2BOutgoingInvoiceStatus(inValue);
            return retVal.ChangeB2BOutgoingInvoiceStatusAckMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<changeB2BOutgoingInvoiceStatusResponse> FinaInvoiceB2BPortType.changeB2BOutgoingInvoiceStatusAsync(changeB2BOutgoingInvoiceStatusRequest request)
        {
            return base.Channel.changeB2BOutgoingInvoiceStatusAsync(request);
        }
        
        public System.Threading.Tasks.Task<changeB2BOutgoingInvoiceStatusResponse> changeB2BOutgoingInvoiceStatusAsync(ChangeB2BOutgoingInvoiceStatusMsg ChangeB2BOutgoingInvoiceStatusMsg)
        {
            changeB2BOutgoingInvoiceStatusRequest inValue = new changeB2BOutgoingInvoiceStatusRequest();
            inValue.ChangeB2BOutgoingInvoiceStatusMsg = ChangeB2BOutgoingInvoiceStatusMsg;
            return ((FinaInvoiceB2BPortType)(this)).changeB2BOutgoingInvoiceStatusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getB2BIncomingInvoiceListResponse FinaInvoiceB2BPortType.getB2BIncomingInvoiceList(getB2BIncomingInvoiceListRequest request)
        {
            return base.Channel.getB2BIncomingInvoiceList(request);
        }
        
        public GetB2BIncomingInvoiceListAckMsg getB2BIncomingInvoiceList(GetB2BIncomingInvoiceListMsg GetB2BIncomingInvoiceListMsg)
        {
            getB2BIncomingInvoiceListRequest inValue = new getB2BIncomingInvoiceListRequest();
            inValue.GetB2BIncomingInvoiceListMsg = GetB2BIncomingInvoiceListMsg;
            getB2BIncomingInvoiceListResponse retVal = ((FinaInvoiceB2BPortType)(this)).getB2BIncomingInvoiceList(inValue);
            return retVal.GetB2BIncomingInvoiceListAckMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getB2BIncomingInvoiceListResponse> FinaInvoiceB2BPortType.getB2BIncomingInvoiceListAsync(getB2BIncomingInvoiceListRequest request)
        {
            return base.Channel.getB2BIncomingInvoiceListAsync(request);
        }
        
        public System.Threading.Tasks.Task<getB2BIncomingInvoiceListResponse> getB2BIncomingInvoiceListAsync(GetB2BIncomingInvoiceListMsg GetB2BIncomingInvoiceListMsg)
        {
            getB2BIncomingInvoiceListRequest inValue = new getB2BIncomingInvoiceListRequest();
            inValue.GetB2BIncomingInvoiceListMsg = GetB2BIncomingInvoiceListMsg;
            return ((FinaInvoiceB2BPortType)(this)).getB2BIncomingInvoiceListAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getB2BIncomingInvoiceResponse FinaInvoiceB2BPortType.getB2BIncomingInvoice(getB2BIncomingInvoiceRequest request)
        {
            return base.Channel.getB2BIncomingInvoice(request);
        }
        
        public GetB2BIncomingInvoiceAckMsg getB2BIncomingInvoice(GetB2BIncomingInvoiceMsg GetB2BIncomingInvoiceMsg)
        {
            getB2BIncomingInvoiceRequest inValue = new getB2BIncomingInvoiceRequest();
            inValue.GetB2BIncomingInvoiceMsg = GetB2BIncomingInvoiceMsg;
            getB2BIncomingInvoiceResponse retVal = ((FinaInvoiceB2BPortType)(this)).getB2BIncomingInvoice(inValue);
            return retVal.GetB2BIncomingInvoiceAckMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getB2BIncomingInvoiceResponse> FinaInvoiceB2BPortType.getB2BIncomingInvoiceAsync(getB2BIncomingInvoiceRequest request)
        {
            return base.Channel.getB2BIncomingInvoiceAsync(request);
        }
        
        public System.Threading.Tasks.Task<getB2BIncomingInvoiceResponse> getB2BIncomingInvoiceAsync(GetB2BIncomingInvoiceMsg GetB2BIncomingInvoiceMsg)
        {
            getB2BIncomingInvoiceRequest inValue = new getB2BIncomingInvoiceRequest();
            inValue.GetB2BIncomingInvoiceMsg = GetB2BIncomingInvoiceMsg;
            return ((FinaInvoiceB2BPortType)(this)).getB2BIncomingInvoiceAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getB2BOutgoingInvoiceListResponse FinaInvoiceB2BPortType.getB2BOutgoingInvoiceList(getB2BOutgoingInvoiceListRequest request)
        {
            return base.Channel.getB2BOutgoingInvoiceList(request);
        }
        
        public GetB2BOutgoingInvoiceListAckMsg getB2BOutgoingInvoiceList(GetB2BOutgoingInvoiceListMsg GetB2BOutgoingInvoiceListMsg)
        {
            getB2BOutgoingInvoiceListRequest inValue = new getB2BOutgoingInvoiceListRequest();
            inValue.GetB2BOutgoingInvoiceListMsg = GetB2BOutgoingInvoiceListMsg;
            getB2BOutgoingInvoiceListResponse retVal = ((FinaInvoiceB2BPortType)(this)).getB2BOutgoingInvoiceList(inValue);
            return retVal.GetB2BOutgoingInvoiceListAckMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getB2BOutgoingInvoiceListResponse> FinaInvoiceB2BPortType.getB2BOutgoingInvoiceListAsync(getB2BOutgoingInvoiceListRequest request)
        {
            return base.Channel.getB2BOutgoingInvoiceListAsync(request);
        }
        
        public System.Threading.Tasks.Task<getB2BOutgoingInvoiceListResponse> getB2BOutgoingInvoiceListAsync(GetB2BOutgoingInvoiceListMsg GetB2BOutgoingInvoiceListMsg)
        {
            getB2BOutgoingInvoiceListRequest inValue = new getB2BOutgoingInvoiceListRequest();
            inValue.GetB2BOutgoingInvoiceListMsg = GetB2BOutgoingInvoiceListMsg;
            return ((FinaInvoiceB2BPortType)(this)).getB2BOutgoingInvoiceListAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getB2BOutgoingInvoiceResponse FinaInvoiceB2BPortType.getB2BOutgoingInvoice(getB2BOutgoingInvoiceRequest request)
        {
            return base.Channel.getB2BOutgoingInvoice(request);
        }
        
        public GetB2BOutgoingInvoiceAckMsg getB2BOutgoingInvoice(GetB2BOutgoingInvoiceMsg GetB2BOutgoingInvoiceMsg)
        {
            getB2BOutgoingInvoiceRequest inValue = new getB2BOutgoingInvoiceRequest();
            inValue.GetB2BOutgoingInvoiceMsg = GetB2BOutgoingInvoiceMsg;
            getB2BOutgoingInvoiceResponse retVal = ((FinaInvoiceB2BPortType)(this)).getB2BOutgoingInvoice(inValue);
            return retVal.GetB2BOutgoingInvoiceAckMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getB2BOutgoingInvoiceResponse> FinaInvoiceB2BPortType.getB2BOutgoingInvoiceAsync(getB2BOutgoingInvoiceRequest request)
        {
            return base.Channel.getB2BOutgoingInvoiceAsync(request);
        }
        
        public System.Threading.Tasks.Task<getB2BOutgoingInvoiceResponse> getB2BOutgoingInvoiceAsync(GetB2BOutgoingInvoiceMsg GetB2BOutgoingInvoiceMsg)
        {
            getB2BOutgoingInvoiceRequest inValue = new getB2BOutgoingInvoiceRequest();
            inValue.GetB2BOutgoingInvoiceMsg = GetB2BOutgoingInvoiceMsg;
            return ((FinaInvoiceB2BPortType)(this)).getB2BOutgoingInvoiceAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getReceiverListResponse FinaInvoiceB2BPortType.getReceiverList(getReceiverListRequest request)
        {
            return base.Channel.getReceiverList(request);
        }
        
        public GetReceiverListAckMsg getReceiverList(GetReceiverListMsg GetReceiverListMsg)
        {
            getReceiverListRequest inValue = new getReceiverListRequest();
            inValue.GetReceiverListMsg = GetReceiverListMsg;
            getReceiverListResponse retVal = ((FinaInvoiceB2BPortType)(this)).getReceiverList(inValue);
            return retVal.GetReceiverListAckMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getReceiverListResponse> FinaInvoiceB2BPortType.getReceiverListAsync(getReceiverListRequest request)
        {
            return base.Channel.getReceiverListAsync(request);
        }
        
        public System.Threading.Tasks.Task<getReceiverListResponse> getReceiverListAsync(GetReceiverListMsg GetReceiverListMsg)
        {
            getReceiverListRequest inValue = new getReceiverListRequest();
            inValue.GetReceiverListMsg = GetReceiverListMsg;
            return ((FinaInvoiceB2BPortType)(this)).getReceiverListAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getReceiverListJTResponse FinaInvoiceB2BPortType.getReceiverListJT(getReceiverListJTRequest request)
        {
            return base.Channel.getReceiverListJT(request);
        }
        
        public GetReceiverListAckMsg2 getReceiverListJT(GetReceiverListMsg1 GetReceiverListMsg)
        {
            getReceiverListJTRequest inValue = new getReceiverListJTRequest();
            inValue.GetReceiverListMsg = GetReceiverListMsg;
            getReceiverListJTResponse retVal = ((FinaInvoiceB2BPortType)(this)).getReceiverListJT(inValue);
            return retVal.GetReceiverListAckMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getReceiverListJTResponse> FinaInvoiceB2BPortType.getReceiverListJTAsync(getReceiverListJTRequest request)
        {
            return base.Channel.getReceiverListJTAsync(request);
        }
        
        public System.Threading.Tasks.Task<getReceiverListJTResponse> getReceiverListJTAsync(GetReceiverListMsg1 GetReceiverListMsg)
        {
            getReceiverListJTRequest inValue = new getReceiverListJTRequest();
            inValue.GetReceiverListMsg = GetReceiverListMsg;
            return ((FinaInvoiceB2BPortType)(this)).getReceiverListJTAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getReceiverListOIBResponse FinaInvoiceB2BPortType.getReceiverListOIB(getReceiverListOIBRequest request)
        {
            return base.Channel.getReceiverListOIB(request);
        }
        
        public GetReceiverListOIBAckMsg getReceiverListOIB(GetReceiverListOIBMsg GetReceiverListOIBMsg)
        {
            getReceiverListOIBRequest inValue = new getReceiverListOIBRequest();
            inValue.GetReceiverListOIBMsg = GetReceiverListOIBMsg;
            getReceiverListOIBResponse retVal = ((FinaInvoiceB2BPortType)(this)).getReceiverListOIB(inValue);
            return retVal.GetReceiverListOIBAckMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getReceiverListOIBResponse> FinaInvoiceB2BPortType.getReceiverListOIBAsync(getReceiverListOIBRequest request)
        {
            return base.Channel.getReceiverListOIBAsync(request);
        }
        
        public System.Threading.Tasks.Task<getReceiverListOIBResponse> getReceiverListOIBAsync(GetReceiverListOIBMsg GetReceiverListOIBMsg)
        {
            getReceiverListOIBRequest inValue = new getReceiverListOIBRequest();
            inValue.GetReceiverListOIBMsg = GetReceiverListOIBMsg;
            return ((FinaInvoiceB2BPortType)(this)).getReceiverListOIBAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getB2BOutgoingInvoiceFiskStatusResponse FinaInvoiceB2BPortType.getB2BOutgoingInvoiceFiskStatus(getB2BOutgoingInvoiceFiskStatusRequest request)
        {
            return base.Channel.getB2BOutgoingInvoiceFiskStatus(request);
        }
        
        public GetB2BOutgoingInvoiceFiskStatusAckMsg getB2BOutgoingInvoiceFiskStatus(GetB2BOutgoingInvoiceFiskStatusMsg GetB2BOutgoingInvoiceFiskStatusMsg)
        {
            getB2BOutgoingInvoiceFiskStatusRequest inValue = new getB2BOutgoingInvoiceFiskStatusRequest();
            inValue.GetB2BOutgoingInvoiceFiskStatusMsg = GetB2BOutgoingInvoiceFiskStatusMsg;
            getB2BOutgoingInvoiceFiskStatusResponse retVal = ((FinaInvoiceB2BPortType)(this)).getB2BOutgoingInvoiceFiskStatus(inValue);
            return retVal.GetB2BOutgoingInvoiceFiskStatusAckMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getB2BOutgoingInvoiceFiskStatusResponse> FinaInvoiceB2BPortType.getB2BOutgoingInvoiceFiskStatusAsync(getB2BOutgoingInvoiceFiskStatusRequest request)
        {
            return base.Channel.getB2BOutgoingInvoiceFiskStatusAsync(request);
        }
        
        public System.Threading.Tasks.Task<getB2BOutgoingInvoiceFiskStatusResponse> getB2BOutgoingInvoiceFiskStatusAsync(GetB2BOutgoingInvoiceFiskStatusMsg GetB2BOutgoingInvoiceFiskStatusMsg)
        {
            getB2BOutgoingInvoiceFiskStatusRequest inValue = new getB2BOutgoingInvoiceFiskStatusRequest();
            inValue.GetB2BOutgoingInvoiceFiskStatusMsg = GetB2BOutgoingInvoiceFiskStatusMsg;
            return ((FinaInvoiceB2BPortType)(this)).getB2BOutgoingInvoiceFiskStatusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getB2BIncomingInvoiceFiskStatusResponse FinaInvoiceB2BPortType.getB2BIncomingInvoiceFiskStatus(getB2BIncomingInvoiceFiskStatusRequest request)
        {
            return base.Channel.getB2BIncomingInvoiceFiskStatus(request);
        }
        
        public GetB2BIncomingInvoiceFiskStatusAckMsg getB2BIncomingInvoiceFiskStatus(GetB2BIncomingInvoiceFiskStatusMsg GetB2BIncomingInvoiceFiskStatusMsg)
        {
            getB2BIncomingInvoiceFiskStatusRequest inValue = new getB2BIncomingInvoiceFiskStatusRequest();
            inValue.GetB2BIncomingInvoiceFiskStatusMsg = GetB2BIncomingInvoiceFiskStatusMsg;
            getB2BIncomingInvoiceFiskStatusResponse retVal = ((FinaInvoiceB2BPortType)(this)).getB2BIncomingInvoiceFiskStatus(inValue);
            return retVal.GetB2BIncomingInvoiceFiskStatusAckMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getB2BIncomingInvoiceFiskStatusResponse> FinaInvoiceB2BPortType.getB2BIncomingInvoiceFiskStatusAsync(getB2BIncomingInvoiceFiskStatusRequest request)
        {
            return base.Channel.getB2BIncomingInvoiceFiskStatusAsync(request);
        }
        
        public System.Threading.Tasks.Task<getB2BIncomingInvoiceFiskStatusResponse> getB2BIncomingInvoiceFiskStatusAsync(GetB2BIncomingInvoiceFiskStatusMsg GetB2BIncomingInvoiceFiskStatusMsg)
        {
            getB2BIncomingInvoiceFiskStatusRequest inValue = new getB2BIncomingInvoiceFiskStatusRequest();
            inValue.GetB2BIncomingInvoiceFiskStatusMsg = GetB2BIncomingInvoiceFiskStatusMsg;
            return ((FinaInvoiceB2BPortType)(this)).getB2BIncomingInvoiceFiskStatusAsync(inValue);
        }
    }
}
