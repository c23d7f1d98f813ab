// Stands in for the sign-in plug-in's JSON helper, handing on to System.Text.Json.
using System.Text.Json;

namespace Prime31
{
	public static class Json
	{
		public static bool useSimpleJson;
		static JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };

		// Reads JSON text, or an already parsed object (dictionaries/lists), into a T.
		public static T decodeObject<T>(object json)
		{
			string text = json as string ?? JsonSerializer.Serialize(json, options);
			return JsonSerializer.Deserialize<T>(text, options);
		}
	}
}
