/*
 * Lock schedule entry: a number, one flag per weekday for the days it applies, a start and an end
 * held as whole minute counts, and a passage mode.
 */
using DTO = ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public sealed class LockScheduleDTO {
        public int Number { get; set; }
        public bool Sunday { get; set; }
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public int StartTotalMinutes { get; set; }
        public int EndTotalMinutes { get; set; }
        public PassageModes PassageMode { get; set; }
    }

}
