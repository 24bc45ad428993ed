using System;

namespace BIS_V_TCPIP_DLL.Helpers
{
	///<summary>
	/// Data structure and helper methoda to edit the parameter string of the device configuration
	///</summary>
#	pragma warning disable 1591
	public class T_DeviceParameters
	{
		/// <summary>
		/// Created byte vector for parameter string
		/// </summary>
		private byte[] _paramBytes1_ba = new byte[2];
		/// <summary>
		/// The two arrays use different encodings: ParamBytes1 holds raw bit flags in byte 1, and
		/// ParamBytes2 holds ASCII '0'/'1' chars.
		/// </summary>
		private byte[] _paramBytes2_ba = new byte[7];

		/// <summary>
		/// PROPERTY: Helper property contains device parameters
		///                   BYTE 2
		///                   b0 - IS_DISPLAY
		///                   b1 - IS_ENERGY_SAVING
		/// </summary>
		public byte[] ParamBytes1_ba
		{
			get { return _paramBytes1_ba; }
			set
			{
				if (Object.Equals(_paramBytes1_ba, value))
				{
					return;
				}
				this._paramBytes1_ba = value;

				if (_paramBytes1_ba == null)
					return;

				// Byte 1 bit 0 is display and bit 1 is energy saving; byte 0 is not decoded here.
				if ((_paramBytes1_ba[1] & 0x01) != 0)
				{
					// Setting through the properties writes the same bits back into the array that
					// was just assigned.
					IsDisplay_bool = true;
				}
				else
				{
					IsDisplay_bool = false;
				}
				if ((_paramBytes1_ba[1] & 0x02) != 0)
				{
					IsEnergySaving_bool = true;
				}
				else
				{
					IsEnergySaving_bool = false;
				}
			}
		}

		/// <summary>
		/// PROPERTY: Helper property contains Host Name parameters}
		///    Read only! Use Parameter Properties!
		/// </summary>
		public byte[] ParamBytes2_ba
		{
			get { return _paramBytes2_ba; }
		}

		private bool _isDisplay_bool;
		/// <summary>
		/// PROPERTY: Bool to switch ON/OFF the display
		///               True  - ON
		///               False - OFF
		/// </summary>
		public bool IsDisplay_bool
		{
			get { return this._isDisplay_bool; }
			set
			{
				if (_isDisplay_bool == value)
				{
					return;
				}
				_isDisplay_bool = value;

				if (_isDisplay_bool)
				{
					_paramBytes1_ba[1] |= 0x01;
				}
				else
				{
					// Masking with 0xFE clears bit 0 only.
					_paramBytes1_ba[1] &= 0xFE;
				}
			}
		}

		private bool _isEnergySaving_bool;
		/// <summary>
		/// PROPERTY: Bool to switch ON/OFF the energy saving mode
		///               True  - ON
		///               False - OFF
		/// </summary>
		public bool IsEnergySaving_bool
		{
			get { return this._isEnergySaving_bool; }
			set
			{
				if (_isEnergySaving_bool == value)
				{
					return;
				}
				this._isEnergySaving_bool = value;
				if (_isEnergySaving_bool)
				{
					_paramBytes1_ba[1] |= 0x02;
				}
				else
				{
					// Masking with 0xFD clears bit 1 only.
					_paramBytes1_ba[1] &= 0xFD;
				}
			}
		}

		private bool _isMultimode_bool;
		/// <summary>
		/// PROPERTY: Bool to switch ON/OFF the multimode
		///               True  - ON
		///               False - OFF
		/// </summary>
		public bool IsMultimode_bool
		{
			get { return this._isMultimode_bool; }
			set
			{
				this._isMultimode_bool = value ;
				if (_isMultimode_bool)
				{
					// Index 0 is multimode and indices 1 to 4 are heads 1 to 4; index 5 and 6 are
					// never written after the constructor.
					_paramBytes2_ba[0] = 0x31; // "1";
				}
				else
				{
					_paramBytes2_ba[0] = 0x30;// "0";
				}
			}
		}

		private bool _isHead1_ON_bool;
		/// <summary>
		/// PROPERTY: Bool to switch ON/OFF the antenna of head 1
		///               True  - ON
		///               False - OFF
		/// </summary>
		public bool IsHead1_ON_bool
		{
			get { return this._isHead1_ON_bool; }
			set
			{
				this._isHead1_ON_bool = value ;
				if (_isHead1_ON_bool)
				{
					_paramBytes2_ba[1] = 0x31;// "1";
				}
				else
				{
					_paramBytes2_ba[1] = 0x30;// "0";
				}
			}
		}

		private bool _isHead2_ON_bool;
		/// <summary>
		/// PROPERTY: Bool to switch ON/OFF the antenna of head 2
		///               True  - ON
		///               False - OFF
		/// </summary>
		public bool IsHead2_ON_bool
		{
			get { return this._isHead2_ON_bool; }
			set
			{
				this._isHead2_ON_bool = value ;
				if (_isHead2_ON_bool)
				{
					_paramBytes2_ba[2] = 0x31;// "1";
				}
				else
				{
					_paramBytes2_ba[2] = 0x30;// "0";
				}
			}
		}

		private bool _isHead3_ON_bool;
		/// <summary>
		/// PROPERTY: Bool to switch ON/OFF the antenna of head 3
		///               True  - ON
		///               False - OFF
		/// </summary>
		public bool IsHead3_ON_bool
		{
			get { return this._isHead3_ON_bool; }
			set
			{
				this._isHead3_ON_bool = value ;
				if (_isHead3_ON_bool)
				{
					_paramBytes2_ba[3] = 0x31;// "1";
				}
				else
				{
					_paramBytes2_ba[3] = 0x30;// "0";
				}
			}
		}

		private bool _isHead4_ON_bool;
		/// <summary>
		/// PROPERTY: Bool to switch ON/OFF the antenna of head 4
		///               True  - ON
		///               False - OFF
		/// </summary>
		public bool IsHead4_ON_bool
		{
			get { return this._isHead4_ON_bool; }
			set
			{
				this._isHead4_ON_bool = value ;
				if (_isHead4_ON_bool)
				{
					_paramBytes2_ba[4] = 0x31;// "1";
					
				}
				else
				{
					_paramBytes2_ba[4] = 0x30;// "0";
				}
			}
		}
		#region Constructors
		public T_DeviceParameters()
		{
			//Set chars
			for (int k = 0; k < _paramBytes2_ba.Length; k++)
			{
				// Only ParamBytes2 is filled with '0'; ParamBytes1 starts as binary zeros, because
				// it holds bit flags.
				_paramBytes2_ba[k] = 0x30; // "0";
			}
		}
		#endregion

		/// <summary>
		/// Overrides the ToString method to phrase the object's data into a string.
		/// </summary>
		///<returns>
		///<p type="output">device parameter as string</p>
		///</returns>
		public override string ToString()
		{
			return "" + "Dev parameters: " + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, this.ParamBytes1_ba) + "| IsDisplay: " + this.IsDisplay_bool.ToString() + ", IsEnergySaving: " + this.IsEnergySaving_bool.ToString() + "| IsMultimode: " + this.IsMultimode_bool.ToString() + "| IsHead1_ON: " + this.IsHead1_ON_bool.ToString() + ", IsHead2_ON: " + this.IsHead2_ON_bool.ToString() + ", IsHead3_ON: " + this.IsHead3_ON_bool.ToString() + ", IsHead4_ON: " + this.IsHead4_ON_bool.ToString();
		}
#pragma warning restore 1591
	}


}
