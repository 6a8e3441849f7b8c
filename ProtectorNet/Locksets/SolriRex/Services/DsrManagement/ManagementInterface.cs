namespace ProtectorNet.Locksets.SolriRex.Services.DsrManagement
{
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://xml.assaabloy.com/dsr/2.0", ConfigurationName="ManagementInterface")]
    public interface ManagementInterface
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getSupportedCredentialFo" +
            "rmatsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getSupportedCredentialFormatsRes" +
            "ponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrManagement.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getSupportedCredentialFormat" +
            "s/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getSupportedCredentialFormatsResponse getSupportedCredentialFormats(getSupportedCredentialFormats request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getSupportedCredentialFo" +
            "rmatsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getSupportedCredentialFormatsRes" +
            "ponse")]
        System.Threading.Tasks.Task<getSupportedCredentialFormatsResponse> getSupportedCredentialFormatsAsync(getSupportedCredentialFormats request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/listAccessPointsOnlineR" +
            "equest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/listAccessPointsOnlineResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrManagement.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/listAccessPointsOnline/Faul" +
            "t/DoorServiceRouterException", Name="DoorServiceRouterException")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="accessPoints")]
        listAccessPointsOnlineResponse listAccessPointsOnline(listAccessPointsOnline request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/listAccessPointsOnlineR" +
            "equest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/listAccessPointsOnlineResponse")]
        System.Threading.Tasks.Task<listAccessPointsOnlineResponse> listAccessPointsOnlineAsync(listAccessPointsOnline request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/removeAccessPointReques" +
            "t", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/removeAccessPointResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrManagement.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/removeAccessPoint/Fault/Doo" +
            "rServiceRouterException", Name="DoorServiceRouterException")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        removeAccessPointResponse removeAccessPoint(removeAccessPoint request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/removeAccessPointReques" +
            "t", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/removeAccessPointResponse")]
        System.Threading.Tasks.Task<removeAccessPointResponse> removeAccessPointAsync(removeAccessPoint request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/disableAccessPointReque" +
            "st", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/disableAccessPointResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        disableAccessPointResponse disableAccessPoint(disableAccessPoint request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/disableAccessPointReque" +
            "st", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/disableAccessPointResponse")]
        System.Threading.Tasks.Task<disableAccessPointResponse> disableAccessPointAsync(disableAccessPoint request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/unRegisterCallbackReque" +
            "st", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/unRegisterCallbackResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrManagement.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/unRegisterCallback/Fault/D" +
            "oorServiceRouterException", Name="DoorServiceRouterException")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        unRegisterCallbackResponse unRegisterCallback(unRegisterCallback request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/unRegisterCallbackReque" +
            "st", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/unRegisterCallbackResponse")]
        System.Threading.Tasks.Task<unRegisterCallbackResponse> unRegisterCallbackAsync(unRegisterCallback request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/findAccessPointBySeria" +
            "lNumberRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/findAccessPointBySerialNumberR" +
            "esponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrManagement.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/findAccessPointBySer" +
            "ialNumber/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="accessPointBySerialNumber")]
        findAccessPointBySerialNumberResponse findAccessPointBySerialNumber(findAccessPointBySerialNumber request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/findAccessPointBySeria" +
            "lNumberRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/findAccessPointBySerialNumberR" +
            "esponse")]
        System.Threading.Tasks.Task<findAccessPointBySerialNumberResponse> findAccessPointBySerialNumberAsync(findAccessPointBySerialNumber request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getAccessPointTypesReq" +
            "uest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getAccessPointTypesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getAccessPointTypesResponse getAccessPointTypes(getAccessPointTypes request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getAccessPointTypesReq" +
            "uest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getAccessPointTypesResponse")]
        System.Threading.Tasks.Task<getAccessPointTypesResponse> getAccessPointTypesAsync(getAccessPointTypes request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/listAllAccessPointsReque" +
            "st", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/listAllAccessPointsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="accessPoints")]
        listAllAccessPointsResponse listAllAccessPoints(listAllAccessPoints request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/listAllAccessPointsReque" +
            "st", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/listAllAccessPointsResponse")]
        System.Threading.Tasks.Task<listAllAccessPointsResponse> listAllAccessPointsAsync(listAllAccessPoints request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/listCallbackEndpointsRe" +
            "quest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/listCallbackEndpointsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrManagement.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/listCallbackEndpoints/Fau" +
            "lt/DoorServiceRouterException", Name="DoorServiceRouterException")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="accessPoints")]
        listCallbackEndpointsResponse listCallbackEndpoints(listCallbackEndpoints request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/listCallbackEndpointsRe" +
            "quest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/listCallbackEndpointsResponse")]
        System.Threading.Tasks.Task<listCallbackEndpointsResponse> listCallbackEndpointsAsync(listCallbackEndpoints request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/disableEnhancedModeReq" +
            "uest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/disableEnhancedModeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        disableEnhancedModeResponse disableEnhancedMode(disableEnhancedMode request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/disableEnhancedModeReq" +
            "uest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/disableEnhancedModeResponse")]
        System.Threading.Tasks.Task<disableEnhancedModeResponse> disableEnhancedModeAsync(disableEnhancedMode request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/enableAccessPointReque" +
            "st", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/enableAccessPointResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        enableAccessPointResponse enableAccessPoint(enableAccessPoint request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/enableAccessPointReque" +
            "st", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/enableAccessPointResponse")]
        System.Threading.Tasks.Task<enableAccessPointResponse> enableAccessPointAsync(enableAccessPoint request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/clearAccessPointReques" +
            "t", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/clearAccessPointResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrManagement.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/clearAccessPoint/Fault/Doo" +
            "rServiceRouterException", Name="DoorServiceRouterException")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        clearAccessPointResponse clearAccessPoint(clearAccessPoint request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/clearAccessPointReques" +
            "t", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/clearAccessPointResponse")]
        System.Threading.Tasks.Task<clearAccessPointResponse> clearAccessPointAsync(clearAccessPoint request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/registerCallbackReques" +
            "t", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/registerCallbackResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        registerCallbackResponse registerCallback(registerCallback request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/registerCallbackReques" +
            "t", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/registerCallbackResponse")]
        System.Threading.Tasks.Task<registerCallbackResponse> registerCallbackAsync(registerCallback request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/verifyAccessPointOnlin" +
            "eRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/verifyAccessPointOnlineResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrManagement.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/verifyAccessPointOnline" +
            "/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        verifyAccessPointOnlineResponse verifyAccessPointOnline(verifyAccessPointOnline request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/verifyAccessPointOnlin" +
            "eRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/verifyAccessPointOnlineResponse")]
        System.Threading.Tasks.Task<verifyAccessPointOnlineResponse> verifyAccessPointOnlineAsync(verifyAccessPointOnline request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/confirmAccessPointRequ" +
            "est", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/confirmAccessPointResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrManagement.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/confirmAccessPoint/Fault/" +
            "DoorServiceRouterException", Name="DoorServiceRouterException")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        confirmAccessPointResponse confirmAccessPoint(confirmAccessPoint request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/confirmAccessPointRequ" +
            "est", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/confirmAccessPointResponse")]
        System.Threading.Tasks.Task<confirmAccessPointResponse> confirmAccessPointAsync(confirmAccessPoint request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/listAccessPointsReques" +
            "t", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/listAccessPointsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrManagement.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/listAccessPoints/Fault/D" +
            "oorServiceRouterException", Name="DoorServiceRouterException")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="accessPoints")]
        listAccessPointsResponse listAccessPoints(listAccessPoints request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/listAccessPointsReques" +
            "t", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/listAccessPointsResponse")]
        System.Threading.Tasks.Task<listAccessPointsResponse> listAccessPointsAsync(listAccessPoints request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/replaceAccessPointRequ" +
            "est", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/replaceAccessPointResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        replaceAccessPointResponse replaceAccessPoint(replaceAccessPoint request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/replaceAccessPointRequ" +
            "est", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/replaceAccessPointResponse")]
        System.Threading.Tasks.Task<replaceAccessPointResponse> replaceAccessPointAsync(replaceAccessPoint request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/setAccessPointEndpoint" +
            "ParamsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/setAccessPointEndpointParamsRes" +
            "ponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrManagement.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/setAccessPointEndpointPar" +
            "ams/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        setAccessPointEndpointParamsResponse setAccessPointEndpointParams(setAccessPointEndpointParams request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/setAccessPointEndpoint" +
            "ParamsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/setAccessPointEndpointParamsRes" +
            "ponse")]
        System.Threading.Tasks.Task<setAccessPointEndpointParamsResponse> setAccessPointEndpointParamsAsync(setAccessPointEndpointParams request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getAccessPointStatusRe" +
            "quest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getAccessPointStatusResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrManagement.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getAccessPointStatus/Fau" +
            "lt/DoorServiceRouterException", Name="DoorServiceRouterException")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="accessPointStatus")]
        getAccessPointStatusResponse getAccessPointStatus(getAccessPointStatus request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getAccessPointStatusRe" +
            "quest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getAccessPointStatusResponse")]
        System.Threading.Tasks.Task<getAccessPointStatusResponse> getAccessPointStatusAsync(getAccessPointStatus request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getStatusRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getStatusResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="onlineSince")]
        getStatusResponse getStatus(getStatus request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getStatusRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getStatusResponse")]
        System.Threading.Tasks.Task<getStatusResponse> getStatusAsync(getStatus request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/addAndConfirmAccessPoi" +
            "ntRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/addAndConfirmAccessPointResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrManagement.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/addAndConfirmAccessPoint/" +
            "Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        addAndConfirmAccessPointResponse addAndConfirmAccessPoint(addAndConfirmAccessPoint request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/addAndConfirmAccessPoi" +
            "ntRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/addAndConfirmAccessPointResponse")]
        System.Threading.Tasks.Task<addAndConfirmAccessPointResponse> addAndConfirmAccessPointAsync(addAndConfirmAccessPoint request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getVersionInfoRequest" +
            "", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getVersionInfoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="versionInfo")]
        getVersionInfoResponse getVersionInfo(getVersionInfo request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getVersionInfoRequest" +
            "", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/getVersionInfoResponse")]
        System.Threading.Tasks.Task<getVersionInfoResponse> getVersionInfoAsync(getVersionInfo request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/enableEnhancedModeRequ" +
            "est", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/enableEnhancedModeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        enableEnhancedModeResponse enableEnhancedMode(enableEnhancedMode request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/enableEnhancedModeRequ" +
            "est", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/enableEnhancedModeResponse")]
        System.Threading.Tasks.Task<enableEnhancedModeResponse> enableEnhancedModeAsync(enableEnhancedMode request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/addReaderDescriptionRe" +
            "quest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/addReaderDescriptionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrManagement.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/addReaderDescription/Fault/" +
            "DoorServiceRouterException", Name="DoorServiceRouterException")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
        addReaderDescriptionResponse addReaderDescription(addReaderDescription request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/addReaderDescriptionRe" +
            "quest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/ManagementInterface/addReaderDescriptionResponse")]
        System.Threading.Tasks.Task<addReaderDescriptionResponse> addReaderDescriptionAsync(addReaderDescription request);
    }
}
