/*
 * Drives a loading overlay through four animator states, IdleOff, Enter, Idle and Exit, and keeps
 * the last one it played in currentState. Show starts Enter from IdleOff or Exit, and OnShown
 * raises Shown and moves on to Idle. Hide plays Exit, or finishes at once through OnHidden, which
 * deactivates the children and raises Hidden.
 */
using UnityEngine;

namespace Poker.Client.GameStates.Overlay
{
  public class LoadingPanel : MonoBehaviour
  {
    public event System.Action Shown;
    public event System.Action Hidden;

    private const string LOADING_STATE_IDLE_OFF = "IdleOff";
    private const string LOADING_STATE_IDLE = "Idle";
    private const string LOADING_STATE_ENTER = "Enter";
    private const string LOADING_STATE_EXIT = "Exit";

    /// <summary>
    /// Set when Hide arrives during Enter, so that OnShown goes straight to Exit instead of Idle.
    /// </summary>
    private bool hideImmediate = false;

    private Animator animator;
    private string currentState = LOADING_STATE_IDLE_OFF;

    public virtual void Init()
    {
      animator = GetComponent<Animator>();

      // The object stays active while its children are switched off, so the animator stays usable
      // while nothing is visible.
      gameObject.SetActive(true);

      DeactivateChildren();
    }

    public bool IsShownOrShowing()
    {
      return currentState == LOADING_STATE_IDLE || currentState == LOADING_STATE_ENTER;
    }

    public bool IsHiddenOrHiding()
    {
      return currentState == LOADING_STATE_IDLE_OFF || currentState == LOADING_STATE_EXIT;
    }

    public virtual void Show()
    {
      // A later Show overrides any Hide that is still waiting on Enter.
      hideImmediate = false;

      // If we're trying to show while not hidden, do nothing
      if ( currentState != LOADING_STATE_IDLE_OFF && currentState != LOADING_STATE_EXIT )
        return;

      ActivateChildren();
      
      ChangeState( LOADING_STATE_ENTER );
    }

    public virtual void Hide()
    {
      if ( currentState == LOADING_STATE_IDLE )
      {
        ChangeState( LOADING_STATE_EXIT );
      }
      else if ( currentState == LOADING_STATE_ENTER )
      {
        hideImmediate = true;
      }
      else
      {
        // From IdleOff or Exit, Hide finishes at once and cuts any running exit animation short.
        OnHidden();
      }
    }

    protected virtual void ChangeState( string state )
    {
      // Always restarts the state at time zero on layer 0.
      animator.Play(state, 0, 0);
      currentState = state;
    }

    protected virtual void OnHidden()
    {
      DeactivateChildren();

      ChangeState( LOADING_STATE_IDLE_OFF );

      if ( Hidden != null )
        Hidden();
    }

    protected virtual void OnShown()
    {
      if ( Shown != null )
        Shown();

      if ( hideImmediate )
      {
        hideImmediate = false;
        ChangeState( LOADING_STATE_EXIT );
      }
      else
      {
        ChangeState( LOADING_STATE_IDLE );
      }
    }

    protected virtual void ActivateChildren()
    {
      foreach ( Transform child in transform )
        child.gameObject.SetActive( true );
    }

    protected virtual void DeactivateChildren()
    {
      foreach ( Transform child in transform )
        child.gameObject.SetActive( false );
    }
  }
}
