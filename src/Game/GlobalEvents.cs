/*
 * Provides static hooks for lifecycle and resource events, model targets that attach a
 * bounds-backed Actor to a Binding, and strategies that place bindings in rows around an origin.
 * The lifecycle hooks store multicast delegates that callers add to, remove from and raise with a
 * Binding. ModelInstance and ContentModel each create an IUnitPair in Match. On the created event,
 * that pair stores its Actor in the binding's properties under Actor.SharedIds and raises
 * ModelPlaced. On release, it destroys the actor. The layout classes overwrite each binding's
 * transform in a dictionary with a computed slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Daldevio.Engine.Resources;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Geometry;

namespace Game {
/// <summary>
/// Holds seven separate static delegates, one for each lifecycle stage. Add and Remove take the
/// type-wide lock that MethodImplOptions.Synchronized uses on static methods, so concurrent
/// subscriptions are not lost.
/// </summary>
public static class GlobalEvents
{
	private static UnitCallback loaded;
	private static UnitCallback unloaded;
	private static UnitCallback activating;
	private static UnitCallback activated;
	private static UnitCallback releasing;
	private static UnitCallback released;
	private static UnitCallback disposed;

	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void AddLoaded(UnitCallback handler) {
		loaded += handler;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void RemoveLoaded(UnitCallback handler) {
		loaded -= handler;
	}
	/// <summary>
	/// With no subscribers the field is null and raising does nothing. Otherwise every handler runs
	/// in subscription order with the same binding.
	/// </summary>
	public static void RaiseLoaded(Binding binding) {
		if(loaded != null) { loaded(binding); }
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void AddUnloaded(UnitCallback handler) {
		unloaded += handler;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void RemoveUnloaded(UnitCallback handler) {
		unloaded -= handler;
	}
	public static void RaiseUnloaded(Binding binding) {
		if(unloaded != null) { unloaded(binding); }
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void AddActivating(UnitCallback handler) {
		activating += handler;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void RemoveActivating(UnitCallback handler) {
		activating -= handler;
	}
	public static void RaiseActivating(Binding binding) {
		if(activating != null) { activating(binding); }
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void AddActivated(UnitCallback handler) {
		activated += handler;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void RemoveActivated(UnitCallback handler) {
		activated -= handler;
	}
	public static void RaiseActivated(Binding binding) {
		if(activated != null) { activated(binding); }
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void AddReleasing(UnitCallback handler) {
		releasing += handler;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void RemoveReleasing(UnitCallback handler) {
		releasing -= handler;
	}
	public static void RaiseReleasing(Binding binding) {
		if(releasing != null) { releasing(binding); }
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void AddReleased(UnitCallback handler) {
		released += handler;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void RemoveReleased(UnitCallback handler) {
		released -= handler;
	}
	public static void RaiseReleased(Binding binding) {
		if(released != null) { released(binding); }
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void AddDisposed(UnitCallback handler) {
		disposed += handler;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void RemoveDisposed(UnitCallback handler) {
		disposed -= handler;
	}
	public static void RaiseDisposed(Binding binding) {
		if(disposed != null) { disposed(binding); }
	}

public static class Dispatch
{
	/// <summary>
	/// A single public field rather than a list: assigning it replaces any earlier handler, and
	/// Execute does nothing while it is null.
	/// </summary>
	public static Action<Binding,TargetSource> handler;
	public static void Execute(Binding binding,TargetSource source) {
		if(handler != null) { handler(binding,source); }
	}
}

public static class ResourceHooks
{
	private static AttackHandler loading;
	private static AttackHandler restoring;

	/// <summary>
	/// Seeding both delegates with an empty handler keeps them non-null even after every added
	/// handler is removed, so the Raise methods call them without a check.
	/// </summary>
	static ResourceHooks() {
		loading = delegate { };
		restoring = delegate { };
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void AddLoading(AttackHandler handler) {
		loading += handler;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void RemoveLoading(AttackHandler handler) {
		loading -= handler;
	}
	/// <summary>
	/// Every handler in the chain gets the same locator by reference, so a change made by one is
	/// seen by the next handler and by the caller.
	/// </summary>
	public static void RaiseLoading(Binding source,Binding target,IAttack attack,ref Locator locator) {
		loading(source,target,attack,ref locator);
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void AddRestoring(AttackHandler handler) {
		restoring += handler;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void RemoveRestoring(AttackHandler handler) {
		restoring -= handler;
	}
	public static void RaiseRestoring(Binding source,Binding target,IAttack attack,ref Locator locator) {
		restoring(source,target,attack,ref locator);
	}
}
}
public sealed class DefaultAsset : SpatialException
{
}
/// <summary>
/// Wraps a bounds source that is already built. Category is fixed to Ice and Label is the runtime
/// type name.
/// </summary>
public sealed class ModelInstance : IDescribable, ITarget
{
	private IBoundsSource model;
	public ModelInstance(IBoundsSource model) {
		this.model = model;
	}
	[SpecialName]
	public AbilityKind Category() {
		return AbilityKind.Ice;
	}
	[SpecialName]
	public string Label() {
		return GetType().Name;
	}
	[Transient]
	public IBoundsSource Model {
		get { return model; }
	}
	public IUnitPair Match(EntityEvents events) {
		return new TransformBinding(this,events);
	}
	public void Locate(string name,out Locator locator) {
		// The result of TryLocate is dropped, so callers get whatever locator the bounds source
		// wrote.
		model.TryLocate(name,out locator);
	}
}

public sealed class TransformBinding : IUnitPair
{
	private readonly Actor transform;
	private readonly ModelInstance instance;

	public TransformBinding(ModelInstance instance,EntityEvents events) {
		// Bounds are built once, at the identity matrix, when the binding is constructed.
		var identity = Matrix.Identity;
		var worldTransform = instance.Model.CreateBounds(ref identity);
		transform = new Actor(worldTransform);
		this.instance = instance;
		events.AddCreatedListener(new UnitCallback(OnCreated));
		events.AddReleasedListener(new UnitCallback(OnReleased));
	}
	public ITarget First {
		get { return instance; }
	}
	[Exposed]
	public Actor Second {
		get { return transform; }
	}
	private void OnReleased(Binding binding) {
		// Destroys the actor through the binding's context and then removes this listener. Unlike
		// ModelInstanceTransform, it leaves the shared property set.
		binding.Context.DestroyActor(transform);
		binding.Events.RemoveReleasedListener(new UnitCallback(OnReleased));
	}
	private void OnCreated(Binding binding) {
		// Publishes the actor under the shared key and removes this listener before announcing
		// placement. The new delegate names the same method and instance, so it compares equal to
		// the one added in the constructor.
		binding.GetProperties()[Actor.SharedIds] = transform;
		binding.Events.RemoveCreatedListener(new UnitCallback(OnCreated));
		binding.Events.RaiseModelPlaced(binding);
	}
}

[RenderProperty]
public sealed class ContentModel : IDescribable, ITarget
{
	public string AssetName;
	public string AssetPath;
	private ContentResource resource;
	/// <summary>
	/// The content serializer skips Factory, so an instance read from content has none until Load
	/// runs. Model, Locate and Match all call Factory, so each of them needs it set first.
	/// </summary>
	[ContentSerializerIgnore]
	public ContextProvider Factory;

	public ContentModel() {
	}
	public ContentModel(ContextProvider factory) {
		Factory = factory;
	}
	[SpecialName]
	public AbilityKind Category() {
		return AbilityKind.Ice;
	}
	[SpecialName]
	public string Label() {
		return AssetName;
	}
	[ContentSerializerIgnore]
	public ContentResource Resource {
		get { return resource; }
	}
	[Transient]
	public IBoundsSource Model {
		get { return Factory(); }
	}
	/// <summary>
	/// Loads the resource at AssetPath and initializes its skeleton with the context's graphics
	/// device. It then replaces Factory with one that always returns that same skeleton.
	/// </summary>
	public void Load(ContentContext context) {
		resource = context.Content.Load<ContentResource>(AssetPath);
		var skeleton = resource.Skeleton;
		skeleton.Initialize(context.Graphics);
		Factory = new ContextProvider(() => skeleton);
	}
	public IUnitPair Match(EntityEvents events) {
		return new ModelInstanceTransform(this,events);
	}
	public void Locate(string name,out Locator locator) {
		Model.TryLocate(name,out locator);
	}
}

public sealed class ModelInstanceTransform : IUnitPair
{
	private ContentModel model;
	private Actor transform;

	public ModelInstanceTransform(ContentModel model,EntityEvents events) {
		this.model = model;
		var instance = model.Factory();
		// A factory that returns null is rejected here. A missing Factory has already thrown
		// NullReferenceException on the call above.
		if(instance == null) { throw new ApplicationException(); }
		// The actor gets a callback instead of finished bounds. CreateWorldTransform asks Factory
		// again on each call, so a later Load of the model is picked up.
		transform = new Actor(new BoundsFactory(CreateWorldTransform));
		// When events is null, this object never publishes or destroys the actor.
		if(events != null) {
			events.AddCreatedListener(new UnitCallback(OnCreated));
			events.AddReleasedListener(new UnitCallback(OnReleased));
		}
	}
	[RenderProperty]
	public ITarget First {
		get { return model; }
	}
	[Exposed]
	public Actor Second {
		get { return transform; }
	}
	private BoundedNode CreateWorldTransform() {
		var instance = model.Factory();
		var identity = Matrix.Identity;
		return instance.CreateBounds(ref identity);
	}
	private void OnReleased(Binding binding) {
		// Clears the shared key before destroying the actor, and does not remove its own
		// listeners.
		binding.GetProperties().Remove(Actor.SharedIds);
		binding.Context.DestroyActor(transform);
	}
	private void OnCreated(Binding binding) {
		binding.GetProperties()[Actor.SharedIds] = transform;
		binding.Events.RaiseModelPlaced(binding);
	}
}

public sealed class AssetRecord
{
	private string name;
	private string source;
	private ItemSet<AssetRecord> loader;
}

public abstract class LayoutStrategy
{
	public abstract void Layout(AffineTransform origin,Dictionary<Binding,AffineTransform> slots);
	/// <summary>
	/// Spaces count bindings 20 units apart, centred on zero, with each row set 20 units further
	/// back. For count 3, center is 40, so the offsets are 20, 0 and -20, going to entries start+2,
	/// start+1 and start. x is depth plus the absolute offset times skew.
	/// </summary>
	protected void ArrangeRange(AffineTransform origin,Dictionary<Binding,AffineTransform> slots,KeyValuePair<Binding,AffineTransform>[] entries,int row,int start,int count,float skew) {
		var spacing = 20f;
		var center = spacing * (count + 1) / 2f;
		var depth = -row * spacing;
		while(count > 0) {
			var offset = count * spacing - center;
			var x = depth + Math.Abs(offset) * skew;
			var local = new AffineTransform(1.0f,0.0f,0.0f,1.0f,x,offset);
			// The local translation is combined with origin, so slots follow the origin's position
			// and rotation.
			var placed = AffineTransform.Multiply(local,origin);
			count--;
			// Decrementing before indexing fills entries[start+count-1] down to entries[start].
			// Writes go into slots while the loop reads the separate array, so the dictionary is
			// never enumerated as it changes.
			slots[entries[start + count].Key] = placed;
		}
	}
}

public sealed class ListLayout : LayoutStrategy
{
	public ListLayout() {
	}
	public override void Layout(AffineTransform origin,Dictionary<Binding,AffineTransform> slots) {
		// Puts all entries in row 0 with no skew. An empty dictionary gives a count of zero, so
		// nothing is placed.
		var entries = slots.ToArray();
		var count = entries.Length;
		ArrangeRange(origin,slots,entries,0,0,count,0.0f);
	}
}

public sealed class GridLayout : LayoutStrategy
{
	private int rowSize;
	/// <summary>
	/// size must be positive: with zero, the loop below never reduces remaining.
	/// </summary>
	public GridLayout(int size) {
		rowSize = size;
	}
	public override void Layout(AffineTransform origin,Dictionary<Binding,AffineTransform> slots) {
		int start = 0;
		var entries = slots.ToArray();
		var remaining = entries.Length;
		int row;
		// The loop only takes rows while more than a full row remains, so the last row, full or
		// partial, goes to the final call. With rowSize 4 and 10 entries, rows 0 and 1 take 4 each
		// and row 2 takes 2. With 8 entries, row 1 gets the last 4 from the final call.
		for(row = 0;remaining > rowSize;row++) {
			ArrangeRange(origin,slots,entries,row,start,rowSize,0.0f);
			remaining -= rowSize;
			start += rowSize;
		}
		if(remaining > 0) { ArrangeRange(origin,slots,entries,row,start,remaining,0.0f); }
	}
}
}
