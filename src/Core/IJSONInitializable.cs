/*
 * A definition that fills itself from its JSON entry, as the manifests and bundle objects do for
 * each item of a data table.
 */
namespace Core
{
	public interface IJSONInitializable
	{
		void InitFromJSON(JSONObject srcJson);
	}
}
