/*
 * On Start, serializes a new PlayerModel to a JSON string, parses that string into a JSONObject
 * and deserializes it into a second PlayerModel.
 */
namespace Poker.Client.Test
{
    using UnityEngine;
    using Poker.Shared.DataModel;
    using Core.JSON;

    public class TestComponent : MonoBehaviour
    {
        public void Start ()
        {
            PlayerModel m = new PlayerModel ();

            var str = JSONSerializer.Serialize ( m );

            var dest = new PlayerModel ();
            JSONSerializer.Deserialize ( new JSONObject ( str ), dest );
        }
    }
}
