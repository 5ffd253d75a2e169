using AngelXNA.Actors;

namespace TBS
{
	public class BT_TerrainBamboo : BubbleTip
	{
		public BT_TerrainBamboo()
		{
			m_text = Properties.AllResources.TT_TERRAINBAMBOO;
		}

		public override bool HasRequirements()
		{
			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			if ( selectedUnit != null && selectedUnit.GetTerrainType() == Terrain.Types.BAMBOO )
			{
				// What we are going to do is use the cameras target as our speech bubble,
				// This will allow us to use the Screen Space offsets to control the position
				// of our BT
				m_targetActor = AngelXNA.Actors.Actor.GetNamed( "scene3cam" );

				return true;
			}
			return false;
		}

		public override void Start()
		{
			base.Start();
			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			// The offset from the camera actor to the selected unit puts the bubble over that
			// unit. This relies on HasRequirements having just set the target while a unit was
			// selected.
			m_speechBubble.Offset = selectedUnit.Position - m_targetActor.Position;
		}
	}
}
