using System;
using System.Collections.Generic;

namespace AVIndexer
{
    /// <summary>
    /// A media item of an audiovisual content, cut into time segments.
    /// </summary>
    public interface IAVMedia
    {
        string Id { get; }
        IAVContent Content { get; }
        TimeSpan StartTime { get; set; }
        TimeSpan EndTime { get; set; }
        string Label { get; set; }
        List<IAVSegment> GetSegmentList();
        IAVSegment GetSegment(string id);
        IAVSegment CreateSegment(TimeSpan start, TimeSpan end);
        void PutSegment(IAVSegment segment);
        void DeleteSegment(string id);
    }
}
