/*
 * Collects annotations of any AVAnnotation subtype under one id, language and type. The Create
 * methods only build keyword or free-text annotations and do not store them; a caller must pass
 * each to PutAnnotation, and RemoveAllAnnotations empties the collection.
 */
using System;
using System.Collections.Generic;

namespace AVIndexer
{
    public class AVTextAnnotation
    {
        public string Id;
        public string Language;
        public string Type;

        private List<AVAnnotation> _annotationList = new List<AVAnnotation>();

        public AVTextAnnotation()
        {
            // Each instance gets a fresh Guid string id, unlike the annotations the Create methods
            // build.
            Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<AVAnnotation> GetAnnotationList()
        {
            return _annotationList;
        }

        public AVKeywordAnnotation CreateKeywordAnnotation()
        {
            return CreateKeywordAnnotation(null);
        }

        public AVKeywordAnnotation CreateKeywordAnnotation(string language)
        {
            string id = "";
            AVKeywordAnnotation keywordAnnotation = new AVKeywordAnnotation(id, language);
            return keywordAnnotation;
        }

        public AVFreeTextAnnotation CreateFreeTextAnnotation(string text, string language)
        {
            string id = "";
            AVFreeTextAnnotation freeTextAnnotation = new AVFreeTextAnnotation(id, text, language);
            return freeTextAnnotation;
        }

        public void PutAnnotation(AVAnnotation annotation)
        {
            _annotationList.Add(annotation);
        }

        public void RemoveAllAnnotations()
        {
            _annotationList.Clear();
        }


    }
}
