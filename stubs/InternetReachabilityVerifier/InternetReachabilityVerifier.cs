/*
 * Stand-in for the InternetReachabilityVerifier scene component, which checks that the device
 * really reaches the internet. On this machine the network counts as verified: a check, started
 * with the component or by Restart, ends on the next frame with the status NetVerified. Every
 * change of status is passed to statusChangedDelegate.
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

	public static InternetReachabilityVerifier Instance { get; private set; }

	public StatusChangedDelegate statusChangedDelegate;

	private Status currentStatus = Status.PendingVerification;
	private bool checking = true;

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
		if (checking)
		{
			checking = false;
			status = Status.NetVerified;
		}
	}
}
