/*
 * Represents one media item of an AV content, starting at zero and ending at the duration read
 * from its MediaInfo. It keeps that item's segments keyed by segment id. New segment ids come from
 * a running counter. CreateSegment only builds a segment, and PutSegment is what stores it.
 * PutSegment also moves the counter past any numbered id it receives, so ids from loaded segments
 * are not handed out again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AVIndexer.DL;

namespace AVIndexer
{

	public class FedoraAVMedia : IAVMedia, IComparable, IDataStream
	{

		private string _id;
		private string _label;
		private TimeSpan _startTime;
		private TimeSpan _endTime;
		private string _url;
		private string _mimeType;
		private MediaInfo _mediaInfo;
		private FedoraAVContent _avcontent;

		private ulong _lastSegmentId;

		private SortedList<string, FedoraAVSegment> _segmentList =
			new SortedList<string, FedoraAVSegment>(new SegmentIdComparer());

		public FedoraAVMedia(FedoraAVContent avcontent, string id, 
			string url, MediaInfo mediaInfo)
		{
			_avcontent = avcontent;
			_id = id;
			_startTime = TimeSpan.Zero;
			// Duration is read as milliseconds. A missing property falls back to "0", giving a
			// zero end time, and a non-numeric value makes double.Parse throw.
			_endTime = TimeSpan.FromMilliseconds(double.Parse(
				mediaInfo.GetProperty("General", "Duration", "0")));
			_url = url;
			_mimeType = mediaInfo.GetProperty("General", "InternetMediaType", "?/?");
			_mediaInfo = mediaInfo;
		}

		public string Url
		{
			get { return _url; }
			set { _url = value; }
		}

		public string MimeType
		{
			get { return _mimeType; }
			set { _mimeType = value; }
		}

		public object Info
		{
			get { return _mediaInfo; }
			set { _mediaInfo = (MediaInfo) value; }
		}

		public Stream Stream
		{
			get { return null; }
		}

		public string Id
		{
			get { return _id; }
		}

		public IAVContent Content
		{
			get { return _avcontent; }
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

		public string Label
		{
			get { return ""; }
			set {  }
		}

		public List<IAVSegment> GetSegmentList()
		{
			List<IAVSegment> list = new List<IAVSegment>();
			// The sorted list is ordered by id, so the copy is sorted again to order segments by
			// start time through FedoraAVSegment.CompareTo.
			foreach (FedoraAVSegment segment in _segmentList.Values) {
				list.Add(segment);
			}
			list.Sort();
			return list;
		}

		public IAVSegment GetSegment(string id)
		{
			if (_segmentList.ContainsKey(id)) {
				return _segmentList[id];
			}
			return null;
		}

		public IAVSegment CreateSegment(TimeSpan start, TimeSpan end)
		{
			// For example, with id "m1" and counter 7 this yields "m1__s_0007" and leaves the
			// counter at 8. The segment is not stored until PutSegment is called.
			string segmentId = string.Format("{0}__s_{1:0000}", _id, _lastSegmentId++);
			FedoraAVSegment segment = new FedoraAVSegment(this, segmentId, start, end);
			return segment;
		}

		public void PutSegment(IAVSegment segment)
		{
			// The cast throws for any segment that is not a FedoraAVSegment.
			FedoraAVSegment fedoraSegment = (FedoraAVSegment) segment;
			if (_segmentList.ContainsKey(segment.Id)) {
				_segmentList[segment.Id] = fedoraSegment;
			} else {
				_segmentList.Add(segment.Id, fedoraSegment);
			}
			// Keep count of maximum assigned segment ID
			int pos = segment.Id.IndexOf("__s_");
			// The marker must follow at least one character. A suffix that is not a whole number
			// makes ulong.Parse throw. For example, "m1__s_0012" gives 12 and raises the counter
			// to 13, while a smaller suffix leaves the counter unchanged.
			if (pos > 0) {
				ulong sid = ulong.Parse(segment.Id.Substring(pos + 4));
				if (sid + 1 > _lastSegmentId) {
					_lastSegmentId = sid + 1;
				}
			}
		}

		public void DeleteSegment(string id)
		{
			if (_segmentList.ContainsKey(id)) {
				_segmentList.Remove(id);
			}
		}

		public override string ToString()
		{
			return string.Format("{0} ({1})", _id, _url);
		}

		public int CompareTo(object obj)
		{
			if (obj is FedoraAVMedia) {
				FedoraAVMedia avmedia = (FedoraAVMedia) obj;
				// Media items are ordered only by start time, and comparing with any other type
				// throws.
				return _startTime.CompareTo(avmedia._startTime);
			} else {
				throw new ArgumentException("Object is not a FedoraAVMedia");
			}
		}


		private class SegmentIdComparer : IComparer<string>
		{
			public int Compare(string s1, string s2)
			{
				// Uses the culture-sensitive string.CompareTo, which decides key order and key
				// equality in the segment list.
				return s1.CompareTo(s2);
			}
		}
	}
}
