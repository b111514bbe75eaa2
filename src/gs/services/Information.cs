/*
 * Declares a store of string identifiers, set and read back by name.
 */
namespace gs.services
{
    public interface Information
    {

        void SetIdentifier(string identifier, string value);

        string GetIdentifier(string identifier);

    }
}
