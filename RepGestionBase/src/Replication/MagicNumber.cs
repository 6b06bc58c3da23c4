/*
 * Hands out process-wide ids under one lock. CreateMagic yields even numbers from 4 upward and
 * CreateRepMagic yields odd numbers from 3 upward, so the two generated series never overlap. Each
 * series resets to 2 or 1, returning that value, once it reaches 268435455.
 */
namespace RepGestionBase.Replication
{
	public sealed class MagicNumber
	{
		private MagicNumber() { }
		internal MagicNumber(uint Magic) { this.Magic = Magic; }

		static uint MaxMagic = 2;
		static uint RepMaxMagic = 1;
		static readonly object ObjSync = new object();

		public static MagicNumber CreateMagic()
		{
			lock (ObjSync)
			{
				MaxMagic += 2;
				if (MaxMagic >= 268435455)
					MaxMagic = 2;
				return new MagicNumber(MaxMagic);
			}
		}

		public static MagicNumber CreateRepMagic()
		{
			lock (ObjSync)
			{
				RepMaxMagic += 2;
				if (RepMaxMagic >= 268435455)
					RepMaxMagic = 1;
				return new MagicNumber(RepMaxMagic);
			}
		}

		public static MagicNumber CreateMagic(uint Magic)
		{
			return new MagicNumber(Magic);
		}

		public readonly uint Magic;
	}
}
