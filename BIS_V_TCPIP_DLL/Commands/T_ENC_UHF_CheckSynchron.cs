using System;
using System.Linq;
using System.Text;
using System.IO;
using BIS_V_TCPIP_DLL.Commands.Requests_UHF;
using BIS_V_TCPIP_DLL.Commands.Responses_UHF;

namespace BIS_V_TCPIP_DLL.Commands
{
	/// <summary>
	/// Encoder/decoder function for name: "Check synchron"
	/// </summary>
	internal class T_ENC_UHF_CheckSynchron : IF_Encoder
	{
		/// <summary>
		/// Held here for the caller; Decode does not read it.
		/// </summary>
		private object  _responseInstance = null;

		// #################################################################################

		/// <summary>
		/// Index of the BIS_V head the command addresses.
		/// </summary>
		public int BIS_V_HeadIndex { get; set; }
		
		/// <summary>
		/// The response object instance.
		/// </summary>
		public object ResponseInstance
		{
			get { return _responseInstance; }
			set { _responseInstance = value; }
		}

		/// <summary>
		/// Externally sets response instance.
		/// </summary>
		public void SetResponse_Instance(object resp_instance)
		{
			ResponseInstance = resp_instance;
		}

		// #################################################################################

		public T_ENC_UHF_CheckSynchron(int curr_bis_v_head)
		{ 
			this.BIS_V_HeadIndex = curr_bis_v_head;
		}

		/// <summary>
		/// Encodes request to byte array.
		/// </summary>
		public byte[] Encode(object message)
		{
			// type cast
			T_REQ_UHF_CheckSynchron req = (T_REQ_UHF_CheckSynchron)message;
			
			byte[] rawBytes = null;
			using (MemoryStream ms = new MemoryStream())
			{
				// The cast above throws InvalidCastException if the message is any other request
				// type.
				req.WriteBytes(ms);
				rawBytes = ms.ToArray();
			}

			return rawBytes;
		}

		/// <summary>
		/// Decodes response from byte array.
		/// </summary>
		public object Decode(byte[] data)
		{
			T_RESP_UHF_CheckSynchron resp = new T_RESP_UHF_CheckSynchron();
			using (MemoryStream ms = new MemoryStream(data))
			{
				// Decode always returns a new response object; what ReadBytes makes of short or
				// empty data depends on the response class.
				resp.ReadBytes(ms);
			}

			return resp;
		}
	}
}
