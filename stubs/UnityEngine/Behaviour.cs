/*
 * Stand-in for the Unity engine: UnityEngine.Behaviour, a component that can be enabled and
 * disabled; changing enabled runs OnEnable/OnDisable through Player.
 */
namespace UnityEngine
{
	public class Behaviour : Component
	{
		bool enabledFlag = true;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value)
				{
					return;
				}
				enabledFlag = value;
				if (owner != null)
				{
					Player.RefreshBehaviour(this);
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return enabledFlag && !destroyed && owner != null && owner.activeInHierarchy; }
		}
	}
}
