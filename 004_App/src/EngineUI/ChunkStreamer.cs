#region References
using System;
using System.Collections.Generic;
using Geometry;
#endregion

namespace App.Beams {
    public sealed class ChunkStreamer {
        public KeyPress MinChunk;
        public KeyPress MaxChunk;
        public KeyPress PreviousChunk;
        public KeyPress NextChunk;

        private bool _IsComplete;
        private KeyPress _LastPressed;
        private KeyCombo _Root;
        private int _NumActiveCombos;
        private InputHandler _ChunkSource;
        private CommandManager _Index;
        private bool _IsTracking = false;
        private List<KeyPress> _PressedKeys = new List<KeyPress>();
        private readonly KeyCombo[] _ActiveCombos = new KeyCombo[3];
        private Dictionary<KeyCombo, ItemSet<Id<ActionNode>>> _CommandsByCombo = new Dictionary<KeyCombo, ItemSet<Id<ActionNode>>>();
        private Tick _LastId = Tick.Zero;

        public bool IsComplete {
            get {
                return _IsComplete;
            }
        }

        public KeyCombo Root {
            get {
                return _Root;
            }
        }

        public InputHandler ChunkSource {
            get {
                return _ChunkSource;
            }
            set {
                if (_IsTracking)
                    PauseHandling();
                _ChunkSource = value;
                if (_IsTracking)
                    ResumeHandling();
            }
        }

        public CommandManager Index {
            get {
                return _Index;
            }
            set {
                _Index = value;
            }
        }

        public bool IsTracking {
            get {
                return _IsTracking;
            }
            set {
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

        private void UpdateRoot () {
            _Root.Update();
            int numKeys = _PressedKeys.Count;
            if ((numKeys == 0) || (numKeys > 4)) {
                KeyPress empty = default(KeyPress);
                MinChunk = empty;
                MaxChunk = empty;
                PreviousChunk = empty;
                NextChunk = empty;
                _IsComplete = false;
                return;
            }

            numKeys = 0;
            foreach (var key in _PressedKeys) {
                _Root.SetKeyAt(numKeys++, key);
            }
            MinChunk = _Root.GetFirstKey();
            MaxChunk = _Root.GetSecondKey();
            PreviousChunk = _Root.GetThirdKey();
            NextChunk = _Root.GetFourthKey();
            _IsComplete = _Root.HasUniqueKeys();
        }

        public void BindCommand (KeyCombo combo, Id<ActionNode> command) {
            ItemSet<Id<ActionNode>> commands;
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
            if (commands.Count <= 0) {
                _CommandsByCombo.Remove(combo);
            }
        }

        private void ResumeHandling () {
            ChunkSource.AddGestureRecognizedHandler(new ChangedEventHandler(handleKeyDown));
            ChunkSource.AddGestureEndedHandler(new ChangedEventHandler(handleKeyUp));
        }

        private void PauseHandling () {
            ChunkSource.RemoveGestureRecognizedHandler(new ChangedEventHandler(handleKeyDown));
            ChunkSource.RemoveGestureEndedHandler(new ChangedEventHandler(handleKeyUp));
        }

        public bool TryFindChunks (KeyCombo combo, ActivationState action, KeyLocation location, out IEnumerable<ActionNode> values) {
            ItemSet<Id<ActionNode>> commands;
            if (_CommandsByCombo.TryGetValue(combo, out commands)) {
                _LastId++;
                InputEvent query = new InputEvent(action, location.GetLocation(), _LastId);
                return _Index.CollectExisting(commands, query, out values);
            }

            values = null;
            return false;
        }

        private bool TryActivate (KeyCombo combo, ActivationState action, KeyLocation location) {
            ItemSet<Id<ActionNode>> commands;
            if (_CommandsByCombo.TryGetValue(combo, out commands)) {
                bool result = false;
                foreach (var command in commands) {
                    _LastId++;
                    InputEvent query = new InputEvent(action, location.GetLocation(), _LastId);
                    result |= _Index.ApplyFilter(command, query);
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
            if (_PressedKeys.Contains(key)) {
                return;
            }
            _PressedKeys.Add(key);
            _LastPressed = key;
            UpdateRoot();
            TryActivate(KeyCombo.FromKeyCode(key), ActivationState.Inactive, location);
            if (!_Root.GetSecondKey().IsDown()) {
                return;
            }
            Guard.Require(_NumActiveCombos < 3);
            if (TryActivate(_Root, ActivationState.Inactive, location)) {
                _ActiveCombos[_NumActiveCombos] = _Root;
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
            if (key.IsSameKey(_LastPressed) && _Root.HasUniqueKeys()) {
                if (!TryActivate(_Root, ActivationState.Finished, location)) {
                    TryActivate(KeyCombo.FromKeyCode(key), ActivationState.Finished, location);
                }
            }

            TryActivate(KeyCombo.FromKeyCode(key), ActivationState.Active, location);
            if (_Root.CountKeys() > 1) {
                for (int i = _NumActiveCombos - 1; i >= 0; i--) {
                    if (_ActiveCombos[i].ContainsKey(key)) {
                        TryActivate(_ActiveCombos[i], ActivationState.Active, location);
                        _ActiveCombos[i].Update();
                        _NumActiveCombos--;
                        _ActiveCombos[i] = _ActiveCombos[_NumActiveCombos];
                    }
                }
            }
            UpdateRoot();
        }

        public void UnloadAll () {
            Microsoft.Xna.Framework.Vector2 position = _ChunkSource.CursorPosition();

            foreach (var key in _PressedKeys.ToArray()) {
                ProcessKeyUp(new KeyLocation(key, position));
            }
        }
    }

}
