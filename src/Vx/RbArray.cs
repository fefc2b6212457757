/*
 * A decoded array together with its byte range; the indexer and Length read directly from the
 * underlying object array.
 */
namespace RpgMakerSaveEdit.Vx
{
    public class RbArray : RbValue<object[]>
    {
        public RbArray(object[] value, long startPosition, long endPosition) : base(startPosition, endPosition)
        {
            Value = value;
        }

        public object this[int index] => Value[index];

        public int Length => Value.Length;
    }
}
