/*
 * A decoded integer together with its byte range; ToString shows only the number.
 */
namespace RpgMakerSaveEdit.Vx
{
    public class RbInteger : RbValue<int>
    {
        public RbInteger(int value, long startPosition, long endPosition) : base(startPosition, endPosition)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
