/*
 * Tags a language toggle with the code it selects.
 */
using UnityEngine;

namespace Poker.Client.GameStates.More
{
  public class LanguageSelectItem : MonoBehaviour
  {
    public string LanguageCode;
  }
}
