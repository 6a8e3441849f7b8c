/*
 * Holds the parsed form of one summary dataset parameter and the zero-filled grid that
 * SummaryReport fills with counts.
 */
using ProtectorNet.Db;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.WebAPI.Controllers.DashboardService
{
	public class SummaryDataset
	{
		/// <summary>
		/// Splits on commas: P: gives pipe-separated partition ids, N: gives a notification type
		/// then state prefixes, any other Name:ids adds device ids under Name.
		/// P:1|2,Door:5,N:Access|Granted yields partitions 1 and 2, door 5, and type Access with
		/// prefix Granted. Null or empty input returns an empty dataset; a repeated device name, a
		/// part without a colon or a non-numeric id throws.
		/// </summary>
		public static SummaryDataset Parse(string dataset)
		{
			var parts = dataset?.Split(",");
			var summaryDataset = new SummaryDataset();
			if (string.IsNullOrEmpty(dataset)) return summaryDataset;
			foreach (var part in parts)
			{
				if (part.StartsWith("P:"))
				{
					summaryDataset.Partitions = part[2..].Split("|").Select(int.Parse).ToList();
				}
				else if (part.StartsWith("N:"))
				{
					var nots = part[2..].Split("|").ToList();
					var type = nots[0].Trim();
					nots.RemoveAt(0);
					// A repeated N: type replaces the earlier list; only the type is trimmed.
					summaryDataset.Notifications[type] = nots;
				}
				else
				{
					var keyVal = part.Split(":");
					summaryDataset.Devices.Add(keyVal[0], keyVal[1].Split("|").Select(int.Parse).ToList());

				}
			}
			return summaryDataset;
		}

		public List<int> Partitions { get; set; } = new List<int>();
		public Dictionary<string, List<int>> Devices { get; set; } = new Dictionary<string, List<int>>();
		public Dictionary<string, List<string>> Notifications { get; set; } = new Dictionary<string, List<string>>();
	}

	public class SummaryReportResponse
	{
		public List<List<int>> Results { get; set; } = new();
		public SummaryReportResponse()
		{

		}

		/// <summary>
		/// Every bucket index exists before counts are written.
		/// </summary>
		public SummaryReportResponse(int datasets, int scale)
		{
			Results = new List<List<int>>();
			for (var n = 0; n < datasets; n++)
				Results.Add(Enumerable.Repeat(0, scale).ToList());
		}
	}

	public class StatisticData
	{
		public int Value { get; set; }
	}

	public class AccessData
	{
		public List<int> AccessGranted { get; set; } = new();
		public List<int> AccessDenied { get; set; } = new();
	}
}
