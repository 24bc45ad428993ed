/*
 * Keeps a 25-byte ASCII parameter string for the reader's network setup in step with its decoded
 * values: each setter writes its value as text into a fixed slot, and assigning ParamBytes_ba
 * parses the whole string back into the fields. Bytes 0-23 hold twelve two-character hex fields in
 * the order IP address, net mask, gateway, four octets each, and byte 24 holds the addressing mode
 * as '0' or '1'.
 */
using System;
using System.Text;

namespace BIS_V_TCPIP_DLL.Helpers
{
	///<summary>
	/// Data structure and helper methoda to edit the parameter string of the reader network setup
	///</summary>
#	pragma warning disable 1591
	public class T_NetParameters
	{
		/// <summary>
		/// Created byte vector for parameter string
		/// </summary>
		private byte[] _paramBytes_ba = new byte[25];

		#region IP-Adress Fields
		/// <summary>
		/// Each octet property stores the number and also rewrites its own two characters in the
		/// buffer, so reading ParamBytes_ba afterwards gives the updated string.
		/// </summary>
		private uint _address1;
		public uint Address1
		{
			get { return this._address1; }
			set
			{
				this._address1 = value ;
				// Only the first two characters of the hex text are copied, so a value fits only
				// if it is 0 to 255; for example 10 becomes "0a" and 192 becomes "c0".
				string temp = _address1.ToString("x2");
				Array.Copy(Encoding.ASCII.GetBytes(temp), 0, _paramBytes_ba, 0, 2);
			}
		}
		private uint _address2;
		public uint Address2
		{
			get { return this._address2; }
			set
			{
				this._address2 = value ;
				string temp = _address2.ToString("x2");
				Array.Copy(Encoding.ASCII.GetBytes(temp), 0, _paramBytes_ba, 2, 2);
			}
		}
		private uint _address3;
		public uint Address3
		{
			get { return this._address3; }
			set
			{
				this._address3 = value ;
				string temp = _address3.ToString("X2");
				Array.Copy(Encoding.ASCII.GetBytes(temp), 0, _paramBytes_ba, 4, 2);
			}
		}
		private uint _address4;
		public uint Address4
		{
			get { return this._address4; }
			set
			{
				this._address4 = value ;
				string temp = _address4.ToString("x2");
				Array.Copy(Encoding.ASCII.GetBytes(temp), 0, _paramBytes_ba, 6, 2);
			}
		}
		#endregion

		#region NetMask Fields
		private uint _netmask1;
		public uint Netmask1
		{
			get { return this._netmask1; }
			set
			{
				this._netmask1 = value ;
				string temp = _netmask1.ToString("x2");
				Array.Copy(Encoding.ASCII.GetBytes(temp), 0, _paramBytes_ba, 8, 2);
			}
		}
		private uint _netmask2;
		public uint Netmask2
		{
			get { return this._netmask2; }
			set
			{
				this._netmask2 = value ;
				string temp = _netmask2.ToString("x2");
				Array.Copy(Encoding.ASCII.GetBytes(temp), 0, _paramBytes_ba, 10, 2);
			}
		}
		private uint _netmask3;
		public uint Netmask3
		{
			get { return this._netmask3; }
			set
			{
				this._netmask3 = value ;
				string temp = _netmask3.ToString("x2");
				Array.Copy(Encoding.ASCII.GetBytes(temp), 0, _paramBytes_ba, 12, 2);
			}
		}
		private uint _netmask4;
		public uint Netmask4
		{
			get { return this._netmask4; }
			set
			{
				this._netmask4 = value ;
				string temp = _netmask4.ToString("x2");
				Array.Copy(Encoding.ASCII.GetBytes(temp), 0, _paramBytes_ba, 14, 2);
			}
		}
		#endregion

		#region Gateway fields
		private uint _gateway1;
		public uint Gateway1
		{
			get { return this._gateway1; }
			set
			{
				this._gateway1 = value ;
				string temp = _gateway1.ToString("x2");
				Array.Copy(Encoding.ASCII.GetBytes(temp), 0, _paramBytes_ba, 16, 2);
			}
		}
		private uint _gateway2;
		public uint Gateway2
		{
			get { return this._gateway2; }
			set
			{
				this._gateway2 = value ;
				string temp = _gateway2.ToString("x2");
				Array.Copy(Encoding.ASCII.GetBytes(temp), 0, _paramBytes_ba, 18, 2);
			}
		}
		private uint _gateway3;
		public uint Gateway3
		{
			get { return this._gateway3; }
			set
			{
				this._gateway3 = value ;
				string temp = _gateway3.ToString("x2");
				Array.Copy(Encoding.ASCII.GetBytes(temp), 0, _paramBytes_ba, 20, 2);
			}
		}
		private uint _gateway4;
		public uint Gateway4
		{
			get { return this._gateway4; }
			set
			{
				this._gateway4 = value ;
				string temp = _gateway4.ToString("x2");
				Array.Copy(Encoding.ASCII.GetBytes(temp), 0, _paramBytes_ba, 22, 2);
			}
		}
		#endregion

		//Enable dynamic adress via DHCP
		#region DHCP
		private bool _isStatic_bool = true;
		public bool IsStatic_bool
		{
			get { return _isStatic_bool; }
			set
			{
				_isStatic_bool = value;
				// Byte 24 is '0' (0x30) for static addressing and '1' (0x31) for DHCP, which
				// matches the zero-filled default and the initial true value.
				if (_isStatic_bool)
				{
					_paramBytes_ba[24] = 0x30;
				}
				else
				{
					_paramBytes_ba[24] = 0x31;
				}
			}
		}
		#endregion

		///<summary>
		///PROPERTY: gets or sets the total Net paramter string
		///</summary>
		public byte[] ParamBytes_ba
		{
			get { return _paramBytes_ba; }
			set
			{
				// For arrays Object.Equals compares references, so assigning the same array
				// instance again skips the parse, while a different array with equal contents is
				// parsed again.
				if(Object.Equals(_paramBytes_ba, value))
				{
					return;
				}
				// The caller's array is kept rather than copied, so later property sets write into
				// that same array; it needs at least 25 bytes for the parse below.
				_paramBytes_ba = value;

				if (_paramBytes_ba == null)
					return;

				//12 values, two hex chars each
				int index_new = 0;
				for (int i = 0; i < 12; i++)
				{
					index_new = i*2;
					string temp = Encoding.ASCII.GetString(_paramBytes_ba, index_new, 2);
					UInt32 out_temp = 0;
					// If the pair is not valid hex, TryParse leaves out_temp at 0, so that octet
					// reads as 0; for example "c0" gives 192.
					UInt32.TryParse(temp, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out out_temp);
					// The backing fields are assigned directly so the buffer being parsed is not
					// rewritten by the octet setters.
					switch (i)
					{
						case 0:
							_address1 = out_temp;
							break;
						case 1:
							_address2 = out_temp;
							break;
						case 2:
							_address3 = out_temp;
							break;
						case 3:
							_address4 = out_temp;
							break;
						case 4:
							_netmask1 = out_temp;
							break;
						case 5:
							_netmask2 = out_temp;
							break;
						case 6:
							_netmask3 = out_temp;
							break;
						case 7:
							_netmask4 = out_temp;
							break;
						case 8:
							_gateway1 = out_temp;
							break;
						case 9:
							_gateway2 = out_temp;
							break;
						case 10:
							_gateway3 = out_temp;
							break;
						case 11:
							_gateway4 = out_temp;
							break;
					}
				}
				
				// Only bit 0 of byte 24 is tested: '1' (0x31) means DHCP and '0' (0x30) means
				// static. Going through the property then writes the normalized character back
				// into byte 24.
				if((_paramBytes_ba[24] & 0x01) !=0)
				{
					IsStatic_bool = false;
				}
				else
				{
					IsStatic_bool = true;
				}

			}
		}
		#region Constructors
		/// <summary>
		/// Filling every byte with '0' makes a fresh instance read as all octets 0 with static
		/// addressing, which agrees with the field defaults.
		/// </summary>
		public T_NetParameters()
		{
			//Set chars
			for (uint k = 0; k < _paramBytes_ba.Length; k++)
			{
				_paramBytes_ba[k] = 0x30;// "0"
			}
		}
		#endregion

		/// <summary>
		/// Overrides the ToString method to phrase the object's data into a string.
		/// </summary>
		///<returns>
		///<p type="output">whole device parameter as string</p>
		///</returns>
		public override string ToString()
		{
			string temp = "";
			temp += "Net parameters: " + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, this.ParamBytes_ba);
			// The octets are shown here in decimal even though the buffer stores them as hex text.
			temp+= "| IP Address: " + this.Address1.ToString() + "." + this.Address2.ToString() + "." + this.Address3.ToString() + "." + this.Address4.ToString();
			temp+= ", Net Mask: " + this.Netmask1.ToString() + "." + this.Netmask2.ToString() + "." + this.Netmask3.ToString() + "." + this.Netmask4.ToString();
			temp+= ", Gateway: " + this.Gateway1.ToString() + "." + this.Gateway2.ToString() + "." + this.Gateway3.ToString() + "." + this.Gateway4.ToString();
			if (this.IsStatic_bool == true)
			{
				temp += "| IP config : Static";
			}
			else
			{
				temp += "| IP config : DHCP";
			}

			return temp;
		}
#pragma warning restore 1591

	}

}
