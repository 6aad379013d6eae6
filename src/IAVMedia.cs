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
        TimeSpan StartTime { get; }
        TimeSpan EndTime { get; }
        List<IAVSegment> GetSegmentList();
        IAVSegment CreateSegment(TimeSpan start, TimeSpan end);
        void PutSegment(IAVSegment segment);
        void DeleteSegment(string id);
    }
}
