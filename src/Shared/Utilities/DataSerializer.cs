/*
 * Generic transformer over BundleObject types whose Execute performs no work, so running it
 * neither reads the sources nor writes the destination.
 */
namespace Poker.Shared.Utilities
{
    using Core;

    public class DataSerializer<T> : BaseDataTransformer where T : BundleObject
    {
        public DataSerializer(string[] locationPaths, string destinationPath) : base(locationPaths, destinationPath)
        {
        }

        public override void Execute()
        { }
    }
}
