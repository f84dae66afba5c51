using System;
using System.Collections.Generic;

namespace Obtanix.DataAccess
{
	/// <summary>
	///     Writes a collection of parameters to the target device.
	/// </summary>
	public class ParameterWriter
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="ParameterWriter" /> class.
		/// </summary>
		public ParameterWriter(List<IParameter> parameters, IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed)
		{
			_parameters = parameters;
			_targetParameterDocument = targetParameterDocument;
			_writeFailed = writeFailed;
			_writeFinished = writeFinished;
		}

		public void Dispose()
		{
			// Dispose marks the writer failed without calling writeFailed, so pending replies are
			// dropped silently, and leaves the session's events.
			ClearSessionListeners();
			_currentState = State.WriteCancelledOrFailed;
			ParameterWritten = null;
		}

		public event Action<int> ParameterWritten;

		public bool Finished
		{
			get { return _currentState == State.WriteCancelledOrFailed || _currentState == State.WriteSucceeded; }
		}

		public int ParameterCount
		{
			get { return _parameters.Count; }
		}

		/// <summary>
		///     Starts writing the parameters
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown if the state isn't <c>Initial</c></exception>
		public void Start()
		{
			VerifyCurrentStateIs(State.Initial);
			// A document with no session or a disconnected one fails at once without subscribing
			// to session events.
			if(_targetParameterDocument.Session == null || !_targetParameterDocument.Session.IsConnected)
			{
				SignalFailed("Connection was lost");
				return;
			}
			_targetParameterDocument.Session.Reconnecting += SessionReconnecting;
			_targetParameterDocument.Session.Disposed += SessionDisposed;
			WriteValues();
		}

		public void Cancel(string reason)
		{
			SignalFailed(reason);
		}

		#region Private methods

		/// <summary>
		///     Writes the filtered parameters to the target device.
		/// </summary>
		private void WriteValues()
		{
			_currentState = State.WaitForWriteReply;
			_parameterEnumerator = _parameters.GetEnumerator();
			WriteNextParameter();
		}

		/// <summary>
		///     Writes the next parameter.
		/// </summary>
		private void WriteNextParameter()
		{
			if(!_parameterEnumerator.MoveNext())
			{
				Finish();
			}
			else
			{
				IParameter parameter = _parameterEnumerator.Current;

				// Derived parameters are not written but still count toward the progress total.
				if(parameter is IBasicParameter && ((IBasicParameter)parameter).IsDerived)
				{
					WriteFinished(true);
					return;
				}

				try
				{
					parameter.WriteValue(_targetParameterDocument, WriteFinished);
				}
				catch(Exception)
				{
					WriteFinished(false);
				}
			}
		}

		/// <summary>
		///     Called when the current parameter has been written
		/// </summary>
		/// <param name="succeeded">
		///     true = succeeded
		///     false = failed
		/// </param>
		private void WriteFinished(bool succeeded)
		{
			// Replies arriving after a cancel or failure are ignored, so a late callback cannot
			// continue writing.
			if(_currentState == State.WriteCancelledOrFailed)
			{
				return;
			}
			if(!succeeded)
			{
				// One failed parameter fails the whole write, but only after all remaining
				// parameters are tried.
				_writeHasFailed = true;
			}

			++_writtenCount;
			SignalParameterWritten();

			WriteNextParameter();
		}

		/// <summary>
		///     Called when there are no more parameters to write.
		/// </summary>
		private void Finish()
		{
			if(_writeHasFailed)
			{
				SignalFailed("Some parameters could not be written.  See the diagnostic log for more information.");
			}
			else
			{
				SignalWriteSucceeded();
			}
		}

		/// <summary>
		///     Signals the parameters could not be transferred
		/// </summary>
		private void SignalFailed(string failure)
		{
			ClearSessionListeners();
			_currentState = State.WriteCancelledOrFailed;
			if(_writeFailed != null)
			{
				_writeFailed(failure);
				// The failure callback is cleared after the first call so cancel and session
				// events report at most one failure.
				_writeFailed = null;
			}
		}

		/// <summary>
		///     Signals a parameter was written.
		/// </summary>
		private void SignalParameterWritten()
		{
			if(ParameterWritten != null)
			{
				ParameterWritten(_writtenCount);
			}
		}

		/// <summary>
		///     Signals the transferring is finished.
		/// </summary>
		private void SignalWriteSucceeded()
		{
			_currentState = State.WriteSucceeded;
			ClearSessionListeners();
			if(_writeFinished != null)
			{
				_writeFinished();
			}
		}

		/// <summary>
		///     Verifies the current state is the expected state, otherwise it throws an <see cref="InvalidOperationException" />
		/// </summary>
		/// <param name="expectedState">The expected state.</param>
		/// <exception cref="InvalidOperationException">If the state isn't the expected state.</exception>
		private void VerifyCurrentStateIs(State expectedState)
		{
			if(_currentState != expectedState)
			{
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		///     Clears any session listeners.
		/// </summary>
		private void ClearSessionListeners()
		{
			if(_targetParameterDocument.Session != null)
			{
				_targetParameterDocument.Session.Disposed -= SessionDisposed;
				_targetParameterDocument.Session.Reconnecting -= SessionReconnecting;
			}
		}

		/// <summary>
		///     Called when the session is disposed.
		/// </summary>
		/// <param name="obj">The session.</param>
		private void SessionDisposed(ISession obj)
		{
			SignalFailed("Connection lost");
		}

		/// <summary>
		///     Called when the session is reconnecting.
		/// </summary>
		/// <param name="obj">The session.</param>
		private void SessionReconnecting(ISession obj)
		{
			SignalFailed("Connection lost");
		}

		#endregion

		#region Private Datatypes

		private enum State
		{
			Initial,
			WaitForWriteReply,
			WriteCancelledOrFailed,
			WriteSucceeded
		}

		#endregion

		#region Data members

		/// <summary>
		///     Information on the parameters to be transferred.
		/// </summary>
		private readonly List<IParameter> _parameters;

		private readonly IParameterDocument _targetParameterDocument;
		private readonly Action _writeFinished;
		private Action<string> _writeFailed;
		/// <summary>
		///     Enumerator for iterating through the parameters to be written.
		/// </summary>
		private List<IParameter>.Enumerator _parameterEnumerator;

		/// <summary>
		///     Number of parameters that have been written.
		/// </summary>
		private int _writtenCount;

		/// <summary>
		///     The current state.
		/// </summary>
		private State _currentState;
		/// <summary>
		///     Has the write operation failed
		/// </summary>
		private bool _writeHasFailed;
		#endregion
	}

	public class ParameterWriteScheduler
	{
		public ParameterWriteScheduler()
		{
		}

		public void ScheduleWrite(object requestOwner, Action<object> executeRequest, object writeLock)
		{
			WriteScheduleRequest request = new WriteScheduleRequest(requestOwner, executeRequest);
			// A request holding the current lock runs immediately alongside the lock holder
			// instead of queuing behind it.
			if(writeLock != null && _writeLock == writeLock)
			{
				_executingRequests.Add(request);
				request.ExecuteRequest(_writeLock);
				return;
			}
			_writeRequestQueue.Enqueue(request);
			ExecuteNextWrite();
		}

		public void WriteFinished(object requestOwner)
		{
			if(_executingRequests.Count == 0)
			{
				return;
			}

			// Removes the first request for this owner; Remove with null is a no-op if none
			// matches.
			_executingRequests.Remove(_executingRequests.Find(
				                          writeScheduleRequest => writeScheduleRequest.IsRequestOwner(requestOwner)));
			// The lock is the lock holder's WriteScheduleRequest, released when its owner finishes.
			if(_writeLock is WriteScheduleRequest lockHolder && lockHolder.IsRequestOwner(requestOwner))
			{
				_writeLock = null;
			}
			ExecuteNextWrite();
		}

		public void Clear()
		{
			_writeRequestQueue.Clear();
			_executingRequests.Clear();
			_writeLock = null;
		}

		private void ExecuteNextWrite()
		{
			// Only one queued request runs at a time; the next starts after WriteFinished empties
			// the executing list.
			if(_executingRequests.Count > 0 || _writeRequestQueue.Count == 0)
			{
				return;
			}

			WriteScheduleRequest writeScheduleRequest = _writeRequestQueue.Dequeue();
			_executingRequests.Add(writeScheduleRequest);
			_writeLock = writeScheduleRequest;

			writeScheduleRequest.ExecuteRequest(_writeLock);
		}

		private class WriteScheduleRequest
		{
			public WriteScheduleRequest(object requestOwner, Action<object> executeRequest)
			{
				_requestOwner = requestOwner;
				_executeRequest = executeRequest;
			}

			public void ExecuteRequest(object writeLock)
			{
				_executeRequest(writeLock);
			}

			public bool IsRequestOwner(object requestOwner)
			{
				return requestOwner == _requestOwner;
			}
			private readonly object _requestOwner;
			private readonly Action<object> _executeRequest;
		}
		private Queue<WriteScheduleRequest> _writeRequestQueue = new Queue<WriteScheduleRequest>();
		private List<WriteScheduleRequest> _executingRequests = new List<WriteScheduleRequest>();
		private object _writeLock;
	}
}
