using System;

namespace App.Beams
{
	/// <summary>
	/// Follows the input of a page index frame by frame: its update handlers run each frame, then its end handlers.
	/// </summary>
	public sealed class InputTracker
	{
		public delegate void TrackerHandler(InputTracker tracker);

		private TrackerHandler update;

		private TrackerHandler end;

		/// <summary>
		/// The index keeps every tracker added here and runs it on each of its updates.
		/// </summary>
		public InputTracker(PageIndex index)
		{
			index.Add(this);
		}

		public void AddUpdateHandler(TrackerHandler handler)
		{
			update += handler;
		}

		public void RemoveUpdateHandler(TrackerHandler handler)
		{
			update -= handler;
		}

		public void AddEndHandler(TrackerHandler handler)
		{
			end += handler;
		}

		internal void RaiseUpdate()
		{
			// Read once, so the null check and the call use the same handler list.
			TrackerHandler handler = update;
			if (handler != null)
			{
				handler(this);
			}
		}

		internal void RaiseEnd()
		{
			TrackerHandler handler = end;
			if (handler != null)
			{
				handler(this);
			}
		}
	}
}
