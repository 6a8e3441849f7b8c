/*
 * Reader events stored as byte-sized bit flags: access results, first card in, triple swipe, and
 * APB soft and hard violations.
 */
namespace ProtectorNet.Linking.Triggers;

using System;

/// <summary>
/// Reader dependencies.
/// </summary>
[Flags]
public enum ReaderTriggers : byte
{
	AccessGranted       = 0x01,
	AccessDenied        = 0x02,
	FirstCardIn         = 0x04,
	TripleSwipe         = 0x08,
	APBSoftViolation    = 0x10,
	APBHardViolation    = 0x20,
}
