// CodeStage Anti-Cheat stand-in: ObscuredInt is an int kept XOR-ed with the crypto key that was current when it was stored.
namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredInt
	{
		private static int cryptoKey;

		private int currentCryptoKey;
		private int hiddenValue;

		public static void SetNewCryptoKey(int newKey)
		{
			cryptoKey = newKey;
		}

		public static implicit operator ObscuredInt(int value)
		{
			return new ObscuredInt { currentCryptoKey = cryptoKey, hiddenValue = value ^ cryptoKey };
		}

		public static implicit operator int(ObscuredInt value)
		{
			return value.hiddenValue ^ value.currentCryptoKey;
		}

		public override string ToString()
		{
			return ((int)this).ToString();
		}
	}
}
