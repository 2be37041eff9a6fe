/*
 * Drives an orbiting camera: each input-tracker update moves a focus point toward a target (or a
 * followed scene node's position), eases height, rotation and zoom toward their targets, and puts
 * the camera at the focus point plus a rotated vertical offset. OnSizeChanged pushes the resulting
 * position into the PerspectiveCamera, sets the aspect ratio from the render size, and raises
 * Changed only when the screen size, camera position, pending-update flag or view stability says
 * something moved. Most public setters come in pairs: the plain one jumps at once, and the Target
 * one lets the per-update easing move toward the value.
 */
using System;
using Geometry;
using Microsoft.Xna.Framework;

namespace App.Beams {

public sealed class OrbitCamera {
	protected void RequestUpdate() {
		updateRequested = true;
	}
	/// <summary>
	/// Only the constructor calls this. The aspect ratio passed here is a placeholder until
	/// OnSizeChanged sets the real one from the render size.
	/// </summary>
	private void SetupPerspective(float fieldOfView,float nearPlane,float farPlane,float aspectRatio) {
		View.NearPlane = nearPlane;
		View.FarPlane = farPlane;
		View.AspectRatio = aspectRatio;
		View.FieldOfView = fieldOfView;
		panSmoothing = fieldOfView;
		targetPanSmoothing = fieldOfView;
		interpolationMode = InterpolationMode.Smoothed;
		UpdateView();
	}
	/// <summary>
	/// Copies this class's computed position, focus and up vector into the PerspectiveCamera, then
	/// has it rebuild its matrices.
	/// </summary>
	private void UpdateView() {
		View.Position = cameraPosition;
		View.Target = focusPoint;
		View.Up = up;
		View.UpdateMatrices(this);
	}
	/// <summary>
	/// Raises Changed unless all of these hold: no update was requested, the render size matches
	/// the last one, the camera position matches the last one, and the view reports itself stable.
	/// The render size must be positive on both axes, because the aspect ratio is X divided by Y.
	/// </summary>
	public void OnSizeChanged(RenderSurface surface) {
		renderSize = surface.RenderSize;
		Guard.Require((renderSize.X>0));
		Guard.Require((renderSize.Y>0));
		bool unchanged;
		if(!updateRequested && ScreenSize.Convert(lastScreenSize)==renderSize) {
			unchanged=CameraPosition==lastCameraPosition;
		} else {
			unchanged=(false);
		}

		// The flag is cleared on every call, so a request made by a setter or a zoom step causes
		// at most one Changed.
		updateRequested = false;
		lastScreenSize = ScreenSize.Convert(renderSize);
		View.AspectRatio = renderSize.X/renderSize.Y;
		Guard.RequireFinite(View.AspectRatio);
		UpdateView();
		if(unchanged) {
			unchanged=View.GetIsStable();
		}

		// The stored position changes only when Changed is raised, so a slow drift still gets
		// reported once the gap shows up in the comparison.
		if(!unchanged) {
			lastCameraPosition=CameraPosition;
		}

		if(!unchanged) {
			RaiseChanged();
		}
	}
	public ScreenSize LastScreenSize {
		get {
			return lastScreenSize;
		}
	}
	/// <summary>
	/// Moves value toward target by delta, capped at maxStep when delta is above zero, or held at
	/// no less than maxStep when delta is below zero. The caller passes a maxStep with the same
	/// sign as delta.
	/// </summary>
	private void Approach(ref float value,float target,float maxStep) {
		float delta;
		delta=target-value;
		if(delta>0) {
			if(delta>maxStep) {
				delta=maxStep;
			}
		} else if(delta<0) {
			if(delta<maxStep) {
				delta=maxStep;
			}
		}

		value=value+delta;
	}
	/// <summary>
	/// Runs on each tracker update, in this order: pan the focus point, ease the height, rebuild
	/// and ease the rotation, place the camera, then step the zoom.
	/// </summary>
	private void OnTrackerUpdate(InputTracker tracker) {
		if(null!=followNode) {
			targetPosition=followNode.WorldTransform.Translation;
		}

		Microsoft.Xna.Framework.Vector3 pan;
		// The focus point covers panScale of the remaining gap on each update. With the default of
		// 1 it snaps to the target; with 0.5 and a gap of 10 it moves 5.
		pan=targetPosition-focusPoint;
		pan=pan*panScale;
		if(pan.X!=0||pan.Y!=0||pan.Z!=0) {
			focusPoint=focusPoint+pan;
		}

		float heightDelta;
		heightDelta=targetHeight-height;
		// The step is rollSpeed times the gap, so the height closes that fraction of the gap per
		// update. For example, height 100, target 200 and rollSpeed 0.25 give 125; the default of
		// 1 snaps.
		Approach(ref height,targetHeight, heightDelta*rollSpeed);
		if(!FiniteCheck.IsFinite(rotation)) {
			rotation=Microsoft.Xna.Framework.Quaternion.Identity;
		}

		viewMatrix=Microsoft.Xna.Framework.Matrix.Identity;
		// A reset builds the rotation from targetYaw and targetPitch and assigns it straight to
		// rotation, so the slerp below has nothing to blend. resetRotation starts true, so the
		// first update snaps. Concatenate applies the pitch rotation about X, then the yaw
		// rotation about Y.
		if(resetRotation) {
			resetRotation=false;
			rotationDirty=false;
			Microsoft.Xna.Framework.Quaternion yawRotation;
			yawRotation=Microsoft.Xna.Framework.Quaternion.CreateFromAxisAngle(new Microsoft.Xna.Framework.Vector3(0f,1f,0f),targetYaw);
			Microsoft.Xna.Framework.Quaternion pitchRotation;
			pitchRotation=Microsoft.Xna.Framework.Quaternion.CreateFromAxisAngle(new Microsoft.Xna.Framework.Vector3(1f,0f,0f),targetPitch);
			Microsoft.Xna.Framework.Quaternion.Concatenate(ref pitchRotation,ref yawRotation, out rotation);
			targetRotation=rotation;
		} else if(rotationDirty) {
			rotationDirty=false;
			Microsoft.Xna.Framework.Quaternion yawRotation;
			yawRotation=Microsoft.Xna.Framework.Quaternion.CreateFromAxisAngle(new Microsoft.Xna.Framework.Vector3(0f,1f,0f),targetYaw);
			Microsoft.Xna.Framework.Quaternion pitchRotation;
			pitchRotation=Microsoft.Xna.Framework.Quaternion.CreateFromAxisAngle(new Microsoft.Xna.Framework.Vector3(1f,0f,0f),pitch);
			Microsoft.Xna.Framework.Quaternion.Concatenate(ref pitchRotation,ref yawRotation, out targetRotation);
		}

		Guard.RequireFinite(targetRotation);
		// Each update closes rotationSmoothing of the angular gap; the default 0.1 closes 10%.
		rotation=Microsoft.Xna.Framework.Quaternion.Slerp(rotation,targetRotation,rotationSmoothing);
		if(!FiniteCheck.IsFinite(rotation)) {
			rotation=Microsoft.Xna.Framework.Quaternion.Identity;
		}

		Microsoft.Xna.Framework.Matrix rotationMatrix;
		rotationMatrix=Microsoft.Xna.Framework.Matrix.CreateFromQuaternion(rotation);
		Microsoft.Xna.Framework.Matrix current;
		current=viewMatrix;
		Microsoft.Xna.Framework.Matrix.Multiply(ref current,ref rotationMatrix, out viewMatrix);
		Microsoft.Xna.Framework.Vector3 offset;
		// The camera sits height units from the focus point along the rotated Y axis, so pitch and
		// yaw swing it around the focus point.
		offset=new Microsoft.Xna.Framework.Vector3(0f,height,0f);
		Microsoft.Xna.Framework.Vector3 rotatedOffset;
		Microsoft.Xna.Framework.Vector3.TransformNormal(ref offset,ref viewMatrix, out rotatedOffset);
		cameraPosition=focusPoint+rotatedOffset;
		viewMatrix.Translation=cameraPosition;
		Guard.RequireFinite(viewMatrix);
		ApplyZoomStep();
	}
	private void OnTrackerEnd(InputTracker tracker) {}
	/// <summary>
	/// Closes zoomSmoothing of the gap per step. For example, zoom 100, target 200 and smoothing
	/// 0.1 give 110. Any nonzero gap sets the update flag, so the next OnSizeChanged raises
	/// Changed.
	/// </summary>
	protected void ApplyZoomStep() {
		float difference;
		difference=targetZoom-Zoom;
		if(difference!=0d) {
			zoom=zoom+(difference*zoomSmoothing);
			RequestUpdate();
		}
	}
	protected void RaiseChanged() {
		if(changed!=null) {
			changed(this);
		}
	}
	public const float DefaultAngle = 0.62831855f;

	private const float DefaultFieldOfView = 0.3f;

	public readonly FloatRange DistanceRange = new FloatRange(200f,3000f);

	public float StartPitch = -1.1f;

	public readonly FloatRange PitchRange = new FloatRange(-1.1f,0f);

	/// <summary>
	/// Zoom and TargetZoom clamp to this range when LimitsEnabled is set.
	/// </summary>
	public readonly FloatRange YawRange = new FloatRange(100f,340f);

	public readonly FloatRange SmoothingRange = new FloatRange(0.15f,0.6f);

	private InputTracker inputTracker;

	private PerspectiveCamera view = new PerspectiveCamera();

	private float panScale = 1f;

	private float zoomStep = 10f;

	private float height;

	private float targetHeight;

	private float rollSpeed = 1f;

	private float targetPitch;

	/// <summary>
	/// When set, the height, zoom, pan smoothing and pitch setters clamp their values to the ranges
	/// above.
	/// </summary>
	public bool LimitsEnabled;

	private float zoom = 100f;

	private float targetZoom = 100f;

	private float pitch;

	private float zoomSmoothing = 0.1f;

	private float panSmoothing = 0.3f;

	private float targetPanSmoothing = 0.3f;

	private float rotationSmoothing = 0.1f;

	private float yaw = DefaultAngle;

	private float targetYaw = DefaultAngle;

	private Microsoft.Xna.Framework.Vector3 focusPoint = new Microsoft.Xna.Framework.Vector3(0f,0f,0f);

	private Microsoft.Xna.Framework.Vector3 up = new Microsoft.Xna.Framework.Vector3(0f,1f,0f);

	private Microsoft.Xna.Framework.Vector3 targetPosition = new Microsoft.Xna.Framework.Vector3(0f,0f,0f);

	private Microsoft.Xna.Framework.Vector3 cameraPosition = new Microsoft.Xna.Framework.Vector3(0f,0f,0f);

	private ControllerCallback changed;

	private Microsoft.Xna.Framework.Matrix viewMatrix = Microsoft.Xna.Framework.Matrix.Identity;

	private Microsoft.Xna.Framework.Quaternion targetRotation;

	private Microsoft.Xna.Framework.Quaternion rotation = Microsoft.Xna.Framework.Quaternion.Identity;

	private bool rotationDirty;

	/// <summary>
	/// Starts true so that the first tracker update builds the rotation directly instead of
	/// slerping from identity.
	/// </summary>
	private bool resetRotation = true;

	private SceneNode followNode;

	private Microsoft.Xna.Framework.Vector3 lastCameraPosition;

	private bool updateRequested;

	private InterpolationMode interpolationMode;

	private static Microsoft.Xna.Framework.Vector2 renderSize;

	protected ScreenSize lastScreenSize;

	/// <summary>
	/// Starts both pitch values at StartPitch and hooks the tracker's update and end callbacks.
	/// Nothing moves the camera until the tracker raises an update.
	/// </summary>
	public OrbitCamera(PageIndex pageIndex,FloatRange planeRange) {
		targetPitch=pitch=StartPitch;
		inputTracker=new InputTracker(pageIndex);
		inputTracker.AddUpdateHandler(new InputTracker.TrackerHandler(this.OnTrackerUpdate));
		inputTracker.AddEndHandler(new InputTracker.TrackerHandler(this.OnTrackerEnd));
		this.SetupPerspective(DefaultFieldOfView,planeRange.Min,planeRange.Max,1f);
	}
	public PerspectiveCamera View {
		get {
			return view;
		}
	}
	public float PanScale {
		get {
			return panScale;
		}
		set {
			Guard.RequireFinite(value);
			panScale=value;
		}
	}
	public float ZoomStep {
		get {
			return zoomStep;
		}
		set {
			Guard.RequireFinite(value);
			zoomStep=value;
		}
	}
	public float Height {
		get {
			return height;
		}
		set {
			Guard.RequireFinite(value);
			// Setting height and targetHeight together makes the change take effect at once, with
			// no easing.
			this.targetHeight=this.height=((this.LimitsEnabled?this.DistanceRange.Clamp(value):value));
		}
	}
	public float TargetHeight {
		get {
			return targetHeight;
		}
		set {
			Guard.RequireFinite(value);
			targetHeight=((LimitsEnabled?DistanceRange.Clamp(value):value));
		}
	}
	public float RollSpeed {
		get {
			return rollSpeed;
		}
		set {
			Guard.RequireFinite(value);
			rollSpeed=value;
		}
	}
	public float Zoom {
		get {
			return zoom;
		}
		set {
			Guard.RequireFinite(value);
			// Sets the target as well, so ApplyZoomStep finds no gap and leaves the new value
			// alone.
			value=LimitsEnabled?YawRange.Clamp(value):value;
			TargetZoom=value;
			if(zoom!=value) {
				zoom=value;
				RequestUpdate();
			}
		}
	}
	public float TargetZoom {
		get {
			return targetZoom;
		}
		set {
			Guard.RequireFinite(value);
			this.targetZoom=((this.LimitsEnabled?this.YawRange.Clamp(value):value));
		}
	}
	public float ZoomSmoothing {
		get {
			return zoomSmoothing;
		}
		set {
			Guard.RequireFinite(value);
			zoomSmoothing=value;
		}
	}
	public float ZoomMinimum {
		get {
			return View.NearPlane;
		}
	}
	public float ZoomMaximum {
		get {
			return View.FarPlane;
		}
	}
	public float PanSmoothing {
		get {
			return panSmoothing;
		}
		set {
			Guard.RequireFinite(value);
			value=LimitsEnabled?SmoothingRange.Clamp(value):value;
			TargetPanSmoothing=value;
			if(panSmoothing!=value) {
				panSmoothing=value;
				RequestUpdate();
			}
		}
	}
	public float TargetPanSmoothing {
		get {
			return targetPanSmoothing;
		}
		set {
			Guard.RequireFinite(value);
			this.targetPanSmoothing=((this.LimitsEnabled?this.SmoothingRange.Clamp(value):value));
		}
	}
	public float RotationSmoothing {
		get {
			return rotationSmoothing;
		}
		set {
			Guard.RequireFinite(value);
			rotationSmoothing=value;
		}
	}
	/// <summary>
	/// Unlike the setters, this checks PitchRange even when LimitsEnabled is off, and it snaps the
	/// rotation through TargetPitch.
	/// </summary>
	public void SetStartPitch(float value) {
		Guard.RequireInsideClosedInterval(value,PitchRange.Min,PitchRange.Max);
		TargetPitch=(StartPitch=value);
	}
	public float TargetPitch {
		get {
			return targetPitch;
		}
		set {
			Guard.RequireFinite(value);
			if(LimitsEnabled) {
				value=PitchRange.Clamp(value);
			}

			// Sets pitch too and flags a reset, so the next update snaps to the new pitch instead
			// of easing toward it.
			targetPitch=pitch=value;
			resetRotation=rotationDirty=true;
		}
	}
	public float Pitch {
		get {
			return pitch;
		}
		set {
			Guard.RequireFinite(value);
			// Marks the rotation dirty but not reset, so the next update slerps toward the new
			// pitch.
			pitch=((LimitsEnabled?PitchRange.Clamp(value):value));
			rotationDirty=true;
		}
	}
	public float Yaw {
		get {
			return yaw;
		}
		set {
			Guard.RequireFinite(value);
			// Sets both yaw values and flags a reset, so the camera turns at once. TargetYaw only
			// marks dirty and eases.
			yaw=targetYaw=value;
			resetRotation=rotationDirty=true;
		}
	}
	public float TargetYaw {
		get {
			return targetYaw;
		}
		set {
			Guard.RequireFinite(value);
			targetYaw=value;
			rotationDirty=true;
		}
	}
	public Microsoft.Xna.Framework.Vector3 FocusPoint {
		get {
			return focusPoint;
		}
		set {
			Guard.RequireFinite(value);
			// Moves the focus point and its target together, so panning does not pull it back
			// afterwards.
			focusPoint=targetPosition=value;
		}
	}
	public Microsoft.Xna.Framework.Vector3 TargetPosition {
		get {
			return targetPosition;
		}
		set {
			Guard.RequireFinite(value);
			// Only the target changes; the focus point follows by panScale per update. A follow
			// node, if set, overwrites this on every update.
			targetPosition=value;
		}
	}
	public Microsoft.Xna.Framework.Vector3 CameraPosition {
		get {
			return cameraPosition;
		}
	}
	public Microsoft.Xna.Framework.Matrix ViewMatrix {
		get {
			return viewMatrix;
		}
	}
	/// <summary>
	/// The add and remove accessors are synchronized on the instance, so concurrent subscribers do
	/// not lose each other's delegates.
	/// </summary>
	public event ControllerCallback Changed {
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		add {
			changed=(ControllerCallback)global::System.Delegate.Combine(changed,value);
		}
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		remove {
			changed=(ControllerCallback)global::System.Delegate.Remove(changed,value);
		}
	}
	private enum InterpolationMode {
		Direct,
		Smoothed,
	}
}

}
