#region Using directives


#endregion

namespace TULP2G.Protocol
{
	/// <summary>
	/// Exception for the UMTS SIM Protocol layer of the TULP2G framework.
	/// </summary>
	public class UmtsSimProtocolException : FrameworkException
	{
		#region Constructors

		/// <summary>
		/// Constructs a new instance of the UmtsSimProtocolException class.
		/// </summary>
		/// <param name="Name">
		///		<para>Name of the exception.</para>
		/// </param>
		/// <param name="Message">
		///		<para>Message of the exception.</para>
		/// </param>
		/// <param name="Class">
		///		<para>Error class of the exception.</para>
		/// </param>
		/// <param name="Severity">
		///		<para>Error severity of the exception.</para>
		/// </param>
		/// <param name="sw">
		///		<para>Status word bytes of the response.</para>
		/// </param>
		public UmtsSimProtocolException ( string Name, string Message, TULP2G.Output.ErrorClass Class,
			TULP2G.Output.ErrorSeverity Severity, byte[] sw ) :
			base ( Name, Message + "; SW=" + sw[0].ToString ( "X2" ) + sw[1].ToString ( "X2" ), Class, Severity )
		{
			// The status word is stored as a number built from both bytes; the message above
			// already carries them as four hex digits, e.g. bytes 0x6A and 0x82 give "SW=6A82".
			// Fewer than two bytes in sw throws before this line is reached.
			_sw = TULP2G.Toolkit.ConvertBits.TwoBytes2Int ( sw[0], sw[1] );
		}

		#endregion 

		#region Property members

		private int _sw;

		/// <summary>
		/// Status word of the response.
		/// </summary>
		public int Sw
		{
			get 
			{
				return ( _sw );
			}
			// Setting Sw does not change the message text, which keeps the original status word.
			set 
			{
				_sw = value;
			}
		}

		#endregion
	}
}
