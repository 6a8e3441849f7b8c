/*
 * Keeps one room's bookings for one date as a 96-bit mask in which bit n-1 stands for quarter-hour
 * slot n. The mask is persisted as two 64-bit fields that the private _slots property joins and
 * splits. Callers turn times into slot numbers or masks with the static helpers, book with On,
 * free with Off, and read state back through the slot lists, the IsOccupied checks or the window
 * search. All helpers share the same numbering, so a mask built from times can be tested directly
 * against Bits.
 */
using ProtectorNet.Db.Visitor.DTOs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.Design;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.Json.Serialization;

namespace ProtectorNet.Db.Visitor
{
	public class Reservation
	{
		/// <summary>
		/// High half of the mask; slots 65 to 96 sit in its lowest 32 bits.
		/// </summary>
		private ulong _upper;
		/// <summary>
		/// Low half of the mask, holding slots 1 to 64.
		/// </summary>
		private ulong _lower;

		public DateOnly Date { get; private set; }

		[NotMapped]
		public IReadOnlyList<Slot> Slots => UInt128ToSlots(new UInt128(_upper, _lower));

		/// <summary>
		/// Read-only view of the joined mask, for testing against masks from TimeToUInt128.
		/// </summary>
		public UInt128 Bits => _slots;

		private UInt128 _slots
		{
			get { return new UInt128(_upper, _lower); }
			set { SplitUInt128(value); }
		}

		/// <summary>
		/// 96 quarter hours make 24 hours, so slot 1 starts at 00:00 and slot 96 at 23:45.
		/// </summary>
		private const int NUM_OF_SLOTS = 96;

		public int RoomId { get; private set; }
		public Room Room { get; private set; }

		/// <summary>
		/// EF Core treats this as a concurrency token, so two saves that both changed the same
		/// reservation's bits do not silently overwrite each other.
		/// </summary>
		[Timestamp]
		public byte[] Version { get; set; }

		private void SplitUInt128(UInt128 value)
		{
			_upper = (ulong)(value >> 64);
			// Keeps only the low 64 bits, so _lower gets bits 0 to 63 and _upper gets the rest.
			_lower = (ulong)(value & ((UInt128)1 << 64) - 1);
		}

		public List<VisitReservation> VisitReservations { get; private set; } = new();
		public List<Visit> Visits { get; private set; } = new();

		public Reservation(int roomId, DateOnly date)
		{
			RoomId = roomId;
			Date = date;
			_upper = 0;
			_lower = 0;
		}

		public Reservation(Room room, DateOnly date)
		{
			Room= room;
			RoomId = room.Id;
			Date = date;
			_upper = 0;
			_lower = 0;
		}

		/// <summary>
		/// The value is taken as a ready-made mask, not as a slot number.
		/// </summary>
		public Reservation(int roomId, DateOnly date, UInt128 slot)
		{
			RoomId = roomId;
			Date = date;
			SplitUInt128(slot);
		}

		public void SetSlots(IEnumerable<Slot> slots)
		{
			// Replaces the whole mask; entries that are not occupied add nothing, so omitted slots
			// become free.
			_slots = SlotsToUInt128(slots.ToArray());
		}

		public IReadOnlyList<Slot> GetAllSlots()
		{
			var slots = new Slot[NUM_OF_SLOTS];
			UInt128 tick = 1;

			for (int i = 0; i < NUM_OF_SLOTS; i++)
			{
				tick = 1;
				tick <<= i;
				var isOccupied = _slots & tick;

				// Slot numbers are 1-based while bit positions are 0-based.
				slots[i] = isOccupied != 0 ? new(i + 1, occupied: true) : new(i + 1, occupied: false);
			}

			return slots;
		}

		public IReadOnlyList<Slot> GetAvailableSlots()
		{
			var slots = new List<Slot>();
			UInt128 tick = 1;

			for (int i = 0; i < NUM_OF_SLOTS; i++)
			{
				tick = 1;
				tick <<= i;
				var isOccupied = _slots & tick;

				if (isOccupied == 0)
					slots.Add(new(i + 1, occupied: false));
			}

			return slots;
		}

		public IReadOnlyList<Slot> GetOccupiedSlots()
		{
			var slots = new List<Slot>();
			UInt128 tick = 1;

			for (int i = 0; i < NUM_OF_SLOTS; i++)
			{
				tick = 1;
				tick <<= i;
				var isOccupied = _slots & tick;

				if (isOccupied != 0)
					slots.Add(new(i + 1, occupied: true));
			}

			return slots;
		}

		private List<IReadOnlyList<Slot>> GetNEmptySlotsWindows(int N)
		{
			var windw = new List<IReadOnlyList<Slot>>();

			UInt128 filter = 1;
			// Sets the N lowest bits, for example N = 4 gives 0b1111, a window over slots 1 to 4.
			filter = (filter << N) - 1;

			ulong range = 1UL << 32;
			ulong idx = 0;
			// The window slides one slot per pass and stops once any of its bits reaches position
			// 96, so every tested window lies within slots 1 to 96.
			while (idx < (ulong)range)
			{
				if ((_slots & filter) == 0)
				{
					// Each free window is recorded as 96 slots, with the window's slots free and
					// all others occupied.
					windw.Add(UInt128ToSlots(~filter));
				}

				filter <<= 1;
				idx = (ulong)(filter >> 64);
			}
			
			return windw;
		}

		public IReadOnlyList<Slot> GetNConsecutiveEmptySlots(int range, TimeOnly start, TimeOnly end)
		{
			// Makes the end exclusive; an end of 00:00 wraps to 23:59 and covers the rest of the
			// day.
			end = end.AddMinutes(-1);
			if (end <= start) return Enumerable.Empty<Slot>().ToArray();

			var s = NthSlot(start);
			var e = NthSlot(end);
			// For 09:00 to 10:00, s is 37 and e is 40, so nos is 4.
			var nos = e - s + 1;

			var windw = GetNEmptySlotsWindows(nos);

			var filtered = windw
				.SkipWhile(a =>
					a.Take(s - 1 - range).Any(b => !b.IsOccupied))
				.TakeWhile(a =>
					a.Skip(s + range).Count(c => !c.IsOccupied) != nos
					);

			// With no matching window, every slot is reported as occupied.
			if (!filtered.Any()) 
            {
				var slots = new List<Slot>();

                for (int i = 0; i < NUM_OF_SLOTS; i++)
						slots.Add(new(i + 1, occupied: true));
				
				return slots;
            }
			// The first free slot of each window is its starting slot.
			return filtered
			.Select(a=>a.SkipWhile(b=>b.IsOccupied).First()).ToArray();
		}

		public bool IsOccupied(TimeOnly time)
		{
			UInt128 times = TimeToUInt128(time);
			// True when any slot in the mask is already booked.
			return (_slots & times) != 0;
		}

		public bool IsOccupied(TimeOnly startTime, TimeOnly endTime)
		{
			UInt128 times = TimeToUInt128(startTime, endTime);
			return (_slots & times) != 0;
		}

		public IReadOnlyList<Slot> Off(int[] slotsToCancel)
		{
			UInt128 numbit = 0;
			foreach (var slot in slotsToCancel)
			{
				// XOR toggles, so a slot number listed twice cancels out and is left unchanged.
				numbit ^= (UInt128)1 << slot - 1;
			}
			_slots &= ~numbit;
			return UInt128ToSlots(numbit);
		}

		public IReadOnlyList<Slot> On(int[] slotsToOn)
		{
			UInt128 numbit = 0;
			foreach (var slot in slotsToOn)
			{
				numbit ^= (UInt128)1 << slot - 1;
			}
			// The check runs before any bit is set, so a request that overlaps an existing booking
			// changes nothing.
			if ((_slots & numbit) != 0)
				throw new InvalidOperationException(ProtectorNet.Lang.VisitManagement.AlreadyReserved);
			_slots |= numbit;
			// The returned list marks only the slots this call booked.
			return UInt128ToSlots(numbit);
		}

		public static int NthSlot(TimeOnly time)
		{
			int curr = 1;

			// Counts the quarter-hour boundaries already passed: 00:00 and 00:14 give slot 1,
			// 00:15 gives 2, and 09:00 (540 minutes) gives 37.
			for (int i = 14; i < time.Hour * 60 + time.Minute; i += 15)
				curr++;

			if (curr > NUM_OF_SLOTS)
				return 0;

			return curr;
		}

		public static UInt128 TimeToUInt128(TimeOnly time)
		{
			var n = NthSlot(time);
			UInt128 slot = 1;
			slot <<= n - 1;
			return slot;
		}

		public static UInt128 TimeToUInt128(TimeOnly startTime, TimeOnly endTime)
		{
			// The end is exclusive, so an end equal to the start becomes earlier than the start
			// and throws.
			endTime = endTime.AddMinutes(-1);
			if (startTime > endTime)
			{
				throw new ArgumentException(ProtectorNet.Lang.VisitManagement.StartTimeShouldEarlierThanEndTime);
			}

			var ns = NthSlot(startTime);
			var ne = NthSlot(endTime);

			UInt128 slot = 1;
			slot <<= ns - 1;
			var init = slot;

			// Each pass rebuilds the run one bit longer: for 09:00 to 10:00, ns is 37 and ne is
			// 40, giving bits 36 to 39.
			for (int i = ns; i < ne; i++)
			{
				slot = init ^ slot << 1;
			}

			return slot;
		}

		public static IReadOnlyList<int> TimeToSlotNumbers(TimeOnly time)
		{
			// Returns the 1-based numbers of the slots the time maps to.
			return UInt128ToSlots(TimeToUInt128(time)).Where(s => s.IsOccupied).Select(s => s.Number).ToList();
		}

		public static IReadOnlyList<int> TimeToSlotNumbers(TimeOnly startTime, TimeOnly endTime)
		{
			return UInt128ToSlots(TimeToUInt128(startTime, endTime)).Where(s => s.IsOccupied).Select(s => s.Number).ToList();
		}

		public static TimeOnly NthSlotToTime(int slot)
		{
			if (slot > NUM_OF_SLOTS || slot < 1)
			{
				throw new ArgumentOutOfRangeException(nameof(slot));
			}

			// For example, slot 37 gives 09:00.
			return TimeOnly.MinValue.AddMinutes(15 * (slot - 1));
		}

		public static Slot[] UInt128ToSlots(UInt128 val)
		{
			var slots = new Slot[NUM_OF_SLOTS];
			UInt128 tick = 1;

			for (int i = 0; i < NUM_OF_SLOTS; i++)
			{
				tick = 1;
				tick <<= i;
				var isOccupied = val & tick;


				slots[i] = isOccupied != 0 ? new(i + 1, occupied: true) : new(i + 1, occupied: false);
			}

			return slots;
		}

		public static int[] UInt128ToNumArray(UInt128 val)
		{
			var slots = new List<int>(NUM_OF_SLOTS);
			UInt128 tick = 1;

			for (int i = 0; i < NUM_OF_SLOTS; i++)
			{
				tick = 1;
				tick <<= i;
				var isOccupied = val & tick;

				if (isOccupied != 0)
					slots.Add(i + 1);
			}

			// Numbers come out in ascending order.
			return slots.ToArray();
		}

		public static UInt128 SlotsToUInt128(Slot[] slots)
		{
			UInt128 slotByte = 0;

			UInt128 temp = 1;

			foreach (var slot in slots)
			{
				if (slot.IsOccupied)
				{
					temp = 1;
					// Slot number n sets bit n-1; unoccupied entries are skipped.
					temp <<= slot.Number - 1;
					slotByte |= temp;
				}	
			}

			return slotByte;
		}

		public static UInt128 MergeBits(UInt128 bits1, UInt128 bits2, int offset)
		{
			//winding left = negative offset
			int abs = Math.Abs(offset);
			var range = 1UL << 32;
			var range2 = 1UL << 31;

			// For a negative offset, each step shifts bits1 down one slot and moves the lowest bit
			// of bits2 into bit 95, the slot-96 position.
			if (offset < 0)
			{
				UInt128 temp = bits2;
				UInt128 temp1 = bits1;
				for (int i = 0; i < abs; i++)
				{

					temp1 >>= 1;
					UInt128 bit = temp & 1;
					temp >>= 1;
					if (bit == 1)
						temp1 |= (UInt128)(range2) << 64;

				}
				return temp1;
			}

			//winding right 

			UInt128 vall = (((UInt128)range << 64) - 1) & bits1;

			UInt128 temp2 = bits2;
			UInt128 throughIdx = (UInt128)range2 << 64;
			// For a positive offset, each step shifts temp2 up one and brings in bit 95 of vall,
			// which then shifts up as well.
			for (int i = 0; i < abs; i++)
			{
				temp2 <<= 1;
				UInt128 bit = throughIdx & vall;
				vall <<= 1;
				if (bit > 0)
					temp2 |= 1;
			}
			return temp2;
		}

		/// <summary>
		/// Reads Room.Id and each VisitReservation's Visit, so those navigations must be loaded
		/// before calling.
		/// </summary>
		public ReservationDTO ToDTO() => new ReservationDTO
		{
			Date = Date,
			Slots = GetAllSlots(),
			RoomId = Room.Id,
            Visits = VisitReservations.Select(v=>v.Visit.ToDTO(true)),
		};
	}
}
