/*
 * Loading panel that can show a random tip, which is hidden again whenever the panel finishes
 * hiding.
 */
using Poker.Shared.Managers;
using UnityEngine;
using TMPro;

namespace Poker.Client.GameStates.Overlay
{
  public class LoadingDoors : LoadingPanel
  {
    private TextMeshProUGUI tipTxtFld;

    public override void Init()
    {
      base.Init();

      tipTxtFld = Core.GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "LoadingWidget/TipText");
      if (tipTxtFld != null)
        tipTxtFld.gameObject.SetActive(false);
    }

    public void Show(bool showTips)
    {
      if (showTips && tipTxtFld != null)
      {
        // The tip is set before base Show, so it changes even when the panel is already showing
        // and Show returns early; an empty tip leaves the text hidden.
        string gameTip = GameTipManager.GetNextRandomTip();

        if ( !string.IsNullOrEmpty(gameTip) )
        {
          tipTxtFld.gameObject.SetActive(true);
          tipTxtFld.text = gameTip;
        }
      }

      base.Show();
    }

    protected override void OnHidden()
    {
      if (tipTxtFld != null)
        tipTxtFld.gameObject.SetActive(false);

      base.OnHidden();
    }
  }
}
