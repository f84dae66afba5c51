/*
 * Caches parameter documents built by an IParameterDocumentBuilder and binds each one to at most
 * one session through its Session property, matched by reference. GetParameterDocument reuses the
 * document already bound to the session. Failing that, it rebinds a compatible cached document or
 * builds a new one, and binding hooks the session's Reconnecting, Disposed and Connected events.
 * Those events drive the ParameterDocumentAvailable and ParameterDocumentUnavailable delegates.
 * RemoveCollaborators and RestoreCollaborators can move those delegates into a
 * NetworkCollaborators object and bring them back.
 */
using System;
using System.Collections.Generic;

namespace Obtanix.DataAccess
{
	/// <summary>
	///     Builds parameter documents for sessions connected to devices.  Calls IParameterUserDocument action delegates when
	///     a a parameter document is available or unavailable for the session.
	/// </summary>
	/// <remarks>
	///     This class caches the parameter documents so that we don't build up a new parameter document every time one is
	///     needed.  That means it is very important that the code disconnect any parameter document user before it is disposed.
	/// </remarks>
	public class ParameterDocumentCache : IDisposable
	{
		public ParameterDocumentCache(IParameterDocumentBuilder parameterDocumentBuilder)
		{
			_parameterDocumentBuilder = parameterDocumentBuilder;
		}

		/// <summary>
		/// Unhooks the sessions of bound documents and drops both delegates; it raises no
		/// unavailable signal and leaves the documents in the list.
		/// </summary>
		public void Dispose()
		{
			foreach(IParameterDocument parameterDocument in _parameterDocuments)
			{
				if(parameterDocument.Session != null)
				{
					RemoveSessionListeners(parameterDocument.Session);
				}
			}
			ClearAllDelegates();
		}

		public IParameterDocumentBuilder ParameterDocumentBuilder
		{
			get { return _parameterDocumentBuilder; }
		}

		public void Disconnect(ISession session)
		{
			// Signals unavailable while the document still holds its session, then unbinds it; the
			// document stays cached for later reuse or eviction.
			IParameterDocument parameterDocument = _parameterDocuments.Find(document => ReferenceEquals(document.Session, session));
			if(parameterDocument != null)
			{
				SignalParameterDocumentUnavailable(parameterDocument);
				parameterDocument.Session = null;
				RemoveSessionListeners(session);
			}
		}

		public IParameterDocument GetParameterDocument(ISession session)
		{
			// Lookup only: it binds nothing and hooks no events. Since the match is by reference
			// on Session, a null session finds the first unbound document.
			return _parameterDocuments.Find(parameterDocument => ReferenceEquals(parameterDocument.Session, session));
		}

		public IParameterDocument GetParameterDocument(ISession session, ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap)
		{
			IParameterDocument result;

			// A document already bound to this session only gets the new map; its listeners were
			// hooked when it was bound, so no signal is raised again.
			result = _parameterDocuments.Find(parameterDocument => ReferenceEquals(parameterDocument.Session, session));
			if(result != null)
			{
				result.ToolDeviceToSidSpecificationsMap = toolDeviceToSpecificationsMap;
				return result;
			}
			// Rebinding a cached compatible document avoids a rebuild; available is signalled only
			// if the session is already connected, otherwise only a later Connected event with
			// isReconnecting set signals it.
			result = _parameterDocuments.Find(parameterDocument => parameterDocument.IsCompatibleWithSession(session));
			if(result != null)
			{
				result.Session = session;
				result.ToolDeviceToSidSpecificationsMap = toolDeviceToSpecificationsMap;
				AddSessionListeners(session);
				if(session.IsConnected)
				{
					SignalParameterDocumentAvailable(result);
				}
				return result;
			}
			return CreateNewParameterDocument(session, toolDeviceToSpecificationsMap);
		}

		private IParameterDocument CreateNewParameterDocument(ISession session, ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap)
		{
			IParameterDocument result;

			result = _parameterDocumentBuilder.CreateParameterDocument(session, toolDeviceToSpecificationsMap);
			_parameterDocuments.Add(result);
			AddSessionListeners(session);
			if(session.IsConnected)
			{
				SignalParameterDocumentAvailable(result);
			}
			// Eviction walks a snapshot so the list can change inside the loop, removes only
			// unbound documents in list order and stops at 20. Example: with 21 documents the
			// first unbound one is removed and the loop ends; if every document is bound, none is
			// removed.
			if(_parameterDocuments.Count > MaxNumberOfParameterDocuments)
			{
				foreach(IParameterDocument parameterDocument in _parameterDocuments.ToArray())
				{
					if(parameterDocument.Session == null)
					{
						_parameterDocuments.Remove(parameterDocument);
						if(_parameterDocuments.Count <= MaxNumberOfParameterDocuments)
						{
							break;
						}
					}
				}
			}
			return result;
		}

		private void SessionConnected(ISession session, bool isReconnecting)
		{
			// A first connect raises nothing here; documents are signalled available when handed
			// out on a session that is already connected.
			if(isReconnecting)
			{
				IParameterDocument parameterDocument;

				parameterDocument = GetParameterDocument(session);
				if(parameterDocument != null)
				{
					SignalParameterDocumentAvailable(parameterDocument);
				}
			}
		}

		private void SessionDisposed(ISession session)
		{
			Disconnect(session);
		}

		private void SessionReconnecting(ISession session)
		{
			IParameterDocument parameterDocument = GetParameterDocument(session);
			if(parameterDocument != null)
			{
				SignalParameterDocumentUnavailable(parameterDocument);
			}
		}

		private void AddSessionListeners(ISession session)
		{
			session.Reconnecting += SessionReconnecting;
			session.Disposed += SessionDisposed;
			session.Connected += SessionConnected;
		}

		private void RemoveSessionListeners(ISession session)
		{
			session.Reconnecting -= SessionReconnecting;
			session.Disposed -= SessionDisposed;
			session.Connected -= SessionConnected;
		}

		/// <summary>
		/// A throwing handler is traced and swallowed, which also skips the handlers after it in
		/// the multicast list.
		/// </summary>
		private void SignalParameterDocumentAvailable(IParameterDocument document)
		{
			try
			{
				if(_parameterDocumentAvailable != null)
				{
					_parameterDocumentAvailable(document);
				}
			}
			catch(Exception e)
			{
				System.Diagnostics.Trace.WriteLine(e);
			}
		}

		private void SignalParameterDocumentUnavailable(IParameterDocument document)
		{
			if(document != null && _parameterDocumentUnavailable != null)
			{
				_parameterDocumentUnavailable(document);
			}
		}

		public void RemoveCollaborators(NetworkCollaborators collaborators)
		{
			// Current subscribers are told every cached document is gone before their delegates
			// move into collaborators, leaving this cache with no subscribers.
			foreach(IParameterDocument parameterDocument in _parameterDocuments)
			{
				SignalParameterDocumentUnavailable(parameterDocument);
			}
			collaborators.ParameterDocumentAvailable += _parameterDocumentAvailable;
			collaborators.ParameterDocumentUnavailable += _parameterDocumentUnavailable;
			ClearAllDelegates();
		}

		public void RestoreCollaborators(NetworkCollaborators collaborators)
		{
			// Re-adding through the event accessors rather than assigning the fields replays every
			// bound document to the restored available delegate.
			ClearAllDelegates();
			if(collaborators.ParameterDocumentAvailable != null)
			{
				ParameterDocumentAvailable += collaborators.ParameterDocumentAvailable;
			}
			if(collaborators.ParameterDocumentUnavailable != null)
			{
				ParameterDocumentUnavailable += collaborators.ParameterDocumentUnavailable;
			}
		}

		private void ClearAllDelegates()
		{
			_parameterDocumentAvailable = null;
			_parameterDocumentUnavailable = null;
		}

		public event Action<IParameterDocument> ParameterDocumentAvailable
		{
			add
			{
				// A delegate already in the invocation list is ignored. A new subscriber is called
				// at once with every document that currently has a session, so it needs no
				// separate first query.
				if(_parameterDocumentAvailable == null || Array.IndexOf(_parameterDocumentAvailable.GetInvocationList(), value) < 0)
				{
					_parameterDocumentAvailable += value;
					foreach(IParameterDocument parameterDocument in _parameterDocuments)
					{
						if(parameterDocument != null && parameterDocument.Session != null)
						{
							value(parameterDocument);
						}
					}
				}
			}
			remove { _parameterDocumentAvailable -= value; }
		}

		public event Action<IParameterDocument> ParameterDocumentUnavailable
		{
			add
			{
				if(_parameterDocumentUnavailable == null || Array.IndexOf(_parameterDocumentUnavailable.GetInvocationList(), value) < 0)
				{
					_parameterDocumentUnavailable += value;
				}
			}
			remove { _parameterDocumentUnavailable -= value; }
		}

		/// <summary>
		/// Only unbound documents are evicted, so the count can stay above this limit.
		/// </summary>
		private const int MaxNumberOfParameterDocuments = 20;

		private readonly IParameterDocumentBuilder _parameterDocumentBuilder;
		private Action<IParameterDocument> _parameterDocumentAvailable;
		private Action<IParameterDocument> _parameterDocumentUnavailable;
		private List<IParameterDocument> _parameterDocuments = new List<IParameterDocument>();
	}
}
