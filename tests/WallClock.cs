/*
 * The tests' wait on what the wall clock times: the battlefield's advance between waves
 * (AdvanceBattlefieldState scrolls by DateTime.Now, not by the engine's frame clock). Everything
 * else in a battle runs on the frame clock, so the wait gives up only once both clocks have run
 * long: a fast machine runs many frames in a real second, a slow or busy one few.
 */
using System;
using System.Diagnostics;
using UnityEngine;

public static class WallClock
{
	/// <summary>
	/// Frames until done holds, or until the given real seconds and twice as many seconds of game
	/// time have both passed; returns done().
	/// </summary>
	public static bool RunUntil(Func<bool> done, float seconds = 60f)
	{
		Stopwatch watch = Stopwatch.StartNew();
		float end = Time.unscaledTime + 2f * seconds;
		while (!done() && (watch.Elapsed.TotalSeconds < seconds || Time.unscaledTime < end) && !Player.Quitting)
		{
			Player.Run(0.1f);
		}
		return done();
	}
}
