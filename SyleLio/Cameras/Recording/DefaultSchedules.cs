/*
 * Builds the two default weekly recording schedules for a partition. The first records
 * continuously and the second records on motion, and they differ only in name and mode. Each
 * schedule gets one time span for every day from Sunday to Saturday, and each span covers the
 * whole day. Every call returns new, unsaved objects with a fresh creation time, so storing them
 * and making sure a partition does not get a second copy is left to the caller.
 */
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Db;
using ProtectorNet.Lang;

namespace ProtectorNet.Cameras.Recording
{
    public static class DefaultSchedules
    {
        /// <summary>
        /// Returns a schedule whose seven day spans all use AlwaysRecord, so together they cover
        /// the full week with no gaps.
        /// </summary>
        public static RecordingSchedule CreateAlwaysRecord(int partitionId)
        {
            // CreatedOn and LastUpdated each read UtcNow on their own, so the two values can
            // differ by a tiny amount.
            return new RecordingSchedule
            {
                Name = DefaultNames.RecordingSchedule_AlwaysRecord,
                PartitionId = partitionId,
                CreatedOn = DateTime.UtcNow,
                LastUpdated = DateTime.UtcNow,
                TimeSpans = new List<RecordingTimeSpan>
                {
                    new RecordingTimeSpan
                    {
                        // Only the time of day in StartTime and StopTime matters here, because the
                        // fixed anchor date is shared by every span. The span starts at midnight
                        // and stops 1439 minutes later, at 23:59, which is the last whole minute
                        // of the day. TimeSpanLength is 1440 minutes because it counts that last
                        // minute as well, and 1440 minutes is 24 hours.
                        DayOfWeek = DayOfWeek.Sunday,
                        StartTime = new DateTime(2022, 1, 1),
                        StopTime = new DateTime(2022, 1, 1).AddMinutes(1439),
                        TimeSpanState = RecordingScheduleMode.Always,
                        TimeSpanLength = 1440
                    },
                    new RecordingTimeSpan
                    {
                        DayOfWeek = DayOfWeek.Monday,
                        StartTime = new DateTime(2022, 1, 1),
                        StopTime = new DateTime(2022, 1, 1).AddMinutes(1439),
                        TimeSpanState = RecordingScheduleMode.Always,
                        TimeSpanLength = 1440
                    },
                    new RecordingTimeSpan
                    {
                        DayOfWeek = DayOfWeek.Tuesday,
                        StartTime = new DateTime(2022, 1, 1),
                        StopTime = new DateTime(2022, 1, 1).AddMinutes(1439),
                        TimeSpanState = RecordingScheduleMode.Always,
                        TimeSpanLength = 1440
                    },
                    new RecordingTimeSpan
                    {
                        DayOfWeek = DayOfWeek.Wednesday,
                        StartTime = new DateTime(2022, 1, 1),
                        StopTime = new DateTime(2022, 1, 1).AddMinutes(1439),
                        TimeSpanState = RecordingScheduleMode.Always,
                        TimeSpanLength = 1440
                    },
                    new RecordingTimeSpan
                    {
                        DayOfWeek = DayOfWeek.Thursday,
                        StartTime = new DateTime(2022, 1, 1),
                        StopTime = new DateTime(2022, 1, 1).AddMinutes(1439),
                        TimeSpanState = RecordingScheduleMode.Always,
                        TimeSpanLength = 1440
                    },
                    new RecordingTimeSpan
                    {
                        DayOfWeek = DayOfWeek.Friday,
                        StartTime = new DateTime(2022, 1, 1),
                        StopTime = new DateTime(2022, 1, 1).AddMinutes(1439),
                        TimeSpanState = RecordingScheduleMode.Always,
                        TimeSpanLength = 1440
                    },
                    new RecordingTimeSpan
                    {
                        DayOfWeek = DayOfWeek.Saturday,
                        StartTime = new DateTime(2022, 1, 1),
                        StopTime = new DateTime(2022, 1, 1).AddMinutes(1439),
                        TimeSpanState = RecordingScheduleMode.Always,
                        TimeSpanLength = 1440
                    }
                }
            };
        }

        /// <summary>
        /// Same layout as CreateAlwaysRecord, but the name comes from RecordOnMotion and every day
        /// uses the RecordOnMotion mode.
        /// </summary>
        public static RecordingSchedule CreateRecordOnMotion(int partitionId)
        {
            // Takes its timestamps from UtcNow at build time, like the always-record schedule.
            return new RecordingSchedule
            {
                Name = DefaultNames.RecordingSchedule_RecordOnMotion,
                PartitionId = partitionId,
                CreatedOn = DateTime.UtcNow,
                LastUpdated = DateTime.UtcNow,
                TimeSpans = new List<RecordingTimeSpan>
                {
                    new RecordingTimeSpan
                    {
                        // Each span uses the same full-day bounds as the always-record schedule:
                        // midnight to 23:59 with a length of 1440 minutes, repeated for all seven
                        // days.
                        DayOfWeek = DayOfWeek.Sunday,
                        StartTime = new DateTime(2022, 1, 1),
                        StopTime = new DateTime(2022, 1, 1).AddMinutes(1439),
                        TimeSpanState = RecordingScheduleMode.Motion,
                        TimeSpanLength = 1440
                    },
                    new RecordingTimeSpan
                    {
                        DayOfWeek = DayOfWeek.Monday,
                        StartTime = new DateTime(2022, 1, 1),
                        StopTime = new DateTime(2022, 1, 1).AddMinutes(1439),
                        TimeSpanState = RecordingScheduleMode.Motion,
                        TimeSpanLength = 1440
                    },
                    new RecordingTimeSpan
                    {
                        DayOfWeek = DayOfWeek.Tuesday,
                        StartTime = new DateTime(2022, 1, 1),
                        StopTime = new DateTime(2022, 1, 1).AddMinutes(1439),
                        TimeSpanState = RecordingScheduleMode.Motion,
                        TimeSpanLength = 1440
                    },
                    new RecordingTimeSpan
                    {
                        DayOfWeek = DayOfWeek.Wednesday,
                        StartTime = new DateTime(2022, 1, 1),
                        StopTime = new DateTime(2022, 1, 1).AddMinutes(1439),
                        TimeSpanState = RecordingScheduleMode.Motion,
                        TimeSpanLength = 1440
                    },
                    new RecordingTimeSpan
                    {
                        DayOfWeek = DayOfWeek.Thursday,
                        StartTime = new DateTime(2022, 1, 1),
                        StopTime = new DateTime(2022, 1, 1).AddMinutes(1439),
                        TimeSpanState = RecordingScheduleMode.Motion,
                        TimeSpanLength = 1440
                    },
                    new RecordingTimeSpan
                    {
                        DayOfWeek = DayOfWeek.Friday,
                        StartTime = new DateTime(2022, 1, 1),
                        StopTime = new DateTime(2022, 1, 1).AddMinutes(1439),
                        TimeSpanState = RecordingScheduleMode.Motion,
                        TimeSpanLength = 1440
                    },
                    new RecordingTimeSpan
                    {
                        DayOfWeek = DayOfWeek.Saturday,
                        StartTime = new DateTime(2022, 1, 1),
                        StopTime = new DateTime(2022, 1, 1).AddMinutes(1439),
                        TimeSpanState = RecordingScheduleMode.Motion,
                        TimeSpanLength = 1440
                    }
                }
            };
        }
    }
}
