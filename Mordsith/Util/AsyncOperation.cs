/*
 * Runs a subclass's DoWork on a background thread and reports the outcome through one of three
 * events on the target's thread. Start sets the started flag and launches the thread. Cancel only
 * raises a flag, which DoWork is expected to poll, and DoWork calls AcknowledgeCancel when it
 * stops early. All shared flags are read and written under a lock on the instance. That same
 * object is the monitor WaitUntilDone sleeps on until InternalStart marks the operation done.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Mordsith.Failure;

namespace Mordsith.Util
{
	/// <summary>
	/// ワーカースレッドで DoWork を実行し、結果をターゲットのスレッドに通知する非同期処理
	/// </summary>
	public abstract class AsyncOperation
	{
		private readonly ISynchronizeInvoke _target;
		private readonly TimeSpan _timeout;
		private bool _started;
		private bool _done;
		private bool _cancel_requested;
		private bool _cancel_acknowledged;
		private Exception _exception;

		public event EventHandler Completed;
		public event EventHandler Cancelled;
		public event ThreadExceptionEventHandler Failed;

		protected AsyncOperation(ISynchronizeInvoke target) : this(target, Timeout.InfiniteTimeSpan) {}

		protected AsyncOperation(ISynchronizeInvoke target, TimeSpan timeout)
		{
			_target = target;
			_timeout = timeout;
		}

		public ISynchronizeInvoke Target { get { return _target; } }

		public bool IsDone { get { lock (this) return _done; } }

		public bool CancelRequested { get { lock (this) return _cancel_requested; } }

		/// <summary>
		/// キャンセルも例外もなく終了したか
		/// </summary>
		public bool HasCompleted { get { lock (this) return _done && !_cancel_acknowledged && _exception == null; } }

		public void Start()
		{
			lock (this) _started = true;
			Thread th = new Thread(new ThreadStart(InternalStart));
			th.IsBackground = true;
			th.Start();
		}

		public void Cancel()
		{
			lock (this) _cancel_requested = true;
		}

		public void CancelAndWait()
		{
			Cancel();
			WaitUntilDone();
		}

		public void WaitUntilDone()
		{
			// Returns at once if Start was never called, since nothing would ever pulse.
			lock (this)
			{
				while (_started && !_done) Monitor.Wait(this);
			}
		}

		protected void AcknowledgeCancel()
		{
			lock (this) _cancel_acknowledged = true;
		}

		/// <summary>
		/// 非同期呼び出しの完了を待つ。キャンセルされたら false を返す。
		/// </summary>
		protected bool CancelableWait(IAsyncResult ar)
		{
			DateTime start = DateTime.Now;
			// Polls every 100 ms so a cancel request or the timeout is noticed while the call is
			// still pending.
			while (!ar.AsyncWaitHandle.WaitOne(100, false))
			{
				if (this.CancelRequested) return false;
				// With a 5 s timeout, the first poll after 5 s of wall-clock time throws; an
				// infinite timeout never does.
				if (_timeout != Timeout.InfiniteTimeSpan && DateTime.Now - start > _timeout)
					throw new TimeOutException();
			}
			// A cancel requested while the call was finishing still makes the result false.
			return !this.CancelRequested;
		}

		/// <summary>
		/// ターゲットのスレッドでデリゲートを非同期に呼び出す
		/// </summary>
		protected void FireAsync(Delegate dlg, params object[] args)
		{
			if (dlg == null) return;
			// Without a target, handlers run synchronously on the worker thread.
			if (_target == null)
				dlg.DynamicInvoke(args);
			else
				_target.BeginInvoke(dlg, args);
		}

		protected abstract void DoWork();

		protected virtual void OnFailed(Exception e) {}

		private void InternalStart()
		{
			Exception error = null;
			try
			{
				DoWork();
			}
			catch (Exception e)
			{
				error = e;
				// Exceptions from OnFailed are swallowed so the done flag and the Failed event
				// still follow.
				try { OnFailed(e); }
				catch (Exception) {}
			}
			bool cancelled;
			lock (this)
			{
				_exception = error;
				_done = true;
				// Read inside the lock so the event choice below matches the state published here.
				cancelled = _cancel_acknowledged;
				Monitor.PulseAll(this);
			}
			try
			{
				// An exception wins over an acknowledged cancel.
				if (error != null)
					FireAsync(Failed, this, new ThreadExceptionEventArgs(error));
				else if (cancelled)
					FireAsync(Cancelled, this, EventArgs.Empty);
				else
					FireAsync(Completed, this, EventArgs.Empty);
			}
			catch (InvalidOperationException)
			{
				// ターゲットが既に破棄されている
			}
		}
	}
}
