/*
 * A time-bounded part of one media item that holds a list of text annotations. It can delete
 * annotations by id and find the first keyword annotation that contains a given keyword. Segments
 * are ordered by start time, which FedoraAVMedia.GetSegmentList relies on.
 */
using System;
using System.Collections.Generic;

namespace AVIndexer
{

	public class FedoraAVSegment : IAVSegment, IComparable
	{
		private string _id;
		private TimeSpan _startTime;
		private TimeSpan _endTime;
		private FedoraAVMedia _avmedia;

		private List<AVTextAnnotation> _annotationList = new List<AVTextAnnotation>();

		public FedoraAVSegment(FedoraAVMedia avmedia, string id, 
			TimeSpan startTime, TimeSpan endTime)
		{
			_id = id;
			_startTime = startTime;
			_endTime = endTime;
			_avmedia = avmedia;
		}

		public string Id
		{
			get { return _id; }
		}

		public IAVMedia Media
		{
			get { return _avmedia; }
		}

		public TimeSpan StartTime
		{
			get { return _startTime; }
			set { _startTime = value; }
		}

		public TimeSpan EndTime
		{
			get { return _endTime; }
			set { _endTime = value; }
		}

		public List<AVTextAnnotation> GetTextAnnotationList()
		{
			// Returns the live list, so changes made by a caller affect this segment directly.
			return _annotationList;
		}

		public void PutTextAnnotation(AVTextAnnotation annotation)
		{
			// Appends without checking ids, so duplicates are possible.
			_annotationList.Add(annotation);
		}

		public AVTextAnnotation CreateTextAnnotation(string type)
		{
			// The new annotation is not attached here, and PutTextAnnotation must add it.
			AVTextAnnotation annotation = new AVTextAnnotation();
			annotation.Type = type;
			return annotation;
		}


		public void DeleteAnnotation(string id)
		{
			// Removes every annotation whose Id equals the given id, and does nothing if none
			// match.
			_annotationList.RemoveAll(new IdentifiedBy(id).Match);
		}

		public AVKeywordAnnotation FindKeywordAnnotation(string text)
		{
			// Searches in list order and returns the keyword annotation holding the first exact
			// match. Returns null if no keyword matches.
			foreach (AVTextAnnotation textAnnotation in _annotationList) {
				foreach (AVAnnotation annotation in textAnnotation.GetAnnotationList()) {
					if (annotation is AVKeywordAnnotation) {
						AVKeywordAnnotation keyAnnotation = (AVKeywordAnnotation) annotation;
						foreach (AVKeyword keyword in keyAnnotation.GetKeywordList()) {
							if (keyword.Keyword.CompareTo(text) == 0) {
								return keyAnnotation;
							}
						}
					}
				}
			}
			return null;
		}

		public int CompareTo(object o)
		{
			// Throws for non-FedoraAVSegment objects.
			FedoraAVSegment segment = (FedoraAVSegment) o;
			return _startTime.CompareTo(segment._startTime);
		}

		/// <summary>
		/// Wraps an id as a Predicate so that List.RemoveAll can match annotations by that id.
		/// </summary>
		public class IdentifiedBy
		{
			private string _id;

			public IdentifiedBy(string id)
			{
				_id = id;
			}

			public Predicate<AVTextAnnotation> Match
			{
				get { return new Predicate<AVTextAnnotation>(IsMatch); }
			}

			private bool IsMatch(AVTextAnnotation annotation)
			{
				return annotation.Id == _id;
			}
		}
	}
}
