/*
 * Event arguments that pair a received byte array with the standard async error, cancelled and
 * user-state fields; reading Data throws first if an error or cancellation was recorded.
 */
using System;
using System.ComponentModel;

namespace BIS_V_TCPIP_DLL.Communication
{


	internal class EArg_BISVDetected : AsyncCompletedEventArgs
	{
		byte[] data;

		public EArg_BISVDetected(Exception error, bool cancelled, object userState, byte[] data)
			: base(error, cancelled, userState)
		{
			this.data = data;
		}

		public byte[] Data
		{
			get
			{
				// Throws when Error is set or Cancelled is true, so handlers should check those
				// before reading Data.
				RaiseExceptionIfNecessary();
				return data;
			}
			private set { data = value; }
		}
	}


	public class EArg_BytesReceived : AsyncCompletedEventArgs
	{
		byte[] _data;

		public EArg_BytesReceived(Exception error, bool cancelled, object userState, byte[] data)
			: base(error, cancelled, userState)
		{
			Data = data;
		}

		public byte[] Data
		{
			get
			{
				// Same guard as above: an error or cancellation makes this getter throw instead of
				// returning bytes.
				RaiseExceptionIfNecessary();
				return _data;
			}
			private set { _data = value; }
		}
	}

}
