using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Daldevio.Engine.Resources;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Game {
public static class GlobalEvents
{
	private static UnitCallback loaded;
	private static UnitCallback unloaded;
	private static UnitCallback updated;
	private static UnitCallback drawn;
	private static UnitCallback resized;
	private static UnitCallback faulted;
	private static UnitCallback disposed;

	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void AddLoaded(UnitCallback handler) {
		loaded += handler;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void RemoveLoaded(UnitCallback handler) {
		loaded -= handler;
	}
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
	public static void AddUpdated(UnitCallback handler) {
		updated += handler;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void RemoveUpdated(UnitCallback handler) {
		updated -= handler;
	}
	public static void RaiseUpdated(Binding binding) {
		if(updated != null) { updated(binding); }
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void AddDrawn(UnitCallback handler) {
		drawn += handler;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void RemoveDrawn(UnitCallback handler) {
		drawn -= handler;
	}
	public static void RaiseDrawn(Binding binding) {
		if(drawn != null) { drawn(binding); }
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void AddResized(UnitCallback handler) {
		resized += handler;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void RemoveResized(UnitCallback handler) {
		resized -= handler;
	}
	public static void RaiseResized(Binding binding) {
		if(resized != null) { resized(binding); }
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void AddFaulted(UnitCallback handler) {
		faulted += handler;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void RemoveFaulted(UnitCallback handler) {
		faulted -= handler;
	}
	public static void RaiseFaulted(Binding binding) {
		if(faulted != null) { faulted(binding); }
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
	public static Action<Binding,TargetSource> handler;
	public static void Execute(Binding binding,TargetSource source) {
		if(handler != null) { handler(binding,source); }
	}
}

public static class ResourceHooks
{
	private static AttackHandler loading;
	private static AttackHandler restoring;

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
public sealed class ModelInstance : IDescribable, ITarget
{
	private IModel model;
	public ModelInstance(IModel model) {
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
	public IModel Model {
		get { return model; }
	}
	public IUnitPair Match(EntityEvents events) {
		return (IUnitPair)(object)new TransformBinding(this,events);
	}
}

public sealed class TransformBinding
{
	private readonly SceneTransform transform;

	public TransformBinding(ModelInstance instance,EntityEvents events) {
		var identity = Matrix.Identity;
		var worldTransform = instance.Model.CreateTransform(ref identity);
		transform = new SceneTransform(worldTransform);
		events.AddCreatedListener(new UnitCallback(OnCreated));
		events.AddUpdatedListener(new UnitCallback(OnUpdated));
	}
	[Exposed]
	public SceneTransform Transform {
		get { return transform; }
	}
	private void OnUpdated(Binding binding) {
		binding.get_Context().Apply(transform);
		binding.get_Registry().RemoveUpdatedListener(new UnitCallback(OnUpdated));
	}
	private void OnCreated(Binding binding) {
		binding.GetProperties()[SceneTransform.Key] = transform;
		binding.get_Registry().RemoveCreatedListener(new UnitCallback(OnCreated));
		binding.get_Registry().RaiseRemoved(binding);
	}
}

[RenderProperty]
public sealed class ContentModel : IDescribable, ITarget
{
	public string AssetName;
	public string AssetPath;
	private ContentResource resource;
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
	public IModel Model {
		get { return Factory(); }
	}
	public void Load(ContentContext context) {
		resource = context.Content.Load<ContentResource>(AssetPath);
		var skeleton = resource.Skeleton;
		skeleton.Load(context.Graphics);
		Factory = new ContextProvider(() => skeleton);
	}
	public IUnitPair Match(EntityEvents events) {
		return new ModelInstanceTransform(this,events);
	}
	public void Locate(string name,out Locator locator) {
		var model = Model;
		model.Locate(name,out locator);
	}
}

public sealed class ModelInstanceTransform : IUnitPair
{
	private ContentModel model;
	private SceneTransform transform;

	public ModelInstanceTransform(ContentModel model,EntityEvents events) {
		this.model = model;
		var instance = model.Factory();
		if(instance == null) { throw new ApplicationException(); }
		transform = new SceneTransform(new TransformFactory(CreateWorldTransform));
		if(events != null) {
			events.AddCreatedListener(new UnitCallback(OnCreated));
			events.AddUpdatedListener(new UnitCallback(OnUpdated));
		}
	}
	[RenderProperty]
	public ITarget First {
		get { return model; }
	}
	[Exposed]
	public SceneTransform Second {
		get { return transform; }
	}
	private IWorldTransform CreateWorldTransform() {
		var instance = model.Factory();
		var identity = Matrix.Identity;
		var worldTransform = instance.CreateTransform(ref identity);
		return worldTransform;
	}
	private void OnUpdated(Binding binding) {
		var removed = binding.GetProperties().Remove(SceneTransform.Key);
		binding.get_Context().Apply(transform);
	}
	private void OnCreated(Binding binding) {
		binding.GetProperties()[SceneTransform.Key] = transform;
		binding.get_Registry().RaiseRemoved(binding);
	}
}

public sealed class AssetRecord
{
	private string name;
	private string source;
	private AssetLoader<AssetRecord> loader;
}

public abstract class LayoutStrategy
{
	public abstract void Layout(IVector2Source origin,Dictionary<Binding,IVector2Source> slots);
	protected void ArrangeRange(IVector2Source origin,Dictionary<Binding,IVector2Source> slots,KeyValuePair<Binding,IVector2Source>[] entries,int row,int start,int count,float skew) {
		var spacing = 20f;
		var center = spacing * (count + 1) / 2f;
		var depth = -row * spacing;
		while(count > 0) {
			var offset = count * spacing - center;
			var x = depth + Math.Abs(offset) * skew;
			var local = new IVector2Source(1.0f,0.0f,0.0f,1.0f,x,offset);
			var placed = IVector2Source.Multiply(local,origin);
			count--;
			slots[(entries[start + count].Key)] = placed;
		}
	}
}

public sealed class ListLayout : LayoutStrategy
{
	public ListLayout() {
	}
	public override void Layout(IVector2Source origin,Dictionary<Binding,IVector2Source> slots) {
		var entries = slots.ToArray();
		var count = entries.Length;
		ArrangeRange(origin,slots,entries,0,0,count,0.0f);
	}
}

public sealed class GridLayout : LayoutStrategy
{
	private int rowSize;
	public GridLayout(int size) {
		rowSize = size;
	}
	public override void Layout(IVector2Source origin,Dictionary<Binding,IVector2Source> slots) {
		int start = 0;
		var entries = slots.ToArray();
		var remaining = entries.Length;
		int row;
		for(row = 0;remaining > rowSize;row++) {
			ArrangeRange(origin,slots,entries,row,start,rowSize,0.0f);
			remaining -= rowSize;
			start += rowSize;
		}
		if(remaining > 0) { ArrangeRange(origin,slots,entries,row,start,remaining,0.0f); }
	}
}
}
