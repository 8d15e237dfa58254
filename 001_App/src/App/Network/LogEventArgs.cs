/*
 * Carries one log message as event data; only the constructor sets it.
 */
using System;

namespace App.Network
{
	internal class LogEventArgs : EventArgs
	{
		private string _message;

		public string Message
		{
			get
			{
				return _message;
			}
			private set
			{
				_message = value;
			}
		}

		public LogEventArgs(string message)
		{
			Message = message;
		}
	}
}
