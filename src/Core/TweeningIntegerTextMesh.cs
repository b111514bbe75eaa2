/*
 * Shows an integer in a TextMeshPro label and animates it toward new values with iTween. Init must
 * run first to set the speed or duration and show the starting value. TweenToValue then drives
 * OnUpdateValue on every step and OnComplete at the end; iTween calls both by name, so renaming
 * them breaks the callbacks.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;


namespace Core
{
    /// <summary>
    /// A numeric text mesh that can tween from one value to another.
    /// </summary>
    public class TweeningIntegerTextMesh : MonoBehaviour 
    {
    	public const string LOG_CATEGORY = "Tweening Integer Text Mesh";
    	
    	public Action<int> OnUpdate;
		public Action Complete;

    	protected bool useSpeed = true;

        protected int currentValue;
        protected int targetValue;

        protected float speedOrTime;
        
        protected string prefix = string.Empty;
        protected string postfix = string.Empty;
        protected string rawText = string.Empty;

        public TextMeshProUGUI textMesh;

        public TweeningIntegerTextMesh()
        {}

        public void Init(float speedOrTime, int startingValue, bool useSpeed)
        {
			this.useSpeed = useSpeed;
	        this.speedOrTime = speedOrTime;
            this.currentValue = this.targetValue = startingValue;
            textMesh.text = rawText = startingValue.ToString();
        }

        public void TweenToValue(int value)
        {
			// Stops every iTween on this object. The new tween starts from currentValue, so
			// retargeting mid-tween continues from the number currently shown.
			iTween.Stop(gameObject);
            targetValue = value;
            
            var hashTable = new Hashtable();
            hashTable.Add("from", currentValue);
			hashTable.Add("to",value);
            // In speed mode the duration grows with the distance, so a speed of 100 from 0 to 500
            // runs about 5 seconds; in time mode the tween always takes speedOrTime seconds.
            hashTable.Add(useSpeed ? "speed" : "time", speedOrTime);
            hashTable.Add("oncomplete", "OnComplete");
            hashTable.Add("onupdate", "OnUpdateValue");
            hashTable.Add("onupdatetarget", gameObject);

            iTween.ValueTo(gameObject, hashTable);
        }
        
		protected virtual void OnUpdateValue(int value)
        {
			Text = value.ToString();
			currentValue = value;
			
			if (OnUpdate != null)
				OnUpdate(value);
        }
        
        protected virtual void OnComplete()
        {
			if (Complete != null)
			{
				// Complete is cleared before it runs, so it fires once per assignment, and a
				// handler can set a new one for the next tween.
				var complete = Complete;
				
				Complete = null;
				
				complete();
			}
        }

		public int CurrentValue
		{
			get { return currentValue; }
			// Goes through OnUpdateValue, so the label and OnUpdate see the value, but a running
			// tween and TargetValue are left untouched.
			set { OnUpdateValue(value); }
		}
		
		public int TargetValue
		{
			get { return targetValue; }
		}
		
        public string Prefix
	    {
	        get { return prefix; }
	        set
	        {
	            prefix = value;
	            Text = rawText;
	        }
	    }
        
        public string Postfix
	    {
	        get { return postfix; }
	        set
	        {
	            postfix = value;
	            Text = rawText;
	        }
	    }
        
	    public string Text
	    {
			get { return textMesh.text; }
		    set { rawText = value; textMesh.text = prefix + value + postfix; }
	    }
    }
}
