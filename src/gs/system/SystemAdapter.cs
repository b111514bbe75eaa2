/*
 * Declares the supported platforms and a per-platform adapter that writes identifiers into an
 * Information store and reports addresses, identifiers, platform and user id.
 */
namespace gs.system
{
    using gs.environment;
    using gs.services;

    public enum Platform
    {
        Undefined,
        iOS,
        Android,
        Web
    }

    public interface SystemAdapter
    {

        void InitIdentifiers(Information info, Environment env);

        string GetMACAddress();

        string GetIPAddress();

        string GetVendorIdentifier();

        string GetAdvertisingIdentifier();

        Platform GetPlatform();

        string GetUserId();

    }
}
