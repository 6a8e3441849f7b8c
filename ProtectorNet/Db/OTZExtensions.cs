/*
 * Adds several time spans to a collection in one call, in argument order.
 */
using System.Collections.Generic;

namespace ProtectorNet.Db;


public static class OTZExtensions
{
	public static void AddRange(this ICollection<OutputTimeSpan> collection, params OutputTimeSpan[] data)
	{
		foreach (var item in data)
			collection.Add(item);
	}
}
