/*
 * Groups a name with a list of door selections and a list of time periods. Each DoorSelections
 * pairs a door Id with a DoorTimeZoneMode, and each DatePair holds a start and stop time.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;


namespace ProtectorNet.Obsidian.Features.OpenAI.DTO;

   public class OpenAIAddDoorOTR
   {
      public string Name { get; set; } = default!;
      public List<DoorSelections> Doors { get; set; } = default!;
      public List<DatePair> Dates { get; set; } = default!;

   }
   public class DatePair
   {
      public DateTime StartTime { get; set; }
      public DateTime StopTime { get; set; }
   }

   public class DoorSelections
   {
      public int Id { get; set; }
      public DoorTimeZoneMode Mode { get; set; }
   }
