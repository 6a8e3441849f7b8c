using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using ProtectorNet.MultiTenant.Database;
using System.Xml;

namespace ProtectorNet.Assa.SessionStore;

/// <summary>
/// A class of common methods that can be used to set and 
/// change settings for the dsr gateway and the openings.
/// </summary>
public class CommonLinkerMethods : ICommonLinkers
{

    #region SETMETHODS
    public ITenantDatabaseLocator _databaseLocator;
    public CommonLinkerMethods(ITenantDatabaseLocator databaseLocator)
    {
        _databaseLocator = databaseLocator;
    }

    /// <summary>
    /// Method to change the opening name on the opening or lockset device
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="assaDSR"></param>
    /// <param name="accessPointId"></param>
    /// <param name="name"></param>
    /// <param name="acService"></param>
    /// <returns></returns>
    public async Task<bool> ChangeAccessPointDescription(Guid tenantId, AssaDSR assaDSR, string accessPointId, string name,
        AccessControlInterfaceClient acService)
    {
        using var db = await _databaseLocator.LocateDatabase(tenantId);
        {
            if (assaDSR is null) return false;
            if (acService is null) return false;
            {
                try
                {
                    DeviceSpecificCommandType changeDescription = new DeviceSpecificCommandType()
                    {
                        commandName = "SETCONFIGPARAM",
                        commandPayload = CreateChangeDescriptionXML(name)
                    };

                    deviceSpecificCommandResponse response =
                        await acService.deviceSpecificCommandAsync(accessPointId, changeDescription);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// method to change the time a cylinder will unlock for.
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="assaDSR"></param>
    /// <param name="accessPointId"></param>
    /// <param name="seconds"></param>
    /// <param name="acService"></param>
    /// <returns></returns>
    public async Task<bool> SetUnlockTime(Guid tenantId, AssaDSR assaDSR, string accessPointId, int seconds,
        AccessControlInterfaceClient acService)
    {

            if (seconds == 0) return false;
            var unlockSeconds = Math.DivRem(seconds, 1000, out int remainder);
            if (assaDSR is null) return false;
            if (acService is null) return false;
            {
                try
                {
                    DeviceSpecificCommandType setUnlockTime = new DeviceSpecificCommandType()
                    {
                        commandName = "SETCONFIGPARAM",
                        commandPayload = CreateUnlockTimeXML(unlockSeconds)
                    };

                    deviceSpecificCommandResponse response =
                        await acService.deviceSpecificCommandAsync(accessPointId, setUnlockTime);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        return true;
    }

    /// <summary>
    /// method to change the extended time a cylinder will unlock for.
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="assaDSR"></param>
    /// <param name="accessPointId"></param>
    /// <param name="seconds"></param>
    /// <param name="acService"></param>
    /// <returns></returns>
    public async Task<bool> SetExtendedUnlockTime(Guid tenantId, AssaDSR assaDSR, string accessPointId, int seconds,
        AccessControlInterfaceClient acService)
    {
        if (seconds == 0) return false;
        var unlockSeconds = Math.DivRem(seconds, 1000, out int remainder);
        if (assaDSR is null) return false;
        if (acService is null) return false;
        {
            try
            {
                DeviceSpecificCommandType setUnlockTime = new DeviceSpecificCommandType()
                {
                    commandName = "SETCONFIGPARAM",
                    commandPayload = CreateExtendedUnlockTimeXML(unlockSeconds)
                };

                deviceSpecificCommandResponse response =
                    await acService.deviceSpecificCommandAsync(accessPointId, setUnlockTime);
            }
            catch (Exception)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// method to change the request to exit held time of the device.
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="assaDSR"></param>
    /// <param name="accessPointId"></param>
    /// <param name="seconds"></param>
    /// <param name="acService"></param>
    /// <returns></returns>
    public async Task<bool> SetRexHeldTime(Guid tenantId, AssaDSR assaDSR, string accessPointId, int seconds, AccessControlInterfaceClient acService)
    {
        if (seconds == 0) return false;
        var unlockSeconds = Math.DivRem(seconds, 1000, out int remainder);
        if (assaDSR is null) return false;
        if (acService is null) return false;
        {
            try
            {
                DeviceSpecificCommandType setUnlockTime = new DeviceSpecificCommandType()
                {
                    commandName = "SETCONFIGPARAM",
                    commandPayload = CreateRXHeldTimeXML(unlockSeconds)
                };

                deviceSpecificCommandResponse response =
                    await acService.deviceSpecificCommandAsync(accessPointId, setUnlockTime);
            }
            catch (Exception)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// method to change the door ajar time of the device.
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="assaDSR"></param>
    /// <param name="accessPointId"></param>
    /// <param name="seconds"></param>
    /// <param name="acService"></param>
    /// <returns></returns>
    public async Task<bool> SetDoorAjarTime(Guid tenantId, AssaDSR assaDSR, string accessPointId, int seconds, AccessControlInterfaceClient acService)
    {
        if (seconds == 0) return false;
        var unlockSeconds = Math.DivRem(seconds, 1000, out int remainder);
        if (assaDSR is null) return false;
        if (acService is null) return false;
        {
            try
            {
                DeviceSpecificCommandType setUnlockTime = new DeviceSpecificCommandType()
                {
                    commandName = "SETCONFIGPARAM",
                    commandPayload = CreateDoorAjarTimeXML(unlockSeconds)
                };

                deviceSpecificCommandResponse response =
                    await acService.deviceSpecificCommandAsync(accessPointId, setUnlockTime);
            }
            catch (Exception)
            {
                return false;
            }
        }
        return true;
    }


    /// <summary>
    /// method to change the request to exit held time of the device.
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="assaDSR"></param>
    /// <param name="accessPointId"></param>
    /// <param name="seconds"></param>
    /// <param name="acService"></param>
    /// <returns></returns>
    public async Task<bool> SetRxHeldTime(Guid tenantId, AssaDSR assaDSR, string accessPointId, int seconds, AccessControlInterfaceClient acService)
    {
        if (seconds == 0) return false;
        var unlockSeconds = Math.DivRem(seconds, 1000, out int remainder);
        if (assaDSR is null) return false;
        if (acService is null) return false;
        {
            try
            {
                DeviceSpecificCommandType setUnlockTime = new DeviceSpecificCommandType()
                {
                    commandName = "SETCONFIGPARAM",
                    commandPayload = CreateRXHeldTimeXML(unlockSeconds)
                };

                deviceSpecificCommandResponse response =
                    await acService.deviceSpecificCommandAsync(accessPointId, setUnlockTime);
            }
            catch (Exception)
            {
                return false;
            }
        }
        return true;
    }
    #endregion

    #region XMLGENERATOR
    /// <summary>
    /// This method creates an xml string to be sent to the DSR Control during lockdwon.
    /// </summary>
    /// <param name="lockdown">boolean to determine if lockdown is to be performed or a release.</param>
    /// <returns>XmlElement</returns>
    public XmlElement CreateLockdownXML(bool lockdown)
    {
        XmlDocument xmlDoc = new XmlDocument();
        XmlElement header = xmlDoc.CreateElement("Header");
        XmlElement configuration = xmlDoc.CreateElement("Configuration");
        XmlElement configitem = xmlDoc.CreateElement("configitem");
        XmlElement paramname = xmlDoc.CreateElement("paramname");
        XmlElement paramvalue = xmlDoc.CreateElement("paramvalue");
        XmlAttribute atr = xmlDoc.CreateAttribute("paramtype");
        atr.Value = "BOOL";

        paramvalue.Attributes.Append(atr);
        paramvalue.InnerText = lockdown ? "1" : "0";
        paramname.InnerText = "83";

        configuration.AppendChild(configitem);
        configitem.AppendChild(paramname);
        configitem.AppendChild(paramvalue);
        header.AppendChild(configuration);
        xmlDoc.AppendChild(header);

        return xmlDoc.DocumentElement;
    }

    /// <summary>
    /// This method creates an xml string to be sent to the DSR Control during change description processing
    /// </summary>
    /// <param name="name">name to be supplied to the ASSA DSR</param>
    /// <returns></returns>
    public XmlElement CreateChangeDescriptionXML(string name)
    {
        XmlDocument xmlDoc = new XmlDocument();
        XmlElement header = xmlDoc.CreateElement("Header");
        XmlElement configuration = xmlDoc.CreateElement("Configuration");
        XmlElement configitem = xmlDoc.CreateElement("configitem");
        XmlElement paramname = xmlDoc.CreateElement("paramname");
        XmlElement paramvalue = xmlDoc.CreateElement("paramvalue");
        XmlAttribute atr = xmlDoc.CreateAttribute("paramtype");
        atr.Value = "STRING";

        paramvalue.Attributes.Append(atr);
        paramvalue.InnerText = name ?? "";
        paramname.InnerText = "162";


        configuration.AppendChild(configitem);
        configitem.AppendChild(paramname);
        configitem.AppendChild(paramvalue);
        header.AppendChild(configuration);
        xmlDoc.AppendChild(header);

        return xmlDoc.DocumentElement;
    }

    /// <summary>
    /// creates an xml object to be set to the device for unlock time
    /// commanded to the server.
    /// Param 102
    /// </summary>
    /// <param name="seconds"></param>
    /// <returns></returns>
    public XmlElement CreateUnlockTimeXML(int seconds)
    {
        XmlDocument xmlDoc = new XmlDocument();
        XmlElement header = xmlDoc.CreateElement("Header");
        XmlElement configuration = xmlDoc.CreateElement("Configuration");
        XmlElement configitem = xmlDoc.CreateElement("configitem");
        XmlElement paramname = xmlDoc.CreateElement("paramname");
        XmlElement paramvalue = xmlDoc.CreateElement("paramvalue");
        XmlAttribute atr = xmlDoc.CreateAttribute("paramtype");
        atr.Value = "U8";

        paramvalue.Attributes.Append(atr);
        paramvalue.InnerText = seconds.ToString();
        paramname.InnerText = "102";


        configuration.AppendChild(configitem);
        configitem.AppendChild(paramname);
        configitem.AppendChild(paramvalue);
        header.AppendChild(configuration);
        xmlDoc.AppendChild(header);

        return xmlDoc.DocumentElement;
    }

    /// <summary>
    /// creates an xml object to be set to the device for extended unlock time
    /// commanded to the server.
    /// Param 103
    /// </summary>
    /// <param name="seconds"></param>
    /// <returns></returns>
    public XmlElement CreateExtendedUnlockTimeXML(int seconds)
    {
        XmlDocument xmlDoc = new XmlDocument();
        XmlElement header = xmlDoc.CreateElement("Header");
        XmlElement configuration = xmlDoc.CreateElement("Configuration");
        XmlElement configitem = xmlDoc.CreateElement("configitem");
        XmlElement paramname = xmlDoc.CreateElement("paramname");
        XmlElement paramvalue = xmlDoc.CreateElement("paramvalue");
        XmlAttribute atr = xmlDoc.CreateAttribute("paramtype");
        atr.Value = "U8";

        paramvalue.Attributes.Append(atr);
        paramvalue.InnerText = seconds.ToString();
        paramname.InnerText = "103";


        configuration.AppendChild(configitem);
        configitem.AppendChild(paramname);
        configitem.AppendChild(paramvalue);
        header.AppendChild(configuration);
        xmlDoc.AppendChild(header);

        return xmlDoc.DocumentElement;
    }

    /// <summary>
    /// creates an xml object to be set to the device for door/ajar times
    /// commanded to the server.
    /// Param 104
    /// </summary>
    /// <param name="seconds"></param>
    /// <returns></returns>
    public XmlElement CreateDoorAjarTimeXML(int seconds)
    {
        XmlDocument xmlDoc = new XmlDocument();
        XmlElement header = xmlDoc.CreateElement("Header");
        XmlElement configuration = xmlDoc.CreateElement("Configuration");
        XmlElement configitem = xmlDoc.CreateElement("configitem");
        XmlElement paramname = xmlDoc.CreateElement("paramname");
        XmlElement paramvalue = xmlDoc.CreateElement("paramvalue");
        XmlAttribute atr = xmlDoc.CreateAttribute("paramtype");
        atr.Value = "U8";

        paramvalue.Attributes.Append(atr);
        paramvalue.InnerText = seconds.ToString();
        paramname.InnerText = "104";


        configuration.AppendChild(configitem);
        configitem.AppendChild(paramname);
        configitem.AppendChild(paramvalue);
        header.AppendChild(configuration);
        xmlDoc.AppendChild(header);

        return xmlDoc.DocumentElement;
    }
    /// <summary>
    /// Creates an xml object to be sent to the device for RXHELD TIMEOUT
    /// param 152
    /// </summary>
    /// <param name="seconds"></param>
    /// <returns></returns>
    public XmlElement CreateRXHeldTimeXML(int seconds)
    {
        XmlDocument xmlDoc = new XmlDocument();
        XmlElement header = xmlDoc.CreateElement("Header");
        XmlElement configuration = xmlDoc.CreateElement("Configuration");
        XmlElement configitem = xmlDoc.CreateElement("configitem");
        XmlElement paramname = xmlDoc.CreateElement("paramname");
        XmlElement paramvalue = xmlDoc.CreateElement("paramvalue");
        XmlAttribute atr = xmlDoc.CreateAttribute("paramtype");
        atr.Value = "U8";

        paramvalue.Attributes.Append(atr);
        paramvalue.InnerText = seconds.ToString();
        paramname.InnerText = "152";


        configuration.AppendChild(configitem);
        configitem.AppendChild(paramname);
        configitem.AppendChild(paramvalue);
        header.AppendChild(configuration);
        xmlDoc.AppendChild(header);

        return xmlDoc.DocumentElement;
    }

    #endregion

}
