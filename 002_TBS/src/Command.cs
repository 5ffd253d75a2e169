using Microsoft.Xna.Framework;
using AngelXNA.Infrastructure;
using AngelXNA.UI;

namespace TBS
{
	/// <summary>
	/// Base turn action, when it finishes a turn player can now act.
	/// </summary>
	public abstract class Command
	{
    public Command()
    {
      // Every new command joins the default script when one is active, unless the noAdd
      // constructor is used.
      if(MapScript.s_internalDefaultScript != null)
      {
        MapScript.s_internalDefaultScript.Add(this);
      }
    }

		//Allows sub classes to skip being added to the default script.
    public Command(bool noAdd)
    {
      
    }

		/// <summary>
		/// Some commands like MapTooltip will delay and we'd like to disallow caching when saving the game.
		/// </summary>
		public virtual bool DisallowCaching { get { return false; } }
    
    /// <summary>
    /// Restore and Skip replay Enter then Exit without running Update, so only their lasting
    /// effects apply.
    /// </summary>
    public virtual void Restore()
    {
      Enter();
      Exit(false);
    }

    public virtual void Update(float dt) { }
    public virtual void Enter() { }
    public virtual void Exit(bool bIsLevelExiting) { }
    /// <summary>
    /// Defaults to false, so a subclass must override this or it never completes.
    /// </summary>
    public virtual bool IsComplete() { return false; }

    //Used primiarily with restore for MapTooltips and Dialogs
    public virtual void Reset() { }

    public virtual void Skip()
    {
      Enter();
      Exit(false);
    }

    public virtual bool IsUnitMoveToActive()
    {
      return false;
    }
	}
}
