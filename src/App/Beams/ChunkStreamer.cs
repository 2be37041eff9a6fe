/*
 * Turns key-down and key-up gestures from an InputHandler into command activations. Held keys are
 * kept in press order, up to four of them form the current combo, and every change fires the
 * single-key combo and, once a second key is down, the whole combo through the CommandManager.
 * Bindings map each combo to a set of command ids, and every query carries a fresh tick. Combos
 * that accepted a press are remembered, up to three, so releasing any of their keys can later send
 * them the Active state. Handlers are attached only while IsTracking is true, so Input must be set
 * before tracking is switched on.
 */
#region References
using System;
using System.Collections.Generic;
using Geometry;
#endregion

namespace App.Beams {
    public sealed class ChunkStreamer {
        public KeyPress FirstKey;
        public KeyPress SecondKey;
        public KeyPress ThirdKey;
        public KeyPress FourthKey;

        private bool _IsComplete;
        /// <summary>
        /// Most recent newly pressed key; only a release of this key sends Finished to the whole
        /// combo.
        /// </summary>
        private KeyPress _LastPressed;
        private KeyCombo _CurrentCombo;
        /// <summary>
        /// Count of filled slots at the front of _ActiveCombos; slots past it are not read.
        /// </summary>
        private int _NumActiveCombos;
        private InputHandler _Input;
        private CommandManager _Commands;
        private bool _IsTracking = false;
        private List<KeyPress> _PressedKeys = new List<KeyPress>();
        private readonly KeyCombo[] _ActiveCombos = new KeyCombo[3];
        private Dictionary<KeyCombo, ItemSet<Id<ActionNode>>> _CommandsByCombo = new Dictionary<KeyCombo, ItemSet<Id<ActionNode>>>();
        /// <summary>
        /// Bumped before every query, so each InputEvent built here gets a distinct tick.
        /// </summary>
        private Tick _LastId = Tick.Zero;

        public bool IsComplete {
            get {
                return _IsComplete;
            }
        }

        public KeyCombo CurrentCombo {
            get {
                return _CurrentCombo;
            }
        }

        public InputHandler Input {
            get {
                return _Input;
            }
            set {
                // While tracking, the handlers are moved from the old InputHandler to the new one,
                // so events never arrive from both.
                if (_IsTracking)
                    PauseHandling();
                _Input = value;
                if (_IsTracking)
                    ResumeHandling();
            }
        }

        public CommandManager Commands {
            get {
                return _Commands;
            }
            set {
                _Commands = value;
            }
        }

        public bool IsTracking {
            get {
                return _IsTracking;
            }
            set {
                // Returning on no change keeps the handlers from being attached twice or removed
                // when they were never added.
                if (_IsTracking == value)
                    return;
                _IsTracking = value;
                if (value == true) {
                    ResumeHandling();
                } else {
                    PauseHandling();
                }
            }
        }

        private void UpdateCurrentCombo () {
            _CurrentCombo.ReleaseAll();
            int numKeys = _PressedKeys.Count;
            // With no keys, or more than the four slots a combo holds, the combo stays released,
            // the public key fields are cleared and the combo counts as incomplete.
            if ((numKeys == 0) || (numKeys > 4)) {
                KeyPress empty = default(KeyPress);
                FirstKey = empty;
                SecondKey = empty;
                ThirdKey = empty;
                FourthKey = empty;
                _IsComplete = false;
                return;
            }

            // Slots are filled in press order: pressing A and then B gives FirstKey A and
            // SecondKey B.
            numKeys = 0;
            foreach (var key in _PressedKeys) {
                _CurrentCombo.SetKeyAt(numKeys++, key);
            }
            FirstKey = _CurrentCombo.GetFirstKey();
            SecondKey = _CurrentCombo.GetSecondKey();
            ThirdKey = _CurrentCombo.GetThirdKey();
            FourthKey = _CurrentCombo.GetFourthKey();
            _IsComplete = _CurrentCombo.HasUniqueKeys();
        }

        public void BindCommand (KeyCombo combo, Id<ActionNode> command) {
            ItemSet<Id<ActionNode>> commands;
            // The first binding for a combo creates its command set.
            if (_CommandsByCombo.TryGetValue(combo, out commands) == false) {
                commands = new ItemSet<Id<ActionNode>>();
                _CommandsByCombo[combo] = commands;
            }
            commands.Add(command);
        }

        public void UnbindCommand (KeyCombo combo, Id<ActionNode> command) {
            ItemSet<Id<ActionNode>> commands;
            if (!_CommandsByCombo.TryGetValue(combo, out commands)) {
                throw new ArgumentException("InputKeyCombo not present in command map");
            }

            if (!commands.Contains(command)) {
                throw new ArgumentException("Command ID not present in command map");
            }

            commands.Remove(command);
            // An emptied set is dropped, so TryActivate and TryFindCommands treat the combo as
            // unbound.
            if (commands.Count <= 0) {
                _CommandsByCombo.Remove(combo);
            }
        }

        private void ResumeHandling () {
            Input.AddGestureRecognizedHandler(new ChangedEventHandler(handleKeyDown));
            Input.AddGestureEndedHandler(new ChangedEventHandler(handleKeyUp));
        }

        private void PauseHandling () {
            Input.RemoveGestureRecognizedHandler(new ChangedEventHandler(handleKeyDown));
            Input.RemoveGestureEndedHandler(new ChangedEventHandler(handleKeyUp));
        }

        public bool TryFindCommands (KeyCombo combo, ActivationState action, KeyLocation location, out IEnumerable<ActionNode> values) {
            ItemSet<Id<ActionNode>> commands;
            if (_CommandsByCombo.TryGetValue(combo, out commands)) {
                _LastId++;
                InputEvent query = new InputEvent(action, location.GetLocation(), _LastId);
                return _Commands.CollectExisting(commands, query, out values);
            }

            // An unbound combo yields null values and false without advancing the tick.
            values = null;
            return false;
        }

        private bool TryActivate (KeyCombo combo, ActivationState action, KeyLocation location) {
            ItemSet<Id<ActionNode>> commands;
            if (_CommandsByCombo.TryGetValue(combo, out commands)) {
                bool result = false;
                // The bool |= does not short-circuit, so every bound command gets its own event
                // even after one has accepted.
                foreach (var command in commands) {
                    _LastId++;
                    InputEvent query = new InputEvent(action, location.GetLocation(), _LastId);
                    result |= _Commands.ApplyFilter(command, query);
                }
                return result;
            }
            return false;
        }

        private void handleKeyDown (object sender, KeyLocationEventArgs evt) {
            ProcessKeyDown(evt.GetLocation());
        }

        private void ProcessKeyDown (KeyLocation location) {
            KeyPress key = location.GetKey();
            // A key that is already held, such as a repeated key-down, is ignored so it is never
            // listed twice.
            if (_PressedKeys.Contains(key)) {
                return;
            }
            _PressedKeys.Add(key);
            _LastPressed = key;
            UpdateCurrentCombo();
            // The lone key always gets its Inactive event, even when it also belongs to a larger
            // combo.
            TryActivate(KeyCombo.FromKeyCode(key), ActivationState.Inactive, location);
            // The full combo is tried only when a second key is down; a single key was already
            // handled just above.
            if (!_CurrentCombo.GetSecondKey().IsDown()) {
                return;
            }
            // At most three accepted combos can be tracked at once.
            Guard.Require(_NumActiveCombos < 3);
            if (TryActivate(_CurrentCombo, ActivationState.Inactive, location)) {
                _ActiveCombos[_NumActiveCombos] = _CurrentCombo;
                _NumActiveCombos++;
            }
        }

        private void handleKeyUp (object sender, KeyLocationEventArgs evt) {
            ProcessKeyUp(evt.GetLocation());
        }

        private void ProcessKeyUp (KeyLocation location) {
            KeyPress key = location.GetKey();
            if (!_PressedKeys.Contains(key)) {
                return;
            }
            _PressedKeys.Remove(key);
            // Finished goes to the whole combo only when the released key was the last one
            // pressed; if no command on the combo accepts, the lone key gets it instead.
            if (key.IsSameKey(_LastPressed) && _CurrentCombo.HasUniqueKeys()) {
                if (!TryActivate(_CurrentCombo, ActivationState.Finished, location)) {
                    TryActivate(KeyCombo.FromKeyCode(key), ActivationState.Finished, location);
                }
            }

            TryActivate(KeyCombo.FromKeyCode(key), ActivationState.Active, location);
            // _CurrentCombo still holds the keys from before this release, because
            // UpdateCurrentCombo runs only at the end.
            if (_CurrentCombo.CountKeys() > 1) {
                // The walk runs backwards because a removal copies the last slot into slot i, and
                // that slot has already been visited. With [A, B, C] where only A holds the key, i
                // reaches 0, the count drops to 2 and C moves into slot 0.
                for (int i = _NumActiveCombos - 1; i >= 0; i--) {
                    if (_ActiveCombos[i].ContainsKey(key)) {
                        TryActivate(_ActiveCombos[i], ActivationState.Active, location);
                        _ActiveCombos[i].ReleaseAll();
                        _NumActiveCombos--;
                        _ActiveCombos[i] = _ActiveCombos[_NumActiveCombos];
                    }
                }
            }
            UpdateCurrentCombo();
        }

        public void ReleaseAllKeys () {
            Microsoft.Xna.Framework.Vector2 position = _Input.CursorPosition();

            // Works on a copy, since ProcessKeyUp removes each key from _PressedKeys; every
            // release is reported at the current cursor position.
            foreach (var key in _PressedKeys.ToArray()) {
                ProcessKeyUp(new KeyLocation(key, position));
            }
        }
    }

}
