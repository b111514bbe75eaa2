/*
 * An object that JSONSerializer fills field by field and then tells, through OnPostDeserialize,
 * that its fields are in place, so it can rebuild what is derived from them.
 */
namespace Core
{
	public interface IJSONDeserializable
	{
		void OnPostDeserialize();
	}
}
