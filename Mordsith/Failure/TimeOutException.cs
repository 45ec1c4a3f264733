/*
 * Signals that a wait ran past its allowed time limit, with a fixed message.
 */
using System;

namespace Mordsith.Failure
{
	/// <summary>
	/// 待ち時間が上限を超えた
	/// </summary>
	public class TimeOutException : ApplicationException
	{
		public TimeOutException() : base("タイムアウトしました。") {}
	}
}
