/*
 * A repeating timer component that raises TimerElapsed each time Interval seconds of
 * Time.fixedTime pass while active; it stops after RepeatCount repeats, or never when RepeatCount
 * is -1.
 */
using UnityEngine;

namespace Core
{
    public class UnityTimer : MonoBehaviour
    {
		public delegate void UnityTimerDelegate();
    	
		public int RepeatCount
		{
			get { return _repeatCount; }
			set { _repeatCount = value; _configuredRepeatCount = value; }
		}
	
	    public float Interval
	    {
	        get { return _interval; }
	        set { _interval = value; }
	    }

		public bool Active
		{
			get { return _active; }
		}
		
		// private
		
		private float _startTime = 0;
		private float _pauseTime = 0;
		private float _interval = 0;
		private int _repeatCount = 0;
		private int _configuredRepeatCount = 0;
		private bool _active = false;
		
		public event UnityTimerDelegate TimerElapsed;
		
		/// <summary>
		/// As a public Start, Unity also calls this once when the component first runs, so an added
		/// timer begins counting on its own.
		/// </summary>
		public void Start()
        {
            _startTime = Time.fixedTime;
			if (_repeatCount == -1)
			{
				_repeatCount = _configuredRepeatCount;
			}
			_active = true;
        }

		public void Pause()
        {
            _pauseTime = Time.fixedTime;
			_active = false;
        }

		public void Unpause()
        {
            // Moves the start forward by the paused span: started at 2, paused at 5 and unpaused
            // at 9 gives a start of 6, so 3 seconds still count as elapsed.
            _startTime += Time.fixedTime - _pauseTime;
			_active = true;
        }

        private void Update()
        {
			if (_active)
			{
				if ((Time.fixedTime - _startTime) > _interval)
				{
					// A count of N fires N+1 times: with 2 it fires and drops to 1, fires and
					// drops to 0, then fires, reaches -1 and stops.
					if (_repeatCount != -1)
					{
						if (--_repeatCount == -1)
						{
							_active = false;
						}
						else
						{
							_startTime = Time.fixedTime;
						}
					}
					else
					{
						_startTime = Time.fixedTime;
					}
	
					if (TimerElapsed != null)
					{
						TimerElapsed();
					}
				}
			}
        }
		
		public void ClearListeners()
		{
			TimerElapsed = null;
		}
    }
}
