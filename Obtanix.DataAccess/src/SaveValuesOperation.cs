/*
 * Saves non-volatile groups one at a time with the save-values function command. Start must be
 * called first, because it stores the callbacks and the change status. It saves the changed group
 * ids, or every non-volatile group when none changed. Each successful invoke calls SaveNextGroup
 * again, so the groups are saved strictly in sequence. After the last group the command is
 * disposed, saveFinished runs and the change status is reset.
 */
using System;
using System.Collections;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
	internal class SaveValuesOperation : IDisposable
	{
		private readonly FunctionCommand _saveValuesCommand;
		private readonly ISidDocument _sidDocument;

		private Action _saveFinished;
		private Action<string> _saveFailed;
		private Action<string, string, Action> _promptToEnableSave;
		private Action<string, Action> _confirmSave;
		private Action<string> _saveDisabled;

		private IChangeStatus _changeStatus;
		private IEnumerator _groupIdsEnumerator;

		public SaveValuesOperation(IParameterDocument parameterDocument)
		{
			_sidDocument = parameterDocument.SidDocument;

			_saveValuesCommand = new FunctionCommand(_sidDocument.SaveValuesCommand, parameterDocument.Session.SaveValues, parameterDocument, null);
		}

		public void Dispose()
		{
			_saveValuesCommand.Dispose();
		}

		public void Start(Action saveFinished, Action<string> saveFailed, Action<string, string, Action> promptToEnableSave, Action<string, Action> confirmSave, Action<string> saveDisabled, IChangeStatus changeStatus)
		{
			_saveFinished = saveFinished;
			_saveFailed = saveFailed;
			_promptToEnableSave = promptToEnableSave;
			_confirmSave = confirmSave;
			_saveDisabled = saveDisabled;
			_changeStatus = changeStatus;

			var nvGroupIds = this._changeStatus.GetChangedNVGroupIds();

			if (nvGroupIds.Length == 0)
			{
				nvGroupIds = this._sidDocument.NonVolatileGroupIds;
			}

			this._groupIdsEnumerator = nvGroupIds.GetEnumerator();

			SaveNextGroup();
		}

		/// <summary>
		/// Cancelling is allowed only between command invocations, not while one is running.
		/// </summary>
		public bool CanCancel
		{
			get { return !_saveValuesCommand.Invoking; }
		}

		private void SaveNextGroup()
		{
			if (_groupIdsEnumerator.MoveNext())
			{
				// Each group id is unboxed as uint and passed as a single-number TextValue
				// argument; SaveNextGroup is the success continuation, so the loop advances only
				// when a save completes.
				TextValue tv = new TextValue(new double[] { ((uint)_groupIdsEnumerator.Current) });
				_saveValuesCommand.Invoke(
					new[] { tv },
					_promptToEnableSave,
					_confirmSave,
					_saveDisabled,
					SaveNextGroup,
					_saveFailed);
			}
			else
			{
				SaveValuesFinished(_saveFinished);
			}
		}

		private void SaveValuesFinished(Action saveFinished)
		{
			// The command is disposed before the caller is told the save has finished; Dispose
			// disposes it again later.
			this._saveValuesCommand.Dispose();

			saveFinished();
			this._changeStatus.Reset();
		}
	}
}
