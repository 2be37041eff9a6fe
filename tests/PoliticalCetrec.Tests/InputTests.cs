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
        private static readonly MouseState Cursor = new MouseState(40, 30, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);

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
            Assert.True(combo.TryAddKey(b));
            Assert.False(combo.TryAddKey(a));
            Assert.Equal(2, combo.CountKeys());
            Assert.True(combo.HasUniqueKeys() && combo.ContainsKey(b) && !combo.ContainsKey(KeyPress.FromKey(Keys.C)));
            Assert.Throws<ArgumentException>(() => combo.SetKeys(a, a));
            KeyLocation at = new KeyLocation(b, new Vector2(3, 4));
            Assert.True(at.GetKey().IsSameKey(b));
            Assert.Equal(new Vector2(3, 4), at.GetLocation());
        }

        [Fact]
        public void ChordContainsAllOfAnotherWhateverTheOrder()
        {
            KeyCombo ab = new KeyCombo(KeyPress.FromKey(Keys.A), KeyPress.FromKey(Keys.B));
            Assert.True(ab.ContainsAll(new KeyCombo(KeyPress.FromKey(Keys.B), KeyPress.FromKey(Keys.A))));
            Assert.True(ab.ContainsAll(KeyCombo.FromXnaKeys(Keys.B)));
            Assert.False(ab.ContainsAll(KeyCombo.FromXnaKeys(Keys.C)));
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
            index.Update();
            session.IsEnabled = true;
            index.Update();
            session.IsEnabled = false;
            index.Update();
            Assert.Equal(new[] { "update", "end", "update", "page", "end", "update", "end" }, log);
        }

    }
}
