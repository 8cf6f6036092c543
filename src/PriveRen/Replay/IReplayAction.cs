using System;

namespace PriveRen.Replay
{
	/// <summary>
	/// A replay's other actions (speed changes, failure, empty touches, scores), fired in time
	/// order to the handlers set on it.
	/// </summary>
	public interface IReplayAction
	{
		Action<SpeedMode> onSpeed { get; set; }
		Action onFailed { get; set; }
		Action<NoteKeyType> onTouch { get; set; }
		Action<int> onScore { get; set; }
		Action<int> onAddScore { get; set; }

		/// <summary>Time of the next action.</summary>
		float Time { get; }
		/// <summary>Actions left to fire.</summary>
		int Count { get; }
		void First();
		/// <summary>Fires the next action and moves past it.</summary>
		void Fire();
	}
}
