using System.Web.Script.Serialization;

namespace RpgMakerSaveEdit.Mv
{
	internal static class JsonUtil
	{
		/// <summary>
		/// Objects become Dictionary&lt;string, object&gt; and arrays object[], which the proxies
		/// edit in place.
		/// </summary>
		public static object DeserializeMutable(string json)
		{
			return CreateSerializer().DeserializeObject(json);
		}

		/// <summary>
		/// The default limit of 2,097,152 characters would refuse a larger save.
		/// </summary>
		public static JavaScriptSerializer CreateSerializer()
		{
			return new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
		}
	}
}
