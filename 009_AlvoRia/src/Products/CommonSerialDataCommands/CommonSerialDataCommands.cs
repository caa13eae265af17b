/*
 * Builds request messages for serial protocol commands. Each command sets RequestMessage to an
 * SlProtocolMessage made of its command byte and a body. Parameter reads send the parameter id,
 * and parameter writes send a body that the parameter control builds in either of two layouts. An
 * alarm simulation packs a subcommand, an alarm type, a padded BCD number and an optional calling
 * interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlvoRia.ComInterfaces;
using AlvoRia.Products.Data;
using AlvoRia.Products.Configuration;

namespace AlvoRia.Products.CommonSerialDataCommands
{
	public class ReadParameterCommand : SerialDataCommand<ParameterDataResponse>
	{
		/// <summary>
		/// This protected constructor lets the static factories create a command and set
		/// RequestMessage through an object initializer.
		/// </summary>
		protected ReadParameterCommand (byte command)
			:base (command)
		{}

		public ReadParameterCommand (byte commandByte, ParameterBaseControl parameter)
			: base(commandByte)
		{		
			// The body is just the parameter id split into two bytes.
			var r = Utils.SplitInt2Bytes (parameter.ParameterId, 2);	
			RequestMessage = new SlProtocolMessage (CommandByte, new byte[]{r[0], r[1]}); 
		}

		/// <summary>
		/// This produces the same message as the public constructor.
		/// </summary>
		public static ReadParameterCommand CreateReadParameteCommand (byte commandByte, ParameterBaseControl pbc)
		{
			var r = Utils.SplitInt2Bytes (pbc.ParameterId, 2);
			var command = new ReadParameterCommand (commandByte) {
				RequestMessage = new SlProtocolMessage(commandByte, new byte[] { r[0], r[1] }) };
			
			return command;
		}

		public static ReadParameterCommand CreateExtendedReadParameterCommand(byte commandByte, ParameterBaseControl pbc)
		{
			var returnBytes = new List<byte> ();
			// This is the same as the normal read, but the id is split with a width of 3 instead
			// of 2.
			returnBytes.AddRange (Utils.SplitInt2Bytes (pbc.ParameterId, 3));
			var command = new ReadParameterCommand (commandByte) { RequestMessage = new SlProtocolMessage (commandByte, returnBytes.ToArray ()) };
			return command;
		}
	}

	public class ReadSwInfoCommand: SerialDataCommand<SwInfoResponse>
	{
		public ReadSwInfoCommand (byte commandByte)
			:base(commandByte)
		{
		}
	}

	public class SimulateAlarmCommand : SerialDataCommand
	{
		public enum CallingInterface
		{
			[Display("AUTO")]
			Auto = 0,
			[Display("PSTN")]
			Pstn = 1,
			[Display("GSM")]
			Gsm = 2,
			/// <summary>
			/// Legacy is not sent on the wire; it tells the constructor to leave out the trailing
			/// interface byte.
			/// </summary>
			Legacy = -1
		}

		public SimulateAlarmCommand (byte commandByte, Enum alarmType, byte subcommand, string number, CallingInterface callingInterface)
		{
			CommandByte = commandByte;

			List<byte> msgContent = new List<byte>();
			msgContent.Add(subcommand);
			// Convert.ToByte takes the enum's underlying value and throws OverflowException when
			// that value is outside 0 to 255.
			msgContent.Add(Convert.ToByte(alarmType));

			// A null or empty number leaves the number field out entirely. Otherwise the BCD bytes
			// fill a fixed 10-byte field padded with 0xff, and Array.Copy throws if the encoding
			// is longer than 10 bytes. For example, with a number and Gsm, the body is the
			// subcommand, the alarm type, 10 number bytes and 2, giving 13 bytes.
			if (!string.IsNullOrEmpty(number))
			{
				byte[] finalNumber = { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff};

				var numberBytes = Utils.BcdEncode(number).ToArray();
				Array.Copy(numberBytes, finalNumber, numberBytes.Length);

				msgContent.AddRange(finalNumber);
			}

            if (callingInterface != CallingInterface.Legacy)
                msgContent.Add(Convert.ToByte(callingInterface));

			RequestMessage = new SlProtocolMessage (CommandByte, msgContent.ToArray ());
		}
	}

	public class SlProtocolMessageCommand:SerialDataCommand<SlProtocolMessageResponse>
	{	
		/// <summary>
		/// RequestMessage stays unset until it is assigned.
		/// </summary>
		public SlProtocolMessageCommand ()
		{}
		
		public SlProtocolMessageCommand (SlProtocolMessage message):this()
		{			
			RequestMessage = message;
		}		
	}
	
	/// <summary>
	/// Represents legacy SL5 control write command
	/// </summary>	
	public class WriteExetendedParameterCommand: SerialDataCommand
	{
		public WriteExetendedParameterCommand(byte commandByte, ParameterBaseControl pbc):base(commandByte)
		{
			// The body uses the CanOpen-style layout built by the parameter control.
			byte[] msgBodyArray = pbc.GetBytesForCanOpenStyleWriteParameterMessage ();
			RequestMessage = new SlProtocolMessage (CommandByte, msgBodyArray);
		}
	}
	
	public class WriteParameterCommand : SerialDataCommand
	{
		protected WriteParameterCommand (byte command)
			:base (command)
		{}

		/// <summary>
		/// Body uses the ValviMexPro-style layout, unlike the extended write, which uses the
		/// CanOpen style.
		/// </summary>
		public WriteParameterCommand (byte commandByte, ParameterBaseControl pbc)
			: base(commandByte)
		{
	
			byte[] msgBodyArray = pbc.GetBytesForValviMexProStyleWriteParameterMessage ();	
			RequestMessage = new SlProtocolMessage (CommandByte, msgBodyArray);		
		}
		
		/// <summary>
		/// This is equivalent to the public constructor.
		/// </summary>
		public static WriteParameterCommand CreateWriteParameterCommand (byte commandByte, ParameterBaseControl pbc)
		{
			var msgBodyArray = pbc.GetBytesForValviMexProStyleWriteParameterMessage ();
			return new WriteParameterCommand (commandByte) {
				RequestMessage = new SlProtocolMessage (commandByte, msgBodyArray) };			
		}
		
		/// <summary>
		/// This builds the same CanOpen-style body as WriteExetendedParameterCommand, but the
		/// result is typed as WriteParameterCommand.
		/// </summary>
		public static WriteParameterCommand CreateExtendedWriteParameterCommand (byte commandByte, ParameterBaseControl pbc)
		{
		
			var msgBodyArray = pbc.GetBytesForCanOpenStyleWriteParameterMessage ();
			return new WriteParameterCommand (commandByte) {
				RequestMessage = new SlProtocolMessage (commandByte, msgBodyArray) };

		}
	}
}
