using System;
using System.Linq;
using System.Text;


namespace BIS_V_TCPIP_DLL.Helpers
{
	///<summary>
	/// Data structure and helper methoda to edit the parameter string of one head
	///</summary>
#	pragma warning disable 1591
	public class T_HeadParameters
	{
		/// <summary>
		/// Created byte vector for parameter string
		/// </summary>
		private byte[] _paramBytes_ba = new byte[21];


		#region Head-Parameters Position Constant
		/// <summary>
		/// Layout of the 21-byte ASCII parameter string: each POS_ constant is the start index and
		/// each _Length is its char count, so the fields fill indices 0 to 20 with no gaps; keep
		/// them in step with the hard-coded offsets in the ParamBytes_ba setter.
		/// </summary>
		private const int POS_HeadNumber = 0;
		private const int POS_HeadNumber_Length = 1;

		private const int POS_HeadParam = 1;
		private const int POS_HeadParam_Length = 2;

		private const int POS_DCType = 3;
		private const int POS_DCType_Length = 2;

		private const int POS_CompCount = 5;
		private const int POS_CompCount_Length = 2;

		private const int POS_CPStatus = 7;
		private const int POS_CPStatus_Length = 1;

		private const int POS_CustParam = 8;
		private const int POS_CustParam_Length = 1;

		private const int POS_StartAddress = 9;
		private const int POS_StartAddress_Length = 6;

		private const int POS_NumofBytes = 15;
		private const int POS_NumofBytes_Length = 4;

		private const int POS_Res1 = 19;
		private const int POS_Res1_length = 1;

		private const int POS_Res2 = 20;
		private const int POS_Res2_Length = 1;

		private const int PAYLOAD_SIZE = 21;
		#endregion

		#region Head-Parameters Fields
		private uint _headNumber ;
		private byte _headMode = 0;

		private bool _headMode41_bool = false;
		private bool _headMode42_bool = false;
		private bool _headMode43_bool = false;
		private bool _headMode44_bool = false;
		private bool _headMode45_bool = false;
		private bool _headMode46_bool = false;

		private ENum_DataCarrier_Type _dCType = ENum_DataCarrier_Type.All;

		private bool _dCType41_bool = false;
		private bool _dCType42_bool = false;
		private bool _dCType43_bool = false;
		private bool _dCType44_bool = false;
		private bool _dCType45_bool = false;
		private bool _dCType46_bool = false;
		private bool _dCType47_bool = false;
		private bool _dCType48_bool = false;

		private uint _compCount_I;

		private bool _cPStatus_On_bool;
		private bool _isCustomYes_bool;

		private uint _paramStartAddress_I;
		private uint _paramBytelength_I;
		#endregion

		#region Properties
		/// <summary>
		/// PROPERTY: Helper property contains all parameters for one head
		/// </summary>
		public byte[] ParamBytes_ba
		{
			get { return _paramBytes_ba; }
			set
			{
				// An identical array reference is ignored, so the cached fields are only re-parsed
				// when a different array is assigned.
				if (Object.Equals(_paramBytes_ba, value))
				{
					return;
				}
				// The array is stored by reference, so later property setters write straight into
				// the caller's array.
				_paramBytes_ba = value;

				// A null array is stored as is and the cached fields keep their old values; any
				// setter that writes into the array will then throw.
				if (_paramBytes_ba == null)
					return;

				//HeadNumber
				string valueOfBits = "";
				UInt32 temp = 0;

				valueOfBits = Encoding.ASCII.GetString(_paramBytes_ba, 0, 1);
				// A parse failure leaves temp at 0, so unreadable text decodes to 0 rather than
				// throwing.
				UInt32.TryParse(valueOfBits, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out temp);
				_headNumber = temp;
				//HeadMode
				valueOfBits = Encoding.ASCII.GetString(_paramBytes_ba, 1, 2);
				UInt32.TryParse(valueOfBits, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out temp);
				// Goes through the private setter so the six head-mode bools are rebuilt from the
				// two hex chars, e.g. "05" gives 0x05, which sets CRC and OUTPUT_TYPE.
				this.HeadMode = (byte) temp;

				//DataCarrierType
				valueOfBits = Encoding.ASCII.GetString(_paramBytes_ba, 3, 2);
				// Unlike the neighbouring fields this one is read as decimal, matching the "d2"
				// format OUT_DCType_Handler writes.
				UInt32.TryParse(valueOfBits, out temp);
				// Routed through DCType so exactly one DCTypeNN bool is set and the two chars are
				// written back in "d2" form; an unknown number is still cast and leaves all of
				// them false.
				this.DCType = (ENum_DataCarrier_Type) temp;
				
				//CompCount
				valueOfBits = Encoding.ASCII.GetString(_paramBytes_ba, 5, 2);
				UInt32.TryParse(valueOfBits, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out temp);
				_compCount_I = temp;

				//CPStatus
				valueOfBits = Encoding.ASCII.GetString(_paramBytes_ba, 7, 1);
				_cPStatus_On_bool = valueOfBits == "1" ? true : false;
				//Custom Parameter Format
				valueOfBits = Encoding.ASCII.GetString(_paramBytes_ba, 8, 1);
				_isCustomYes_bool = valueOfBits == "1" ? true : false;

				//StartAdress
				valueOfBits = Encoding.ASCII.GetString(_paramBytes_ba, 9, 6);
				// Start address and byte count are decimal, while head mode and compare count are
				// hex.
				UInt32.TryParse(valueOfBits, out temp);
				_paramStartAddress_I = temp;
				//Number of Bytes
				valueOfBits = Encoding.ASCII.GetString(_paramBytes_ba, POS_NumofBytes, 4);
				UInt32.TryParse(valueOfBits, out temp);
				_paramBytelength_I = temp;
			}
		}

		/// <summary>
		/// PROPERTY: HEAD Number to edit
		///                    0-3 for BIS V
		///                    0   for BIS M
		/// </summary>
		public UInt32 HeadNumber
		{
			get { return this._headNumber; }
			set
			{
				this._headNumber = value ;
				// "d1" gives a single char only for 0 to 9; Array.Copy takes just the first char
				// of a longer string.
				string temp = _headNumber.ToString("d1");
				Array.Copy(Encoding.ASCII.GetBytes(temp), 0, _paramBytes_ba, POS_HeadNumber, POS_HeadNumber_Length);
			}
		}

		#region Head-Mode

		/// <summary>
		/// PROPERTY: Head control byte construct, all parameters
		/// </summary>
		public byte HeadMode
		{
			get { return _headMode; }
			// Private, because head mode changes from outside go through the single-bit
			// HeadModeNN_bool properties.
			private set
			{
				this._headMode = value ;
				IN_HeadMode_Handler(_headMode);
			}
		}

		public bool HeadMode41_bool
		{
			get { return this._headMode41_bool; }
			set
			{
				this._headMode41_bool = value ;
				// Each bool setter flips only its own bit in _headMode and rewrites the two hex
				// chars at index 1.
				OUT_HeadMode_Handler(_headMode41_bool,  ENum_HeadMode.CRC);
			}
		}

		public bool HeadMode42_bool
		{
			get { return this._headMode42_bool; }
			set
			{
				this._headMode42_bool = value ;
				OUT_HeadMode_Handler(_headMode42_bool,  ENum_HeadMode.DYNAMIC);
			}
		}

		public bool HeadMode43_bool
		{
			get { return this._headMode43_bool; }
			set
			{
				this._headMode43_bool = value ;
				OUT_HeadMode_Handler(_headMode43_bool,  ENum_HeadMode.OUTPUT_TYPE);
			}
		}

		public bool HeadMode44_bool
		{
			get { return this._headMode44_bool; }
			set
			{
				this._headMode44_bool = value ;
				OUT_HeadMode_Handler(_headMode44_bool,  ENum_HeadMode.SLOW_DETECT);
			}
		}

		public bool HeadMode45_bool
		{
			get { return this._headMode45_bool; }
			set
			{
				this._headMode45_bool = value ;
				OUT_HeadMode_Handler(_headMode45_bool,  ENum_HeadMode.REDUCED_POW);
			}
		}

		public bool HeadMode46_bool
		{
			get { return this._headMode46_bool; }
			set
			{
				this._headMode46_bool = value ;
				OUT_HeadMode_Handler(_headMode46_bool,  ENum_HeadMode.TURN_OFF_LED);
			}
		}

		#endregion

		#region Data Carrier Types
		/// <summary>
		/// PROPERTY: Set Data Carrier Type
		///            41 = All
		///            42 = Mifare
		///            43 = ISO_15693
		///            44 = EM4x02
		///            45 = Hltag1
		///            46 = HltagS
		///            47 = BIS_C ( 4 User byte)
		///            48 = BIS_C (64 User byte)
		/// </summary>
		public ENum_DataCarrier_Type DCType
		{
			get { return this._dCType; }
			set
			{
				this._dCType = value ;
				// Setting the enum clears every DCTypeNN bool, sets the one that matches and
				// writes the type into the parameter string.
				IN_DCType_Handler(_dCType);
				OUT_DCType_Handler(true, _dCType);
			}
		}
		public bool DCType41_bool
		{
			get { return this._dCType41_bool; }
			set
			{
				this._dCType41_bool = value ;
				// Setting a DCTypeNN bool to true writes that type and makes it current, but the
				// other bools are not cleared; setting it to false changes nothing else.
				OUT_DCType_Handler(_dCType41_bool, ENum_DataCarrier_Type.All);
			}
		}

		public bool DCType42_bool
		{
			get { return this._dCType42_bool; }
			set
			{
				this._dCType42_bool = value ;
				OUT_DCType_Handler(_dCType42_bool, ENum_DataCarrier_Type.Mifare);
			}
		}

		public bool DCType43_bool
		{
			get { return this._dCType43_bool; }
			set
			{
				this._dCType43_bool = value ;
				OUT_DCType_Handler(_dCType43_bool, ENum_DataCarrier_Type.ISO_15693);
			}
		}

		public bool DCType44_bool
		{
			get { return this._dCType44_bool; }
			set
			{
				this._dCType44_bool = value ;
				OUT_DCType_Handler(_dCType44_bool, ENum_DataCarrier_Type.EM4x02);
			}
		}

		public bool DCType45_bool
		{
			get { return this._dCType45_bool; }
			set
			{
				this._dCType45_bool = value ;
				OUT_DCType_Handler(_dCType45_bool, ENum_DataCarrier_Type.Hltag1);
			}
		}

		public bool DCType46_bool
		{
			get { return this._dCType46_bool; }
			set
			{
				this._dCType46_bool = value ;
				OUT_DCType_Handler(_dCType46_bool, ENum_DataCarrier_Type.HltagS);
			}
		}

		public bool DCType47_bool
		{
			get { return this._dCType47_bool; }
			set
			{
				this._dCType47_bool = value ;
				OUT_DCType_Handler(_dCType47_bool, ENum_DataCarrier_Type.BIS_C_32_Byte);
			}
		}

		public bool DCType48_bool
		{
			get { return this._dCType48_bool; }
			set
			{
				this._dCType48_bool = value ;
				OUT_DCType_Handler(_dCType48_bool, ENum_DataCarrier_Type.BIS_C_64_Byte);
			}
		}
		#endregion

		/// <summary>
		/// PROPERTY: Get and set Compare Count parameter for filtering
		///             0-62
		/// </summary>
		public UInt32 CompCount_I
		{
			get { return this._compCount_I; }
			set
			{
				// Same value returns early, so the array is only touched when the count changes.
				if (value == this._compCount_I)
				{
					return;
				}

				this._compCount_I = value;

				// Written as two uppercase hex chars, e.g. 62 gives "3E". Values above 0xFF give
				// more than two chars and only the first two are copied.
				string temp = _compCount_I.ToString("X2");
				Array.Copy(Encoding.ASCII.GetBytes(temp), 0, _paramBytes_ba, POS_CompCount, POS_CompCount_Length);
			}
		}

		/// <summary>
		/// PROPERTY: Get and set the current CP_Status
		///               true  - ON
		///               false - OFF 
		/// </summary>
		public bool CPStatus_On_bool
		{
			get { return this._cPStatus_On_bool; }
			set
			{
				this._cPStatus_On_bool = value ;
				string temp = "0";
				if (_cPStatus_On_bool)
					temp = "1";
				Array.Copy(Encoding.ASCII.GetBytes(temp), 0, _paramBytes_ba, POS_CPStatus, 1);
			}
		}

		/// <summary>
		/// PROPERTY: Get and set Custom Parameter
		///             true = Yes
		///             false = no
		/// </summary>
		public bool IsCustomYes_bool
		{
			get { return this._isCustomYes_bool; }
			set
			{
				this._isCustomYes_bool = value ;
				string temp = "0";
				if (_isCustomYes_bool)
					temp = "1";

				Array.Copy(Encoding.ASCII.GetBytes(temp), 0, _paramBytes_ba, POS_CustParam, 1);
			}
		}

		/// <summary>
		/// PROPERTY: Get and set start adress to read blocks of data carrier
		/// </summary>
		public UInt32 ParamStartAddress_I
		{
			get { return this._paramStartAddress_I; }
			set
			{
				if (value == this._paramStartAddress_I)
				{
					return;
				}
				this._paramStartAddress_I = value;

				// Zero-padded to six decimal digits, e.g. 128 gives "000128"; a value with more
				// than six digits is cut to its first six.
				string temp = _paramStartAddress_I.ToString("d6");
				Array.Copy(Encoding.ASCII.GetBytes(temp), 0, _paramBytes_ba, POS_StartAddress, POS_StartAddress_Length);
			}
		}

		/// <summary>
		/// PROPERTY: Get and set the number of Bytes to read
		/// </summary>
		public UInt32 ParamBytelength_I
		{
			get { return this._paramBytelength_I; }
			set
			{
				if (value == _paramBytelength_I)
				{
					return;
				}
				_paramBytelength_I = value;

				// Four decimal digits, e.g. 32 gives "0032".
				string temp = _paramBytelength_I.ToString("d4");
				Array.Copy(Encoding.ASCII.GetBytes(temp), 0, _paramBytes_ba, POS_NumofBytes, POS_NumofBytes_Length);
			}
		}
		#endregion

		#region Constructors
		public T_HeadParameters()
		{
			//Set chars
			for (uint k = 0; k < _paramBytes_ba.Length; k++)
			{
				// Every position starts as ASCII '0', so a new object already holds a parseable
				// all-zero parameter string.
				_paramBytes_ba[k] = 0x30;// "0"
			}
		}
		#endregion

		/// <summary>
		/// Reset Data carrier type bools
		/// </summary>
		private void ResetDCTypes()
		{
			_dCType41_bool = false;
			_dCType42_bool = false;
			_dCType43_bool = false;
			_dCType44_bool = false;
			_dCType45_bool = false;
			_dCType46_bool = false;
			_dCType47_bool = false;
			_dCType48_bool = false;
		}

		/// <summary>
		/// Private setter for _headMode byte member, change activation bools
		/// </summary>
		///<param name="control_byte">
		///<p type="input">binary representation of actual head parameters</p>
		///</param>
		private void IN_HeadMode_Handler(byte control_byte)
		{
			// Bits 0 to 5 map to HeadMode41 to HeadMode46, in the same order as the ENum_HeadMode
			// flags used in OUT_HeadMode_Handler.
			_headMode41_bool =  ((control_byte & 0x01)==0)  ? false : true;
			_headMode42_bool =  ((control_byte & 0x02)==0)  ? false : true;
			_headMode43_bool =  ((control_byte & 0x04)==0)  ? false : true;
			_headMode44_bool =  ((control_byte & 0x08)==0)  ? false : true;
			_headMode45_bool =  ((control_byte & 0x10)==0)  ? false : true;
			_headMode46_bool =  ((control_byte & 0x20)==0)  ? false : true;
		}

		/// <summary>
		/// Private setter for the bytes parameter string, update activation bit
		/// </summary>
		///<param name="onoff">
		///<p type="input">on/off</p>
		///</param>
		///
		///<param name="flag">
		///<p type="input">enumeration of HeadMode bit</p>
		///</param>
		private void OUT_HeadMode_Handler(bool onoff, ENum_HeadMode flag)
		{
			byte temp = _headMode;

			ENum_HeadMode flags = ENum_HeadMode.None;
			switch (flag)
			{
				case ENum_HeadMode.CRC:
					flags = ENum_HeadMode.CRC;
					break;
				case ENum_HeadMode.DYNAMIC:
					flags = ENum_HeadMode.DYNAMIC;
					break;
				case ENum_HeadMode.OUTPUT_TYPE:
					
					flags = ENum_HeadMode.OUTPUT_TYPE;
					break;
				case ENum_HeadMode.SLOW_DETECT:
					flags = ENum_HeadMode.SLOW_DETECT;
					break;
				case ENum_HeadMode.REDUCED_POW:
					flags = ENum_HeadMode.REDUCED_POW;
					break;
				case ENum_HeadMode.TURN_OFF_LED:
					flags = ENum_HeadMode.TURN_OFF_LED;
					break;
			}

			if (onoff)
			{
				temp |= (byte) flags;
			}
			else
			{
				// Clears only the given flag and keeps the other bits.
				temp &= (byte) ~flags;
			}
			_headMode = temp;
			// Lowercase hex is used here, while compare count uses uppercase; the parser accepts
			// both.
			string newvalue = _headMode.ToString("x2");
			Array.Copy(Encoding.ASCII.GetBytes(newvalue), 0, _paramBytes_ba, 1, 2);
		}

		/// <summary>
		/// Private setter for _dCType byte member, change activation bools
		/// </summary>
		///<param name="typein">
		///<p type="input">input datacarrier type</p>
		///</param>
		private void IN_DCType_Handler(ENum_DataCarrier_Type typein)
		{
			// The DC type is exclusive, so all bools are cleared before the matching one is set.
			ResetDCTypes();
			switch (typein)
			{
				case ENum_DataCarrier_Type.All:
					_dCType41_bool = true;
					break;
				case ENum_DataCarrier_Type.Mifare:
					_dCType42_bool = true;
					break;
				case ENum_DataCarrier_Type.ISO_15693:
					_dCType43_bool = true;
					break;
				case ENum_DataCarrier_Type.EM4x02:
					_dCType44_bool = true;
					break;
				case ENum_DataCarrier_Type.Hltag1:
					_dCType45_bool = true;
					break;
				case ENum_DataCarrier_Type.HltagS:
					_dCType46_bool = true;
					break;
				case ENum_DataCarrier_Type.BIS_C_32_Byte:
					_dCType47_bool = true;
					break;
				case ENum_DataCarrier_Type.BIS_C_64_Byte:
					_dCType48_bool = true;
					break;
			}
		}

		/// <summary>
		/// Private setter for the bytes parameter string, update activation bit
		/// </summary>
		///<param name="onoff">
		///<p type="input">on/off</p>
		///</param>
		///
		///<param name="flag">
		///<p type="input">enumeration of datacarrier type bit</p>
		///</param>
		private void OUT_DCType_Handler(bool onoff, ENum_DataCarrier_Type flag)
		{
			if (onoff)
			{
				ushort temp = 0x0000;
				temp |= (byte) flag;
				_dCType = flag;
				// "d2" writes the enum's numeric value in decimal, which is the format the array
				// parser expects at index 3.
				string newvalue = temp.ToString("d2");
				Array.Copy(Encoding.ASCII.GetBytes(newvalue), 0, _paramBytes_ba, 3, 2);
			}
		}

		/// <summary>
		/// Overrides the ToString method to phrase the object's data into a string.
		/// </summary>
		///<returns>
		///<p type="output">parameter string of one head</p>
		///</returns>
		public override string ToString()
		{
			string temp = "";
			temp += "Head parameters: " + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, this.ParamBytes_ba);
			temp += "| HeadNumber: " + this.HeadNumber.ToString();
			temp += "| Head mode: CRC: " + this.HeadMode41_bool.ToString();
			temp += ", DYNAMIC: " + this.HeadMode42_bool.ToString();
			temp += ", OUTPUT_TYPE: " + this.HeadMode43_bool.ToString();
			temp += ", SLOW_DETECT: " + this.HeadMode44_bool.ToString();
			temp += ", REDUCED_POW: " + this.HeadMode45_bool.ToString();
			temp += ", TURN_OFF_LED: " + this.HeadMode46_bool.ToString();
			temp += "| DataCarrier_Type: " + this.DCType.ToString();
			temp += ", Compare Count: " + this.CompCount_I.ToString();
			if (this.CPStatus_On_bool == true)
			{
				temp += ", CPStatus : ON";
			}
			else
			{
				temp += ", CPStatus : OFF";
			}
			if (this.IsCustomYes_bool == true)
			{
				temp += ", Custom-Parameter : YES";
			}
			else
			{
				temp += ", Custom-Parameter : NO";
			}
			temp += "| Startaddress: " + this.ParamStartAddress_I.ToString();
			temp += "| Number of bytes: " + this.ParamBytelength_I.ToString();
			return temp;
		}
#pragma warning restore 1591
	}




}
