/*
 * Draws a pooled status panel above one enemy: a health bar tinted with its affinity color, the
 * affinity icon, a tough marker, a status area and an attack countdown. Init binds the panel to
 * the enemy's model and view and leaves it hidden. PositionAndShow then projects the enemy's
 * bounds from the battlefield camera into the UI to place and size the panel before playing the
 * enter animation. Health changes tween the bar over a time proportional to the share of max HP
 * changed. The countdown follows the model's AttackCounterChanged event until Recycle detaches it.
 */
using UnityEngine;
using System.Collections;
using Core;
using Poker.Client.UI;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using Poker.Shared.Managers;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.Battle
{
    public class EnemyStatView : PoolableObject
    {
        private const string ANIM_NAME_ENTER = "EnemyStatView_Enter";
        private const string ANIM_NAME_EXIT = "EnemyStatView_Exit";

        /// <summary>
        /// Smallest visible fraction for a non-empty health bar, for the narrowest and for the
        /// widest panel; UpdateWidth interpolates between them into minSliderValue.
        /// </summary>
        public float MinSliderValueLowWidth = 0.05f;
        public float MinSliderValueHighWidth = 0.005f;

        /// <summary>
        /// Width limits in 640-wide reference units, applied before the 0.7 scale in UpdateWidth.
        /// </summary>
        public float MinWidth;
        public float MaxWidth;

        /// <summary>
        /// Clamp range for the panel's anchored y in SetPosition.
        /// </summary>
        public float MinY;
        public float MaxY;
        public float minSliderValue;

        /// <summary>
        /// Seconds for a tween that spans the full max HP.
        /// </summary>
        float hpBarTweenTime = 1f;

        private const string LOG_CATEGORY = "EnemyStatView";

        RectTransform cachedTransform;

        EnemyUnitModel enemyUnitModel;
        EnemyUnitView enemyUnitView;

        GameObject turnCountContainer;
        List<GameObject> turnCountDots;

        GameObject turnCountOverflowContainer;
        TextMeshProUGUI turnCountOverflowText;

        Dictionary<AffinityGroups, RectTransform> affinityIcons = new Dictionary<AffinityGroups, RectTransform>();

        Animator animator;

        bool destroyOnExit;

        public float OffsetY = 0.1f;

        Slider hpSlider;
        /// <summary>
        /// Last value passed to SetHP; the next health tween starts from it.
        /// </summary>
        int currentHP;

        Transform statusContainer;
        EnemyStatusView enemyStatusView;

        /// <summary>
        /// Looks up children once. The three affinity groups map to the Red, Blue and Green icon
        /// children, and the turn dots are Dot1 to Dot4, so up to 4 attacks show as dots. The
        /// slider spans 0 to 1, so its value is the HP fraction.
        /// </summary>
        void Awake()
        {
            cachedTransform = transform as RectTransform;

            affinityIcons.Add(AffinityGroups.Rock, GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Container/Affinities/Red"));
            affinityIcons.Add(AffinityGroups.Paper, GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Container/Affinities/Blue"));
            affinityIcons.Add(AffinityGroups.Scissors, GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Container/Affinities/Green"));

            turnCountContainer = transform.FindChild("Container/TurnCount/TurnCountIndividual").gameObject;
            turnCountDots = new List<GameObject>();
            for (int i = 1; i <= 4; i++)
            {
                turnCountDots.Add(turnCountContainer.transform.FindChild("Dot" + i).gameObject);
            }

            turnCountOverflowContainer = transform.FindChild("Container/TurnCount/TurnCountOverflow").gameObject;
            turnCountOverflowText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(turnCountOverflowContainer.transform, "Text");

            statusContainer = cachedTransform.FindChild("Container/StatusContainer");

            animator = GetComponent<Animator>();

            hpSlider = GameObjectUtils.FindChildComponent<Slider>(cachedTransform, "Container/HealthMeter");

            hpSlider.minValue = 0;
            hpSlider.maxValue = 1;
        }


        /// <summary>
        /// Runs after Awake and before PositionAndShow. It shows the current counter at once, then
        /// subscribes to changes; Recycle removes that subscription and disposes the status view
        /// added here. The panel is left inactive until PositionAndShow.
        /// </summary>
        public void Init(EnemyUnitView enemyUnitView, EnemyUnitModel enemyUnitModel)
        {
            this.enemyUnitModel = enemyUnitModel;
            this.enemyUnitView = enemyUnitView;

            UpdateAffinity();

            OnAttackCounterChanged(enemyUnitModel.VO.CurrentAttackCounter);
            enemyUnitModel.VO.AttackCounterChanged += OnAttackCounterChanged;

            SetHP((int) enemyUnitModel.HP);
            
            enemyStatusView = statusContainer.gameObject.AddComponent<EnemyStatusView>();
            enemyStatusView.Init(enemyUnitModel, enemyUnitView);

            transform.FindChild("Container/ToughContainer").gameObject.SetActive(enemyUnitModel.Tough);

            gameObject.SetActive(false);
        }


        /// <summary>
        /// Activates the panel before positioning it, and restarts the enter animation from its
        /// first frame on layer 0 even if it is already playing.
        /// </summary>
        public void PositionAndShow()
        {
            gameObject.SetActive(true);
            SetPosition();
            UpdateWidth();

            animator.Play(Animator.StringToHash(ANIM_NAME_ENTER), 0, 0);
        }

        /// <summary>
        /// Only the icon for the unit's own group stays active. If UnitManager has no definition
        /// for the group, the colors are left as they were.
        /// </summary>
        void UpdateAffinity()
        {
            foreach (AffinityGroups affinity in affinityIcons.Keys)
            {
                affinityIcons[affinity].gameObject.SetActive(affinity == enemyUnitModel.VO.UnitDef.AffinityGroup);
            }

            UnitManifest.AffinityDef affinityDef = UnitManager.GetAffinityDef(enemyUnitModel.VO.UnitDef.AffinityGroup);
            if (affinityDef == null)
            {
                return;
            }

            GameObjectUtils.FindChildComponent<Image>(cachedTransform, "Container/HealthMeter/ColorContainer/Color").color = affinityDef.Color;
            foreach (Image image in turnCountContainer.GetComponentsInChildren<Image>())
            {
                image.color = affinityDef.Color;
            }
            GameObjectUtils.FindChildComponent<Image>(turnCountOverflowContainer.transform, "Dot1").color = affinityDef.Color;
            turnCountOverflowText.color = affinityDef.Color;
        }

        /// <summary>
        /// Unsubscribes from the model before returning to the pool, so a recycled panel no longer
        /// receives counter changes from its previous enemy.
        /// </summary>
        public override bool Recycle()
        {
            enemyUnitModel.VO.AttackCounterChanged -= OnAttackCounterChanged;
            enemyStatusView.Dispose();

            return base.Recycle();
        }

        /// <summary>
        /// Anchors at the top centre of the enemy bounds, raised by OffsetY world units. That point
        /// goes to screen space through the battlefield camera, then back onto the parent rect
        /// through the UI camera, and the anchored y is clamped to MinY..MaxY. Without a parent
        /// there is no rect to project onto, so the position is left unchanged.
        /// </summary>
        void SetPosition()
        {
            Bounds bounds = enemyUnitView.Bounds;

            Vector3 worldPosition = new Vector3(bounds.center.x, bounds.max.y + OffsetY, bounds.center.z);

            if (cachedTransform.parent == null)
            {
                return;
            }

            Vector2 screenPosition = BattleController.Instance.BattlefieldView.BattlefieldCamera.WorldToScreenPoint(worldPosition);
            Vector3 localPosition = Vector3.zero;
            RectTransformUtility.ScreenPointToWorldPointInRectangle(cachedTransform.parent as RectTransform, screenPosition, UIContainer.Instance.UICamera, out localPosition);
            cachedTransform.position = localPosition;

            Vector2 anchoredPosition = cachedTransform.anchoredPosition;
            anchoredPosition.y = Mathf.Clamp(anchoredPosition.y, MinY, MaxY);
            cachedTransform.anchoredPosition = anchoredPosition;

        }

        /// <summary>
        /// Measures the screen-space width of the bounds and rescales it to a 640-wide reference:
        /// 300 px on a 1280 px screen becomes 150. The result is clamped to MinWidth..MaxWidth,
        /// then scaled by 0.7.
        /// </summary>
        void UpdateWidth()
        {
            Bounds bounds = enemyUnitView.Bounds;

            Vector3 worldMinPos = bounds.center;
            worldMinPos.x -= bounds.extents.x;
            Vector3 worldMaxPos = bounds.center;
            worldMaxPos.x += bounds.extents.x;

            float screenWidth = (BattleController.Instance.BattlefieldView.BattlefieldCamera.WorldToScreenPoint(worldMaxPos).x - BattleController.Instance.BattlefieldView.BattlefieldCamera.WorldToScreenPoint(worldMinPos).x);

            screenWidth *= (640f / Screen.width);
            
            Vector2 size = cachedTransform.sizeDelta;            
            float width = Mathf.Clamp(Mathf.Abs(screenWidth), MinWidth, MaxWidth);
            width *= 0.7f;
            size.x = width;
            cachedTransform.sizeDelta = size;


            // Mathf.Lerp clamps its factor to 0..1, so narrower panels get the larger minimum,
            // MinSliderValueLowWidth, and wider panels the smaller one.
            float interpolation = (width - MinWidth) / (MaxWidth - MinWidth);

            minSliderValue = Mathf.Lerp(MinSliderValueLowWidth, MinSliderValueHighWidth, interpolation);

        }

        /// <summary>
        /// Counts above the dot count of 4 switch to the numeric overflow display. Otherwise the
        /// first attackCounter dots show: 2 shows Dot1 and Dot2, and 0 hides them all. The
        /// activeSelf checks skip redundant SetActive calls.
        /// </summary>
        void OnAttackCounterChanged(int attackCounter)
        {
            if (attackCounter > turnCountDots.Count)
            {
                if (turnCountContainer.activeSelf)
                {
                    turnCountContainer.SetActive(false);
                }
                if (!turnCountOverflowContainer.activeSelf)
                {
                    turnCountOverflowContainer.SetActive(true);
                }

                turnCountOverflowText.text = attackCounter.ToString();
            }
            else
            {
                if (!turnCountContainer.activeSelf)
                {
                    turnCountContainer.SetActive(true);
                }
                if (turnCountOverflowContainer.activeSelf)
                {
                    turnCountOverflowContainer.SetActive(false);
                }

                for (int i = 0; i < turnCountDots.Count; i++)
                {
                    bool show = i < attackCounter;
                    if (turnCountDots[i].activeSelf != show)
                    {
                        turnCountDots[i].SetActive(show);
                    }
                }
            }
        }

        /// <summary>
        /// Records whether OnExitPlayed should remove the panel, then restarts the exit animation
        /// from its start.
        /// </summary>
        public void PlayExit(bool destroyOnExit)
        {
            this.destroyOnExit = destroyOnExit;

            animator.Play(Animator.StringToHash(ANIM_NAME_EXIT), 0, 0);
        }

        /// <summary>
        /// Does nothing unless the last PlayExit asked for removal; returns the panel to the pool,
        /// and destroys it only if Recycle returns false.
        /// </summary>
        public void OnExitPlayed()
        {
            if (destroyOnExit)
            {
                if (!Recycle())
                {
                    Destroy(gameObject);
                }
            }
        }

        /// <summary>
        /// Stops any running HP tween first, so the new tween starts from currentHP, the last value
        /// drawn. Tween time scales with the change: a drop of 50 on 200 max HP takes 1 × 50 / 200
        /// = 0.25 s, and no change gives zero time. iTween sends each value to SetHP on this object
        /// by name.
        /// </summary>
        public void UpdateHP()
        {
            iTween.Stop(hpSlider.gameObject);

            float delta = Mathf.Abs(enemyUnitModel.HP.Value - currentHP);
            float ratio = delta / enemyUnitModel.VO.HP;

            float tweenTime = hpBarTweenTime * ratio;

            Hashtable tweenHash = new Hashtable();
            tweenHash.Add("time", tweenTime);
            tweenHash.Add("from", currentHP);
            tweenHash.Add("to", enemyUnitModel.HP.Value);
            tweenHash.Add("onupdate", "SetHP");
            tweenHash.Add("onupdatetarget", gameObject);

            iTween.ValueTo(hpSlider.gameObject, tweenHash);
        }

        /// <summary>
        /// Clamps to 0..1 of max HP and lifts any non-zero fraction to minSliderValue so a sliver
        /// stays visible: 1 HP of 200 is 0.005, shown as 0.05 when minSliderValue is 0.05. Zero HP
        /// stays exactly 0.
        /// </summary>
        void SetHP(int hp)
        {
            float percent = Mathf.Clamp01((float)hp / enemyUnitModel.VO.HP);

            if (percent > 0 && percent < minSliderValue)
            {
                percent = minSliderValue;
            }

            hpSlider.value = percent;

            currentHP = hp;
        }

        public void SetStatusIcon(string buffIconPath)
        {
            
        }

        /// <summary>
        /// Shows or hides the whole status area, including the EnemyStatusView added in Init.
        /// </summary>
        public void UpdateStatusIcon(bool enable)
        {
            statusContainer.gameObject.SetActive(enable);
        }
    }
}
