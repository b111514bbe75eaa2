/*
 * Stand-in for the Swrve SDK's scene component (SwrveComponent): it holds the SDK and its
 * configuration from the start, and Init marks it initialized. Instance is the scene's component,
 * made on first use when the scene has none.
 */
using Swrve;
using UnityEngine;

public class SwrveComponent : MonoBehaviour
{
	private static SwrveComponent instance;

	public SwrveSDK SDK = new SwrveSDK();
	public SwrveConfig Config = new SwrveConfig();

	public static SwrveComponent Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new GameObject("SwrveComponent").AddComponent<SwrveComponent>();
			}
			return instance;
		}
	}

	public bool IsInitialized { get; private set; }

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
	}

	public void Init()
	{
		IsInitialized = true;
		Debug.Log("[Swrve] initialized (language " + SDK.Language + ", push " + Config.PushNotificationEnabled + ")");
	}
}
