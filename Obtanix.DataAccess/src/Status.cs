/*
 * Holds a session state and a progress number as an immutable value. Comparing two Status objects
 * checks both the state and the progress. Comparing with a string matches the state's enum name
 * and ignores progress. ToString and ProgressString both return that enum name.
 */
using System;
using Newtonsoft.Json;

namespace Obtanix.DataAccess
{
    public class Status
    {
        /// <summary>
        /// Member names are used as text by ProgressString, ToString and Equals(string), so
        /// renaming a member changes those strings.
        /// </summary>
        public enum SessionStatus
        {
            Connecting,
            IdentifyingDevice,
            SearchingForSid,
            RetrievingSid,
            Connected,
            Reconnecting,
            Disposed,
                
            DialTone,
            Dialing,
            Proceeding,
            Disconnecting,
            Ringback,
            Busy,
        }

        private readonly int _progress;
        private readonly SessionStatus _status;

        public Status(SessionStatus status, int progress)
        {
            _status = status;
            _progress = progress;
        }

        /// <summary>
        /// Progress is left at 0.
        /// </summary>
        public Status(SessionStatus status)
        {
            _status = status;
        }

        public int ProgressValue
        {
            get { return _progress; }
        }

        public string ProgressString
        {
            get { return _status.ToString(); }
        }


        public bool IsConnectedStatus
        {
            get { return (_status == SessionStatus.Connected); }
        }

        public bool IsReconnectingStatus
        {
            get { return (_status == SessionStatus.Reconnecting); }
        }

        public bool IsDisposedStatus
        {
            get { return (_status == SessionStatus.Disposed); }
        }

        public bool IsDisconnectingStatus
        {
            get { return _status == SessionStatus.Disconnecting; }
        }

        public bool IsRetrievingSid
        {
            get { return _status == SessionStatus.RetrievingSid; }
        }

        public override bool Equals(object obj)
        {
            // Example: a Status of Connected with progress 50 equals the string "Connected", but
            // it does not equal a Connected Status with progress 0.
            if (obj is string)
            {
                return _status.ToString().Equals(obj);
            }
            else if (obj is Status)
            {
                return _status.Equals(((Status) obj)._status) && (_progress == ((Status) obj)._progress);
            }

            else return false;
        }

        public override int GetHashCode()
        {
            // Hashes the name followed by the progress, for example "Connected50", so Status
            // objects that are equal get equal hashes.
            return (_status.ToString() + _progress).GetHashCode();
        }

        public override string ToString()
        {
            return ProgressString;
        }
    }
}
