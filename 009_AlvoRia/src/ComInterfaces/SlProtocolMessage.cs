using System;
using System.Collections.Generic;

namespace AlvoRia.ComInterfaces
{
	/// <summary>
	/// Builds or parses one frame byte by byte: command, a length byte only for commands of 0x80 or
	/// above, data, then a checksum. Commands below 0x80 always carry exactly two data bytes.
	/// </summary>
	public class SlProtocolMessage
	{
		public enum State
		{
			Command,
			Length,
			Data,
			XSum,
			XSumError,
			Valid
		}

		private List<byte> _data = new();

		public List<byte> Data { get { return _data; } }

		public byte this[int index] { get { return Data[index]; } }

		private State _state = State.Command;

		public State MessageState { get { return _state; } }

		public SlProtocolMessage()
		{
		}

		public SlProtocolMessage(SlProtocolMessage message)
		{
			Add(message.Data);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SlProtocolMessage"/>.
		/// </summary>
		/// <param name="cmd">ValviMex protocol command type.</param>
		/// <param name="data">Data that belongs to the command type.</param>
		public SlProtocolMessage(byte cmd, params byte[] data)
		{
			Add(cmd);

            // For a command below 0x80 a third data byte is checked as the checksum, so extra data
            // ends in the exception from CompleteMessage unless that byte happens to match.
            if (data != null && data.Length != 0)
            {
				// Data must be at most 255 bytes, since only the low eight bits of the count are
				// written.
				if (cmd > 0x7F)
				{
					Add((byte)data.Length);
				}
                Add(data);
            }

			// Missing data bytes are padded with 0x00, then the checksum is appended.
			CompleteMessage();
		}

		/// <summary>
		/// Adds a byte to the ValviMex protocol message.
		/// </summary>
		/// <param name="b">byte to add</param>
		public void Add(byte b)
		{
			switch (_state)
			{
				default:
					break;

				case State.Command:
					_data.Add(b);
					if (b < 0x80)
					{
						_state = State.Data;
					}
					else
					{
						_state = State.Length;
					}
					break;

				case State.Data:
					_data.Add(b);
					if (_data[0] < 0x80)	// Command payload length is 2 bytes
					{
						if (_data.Count == 3)
						{
							_state = State.XSum;
						}
					}
					else // Command payload length is 2+n bytes
					{
						// The count includes command and length byte: length 3 completes at 5
						// bytes.
						if (_data.Count == _data[1] + 2)
						{
							_state = State.XSum;
						}
					}
					break;

				case State.Length:
					_state = State.Data;
					_data.Add(b);
					if (b == 0)
					{
						_state = State.XSum;
					}
					break;

				// The checksum byte is stored only when it matches; a mismatch sticks in XSumError
				// and all later bytes are ignored.
				case State.XSum:
					if (CalculateCheckSum() == b)
					{
						_data.Add(b);
						_state = State.Valid;
					}
					else
					{
						_state = State.XSumError;
					}
					break;

				case State.XSumError:
				case State.Valid:
					break;
			}
		}

		/// <summary>
		/// Adds several bytes to the ValviMex protocol message.
		/// </summary>
		/// <param name="bytes">Bytes to add</param>
		public void Add(List<byte> bytes)
		{
			if (bytes != null)
			{
				Add(bytes.ToArray());
			}
		}

		/// <summary>
		/// Adds several bytes to the ValviMex protocol message.
		/// </summary>
		/// <param name="bytes">Bytes to add</param>
		public void Add(byte[] bytes)
		{
			if (bytes.Length != 0)
			{
				foreach (byte b in bytes)
				{
					Add(b);
				}
			}
		}

		/// <summary>
		/// XOR of all bytes seeded with 0xFF: 0x01, 0x00, 0x00 gives 0xFE.
		/// </summary>
		private byte CalculateCheckSum()
		{
			byte xSum = 0xFF;

			foreach (byte b in _data)
			{
				xSum ^= b;
			}

			return xSum;
		}

		/// <summary>
		/// Each recursion adds one 0x00 until the checksum can be written; a pending length byte
		/// becomes 0.
		/// </summary>
		private void CompleteMessage()
		{
			if (_state == State.XSumError)
            {
				throw new Exception("Something went wrong when building the message!");
			}
			else if (_state == State.XSum)
			{
				byte xSum = CalculateCheckSum();
				Add(xSum);
			}
			else if (_state == State.Valid)
			{
				return;
			}
			else
			{
				Add(0x00);
                CompleteMessage();
			}
		}

        public string PrintData()
        {
			return BitConverter.ToString(_data.ToArray());
		}
	}
}
