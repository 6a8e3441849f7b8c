/*
 * Stand-in for an ASSA ABLOY DSR (Door Service Router) server: the SOAP operations of its
 * AccessControl and Management interfaces that the web server's DSR link (071) calls. It keeps the
 * users, credentials, schedules, day periods, day exceptions and their groups, authorizations and
 * access point modes it is sent (each under an id it gives), the access points it is given at start
 * (unconfirmed until the web server adds them), the callback URLs registered with it, and the log
 * entries it is told to make, which getNewLogs hands out once and getLogsByDate by date.
 */

using System.Reflection;
using AC = ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using MG = ProtectorNet.Locksets.SolriRex.Services.DsrManagement;

namespace ProtectorNet.Stubs.DsrStandIn;

public class StandInDsr
{
    private readonly Dictionary<string, AC.Entity> _entities = new();
    private readonly List<MG.AccessPoint> _accessPoints = new();
    private readonly List<string> _callbacks = new();
    private readonly List<(string AccessPointId, AC.LogEntry Entry)> _logs = new();
    private readonly HashSet<AC.LogEntry> _fetched = new();
    private readonly TextWriter _out;

    public StandInDsr(IEnumerable<(string Serial, string Type)> accessPoints, TextWriter output)
    {
        _out = output;
        foreach (var (serial, type) in accessPoints)
            _accessPoints.Add(new MG.AccessPoint
            {
                id = Guid.NewGuid().ToString(), serialNumber = serial, online = true, lastSeen = DateTime.UtcNow,
                accessPointType = new MG.AccessPointType { id = type },
                // A battery lock's state as it reports it: locked, door closed, 6 V from its batteries.
                accessPointAttributes = new[] { (MG.AccessPointAttribute.LOCK_STATE, "LOCKED"), (MG.AccessPointAttribute.DOOR_STATE, "CLOSED"),
                    (MG.AccessPointAttribute.INPUT_VOLTAGE, "6.0"), (MG.AccessPointAttribute.BATTERY_LEVEL, "6.0") }
                    .Select(a => new MG.AccessPointAttributeValue { name = a.Item1, Value = a.Item2 }).ToArray(),
            });
    }

    public IReadOnlyList<string> Callbacks { get { lock (this) return _callbacks.ToList(); } }
    public IReadOnlyList<MG.AccessPoint> AccessPoints { get { lock (this) return _accessPoints.ToList(); } }
    public IReadOnlyList<AC.Entity> Entities { get { lock (this) return _entities.Values.ToList(); } }

    /// <summary>Answers one operation: its reply contract, filled from what the server keeps.</summary>
    public object Handle(object request)
    {
        lock (this)
        {
            var name = request.GetType().Name;
            var reply = Activator.CreateInstance(request.GetType().Assembly.GetType(request.GetType().FullName + "Response")
                ?? throw new InvalidOperationException($"{name} has no reply"))!;
            _out.WriteLine($"< {name}");
            switch (name)
            {
                case "listAllAccessPoints": case "listAccessPoints":
                    Set(reply, _accessPoints.ToArray()); break;
                case "addAndConfirmAccessPoint":
                    var added = AccessPointBySerial(Get<string>(request, "serialNumber"));
                    added.confirmed = true;
                    added.accessPointType = new MG.AccessPointType { id = Get<string>(request, "doorTypeId") };
                    Set(reply, added.id); break;
                case "confirmAccessPoint":
                    AccessPoint(Get<string>(request, "accessPointId")).confirmed = Get<bool>(request, "confirmed"); break;
                case "removeAccessPoint": case "clearAccessPoint":
                    var cleared = AccessPoint(Get<string>(request, "accessPointId"));
                    cleared.confirmed = name == "clearAccessPoint" && cleared.confirmed; break;
                case "findAccessPointBySerialNumber":
                    Set(reply, new MG.accessPointBySerialNumber { accessPoint = AccessPointBySerial(Get<string>(request, "serialNumber")) }); break;
                case "getAccessPointStatus":
                    Set(reply, new MG.accessPointStatus { accessPoint = AccessPoint(Get<string>(request, "accessPointId")) }); break;
                case "listCallbackEndpoints":
                    Set(reply, _callbacks.Select(url => new MG.CallbackEndpoint { url = url }).ToArray()); break;
                case "registerCallback":
                    var url = Get<string>(request, "callbackURL");
                    if (!_callbacks.Contains(url)) _callbacks.Add(url); break;
                case "unRegisterCallback":
                    _callbacks.Remove(Get<string>(request, "callbackURL")); break;
                case "addDayExceptionGroupToSchedule":
                    var schedule = Find<AC.Schedule>(Get<string>(request, "scheduleId"));
                    schedule.dayExceptionGroupIds = (schedule.dayExceptionGroupIds ?? Array.Empty<string>()).Append(Get<string>(request, "dayExceptionGroupId")).Distinct().ToArray(); break;
                case "addUsersToAuthorization": case "removeUsersFromAuthorization":
                    var authorization = Find<AC.Authorization>(Get<string>(request, "authorizationId"));
                    authorization.userId = Change(authorization.userId, Get<string[]>(request, "userId"), name.StartsWith("add")); break;
                case "addAccessPointsToAuthorization": case "removeAccessPointsFromAuthorization":
                    var withDoors = Find<AC.Authorization>(Get<string>(request, "authorizationId"));
                    withDoors.accessPointId = Change(withDoors.accessPointId, Get<string[]>(request, "accessPointId"), name.StartsWith("add")); break;
                case "removeUserCascading":
                    var userId = Get<string>(request, "userId");
                    _entities.Remove(userId);
                    foreach (var a in _entities.Values.OfType<AC.Authorization>()) a.userId = Change(a.userId, new[] { userId }, false); break;
                case "getNewLogs":
                    var fresh = LogsOf(Get<string>(request, "accessPointId")).Where(e => _fetched.Add(e)).ToArray();
                    Set(reply, fresh); break;
                case "getLogsByDate":
                    Set(reply, LogsOf(Get<string>(request, "accessPointId")).ToArray()); break;
                case "deleteAllOrphanEntities": case "lock": case "unlock": case "pulseOpen": case "reset": case "deviceSpecificCommand":
                    break;
                default:
                    Generic(name, request, reply); break;
            }
            return reply;
        }
    }

    /// <summary>A log entry of an access point (by serial number), as the lock would report it.</summary>
    public void MakeLog(string serial, AC.LogCode code, string? userId, AC.LogFamily family = AC.LogFamily.access)
    {
        lock (this)
        {
            var accessPoint = AccessPointBySerial(serial);
            var entry = new AC.LogEntry
            {
                code = code, family = family, timeStamp = DateTime.Now,
                origin = new AC.LogOrigin { logOriginType = "ACCESS_POINT", originId = accessPoint.id },
                logData = userId == null ? Array.Empty<AC.LogData>() : new[] { new AC.LogData { name = "userId", value = new AC.CredentialValue { stringValue = userId } } },
            };
            _logs.Add((accessPoint.id, entry));
        }
    }

    /// <summary>add/modify/remove/find/get...Ids of the stored entities, by the operation's name and parts.</summary>
    private void Generic(string name, object request, object reply)
    {
        var parts = request.GetType().GetFields();
        var entity = parts.Select(f => f.GetValue(request)).OfType<AC.Entity>().FirstOrDefault();
        if (name.StartsWith("add") && entity != null)
        {
            entity.id = Guid.NewGuid().ToString();
            _entities[entity.id] = entity;
            Set(reply, entity.id);
        }
        else if (name.StartsWith("modify") && entity != null)
        {
            if (entity.id == null || !_entities.ContainsKey(entity.id)) throw new InvalidOperationException($"no entity {entity.id}");
            _entities[entity.id] = entity;
        }
        else if (name.StartsWith("remove") && parts.Length <= 2 && parts[0].FieldType == typeof(string))
        {
            if (!_entities.Remove((string)parts[0].GetValue(request)!)) throw new InvalidOperationException($"no entity {parts[0].GetValue(request)}");
        }
        else if (name.StartsWith("find") && parts.Length == 1 && parts[0].FieldType == typeof(string[]))
        {
            var ids = (string[]?)parts[0].GetValue(request) ?? Array.Empty<string>();
            var field = reply.GetType().GetFields()[0];
            var type = field.FieldType.GetElementType()!;
            var found = ids.Where(id => id != null && _entities.TryGetValue(id, out var e) && type.IsInstanceOfType(e)).Select(id => _entities[id]).ToArray();
            var array = Array.CreateInstance(type, found.Length);
            Array.Copy(found, array, found.Length);
            field.SetValue(reply, array);
        }
        else if (name.StartsWith("get") && name.EndsWith("Ids"))
        {
            var typeName = name[3..^3];
            Set(reply, _entities.Values.Where(e => e.GetType().Name == typeName).Select(e => e.id).ToArray());
        }
        else
            throw new NotSupportedException($"{name} is not served by the stand-in");
    }

    private T Find<T>(string id) where T : AC.Entity =>
        _entities.TryGetValue(id ?? "", out var e) && e is T t ? t : throw new InvalidOperationException($"no {typeof(T).Name} {id}");

    private MG.AccessPoint AccessPoint(string id) =>
        _accessPoints.FirstOrDefault(e => e.id == id) ?? throw new InvalidOperationException($"no access point {id}");

    private MG.AccessPoint AccessPointBySerial(string serial) =>
        _accessPoints.FirstOrDefault(e => e.serialNumber == serial) ?? throw new InvalidOperationException($"no access point {serial}");

    private IEnumerable<AC.LogEntry> LogsOf(string accessPointId) => _logs.Where(e => e.AccessPointId == accessPointId).Select(e => e.Entry);

    private static string[] Change(string[]? ids, string[] change, bool add) =>
        add ? (ids ?? Array.Empty<string>()).Concat(change).Distinct().ToArray() : (ids ?? Array.Empty<string>()).Except(change).ToArray();

    private static T Get<T>(object request, string part) => (T)request.GetType().GetField(part)!.GetValue(request)!;

    private static void Set(object reply, object value) => reply.GetType().GetFields()[0].SetValue(reply, value);
}
