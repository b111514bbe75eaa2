/*
 * Stand-in for the InternetReachabilityVerifier scene component, which checks that the device
 * really reaches the internet. A check, started with the component or by Restart, ends on the next
 * frame: NetVerified while the device is on the network (Application.internetReachability, which
 * the host's "network off|on" and the tests set), Error while it is not. After an Error it checks
 * again every second until the network is back. Every change of status is passed to
 * statusChangedDelegate.
 */
using UnityEngine;

public class InternetReachabilityVerifier : MonoBehaviour
{
	public enum Status
	{
		PendingVerification,
		NotPingable,
		Error,
		Mismatch,
		NetVerified
	}

	public delegate void StatusChangedDelegate(Status newStatus);

	private const float RECHECK_SECONDS = 1f;

	public static InternetReachabilityVerifier Instance { get; private set; }

	public StatusChangedDelegate statusChangedDelegate;

	private Status currentStatus = Status.PendingVerification;
	private bool checking = true;
	private float nextCheckTime;

	public Status status
	{
		get { return currentStatus; }
		set
		{
			currentStatus = value;
			if (statusChangedDelegate != null)
			{
				statusChangedDelegate(value);
			}
		}
	}

	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Starts a new check, which ends on the next frame.
	/// </summary>
	public void Restart()
	{
		checking = true;
	}

	private void Update()
	{
		bool reachable = Application.internetReachability != NetworkReachability.NotReachable;
		if (checking)
		{
			checking = false;
			nextCheckTime = Time.time + RECHECK_SECONDS;
			status = reachable ? Status.NetVerified : Status.Error;
		}
		else if (currentStatus == Status.Error && reachable && Time.time >= nextCheckTime)
		{
			status = Status.NetVerified;
		}
	}
}
