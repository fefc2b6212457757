/*
 * Drops the first of two top-level objects when the second is a hash; other graphs pass through
 * unchanged.
 */
namespace RpgMakerSaveEdit.Vx
{
	public static class VxAceMapper
	{
		public static object[] SkipHeader(object[] graph)
		{
			if (graph.Length == 2 && graph[1] is RbHash)
			{
				return new[] { graph[1] };
			}

			return graph;
		}
	}
}
