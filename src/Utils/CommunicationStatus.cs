/*
 * Holds the outcome of one communication exchange: an error flag and type, lists of error, warning
 * and comment messages, returned text and status bytes, and fields for an asynchronous step's
 * completion, data, next action and error context. Only the three message-list properties raise
 * PropertyChanged, so a bound view sees changes to those lists but not to the other fields. Reset
 * returns an instance to its cleared state so it can be reused for the next exchange.
 */
using System.ComponentModel;

namespace NorsaRia.Utils
{

    public class CommunicationStatus : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing arrays for the message lists; null and zero-length both mean "none", as
        /// HasWarnings shows.
        /// </summary>
        private string[] _errors;
        private string[] _warnings;
        private string[] _comments;

        private bool _HasError;
        private CommunicationErrorType _ErrorType;
        private string _ReturnData;
        private byte[] _StatusBytes;
        private bool _AsyncCompleted;
        private object _AsyncData;
        private CommunicationNextAction _AsyncNextAction;
        private CommunicationErrorContext _AsyncErrorContext;
        private string _LastCommand;

        public bool HasError
        {
            get { return this._HasError; }
            set { this._HasError = value; }
        }

        public CommunicationErrorType ErrorType
        {
            get { return this._ErrorType; }
            set { this._ErrorType = value; }
        }

        public string[] Errors
        {
            get { return this._errors; }
            set
            {
                // Arrays compare by reference here, so assigning a new array with the same
                // contents still raises the event, while editing elements in place raises nothing.
                if (this._errors != value)
                {
                    this._errors = value;
                    this.NotifyPropertyChanged("Errors");
                }
            }
        }

        public string[] Warnings
        {
            get { return this._warnings; }
            set
            {
                if (this._warnings != value)
                {
                    this._warnings = value;
                    this.NotifyPropertyChanged("Warnings");
                }
            }
        }

        public string[] Comments
        {
            get { return this._comments; }
            set
            {
                if (this._comments != value)
                {
                    this._comments = value;
                    this.NotifyPropertyChanged("Comments");
                }
            }
        }

        public string ReturnData
        {
            get { return this._ReturnData; }
            set { this._ReturnData = value; }
        }

        public byte[] StatusBytes
        {
            get { return this._StatusBytes; }
            set { this._StatusBytes = value; }
        }

        public bool AsyncCompleted
        {
            get { return this._AsyncCompleted; }
            set { this._AsyncCompleted = value; }
        }

        public object AsyncData
        {
            get { return this._AsyncData; }
            set { this._AsyncData = value; }
        }

        public CommunicationNextAction AsyncNextAction
        {
            get { return this._AsyncNextAction; }
            set { this._AsyncNextAction = value; }
        }

        public CommunicationErrorContext AsyncErrorContext
        {
            get { return this._AsyncErrorContext; }
            set { this._AsyncErrorContext = value; }
        }

        public string LastCommand
        {
            get { return this._LastCommand; }
            set { this._LastCommand = value; }
        }


        public CommunicationStatus()
        {
        }

        /// <summary>
        /// False for both null and empty arrays, e.g. Warnings = new string[0] gives false.
        /// </summary>
        public bool HasWarnings
        {
            get { return this.Warnings != null && this.Warnings.Length > 0; }
        }

        public CommunicationStatus(bool hasError)
        {
            this.HasError = hasError;
        }

        /// <summary>
        /// Assigns through the property setters, but no handler can be attached yet, so no events
        /// fire during construction.
        /// </summary>
        public CommunicationStatus(bool haserror, string[] errors, string[] warnings, string[] comments)
        {
            this.HasError = haserror;
            this.Errors = errors;
            this.Warnings = warnings;
            this.Comments = comments;
        }

        /// <summary>
        /// Builds a new instance on each read, so callers may change the result without affecting
        /// any other caller.
        /// </summary>
        public static CommunicationStatus Empty
        {
            get { return new CommunicationStatus(); }
        }

        /// <summary>
        /// Setting the lists to null raises PropertyChanged only for lists that were not already
        /// null. LastCommand is left unchanged.
        /// </summary>
        public void Reset()
        {
            this.HasError = false;
            this.ErrorType = CommunicationErrorType.None;
            this.Errors = null;
            this.Warnings = null;
            this.Comments = null;
            this.ReturnData = null;
            this.StatusBytes = null;
            this.AsyncCompleted = false;
            this.AsyncData = null;
            this.AsyncNextAction = CommunicationNextAction.Continue;
            this.AsyncErrorContext = CommunicationErrorContext.Status;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the null check and the call cannot turn the call into a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }

    }
}
