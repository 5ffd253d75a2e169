using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using AngelXNA;
using AngelXNA.Infrastructure;

namespace TBS.ScriptCommands
{
	/// <summary>
	/// Stops every instance of a cue at once rather than letting it fade out.
	/// </summary>
	public class StopSound : InstantCommand
	{
		private string m_soundCue;

		public StopSound(string cueName)
		{
			m_soundCue = cueName;
		}

		public override void Enter()
		{
			if (string.IsNullOrEmpty(m_soundCue))
			{
				return;
			}

			World.Instance.SoundManager.Stop(m_soundCue, null, SoundManager.AudioStopOptions.Immediate);
		}

		// StopSound is intended to affect loops which we don't want to restore (cutscene movement loops, etc)
		public override void Restore()
		{
		}
	}
}
