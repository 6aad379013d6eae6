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
        IAVMedia Media { get; }
        TimeSpan StartTime { get; set; }
        TimeSpan EndTime { get; set; }
        List<AVTextAnnotation> GetTextAnnotationList();
        void PutTextAnnotation(AVTextAnnotation annotation);
        AVTextAnnotation CreateTextAnnotation(string type);
        void DeleteAnnotation(string id);
        AVKeywordAnnotation FindKeywordAnnotation(string text);
    }
}
