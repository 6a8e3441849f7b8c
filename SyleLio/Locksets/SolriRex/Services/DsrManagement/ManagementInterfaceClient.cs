namespace ProtectorNet.Locksets.SolriRex.Services.DsrManagement {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ManagementInterfaceClient : System.ServiceModel.ClientBase<ManagementInterface>, ManagementInterface {
        
        public ManagementInterfaceClient() {
        }
        
        public ManagementInterfaceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSupportedCredentialFormatsResponse ManagementInterface.getSupportedCredentialFormats(getSupportedCredentialFormats request) {
            return base.Channel.getSupportedCredentialFormats(request);
        }
        
        public CredentialFormat[] getSupportedCredentialFormats(string accessPointTypeId) {
            getSupportedCredentialFormats inValue = new getSupportedCredentialFormats();
            inValue.accessPointTypeId = accessPointTypeId;
            getSupportedCredentialFormatsResponse retVal = ((ManagementInterface)(this)).getSupportedCredentialFormats(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getSupportedCredentialFormatsResponse> ManagementInterface.getSupportedCredentialFormatsAsync(getSupportedCredentialFormats request) {
            return base.Channel.getSupportedCredentialFormatsAsync(request);
        }
        
        public System.Threading.Tasks.Task<getSupportedCredentialFormatsResponse> getSupportedCredentialFormatsAsync(string accessPointTypeId) {
            getSupportedCredentialFormats inValue = new getSupportedCredentialFormats();
            inValue.accessPointTypeId = accessPointTypeId;
            return ((ManagementInterface)(this)).getSupportedCredentialFormatsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        listAccessPointsOnlineResponse ManagementInterface.listAccessPointsOnline(listAccessPointsOnline request) {
            return base.Channel.listAccessPointsOnline(request);
        }
        
        public AccessPoint[] listAccessPointsOnline(string accessPointType) {
            listAccessPointsOnline inValue = new listAccessPointsOnline();
            inValue.accessPointType = accessPointType;
            listAccessPointsOnlineResponse retVal = ((ManagementInterface)(this)).listAccessPointsOnline(inValue);
            return retVal.accessPoints;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<listAccessPointsOnlineResponse> ManagementInterface.listAccessPointsOnlineAsync(listAccessPointsOnline request) {
            return base.Channel.listAccessPointsOnlineAsync(request);
        }
        
        public System.Threading.Tasks.Task<listAccessPointsOnlineResponse> listAccessPointsOnlineAsync(string accessPointType) {
            listAccessPointsOnline inValue = new listAccessPointsOnline();
            inValue.accessPointType = accessPointType;
            return ((ManagementInterface)(this)).listAccessPointsOnlineAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        removeAccessPointResponse ManagementInterface.removeAccessPoint(removeAccessPoint request) {
            return base.Channel.removeAccessPoint(request);
        }
        
        public void removeAccessPoint(string accessPointId) {
            removeAccessPoint inValue = new removeAccessPoint();
            inValue.accessPointId = accessPointId;
            removeAccessPointResponse retVal = ((ManagementInterface)(this)).removeAccessPoint(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<removeAccessPointResponse> ManagementInterface.removeAccessPointAsync(removeAccessPoint request) {
            return base.Channel.removeAccessPointAsync(request);
        }
        
        public System.Threading.Tasks.Task<removeAccessPointResponse> removeAccessPointAsync(string accessPointId) {
            removeAccessPoint inValue = new removeAccessPoint();
            inValue.accessPointId = accessPointId;
            return ((ManagementInterface)(this)).removeAccessPointAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        disableAccessPointResponse ManagementInterface.disableAccessPoint(disableAccessPoint request) {
            return base.Channel.disableAccessPoint(request);
        }
        
        public void disableAccessPoint(string accessPointId) {
            disableAccessPoint inValue = new disableAccessPoint();
            inValue.accessPointId = accessPointId;
            disableAccessPointResponse retVal = ((ManagementInterface)(this)).disableAccessPoint(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<disableAccessPointResponse> ManagementInterface.disableAccessPointAsync(disableAccessPoint request) {
            return base.Channel.disableAccessPointAsync(request);
        }
        
        public System.Threading.Tasks.Task<disableAccessPointResponse> disableAccessPointAsync(string accessPointId) {
            disableAccessPoint inValue = new disableAccessPoint();
            inValue.accessPointId = accessPointId;
            return ((ManagementInterface)(this)).disableAccessPointAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        unRegisterCallbackResponse ManagementInterface.unRegisterCallback(unRegisterCallback request) {
            return base.Channel.unRegisterCallback(request);
        }
        
        public void unRegisterCallback(string callbackURL) {
            unRegisterCallback inValue = new unRegisterCallback();
            inValue.callbackURL = callbackURL;
            unRegisterCallbackResponse retVal = ((ManagementInterface)(this)).unRegisterCallback(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<unRegisterCallbackResponse> ManagementInterface.unRegisterCallbackAsync(unRegisterCallback request) {
            return base.Channel.unRegisterCallbackAsync(request);
        }
        
        public System.Threading.Tasks.Task<unRegisterCallbackResponse> unRegisterCallbackAsync(string callbackURL) {
            unRegisterCallback inValue = new unRegisterCallback();
            inValue.callbackURL = callbackURL;
            return ((ManagementInterface)(this)).unRegisterCallbackAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        findAccessPointBySerialNumberResponse ManagementInterface.findAccessPointBySerialNumber(findAccessPointBySerialNumber request) {
            return base.Channel.findAccessPointBySerialNumber(request);
        }
        
        public accessPointBySerialNumber findAccessPointBySerialNumber(string serialNumber) {
            findAccessPointBySerialNumber inValue = new findAccessPointBySerialNumber();
            inValue.serialNumber = serialNumber;
            findAccessPointBySerialNumberResponse retVal = ((ManagementInterface)(this)).findAccessPointBySerialNumber(inValue);
            return retVal.accessPointBySerialNumber;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<findAccessPointBySerialNumberResponse> ManagementInterface.findAccessPointBySerialNumberAsync(findAccessPointBySerialNumber request) {
            return base.Channel.findAccessPointBySerialNumberAsync(request);
        }
        
        public System.Threading.Tasks.Task<findAccessPointBySerialNumberResponse> findAccessPointBySerialNumberAsync(string serialNumber) {
            findAccessPointBySerialNumber inValue = new findAccessPointBySerialNumber();
            inValue.serialNumber = serialNumber;
            return ((ManagementInterface)(this)).findAccessPointBySerialNumberAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getAccessPointTypesResponse ManagementInterface.getAccessPointTypes(getAccessPointTypes request) {
            return base.Channel.getAccessPointTypes(request);
        }
        
        public AccessPointType[] getAccessPointTypes() {
            getAccessPointTypes inValue = new getAccessPointTypes();
            getAccessPointTypesResponse retVal = ((ManagementInterface)(this)).getAccessPointTypes(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getAccessPointTypesResponse> ManagementInterface.getAccessPointTypesAsync(getAccessPointTypes request) {
            return base.Channel.getAccessPointTypesAsync(request);
        }
        
        public System.Threading.Tasks.Task<getAccessPointTypesResponse> getAccessPointTypesAsync() {
            getAccessPointTypes inValue = new getAccessPointTypes();
            return ((ManagementInterface)(this)).getAccessPointTypesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        listAllAccessPointsResponse ManagementInterface.listAllAccessPoints(listAllAccessPoints request) {
            return base.Channel.listAllAccessPoints(request);
        }
        
        public AccessPoint[] listAllAccessPoints() {
            listAllAccessPoints inValue = new listAllAccessPoints();
            listAllAccessPointsResponse retVal = ((ManagementInterface)(this)).listAllAccessPoints(inValue);
            return retVal.accessPoints;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<listAllAccessPointsResponse> ManagementInterface.listAllAccessPointsAsync(listAllAccessPoints request) {
            return base.Channel.listAllAccessPointsAsync(request);
        }
        
        public System.Threading.Tasks.Task<listAllAccessPointsResponse> listAllAccessPointsAsync() {
            listAllAccessPoints inValue = new listAllAccessPoints();
            return ((ManagementInterface)(this)).listAllAccessPointsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        listCallbackEndpointsResponse ManagementInterface.listCallbackEndpoints(listCallbackEndpoints request) {
            return base.Channel.listCallbackEndpoints(request);
        }
        
        public CallbackEndpoint[] listCallbackEndpoints() {
            listCallbackEndpoints inValue = new listCallbackEndpoints();
            listCallbackEndpointsResponse retVal = ((ManagementInterface)(this)).listCallbackEndpoints(inValue);
            return retVal.accessPoints;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<listCallbackEndpointsResponse> ManagementInterface.listCallbackEndpointsAsync(listCallbackEndpoints request) {
            return base.Channel.listCallbackEndpointsAsync(request);
        }
        
        public System.Threading.Tasks.Task<listCallbackEndpointsResponse> listCallbackEndpointsAsync() {
            listCallbackEndpoints inValue = new listCallbackEndpoints();
            return ((ManagementInterface)(this)).listCallbackEndpointsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        disableEnhancedModeResponse ManagementInterface.disableEnhancedMode(disableEnhancedMode request) {
            return base.Channel.disableEnhancedMode(request);
        }
        
        public void disableEnhancedMode(bool applyToAll, string[] accessPointIds) {
            disableEnhancedMode inValue = new disableEnhancedMode();
            inValue.applyToAll = applyToAll;
            inValue.accessPointIds = accessPointIds;
            disableEnhancedModeResponse retVal = ((ManagementInterface)(this)).disableEnhancedMode(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<disableEnhancedModeResponse> ManagementInterface.disableEnhancedModeAsync(disableEnhancedMode request) {
            return base.Channel.disableEnhancedModeAsync(request);
        }
        
        public System.Threading.Tasks.Task<disableEnhancedModeResponse> disableEnhancedModeAsync(bool applyToAll, string[] accessPointIds) {
            disableEnhancedMode inValue = new disableEnhancedMode();
            inValue.applyToAll = applyToAll;
            inValue.accessPointIds = accessPointIds;
            return ((ManagementInterface)(this)).disableEnhancedModeAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        enableAccessPointResponse ManagementInterface.enableAccessPoint(enableAccessPoint request) {
            return base.Channel.enableAccessPoint(request);
        }
        
        public void enableAccessPoint(string accessPointId) {
            enableAccessPoint inValue = new enableAccessPoint();
            inValue.accessPointId = accessPointId;
            enableAccessPointResponse retVal = ((ManagementInterface)(this)).enableAccessPoint(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<enableAccessPointResponse> ManagementInterface.enableAccessPointAsync(enableAccessPoint request) {
            return base.Channel.enableAccessPointAsync(request);
        }
        
        public System.Threading.Tasks.Task<enableAccessPointResponse> enableAccessPointAsync(string accessPointId) {
            enableAccessPoint inValue = new enableAccessPoint();
            inValue.accessPointId = accessPointId;
            return ((ManagementInterface)(this)).enableAccessPointAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        clearAccessPointResponse ManagementInterface.clearAccessPoint(clearAccessPoint request) {
            return base.Channel.clearAccessPoint(request);
        }
        
        public void clearAccessPoint(string accessPointId) {
            clearAccessPoint inValue = new clearAccessPoint();
            inValue.accessPointId = accessPointId;
            clearAccessPointResponse retVal = ((ManagementInterface)(this)).clearAccessPoint(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<clearAccessPointResponse> ManagementInterface.clearAccessPointAsync(clearAccessPoint request) {
            return base.Channel.clearAccessPointAsync(request);
        }
        
        public System.Threading.Tasks.Task<clearAccessPointResponse> clearAccessPointAsync(string accessPointId) {
            clearAccessPoint inValue = new clearAccessPoint();
            inValue.accessPointId = accessPointId;
            return ((ManagementInterface)(this)).clearAccessPointAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        registerCallbackResponse ManagementInterface.registerCallback(registerCallback request) {
            return base.Channel.registerCallback(request);
        }
        
        public void registerCallback(string callbackURL) {
            registerCallback inValue = new registerCallback();
            inValue.callbackURL = callbackURL;
            registerCallbackResponse retVal = ((ManagementInterface)(this)).registerCallback(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<registerCallbackResponse> ManagementInterface.registerCallbackAsync(registerCallback request) {
            return base.Channel.registerCallbackAsync(request);
        }
        
        public System.Threading.Tasks.Task<registerCallbackResponse> registerCallbackAsync(string callbackURL) {
            registerCallback inValue = new registerCallback();
            inValue.callbackURL = callbackURL;
            return ((ManagementInterface)(this)).registerCallbackAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        verifyAccessPointOnlineResponse ManagementInterface.verifyAccessPointOnline(verifyAccessPointOnline request) {
            return base.Channel.verifyAccessPointOnline(request);
        }
        
        public bool verifyAccessPointOnline(string accessPointId) {
            verifyAccessPointOnline inValue = new verifyAccessPointOnline();
            inValue.accessPointId = accessPointId;
            verifyAccessPointOnlineResponse retVal = ((ManagementInterface)(this)).verifyAccessPointOnline(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<verifyAccessPointOnlineResponse> ManagementInterface.verifyAccessPointOnlineAsync(verifyAccessPointOnline request) {
            return base.Channel.verifyAccessPointOnlineAsync(request);
        }
        
        public System.Threading.Tasks.Task<verifyAccessPointOnlineResponse> verifyAccessPointOnlineAsync(string accessPointId) {
            verifyAccessPointOnline inValue = new verifyAccessPointOnline();
            inValue.accessPointId = accessPointId;
            return ((ManagementInterface)(this)).verifyAccessPointOnlineAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        confirmAccessPointResponse ManagementInterface.confirmAccessPoint(confirmAccessPoint request) {
            return base.Channel.confirmAccessPoint(request);
        }
        
        public void confirmAccessPoint(string accessPointId, bool confirmed) {
            confirmAccessPoint inValue = new confirmAccessPoint();
            inValue.accessPointId = accessPointId;
            inValue.confirmed = confirmed;
            confirmAccessPointResponse retVal = ((ManagementInterface)(this)).confirmAccessPoint(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<confirmAccessPointResponse> ManagementInterface.confirmAccessPointAsync(confirmAccessPoint request) {
            return base.Channel.confirmAccessPointAsync(request);
        }
        
        public System.Threading.Tasks.Task<confirmAccessPointResponse> confirmAccessPointAsync(string accessPointId, bool confirmed) {
            confirmAccessPoint inValue = new confirmAccessPoint();
            inValue.accessPointId = accessPointId;
            inValue.confirmed = confirmed;
            return ((ManagementInterface)(this)).confirmAccessPointAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        listAccessPointsResponse ManagementInterface.listAccessPoints(listAccessPoints request) {
            return base.Channel.listAccessPoints(request);
        }
        
        public AccessPoint[] listAccessPoints(string accessPointType) {
            listAccessPoints inValue = new listAccessPoints();
            inValue.accessPointType = accessPointType;
            listAccessPointsResponse retVal = ((ManagementInterface)(this)).listAccessPoints(inValue);
            return retVal.accessPoints;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<listAccessPointsResponse> ManagementInterface.listAccessPointsAsync(listAccessPoints request) {
            return base.Channel.listAccessPointsAsync(request);
        }
        
        public System.Threading.Tasks.Task<listAccessPointsResponse> listAccessPointsAsync(string accessPointType) {
            listAccessPoints inValue = new listAccessPoints();
            inValue.accessPointType = accessPointType;
            return ((ManagementInterface)(this)).listAccessPointsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        replaceAccessPointResponse ManagementInterface.replaceAccessPoint(replaceAccessPoint request) {
            return base.Channel.replaceAccessPoint(request);
        }
        
        public void replaceAccessPoint(string accessPointId, string newSerialNumber) {
            replaceAccessPoint inValue = new replaceAccessPoint();
            inValue.accessPointId = accessPointId;
            inValue.newSerialNumber = newSerialNumber;
            replaceAccessPointResponse retVal = ((ManagementInterface)(this)).replaceAccessPoint(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<replaceAccessPointResponse> ManagementInterface.replaceAccessPointAsync(replaceAccessPoint request) {
            return base.Channel.replaceAccessPointAsync(request);
        }
        
        public System.Threading.Tasks.Task<replaceAccessPointResponse> replaceAccessPointAsync(string accessPointId, string newSerialNumber) {
            replaceAccessPoint inValue = new replaceAccessPoint();
            inValue.accessPointId = accessPointId;
            inValue.newSerialNumber = newSerialNumber;
            return ((ManagementInterface)(this)).replaceAccessPointAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        setAccessPointEndpointParamsResponse ManagementInterface.setAccessPointEndpointParams(setAccessPointEndpointParams request) {
            return base.Channel.setAccessPointEndpointParams(request);
        }
        
        public void setAccessPointEndpointParams(string accessPointId, EndpointParam endpointParam) {
            setAccessPointEndpointParams inValue = new setAccessPointEndpointParams();
            inValue.accessPointId = accessPointId;
            inValue.endpointParam = endpointParam;
            setAccessPointEndpointParamsResponse retVal = ((ManagementInterface)(this)).setAccessPointEndpointParams(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<setAccessPointEndpointParamsResponse> ManagementInterface.setAccessPointEndpointParamsAsync(setAccessPointEndpointParams request) {
            return base.Channel.setAccessPointEndpointParamsAsync(request);
        }
        
        public System.Threading.Tasks.Task<setAccessPointEndpointParamsResponse> setAccessPointEndpointParamsAsync(string accessPointId, EndpointParam endpointParam) {
            setAccessPointEndpointParams inValue = new setAccessPointEndpointParams();
            inValue.accessPointId = accessPointId;
            inValue.endpointParam = endpointParam;
            return ((ManagementInterface)(this)).setAccessPointEndpointParamsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getAccessPointStatusResponse ManagementInterface.getAccessPointStatus(getAccessPointStatus request) {
            return base.Channel.getAccessPointStatus(request);
        }
        
        public accessPointStatus getAccessPointStatus(string accessPointId) {
            getAccessPointStatus inValue = new getAccessPointStatus();
            inValue.accessPointId = accessPointId;
            getAccessPointStatusResponse retVal = ((ManagementInterface)(this)).getAccessPointStatus(inValue);
            return retVal.accessPointStatus;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getAccessPointStatusResponse> ManagementInterface.getAccessPointStatusAsync(getAccessPointStatus request) {
            return base.Channel.getAccessPointStatusAsync(request);
        }
        
        public System.Threading.Tasks.Task<getAccessPointStatusResponse> getAccessPointStatusAsync(string accessPointId) {
            getAccessPointStatus inValue = new getAccessPointStatus();
            inValue.accessPointId = accessPointId;
            return ((ManagementInterface)(this)).getAccessPointStatusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getStatusResponse ManagementInterface.getStatus(getStatus request) {
            return base.Channel.getStatus(request);
        }
        
        public OnlineSince getStatus() {
            getStatus inValue = new getStatus();
            getStatusResponse retVal = ((ManagementInterface)(this)).getStatus(inValue);
            return retVal.onlineSince;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getStatusResponse> ManagementInterface.getStatusAsync(getStatus request) {
            return base.Channel.getStatusAsync(request);
        }
        
        public System.Threading.Tasks.Task<getStatusResponse> getStatusAsync() {
            getStatus inValue = new getStatus();
            return ((ManagementInterface)(this)).getStatusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        addAndConfirmAccessPointResponse ManagementInterface.addAndConfirmAccessPoint(addAndConfirmAccessPoint request) {
            return base.Channel.addAndConfirmAccessPoint(request);
        }
        
        public string addAndConfirmAccessPoint(string doorTypeId, string serialNumber) {
            addAndConfirmAccessPoint inValue = new addAndConfirmAccessPoint();
            inValue.doorTypeId = doorTypeId;
            inValue.serialNumber = serialNumber;
            addAndConfirmAccessPointResponse retVal = ((ManagementInterface)(this)).addAndConfirmAccessPoint(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<addAndConfirmAccessPointResponse> ManagementInterface.addAndConfirmAccessPointAsync(addAndConfirmAccessPoint request) {
            return base.Channel.addAndConfirmAccessPointAsync(request);
        }
        
        public System.Threading.Tasks.Task<addAndConfirmAccessPointResponse> addAndConfirmAccessPointAsync(string doorTypeId, string serialNumber) {
            addAndConfirmAccessPoint inValue = new addAndConfirmAccessPoint();
            inValue.doorTypeId = doorTypeId;
            inValue.serialNumber = serialNumber;
            return ((ManagementInterface)(this)).addAndConfirmAccessPointAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getVersionInfoResponse ManagementInterface.getVersionInfo(getVersionInfo request) {
            return base.Channel.getVersionInfo(request);
        }
        
        public versionInfo getVersionInfo() {
            getVersionInfo inValue = new getVersionInfo();
            getVersionInfoResponse retVal = ((ManagementInterface)(this)).getVersionInfo(inValue);
            return retVal.versionInfo;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getVersionInfoResponse> ManagementInterface.getVersionInfoAsync(getVersionInfo request) {
            return base.Channel.getVersionInfoAsync(request);
        }
        
        public System.Threading.Tasks.Task<getVersionInfoResponse> getVersionInfoAsync() {
            getVersionInfo inValue = new getVersionInfo();
            return ((ManagementInterface)(this)).getVersionInfoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        enableEnhancedModeResponse ManagementInterface.enableEnhancedMode(enableEnhancedMode request) {
            return base.Channel.enableEnhancedMode(request);
        }
        
        public void enableEnhancedMode(bool applyToAll, string[] accessPointIds) {
            enableEnhancedMode inValue = new enableEnhancedMode();
            inValue.applyToAll = applyToAll;
            inValue.accessPointIds = accessPointIds;
            enableEnhancedModeResponse retVal = ((ManagementInterface)(this)).enableEnhancedMode(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<enableEnhancedModeResponse> ManagementInterface.enableEnhancedModeAsync(enableEnhancedMode request) {
            return base.Channel.enableEnhancedModeAsync(request);
        }
        
        public System.Threading.Tasks.Task<enableEnhancedModeResponse> enableEnhancedModeAsync(bool applyToAll, string[] accessPointIds) {
            enableEnhancedMode inValue = new enableEnhancedMode();
            inValue.applyToAll = applyToAll;
            inValue.accessPointIds = accessPointIds;
            return ((ManagementInterface)(this)).enableEnhancedModeAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        addReaderDescriptionResponse ManagementInterface.addReaderDescription(addReaderDescription request) {
            return base.Channel.addReaderDescription(request);
        }
        
        public void addReaderDescription(string accessPointId, string readerName) {
            addReaderDescription inValue = new addReaderDescription();
            inValue.accessPointId = accessPointId;
            inValue.readerName = readerName;
            addReaderDescriptionResponse retVal = ((ManagementInterface)(this)).addReaderDescription(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<addReaderDescriptionResponse> ManagementInterface.addReaderDescriptionAsync(addReaderDescription request) {
            return base.Channel.addReaderDescriptionAsync(request);
        }
        
        public System.Threading.Tasks.Task<addReaderDescriptionResponse> addReaderDescriptionAsync(string accessPointId, string readerName) {
            addReaderDescription inValue = new addReaderDescription();
            inValue.accessPointId = accessPointId;
            inValue.readerName = readerName;
            return ((ManagementInterface)(this)).addReaderDescriptionAsync(inValue);
        }
    }
}
