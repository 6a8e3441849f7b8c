namespace ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class AccessControlInterfaceClient : System.ServiceModel.ClientBase<AccessControlInterface>, AccessControlInterface {
        public AccessControlInterfaceClient() {
        }
        public AccessControlInterfaceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        modifyDayExceptionGroupResponse AccessControlInterface.modifyDayExceptionGroup(modifyDayExceptionGroup request) {
            return base.Channel.modifyDayExceptionGroup(request);
        }
        public void modifyDayExceptionGroup(DayExceptionGroup dayExceptionGroup, DsrUUID requestId) {
            modifyDayExceptionGroup inValue = new modifyDayExceptionGroup();
            inValue.dayExceptionGroup = dayExceptionGroup;
            inValue.requestId = requestId;
            modifyDayExceptionGroupResponse retVal = ((AccessControlInterface)(this)).modifyDayExceptionGroup(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<modifyDayExceptionGroupResponse> AccessControlInterface.modifyDayExceptionGroupAsync(modifyDayExceptionGroup request) {
            return base.Channel.modifyDayExceptionGroupAsync(request);
        }
        public System.Threading.Tasks.Task<modifyDayExceptionGroupResponse> modifyDayExceptionGroupAsync(DayExceptionGroup dayExceptionGroup, DsrUUID requestId) {
            modifyDayExceptionGroup inValue = new modifyDayExceptionGroup();
            inValue.dayExceptionGroup = dayExceptionGroup;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).modifyDayExceptionGroupAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        findSchedulesResponse AccessControlInterface.findSchedules(findSchedules request) {
            return base.Channel.findSchedules(request);
        }
        public Schedule[] findSchedules(string[] scheduleIds) {
            findSchedules inValue = new findSchedules();
            inValue.scheduleIds = scheduleIds;
            findSchedulesResponse retVal = ((AccessControlInterface)(this)).findSchedules(inValue);
            return retVal.schedules;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<findSchedulesResponse> AccessControlInterface.findSchedulesAsync(findSchedules request) {
            return base.Channel.findSchedulesAsync(request);
        }
        public System.Threading.Tasks.Task<findSchedulesResponse> findSchedulesAsync(string[] scheduleIds) {
            findSchedules inValue = new findSchedules();
            inValue.scheduleIds = scheduleIds;
            return ((AccessControlInterface)(this)).findSchedulesAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        removeScheduleResponse AccessControlInterface.removeSchedule(removeSchedule request) {
            return base.Channel.removeSchedule(request);
        }
        public void removeSchedule(string schedule, DsrUUID requestId) {
            removeSchedule inValue = new removeSchedule();
            inValue.schedule = schedule;
            inValue.requestId = requestId;
            removeScheduleResponse retVal = ((AccessControlInterface)(this)).removeSchedule(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<removeScheduleResponse> AccessControlInterface.removeScheduleAsync(removeSchedule request) {
            return base.Channel.removeScheduleAsync(request);
        }
        public System.Threading.Tasks.Task<removeScheduleResponse> removeScheduleAsync(string schedule, DsrUUID requestId) {
            removeSchedule inValue = new removeSchedule();
            inValue.schedule = schedule;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).removeScheduleAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        removeDayPeriodFromScheduleResponse AccessControlInterface.removeDayPeriodFromSchedule(removeDayPeriodFromSchedule request) {
            return base.Channel.removeDayPeriodFromSchedule(request);
        }
        public void removeDayPeriodFromSchedule(string scheduleId, string dayPeriodId, DsrUUID requestId) {
            removeDayPeriodFromSchedule inValue = new removeDayPeriodFromSchedule();
            inValue.scheduleId = scheduleId;
            inValue.dayPeriodId = dayPeriodId;
            inValue.requestId = requestId;
            removeDayPeriodFromScheduleResponse retVal = ((AccessControlInterface)(this)).removeDayPeriodFromSchedule(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<removeDayPeriodFromScheduleResponse> AccessControlInterface.removeDayPeriodFromScheduleAsync(removeDayPeriodFromSchedule request) {
            return base.Channel.removeDayPeriodFromScheduleAsync(request);
        }
        public System.Threading.Tasks.Task<removeDayPeriodFromScheduleResponse> removeDayPeriodFromScheduleAsync(string scheduleId, string dayPeriodId, DsrUUID requestId) {
            removeDayPeriodFromSchedule inValue = new removeDayPeriodFromSchedule();
            inValue.scheduleId = scheduleId;
            inValue.dayPeriodId = dayPeriodId;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).removeDayPeriodFromScheduleAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        removeAccessPointModeResponse AccessControlInterface.removeAccessPointMode(removeAccessPointMode request) {
            return base.Channel.removeAccessPointMode(request);
        }
        public void removeAccessPointMode(string accessPointModeId, DsrUUID requestId) {
            removeAccessPointMode inValue = new removeAccessPointMode();
            inValue.accessPointModeId = accessPointModeId;
            inValue.requestId = requestId;
            removeAccessPointModeResponse retVal = ((AccessControlInterface)(this)).removeAccessPointMode(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<removeAccessPointModeResponse> AccessControlInterface.removeAccessPointModeAsync(removeAccessPointMode request) {
            return base.Channel.removeAccessPointModeAsync(request);
        }
        public System.Threading.Tasks.Task<removeAccessPointModeResponse> removeAccessPointModeAsync(string accessPointModeId, DsrUUID requestId) {
            removeAccessPointMode inValue = new removeAccessPointMode();
            inValue.accessPointModeId = accessPointModeId;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).removeAccessPointModeAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        pulseOpenResponse AccessControlInterface.pulseOpen(pulseOpen request) {
            return base.Channel.pulseOpen(request);
        }
        public void pulseOpen(string accessPointId, long miliseconds) {
            pulseOpen inValue = new pulseOpen();
            inValue.accessPointId = accessPointId;
            inValue.miliseconds = miliseconds;
            pulseOpenResponse retVal = ((AccessControlInterface)(this)).pulseOpen(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<pulseOpenResponse> AccessControlInterface.pulseOpenAsync(pulseOpen request) {
            return base.Channel.pulseOpenAsync(request);
        }
        public System.Threading.Tasks.Task<pulseOpenResponse> pulseOpenAsync(string accessPointId, long miliseconds) {
            pulseOpen inValue = new pulseOpen();
            inValue.accessPointId = accessPointId;
            inValue.miliseconds = miliseconds;
            return ((AccessControlInterface)(this)).pulseOpenAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        modifyDayPeriodResponse AccessControlInterface.modifyDayPeriod(modifyDayPeriod request) {
            return base.Channel.modifyDayPeriod(request);
        }
        public void modifyDayPeriod(DayPeriod dayPeriod, DsrUUID requestId) {
            modifyDayPeriod inValue = new modifyDayPeriod();
            inValue.dayPeriod = dayPeriod;
            inValue.requestId = requestId;
            modifyDayPeriodResponse retVal = ((AccessControlInterface)(this)).modifyDayPeriod(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<modifyDayPeriodResponse> AccessControlInterface.modifyDayPeriodAsync(modifyDayPeriod request) {
            return base.Channel.modifyDayPeriodAsync(request);
        }
        public System.Threading.Tasks.Task<modifyDayPeriodResponse> modifyDayPeriodAsync(DayPeriod dayPeriod, DsrUUID requestId) {
            modifyDayPeriod inValue = new modifyDayPeriod();
            inValue.dayPeriod = dayPeriod;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).modifyDayPeriodAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        setDateTimeResponse AccessControlInterface.setDateTime(setDateTime request) {
            return base.Channel.setDateTime(request);
        }
        public void setDateTime(string accessPointId, System.DateTime date) {
            setDateTime inValue = new setDateTime();
            inValue.accessPointId = accessPointId;
            inValue.date = date;
            setDateTimeResponse retVal = ((AccessControlInterface)(this)).setDateTime(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<setDateTimeResponse> AccessControlInterface.setDateTimeAsync(setDateTime request) {
            return base.Channel.setDateTimeAsync(request);
        }
        public System.Threading.Tasks.Task<setDateTimeResponse> setDateTimeAsync(string accessPointId, System.DateTime date) {
            setDateTime inValue = new setDateTime();
            inValue.accessPointId = accessPointId;
            inValue.date = date;
            return ((AccessControlInterface)(this)).setDateTimeAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        findAuthorizationsResponse AccessControlInterface.findAuthorizations(findAuthorizations request) {
            return base.Channel.findAuthorizations(request);
        }
        public Authorization[] findAuthorizations(string[] authorizationIds) {
            findAuthorizations inValue = new findAuthorizations();
            inValue.authorizationIds = authorizationIds;
            findAuthorizationsResponse retVal = ((AccessControlInterface)(this)).findAuthorizations(inValue);
            return retVal.authorizations;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<findAuthorizationsResponse> AccessControlInterface.findAuthorizationsAsync(findAuthorizations request) {
            return base.Channel.findAuthorizationsAsync(request);
        }
        public System.Threading.Tasks.Task<findAuthorizationsResponse> findAuthorizationsAsync(string[] authorizationIds) {
            findAuthorizations inValue = new findAuthorizations();
            inValue.authorizationIds = authorizationIds;
            return ((AccessControlInterface)(this)).findAuthorizationsAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        removeAccessPointsFromAuthorizationResponse AccessControlInterface.removeAccessPointsFromAuthorization(removeAccessPointsFromAuthorization request) {
            return base.Channel.removeAccessPointsFromAuthorization(request);
        }
        public void removeAccessPointsFromAuthorization(string[] accessPointId, string authorizationId, DsrUUID requestId) {
            removeAccessPointsFromAuthorization inValue = new removeAccessPointsFromAuthorization();
            inValue.accessPointId = accessPointId;
            inValue.authorizationId = authorizationId;
            inValue.requestId = requestId;
            removeAccessPointsFromAuthorizationResponse retVal = ((AccessControlInterface)(this)).removeAccessPointsFromAuthorization(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<removeAccessPointsFromAuthorizationResponse> AccessControlInterface.removeAccessPointsFromAuthorizationAsync(removeAccessPointsFromAuthorization request) {
            return base.Channel.removeAccessPointsFromAuthorizationAsync(request);
        }
        public System.Threading.Tasks.Task<removeAccessPointsFromAuthorizationResponse> removeAccessPointsFromAuthorizationAsync(string[] accessPointId, string authorizationId, DsrUUID requestId) {
            removeAccessPointsFromAuthorization inValue = new removeAccessPointsFromAuthorization();
            inValue.accessPointId = accessPointId;
            inValue.authorizationId = authorizationId;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).removeAccessPointsFromAuthorizationAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        removeAuthorizationResponse AccessControlInterface.removeAuthorization(removeAuthorization request) {
            return base.Channel.removeAuthorization(request);
        }
        public void removeAuthorization(string authorization, DsrUUID requestId) {
            removeAuthorization inValue = new removeAuthorization();
            inValue.authorization = authorization;
            inValue.requestId = requestId;
            removeAuthorizationResponse retVal = ((AccessControlInterface)(this)).removeAuthorization(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<removeAuthorizationResponse> AccessControlInterface.removeAuthorizationAsync(removeAuthorization request) {
            return base.Channel.removeAuthorizationAsync(request);
        }
        public System.Threading.Tasks.Task<removeAuthorizationResponse> removeAuthorizationAsync(string authorization, DsrUUID requestId) {
            removeAuthorization inValue = new removeAuthorization();
            inValue.authorization = authorization;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).removeAuthorizationAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        addAuthorizationResponse AccessControlInterface.addAuthorization(addAuthorization request) {
            return base.Channel.addAuthorization(request);
        }
        public string addAuthorization(Authorization authorization, DsrUUID requestId) {
            addAuthorization inValue = new addAuthorization();
            inValue.authorization = authorization;
            inValue.requestId = requestId;
            addAuthorizationResponse retVal = ((AccessControlInterface)(this)).addAuthorization(inValue);
            return retVal.@return;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<addAuthorizationResponse> AccessControlInterface.addAuthorizationAsync(addAuthorization request) {
            return base.Channel.addAuthorizationAsync(request);
        }
        public System.Threading.Tasks.Task<addAuthorizationResponse> addAuthorizationAsync(Authorization authorization, DsrUUID requestId) {
            addAuthorization inValue = new addAuthorization();
            inValue.authorization = authorization;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).addAuthorizationAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        addDayExceptionToDayExceptionGroupResponse AccessControlInterface.addDayExceptionToDayExceptionGroup(addDayExceptionToDayExceptionGroup request) {
            return base.Channel.addDayExceptionToDayExceptionGroup(request);
        }
        public void addDayExceptionToDayExceptionGroup(string dayExceptionGroupId, string dayExceptionId, DsrUUID requestId) {
            addDayExceptionToDayExceptionGroup inValue = new addDayExceptionToDayExceptionGroup();
            inValue.dayExceptionGroupId = dayExceptionGroupId;
            inValue.dayExceptionId = dayExceptionId;
            inValue.requestId = requestId;
            addDayExceptionToDayExceptionGroupResponse retVal = ((AccessControlInterface)(this)).addDayExceptionToDayExceptionGroup(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<addDayExceptionToDayExceptionGroupResponse> AccessControlInterface.addDayExceptionToDayExceptionGroupAsync(addDayExceptionToDayExceptionGroup request) {
            return base.Channel.addDayExceptionToDayExceptionGroupAsync(request);
        }
        public System.Threading.Tasks.Task<addDayExceptionToDayExceptionGroupResponse> addDayExceptionToDayExceptionGroupAsync(string dayExceptionGroupId, string dayExceptionId, DsrUUID requestId) {
            addDayExceptionToDayExceptionGroup inValue = new addDayExceptionToDayExceptionGroup();
            inValue.dayExceptionGroupId = dayExceptionGroupId;
            inValue.dayExceptionId = dayExceptionId;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).addDayExceptionToDayExceptionGroupAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getLogsByDateResponse AccessControlInterface.getLogsByDate(getLogsByDate request) {
            return base.Channel.getLogsByDate(request);
        }
        public LogEntry[] getLogsByDate(string accessPointId, System.DateTime logEntryStartDate, System.DateTime logEntryEndDate) {
            getLogsByDate inValue = new getLogsByDate();
            inValue.accessPointId = accessPointId;
            inValue.logEntryStartDate = logEntryStartDate;
            inValue.logEntryEndDate = logEntryEndDate;
            getLogsByDateResponse retVal = ((AccessControlInterface)(this)).getLogsByDate(inValue);
            return retVal.logEntry;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getLogsByDateResponse> AccessControlInterface.getLogsByDateAsync(getLogsByDate request) {
            return base.Channel.getLogsByDateAsync(request);
        }
        public System.Threading.Tasks.Task<getLogsByDateResponse> getLogsByDateAsync(string accessPointId, System.DateTime logEntryStartDate, System.DateTime logEntryEndDate) {
            getLogsByDate inValue = new getLogsByDate();
            inValue.accessPointId = accessPointId;
            inValue.logEntryStartDate = logEntryStartDate;
            inValue.logEntryEndDate = logEntryEndDate;
            return ((AccessControlInterface)(this)).getLogsByDateAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getNewLogsResponse AccessControlInterface.getNewLogs(getNewLogs request) {
            return base.Channel.getNewLogs(request);
        }
        public LogEntry[] getNewLogs(string accessPointId) {
            getNewLogs inValue = new getNewLogs();
            inValue.accessPointId = accessPointId;
            getNewLogsResponse retVal = ((AccessControlInterface)(this)).getNewLogs(inValue);
            return retVal.logEntry;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getNewLogsResponse> AccessControlInterface.getNewLogsAsync(getNewLogs request) {
            return base.Channel.getNewLogsAsync(request);
        }
        public System.Threading.Tasks.Task<getNewLogsResponse> getNewLogsAsync(string accessPointId) {
            getNewLogs inValue = new getNewLogs();
            inValue.accessPointId = accessPointId;
            return ((AccessControlInterface)(this)).getNewLogsAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        modifyAccessPointModeResponse AccessControlInterface.modifyAccessPointMode(modifyAccessPointMode request) {
            return base.Channel.modifyAccessPointMode(request);
        }
        public void modifyAccessPointMode(AccessPointMode accessPointMode, DsrUUID requestId) {
            modifyAccessPointMode inValue = new modifyAccessPointMode();
            inValue.accessPointMode = accessPointMode;
            inValue.requestId = requestId;
            modifyAccessPointModeResponse retVal = ((AccessControlInterface)(this)).modifyAccessPointMode(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<modifyAccessPointModeResponse> AccessControlInterface.modifyAccessPointModeAsync(modifyAccessPointMode request) {
            return base.Channel.modifyAccessPointModeAsync(request);
        }
        public System.Threading.Tasks.Task<modifyAccessPointModeResponse> modifyAccessPointModeAsync(AccessPointMode accessPointMode, DsrUUID requestId) {
            modifyAccessPointMode inValue = new modifyAccessPointMode();
            inValue.accessPointMode = accessPointMode;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).modifyAccessPointModeAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        findDayExceptionGroupsResponse AccessControlInterface.findDayExceptionGroups(findDayExceptionGroups request) {
            return base.Channel.findDayExceptionGroups(request);
        }
        public DayExceptionGroup[] findDayExceptionGroups(string[] dayExceptionGroupIds) {
            findDayExceptionGroups inValue = new findDayExceptionGroups();
            inValue.dayExceptionGroupIds = dayExceptionGroupIds;
            findDayExceptionGroupsResponse retVal = ((AccessControlInterface)(this)).findDayExceptionGroups(inValue);
            return retVal.dayExceptionGroups;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<findDayExceptionGroupsResponse> AccessControlInterface.findDayExceptionGroupsAsync(findDayExceptionGroups request) {
            return base.Channel.findDayExceptionGroupsAsync(request);
        }
        public System.Threading.Tasks.Task<findDayExceptionGroupsResponse> findDayExceptionGroupsAsync(string[] dayExceptionGroupIds) {
            findDayExceptionGroups inValue = new findDayExceptionGroups();
            inValue.dayExceptionGroupIds = dayExceptionGroupIds;
            return ((AccessControlInterface)(this)).findDayExceptionGroupsAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        removeDayExceptionResponse AccessControlInterface.removeDayException(removeDayException request) {
            return base.Channel.removeDayException(request);
        }
        public void removeDayException(string dayExceptionId, DsrUUID requestId) {
            removeDayException inValue = new removeDayException();
            inValue.dayExceptionId = dayExceptionId;
            inValue.requestId = requestId;
            removeDayExceptionResponse retVal = ((AccessControlInterface)(this)).removeDayException(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<removeDayExceptionResponse> AccessControlInterface.removeDayExceptionAsync(removeDayException request) {
            return base.Channel.removeDayExceptionAsync(request);
        }
        public System.Threading.Tasks.Task<removeDayExceptionResponse> removeDayExceptionAsync(string dayExceptionId, DsrUUID requestId) {
            removeDayException inValue = new removeDayException();
            inValue.dayExceptionId = dayExceptionId;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).removeDayExceptionAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        findDayPeriodsResponse AccessControlInterface.findDayPeriods(findDayPeriods request) {
            return base.Channel.findDayPeriods(request);
        }
        public DayPeriod[] findDayPeriods(string[] dayPeriodIds) {
            findDayPeriods inValue = new findDayPeriods();
            inValue.dayPeriodIds = dayPeriodIds;
            findDayPeriodsResponse retVal = ((AccessControlInterface)(this)).findDayPeriods(inValue);
            return retVal.dayPeriods;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<findDayPeriodsResponse> AccessControlInterface.findDayPeriodsAsync(findDayPeriods request) {
            return base.Channel.findDayPeriodsAsync(request);
        }
        public System.Threading.Tasks.Task<findDayPeriodsResponse> findDayPeriodsAsync(string[] dayPeriodIds) {
            findDayPeriods inValue = new findDayPeriods();
            inValue.dayPeriodIds = dayPeriodIds;
            return ((AccessControlInterface)(this)).findDayPeriodsAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        findAccessPointModesResponse AccessControlInterface.findAccessPointModes(findAccessPointModes request) {
            return base.Channel.findAccessPointModes(request);
        }
        public AccessPointMode[] findAccessPointModes(string[] accessPointModeIds) {
            findAccessPointModes inValue = new findAccessPointModes();
            inValue.accessPointModeIds = accessPointModeIds;
            findAccessPointModesResponse retVal = ((AccessControlInterface)(this)).findAccessPointModes(inValue);
            return retVal.accessPointModes;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<findAccessPointModesResponse> AccessControlInterface.findAccessPointModesAsync(findAccessPointModes request) {
            return base.Channel.findAccessPointModesAsync(request);
        }
        public System.Threading.Tasks.Task<findAccessPointModesResponse> findAccessPointModesAsync(string[] accessPointModeIds) {
            findAccessPointModes inValue = new findAccessPointModes();
            inValue.accessPointModeIds = accessPointModeIds;
            return ((AccessControlInterface)(this)).findAccessPointModesAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        deleteAllOrphanEntitiesResponse AccessControlInterface.deleteAllOrphanEntities(deleteAllOrphanEntities request) {
            return base.Channel.deleteAllOrphanEntities(request);
        }
        public orphanedEntities[] deleteAllOrphanEntities(DsrUUID requestId) {
            deleteAllOrphanEntities inValue = new deleteAllOrphanEntities();
            inValue.requestId = requestId;
            deleteAllOrphanEntitiesResponse retVal = ((AccessControlInterface)(this)).deleteAllOrphanEntities(inValue);
            return retVal.@return;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<deleteAllOrphanEntitiesResponse> AccessControlInterface.deleteAllOrphanEntitiesAsync(deleteAllOrphanEntities request) {
            return base.Channel.deleteAllOrphanEntitiesAsync(request);
        }
        public System.Threading.Tasks.Task<deleteAllOrphanEntitiesResponse> deleteAllOrphanEntitiesAsync(DsrUUID requestId) {
            deleteAllOrphanEntities inValue = new deleteAllOrphanEntities();
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).deleteAllOrphanEntitiesAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        setAuthorizationTypeForAuthorizationResponse AccessControlInterface.setAuthorizationTypeForAuthorization(setAuthorizationTypeForAuthorization request) {
            return base.Channel.setAuthorizationTypeForAuthorization(request);
        }
        public void setAuthorizationTypeForAuthorization(string authorizationId, AuthorizationType authorizationType, DsrUUID requestId) {
            setAuthorizationTypeForAuthorization inValue = new setAuthorizationTypeForAuthorization();
            inValue.authorizationId = authorizationId;
            inValue.authorizationType = authorizationType;
            inValue.requestId = requestId;
            setAuthorizationTypeForAuthorizationResponse retVal = ((AccessControlInterface)(this)).setAuthorizationTypeForAuthorization(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<setAuthorizationTypeForAuthorizationResponse> AccessControlInterface.setAuthorizationTypeForAuthorizationAsync(setAuthorizationTypeForAuthorization request) {
            return base.Channel.setAuthorizationTypeForAuthorizationAsync(request);
        }
        public System.Threading.Tasks.Task<setAuthorizationTypeForAuthorizationResponse> setAuthorizationTypeForAuthorizationAsync(string authorizationId, AuthorizationType authorizationType, DsrUUID requestId) {
            setAuthorizationTypeForAuthorization inValue = new setAuthorizationTypeForAuthorization();
            inValue.authorizationId = authorizationId;
            inValue.authorizationType = authorizationType;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).setAuthorizationTypeForAuthorizationAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        setNewScheduleInAuthorizationResponse AccessControlInterface.setNewScheduleInAuthorization(setNewScheduleInAuthorization request) {
            return base.Channel.setNewScheduleInAuthorization(request);
        }
        public void setNewScheduleInAuthorization(string scheduleId, string authorizationId, DsrUUID requestId) {
            setNewScheduleInAuthorization inValue = new setNewScheduleInAuthorization();
            inValue.scheduleId = scheduleId;
            inValue.authorizationId = authorizationId;
            inValue.requestId = requestId;
            setNewScheduleInAuthorizationResponse retVal = ((AccessControlInterface)(this)).setNewScheduleInAuthorization(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<setNewScheduleInAuthorizationResponse> AccessControlInterface.setNewScheduleInAuthorizationAsync(setNewScheduleInAuthorization request) {
            return base.Channel.setNewScheduleInAuthorizationAsync(request);
        }
        public System.Threading.Tasks.Task<setNewScheduleInAuthorizationResponse> setNewScheduleInAuthorizationAsync(string scheduleId, string authorizationId, DsrUUID requestId) {
            setNewScheduleInAuthorization inValue = new setNewScheduleInAuthorization();
            inValue.scheduleId = scheduleId;
            inValue.authorizationId = authorizationId;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).setNewScheduleInAuthorizationAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getEntityIdCountForAccessPointResponse AccessControlInterface.getEntityIdCountForAccessPoint(getEntityIdCountForAccessPoint request) {
            return base.Channel.getEntityIdCountForAccessPoint(request);
        }
        public long getEntityIdCountForAccessPoint(EntityType entityType, string accessPointId, bool allowDuplicates) {
            getEntityIdCountForAccessPoint inValue = new getEntityIdCountForAccessPoint();
            inValue.entityType = entityType;
            inValue.accessPointId = accessPointId;
            inValue.allowDuplicates = allowDuplicates;
            getEntityIdCountForAccessPointResponse retVal = ((AccessControlInterface)(this)).getEntityIdCountForAccessPoint(inValue);
            return retVal.count;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getEntityIdCountForAccessPointResponse> AccessControlInterface.getEntityIdCountForAccessPointAsync(getEntityIdCountForAccessPoint request) {
            return base.Channel.getEntityIdCountForAccessPointAsync(request);
        }
        public System.Threading.Tasks.Task<getEntityIdCountForAccessPointResponse> getEntityIdCountForAccessPointAsync(EntityType entityType, string accessPointId, bool allowDuplicates) {
            getEntityIdCountForAccessPoint inValue = new getEntityIdCountForAccessPoint();
            inValue.entityType = entityType;
            inValue.accessPointId = accessPointId;
            inValue.allowDuplicates = allowDuplicates;
            return ((AccessControlInterface)(this)).getEntityIdCountForAccessPointAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        findUsersResponse AccessControlInterface.findUsers(findUsers request) {
            return base.Channel.findUsers(request);
        }
        public User[] findUsers(string[] userIds) {
            findUsers inValue = new findUsers();
            inValue.userIds = userIds;
            findUsersResponse retVal = ((AccessControlInterface)(this)).findUsers(inValue);
            return retVal.users;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<findUsersResponse> AccessControlInterface.findUsersAsync(findUsers request) {
            return base.Channel.findUsersAsync(request);
        }
        public System.Threading.Tasks.Task<findUsersResponse> findUsersAsync(string[] userIds) {
            findUsers inValue = new findUsers();
            inValue.userIds = userIds;
            return ((AccessControlInterface)(this)).findUsersAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        deviceSpecificCommandResponse AccessControlInterface.deviceSpecificCommand(deviceSpecificCommand request) {
            return base.Channel.deviceSpecificCommand(request);
        }
        public void deviceSpecificCommand(string accessPointId, DeviceSpecificCommandType deviceSpecificCommandType) {
            deviceSpecificCommand inValue = new deviceSpecificCommand();
            inValue.accessPointId = accessPointId;
            inValue.deviceSpecificCommandType = deviceSpecificCommandType;
            deviceSpecificCommandResponse retVal = ((AccessControlInterface)(this)).deviceSpecificCommand(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<deviceSpecificCommandResponse> AccessControlInterface.deviceSpecificCommandAsync(deviceSpecificCommand request) {
            return base.Channel.deviceSpecificCommandAsync(request);
        }
        public System.Threading.Tasks.Task<deviceSpecificCommandResponse> deviceSpecificCommandAsync(string accessPointId, DeviceSpecificCommandType deviceSpecificCommandType) {
            deviceSpecificCommand inValue = new deviceSpecificCommand();
            inValue.accessPointId = accessPointId;
            inValue.deviceSpecificCommandType = deviceSpecificCommandType;
            return ((AccessControlInterface)(this)).deviceSpecificCommandAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        reloadAccessPointProvisioningDataResponse AccessControlInterface.reloadAccessPointProvisioningData(reloadAccessPointProvisioningData request) {
            return base.Channel.reloadAccessPointProvisioningData(request);
        }
        public void reloadAccessPointProvisioningData(string accessPointId, DsrUUID requestId) {
            reloadAccessPointProvisioningData inValue = new reloadAccessPointProvisioningData();
            inValue.accessPointId = accessPointId;
            inValue.requestId = requestId;
            reloadAccessPointProvisioningDataResponse retVal = ((AccessControlInterface)(this)).reloadAccessPointProvisioningData(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<reloadAccessPointProvisioningDataResponse> AccessControlInterface.reloadAccessPointProvisioningDataAsync(reloadAccessPointProvisioningData request) {
            return base.Channel.reloadAccessPointProvisioningDataAsync(request);
        }
        public System.Threading.Tasks.Task<reloadAccessPointProvisioningDataResponse> reloadAccessPointProvisioningDataAsync(string accessPointId, DsrUUID requestId) {
            reloadAccessPointProvisioningData inValue = new reloadAccessPointProvisioningData();
            inValue.accessPointId = accessPointId;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).reloadAccessPointProvisioningDataAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        removeUsersFromAuthorizationResponse AccessControlInterface.removeUsersFromAuthorization(removeUsersFromAuthorization request) {
            return base.Channel.removeUsersFromAuthorization(request);
        }
        public void removeUsersFromAuthorization(string[] userId, string authorizationId, DsrUUID requestId) {
            removeUsersFromAuthorization inValue = new removeUsersFromAuthorization();
            inValue.userId = userId;
            inValue.authorizationId = authorizationId;
            inValue.requestId = requestId;
            removeUsersFromAuthorizationResponse retVal = ((AccessControlInterface)(this)).removeUsersFromAuthorization(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<removeUsersFromAuthorizationResponse> AccessControlInterface.removeUsersFromAuthorizationAsync(removeUsersFromAuthorization request) {
            return base.Channel.removeUsersFromAuthorizationAsync(request);
        }
        public System.Threading.Tasks.Task<removeUsersFromAuthorizationResponse> removeUsersFromAuthorizationAsync(string[] userId, string authorizationId, DsrUUID requestId) {
            removeUsersFromAuthorization inValue = new removeUsersFromAuthorization();
            inValue.userId = userId;
            inValue.authorizationId = authorizationId;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).removeUsersFromAuthorizationAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        removeDayPeriodResponse AccessControlInterface.removeDayPeriod(removeDayPeriod request) {
            return base.Channel.removeDayPeriod(request);
        }
        public void removeDayPeriod(string dayPeriodId, DsrUUID requestId) {
            removeDayPeriod inValue = new removeDayPeriod();
            inValue.dayPeriodId = dayPeriodId;
            inValue.requestId = requestId;
            removeDayPeriodResponse retVal = ((AccessControlInterface)(this)).removeDayPeriod(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<removeDayPeriodResponse> AccessControlInterface.removeDayPeriodAsync(removeDayPeriod request) {
            return base.Channel.removeDayPeriodAsync(request);
        }
        public System.Threading.Tasks.Task<removeDayPeriodResponse> removeDayPeriodAsync(string dayPeriodId, DsrUUID requestId) {
            removeDayPeriod inValue = new removeDayPeriod();
            inValue.dayPeriodId = dayPeriodId;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).removeDayPeriodAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        unlockResponse AccessControlInterface.unlock(unlock request) {
            return base.Channel.unlock(request);
        }
        public void unlock(string accessPointId) {
            unlock inValue = new unlock();
            inValue.accessPointId = accessPointId;
            unlockResponse retVal = ((AccessControlInterface)(this)).unlock(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<unlockResponse> AccessControlInterface.unlockAsync(unlock request) {
            return base.Channel.unlockAsync(request);
        }
        public System.Threading.Tasks.Task<unlockResponse> unlockAsync(string accessPointId) {
            unlock inValue = new unlock();
            inValue.accessPointId = accessPointId;
            return ((AccessControlInterface)(this)).unlockAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        removeDayExceptionGroupFromScheduleResponse AccessControlInterface.removeDayExceptionGroupFromSchedule(removeDayExceptionGroupFromSchedule request) {
            return base.Channel.removeDayExceptionGroupFromSchedule(request);
        }
        public void removeDayExceptionGroupFromSchedule(string scheduleId, string dayExceptionGroupId, DsrUUID requestId) {
            removeDayExceptionGroupFromSchedule inValue = new removeDayExceptionGroupFromSchedule();
            inValue.scheduleId = scheduleId;
            inValue.dayExceptionGroupId = dayExceptionGroupId;
            inValue.requestId = requestId;
            removeDayExceptionGroupFromScheduleResponse retVal = ((AccessControlInterface)(this)).removeDayExceptionGroupFromSchedule(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<removeDayExceptionGroupFromScheduleResponse> AccessControlInterface.removeDayExceptionGroupFromScheduleAsync(removeDayExceptionGroupFromSchedule request) {
            return base.Channel.removeDayExceptionGroupFromScheduleAsync(request);
        }
        public System.Threading.Tasks.Task<removeDayExceptionGroupFromScheduleResponse> removeDayExceptionGroupFromScheduleAsync(string scheduleId, string dayExceptionGroupId, DsrUUID requestId) {
            removeDayExceptionGroupFromSchedule inValue = new removeDayExceptionGroupFromSchedule();
            inValue.scheduleId = scheduleId;
            inValue.dayExceptionGroupId = dayExceptionGroupId;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).removeDayExceptionGroupFromScheduleAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDateTimeResponse AccessControlInterface.getDateTime(getDateTime request) {
            return base.Channel.getDateTime(request);
        }
        public System.DateTime getDateTime(string accessPointId) {
            getDateTime inValue = new getDateTime();
            inValue.accessPointId = accessPointId;
            getDateTimeResponse retVal = ((AccessControlInterface)(this)).getDateTime(inValue);
            return retVal.@return;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getDateTimeResponse> AccessControlInterface.getDateTimeAsync(getDateTime request) {
            return base.Channel.getDateTimeAsync(request);
        }
        public System.Threading.Tasks.Task<getDateTimeResponse> getDateTimeAsync(string accessPointId) {
            getDateTime inValue = new getDateTime();
            inValue.accessPointId = accessPointId;
            return ((AccessControlInterface)(this)).getDateTimeAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        findEntityIdsForAccessPointResponse AccessControlInterface.findEntityIdsForAccessPoint(findEntityIdsForAccessPoint request) {
            return base.Channel.findEntityIdsForAccessPoint(request);
        }
        public string[] findEntityIdsForAccessPoint(EntityType entityType, string accessPointId, bool allowDuplicates) {
            findEntityIdsForAccessPoint inValue = new findEntityIdsForAccessPoint();
            inValue.entityType = entityType;
            inValue.accessPointId = accessPointId;
            inValue.allowDuplicates = allowDuplicates;
            findEntityIdsForAccessPointResponse retVal = ((AccessControlInterface)(this)).findEntityIdsForAccessPoint(inValue);
            return retVal.entity;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<findEntityIdsForAccessPointResponse> AccessControlInterface.findEntityIdsForAccessPointAsync(findEntityIdsForAccessPoint request) {
            return base.Channel.findEntityIdsForAccessPointAsync(request);
        }
        public System.Threading.Tasks.Task<findEntityIdsForAccessPointResponse> findEntityIdsForAccessPointAsync(EntityType entityType, string accessPointId, bool allowDuplicates) {
            findEntityIdsForAccessPoint inValue = new findEntityIdsForAccessPoint();
            inValue.entityType = entityType;
            inValue.accessPointId = accessPointId;
            inValue.allowDuplicates = allowDuplicates;
            return ((AccessControlInterface)(this)).findEntityIdsForAccessPointAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getAuthorizationIdsResponse AccessControlInterface.getAuthorizationIds(getAuthorizationIds request) {
            return base.Channel.getAuthorizationIds(request);
        }
        public string[] getAuthorizationIds() {
            getAuthorizationIds inValue = new getAuthorizationIds();
            getAuthorizationIdsResponse retVal = ((AccessControlInterface)(this)).getAuthorizationIds(inValue);
            return retVal.entity;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getAuthorizationIdsResponse> AccessControlInterface.getAuthorizationIdsAsync(getAuthorizationIds request) {
            return base.Channel.getAuthorizationIdsAsync(request);
        }
        public System.Threading.Tasks.Task<getAuthorizationIdsResponse> getAuthorizationIdsAsync() {
            getAuthorizationIds inValue = new getAuthorizationIds();
            return ((AccessControlInterface)(this)).getAuthorizationIdsAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        addDayPeriodToScheduleResponse AccessControlInterface.addDayPeriodToSchedule(addDayPeriodToSchedule request) {
            return base.Channel.addDayPeriodToSchedule(request);
        }
        public void addDayPeriodToSchedule(string scheduleId, string dayPeriodId, DsrUUID requestId) {
            addDayPeriodToSchedule inValue = new addDayPeriodToSchedule();
            inValue.scheduleId = scheduleId;
            inValue.dayPeriodId = dayPeriodId;
            inValue.requestId = requestId;
            addDayPeriodToScheduleResponse retVal = ((AccessControlInterface)(this)).addDayPeriodToSchedule(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<addDayPeriodToScheduleResponse> AccessControlInterface.addDayPeriodToScheduleAsync(addDayPeriodToSchedule request) {
            return base.Channel.addDayPeriodToScheduleAsync(request);
        }
        public System.Threading.Tasks.Task<addDayPeriodToScheduleResponse> addDayPeriodToScheduleAsync(string scheduleId, string dayPeriodId, DsrUUID requestId) {
            addDayPeriodToSchedule inValue = new addDayPeriodToSchedule();
            inValue.scheduleId = scheduleId;
            inValue.dayPeriodId = dayPeriodId;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).addDayPeriodToScheduleAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        addUsersToAuthorizationResponse AccessControlInterface.addUsersToAuthorization(addUsersToAuthorization request) {
            return base.Channel.addUsersToAuthorization(request);
        }
        public void addUsersToAuthorization(string[] userId, string authorizationId, DsrUUID requestId) {
            addUsersToAuthorization inValue = new addUsersToAuthorization();
            inValue.userId = userId;
            inValue.authorizationId = authorizationId;
            inValue.requestId = requestId;
            addUsersToAuthorizationResponse retVal = ((AccessControlInterface)(this)).addUsersToAuthorization(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<addUsersToAuthorizationResponse> AccessControlInterface.addUsersToAuthorizationAsync(addUsersToAuthorization request) {
            return base.Channel.addUsersToAuthorizationAsync(request);
        }
        public System.Threading.Tasks.Task<addUsersToAuthorizationResponse> addUsersToAuthorizationAsync(string[] userId, string authorizationId, DsrUUID requestId) {
            addUsersToAuthorization inValue = new addUsersToAuthorization();
            inValue.userId = userId;
            inValue.authorizationId = authorizationId;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).addUsersToAuthorizationAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        addAccessPointModeResponse AccessControlInterface.addAccessPointMode(addAccessPointMode request) {
            return base.Channel.addAccessPointMode(request);
        }
        public string addAccessPointMode(AccessPointMode accessPointMode, DsrUUID requestId) {
            addAccessPointMode inValue = new addAccessPointMode();
            inValue.accessPointMode = accessPointMode;
            inValue.requestId = requestId;
            addAccessPointModeResponse retVal = ((AccessControlInterface)(this)).addAccessPointMode(inValue);
            return retVal.@return;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<addAccessPointModeResponse> AccessControlInterface.addAccessPointModeAsync(addAccessPointMode request) {
            return base.Channel.addAccessPointModeAsync(request);
        }
        public System.Threading.Tasks.Task<addAccessPointModeResponse> addAccessPointModeAsync(AccessPointMode accessPointMode, DsrUUID requestId) {
            addAccessPointMode inValue = new addAccessPointMode();
            inValue.accessPointMode = accessPointMode;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).addAccessPointModeAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        addDayPeriodResponse AccessControlInterface.addDayPeriod(addDayPeriod request) {
            return base.Channel.addDayPeriod(request);
        }
        public string addDayPeriod(DayPeriod dayPeriod, DsrUUID requestId) {
            addDayPeriod inValue = new addDayPeriod();
            inValue.dayPeriod = dayPeriod;
            inValue.requestId = requestId;
            addDayPeriodResponse retVal = ((AccessControlInterface)(this)).addDayPeriod(inValue);
            return retVal.@return;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<addDayPeriodResponse> AccessControlInterface.addDayPeriodAsync(addDayPeriod request) {
            return base.Channel.addDayPeriodAsync(request);
        }
        public System.Threading.Tasks.Task<addDayPeriodResponse> addDayPeriodAsync(DayPeriod dayPeriod, DsrUUID requestId) {
            addDayPeriod inValue = new addDayPeriod();
            inValue.dayPeriod = dayPeriod;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).addDayPeriodAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDayExceptionIdsResponse AccessControlInterface.getDayExceptionIds(getDayExceptionIds request) {
            return base.Channel.getDayExceptionIds(request);
        }
        public string[] getDayExceptionIds() {
            getDayExceptionIds inValue = new getDayExceptionIds();
            getDayExceptionIdsResponse retVal = ((AccessControlInterface)(this)).getDayExceptionIds(inValue);
            return retVal.entity;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getDayExceptionIdsResponse> AccessControlInterface.getDayExceptionIdsAsync(getDayExceptionIds request) {
            return base.Channel.getDayExceptionIdsAsync(request);
        }
        public System.Threading.Tasks.Task<getDayExceptionIdsResponse> getDayExceptionIdsAsync() {
            getDayExceptionIds inValue = new getDayExceptionIds();
            return ((AccessControlInterface)(this)).getDayExceptionIdsAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        addDayExceptionGroupResponse AccessControlInterface.addDayExceptionGroup(addDayExceptionGroup request) {
            return base.Channel.addDayExceptionGroup(request);
        }
        public string addDayExceptionGroup(DayExceptionGroup dayExceptionGroup, DsrUUID requestId) {
            addDayExceptionGroup inValue = new addDayExceptionGroup();
            inValue.dayExceptionGroup = dayExceptionGroup;
            inValue.requestId = requestId;
            addDayExceptionGroupResponse retVal = ((AccessControlInterface)(this)).addDayExceptionGroup(inValue);
            return retVal.@return;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<addDayExceptionGroupResponse> AccessControlInterface.addDayExceptionGroupAsync(addDayExceptionGroup request) {
            return base.Channel.addDayExceptionGroupAsync(request);
        }
        public System.Threading.Tasks.Task<addDayExceptionGroupResponse> addDayExceptionGroupAsync(DayExceptionGroup dayExceptionGroup, DsrUUID requestId) {
            addDayExceptionGroup inValue = new addDayExceptionGroup();
            inValue.dayExceptionGroup = dayExceptionGroup;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).addDayExceptionGroupAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getUserIdsResponse AccessControlInterface.getUserIds(getUserIds request) {
            return base.Channel.getUserIds(request);
        }
        public string[] getUserIds() {
            getUserIds inValue = new getUserIds();
            getUserIdsResponse retVal = ((AccessControlInterface)(this)).getUserIds(inValue);
            return retVal.entity;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getUserIdsResponse> AccessControlInterface.getUserIdsAsync(getUserIds request) {
            return base.Channel.getUserIdsAsync(request);
        }
        public System.Threading.Tasks.Task<getUserIdsResponse> getUserIdsAsync() {
            getUserIds inValue = new getUserIds();
            return ((AccessControlInterface)(this)).getUserIdsAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        modifyDayExceptionResponse AccessControlInterface.modifyDayException(modifyDayException request) {
            return base.Channel.modifyDayException(request);
        }
        public void modifyDayException(DayException dayException, DsrUUID requestId) {
            modifyDayException inValue = new modifyDayException();
            inValue.dayException = dayException;
            inValue.requestId = requestId;
            modifyDayExceptionResponse retVal = ((AccessControlInterface)(this)).modifyDayException(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<modifyDayExceptionResponse> AccessControlInterface.modifyDayExceptionAsync(modifyDayException request) {
            return base.Channel.modifyDayExceptionAsync(request);
        }
        public System.Threading.Tasks.Task<modifyDayExceptionResponse> modifyDayExceptionAsync(DayException dayException, DsrUUID requestId) {
            modifyDayException inValue = new modifyDayException();
            inValue.dayException = dayException;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).modifyDayExceptionAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        resetResponse AccessControlInterface.reset(reset request) {
            return base.Channel.reset(request);
        }
        public void reset(string accessPointId) {
            reset inValue = new reset();
            inValue.accessPointId = accessPointId;
            resetResponse retVal = ((AccessControlInterface)(this)).reset(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<resetResponse> AccessControlInterface.resetAsync(reset request) {
            return base.Channel.resetAsync(request);
        }
        public System.Threading.Tasks.Task<resetResponse> resetAsync(string accessPointId) {
            reset inValue = new reset();
            inValue.accessPointId = accessPointId;
            return ((AccessControlInterface)(this)).resetAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getScheduleIdsResponse AccessControlInterface.getScheduleIds(getScheduleIds request) {
            return base.Channel.getScheduleIds(request);
        }
        public string[] getScheduleIds() {
            getScheduleIds inValue = new getScheduleIds();
            getScheduleIdsResponse retVal = ((AccessControlInterface)(this)).getScheduleIds(inValue);
            return retVal.entity;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getScheduleIdsResponse> AccessControlInterface.getScheduleIdsAsync(getScheduleIds request) {
            return base.Channel.getScheduleIdsAsync(request);
        }
        public System.Threading.Tasks.Task<getScheduleIdsResponse> getScheduleIdsAsync() {
            getScheduleIds inValue = new getScheduleIds();
            return ((AccessControlInterface)(this)).getScheduleIdsAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        removeAllAuthorizationsFromAccessPointResponse AccessControlInterface.removeAllAuthorizationsFromAccessPoint(removeAllAuthorizationsFromAccessPoint request) {
            return base.Channel.removeAllAuthorizationsFromAccessPoint(request);
        }
        public string[] removeAllAuthorizationsFromAccessPoint(string accessPointId, DsrUUID requestId) {
            removeAllAuthorizationsFromAccessPoint inValue = new removeAllAuthorizationsFromAccessPoint();
            inValue.accessPointId = accessPointId;
            inValue.requestId = requestId;
            removeAllAuthorizationsFromAccessPointResponse retVal = ((AccessControlInterface)(this)).removeAllAuthorizationsFromAccessPoint(inValue);
            return retVal.@return;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<removeAllAuthorizationsFromAccessPointResponse> AccessControlInterface.removeAllAuthorizationsFromAccessPointAsync(removeAllAuthorizationsFromAccessPoint request) {
            return base.Channel.removeAllAuthorizationsFromAccessPointAsync(request);
        }
        public System.Threading.Tasks.Task<removeAllAuthorizationsFromAccessPointResponse> removeAllAuthorizationsFromAccessPointAsync(string accessPointId, DsrUUID requestId) {
            removeAllAuthorizationsFromAccessPoint inValue = new removeAllAuthorizationsFromAccessPoint();
            inValue.accessPointId = accessPointId;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).removeAllAuthorizationsFromAccessPointAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        removeDayExceptionFromDayExceptionGroupResponse AccessControlInterface.removeDayExceptionFromDayExceptionGroup(removeDayExceptionFromDayExceptionGroup request) {
            return base.Channel.removeDayExceptionFromDayExceptionGroup(request);
        }
        public void removeDayExceptionFromDayExceptionGroup(string dayExceptionGroupId, string dayExceptionId, DsrUUID requestId) {
            removeDayExceptionFromDayExceptionGroup inValue = new removeDayExceptionFromDayExceptionGroup();
            inValue.dayExceptionGroupId = dayExceptionGroupId;
            inValue.dayExceptionId = dayExceptionId;
            inValue.requestId = requestId;
            removeDayExceptionFromDayExceptionGroupResponse retVal = ((AccessControlInterface)(this)).removeDayExceptionFromDayExceptionGroup(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<removeDayExceptionFromDayExceptionGroupResponse> AccessControlInterface.removeDayExceptionFromDayExceptionGroupAsync(removeDayExceptionFromDayExceptionGroup request) {
            return base.Channel.removeDayExceptionFromDayExceptionGroupAsync(request);
        }
        public System.Threading.Tasks.Task<removeDayExceptionFromDayExceptionGroupResponse> removeDayExceptionFromDayExceptionGroupAsync(string dayExceptionGroupId, string dayExceptionId, DsrUUID requestId) {
            removeDayExceptionFromDayExceptionGroup inValue = new removeDayExceptionFromDayExceptionGroup();
            inValue.dayExceptionGroupId = dayExceptionGroupId;
            inValue.dayExceptionId = dayExceptionId;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).removeDayExceptionFromDayExceptionGroupAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getAccessPointModeIdsResponse AccessControlInterface.getAccessPointModeIds(getAccessPointModeIds request) {
            return base.Channel.getAccessPointModeIds(request);
        }
        public string[] getAccessPointModeIds() {
            getAccessPointModeIds inValue = new getAccessPointModeIds();
            getAccessPointModeIdsResponse retVal = ((AccessControlInterface)(this)).getAccessPointModeIds(inValue);
            return retVal.entity;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getAccessPointModeIdsResponse> AccessControlInterface.getAccessPointModeIdsAsync(getAccessPointModeIds request) {
            return base.Channel.getAccessPointModeIdsAsync(request);
        }
        public System.Threading.Tasks.Task<getAccessPointModeIdsResponse> getAccessPointModeIdsAsync() {
            getAccessPointModeIds inValue = new getAccessPointModeIds();
            return ((AccessControlInterface)(this)).getAccessPointModeIdsAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        addAccessPointsToAuthorizationResponse AccessControlInterface.addAccessPointsToAuthorization(addAccessPointsToAuthorization request) {
            return base.Channel.addAccessPointsToAuthorization(request);
        }
        public void addAccessPointsToAuthorization(string[] accessPointId, string authorizationId, DsrUUID requestId) {
            addAccessPointsToAuthorization inValue = new addAccessPointsToAuthorization();
            inValue.accessPointId = accessPointId;
            inValue.authorizationId = authorizationId;
            inValue.requestId = requestId;
            addAccessPointsToAuthorizationResponse retVal = ((AccessControlInterface)(this)).addAccessPointsToAuthorization(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<addAccessPointsToAuthorizationResponse> AccessControlInterface.addAccessPointsToAuthorizationAsync(addAccessPointsToAuthorization request) {
            return base.Channel.addAccessPointsToAuthorizationAsync(request);
        }
        public System.Threading.Tasks.Task<addAccessPointsToAuthorizationResponse> addAccessPointsToAuthorizationAsync(string[] accessPointId, string authorizationId, DsrUUID requestId) {
            addAccessPointsToAuthorization inValue = new addAccessPointsToAuthorization();
            inValue.accessPointId = accessPointId;
            inValue.authorizationId = authorizationId;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).addAccessPointsToAuthorizationAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        modifyScheduleResponse AccessControlInterface.modifySchedule(modifySchedule request) {
            return base.Channel.modifySchedule(request);
        }
        public void modifySchedule(Schedule schedule, DsrUUID requestId) {
            modifySchedule inValue = new modifySchedule();
            inValue.schedule = schedule;
            inValue.requestId = requestId;
            modifyScheduleResponse retVal = ((AccessControlInterface)(this)).modifySchedule(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<modifyScheduleResponse> AccessControlInterface.modifyScheduleAsync(modifySchedule request) {
            return base.Channel.modifyScheduleAsync(request);
        }
        public System.Threading.Tasks.Task<modifyScheduleResponse> modifyScheduleAsync(Schedule schedule, DsrUUID requestId) {
            modifySchedule inValue = new modifySchedule();
            inValue.schedule = schedule;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).modifyScheduleAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        removeUserCascadingResponse AccessControlInterface.removeUserCascading(removeUserCascading request) {
            return base.Channel.removeUserCascading(request);
        }
        public void removeUserCascading(string userId, DsrUUID requestId) {
            removeUserCascading inValue = new removeUserCascading();
            inValue.userId = userId;
            inValue.requestId = requestId;
            removeUserCascadingResponse retVal = ((AccessControlInterface)(this)).removeUserCascading(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<removeUserCascadingResponse> AccessControlInterface.removeUserCascadingAsync(removeUserCascading request) {
            return base.Channel.removeUserCascadingAsync(request);
        }
        public System.Threading.Tasks.Task<removeUserCascadingResponse> removeUserCascadingAsync(string userId, DsrUUID requestId) {
            removeUserCascading inValue = new removeUserCascading();
            inValue.userId = userId;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).removeUserCascadingAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        addUserResponse AccessControlInterface.addUser(addUser request) {
            return base.Channel.addUser(request);
        }
        public string addUser(User user, DsrUUID requestId) {
            addUser inValue = new addUser();
            inValue.user = user;
            inValue.requestId = requestId;
            addUserResponse retVal = ((AccessControlInterface)(this)).addUser(inValue);
            return retVal.@return;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<addUserResponse> AccessControlInterface.addUserAsync(addUser request) {
            return base.Channel.addUserAsync(request);
        }
        public System.Threading.Tasks.Task<addUserResponse> addUserAsync(User user, DsrUUID requestId) {
            addUser inValue = new addUser();
            inValue.user = user;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).addUserAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        addDayExceptionGroupToScheduleResponse AccessControlInterface.addDayExceptionGroupToSchedule(addDayExceptionGroupToSchedule request) {
            return base.Channel.addDayExceptionGroupToSchedule(request);
        }
        public void addDayExceptionGroupToSchedule(string scheduleId, string dayExceptionGroupId, DsrUUID requestId) {
            addDayExceptionGroupToSchedule inValue = new addDayExceptionGroupToSchedule();
            inValue.scheduleId = scheduleId;
            inValue.dayExceptionGroupId = dayExceptionGroupId;
            inValue.requestId = requestId;
            addDayExceptionGroupToScheduleResponse retVal = ((AccessControlInterface)(this)).addDayExceptionGroupToSchedule(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<addDayExceptionGroupToScheduleResponse> AccessControlInterface.addDayExceptionGroupToScheduleAsync(addDayExceptionGroupToSchedule request) {
            return base.Channel.addDayExceptionGroupToScheduleAsync(request);
        }
        public System.Threading.Tasks.Task<addDayExceptionGroupToScheduleResponse> addDayExceptionGroupToScheduleAsync(string scheduleId, string dayExceptionGroupId, DsrUUID requestId) {
            addDayExceptionGroupToSchedule inValue = new addDayExceptionGroupToSchedule();
            inValue.scheduleId = scheduleId;
            inValue.dayExceptionGroupId = dayExceptionGroupId;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).addDayExceptionGroupToScheduleAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        clearAllResponse AccessControlInterface.clearAll(clearAll request) {
            return base.Channel.clearAll(request);
        }
        public void clearAll(DsrUUID requestId) {
            clearAll inValue = new clearAll();
            inValue.requestId = requestId;
            clearAllResponse retVal = ((AccessControlInterface)(this)).clearAll(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<clearAllResponse> AccessControlInterface.clearAllAsync(clearAll request) {
            return base.Channel.clearAllAsync(request);
        }
        public System.Threading.Tasks.Task<clearAllResponse> clearAllAsync(DsrUUID requestId) {
            clearAll inValue = new clearAll();
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).clearAllAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        addScheduleResponse AccessControlInterface.addSchedule(addSchedule request) {
            return base.Channel.addSchedule(request);
        }
        public string addSchedule(Schedule schedule, DsrUUID requestId) {
            addSchedule inValue = new addSchedule();
            inValue.schedule = schedule;
            inValue.requestId = requestId;
            addScheduleResponse retVal = ((AccessControlInterface)(this)).addSchedule(inValue);
            return retVal.@return;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<addScheduleResponse> AccessControlInterface.addScheduleAsync(addSchedule request) {
            return base.Channel.addScheduleAsync(request);
        }
        public System.Threading.Tasks.Task<addScheduleResponse> addScheduleAsync(Schedule schedule, DsrUUID requestId) {
            addSchedule inValue = new addSchedule();
            inValue.schedule = schedule;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).addScheduleAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDayExceptionGroupIdsResponse AccessControlInterface.getDayExceptionGroupIds(getDayExceptionGroupIds request) {
            return base.Channel.getDayExceptionGroupIds(request);
        }
        public string[] getDayExceptionGroupIds() {
            getDayExceptionGroupIds inValue = new getDayExceptionGroupIds();
            getDayExceptionGroupIdsResponse retVal = ((AccessControlInterface)(this)).getDayExceptionGroupIds(inValue);
            return retVal.entity;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getDayExceptionGroupIdsResponse> AccessControlInterface.getDayExceptionGroupIdsAsync(getDayExceptionGroupIds request) {
            return base.Channel.getDayExceptionGroupIdsAsync(request);
        }
        public System.Threading.Tasks.Task<getDayExceptionGroupIdsResponse> getDayExceptionGroupIdsAsync() {
            getDayExceptionGroupIds inValue = new getDayExceptionGroupIds();
            return ((AccessControlInterface)(this)).getDayExceptionGroupIdsAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        removeDayExceptionGroupResponse AccessControlInterface.removeDayExceptionGroup(removeDayExceptionGroup request) {
            return base.Channel.removeDayExceptionGroup(request);
        }
        public void removeDayExceptionGroup(string dayExceptionGroupId, DsrUUID requestId) {
            removeDayExceptionGroup inValue = new removeDayExceptionGroup();
            inValue.dayExceptionGroupId = dayExceptionGroupId;
            inValue.requestId = requestId;
            removeDayExceptionGroupResponse retVal = ((AccessControlInterface)(this)).removeDayExceptionGroup(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<removeDayExceptionGroupResponse> AccessControlInterface.removeDayExceptionGroupAsync(removeDayExceptionGroup request) {
            return base.Channel.removeDayExceptionGroupAsync(request);
        }
        public System.Threading.Tasks.Task<removeDayExceptionGroupResponse> removeDayExceptionGroupAsync(string dayExceptionGroupId, DsrUUID requestId) {
            removeDayExceptionGroup inValue = new removeDayExceptionGroup();
            inValue.dayExceptionGroupId = dayExceptionGroupId;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).removeDayExceptionGroupAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        modifyUserResponse AccessControlInterface.modifyUser(modifyUser request) {
            return base.Channel.modifyUser(request);
        }
        public void modifyUser(User user, DsrUUID requestId) {
            modifyUser inValue = new modifyUser();
            inValue.user = user;
            inValue.requestId = requestId;
            modifyUserResponse retVal = ((AccessControlInterface)(this)).modifyUser(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<modifyUserResponse> AccessControlInterface.modifyUserAsync(modifyUser request) {
            return base.Channel.modifyUserAsync(request);
        }
        public System.Threading.Tasks.Task<modifyUserResponse> modifyUserAsync(User user, DsrUUID requestId) {
            modifyUser inValue = new modifyUser();
            inValue.user = user;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).modifyUserAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        addDayExceptionResponse AccessControlInterface.addDayException(addDayException request) {
            return base.Channel.addDayException(request);
        }
        public string addDayException(DayException dayException, DsrUUID requestId) {
            addDayException inValue = new addDayException();
            inValue.dayException = dayException;
            inValue.requestId = requestId;
            addDayExceptionResponse retVal = ((AccessControlInterface)(this)).addDayException(inValue);
            return retVal.@return;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<addDayExceptionResponse> AccessControlInterface.addDayExceptionAsync(addDayException request) {
            return base.Channel.addDayExceptionAsync(request);
        }
        public System.Threading.Tasks.Task<addDayExceptionResponse> addDayExceptionAsync(DayException dayException, DsrUUID requestId) {
            addDayException inValue = new addDayException();
            inValue.dayException = dayException;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).addDayExceptionAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        removeUserResponse AccessControlInterface.removeUser(removeUser request) {
            return base.Channel.removeUser(request);
        }
        public void removeUser(string userId, DsrUUID requestId) {
            removeUser inValue = new removeUser();
            inValue.userId = userId;
            inValue.requestId = requestId;
            removeUserResponse retVal = ((AccessControlInterface)(this)).removeUser(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<removeUserResponse> AccessControlInterface.removeUserAsync(removeUser request) {
            return base.Channel.removeUserAsync(request);
        }
        public System.Threading.Tasks.Task<removeUserResponse> removeUserAsync(string userId, DsrUUID requestId) {
            removeUser inValue = new removeUser();
            inValue.userId = userId;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).removeUserAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        uploadBulkProvisioningDataFileResponse AccessControlInterface.uploadBulkProvisioningDataFile(uploadBulkProvisioningDataFile request) {
            return base.Channel.uploadBulkProvisioningDataFile(request);
        }
        public bool uploadBulkProvisioningDataFile(byte[] arg0, bulkImportType bulkImportType) {
            uploadBulkProvisioningDataFile inValue = new uploadBulkProvisioningDataFile();
            inValue.arg0 = arg0;
            inValue.bulkImportType = bulkImportType;
            uploadBulkProvisioningDataFileResponse retVal = ((AccessControlInterface)(this)).uploadBulkProvisioningDataFile(inValue);
            return retVal.@return;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<uploadBulkProvisioningDataFileResponse> AccessControlInterface.uploadBulkProvisioningDataFileAsync(uploadBulkProvisioningDataFile request) {
            return base.Channel.uploadBulkProvisioningDataFileAsync(request);
        }
        public System.Threading.Tasks.Task<uploadBulkProvisioningDataFileResponse> uploadBulkProvisioningDataFileAsync(byte[] arg0, bulkImportType bulkImportType) {
            uploadBulkProvisioningDataFile inValue = new uploadBulkProvisioningDataFile();
            inValue.arg0 = arg0;
            inValue.bulkImportType = bulkImportType;
            return ((AccessControlInterface)(this)).uploadBulkProvisioningDataFileAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        modifyAuthorizationResponse AccessControlInterface.modifyAuthorization(modifyAuthorization request) {
            return base.Channel.modifyAuthorization(request);
        }
        public void modifyAuthorization(Authorization authorization, DsrUUID requestId) {
            modifyAuthorization inValue = new modifyAuthorization();
            inValue.authorization = authorization;
            inValue.requestId = requestId;
            modifyAuthorizationResponse retVal = ((AccessControlInterface)(this)).modifyAuthorization(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<modifyAuthorizationResponse> AccessControlInterface.modifyAuthorizationAsync(modifyAuthorization request) {
            return base.Channel.modifyAuthorizationAsync(request);
        }
        public System.Threading.Tasks.Task<modifyAuthorizationResponse> modifyAuthorizationAsync(Authorization authorization, DsrUUID requestId) {
            modifyAuthorization inValue = new modifyAuthorization();
            inValue.authorization = authorization;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).modifyAuthorizationAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        findDayExceptionsResponse AccessControlInterface.findDayExceptions(findDayExceptions request) {
            return base.Channel.findDayExceptions(request);
        }
        public DayException[] findDayExceptions(string[] dayExceptionIds) {
            findDayExceptions inValue = new findDayExceptions();
            inValue.dayExceptionIds = dayExceptionIds;
            findDayExceptionsResponse retVal = ((AccessControlInterface)(this)).findDayExceptions(inValue);
            return retVal.dayExceptions;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<findDayExceptionsResponse> AccessControlInterface.findDayExceptionsAsync(findDayExceptions request) {
            return base.Channel.findDayExceptionsAsync(request);
        }
        public System.Threading.Tasks.Task<findDayExceptionsResponse> findDayExceptionsAsync(string[] dayExceptionIds) {
            findDayExceptions inValue = new findDayExceptions();
            inValue.dayExceptionIds = dayExceptionIds;
            return ((AccessControlInterface)(this)).findDayExceptionsAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        lockResponse AccessControlInterface.@lock(@lock request) {
            return base.Channel.@lock(request);
        }
        public void @lock(string accessPointId) {
            @lock inValue = new @lock();
            inValue.accessPointId = accessPointId;
            lockResponse retVal = ((AccessControlInterface)(this)).@lock(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<lockResponse> AccessControlInterface.lockAsync(@lock request) {
            return base.Channel.lockAsync(request);
        }
        public System.Threading.Tasks.Task<lockResponse> lockAsync(string accessPointId) {
            @lock inValue = new @lock();
            inValue.accessPointId = accessPointId;
            return ((AccessControlInterface)(this)).lockAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        addOrUpdateCardholderResponse AccessControlInterface.addOrUpdateCardholder(addOrUpdateCardholder request) {
            return base.Channel.addOrUpdateCardholder(request);
        }
        public void addOrUpdateCardholder(Cardholder cardholder, DsrEntityEventType cardholderEvent, DsrUUID requestId) {
            addOrUpdateCardholder inValue = new addOrUpdateCardholder();
            inValue.cardholder = cardholder;
            inValue.cardholderEvent = cardholderEvent;
            inValue.requestId = requestId;
            addOrUpdateCardholderResponse retVal = ((AccessControlInterface)(this)).addOrUpdateCardholder(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<addOrUpdateCardholderResponse> AccessControlInterface.addOrUpdateCardholderAsync(addOrUpdateCardholder request) {
            return base.Channel.addOrUpdateCardholderAsync(request);
        }
        public System.Threading.Tasks.Task<addOrUpdateCardholderResponse> addOrUpdateCardholderAsync(Cardholder cardholder, DsrEntityEventType cardholderEvent, DsrUUID requestId) {
            addOrUpdateCardholder inValue = new addOrUpdateCardholder();
            inValue.cardholder = cardholder;
            inValue.cardholderEvent = cardholderEvent;
            inValue.requestId = requestId;
            return ((AccessControlInterface)(this)).addOrUpdateCardholderAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDayPeriodIdsResponse AccessControlInterface.getDayPeriodIds(getDayPeriodIds request) {
            return base.Channel.getDayPeriodIds(request);
        }
        public string[] getDayPeriodIds() {
            getDayPeriodIds inValue = new getDayPeriodIds();
            getDayPeriodIdsResponse retVal = ((AccessControlInterface)(this)).getDayPeriodIds(inValue);
            return retVal.entity;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getDayPeriodIdsResponse> AccessControlInterface.getDayPeriodIdsAsync(getDayPeriodIds request) {
            return base.Channel.getDayPeriodIdsAsync(request);
        }
        public System.Threading.Tasks.Task<getDayPeriodIdsResponse> getDayPeriodIdsAsync() {
            getDayPeriodIds inValue = new getDayPeriodIds();
            return ((AccessControlInterface)(this)).getDayPeriodIdsAsync(inValue);
        }
    }
}
