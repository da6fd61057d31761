/*
 * Pairs an exception with its source object and two flags, unhandled and terminating, all set once
 * at construction and read-only afterwards.
 */
namespace ALVITIA.Common.Exceptions
{
    using System;

    public class ExceptionDescription
    {
        private Exception _exceptionObject;
        private bool _terminating;
        private bool _unhandled;
        private object _source;
        /// <summary>
        /// Stores all four values as given, without null checks, so Source and ExceptionObject may
        /// be null.
        /// </summary>
        public ExceptionDescription( object Source, Exception e, bool Terminating, bool Unhandled)
        {
            _source = Source;
            _exceptionObject = e;
            _terminating = Terminating;
            _unhandled = Unhandled;
        }

        /// <summary>
        /// Leaves Source null and both flags false.
        /// </summary>
        public ExceptionDescription(Exception e)
            : this(null, e, false, false)
        { }

        public Exception ExceptionObject
        {
            get { return _exceptionObject; }
        }

        public bool Unhandled
        {
            get { return _unhandled; }
        }

        public bool Terminating
        {
            get { return _terminating; }
        }

        public object Source
        {
            get { return _source; }
        }
    }
}
