/*
 * Content-pipeline record for one item, keyed by Key, whose other fields name registered component
 * types. Any optional field missing from the asset stays null. UnitFactory.BuildUnitDefinition
 * reads SpriteKey, AnimationKey, ParticleKey, SoundKey, ShaderKey and ScriptKey, and treats null
 * as no component of that kind.
 */
using Microsoft.Xna.Framework.Content;

namespace Game
{
    public sealed class ItemDefinition
    {
        /// <summary>
        /// Required field; it becomes the dictionary key in UnitFactory, so a duplicate Key within
        /// the loaded assets makes Dictionary.Add throw.
        /// </summary>
        public string Key;
        [ContentSerializer(Optional = true)]
        public string SpriteKey;
        [ContentSerializer(Optional = true)]
        public string SoundKey;
        [ContentSerializer(Optional = true)]
        public string TextureKey;
        [ContentSerializer(Optional = true)]
        public string MaterialKey;
        [ContentSerializer(Optional = true)]
        public string AnimationKey;
        [ContentSerializer(Optional = true)]
        public string BehaviorKey;
        [ContentSerializer(Optional = true)]
        public string SpawnKey;
        [ContentSerializer(Optional = true)]
        public string ScriptKey;
        [ContentSerializer(Optional = true)]
        public string ParticleKey;
        [ContentSerializer(Optional = true)]
        public string ShaderKey;
        [ContentSerializer(Optional = true)]
        public string StatsKey;
        [ContentSerializer(Optional = true)]
        public string AiKey;
        [ContentSerializer(Optional = true)]
        public string LayoutKey;
    }
}
