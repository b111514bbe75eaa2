/*
 * Declares ReturnCodes, which has only an empty parameterless constructor.
 */
namespace Poker.Client.API
{
    public class ReturnCodes
    {
        // Constructors:
        public ReturnCodes()
        {

        }
    }
}
