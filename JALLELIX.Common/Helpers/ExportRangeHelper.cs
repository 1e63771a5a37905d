using System;

namespace JALLELIX.Common.Helpers
{
    public class ExportDateRange
    {
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
    }

    public static class ExportRangeHelper
    {
        /// <summary>The period of the scheduled export: from the day of the last export (today when there was none) to today.</summary>
        public static ExportDateRange GetExportDateRange()
        {
            var lastExport = JallelixConf.Configuration.LastExportDate;
            return new ExportDateRange
            {
                Begin = lastExport == DateTime.MinValue ? DateTime.Today : lastExport.Date,
                End = DateTime.Today
            };
        }
    }
}
