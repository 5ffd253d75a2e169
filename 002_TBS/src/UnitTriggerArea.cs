/*
 * Acts as a pressure plate for units. Before trigger checks, it lists as candidates the alive
 * units of the player whose turn it is, if that owner's type passes the filter. When a candidate
 * enters or leaves, it broadcasts the configured message with that unit attached.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Messaging;
using AngelXNA.PlacementTool;

namespace TBS
{
	/// <summary>
	/// Functions like an pressure plate
	/// </summary>
	[APTExport]
  [APTSizeConstrainProportion(false)]
  [APTCategory("Script")]
	public class UnitTriggerArea : TriggerActor
	{
    #region Saved Command Properties
    /// <summary>
    /// A null or empty name means entering broadcasts nothing; the same holds for
    /// ExitMessageToTrigger.
    /// </summary>
    public string EnterMessageToTrigger
    {
      get;
      set;
    }
    public string ExitMessageToTrigger
    {
      get;
      set;
    }

    public enum UnitFilterType
    {
      PLAYER,
      AI,
      ONI,
      ANY,
      ANY_EXCEPT_ONI
    }
    /// <summary>
    /// Tested against the current owner's type, not each unit: AI with a player owner leaves no
    /// candidates that turn.
    /// </summary>
    public UnitFilterType UnitFilter
    {
      get;
      set;
    }
    #endregion

		public UnitTriggerArea() : base()
		{
      //Shows up in editor
			Color = new Color(0, 64, 0, 64);
			Size = new Vector2(10f, 10f);
		}

    /// <summary>
    /// Update the collection of actors which may trigger this TriggerActor
    /// </summary>
    public override void UpdatePossibleActors()
    {
      // Cleared first, so a turn that fails the filter leaves no units from an earlier turn able
      // to trigger.
      m_possibleActors.Clear();
      UnitOwner currentOwner = ScreenPlayLevel.GetPlayer();
      if (currentOwner == null)
      {
        return;
      }
      // An owner that is none of Player, AI or Oni passes every filter, since only those three
      // types are rejected.
      if (UnitFilterType.ANY_EXCEPT_ONI == UnitFilter)
      {
        if (currentOwner is UnitOwner_Oni)
          return;
      }
      else if (UnitFilterType.ANY != UnitFilter)
      {
        if (UnitFilterType.PLAYER != UnitFilter && currentOwner is UnitOwner_Player)
        {
          return;
        }
        if (UnitFilterType.AI != UnitFilter && currentOwner is UnitOwner_AI)
        {
          return;
        }
        if (UnitFilterType.ONI != UnitFilter && currentOwner is UnitOwner_Oni)
        {
          return;
        }
      }

      //Add all possible targets for this trigger
      for (int iUnitIter = 0; iUnitIter < currentOwner.AliveUnits.Count; ++iUnitIter)
      {
        m_possibleActors.Add(currentOwner.AliveUnits[iUnitIter]);
      }
    }

		protected override void OnEnter(Actor a)
		{
      if(string.IsNullOrEmpty(EnterMessageToTrigger))
      {
        return;
      }

      // The entering actor rides along with the message so listeners can tell which unit stepped
      // in.
      Message msg = new Message(EnterMessageToTrigger, a);
			Switchboard.Instance.Broadcast(msg);
		}

		protected override void OnExit(Actor a)
		{
      if(string.IsNullOrEmpty(ExitMessageToTrigger))
      {
        return;
      }

      Message msg = new Message(ExitMessageToTrigger, a);
			Switchboard.Instance.Broadcast(msg);
		}
	}
}
