using ProtectorNet.CommonActors;
using System.Collections.Concurrent;

namespace ProtectorNet.Controllers;

/// <summary>
/// Temporary implemntation of Panel Type Tracker, strays from the interface since we intent to provide
/// faster lookups that dont require a database lookup
/// </summary>
public class PanelTypeTracker : IPanelTypeTracker
{
	#region Properties

	/// <summary>
	/// Keyed by panel id and endpoint together, so one panel id at two endpoints gives two entries.
	/// Example: panel 7 at endpoint A has the key "7.A".
	/// </summary>
	private readonly ConcurrentDictionary<string, FirmwareDeviceType> storage = new();
	/// <summary>
	/// The MAC address stored with each panel, under the same key.
	/// </summary>
	private readonly ConcurrentDictionary<string, string> macAddresses = new();

	#endregion

	#region Methods

	public void ClearValue(string endpoint, uint panelId)
	{
		var uid = GetUniqueId(endpoint, panelId);
		// Removing an absent key does nothing.
		storage.TryRemove(uid, out _);
		macAddresses.TryRemove(uid, out _);
	}

	/// <summary>
	/// Returns the existing Panel type for the endpoint specified
	/// </summary>
	/// <param name="endpoint"></param>
	/// <param name="panelId"></param>
	public FirmwareDeviceType? GetPanelType(string endpoint, uint panelId)
	{
		var uId = GetUniqueId(endpoint, panelId);
		if(storage.TryGetValue(uId, out var result)) return result;

		return null;
	}

	/// <summary>
	/// Stores the specified panel value
	/// </summary>
	/// <param name="firmwareType">Panel Type</param>
	public void StorePanelInfo(FirmwareDeviceType firmwareType, string endpoint, uint panelId, string macAddress)
	{
		var uId = GetUniqueId(endpoint, panelId);
		// Replaces any type already stored for the same endpoint and panel id.
		storage.AddOrUpdate(uId, firmwareType, (uId, fdt) => { return firmwareType; });
		macAddresses[uId] = macAddress;
	}

	/// <summary>
	/// Returns the MAC address stored for the endpoint and panel id, or null.
	/// </summary>
	public string GetPanelMacAddress(string endpoint, uint panelId)
	{
		return macAddresses.TryGetValue(GetUniqueId(endpoint, panelId), out var macAddress) ? macAddress : null;
	}

	private string GetUniqueId(string endpoint, uint panelId) { return $"{panelId}.{endpoint}"; }

	#endregion
}
