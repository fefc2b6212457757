/*
 * Ties a settable value to the byte span, StartPosition to EndPosition, that RbWriter replaces on
 * save.
 */
namespace RpgMakerSaveEdit.Vx
{
	public abstract class RbValue<TValue> : IPatchableRbValue
	{
		protected RbValue(long startPosition, long endPosition)
		{
			this.StartPosition = startPosition;
			this.EndPosition = endPosition;
		}

		public long StartPosition { get; }

		public long EndPosition { get; }

		public TValue Value { get; set; }
	}
}
