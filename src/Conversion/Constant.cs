/*
 * Holds two byte constants: a mask for bits 4 to 6, and 0x10.
 */
namespace TULP2G.Conversion {
	class Constant
	{
        internal const byte TonBits = 0x70;   // 0111 0000
		internal const byte InternationalNumber = 0x10;
	}
}
