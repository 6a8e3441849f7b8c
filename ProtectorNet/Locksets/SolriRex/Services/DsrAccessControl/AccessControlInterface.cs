namespace ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://xml.assaabloy.com/dsr/2.0", ConfigurationName="AccessControlInterface")]
public interface AccessControlInterface
{
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyDayExceptionGroupRequest" +
        "", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyDayExceptionGroupResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyDayExceptionGroup/Fault/Doo" +
        "rServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyDayExceptionGroupResponse modifyDayExceptionGroup(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyDayExceptionGroup request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyDayExceptionGroupRequest" +
        "", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyDayExceptionGroupResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyDayExceptionGroupResponse> modifyDayExceptionGroupAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyDayExceptionGroup request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findSchedulesRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findSchedulesResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findSchedules/Fault/DoorServiceRou" +
        "terException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="schedules")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findSchedulesResponse findSchedules(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findSchedules request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findSchedulesRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findSchedulesResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findSchedulesResponse> findSchedulesAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findSchedules request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeScheduleRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeScheduleResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeSchedule/Fault/DoorServ" +
        "iceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeScheduleResponse removeSchedule(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeSchedule request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeScheduleRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeScheduleResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeScheduleResponse> removeScheduleAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeSchedule request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayPeriodFromScheduleRe" +
        "quest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayPeriodFromScheduleResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayPeriodFromSchedule/F" +
        "ault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayPeriodFromScheduleResponse removeDayPeriodFromSchedule(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayPeriodFromSchedule request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayPeriodFromScheduleRe" +
        "quest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayPeriodFromScheduleResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayPeriodFromScheduleResponse> removeDayPeriodFromScheduleAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayPeriodFromSchedule request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAccessPointModeRequ" +
        "est", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAccessPointModeResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAccessPointMode/Fa" +
        "ult/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeAccessPointModeResponse removeAccessPointMode(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeAccessPointMode request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAccessPointModeRequ" +
        "est", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAccessPointModeResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeAccessPointModeResponse> removeAccessPointModeAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeAccessPointMode request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/pulseOpenRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/pulseOpenResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/pulseOpen/Fault/DoorServiceRout" +
        "erException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.pulseOpenResponse pulseOpen(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.pulseOpen request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/pulseOpenRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/pulseOpenResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.pulseOpenResponse> pulseOpenAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.pulseOpen request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyDayPeriodRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyDayPeriodResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyDayPeriod/Fault/DoorServ" +
        "iceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyDayPeriodResponse modifyDayPeriod(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyDayPeriod request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyDayPeriodRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyDayPeriodResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyDayPeriodResponse> modifyDayPeriodAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyDayPeriod request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/setDateTimeRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/setDateTimeResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/setDateTime/Fault/DoorServi" +
        "ceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.setDateTimeResponse setDateTime(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.setDateTime request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/setDateTimeRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/setDateTimeResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.setDateTimeResponse> setDateTimeAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.setDateTime request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findAuthorizationsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findAuthorizationsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findAuthorizations/Fault/Doo" +
        "rServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="authorizations")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findAuthorizationsResponse findAuthorizations(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findAuthorizations request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findAuthorizationsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findAuthorizationsResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findAuthorizationsResponse> findAuthorizationsAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findAuthorizations request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAccessPointsFromAuthor" +
        "izationRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAccessPointsFromAuthorizationResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAccessPointsFromAutho" +
        "rization/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeAccessPointsFromAuthorizationResponse removeAccessPointsFromAuthorization(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeAccessPointsFromAuthorization request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAccessPointsFromAuthor" +
        "izationRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAccessPointsFromAuthorizationResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeAccessPointsFromAuthorizationResponse> removeAccessPointsFromAuthorizationAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeAccessPointsFromAuthorization request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAuthorizationRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAuthorizationResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAuthorization/Fault/D" +
        "oorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeAuthorizationResponse removeAuthorization(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeAuthorization request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAuthorizationRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAuthorizationResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeAuthorizationResponse> removeAuthorizationAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeAuthorization request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addAuthorizationRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addAuthorizationResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addAuthorization/Fault/Do" +
        "orServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addAuthorizationResponse addAuthorization(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addAuthorization request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addAuthorizationRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addAuthorizationResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addAuthorizationResponse> addAuthorizationAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addAuthorization request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayExceptionToDayExceptio" +
        "nGroupRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayExceptionToDayExceptionGroupResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayExceptionToDayExce" +
        "ptionGroup/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayExceptionToDayExceptionGroupResponse addDayExceptionToDayExceptionGroup(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayExceptionToDayExceptionGroup request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayExceptionToDayExceptio" +
        "nGroupRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayExceptionToDayExceptionGroupResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayExceptionToDayExceptionGroupResponse> addDayExceptionToDayExceptionGroupAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayExceptionToDayExceptionGroup request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getLogsByDateRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getLogsByDateResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getLogsByDate/Fault/DoorSer" +
        "viceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="logEntry")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getLogsByDateResponse getLogsByDate(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getLogsByDate request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getLogsByDateRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getLogsByDateResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getLogsByDateResponse> getLogsByDateAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getLogsByDate request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getNewLogsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getNewLogsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getNewLogs/Fault/DoorServic" +
        "eRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="logEntry")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getNewLogsResponse getNewLogs(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getNewLogs request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getNewLogsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getNewLogsResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getNewLogsResponse> getNewLogsAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getNewLogs request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyAccessPointModeRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyAccessPointModeResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyAccessPointMode/Fa" +
        "ult/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyAccessPointModeResponse modifyAccessPointMode(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyAccessPointMode request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyAccessPointModeRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyAccessPointModeResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyAccessPointModeResponse> modifyAccessPointModeAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyAccessPointMode request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findDayExceptionGroupsReques" +
        "t", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findDayExceptionGroupsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findDayExceptionGroups/F" +
        "ault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="dayExceptionGroups")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findDayExceptionGroupsResponse findDayExceptionGroups(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findDayExceptionGroups request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findDayExceptionGroupsReques" +
        "t", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findDayExceptionGroupsResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findDayExceptionGroupsResponse> findDayExceptionGroupsAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findDayExceptionGroups request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayExceptionRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayExceptionResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayException/Fault" +
        "/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayExceptionResponse removeDayException(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayException request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayExceptionRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayExceptionResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayExceptionResponse> removeDayExceptionAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayException request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findDayPeriodsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findDayPeriodsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findDayPeriods/Fault/D" +
        "oorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="dayPeriods")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findDayPeriodsResponse findDayPeriods(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findDayPeriods request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findDayPeriodsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findDayPeriodsResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findDayPeriodsResponse> findDayPeriodsAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findDayPeriods request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findAccessPointModesRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findAccessPointModesResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findAccessPointModes/F" +
        "ault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="accessPointModes")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findAccessPointModesResponse findAccessPointModes(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findAccessPointModes request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findAccessPointModesRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findAccessPointModesResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findAccessPointModesResponse> findAccessPointModesAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findAccessPointModes request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/deleteAllOrphanEntitiesRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/deleteAllOrphanEntitiesResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/deleteAllOrphanEntities" +
        "/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.deleteAllOrphanEntitiesResponse deleteAllOrphanEntities(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.deleteAllOrphanEntities request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/deleteAllOrphanEntitiesRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/deleteAllOrphanEntitiesResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.deleteAllOrphanEntitiesResponse> deleteAllOrphanEntitiesAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.deleteAllOrphanEntities request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/setAuthorizationTypeForAuth" +
        "orizationRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/setAuthorizationTypeForAuthorizationResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/setAuthorizationTypeForAutho" +
        "rization/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.setAuthorizationTypeForAuthorizationResponse setAuthorizationTypeForAuthorization(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.setAuthorizationTypeForAuthorization request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/setAuthorizationTypeForAuth" +
        "orizationRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/setAuthorizationTypeForAuthorizationResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.setAuthorizationTypeForAuthorizationResponse> setAuthorizationTypeForAuthorizationAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.setAuthorizationTypeForAuthorization request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/setNewScheduleInAuthorizati" +
        "onRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/setNewScheduleInAuthorizationResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/setNewScheduleInAuthori" +
        "zation/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.setNewScheduleInAuthorizationResponse setNewScheduleInAuthorization(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.setNewScheduleInAuthorization request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/setNewScheduleInAuthorizati" +
        "onRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/setNewScheduleInAuthorizationResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.setNewScheduleInAuthorizationResponse> setNewScheduleInAuthorizationAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.setNewScheduleInAuthorization request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getEntityIdCountForAccessPoi" +
        "ntRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getEntityIdCountForAccessPointResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getEntityIdCountForAccessPoint" +
        "/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="count")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getEntityIdCountForAccessPointResponse getEntityIdCountForAccessPoint(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getEntityIdCountForAccessPoint request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getEntityIdCountForAccessPoi" +
        "ntRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getEntityIdCountForAccessPointResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getEntityIdCountForAccessPointResponse> getEntityIdCountForAccessPointAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getEntityIdCountForAccessPoint request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findUsersRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findUsersResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findUsers/Fault/Doo" +
        "rServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="users")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findUsersResponse findUsers(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findUsers request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findUsersRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findUsersResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findUsersResponse> findUsersAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findUsers request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/deviceSpecificCommandRequest" +
        "", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/deviceSpecificCommandRespons" +
        "e")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/deviceSpecificCommand/Fault/Doo" +
        "rServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.deviceSpecificCommandResponse deviceSpecificCommand(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.deviceSpecificCommand request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/deviceSpecificCommandRequest" +
        "", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/deviceSpecificCommandRespons" +
        "e")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.deviceSpecificCommandResponse> deviceSpecificCommandAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.deviceSpecificCommand request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/reloadAccessPointProvisioni" +
        "ngDataRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/reloadAccessPointProvisioningDataResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/reloadAccessPointProvisio" +
        "ningData/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.reloadAccessPointProvisioningDataResponse reloadAccessPointProvisioningData(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.reloadAccessPointProvisioningData request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/reloadAccessPointProvisioni" +
        "ngDataRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/reloadAccessPointProvisioningDataResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.reloadAccessPointProvisioningDataResponse> reloadAccessPointProvisioningDataAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.reloadAccessPointProvisioningData request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeUsersFromAuthorization" +
        "Request", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeUsersFromAuthorizationResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeUsersFromAuthorizati" +
        "on/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeUsersFromAuthorizationResponse removeUsersFromAuthorization(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeUsersFromAuthorization request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeUsersFromAuthorization" +
        "Request", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeUsersFromAuthorizationResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeUsersFromAuthorizationResponse> removeUsersFromAuthorizationAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeUsersFromAuthorization request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayPeriodRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayPeriodResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayPeriod/Fault" +
        "/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayPeriodResponse removeDayPeriod(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayPeriod request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayPeriodRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayPeriodResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayPeriodResponse> removeDayPeriodAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayPeriod request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/unlockRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/unlockResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/unlock/Fault/Doo" +
        "rServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.unlockResponse unlock(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.unlock request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/unlockRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/unlockResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.unlockResponse> unlockAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.unlock request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayExceptionGroupFrom" +
        "ScheduleRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayExceptionGroupFromScheduleResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayExceptionGroupFro" +
        "mSchedule/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayExceptionGroupFromScheduleResponse removeDayExceptionGroupFromSchedule(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayExceptionGroupFromSchedule request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayExceptionGroupFrom" +
        "ScheduleRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayExceptionGroupFromScheduleResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayExceptionGroupFromScheduleResponse> removeDayExceptionGroupFromScheduleAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayExceptionGroupFromSchedule request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDateTimeRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDateTimeResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDateTime/Fault/Door" +
        "ServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getDateTimeResponse getDateTime(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getDateTime request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDateTimeRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDateTimeResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getDateTimeResponse> getDateTimeAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getDateTime request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findEntityIdsForAccessPoint" +
        "Request", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findEntityIdsForAccessPointResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findEntityIdsForAccessPoin" +
        "t/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="entity")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findEntityIdsForAccessPointResponse findEntityIdsForAccessPoint(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findEntityIdsForAccessPoint request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findEntityIdsForAccessPoint" +
        "Request", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findEntityIdsForAccessPointResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findEntityIdsForAccessPointResponse> findEntityIdsForAccessPointAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findEntityIdsForAccessPoint request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getAuthorizationIdsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getAuthorizationIdsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getAuthorizationIds/Fau" +
        "lt/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="entity")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getAuthorizationIdsResponse getAuthorizationIds(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getAuthorizationIds request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getAuthorizationIdsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getAuthorizationIdsResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getAuthorizationIdsResponse> getAuthorizationIdsAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getAuthorizationIds request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayPeriodToScheduleReque" +
        "st", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayPeriodToScheduleResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayPeriodToSchedule/Faul" +
        "t/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayPeriodToScheduleResponse addDayPeriodToSchedule(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayPeriodToSchedule request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayPeriodToScheduleReque" +
        "st", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayPeriodToScheduleResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayPeriodToScheduleResponse> addDayPeriodToScheduleAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayPeriodToSchedule request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addUsersToAuthorizationRequ" +
        "est", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addUsersToAuthorizationResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addUsersToAuthorizatio" +
        "n/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addUsersToAuthorizationResponse addUsersToAuthorization(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addUsersToAuthorization request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addUsersToAuthorizationRequ" +
        "est", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addUsersToAuthorizationResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addUsersToAuthorizationResponse> addUsersToAuthorizationAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addUsersToAuthorization request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addAccessPointModeRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addAccessPointModeResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addAccessPointMode/Faul" +
        "t/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addAccessPointModeResponse addAccessPointMode(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addAccessPointMode request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addAccessPointModeRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addAccessPointModeResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addAccessPointModeResponse> addAccessPointModeAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addAccessPointMode request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayPeriodRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayPeriodResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayPeriod/Fault/" +
        "DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayPeriodResponse addDayPeriod(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayPeriod request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayPeriodRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayPeriodResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayPeriodResponse> addDayPeriodAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayPeriod request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDayExceptionIdsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDayExceptionIdsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDayExceptionIds/F" +
        "ault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="entity")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getDayExceptionIdsResponse getDayExceptionIds(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getDayExceptionIds request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDayExceptionIdsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDayExceptionIdsResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getDayExceptionIdsResponse> getDayExceptionIdsAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getDayExceptionIds request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayExceptionGroupRequest" +
        "", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayExceptionGroupRespons" +
        "e")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayExceptionGroup/Faul" +
        "t/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayExceptionGroupResponse addDayExceptionGroup(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayExceptionGroup request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayExceptionGroupRequest" +
        "", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayExceptionGroupRespons" +
        "e")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayExceptionGroupResponse> addDayExceptionGroupAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayExceptionGroup request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getUserIdsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getUserIdsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getUserIds/Fault/D" +
        "oorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="entity")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getUserIdsResponse getUserIds(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getUserIds request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getUserIdsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getUserIdsResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getUserIdsResponse> getUserIdsAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getUserIds request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyDayExceptionRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyDayExceptionResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyDayException/Faul" +
        "t/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyDayExceptionResponse modifyDayException(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyDayException request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyDayExceptionRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyDayExceptionResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyDayExceptionResponse> modifyDayExceptionAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyDayException request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/resetRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/resetResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/reset/Fault/DoorSer" +
        "viceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.resetResponse reset(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.reset request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/resetRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/resetResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.resetResponse> resetAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.reset request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getScheduleIdsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getScheduleIdsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getScheduleIds/Fa" +
        "ult/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="entity")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getScheduleIdsResponse getScheduleIds(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getScheduleIds request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getScheduleIdsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getScheduleIdsResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getScheduleIdsResponse> getScheduleIdsAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getScheduleIds request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAllAuthorizationsFrom" +
        "AccessPointRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAllAuthorizationsFromAccessPointResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAllAuthorizat" +
        "ionsFromAccessPoint/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeAllAuthorizationsFromAccessPointResponse removeAllAuthorizationsFromAccessPoint(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeAllAuthorizationsFromAccessPoint request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAllAuthorizationsFrom" +
        "AccessPointRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeAllAuthorizationsFromAccessPointResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeAllAuthorizationsFromAccessPointResponse> removeAllAuthorizationsFromAccessPointAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeAllAuthorizationsFromAccessPoint request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayExceptionFromDayEx" +
        "ceptionGroupRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayExceptionFromDayExceptionGroupResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayExceptionFro" +
        "mDayExceptionGroup/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayExceptionFromDayExceptionGroupResponse removeDayExceptionFromDayExceptionGroup(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayExceptionFromDayExceptionGroup request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayExceptionFromDayEx" +
        "ceptionGroupRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayExceptionFromDayExceptionGroupResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayExceptionFromDayExceptionGroupResponse> removeDayExceptionFromDayExceptionGroupAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayExceptionFromDayExceptionGroup request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getAccessPointModeIdsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getAccessPointModeIdsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getAccessPointModeIds/" +
        "Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="entity")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getAccessPointModeIdsResponse getAccessPointModeIds(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getAccessPointModeIds request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getAccessPointModeIdsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getAccessPointModeIdsResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getAccessPointModeIdsResponse> getAccessPointModeIdsAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getAccessPointModeIds request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addAccessPointsToAuthorizat" +
        "ionRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addAccessPointsToAuthorizationResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addAccessPointsToAutho" +
        "rization/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addAccessPointsToAuthorizationResponse addAccessPointsToAuthorization(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addAccessPointsToAuthorization request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addAccessPointsToAuthorizat" +
        "ionRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addAccessPointsToAuthorizationResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addAccessPointsToAuthorizationResponse> addAccessPointsToAuthorizationAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addAccessPointsToAuthorization request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyScheduleRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyScheduleResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifySchedule/Fault" +
        "/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyScheduleResponse modifySchedule(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifySchedule request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyScheduleRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyScheduleResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyScheduleResponse> modifyScheduleAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifySchedule request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeUserCascadingRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeUserCascadingResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeUserCascading/Faul" +
        "t/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeUserCascadingResponse removeUserCascading(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeUserCascading request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeUserCascadingRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeUserCascadingResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeUserCascadingResponse> removeUserCascadingAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeUserCascading request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addUserRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addUserResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addUser/Fault/DoorSer" +
        "viceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addUserResponse addUser(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addUser request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addUserRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addUserResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addUserResponse> addUserAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addUser request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayExceptionGroupToSchedule" +
        "Request", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayExceptionGroupToScheduleResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayExceptionGroupTo" +
        "Schedule/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayExceptionGroupToScheduleResponse addDayExceptionGroupToSchedule(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayExceptionGroupToSchedule request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayExceptionGroupToSchedule" +
        "Request", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayExceptionGroupToScheduleResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayExceptionGroupToScheduleResponse> addDayExceptionGroupToScheduleAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayExceptionGroupToSchedule request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/clearAllRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/clearAllResponse")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.clearAllResponse clearAll(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.clearAll request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/clearAllRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/clearAllResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.clearAllResponse> clearAllAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.clearAll request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addScheduleRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addScheduleResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addSchedule/Fault/Doo" +
        "rServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addScheduleResponse addSchedule(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addSchedule request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addScheduleRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addScheduleResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addScheduleResponse> addScheduleAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addSchedule request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDayExceptionGroupIdsReque" +
        "st", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDayExceptionGroupIdsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDayExceptionGroupId" +
        "s/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="entity")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getDayExceptionGroupIdsResponse getDayExceptionGroupIds(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getDayExceptionGroupIds request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDayExceptionGroupIdsReque" +
        "st", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDayExceptionGroupIdsResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getDayExceptionGroupIdsResponse> getDayExceptionGroupIdsAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getDayExceptionGroupIds request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayExceptionGroupRequ" +
        "est", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayExceptionGroupResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayExceptionGroup" +
        "/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayExceptionGroupResponse removeDayExceptionGroup(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayExceptionGroup request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayExceptionGroupRequ" +
        "est", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeDayExceptionGroupResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayExceptionGroupResponse> removeDayExceptionGroupAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeDayExceptionGroup request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyUserRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyUserResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyUser/Fault/D" +
        "oorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyUserResponse modifyUser(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyUser request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyUserRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyUserResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyUserResponse> modifyUserAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyUser request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayExceptionRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayExceptionResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayException/Faul" +
        "t/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayExceptionResponse addDayException(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayException request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayExceptionRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addDayExceptionResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayExceptionResponse> addDayExceptionAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addDayException request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeUserRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeUserResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeUser/Fault/Do" +
        "orServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeUserResponse removeUser(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeUser request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeUserRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/removeUserResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeUserResponse> removeUserAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.removeUser request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/uploadBulkProvisioningDataFi" +
        "leRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/uploadBulkProvisionin" +
        "gDataFileResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/uploadBulkProvisionin" +
        "gDataFile/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.uploadBulkProvisioningDataFileResponse uploadBulkProvisioningDataFile(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.uploadBulkProvisioningDataFile request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/uploadBulkProvisioningDataFi" +
        "leRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/uploadBulkProvisionin" +
        "gDataFileResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.uploadBulkProvisioningDataFileResponse> uploadBulkProvisioningDataFileAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.uploadBulkProvisioningDataFile request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyAuthorizationRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyAuthorizationResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyAuthorization/" +
        "Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyAuthorizationResponse modifyAuthorization(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyAuthorization request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyAuthorizationRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/modifyAuthorizationResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyAuthorizationResponse> modifyAuthorizationAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.modifyAuthorization request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findDayExceptionsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findDayExceptionsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findDayExceptions/" +
        "Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="dayExceptions")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findDayExceptionsResponse findDayExceptions(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findDayExceptions request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findDayExceptionsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/findDayExceptionsResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findDayExceptionsResponse> findDayExceptionsAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.findDayExceptions request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/lockRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/lockResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/lock/Fault/DoorServic" +
        "eRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.lockResponse @lock(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.@lock request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/lockRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/lockResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.lockResponse> lockAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.@lock request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addOrUpdateCardholderReque" +
        "st", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addOrUpdateCardholderRespon" +
        "se")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addOrUpdateCardhold" +
        "er/Fault/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addOrUpdateCardholderResponse addOrUpdateCardholder(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addOrUpdateCardholder request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addOrUpdateCardholderReque" +
        "st", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/addOrUpdateCardholderRespon" +
        "se")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addOrUpdateCardholderResponse> addOrUpdateCardholderAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.addOrUpdateCardholder request);

    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDayPeriodIdsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDayPeriodIdsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.xml.assaabloy.com.dsr._2._01.DoorServiceRouterException), Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDayPeriodIds/Faul" +
        "t/DoorServiceRouterException", Name="DoorServiceRouterException")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Entity))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="entity")]
    ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getDayPeriodIdsResponse getDayPeriodIds(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getDayPeriodIds request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDayPeriodIdsRequest", ReplyAction="http://xml.assaabloy.com/dsr/2.0/AccessControlInterface/getDayPeriodIdsResponse")]
    System.Threading.Tasks.Task<ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getDayPeriodIdsResponse> getDayPeriodIdsAsync(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.getDayPeriodIds request);
}
