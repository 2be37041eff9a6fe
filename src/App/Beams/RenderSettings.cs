/*
 * Holds window and frame-timing settings for one SceneView3D. Most flags are stored values behind
 * Get/Set pairs. The active, ready, loaded, enabled, frame-rate and backing-point accessors read
 * or write the view and its render worker directly. UpdatePoints keeps the previous and current
 * Tick and derives from their gap a segment count and a per-segment weight.
 */
using System;
using Geometry;

namespace App.Beams
{
	public sealed class RenderSettings
	{
		private SceneView3D view;
		private bool fullscreen;
		private bool topmost;
		public bool Paused;
		public bool Visible;
		private Tick previousPoint;
		private Tick currentPoint;
		private uint segmentCount;
		private float segmentWeight;
		private Tick lastPoint;
		private bool tracking;
		private bool cursorHidden;
		private bool clipped;
		private bool dirty;
		private bool focused;
		private bool minimized;

		public bool Vsync = true;
		private bool resizable = true;
		public int RenderInterval = 14;
		private bool smoothing = true;

		public RenderSettings(SceneView3D view)
		{
			this.view = view;
		}

		public bool GetVsync()
		{
			return Vsync;
		}

		public void SetVsync(bool b)
		{
			Vsync = b;
		}

		public bool GetResizable()
		{
			return resizable;
		}

		public void SetResizable(bool b)
		{
			resizable = b;
		}

		public bool GetFullscreen()
		{
			return fullscreen;
		}

		public void SetFullscreen(bool b)
		{
			fullscreen = b;
		}

		public bool GetTopmost()
		{
			return topmost;
		}

		public void SetTopmost(bool b)
		{
			topmost = b;
		}

		public bool GetPaused()
		{
			return Paused;
		}

		public void SetPaused(bool b)
		{
			Paused = b;
		}

		public bool GetVisible()
		{
			return Visible;
		}

		public void SetVisible(bool b)
		{
			Visible = b;
		}

		public bool GetActive()
		{
			return view.GetRenderWorker().GetActive();
		}

		public void SetActive(bool b)
		{
			view.GetRenderWorker().SetActive(b);
		}

		/// <summary>
		/// Ready means the view is not stopping, which is a separate test from IsLoaded asking
		/// whether the view is running.
		/// </summary>
		public bool IsReady()
		{
			return !view.IsStopping;
		}

		public bool IsLoaded()
		{
			return view.IsRunning();
		}

		public void SetEnabled(bool b)
		{
			view.SetRunning(b);
		}

		public int GetRenderInterval()
		{
			return RenderInterval;
		}

		public void SetRenderInterval(int interval)
		{
			// Zero is accepted; only a negative interval throws.
			if (interval < 0)
			{
				throw new ArgumentException("RenderInterval must be >= 0 milliseconds.");
			}

			RenderInterval = interval;
		}

		public int GetFrameRate()
		{
			return view.Services.GetFrameRate();
		}

		public Tick GetBackingPoint()
		{
			return view.GetFrameStamp();
		}

		public Tick GetPreviousPoint()
		{
			return previousPoint;
		}

		public Tick GetCurrentPoint()
		{
			return currentPoint;
		}

		public uint GetSegmentCount()
		{
			return segmentCount;
		}

		public float GetSegmentWeight()
		{
			return segmentWeight;
		}

		public Tick GetLastPoint()
		{
			return lastPoint;
		}

		public bool GetTracking()
		{
			return tracking;
		}

		public void SetTracking(bool b)
		{
			tracking = b;
		}

		public bool GetSmoothing()
		{
			return smoothing;
		}

		public void SetSmoothing(bool b)
		{
			smoothing = b;
		}

		public bool GetCursorHidden()
		{
			return cursorHidden;
		}

		public void SetCursorHidden(bool b)
		{
			cursorHidden = b;
		}

		public bool GetClipped()
		{
			return clipped;
		}

		public void SetClipped(bool b)
		{
			clipped = b;
		}

		public bool GetDirty()
		{
			return dirty;
		}

		public void SetDirty(bool b)
		{
			dirty = b;
		}

		public bool GetFocused()
		{
			return focused;
		}

		public void SetFocused(bool b)
		{
			focused = b;
		}

		public bool GetMinimized()
		{
			return minimized;
		}

		public void SetMinimized(bool b)
		{
			minimized = b;
		}

		/// <summary>
		/// The first call is detected by previousPoint still being Tick.Zero: both points are
		/// seeded with point and one segment of weight 1 is used. Later calls shift current into
		/// previous and round the gap up. A gap of 2.5 gives 3 segments of weight 1/3 each. A gap
		/// of 0 gives 0 segments, and Math.Max keeps the weight at 1 instead of dividing by zero.
		/// </summary>
		public void UpdatePoints(Tick point, Tick last)
		{
			// lastPoint is stored on every call, the seeding call included.
			lastPoint = last;

			if (previousPoint == Tick.Zero)
			{
				previousPoint = currentPoint = point;
				segmentCount = 1u;
				segmentWeight = 1f;
				return;
			}

			previousPoint = currentPoint;
			currentPoint = point;
			segmentCount = (uint)Math.Ceiling((double)(currentPoint - previousPoint));
			segmentWeight = 1f / Math.Max(segmentCount, 1u);
		}
	}
}
