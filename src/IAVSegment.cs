using System;
using System.Collections.Generic;

namespace AVIndexer
{
    /// <summary>
    /// A time segment of a media item with its text annotations.
    /// </summary>
    public interface IAVSegment
    {
        string Id { get; }
        TimeSpan StartTime { get; }
        TimeSpan EndTime { get; }
        List<AVTextAnnotation> GetTextAnnotationList();
        void PutTextAnnotation(AVTextAnnotation annotation);
        AVTextAnnotation CreateTextAnnotation(string type);
        void DeleteAnnotation(string id);
        AVKeywordAnnotation FindKeywordAnnotation(string text);
    }
}
