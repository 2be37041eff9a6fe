/*
 * Tests an input layer built on XNA keyboard and mouse states. It covers key presses and chords of
 * up to four keys, an activity factory that binds chords to start/stop or fire callbacks on an
 * InputHandler, and a command tree of groups and progress-gated triggers. It also covers per-frame
 * trackers that a page session switches on and off, and a dispatcher for posted, queued and
 * relayed work. Key tests go through Hold, where each call is one frame, so the order of Hold
 * calls is the order of presses and releases.
 */
using System;
using System.Collections.Generic;
using App.Beams;
using Geometry;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PoliticalCetrec.Tests
{
    public class InputTests
    {
        /// <summary>
        /// Every simulated frame uses this cursor at (40, 30) with all buttons released, which is
        /// why the fire callback below logs {X:40 Y:30}.
        /// </summary>
        private static readonly MouseState Cursor = new MouseState(40, 30, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);

        /// <summary>
        /// Gives one frame with exactly these keys down; any key left out counts as released, so
        /// calling it with no keys lets everything go.
        /// </summary>
        private static void Hold(InputHandler input, params Keys[] keys)
        {
            input.Update(new KeyboardState(keys), Cursor);
        }

        // job 1: keys, chords and their positions
        [Fact]
        public void KeysMakeChords()
        {
            KeyPress a = KeyPress.FromKey(Keys.A), b = KeyPress.FromKey(Keys.B);
            Assert.True(a.IsDown() && a.IsSameKey(new KeyPress(Keys.A)) && !a.IsSameKey(b));
            KeyCombo combo = KeyCombo.FromKeyCode(a);
            // A chord started from A takes B because it is new, then refuses A because it is
            // already there.
            Assert.True(combo.TryAddKey(b));
            Assert.False(combo.TryAddKey(a));
            KeyCombo full = new KeyCombo(a, b, KeyPress.FromKey(Keys.C), KeyPress.FromKey(Keys.D));
            Assert.False(full.TryAddKey(KeyPress.FromKey(Keys.E))); // a full chord takes no fifth key
            Assert.Equal(2, combo.CountKeys());
            Assert.True(combo.HasUniqueKeys() && combo.ContainsKey(b) && !combo.ContainsKey(KeyPress.FromKey(Keys.C)));
            // Setting the same key twice throws instead of collapsing to one key.
            Assert.Throws<ArgumentException>(() => combo.SetKeys(a, a));
            // KeyLocation hands back the key and position it was built with.
            KeyLocation at = new KeyLocation(b, new Vector2(3, 4));
            Assert.True(at.GetKey().IsSameKey(b));
            Assert.Equal(new Vector2(3, 4), at.GetLocation());
        }

        [Fact]
        public void ChordContainsAllOfAnotherWhateverTheOrder()
        {
            KeyCombo ab = new KeyCombo(KeyPress.FromKey(Keys.A), KeyPress.FromKey(Keys.B));
            // Containment ignores order, so A+B contains B+A.
            Assert.True(ab.ContainsAll(new KeyCombo(KeyPress.FromKey(Keys.B), KeyPress.FromKey(Keys.A))));
            // A one-key subset counts as contained, while a key outside the chord (C) does not.
            Assert.True(ab.ContainsAll(KeyCombo.FromXnaKeys(Keys.B)));
            Assert.False(ab.ContainsAll(KeyCombo.FromXnaKeys(Keys.C)));
        }

        // job 2: keys on the keyboard start, stop and fire the activities bound to them
        [Fact]
        public void KeysStartStopAndFireActivities()
        {
            var input = new InputHandler();
            var factory = new ActivityFactory(input);
            var log = new List<string>();
            // "orbit" gets start and stop callbacks; "form up" gets only a fire callback.
            factory.Create("orbit", KeyCombo.FromXnaKeys(Keys.Left), e => log.Add("start"), e => log.Add("stop"));
            factory.Create("form up", KeyCombo.FromXnaKeys(Keys.F), e => log.Add("fire " + e.Position));
            // Left down for one frame and then released gives start and stop, and F pressed and
            // released gives a single fire carrying the cursor position.
            Hold(input, Keys.Left);
            Hold(input);
            Hold(input, Keys.F);
            Hold(input);
            Assert.Equal(new[] { "start", "stop", "fire {X:40 Y:30}" }, log);
            // The seven-argument Create overload rejects null for its last three arguments with
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => factory.Create("bad", KeyCombo.FromXnaKeys(Keys.B), Id<ClipData>.Empty, e => { }, null, null, null));
        }

        [Fact]
        public void ChordStopsEachActivityItStarted()
        {
            var input = new InputHandler();
            var factory = new ActivityFactory(input);
            var log = new List<string>();
            // Both activities below are bound to the same Ctrl+G chord.
            KeyCombo chord = new KeyCombo(KeyPress.FromKey(Keys.LeftControl), KeyPress.FromKey(Keys.G));
            factory.Create("go", chord, e => log.Add("start"), e => log.Add("stop"));
            factory.Create("mark", chord, e => log.Add("fire"));
            // Ctrl alone does not complete the chord, so nothing is logged yet.
            Hold(input, Keys.LeftControl);
            // The frame that adds G runs "go" start first and then "mark" fire, in the order they
            // were created.
            Hold(input, Keys.LeftControl, Keys.G);
            // Releasing only G breaks the chord and stops "go", and the empty frame after it adds
            // no second stop.
            Hold(input, Keys.LeftControl);
            Hold(input);
            Assert.Equal(new[] { "start", "fire", "stop" }, log);
        }

        [Fact]
        public void UnbindAndUnloadLetKeysGo()
        {
            var input = new InputHandler();
            var factory = new ActivityFactory(input);
            var log = new List<string>();
            // Create returns the trigger, whose Id is needed later to unbind it.
            ConditionalTrigger zoom = factory.Create("zoom", KeyCombo.FromXnaKeys(Keys.Z), e => log.Add("start"), e => log.Add("stop"));
            Hold(input, Keys.Z);
            // ReleaseAllKeys stops the held zoom without any frame where Z is up.
            factory.Processor.ReleaseAllKeys();
            Assert.Equal(new[] { "start", "stop" }, log);
            factory.Processor.UnbindCommand(KeyCombo.FromXnaKeys(Keys.Z), zoom.Id());
            // An empty frame first, so that the Z on the next frame is a fresh press.
            Hold(input);
            Hold(input, Keys.Z);
            // Once unbound, Z logs nothing, so the log keeps only its first two entries.
            Assert.Equal(2, log.Count);
            // Unbinding a pair that is no longer bound throws.
            Assert.Throws<ArgumentException>(() => factory.Processor.UnbindCommand(KeyCombo.FromXnaKeys(Keys.Z), zoom.Id()));
        }

        // job 3: the command tree and its triggers
        [Fact]
        public void CommandTreeHoldsTriggersThatWaitForTheirProgress()
        {
            var manager = new CommandManager();
            // Nodes are built with fresh Ids and an empty clip Id.
            var group = new ActionGroup(Id<ActionNode>.Create(), "orders", Id<ClipData>.Empty);
            manager.AddChild(CommandManager.RootId, group);
            float progress = 0.5f;
            var log = new List<string>();
            // The last argument reads the captured local, so changing progress later changes what
            // the trigger sees.
            var move = new ConditionalTrigger(Id<ActionNode>.Create(), "move", Id<ClipData>.Empty, e => log.Add("start"), e => log.Add("stop"), e => log.Add("fire"), () => progress);
            manager.AddChild(group.Id(), move);
            ActionNode found;
            Assert.True(manager.TryGetCommand(move.Id(), out found) && found == move);
            Assert.Contains(move, group);
            var at = new Vector2(1, 2);
            // At progress 0.5 the filter holds the trigger back.
            Assert.False(manager.ApplyFilter(move.Id(), new InputEvent(ActivationState.Inactive, at, Tick.Zero)));
            progress = 1f;
            // With progress at 1, an Inactive event starts the trigger, an Active event stops it
            // and a Finished event fires it, and each call returns true.
            Assert.True(move.Execute(new InputEvent(ActivationState.Inactive, at, Tick.Zero)) && move.IsActive());
            Assert.True(move.Execute(new InputEvent(ActivationState.Active, at, Tick.Zero)) && !move.IsActive());
            Assert.True(move.Execute(new InputEvent(ActivationState.Finished, at, Tick.Zero)));
            Assert.Equal(new[] { "start", "stop", "fire" }, log);
            // The trigger is already in the tree through AddChild, so registering it again throws.
            Assert.Throws<ArgumentException>(() => manager.Register(move));
            // A parent Id that is not in the tree is rejected.
            Assert.Throws<ArgumentException>(() => manager.AddChild(Id<ActionNode>.Create(), new ActionGroup(Id<ActionNode>.Create(), "lost", Id<ClipData>.Empty)));
        }

        // job 4: trackers run each frame; a session turns its host's page on and off
        [Fact]
        public void TrackersRunEachFrameAndSessionsTurnPagesOnAndOff()
        {
            var index = new PageIndex();
            var tracker = new InputTracker(index);
            var log = new List<string>();
            tracker.AddUpdateHandler(t => log.Add("update"));
            tracker.AddEndHandler(t => log.Add("end"));
            var host = new PageHost(index, new PageOwner());
            host.Changed += t => log.Add("page");
            var session = new PageSession(host, tracker);
            // Each index update runs the tracker's update handlers and then its end handlers.
            index.Update();
            session.IsEnabled = true;
            // With the session enabled, the host's Changed lands between update and end.
            index.Update();
            session.IsEnabled = false;
            // Disabling the session adds no page entry on the next update.
            index.Update();
            Assert.Equal(new[] { "update", "end", "update", "page", "end", "update", "end" }, log);
        }

        // job 5: posted and queued actions run, relayed values reach their handler
        [Fact]
        public void DispatcherRunsPostedQueuedAndRelayedWork()
        {
            var dispatcher = new ActionDispatcher();
            var log = new List<string>();
            dispatcher.Post(() => log.Add("post"));
            dispatcher.Queue.Enqueue(() => log.Add("queue"));
            dispatcher.Relay.Relay(() => log.Add("relay"));
            var relay = new DeferredRelay<int>(dispatcher, i => log.Add("value " + i));
            relay.Relay(7);
            // By this assert all four calls have already run, in the order they were submitted.
            Assert.Equal(new[] { "post", "queue", "relay", "value 7" }, log);
            // queued work that queues more: the flush runs both
            dispatcher.Queue.Enqueue(() => { log.Add("first"); dispatcher.Queue.Enqueue(() => log.Add("then")); });
            // The action enqueued from inside queued work ran in the same pass, right after the
            // work that queued it.
            Assert.Equal(new[] { "post", "queue", "relay", "value 7", "first", "then" }, log);
        }
    }
}
