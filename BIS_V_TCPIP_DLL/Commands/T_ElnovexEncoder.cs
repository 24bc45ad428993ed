/*
 * Turns request objects into bytes and received bytes back into response objects. Encode records
 * the runtime type of each request it writes, and Decode uses that stored type to look up the
 * matching response type in RequestResponsePairs. So a Decode depends on an earlier Encode on the
 * same instance. The response is then created, given the ResponseInstance set through
 * SetResponse_Instance if there is one, and filled from the received bytes. Many requests share
 * T_RESP_ACK as their response, so the table maps many keys to that one type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using BIS_V_TCPIP_DLL.Commands.Requests;
using BIS_V_TCPIP_DLL.Commands.Responses;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands
{
	/// <summary>
	/// Processor for ElnovexRequest/Response serialization/deserialization.
	/// </summary>
	internal class T_ElnovexEncoder : IF_Encoder
	{
		// #################################################################################
		#region Fields & props

		// stores the type of the last encoded request (current response type is derived from it)

		private object  ResponseInstance = null;
		/// <summary>
		/// Overwritten by every Encode and read by the next Decode, so one instance can track only
		/// one outstanding request at a time.
		/// </summary>
		private Type    RequestType      = null;

		#endregion

		// #################################################################################

		/// <summary>
		/// Encodes request to byte array.
		/// </summary>
		public byte[] Encode(object message)
		{
			// store request type for decoding
			RequestType = message.GetType();

			byte[] rawBytes = null;
            using (MemoryStream ms = new MemoryStream())
            {
                // A message that does not implement IF_ByteArraySerializable writes nothing, so
                // Encode returns a zero-length array rather than null.
                IF_ByteArraySerializable req = message as IF_ByteArraySerializable;
                if (req != null) // message dependant implementation 
                {
                    req.WriteBytes(ms);
                }

                // ToArray copies what was written before the using block disposes the stream.
                rawBytes = ms.ToArray();
            }

			return rawBytes;
		}

		// #################################################################################

		/// <summary>
		/// Decodes response from byte array.
		/// </summary>
		public object Decode(byte[] data)
		{
			// Marks the start of decoding in the trace.
			T_TraceClient.TraceMessDateTime(TraceEventType.Start, GetType().ToString(), "Decode");
			Type respType = null;

            

            // determine response type
            try
            {
    			// The indexer throws KeyNotFoundException for any request type missing from the
    			// table. For example, a stored T_REQ_Select resolves to T_RESP_ACK.
    			respType = RequestResponsePairs[RequestType]; // it throws exception in the case of not found key (type)
            }
            catch(Exception ex)
            {
				// Builds one warning line that names the request type and every known pair, each
				// rendered as "[request, response], ", so an unmapped request can be diagnosed
				// from the trace.
				string trace = "_requestType: ";
				trace       += RequestType.ToString();
				trace       += "available _requestResponsePairs: ";

				foreach (KeyValuePair<Type, Type> type_pair in RequestResponsePairs)
				{
					trace += type_pair.ToString();
					trace += ", ";
				}

				trace       += "catch exception: ";
				trace       += ex.Message;

				T_TraceClient.TraceMessDateTime(TraceEventType.Warning, GetType().ToString(), "Decode", "", trace);
				
				// A bare throw rethrows the original lookup exception with its stack trace, so the
				// caller still sees the failure after it is traced.
				throw;
            }
			
			// Activator.CreateInstance needs a public parameterless constructor on every response
			// type listed in the table.
			object   resp = Activator.CreateInstance(respType);
			IF_Response resp_interface = resp as IF_Response;
			
			// set response instance, in which to store callback event 
			if ((resp_interface != null) && (ResponseInstance != null))
			{
				// The instance is attached only when the response implements IF_Response and
				// SetResponse_Instance has supplied a non-null value. Otherwise the response keeps
				// its own default.
				resp_interface.ResponseInstance = ResponseInstance;
			}
			
			using (MemoryStream ms = new MemoryStream(data))
			{
                IF_ByteArraySerializable resp_byte_array = resp as IF_ByteArraySerializable;

                // A response type without IF_ByteArraySerializable is returned freshly
                // constructed, and the received data is ignored.
                if (resp_byte_array != null) // message dependant implementation
                {
                    resp_byte_array.ReadBytes(ms);
                }
			}

			// The result is typed as object, so callers cast it to the concrete response type they
			// expect.
			return resp;
		}

		// #################################################################################

		/// <summary>
		/// Externally sets response instance.
		/// </summary>
		public void SetResponse_Instance(object resp_instance)
		{
			// The stored value stays in place for every later Decode on this instance until it is
			// replaced.
			ResponseInstance = resp_instance;
		}

		// #################################################################################
		#region Fields

		/// <summary>
		/// Holds mapping between request types and response types.
		/// Many commands are answered by a plain ACK response.
		/// </summary>
		private Dictionary<Type, Type> RequestResponsePairs = new Dictionary<Type, Type>()
        {
            { typeof(T_REQ_ReadVersion), typeof(T_RESP_ReadVersion) },
            { typeof(T_REQ_GetNumberOfTags), typeof(T_RESP_GetNumberOfTags)},
            { typeof(T_REQ_GetMultipleTags), typeof(T_RESP_GetMultipleTags)},
            { typeof(T_REQ_GetMultipleTagsExt), typeof(T_RESP_GetMultipleTagsExt)},
            { typeof(T_REQ_Select), typeof(T_RESP_ACK)},
            { typeof(T_REQ_Unselect), typeof(T_RESP_ACK)},
            { typeof(T_REQ_ReadUserData), typeof(T_RESP_ReadUserData)},
            { typeof(T_REQ_ReadUserDataExt), typeof(T_RESP_ReadUserDataExt)},
            { typeof(T_REQ_ReadUserDataBulk), typeof(T_RESP_ReadUserDataBulk)},
            { typeof(T_REQ_ReadUserDataBulkExt), typeof(T_RESP_ReadUserDataBulkExt)},
            { typeof(T_REQ_WriteUserData), typeof(T_RESP_ACK)},
            { typeof(T_REQ_WriteUserDataExt), typeof(T_RESP_ACK) },
            { typeof(T_REQ_WriteUserDataBulk), typeof(T_RESP_WriteUserDataBulk)},
            { typeof(T_REQ_WriteUserDataBulkExt), typeof(T_RESP_WriteUserDataBulkExt)},
			{ typeof(T_REQ_InitCRC), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_InitCRCExt), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_WriteConstant), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_ReadTypeAndSerial), typeof(T_RESP_ReadTypeAndSerial)},
			{ typeof(T_REQ_IOlinkSyncRead), typeof(T_RESP_IOlinkSyncRead)},
			{ typeof(T_REQ_IOlinkSyncWrite), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_IOlinkAsyncRead), typeof(T_RESP_IOlinkAsyncRead)},
			{ typeof(T_REQ_IOlinkAsyncWrite), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_IOlinkConfigRead), typeof(T_RESP_IOlinkConfigRead)},
			{ typeof(T_REQ_IOlinkConfigWrite), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_IOlinkGetInput), typeof(T_RESP_IOlinkGetInput)},
			{ typeof(T_REQ_IOlinkSetOutput), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_ReadParameter), typeof(T_RESP_ReadParameter)},
			{ typeof(T_REQ_WriteParameter), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_GetAntennaPower), typeof(T_RESP_GetAntennaPower)},
			{ typeof(T_REQ_SetAntennaPower), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_GetDeviceParameter), typeof(T_RESP_GetDeviceParameter)},
			{ typeof(T_REQ_SetDeviceParameter), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_GetHeadParameter), typeof(T_RESP_GetHeadParameter)},
			{ typeof(T_REQ_SetHeadParameter), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_GetNetParameter), typeof(T_RESP_GetNetParameter)},
			{ typeof(T_REQ_SetNetParameter), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_ReadEPC), typeof(T_RESP_ReadEPC)},
			{ typeof(T_REQ_WriteEPC), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_ReadTID), typeof(T_RESP_ReadTID)},	
			{ typeof(T_REQ_UHF_ReadSelection), typeof(T_RESP_UHF_ReadSelection)},
			{ typeof(T_REQ_UHF_WriteSelection), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_Copy), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_SetDisplayOutput), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_SetKill), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_GetRSSI), typeof(T_RESP_GetRSSI)},
			{ typeof(T_REQ_SetLock), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_SetCustomParam), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_GetTagTypeAndID), typeof(T_RESP_GetTagTypeAndID)},
			{ typeof(T_REQ_UnivTagListGet), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_UnivTagRead), typeof(T_RESP_ACK)},
			{ typeof(T_REQ_UnivTagWrite), typeof(T_RESP_ACK)}
        };

		#endregion

	}
}
