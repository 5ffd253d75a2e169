using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using AngelXNA;
using AngelXNA.Infrastructure;

namespace TBS.ScriptCommands
{
	/// <summary>
	/// Starts a sound cue from the given bank and finishes at once.
	/// </summary>
	public class PlaySound : InstantCommand
	{
		private string m_soundCue;
		private SoundManager.SoundBankType m_bank;

		/// <summary>
		/// A cue of the in-game bank.
		/// </summary>
		public PlaySound(string cueName) : this(cueName, SoundManager.SoundBankType.InGame)
		{
		}

		public PlaySound(string cueName, SoundManager.SoundBankType bank)
		{
			m_soundCue = cueName;
			m_bank = bank;
		}

		public override void Enter()
		{
			if (string.IsNullOrEmpty(m_soundCue))
			{
				return;
			}

			// A null or empty cue is ignored, so the command does nothing and still completes.
			World.Instance.SoundManager.Play(m_soundCue, null, m_bank);
		}

		// since this is used to startup sounds at the beginning of an event or level, there is no need to skip them
		public override void Skip()
		{
		}

		// since this is used to startup sounds at the beginning of an event or level, there is no need to restore them
		public override void Restore()
		{
		}
	}
}
