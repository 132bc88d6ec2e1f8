// Stands in for Google Play services' Tasks (Android.Gms.Tasks): a task that completes on the main looper and tells its listeners.
using System;
using System.Collections.Generic;

namespace Android.Gms.Tasks
{
    public partial interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public partial interface IOnFailureListener
    {
        void OnFailure(Java.Lang.Exception e);
    }

    public partial interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    public partial interface IOnCanceledListener
    {
        void OnCanceled();
    }

    public partial class Task : Java.Lang.Object
    {
        readonly List<Action> _pending = new List<Action>();
        bool _done;

        public bool IsComplete => _done;
        public bool IsSuccessful { get; private set; }
        /// <summary>
        /// Just null on a failed or unfinished task; Play services' getResult throws in those
        /// cases.
        /// </summary>
        public Java.Lang.Object Result { get; private set; }
        public Java.Lang.Exception Exception { get; private set; }

        internal static Task FromResult(Java.Lang.Object result)
        {
            var task = new Task();
            AndroidStandIn.Host.Post(() => task.Complete(result, null));
            return task;
        }

        internal void Complete(Java.Lang.Object result, Java.Lang.Exception exception)
        {
            Result = result;
            Exception = exception;
            IsSuccessful = exception == null;
            _done = true;
            foreach (var action in _pending.ToArray())
            {
                action();
            }
            _pending.Clear();
        }

        void WhenDone(Action action)
        {
            if (_done)
            {
                AndroidStandIn.Host.Post(action);
            }
            else
            {
                _pending.Add(action);
            }
        }

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            WhenDone(() => { if (IsSuccessful) listener.OnSuccess(Result); });
            return this;
        }

        public Task AddOnFailureListener(IOnFailureListener listener)
        {
            WhenDone(() => { if (!IsSuccessful) listener.OnFailure(Exception); });
            return this;
        }

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            WhenDone(() => listener.OnComplete(this));
            return this;
        }

        public Task AddOnCanceledListener(IOnCanceledListener listener)
        {
            // The listener is dropped; tasks here are never cancelled.
            return this;
        }
    }
}
