using System;
using System.Xml.Serialization;
using AVIndexer.Annotation;

namespace AVIndexer
{
    /// <summary>
    /// Provides data for the TimeChanged event.
    /// </summary>
	public class TimeChangedEventArgs : EventArgs
	{

        /// <summary>
        /// Values are stored exactly as given, with no check that either is non-negative or that
        /// they differ.
        /// </summary>
        private int _oldTime;		// The old time in milliseconds
		private int _newTime;		// The new time in milliseconds

        /// <summary>
        /// The old time in milliseconds.
        /// </summary>
        public int OldTime
        {
            get { return _oldTime; }
        }

        /// <summary>
        /// The new time in milliseconds.
        /// </summary>
        public int NewTime
        {
            get { return _newTime; }
        }

        /// <summary>
        /// Instantiates a new TimeChangedEventArgs.
        /// </summary>
        public TimeChangedEventArgs(int oldTime, int newTime)
        {
            // The properties have no setters, so both times are fixed once the event data is
            // created.
            _oldTime = oldTime;
            _newTime = newTime;
        }

	}
}
